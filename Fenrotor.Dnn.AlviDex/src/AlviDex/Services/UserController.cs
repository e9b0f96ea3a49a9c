/*
 * Exposes a POST Lookup endpoint, limited to this module and to users with view access, that
 * searches the current portal's users by the posted search type and query, drops super users and
 * deleted accounts, and returns the rest with their profiles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Web.Api;
using Fenrotor.Dnn.AlviDex.Data;
using Fenrotor.Dnn.AlviDex.Models;

namespace Fenrotor.Dnn.AlviDex.Services
{
public class UserController : DnnApiController
{
    #region [Service Methods]

    [ActionName("Lookup")]
    [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.View)]
    [HttpPost]
    [SupportedModules("Fenrotor.Dnn.AlviDex")]
    public IHttpActionResult PostLookup(UserLookupData userLookupData)
    {
        List<UserModel> result = new List<UserModel>();

        // The 0 and 100 arguments request a single page of matches, so no more than 100 users are
        // examined per call.
        var users = ServiceLocator<IUserController, DotNetNuke.Entities.Users.UserController>.Instance.GetUsersAdvancedSearch(this.PortalSettings.PortalId, 1, Null.NullInteger,
                                                                                               Null.NullInteger, Null.NullInteger, true, 0,
                                                                                               100, StringTable.SearchConstants.GetString(3828), true, userLookupData.SearchType, userLookupData.Query);

        foreach (UserInfo user in users)
        {
            // Because this filter runs after the search, fewer than 100 users can be returned even
            // when more matches exist.
            if (!user.IsSuperUser && !user.IsDeleted)
            {
                UserModel userModel = new UserModel().MapUser(user, false);
                userModel.Profile = new UserProfileModel().MapUserProfile(user.Profile);
                
                result.Add(userModel);
            }
        }

        // When nothing matches, an empty list is still returned with a success status.
        return Ok(result);
    }

    #endregion
}

}
