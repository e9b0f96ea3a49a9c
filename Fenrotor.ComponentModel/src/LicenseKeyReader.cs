using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Fenrotor.Security.Cryptography;
using Fenrotor.Text;

namespace Fenrotor.ComponentModel
{
	/// <summary>
	/// Licence and activation keys are base64 text of an XML document carrying an enveloped
	/// XML signature (XmlDigitalSignature) made with the vendor's private key. Only a key whose
	/// signature verifies against the module's public key is read.
	/// </summary>
	internal static class LicenseKeyReader
	{
		public static XElement Read( string publicKey, string key, string kind )
		{
			if (string.IsNullOrEmpty(key))
				throw new ArgumentException("The " + kind + " key is empty.");

			string xml;
			try
			{
				xml = Encoding.UTF8.GetString(Convert.FromBase64String(key.RepairBase64String()));
			}
			catch (FormatException)
			{
				throw new ArgumentException("The " + kind + " key is not well formed.");
			}

			bool verified;
			try
			{
				verified = XmlDigitalSignature.Validate(xml, publicKey);
			}
			catch (Exception ex)
			{
				throw new ArgumentException("The " + kind + " key could not be verified: " + ex.Message, ex);
			}

			if (!verified)
				throw new ArgumentException("The " + kind + " key does not verify against the public key.");

			return XElement.Parse(xml);
		}
	}
}
