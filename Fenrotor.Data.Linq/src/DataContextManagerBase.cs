/*
 * Hands out DataContext instances from a subclass's GetDataContext and shares one per context
 * type: within an ASP.NET request through HttpContext.Items, otherwise per thread in a static
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.Linq;

namespace Fenrotor.Data.Linq
{
    public abstract class DataContextManagerBase
	{
        /// <summary>
        /// Random per AppDomain and appended to Items keys, so they do not collide with other
        /// entries.
        /// </summary>
        private static string httpContextKey = Guid.NewGuid().ToString();

        [ThreadStatic]
        private static Dictionary<string, DataContext> currentDataContexts;

        public abstract DataContext GetDataContext();

        public virtual Type GetDataContextType()
        {
            // Creates a context only to read its type.
            return GetDataContext().GetType();
        }

        public virtual DataContext GetSharedDataContext(Type dataContextType)
        {
            if (HttpContext.Current != null)
            {
                if (!HttpContext.Current.Items.Contains(dataContextType.FullName + httpContextKey))
                {
                    HttpContext.Current.Items[dataContextType.FullName + httpContextKey] = GetDataContext();
                }

                return (DataContext)HttpContext.Current.Items[dataContextType.FullName + httpContextKey];
            }
            else
            {
                if (currentDataContexts == null)
                {
                    currentDataContexts = new Dictionary<string, DataContext>();
                }

                if (!currentDataContexts.ContainsKey(dataContextType.FullName))
                {
                    currentDataContexts[dataContextType.FullName] = GetDataContext();
                }

                return currentDataContexts[dataContextType.FullName];
            }
        }
	}
}
