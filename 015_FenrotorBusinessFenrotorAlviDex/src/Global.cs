using System;
using Strings;

namespace Fenrotor.Business.Fenrotor.AlviDex
{
    /// <summary>
    /// Every value here is looked up from StringTable by offset, so each offset must match an
    /// existing entry in that table.
    /// </summary>
    public class Global
    {
        public Global()
        {
        }

        /// <summary>
        /// Static readonly fields in each nested struct are resolved once, when that struct is
        /// first used, and are never reassigned.
        /// </summary>
        public struct CookieKeys
        {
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
            /// This field is separate from CookieKeys.RestoreUrl and uses a different StringTable
            /// offset.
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
    }
}
