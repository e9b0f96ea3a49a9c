using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Fenrotor.ComponentModel
{
	/// <summary>
	/// One signed licence key. Its document: &lt;license&gt; with licenseGUID, productName, sku,
	/// edition, version, date, and optional expirationDate, host (repeated), quantity,
	/// requireActivation, then the signature.
	/// </summary>
	public class ApplicationLicense
	{
		private readonly XElement document;

		/// <summary>
		/// Throws ArgumentException when the key does not verify against the public key.
		/// </summary>
		public ApplicationLicense( string publicKey, string licenseKey )
		{
			document = LicenseKeyReader.Read(publicKey, licenseKey, "license");
			LicenseKey = licenseKey;
			LicenseGUID = new Guid((string)document.Element("licenseGUID"));
			ProductName = (string)document.Element("productName");
			SKU = (string)document.Element("sku");
			Edition = (string)document.Element("edition");
			Version = (string)document.Element("version");
			Date = (DateTime?)document.Element("date") ?? DateTime.MinValue;
			RequireActivation = (bool?)document.Element("requireActivation") ?? false;
		}

		public string LicenseKey { get; private set; }
		public Guid LicenseGUID { get; private set; }
		public string ProductName { get; private set; }
		public string SKU { get; private set; }
		public string Edition { get; private set; }
		public string Version { get; private set; }
		public DateTime Date { get; private set; }
		public bool RequireActivation { get; private set; }
		public Activation Activation { get; set; }

		/// <summary>
		/// Activated when an activation key for this licence and this machine is attached.
		/// </summary>
		public bool IsActivated()
		{
			return Activation != null && Activation.LicenseGUID == LicenseGUID && Activation.HardwareSerial == GetHardwareSerial();
		}

		public bool IsValid( string product, string host, string localAddr, string userHostAddress, string version )
		{
			return IsValid(product, host, localAddr, userHostAddress, version, null);
		}

		/// <summary>
		/// The licence is for the product (name or SKU), not expired, for one of its hosts if it
		/// names any (matched against the host name or the server address), for the major version
		/// if it names one, for at least the quantity asked, and activated if it requires that.
		/// </summary>
		public bool IsValid( string product, string host, string localAddr, string userHostAddress, string version, int? quantity )
		{
			if (!string.Equals(product, ProductName, StringComparison.OrdinalIgnoreCase) && !string.Equals(product, SKU, StringComparison.OrdinalIgnoreCase))
				return false;

			DateTime? expirationDate = (DateTime?)document.Element("expirationDate");
			if (expirationDate.HasValue && expirationDate.Value < DateTime.UtcNow)
				return false;

			var hosts = document.Elements("host").Select(h => h.Value.Trim().ToLowerInvariant()).ToList();
			if (hosts.Count > 0 && !hosts.Any(h => IsHost(h, host) || string.Equals(h, localAddr, StringComparison.OrdinalIgnoreCase)))
				return false;

			if (!string.IsNullOrEmpty(Version))
			{
				Version licensed, asked;
				if (!System.Version.TryParse(Version, out licensed) || !System.Version.TryParse(version, out asked) || asked.Major != licensed.Major)
					return false;
			}

			int? licensedQuantity = (int?)document.Element("quantity");
			if (quantity.HasValue && licensedQuantity.HasValue && quantity.Value > licensedQuantity.Value)
				return false;

			return !RequireActivation || IsActivated();
		}

		private static bool IsHost( string licensedHost, string host )
		{
			if (string.IsNullOrEmpty(host))
				return false;

			host = host.ToLowerInvariant();
			return host == licensedHost || host.EndsWith("." + licensedHost);
		}

		/// <summary>
		/// An identifier of this machine: a hash of its name, operating system and processor
		/// count, as 32 hex digits.
		/// </summary>
		public static string GetHardwareSerial()
		{
			string machine = Environment.MachineName + "|" + Environment.OSVersion.Platform + "|" + Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture);
			using (var sha = SHA256.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(machine.ToUpperInvariant()));
				return string.Concat(hash.Take(16).Select(b => b.ToString("X2")));
			}
		}
	}
}
