using System;
using System.Configuration;
using System.Data.Linq;

using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public class DataContextManager : DataContextManagerBase
    {
        /// <summary>
        /// The store's tables live in the DNN database, under DNN's own connection string entry.
        /// </summary>
        public static readonly string ConnectionStringName = "SiteSqlServer";

        /// <summary>
        /// Builds a new context on every call, with change tracking on.
        /// </summary>
        public override DataContext GetDataContext() { return GetDataContext(true); }

        /// <summary>
        /// Builds a new context. The cache loaders pass false: the entities they read are kept in
        /// the cache after the context is disposed, so they must be neither tracked nor able to
        /// load associations through it.
        /// </summary>
        public DataContext GetDataContext(bool objectTrackingEnabled)
        {
            var dataContext = new SolmeTecDataContext(ConfigurationManager.ConnectionStrings[ConnectionStringName].ConnectionString);
            dataContext.ObjectTrackingEnabled = objectTrackingEnabled;
            return dataContext;
        }

        public override Type GetDataContextType() { return typeof(SolmeTecDataContext); }
    }
}
