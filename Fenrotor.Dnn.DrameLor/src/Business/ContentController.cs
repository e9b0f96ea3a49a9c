using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Data;

namespace Fenrotor.Business.Fenrotor.DrameLor
{
    public class ContentController
    {
        /// <summary>
        /// Retrieves the specified content row (the published content or a version).
        /// </summary>
        public Content GetContent(int contentID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.GetRepository<Content>().GetById(contentID);
            }
        }

        /// <summary>
        /// The content of the module: its row without a version number, or null.
        /// </summary>
        public Content GetContentByModule(int moduleID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.GetRepository<Content>().Find("WHERE ModuleID = @0 AND Version IS NULL", moduleID).FirstOrDefault();
            }
        }

        /// <summary>
        /// The kept versions of the module, newest first.
        /// </summary>
        public IEnumerable<ContentVersion> GetVersionsByModule(int moduleID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.GetRepository<ContentVersion>().Find("WHERE ModuleID = @0 AND Version IS NOT NULL ORDER BY Version DESC", moduleID);
            }
        }

        /// <summary>
        /// Deletes all but the newest maxVersions versions of the module; with 0 every version is deleted.
        /// </summary>
        public void TrimVersions(int moduleID, int maxVersions)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var repository = ctx.GetRepository<ContentVersion>();
                foreach (var version in GetVersionsByModule(moduleID).Skip(System.Math.Max(maxVersions, 0)).ToList())
                {
                    repository.Delete(version);
                }
            }
        }

        public void Insert(Content content)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.GetRepository<Content>().Insert(content);
            }
        }

        public void Update(Content content)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.GetRepository<Content>().Update(content);
            }
        }
    }
}
