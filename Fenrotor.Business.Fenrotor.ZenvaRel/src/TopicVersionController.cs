/*
 * Reads, pages, counts, prunes and writes the stored versions of a topic. Reads order by
 * TopicVersionID, newest first unless another sort is given. Paged and pruning queries are raw SQL
 * whose {databaseOwner}{objectQualifier} tokens DNN replaces with the installation's table prefix.
 * Every method opens its own data context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Services.Cache;
using DotNetNuke.Framework;
using Fenrotor.Data;

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    public class TopicVersionController
    {
        /// <summary>
        /// Retrieves the specified Topic Version
        /// </summary>
        /// <param name="topicVersionID"></param>
        /// <returns></returns>
        public TopicVersion GetTopicVersion(int topicVersionID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.GetRepository<TopicVersion>().GetById(topicVersionID);
            }
        }

        public IEnumerable<TopicVersion> GetTopicVersions(int topicID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                // The highest TopicVersionID comes first, so the newest version heads the list.
                return ctx.GetRepository<TopicVersion>().Find("WHERE TopicID = @0 ORDER BY TopicVersionID DESC", topicID);
            }
        }

        /// <summary>
        /// Builds one page with OFFSET/FETCH, which needs an ORDER BY, so an empty sort falls back
        /// to the newest-first order. Example: startRowIndex 20 and maximumRows 10 return rows 21
        /// to 30. A maximumRows of 0 or less drops the FETCH clause and returns every row from the
        /// offset onward.
        /// </summary>
        public IEnumerable<TopicVersion> GetAll(string sortExpression, int maximumRows, int startRowIndex, int topicID)
        {
            if (string.IsNullOrEmpty(sortExpression))
            {
                sortExpression = "TopicVersionID DESC";
            }
            var query = @"SELECT * FROM {databaseOwner}{objectQualifier}ZenvaRel_TopicVersion
                            WHERE TopicID = @0
                            ORDER BY " + DataUtil.SanitizeSqlPartialExpression(sortExpression) + @"
                            OFFSET " + startRowIndex.ToString() + @" ROWS" +
                          (maximumRows > 0 ? @"
                            FETCH NEXT " + maximumRows.ToString() + @" ROWS ONLY" : "");
           
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.ExecuteQuery<TopicVersion>(CommandType.Text, query, topicID);
            }
        }

        /// <summary>
        /// Counts every version of the topic; the paging arguments do not limit the count.
        /// </summary>
        public int GetCount(string sortExpression, int maximumRows, int startRowIndex, int topicID)
        {
            // Passing 0 and 0 produces OFFSET 0 with no FETCH. All rows are loaded and then
            // counted in memory.
            return this.GetAll(sortExpression, 0, 0, topicID).Count();
        }

        /// <summary>
        /// Keeps the keepVersions highest TopicVersionIDs for the topic and deletes the rest.
        /// Example: with versions 1 to 8 and keepVersions 5, versions 1, 2 and 3 are removed. A
        /// keepVersions of 0 makes the subquery empty, so every version of the topic is deleted.
        /// </summary>
        public void DeleteExpired(int topicID, int keepVersions)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var sql = @"DELETE FROM {databaseOwner}{objectQualifier}ZenvaRel_TopicVersion
                        WHERE TopicID = @0 
                            AND TopicVersionID NOT IN 
                                    (SELECT TOP " + keepVersions.ToString() + @" TopicVersionID
                                     FROM {databaseOwner}{objectQualifier}ZenvaRel_TopicVersion";
                                    // The subquery must filter by the same topic. Otherwise TOP
                                    // would pick the newest IDs across all topics, and this topic
                                    // could lose versions it should keep.
                                    sql += " WHERE TopicID = @0";
                                sql += @" ORDER BY TopicVersionID DESC)";

                ctx.Execute(CommandType.Text, sql, topicID);
            }
        }

        /// <summary>
        /// Unlike TopicPermissionController, these writes remove no entry from DataCache.
        /// </summary>
        public void Delete(TopicVersion topicVersion)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.GetRepository<TopicVersion>().Delete(topicVersion);
            }
        }
        public void Update(TopicVersion topicVersion)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.GetRepository<TopicVersion>().Update(topicVersion);
            }
        }
        public void Insert(TopicVersion topicVersion)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.GetRepository<TopicVersion>().Insert(topicVersion);
            }
        }
    }
}
