using System;

namespace Fenrotor.ComponentModel
{
	/// <summary>
	/// License control settings.
	/// </summary>
	public class LicenseControl
	{
		/// <summary>
		/// Marked obsolete with no message or error flag, so callers still compile with only a
		/// warning; this overload leaves LicenseFilePath null.
		/// </summary>
		[Obsolete]
		public LicenseControl( string publicKey, object instance )
		{
			PublicKey = publicKey;
			Instance = instance;
		}

		/// <summary>
		/// This overload leaves Instance null; neither constructor checks its arguments for null or
		/// empty.
		/// </summary>
		public LicenseControl( string publicKey, string licenseFilePath )
		{
			PublicKey = publicKey;
			LicenseFilePath = licenseFilePath;
		}

		/// <summary>
		/// Gets or sets the public key.
		/// </summary>
		/// <value>The public key.</value>
		public string PublicKey
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the instance.
		/// </summary>
		/// <value>The instance.</value>
		[Obsolete]
		public object Instance
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the license file path.
		/// </summary>
		/// <value>The license file path.</value>
		public string LicenseFilePath
		{
			get;
			set;
		}
	}
}
