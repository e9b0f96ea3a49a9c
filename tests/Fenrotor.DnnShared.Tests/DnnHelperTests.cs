using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.StandIn;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn;
using Xunit;

namespace Fenrotor.DnnShared.Tests
{
    /// <summary>The DNN helpers (Fenrotor.Dnn) and the content locale (Fenrotor.Data.Dnn) on the DNN stand-in.</summary>
    public class DnnHelperTests : IDisposable
    {
        public DnnHelperTests()
        {
            Web.Request("http://127.0.0.1/Default.aspx");
        }

        public void Dispose()
        {
            Web.AppSetting("SessionProvider", null);
        }

        [Fact]
        public void SessionStoreKeepsValuesPerSessionInCacheAndDnnCache()
        {
            // The modes that need no request; "table" keeps the session's values in the request's items.
            HttpContext.Current = null;
            foreach (var mode in new[] { "cache", "dnncache" })
            {
                Web.AppSetting("SessionProvider", mode);
                // The other session id starts with this one's id, so the lookup must match the
                // whole id and not just a prefix.
                string session = mode + Guid.NewGuid().ToString("N"), other = session + "-other";

                SessionStore.SetValue(session, "cart", 42);
                SessionStore.SetValue(session, "name", "Ann");
                // Setting null must clear the value: the name assertion below expects null, not
                // "Ann".
                SessionStore.SetValue(session, "name", null);

                Assert.Equal(42, SessionStore.GetValue<int>(session, "cart"));
                Assert.Null(SessionStore.GetValue(session, "name"));
                Assert.Null(SessionStore.GetValue(other, "cart"));
            }
        }

        [Fact]
        public void ContentLocaleFallsBackToThePortalDefaultCulture()
        {
            var name = XElement.Parse("<name fr-CA='Bonjour' de-DE='Hallo' />");

            Assert.Equal("Bonjour", name.GetValue("fr-CA"));
            // es-ES is missing, so the value falls back to the asserted de-DE text. Passing false
            // turns the fallback off and gives an empty string.
            Assert.Equal("Hallo", name.GetValue("es-ES"));
            Assert.Equal("", name.GetValue("es-ES", false));

            var updated = name.SetValue("es-ES", "Hola");
            Assert.Equal("Hola", updated.GetValue("es-ES"));
            // SetValue returns an updated element and leaves the parsed one as it was.
            Assert.Equal("Hallo", name.GetValue("es-ES"));
        }

        [Fact]
        public void OptimizedQueryValueCarriesKeywordsAndValue()
        {
            string slug = Util.OptimizeQueryValue("a-12", "Red Shoes!");
            // The keywords are lowercased, "!" is dropped and the space becomes a hyphen. The
            // hyphen inside the value "a-12" is doubled, so ParseOptimizedQueryValue can split the
            // value from the keywords and recover "a-12".
            Assert.Equal("red-shoes-a--12", slug);
            Assert.Equal("a-12", Util.ParseOptimizedQueryValue(slug));
            Assert.Equal("red-shoes", Util.ParseOptimizedQueryName(Util.OptimizeQueryValue("12", "Red Shoes!")));
            // Keywords that are only spaces still give a slug from which the value comes back.
            Assert.Equal("7", Util.ParseOptimizedQueryValue(Util.OptimizeQueryValue("7", "  ")));
        }

        [Fact]
        public void CreatedUserHasTheProfileAddressAndCountryCode()
        {
            var settings = new PortalSettings(-1, 0);
            string username = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);

            var user = Util.CreateUser(username, "Ann", "Lee", "1 Main St", "", "", "Toronto", "CA", "", "M5V 1A1", username + "@example.com", "555", "en-CA", -1, settings);

            Assert.NotNull(user);
            // A second call with the same username returns the same user object and does not
            // create another.
            Assert.Same(user, Util.CreateUser(username, "X", "Y", "", "", "", "", "", "", "", "", "", "en-CA", -1, settings));
            Assert.Equal("Toronto", user.Profile.City);
            Assert.Equal("CA", user.Profile.GetCountryCode());
            // The region argument was empty, so no region code is stored.
            Assert.Equal("", user.Profile.GetRegionCode());
        }

        [Fact]
        public void DefaultCountryComesFromTheCultureElseTheUnitedStates()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
                Assert.Equal("FR", Util.GetDefaultCountry(0).IsoAlpha2Code);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr");
                // The neutral culture "fr" names no country, so the default falls back to US.
                Assert.Equal("US", Util.GetDefaultCountry(0).IsoAlpha2Code);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DebugLogEntryHoldsTheDetailsAndTheCaller()
        {
            Util.LogDebug(0, new Dictionary<string, string> { { "Order", "1001" } });

            DotNetNuke.Services.Log.EventLog.LogInfo log;
            // The event log is shared with the rest of the site, so it is read under the site's
            // lock.
            lock (Site.SyncRoot) log = Site.EventLog.Last();
            Assert.Equal("DEBUG", log.LogTypeKey);
            var details = log.LogProperties.Cast<DotNetNuke.Services.Log.EventLog.LogDetailInfo>().ToList();
            Assert.Contains(details, d => d.PropertyName == "Order" && d.PropertyValue == "1001");
            // The Method detail names the calling method, here this test.
            Assert.Contains(details, d => d.PropertyName == "Method" && d.PropertyValue.EndsWith("." + nameof(DebugLogEntryHoldsTheDetailsAndTheCaller)));
        }
    }
}
