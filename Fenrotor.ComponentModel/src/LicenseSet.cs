using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Fenrotor.ComponentModel
{
	/// <summary>
	/// The licences of one licence file, as DnnLicenseProvider hands them out. File form:
	/// &lt;licenseSet&gt;&lt;applicationLicense&gt;&lt;licenseKey/&gt;[&lt;activationKey/&gt;]&lt;/applicationLicense&gt;...&lt;/licenseSet&gt;.
	/// Each key is checked against the module's public key when it is read; a key that does not
	/// verify makes the whole set fail to load.
	/// </summary>
	public class LicenseSet : License
	{
		public LicenseSet()
		{
			ApplicationLicenses = new List<ApplicationLicense>();
		}

		public LicenseSet( string publicKey, string xml ) : this()
		{
			foreach (var element in XElement.Parse(xml).Elements("applicationLicense"))
			{
				var license = new ApplicationLicense(publicKey, (string)element.Element("licenseKey"));
				string activationKey = (string)element.Element("activationKey");
				if (!string.IsNullOrEmpty(activationKey))
					license.Activation = new Activation(publicKey, activationKey);
				ApplicationLicenses.Add(license);
			}
		}

		public List<ApplicationLicense> ApplicationLicenses
		{
			get;
			private set;
		}

		public override string LicenseKey
		{
			get { return ToXmlString(); }
		}

		/// <summary>
		/// An empty set when the file does not exist yet.
		/// </summary>
		public static LicenseSet LoadFromFile( string path, string publicKey )
		{
			if (!File.Exists(path))
				return new LicenseSet();

			return new LicenseSet(publicKey, File.ReadAllText(path));
		}

		public string ToXmlString()
		{
			return new XElement("licenseSet",
				ApplicationLicenses.Select(l => new XElement("applicationLicense",
					new XElement("licenseKey", l.LicenseKey),
					l.Activation == null ? null : new XElement("activationKey", l.Activation.ActivationKey)))).ToString();
		}

		public override void Dispose()
		{
		}
	}
}
