/*
 * Implements the DNN upgrade hook: on each module version upgrade, UpgradeModule returns a fixed
 * message with the version string inserted, and does no other work.
 */
using DotNetNuke.Common;
using DotNetNuke.Entities.Urls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Scheduling;
using Globals = DotNetNuke.Common.Globals;

namespace Fenrotor.Dnn.SyvaTix
{
	public class SyvaTixController : DotNetNuke.Entities.Modules.IUpgradeable
	{
		public string UpgradeModule(string version)
		{
            return string.Format("SyvaTix module sample controller object. Called on each module version upgrade. version = {0}", version);
		}
	}
}
