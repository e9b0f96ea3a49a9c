/*
 * Unit tests for the general-purpose library, one or a few per namespace, each calling static
 * helpers directly with no database or web request. They check unit conversions against physical
 * definitions, and round trips and refusals for encryption, hashing and XML signatures. They also
 * cover licence validation, country and subdivision lookups, XML, directory and locale helpers,
 * data reader conversion, image generation and resizing, and deep cloning. Temporary files and
 * folders go under the system temp path with GUID names and are removed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Fenrotor.ComponentModel;
using Fenrotor.Data;
using Fenrotor.Drawing;
using Fenrotor.Globalization;
using Fenrotor.IO;
using Fenrotor.Math.Units;
using Fenrotor.Security.Cryptography;
using Fenrotor.Xml.Linq;
using Xunit;

namespace Fenrotor.Core.Tests
{
    public class CoreJobTests
    {
        // Fenrotor.Math.Units
        [Fact]
        public void Unit_Converts_Within_Category_And_Refuses_Across()
        {
            // The last argument is the number of decimal places compared. For example, 100 °C
            // gives 212 °F.
            Assert.Equal(212, Unit.Celcius.Convert(100, Unit.Fahrenheit), 6);
            Assert.Equal(1500, Unit.Kilometer.Convert(1.5, Unit.Meter), 6);
            // Temperature and speed are different categories, so converting between them throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Unit.Kelvin.Convert(1, Unit.MetersPerSecond));
        }

        [Fact]
        public void Unit_Factors_Match_Physics()
        {
            Assert.Equal(105505585, Unit.Therm.Convert(1, Unit.Joule), 3);
            Assert.Equal(4.448221615, Unit.PoundForce.Convert(1, Unit.Newton), 9);
            Assert.Equal(0.028349523125, Unit.Ounce.Convert(1, Unit.Kilogram), 12);
            // The expected value follows from the definitions: 0.45359237 kg per pound times
            // 0.3048 m per foot, divided by 3600 s per hour.
            Assert.Equal(0.45359237 * 0.3048 / 3600, Unit.PoundFeetPerHour.Convert(1, Unit.KilogramMetersPerSecond), 12);
            // 80 °Ré is 100 °C, which is 373.15 K.
            Assert.Equal(373.15, Unit.Reaumur.Convert(80, Unit.Kelvin), 9);
        }

        [Fact]
        public void Unit_Lookup_By_Name_And_Category()
        {
            Assert.Equal("Kelvin", Unit.GetUnit("Kelvin").Name);
            Assert.Contains(UnitCategory.Temperature, Unit.GetSupportedUnitCategories());
            Assert.Contains(Unit.GetSupportedUnits(UnitCategory.Temperature), u => u.Name == "Fahrenheit");
            // An unknown name returns null instead of throwing.
            Assert.Null(Unit.GetUnit("NoSuchUnit"));
        }

        // Fenrotor.Security.Cryptography
        [Fact]
        public void Asymmetric_RoundTrip()
        {
            // The private key must decrypt what the matching public key encrypted.
            AsymmetricStringCrypt.GenerateNewKeyPair(1024, out string priv, out string pub);
            string cipher = AsymmetricStringCrypt.Encrypt("secret text", pub);
            Assert.NotEqual("secret text", cipher);
            Assert.Equal("secret text", AsymmetricStringCrypt.Decrypt(cipher, priv));
        }

        [Fact]
        public void Symmetric_Aes_RoundTrip_And_Wrong_Passphrase()
        {
            string cipher = SymmetricStringCrypt.Encrypt("card 4111", "passphrase");
            Assert.Equal("card 4111", SymmetricStringCrypt.Decrypt(cipher, "passphrase"));
            Assert.NotEqual(cipher, SymmetricStringCrypt.Encrypt("card 4111", "passphrase")); // fresh IV
            string wrong;
            // A wrong passphrase may throw or return other text. Either passes, as long as the
            // plaintext is not recovered.
            try { wrong = SymmetricStringCrypt.Decrypt(cipher, "other"); } catch (Exception) { wrong = null; }
            Assert.NotEqual("card 4111", wrong);
        }

        [Fact]
        public void TripleDes_RoundTrip()
        {
            string cipher = StringCrypt.Encrypt("voucher code", "key");
            // Trailing NUL characters are trimmed before comparing, so zero padding left by
            // Decrypt does not fail the test.
            Assert.Equal("voucher code", StringCrypt.Decrypt(cipher, "key").TrimEnd('\0'));
        }

        [Fact]
        public void Md5Sum_Matches_Known_Digest()
        {
            // The expected value is the lower-case hexadecimal form of the digest.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", new MD5Sum().ComputeSum("abc"));
        }

        [Fact]
        public void Random_Password_Has_Requested_Length()
        {
            string a = Password.CreateRandomPassword(12), b = Password.CreateRandomPassword(12);
            Assert.Equal(12, a.Length);
            // Two calls that return equal passwords fail the test.
            Assert.NotEqual(a, b);
        }

        [Fact]
        public void XmlSignature_Verifies_And_Refuses_Tampered_Or_Other_Key()
        {
            XmlDigitalSignature.GenerateNewKeyPair(1024, out string priv, out string pub);
            XmlDigitalSignature.GenerateNewKeyPair(1024, out _, out string otherPub);
            string signed = XmlDigitalSignature.Sign("<order><total>10.00</total></order>", priv);

            // The signed document must validate with the signer's public key. It must fail with an
            // altered total, with another pair's public key, and when the document carries no
            // signature.
            Assert.True(XmlDigitalSignature.Validate(signed, pub));
            Assert.False(XmlDigitalSignature.Validate(signed.Replace("10.00", "1.00"), pub));
            Assert.False(XmlDigitalSignature.Validate(signed, otherPub));
            Assert.False(XmlDigitalSignature.Validate("<order><total>10.00</total></order>", pub));
        }

        // Licences: a key that does not verify against the module's key is refused.
        [Fact]
        public void License_Key_Not_Verifying_Is_Refused()
        {
            // The two key pairs differ, so the signature can never verify against modulePublicKey.
            XmlDigitalSignature.GenerateNewKeyPair(1024, out string signer, out _);
            XmlDigitalSignature.GenerateNewKeyPair(1024, out _, out string modulePublicKey);
            string doc = XmlDigitalSignature.Sign("<license><licenseGUID>" + Guid.NewGuid() + "</licenseGUID><productName>ZenvaRel</productName></license>", signer);
            // A licence key is the signed XML, encoded as UTF-8 bytes and then as base64.
            string key = Convert.ToBase64String(Encoding.UTF8.GetBytes(doc));

            Assert.Throws<ArgumentException>(() => new ApplicationLicense(modulePublicKey, key));
            // Text that is not a key is refused the same way.
            Assert.Throws<ArgumentException>(() => new ApplicationLicense(modulePublicKey, "not a key"));
            string set = new XElement("licenseSet", new XElement("applicationLicense", new XElement("licenseKey", key))).ToString();
            // A set holding a bad key throws; any exception type passes.
            Assert.ThrowsAny<Exception>(() => new LicenseSet(modulePublicKey, set));
            // A missing licence file gives an empty set rather than an error.
            Assert.Empty(LicenseSet.LoadFromFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic"), modulePublicKey).ApplicationLicenses);
        }

        // Fenrotor.Globalization
        [Fact]
        public void Country_And_Subdivision_Lookups()
        {
            // Lookups ignore the case of codes and names.
            Assert.Equal("Canada", Country.GetCountryByIsoAlpha2Code("ca").Name);
            Assert.Equal("CA", Country.GetCountryByIsoAlpha3Code("can").IsoAlpha2Code);
            Assert.Equal("DE", Country.GetCountryByName("germany").IsoAlpha2Code);
            Assert.Null(Country.GetCountryByIsoAlpha2Code("ZZ"));

            Assert.Equal("California", Subdivision.GetSubdivisionByIsoCode("us-ca").Name);
            // SubdivisionCode holds only the part without the country, while IsoCode holds the
            // full "CA-ON" form.
            Assert.Equal("CA", Subdivision.GetSubdivisionByName("california", "US").SubdivisionCode);
            Assert.Contains(Subdivision.GetSubdivisionsByCountryCode("CA"), s => s.IsoCode == "CA-ON");
            Assert.Empty(Subdivision.GetSubdivisionsByCountryCode("ZZ"));
        }

        [Fact]
        public void European_Union_Membership()
        {
            Assert.True(Union.IsEuropeanUnion("FR"));
            Assert.False(Union.IsEuropeanUnion("US"));
            Assert.Contains(Union.GetEuropeanCountries(), c => c.IsoAlpha2Code == "DE");
        }

        // Fenrotor.Xml.Linq
        [Fact]
        public void XUtil_Helpers()
        {
            var x = XElement.Parse("<a><b>1</b><c><d>2</d></c><e/></a>");
            // Returns the values of leaf elements in document order; the empty <e/> contributes
            // "".
            Assert.Equal(new List<string> { "1", "2", "" }, XUtil.GetValues(x));
            Assert.True(XUtil.IsXml(" <a/> "));
            Assert.False(XUtil.IsXml("a"));
            Assert.True(XUtil.IsNullOrEmpty(new XElement("e")));
            // The space becomes an underscore.
            Assert.Equal("my_name", XUtil.SanitizeName("my name"));
        }

        // Fenrotor.IO
        [Fact]
        public void Directory_Copy_And_Recursive_Listing()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "src", "sub"));
            File.WriteAllText(Path.Combine(root, "src", "a.txt"), "a");
            File.WriteAllText(Path.Combine(root, "src", "sub", "b.txt"), "b");
            try
            {
                // The copy recurses: sub/b.txt arrives, GetFiles counts both files, and
                // GetDirectories finds the one subfolder.
                DirectoryHelper.CopyDirectory(Path.Combine(root, "src"), Path.Combine(root, "dst"));
                Assert.Equal("b", File.ReadAllText(Path.Combine(root, "dst", "sub", "b.txt")));
                Assert.Equal(2, DirectoryHelper.GetFiles(Path.Combine(root, "dst")).Length);
                Assert.Single(DirectoryHelper.GetDirectories(Path.Combine(root, "dst")));
            }
            finally { Directory.Delete(root, true); }
        }

        // Fenrotor.Data
        [Fact]
        public void DataLocale_Set_And_Get_With_Fallback()
        {
            // SetValue returns the element, so the calls chain.
            XElement x = DataLocale.SetValue(DataLocale.SetValue(new XElement("locale"), "en-US", "Hello"), "fr-FR", "Bonjour");
            Assert.Equal("Bonjour", DataLocale.GetValue(x, "fr-FR"));
            // With fallback on, fr-CA has no value of its own and gets fr-FR's. de-DE, with no
            // German value, gets the en-US one.
            Assert.Equal("Bonjour", DataLocale.GetValue(x, "fr-CA", true));
            Assert.Equal("Hello", DataLocale.GetValue(x, "de-DE", true));
            Assert.Equal(2, DataLocale.GetAllLocales(x).Count);
        }

        [Fact]
        public void DataUtil_Reader_To_DataSet()
        {
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add("x");
            table.Rows.Add("y");
            // Rows come back in reader order.
            DataSet ds = DataUtil.ConvertDataReaderToDataSet(table.CreateDataReader());
            Assert.Equal(new[] { "x", "y" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
        }

        // Fenrotor.Drawing
        [Fact]
        public void Captcha_Image_Has_Requested_Size()
        {
            // Disposed through using because a Bitmap holds unmanaged resources.
            using (Bitmap bmp = new Captcha().GenerateImage("AB12", 200, 50, Color.Black, Color.White))
            {
                Assert.Equal(new Size(200, 50), bmp.Size);
            }
        }

        [Fact]
        public void Image_Resize_And_Save_As_Jpeg()
        {
            using (var src = new Bitmap(40, 20))
            using (var dst = new Bitmap(20, 10))
            using (var stream = new MemoryStream())
            {
                // ResizeImage draws the 40 × 20 source into the 20 × 10 target, and SaveImage
                // writes it as JPEG at quality 80.
                ImageUtility.ResizeImage(src, dst);
                ImageUtility.SaveImage(dst, ImageFormat.Jpeg, 80L, stream);
                // Rewound so FromStream reads from the start.
                stream.Position = 0;
                using (var saved = Image.FromStream(stream))
                {
                    // Image formats are compared by their GUID.
                    Assert.Equal(ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
                    Assert.Equal(new Size(20, 10), saved.Size);
                }
            }
        }

        [Serializable]
        public class Node { public string Name; public List<Node> Children = new List<Node>(); }

        // Fenrotor
        [Fact]
        public void Prototype_Deep_Clones()
        {
            var n = new Node { Name = "root", Children = { new Node { Name = "child" } } };
            var c = Prototype.Clone(n);
            // A different child instance with the same name shows the children were copied, not
            // shared.
            Assert.NotSame(n.Children[0], c.Children[0]);
            Assert.Equal("child", c.Children[0].Name);
        }
    }
}
