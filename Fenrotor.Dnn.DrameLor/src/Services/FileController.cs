/*
 * Web API endpoints behind the block module's media picker. Every call needs edit access on a
 * module of this type and an anti-forgery token. PostFile stores an uploaded file in a portal
 * folder, first creating the folder if it is missing and its nearest existing ancestor grants
 * WRITE; it then returns that folder's image list. GetLookup returns the same kind of list without
 * changing anything. DeleteFile removes one named file from a folder the caller can write to. Both
 * lists hold only files directly in the folder, sorted by name, whose content type starts with
 * image/, with query strings cut from their URLs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using DotNetNuke.ComponentModel;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Web.Api;

namespace Fenrotor.Dnn.DrameLor.Services
{
    /// <summary>
    /// Actions are told apart by ActionName and HTTP verb, so the name File serves both upload by
    /// POST and delete by DELETE.
    /// </summary>
    public class FileController : DnnApiController
    {
        #region Put methods

        [ActionName("File")]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [HttpPost]
        [SupportedModules("Fenrotor.Dnn.DrameLor")]
        [ValidateAntiForgeryToken]
        public IHttpActionResult PostFile()
        {
            // The target folder comes from the posted form field "folder"; a missing field means
            // the empty path of the portal root.
            var folderPath = HttpContext.Current.Request.Form["folder"] ?? "";
            IFolderInfo folder = ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(PortalSettings.PortalId, folderPath);
            if (folder == null)
            {
                // A missing folder is created only if the closest existing ancestor, or else the
                // root, grants WRITE. Otherwise the request is refused before anything is made.
                IFolderInfo parentFolder = GetNearestExistingFolder(folderPath);
                if (parentFolder == null || !FolderPermissionController.HasFolderPermission(parentFolder.FolderPermissions, "WRITE"))
                {
                    return Unauthorized();
                }
                folder = ComponentBase<IFolderManager, FolderManager>.Instance.AddFolder(PortalSettings.PortalId, folderPath);
            }
            else if (!FolderPermissionController.HasFolderPermission(folder.FolderPermissions, "WRITE"))
            {
                return Unauthorized();
            }
            // Only the first uploaded file is saved, and the final true lets it replace a file of
            // the same name. A request with no files just returns the listing.
            if (HttpContext.Current.Request.Files.Count > 0)
            {
                ComponentBase<IFileManager, FileManager>.Instance.AddFile(folder, HttpContext.Current.Request.Files[0].FileName, HttpContext.Current.Request.Files[0].InputStream, true);
            }

            List<Data.MediaFileData> mediaFilesData = new List<Data.MediaFileData>();
            if (folder!=null)
            { 
                foreach (IFileInfo file in ComponentBase<IFolderManager, FolderManager>.Instance.GetFiles(folder, false, false).OrderBy(f => f.FileName))
                {
                    // Only images are listed; other files in the folder are left out.
                    if (file.ContentType.StartsWith("image/"))
                    {
                        string url = ComponentBase<IFileManager, FileManager>.Instance.GetUrl(file);
                        // The URL is cut at its first '?', so "img/a.png?v=3" becomes "img/a.png".
                        int queryIndex = url.IndexOf('?');
                        if (queryIndex >= 0)
                        {
                            url = url.Substring(0, queryIndex);
                        }
                        Data.MediaFileData data = new Data.MediaFileData();
                        data.Folder = folder.FolderPath;
                        data.Name = file.FileName;
                        data.Height = file.Height;
                        data.Src = url;
                        data.Type = "Image";
                        data.Width = file.Width;
                        mediaFilesData.Add(data);
                    }
                }
            }
            return Ok(mediaFilesData);
        }

        #endregion

        #region Get methods

        /// <include path='docs/block[@name="lookupfiles"]/GetFiles/*' file='Block.xml' /> 
        [HttpGet]
        [ActionName("Lookup")]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.DrameLor")]
        public IHttpActionResult GetLookup(string folder = "")
        {
            // No WRITE check is made here, only module edit access. An unknown folder gives an
            // empty list rather than an error.
            List<Data.MediaFileData> mediaFilesData = new List<Data.MediaFileData>();

            IFolderInfo folderInfo = ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(PortalSettings.PortalId, folder);
            if (folderInfo != null)
            { 
                foreach (IFileInfo file in ComponentBase<IFolderManager, FolderManager>.Instance.GetFiles(folderInfo, false, false).OrderBy(f => f.FileName))
                {
                    if (file.ContentType.StartsWith("image/"))
                    {
                        string url = ComponentBase<IFileManager, FileManager>.Instance.GetUrl(file);
                        int queryIndex = url.IndexOf('?');
                        if (queryIndex >= 0)
                        {
                            url = url.Substring(0, queryIndex);
                        }
                        Data.MediaFileData mediaFileData = new Data.MediaFileData();
                        mediaFileData.Folder = folderInfo.FolderPath;
                        mediaFileData.Name = file.FileName;
                        mediaFileData.Height = file.Height;
                        mediaFileData.Src = url;
                        mediaFileData.Type = "Image";
                        mediaFileData.Width = file.Width;
                        mediaFilesData.Add(mediaFileData);
                    }
                }
            }
            return Ok(mediaFilesData);
        }

        #endregion

        #region Delete methods

        /// <include path='docs/block[@name="deletefile"]/DeleteFile/*' file='Block.xml' /> 
        [ActionName("File")]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [HttpDelete]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.DrameLor")]
        public IHttpActionResult DeleteFile(Data.MediaFileData mediaFileData)
        {
            // A null Folder in the posted data means the portal root.
            var folderInfo = ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(PortalSettings.PortalId, mediaFileData.Folder ?? "");
            if (folderInfo != null)
            { 
                // Deleting requires WRITE permission on the file's folder.
                if (!FolderPermissionController.HasFolderPermission(folderInfo.FolderPermissions, "WRITE"))
                {
                    return Unauthorized();
                }
                var fileInfo = ComponentBase<IFileManager, FileManager>.Instance.GetFile(folderInfo, mediaFileData.Name);
                // A name not found in the folder is ignored, and the call still returns Ok, as it
                // also does for an unknown folder.
                if (fileInfo != null)
                { 
                    ComponentBase<IFileManager, FileManager>.Instance.DeleteFile(fileInfo);
                }
            }
            return Ok();
        }

        /// <summary>
        /// Climbs folderPath one segment at a time and returns the first folder that exists,
        /// falling back to the root. For "a/b/c/", the trimmed path "a/b/c" leads to "a/b/", then
        /// "a/", then "" being tried in turn.
        /// </summary>
        private IFolderInfo GetNearestExistingFolder(string folderPath)
        {
            // The trailing slash is trimmed so the first LastIndexOf removes a real segment, not
            // the empty one after the slash.
            string path = folderPath.TrimEnd('/');
            IFolderInfo parent = null;
            while (parent == null && path.Length > 0)
            {
                int index = path.LastIndexOf('/');
                path = index >= 0 ? path.Substring(0, index) : "";
                // Paths are looked up with a trailing "/" to match the folder path form used
                // elsewhere, except the root, which is "".
                parent = ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(PortalSettings.PortalId, path.Length > 0 ? path + "/" : "");
            }
            // If the loop never ran (an empty or "/" path) or found nothing, the root is looked up
            // here.
            return parent ?? ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(PortalSettings.PortalId, "");
        }

        #endregion
    }
}
