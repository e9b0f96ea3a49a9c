/*
 * Reports the module version to the portal's upgrade process, returning the same fixed message for
 * every version passed in.
 */
using DotNetNuke.Entities.Modules;

namespace Fenrotor.Dnn.AlviDex
{
    /// <summary>
    /// The Controller class for AlviDex
    /// </summary>
    public class AlviDexController : IUpgradeable
    {
        #region Upgradeable Members

        public string UpgradeModule(string version)
        {
            return string.Format("Initial installation version {0}.", version);
        }

        #endregion
    }
}
