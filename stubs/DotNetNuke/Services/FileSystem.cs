// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Services.FileSystem, folders and files on disk under the portal's home folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using DotNetNuke.ComponentModel;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;

namespace DotNetNuke.Services.FileSystem
{
    public interface IFolderInfo
    {
        int PortalID { get; }
        string FolderName { get; }
        /// <summary>Relative to the portal's home folder, "" for the root, else ending with '/'.</summary>
        string FolderPath { get; }
        string PhysicalPath { get; }
        bool IsStorageSecure { get; }
        /// <summary>The folder's rights; the stand-in stores none, so DNN's defaults (Administrators hold every key) apply.</summary>
        FolderPermissionCollection FolderPermissions { get; }
    }

    public interface IFileInfo
    {
        int PortalId { get; }
        string FileName { get; }
        string Folder { get; }
        string RelativePath { get; }
        string PhysicalPath { get; }
        string Extension { get; }
        string ContentType { get; }
        long Size { get; }
        int Width { get; }
        int Height { get; }
    }

    public class FolderInfo : IFolderInfo
    {
        public int PortalID { get; set; }
        public string FolderPath { get; set; }
        public string PhysicalPath { get; set; }
        public bool IsStorageSecure { get; set; }

        public FolderPermissionCollection FolderPermissions
        {
            // This returns a new empty collection on every read, so rows added to it are lost.
            // DNN's FolderInfo loads the folder's stored rights and keeps them.
            get { return new FolderPermissionCollection(); }
        }

        public string FolderName
        {
            get { return FolderPath.TrimEnd('/').Split('/').Last(); }
        }
    }

    public class FileInfo : IFileInfo
    {
        private int width = -1, height = -1;

        public int PortalId { get; set; }
        public string FileName { get; set; }
        public string Folder { get; set; }
        public string PhysicalPath { get; set; }

        public string RelativePath
        {
            get { return Folder + FileName; }
        }

        public string Extension
        {
            get { return Path.GetExtension(FileName).TrimStart('.').ToLowerInvariant(); }
        }

        public string ContentType
        {
            get { return MimeMapping.GetMimeMapping(FileName); }
        }

        public long Size
        {
            // This reads from disk on every get and gives 0 for a missing file. DNN returns the
            // size recorded with the file.
            get { return File.Exists(PhysicalPath) ? new System.IO.FileInfo(PhysicalPath).Length : 0; }
        }

        public int Width
        {
            get { ReadSize(); return width; }
        }

        public int Height
        {
            get { ReadSize(); return height; }
        }

        /// <summary>An image's size in pixels (0 for other files).</summary>
        private void ReadSize()
        {
            if (width >= 0) return;
            width = height = 0;
            if (!ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase)) return;
            try
            {
                using (var stream = File.OpenRead(PhysicalPath))
                using (var image = System.Drawing.Image.FromStream(stream, false, false))
                {
                    width = image.Width;
                    height = image.Height;
                }
            }
            catch (Exception)
            {
                // Not a readable image: the size stays 0.
            }
        }
    }

    public interface IFolderManager
    {
        IFolderInfo AddFolder(int portalId, string folderPath);
        IFolderInfo GetFolder(int portalId, string folderPath);
        IEnumerable<IFolderInfo> GetFolders(UserInfo user);
        IEnumerable<IFileInfo> GetFiles(IFolderInfo folder, bool recursive, bool retrieveSecureFilesOnly);
    }

    public interface IFileManager
    {
        IFileInfo AddFile(IFolderInfo folder, string fileName, Stream fileContent, bool overwrite);
        void DeleteFile(IFileInfo file);
        IFileInfo GetFile(IFolderInfo folder, string fileName);
        string GetUrl(IFileInfo file);
    }

    public class FolderManager : ComponentBase<IFolderManager, FolderManager>, IFolderManager
    {
        internal static string NormalizePath(string folderPath)
        {
            string path = (folderPath ?? string.Empty).Replace('\\', '/').Trim('/');
            if (path.Contains("..")) throw new ArgumentException("Invalid folder path", "folderPath");
            return path.Length == 0 ? string.Empty : path + "/";
        }

        internal static string HomeMapPath(int portalId)
        {
            return new PortalSettings(-1, portalId).HomeDirectoryMapPath;
        }

        private static IFolderInfo Folder(int portalId, string path)
        {
            return new FolderInfo { PortalID = portalId, FolderPath = path, PhysicalPath = Path.Combine(HomeMapPath(portalId), path.Replace('/', Path.DirectorySeparatorChar)) };
        }

        public IFolderInfo AddFolder(int portalId, string folderPath)
        {
            var folder = Folder(portalId, NormalizePath(folderPath));
            Directory.CreateDirectory(folder.PhysicalPath);
            return folder;
        }

        /// <summary>The folder when it exists on disk, else null.</summary>
        public IFolderInfo GetFolder(int portalId, string folderPath)
        {
            var folder = Folder(portalId, NormalizePath(folderPath));
            return Directory.Exists(folder.PhysicalPath) ? folder : null;
        }

        /// <summary>All folders of the current portal.</summary>
        public IEnumerable<IFolderInfo> GetFolders(UserInfo user)
        {
            // The user argument is ignored, and every folder of the current portal is returned.
            // DNN returns only the folders the user may read.
            int portalId = PortalSettings.Current.PortalId;
            string home = HomeMapPath(portalId);
            var folders = new List<IFolderInfo>();
            if (!Directory.Exists(home)) return folders;
            folders.Add(Folder(portalId, string.Empty));
            foreach (string directory in Directory.GetDirectories(home, "*", SearchOption.AllDirectories))
                folders.Add(Folder(portalId, NormalizePath(directory.Substring(home.Length))));
            return folders;
        }

        public IEnumerable<IFileInfo> GetFiles(IFolderInfo folder, bool recursive, bool retrieveSecureFilesOnly)
        {
            if (folder == null || !Directory.Exists(folder.PhysicalPath)) return new List<IFileInfo>();
            string home = HomeMapPath(folder.PortalID);
            return Directory.GetFiles(folder.PhysicalPath, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(f => (IFileInfo)new FileInfo
                {
                    PortalId = folder.PortalID, FileName = Path.GetFileName(f), PhysicalPath = f,
                    Folder = NormalizePath(Path.GetDirectoryName(f).Substring(Math.Min(home.Length, Path.GetDirectoryName(f).Length)))
                }).ToList();
        }
    }

    public class FileManager : ComponentBase<IFileManager, FileManager>, IFileManager
    {
        private static IFileInfo File(IFolderInfo folder, string fileName)
        {
            return new FileInfo { PortalId = folder.PortalID, FileName = fileName, Folder = folder.FolderPath, PhysicalPath = Path.Combine(folder.PhysicalPath, fileName) };
        }

        public IFileInfo AddFile(IFolderInfo folder, string fileName, Stream fileContent, bool overwrite)
        {
            fileName = Path.GetFileName(fileName);
            var file = File(folder, fileName);
            // Any extension is accepted here. DNN's AddFile rejects files whose extension is not
            // in the host's allowed list.
            if (System.IO.File.Exists(file.PhysicalPath) && !overwrite) throw new IOException("The file already exists: " + fileName);
            Directory.CreateDirectory(folder.PhysicalPath);
            using (var output = System.IO.File.Create(file.PhysicalPath)) fileContent.CopyTo(output);
            return file;
        }

        public void DeleteFile(IFileInfo file)
        {
            if (file != null && System.IO.File.Exists(file.PhysicalPath)) System.IO.File.Delete(file.PhysicalPath);
        }

        public IFileInfo GetFile(IFolderInfo folder, string fileName)
        {
            if (folder == null || string.IsNullOrEmpty(fileName)) return null;
            var file = File(folder, Path.GetFileName(fileName));
            return System.IO.File.Exists(file.PhysicalPath) ? file : null;
        }

        /// <summary>The file's URL under the portal's home directory.</summary>
        public string GetUrl(IFileInfo file)
        {
            string home = new PortalSettings(-1, file.PortalId).HomeDirectory;
            // This is always a direct link under the home directory, whatever the folder's
            // storage. DNN gives files in secure folders a LinkClick.aspx link instead.
            return home + string.Join("/", file.RelativePath.Split('/').Select(Uri.EscapeDataString));
        }
    }
}
