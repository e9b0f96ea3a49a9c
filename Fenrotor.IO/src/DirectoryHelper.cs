using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;

namespace Fenrotor.IO
{
    public class DirectoryHelper
    {
        public DirectoryHelper()
        {

        }

        /// <summary>
        /// Returns an array of strings containing the Directories found
        /// beneath the supplied path.
        /// </summary>
        /// <param name="path">The directory to search under</param>
        /// <returns>An array of strings containing the directories under the supplied path</returns>
        public static string[] GetDirectories(string path)
        {
            System.Collections.ArrayList results = new System.Collections.ArrayList();
            string[] directories = System.IO.Directory.GetDirectories(path);
            foreach (string directory in directories)
            {
                // Each folder is added before its own subfolders, so every parent appears ahead of
                // its children in the result.
                results.Add(directory);
                string[] subDirs = DirectoryHelper.GetDirectories(directory);
                foreach (string subdir in subDirs)
                {
                    results.Add(subdir);
                }
            }
            return (string[])results.ToArray(typeof(string));
        }

        public static string[] GetFiles(string path)
        {
            System.Collections.ArrayList results = new System.Collections.ArrayList();
            string[] files = Directory.GetFileSystemEntries(path);
            foreach (string file in files)
            {
                // An entry that is not an existing file is treated as a folder and searched in
                // turn. The result holds files only, with the files of nested folders placed after
                // the file entries that come before them.
                if (System.IO.File.Exists(file))
                {
                    results.Add(file);
                }
                else
                {
                    string[] subDirFiles = 
                        DirectoryHelper.GetFiles(file);
                    foreach (string subDirFile in subDirFiles)
                    {
                        results.Add(subDirFile);
                    }
                }
            }
            return (string[])results.ToArray(typeof(string));
        }

        /// <summary>
        /// Creates a directory if it does not already exist and sets the supplied 
        /// security attributes on each directory it creates along the path.
        /// </summary>
        /// <param name="absPath">The path to create</param>
        /// <param name="dSec">The Security attributes to associate with the directory. </param>
        public static void CreateDirectory(string absPath, DirectorySecurity dSec)
        {
            // The search for the separator starts at index 2, so a path such as "C:\a\b" takes
            // "C:\" as the base and never tries to create the drive root. If no separator is found
            // at or after index 2, IndexOf returns -1, the base becomes empty and the whole path
            // is split.
            string basePath = absPath.Substring(0, absPath.IndexOf(System.IO.Path.DirectorySeparatorChar, 2) + 1);
            string[] paths = absPath.Substring(absPath.IndexOf(System.IO.Path.DirectorySeparatorChar, 2) + 1).Split(System.IO.Path.DirectorySeparatorChar);

            string currPath = basePath;
            for (int i = 0; i < paths.Length; i++)
            {
                // Empty segments come from doubled or trailing separators, as in "C:\a\\b\".
                // Skipping them keeps Path.Combine from repeating the same folder.
                if (paths[i] != "")
                {
                    currPath = System.IO.Path.Combine(currPath, paths[i]);
                    if (!System.IO.Directory.Exists(currPath))
                    {
                        // The permissions are applied only to folders created here. Folders that
                        // already exist along the path keep their current access rules.
                        System.IO.Directory.CreateDirectory(currPath).SetAccessControl(dSec);
                    }
                }
            }
        }

        public static void CopyDirectory(string sourceDirectory, string targetDirectory)
        {
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyDirectory(diSource, diTarget);
        }

        public static void CopyDirectory(DirectoryInfo source, DirectoryInfo target)
        {
            // A missing source copies nothing and throws no error.
            if (!Directory.Exists(source.FullName))
            {
                return;
            }

            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }
            // Copy each file into its new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                // The final argument overwrites any existing file of the same name in the target.
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyDirectory(diSourceSubDir, nextTargetSubDir);
            }
        }

    }
}
