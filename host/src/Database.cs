// First start: the DNN stand-in's SQL script and each module's SQL scripts run on the empty database,
// as DNN runs a module's install scripts (batches split at "GO", DNN's tokens replaced).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;

namespace Fenrotor.Host
{
    public static class Database
    {
        public const string ConnectionStringName = "SiteSqlServer";

        /// <summary>The database file named by the connection string ("Data Source"), under App_Data when relative.</summary>
        public static string FilePath(string appRoot)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConfigurationManager.ConnectionStrings[ConnectionStringName].ConnectionString };
            object source;
            if (!builder.TryGetValue("Data Source", out source)) return null;
            string path = ((string)source).Replace("|DataDirectory|", Path.Combine(appRoot, "App_Data") + Path.DirectorySeparatorChar);
            return Path.IsPathRooted(path) ? path : Path.Combine(appRoot, path);
        }

        /// <summary>Runs the scripts when the database file does not exist yet; true when it did.</summary>
        public static bool InstallOnFirstStart(string appRoot, string repoRoot)
        {
            string file = FilePath(appRoot);
            if (file == null || File.Exists(file)) return false;
            Directory.CreateDirectory(Path.GetDirectoryName(file));

            var scripts = new List<string>();
            scripts.AddRange(ScriptsIn(Path.Combine(repoRoot, "stubs", "DotNetNuke")));
            foreach (var folder in SiteFile.Modules.SelectMany(m => m.SqlFolders).Distinct())
                scripts.AddRange(ScriptsIn(Path.Combine(repoRoot, folder)));

            try
            {
                RunScripts(scripts);
            }
            catch
            {
                // A half-made database would count as made on the next start.
                File.Delete(file);
                throw;
            }
            return true;
        }

        /// <summary>As DNN's installer: each module's business controller that is IUpgradeable is called
        /// with each of the module's versions ("upgradeVersions" in site.xml), once per controller.</summary>
        public static void UpgradeModules()
        {
            foreach (var module in SiteFile.Modules.Where(m => m.UpgradeVersions.Length > 0 && m.Info.DesktopModule != null && !string.IsNullOrEmpty(m.Info.DesktopModule.BusinessControllerClass))
                .GroupBy(m => m.Info.DesktopModule.BusinessControllerClass).Select(g => g.First()))
            {
                try
                {
                    var controller = Activator.CreateInstance(Type.GetType(module.Info.DesktopModule.BusinessControllerClass, true)) as IUpgradeable;
                    if (controller == null) continue;
                    foreach (var version in module.UpgradeVersions) controller.UpgradeModule(version);
                }
                catch (Exception ex)
                {
                    Exceptions.LogException(ex);
                }
            }
        }

        private static void RunScripts(List<string> scripts)
        {
            // DNN's own script runner splits the batches and replaces the tokens.
            foreach (var script in scripts)
            {
                string errors = DataProvider.Instance().ExecuteScript(File.ReadAllText(script));
                if (errors.Length > 0) throw new InvalidOperationException(script + ": " + errors);
            }
        }

        private static IEnumerable<string> ScriptsIn(string folder)
        {
            if (!Directory.Exists(folder)) return new string[0];
            return Directory.GetFiles(folder, "*.sql", SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar) && !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .OrderBy(f => f, StringComparer.Ordinal);
        }
    }
}
