using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;
using Fenrotor.Web.UI.WebUserControls.Dnn;
using Xunit;

namespace Fenrotor.DnnShared.Tests
{
    /// <summary>Licences (the provider of Fenrotor.ComponentModel.Dnn, the licence screen of Fenrotor.Web.UI.WebUserControls.Dnn). There is no licence key here: every check reports unlicensed.</summary>
    public class LicensingTests : IDisposable
    {
        private static readonly string PublicKey = new RSACryptoServiceProvider(1024).ToXmlString(false);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fenrotor-lic-" + Guid.NewGuid().ToString("N"));

        public LicensingTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>An unsigned licence document as a key.</summary>
        private static string ForgedKey()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes("<license><licenseGUID>" + Guid.NewGuid() + "</licenseGUID><productName>Block</productName></license>"));
        }

        [Fact]
        public void ProviderGivesAnEmptySetForAMissingOrForgedLicenceFile()
        {
            Web.Request("http://127.0.0.1/Default.aspx");
            var provider = new DnnLicenseProvider();
            var missing = Path.Combine(folder, "missing.lic");
            var forged = Path.Combine(folder, "forged-" + Guid.NewGuid().ToString("N") + ".lic");
            File.WriteAllText(forged, "<licenseSet><applicationLicense><licenseKey>" + ForgedKey() + "</licenseKey></applicationLicense></licenseSet>");

            foreach (var file in new[] { missing, forged })
            {
                var license = Assert.IsType<LicenseSet>(provider.GetLicense(new LicenseContext(), typeof(object), new LicenseControl(PublicKey, file), false));
                Assert.Empty(license.ApplicationLicenses);
            }
        }

        private LicenseSetControl LicenseScreen(string licenseKey, string activationKey)
        {
            Web.Request("http://127.0.0.1/Default.aspx?tabid=1");
            var screen = Web.OnPage(new LicenseSetControl(), new PlaceHolder { ID = "MessagePlaceHolder" },
                new TextBox { ID = "LicenseKeyTextBox", Text = licenseKey }, new Label { ID = "ProductLicenseGUIDLabel", Text = Guid.NewGuid().ToString() },
                new TextBox { ID = "ActivationRequestTextBox", Text = "request" }, new TextBox { ID = "ActivationKeyTextBox", Text = activationKey });
            screen.PublicKey = PublicKey;
            screen.LicenseFile = Path.Combine(folder, "module.lic");
            // Nothing listens on port 9 of this machine, as the licence server cannot be reached.
            screen.ActivationUrl = "http://127.0.0.1:9/activate";
            // Mono gives a request's raw URL (which the error log reads) only inside a hosted application.
            System.Web.HttpContext.Current = null;
            return screen;
        }

        private static string Message(Control screen)
        {
            return Assert.IsType<ModuleMessage>(screen.FindControl("MessagePlaceHolder").Controls.Cast<Control>().Single()).Text;
        }

        [Fact]
        public void LicenceScreenRefusesAKeyOrActivationThatDoesNotVerifyAndStoresNothing()
        {
            var screen = LicenseScreen(ForgedKey(), "");
            Web.Call(screen, "SaveLinkButton_Click");
            Assert.StartsWith("Invalid license key.", Message(screen));

            screen = LicenseScreen("", Convert.ToBase64String(Encoding.UTF8.GetBytes("<activation><licenseGUID>" + Guid.NewGuid() + "</licenseGUID></activation>")));
            Web.Call(screen, "ManualActivateLinkButton_Click");
            Assert.StartsWith("Activation error occured.", Message(screen));

            screen = LicenseScreen("", "");
            Web.Call(screen, "AutomaticActivateLinkButton_Click");
            Assert.StartsWith("Activation error occured.", Message(screen));

            Assert.False(File.Exists(Path.Combine(folder, "module.lic")));
        }

        [Fact]
        public void BackLinkIsShownOnlyForALocalReturnUrl()
        {
            foreach (var returnUrl in new[] { "/shop/cart?x=1", "http://127.0.0.1/shop", "//evil.example/x", "http://evil.example/", "javascript:alert(1)", "/\\evil.example" })
            {
                Web.Request("http://127.0.0.1/Default.aspx?returnurl=" + Uri.EscapeDataString(returnUrl));
                var back = Web.OnPage(new BackControl(), new HyperLink { ID = "BackHyperLink" });
                Web.Call(back, "Page_Load");
                var link = (HyperLink)back.FindControl("BackHyperLink");
                bool local = returnUrl.StartsWith("/shop") || returnUrl.StartsWith("http://127.0.0.1/");
                Assert.Equal(local, link.Visible);
                Assert.Equal(local ? returnUrl : "", link.NavigateUrl);
            }
        }
    }
}
