using System.Resources;
using System.Security.Cryptography;
using System.Web;

namespace Fenrotor.Business.Fenrotor.SybeVik
{
    /// <summary>
    /// Constants shared across the module.
    /// </summary>
    public class Global
    {
        public struct FilePaths
        {
            public static readonly string ModuleFolder = @"/DesktopModules/Business/Fenrotor/Fenrotor/Optimizer";
        }

        /// <summary>
        /// Cache key prefixes; the controller appends "-" and the portal ID to the Configuration
        /// prefix.
        /// </summary>
        public struct CacheKeys
        {
            /// <summary>
            /// <value>Fenrotor.Business.Fenrotor.SybeVik.Configuration</value>
            /// </summary>
            public static readonly string Configuration = "Fenrotor.Business.Fenrotor.SybeVik.Configuration";

            /// <summary>
            /// <value>Fenrotor.Business.Fenrotor.SybeVik.ViewState</value>
            /// </summary>
            public static readonly string ViewState = "Fenrotor.Business.Fenrotor.SybeVik.ViewState";
        }

        public struct Tokens
        {
            public static readonly string PublicKey = "LSb7XlEB";
        }

        /// <summary>
        /// The storage types under the names the page state persister uses: the values of
        /// ViewStateStorageType (Client keeps the state in the page, Cache in memory).
        /// </summary>
        public enum EnumViewStateStorageType
        {
            Client = ViewStateStorageType.Page,
            Cache = ViewStateStorageType.Memory,
            File = ViewStateStorageType.File,
            Database = ViewStateStorageType.Database
        }
    }
}
