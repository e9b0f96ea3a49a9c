using System;
using System.Xml.Linq;

namespace Fenrotor.ComponentModel
{
	/// <summary>
	/// A signed activation key returned by the activation service for an ActivationRequest:
	/// &lt;activation&gt; with licenseGUID, hardwareSerial and date, then the signature.
	/// </summary>
	public class Activation
	{
		/// <summary>
		/// Throws ArgumentException when the key does not verify against the public key.
		/// </summary>
		public Activation( string publicKey, string activationKey )
		{
			XElement document = LicenseKeyReader.Read(publicKey, activationKey, "activation");
			ActivationKey = activationKey;
			LicenseGUID = new Guid((string)document.Element("licenseGUID"));
			HardwareSerial = (string)document.Element("hardwareSerial");
		}

		public string ActivationKey { get; private set; }
		public Guid LicenseGUID { get; private set; }
		public string HardwareSerial { get; private set; }
	}
}
