/*
 * Lists the portal folders returned for the current user, as name and path pairs sorted by path,
 * for the block module's folder picker. The endpoint needs edit access on a module of this type
 * and an anti-forgery token.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using DotNetNuke.ComponentModel;
using DotNetNuke.Security;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Web.Api;

namespace Fenrotor.Dnn.DrameLor.Services
{
    public class FolderController : DnnApiController
    {
        #region Get methods

        [ActionName("Lookup")]
        [DnnModuleAuthorize(AccessLevel =  SecurityAccessLevel.Edit)]
        [HttpGet]
        [SupportedModules("Fenrotor.Dnn.DrameLor")]
        [ValidateAntiForgeryToken]
        public IHttpActionResult GetLookup()
        {
            List<Data.FolderData> folders = new List<Data.FolderData>();

            // Sorting by FolderPath puts each folder right before its subfolders, since a child's
            // path starts with its parent's.
            foreach (var folder in ComponentBase<IFolderManager, FolderManager>.Instance.GetFolders(UserInfo).OrderBy(f => f.FolderPath))
            {
                // Folders that use secure storage are left out.
                if (!folder.IsStorageSecure)
                {
                    Data.FolderData folderData = new Data.FolderData();
                    folderData.Name = folder.FolderName;
                    // Src holds the folder path, the form FileController takes as its folder
                    // value.
                    folderData.Src = folder.FolderPath;
                    folders.Add(folderData);
                }
            }
            return Ok(folders);
        }

        #endregion
    }
}
