using System;
using System.Xml;
using System.Xml.Linq;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.ComponentModel
{
	/// <summary>
	/// What the activation service needs to issue an activation key, sealed so that only the
	/// holder of the private key can read it.
	/// </summary>
	public class ActivationRequest
	{
		public DateTime Date { get; set; }
		public string HardwareSerial { get; set; }
		public Guid LicenseGUID { get; set; }
		public string Version { get; set; }

		/// <summary>
		/// A fresh secret encrypted with the public key (RSA), a dot, then the request XML
		/// encrypted with that secret (SymmetricStringCrypt).
		/// </summary>
		public string GenerateActivationRequestKey( string publicKey )
		{
			var xml = new XElement("activationRequest",
				new XElement("licenseGUID", LicenseGUID),
				new XElement("hardwareSerial", HardwareSerial),
				new XElement("date", XmlConvert.ToString(Date, XmlDateTimeSerializationMode.Utc)),
				new XElement("version", Version));

			string secret = SymmetricStringCrypt.NewFixedKeyString();
			return AsymmetricStringCrypt.Encrypt(secret, publicKey) + "." + SymmetricStringCrypt.Encrypt(xml.ToString(SaveOptions.DisableFormatting), secret);
		}
	}
}
