/*
 * Answers user lookup posts from the module with matching platform users, exposing only public
 * fields and the profile photo.
 */
using DotNetNuke.Framework;
using DotNetNuke.Web.Api;
using Fenrotor.Dnn.ZenvaRel.Data;
using Fenrotor.Dnn.ZenvaRel.Models;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace Fenrotor.Dnn.ZenvaRel.Services
{
    public class UserController : DotNetNuke.Web.Api.DnnApiController
    {
        [SupportedModules("Fenrotor.Dnn.ZenvaRel")]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [ActionName("Lookup")]
        [HttpPost]
        public IHttpActionResult PostLookup(UserLookupData userLookupData)
        {
            var results = new List<UserModel>();
            // Takes the first page of up to 100 users matching Query, sorted by display name
            // ascending, so any later matches are not returned.
            foreach (var user in ServiceLocator<DotNetNuke.Entities.Users.IUserController, DotNetNuke.Entities.Users.UserController>.Instance.GetUsersBasicSearch(this.PortalSettings.PortalId, 0, 100, "DisplayName", true, "", userLookupData.Query)) {
                // Drops superusers after paging, so a full page can yield fewer than 100 results.
                if (!user.IsSuperUser) {
                    // Passing publicView as true keeps Email out of the response.
                    var mappedUser = new UserModel().MapUser(user, true);
                    mappedUser.Profile = new UserProfileModel().MapUserProfile(user.Profile);
                    results.Add(mappedUser);
                }
            }
            return Ok(results);
        }
    }
}
