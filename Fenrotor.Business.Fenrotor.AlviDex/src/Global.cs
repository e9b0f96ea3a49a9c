/*
 * Holds the module's shared constants. Cookie, setting, token and query-string keys and a licence
 * file path are read once from StringTable by number when each nested struct is first used.
 * Product, role and server-variable names are literal strings. User-facing messages are fetched
 * from the module's resource file on every access. The nested structs hold only static members and
 * act as named groups, and nothing needs to be called first.
 */
using System;
using DotNetNuke.Services.Localization;
using Strings;

namespace Fenrotor.Business.Fenrotor.AlviDex
{
    /// <summary>
    /// Every member is static, so the public constructor does nothing and an instance carries no
    /// state.
    /// </summary>
    public class Global
    {
        public Global()
        {
        }

        public struct CookieKeys
        {
            /// <summary>
            /// Each value comes from the StringTable entry at the given number and stays fixed for
            /// the life of the process once the struct initializes.
            /// </summary>
            public static readonly String RestoreUrl = StringTable.GetString(0);
            public static readonly String RestoreUser = StringTable.GetString(32);
            public static readonly String StorefrontCart = StringTable.GetString(66);
        }

        public struct FilePaths
        {
            public static readonly String LicenseFile = StringTable.GetString(88);
        }

        public struct DesktopModuleNames
        {
            public static readonly String Impersonator = StringTable.GetString(242);
        }

        public struct ModuleSettingKeys
        {
            public static readonly String PersistLogin = StringTable.GetString(312);
            public static readonly String RedirectUrl = StringTable.GetString(340);
            /// <summary>
            /// This is read from a different table entry than CookieKeys.RestoreUrl, so the two
            /// fields with the same name are not interchangeable.
            /// </summary>
            public static readonly String RestoreUrl = StringTable.GetString(366);
        }

        public struct Tokens
        {
            public static readonly String PublicKey = StringTable.GetString(390);
        }

        public struct QueryString
        {
            public static readonly String ReturnUrl = StringTable.GetString(880);
            public static readonly String Token = StringTable.GetString(900);
        }

        /// <summary>
        /// The address a licence is activated at (the suite's activation address, "{0}" the SKU).
        /// </summary>
        public static readonly String ActivationUrlPrefix = "https://licensing.example/activate.aspx?sku={0}";

        public struct ProductCodes
        {
            /// <summary>
            /// These are literal strings, unlike the table-read keys above, so their values can be
            /// seen here.
            /// </summary>
            public static readonly String Impersonator = "Impersonator";
        }

        public struct RoleNames
        {
            public static readonly String Administrators = "Administrators";
        }

        public struct RequestVariables
        {
            public static readonly String ServerName = "SERVER_NAME";
        }

        /// <summary>
        /// Texts shown to the user, read from the module's shared resource file in its desktop
        /// module folder, DesktopModules/AlviDex (null when the file or key is not there).
        /// </summary>
        public struct LocalizedTexts
        {
            private static String Get(String key)
            {
                // Nothing is cached, so each call looks the key up again through
                // Localization.GetString.
                return Localization.GetString(key, "~/DesktopModules/AlviDex/App_LocalResources/SharedResources.resx");
            }

            /// <summary>
            /// Each property passes its own name as the resource key, so renaming a property
            /// changes which resource entry it reads.
            /// </summary>
            public static String UserName { get { return Get("UserName"); } }
            public static String UserId { get { return Get("UserId"); } }
            public static String Email { get { return Get("Email"); } }
            public static String AnonymousUsersNotSupported { get { return Get("AnonymousUsersNotSupported"); } }
            public static String LicenseIsExpired { get { return Get("LicenseIsExpired"); } }
            public static String LicenseNotValidForDomain { get { return Get("LicenseNotValidForDomain"); } }
            public static String UserNotFound { get { return Get("UserNotFound"); } }
            public static String UsersAreSuperUsers { get { return Get("UsersAreSuperUsers"); } }
            public static String AdminUsersNotSupported { get { return Get("AdminUsersNotSupported"); } }
            public static String ImpersonateFailed { get { return Get("ImpersonateFailed"); } }
        }
    }
}
