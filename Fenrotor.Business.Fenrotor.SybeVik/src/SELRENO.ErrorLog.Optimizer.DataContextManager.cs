/*
 * Gives the business layer an OptimizerDataContext opened on the connection string named
 * ConnectionStringName in the application config.
 */
using System;
using System.Configuration;
using System.Data.Linq;

using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SybeVik
{
    public class DataContextManager : DataContextManagerBase
    {
        /// <summary>
        /// Throws NullReferenceException if the config has no connection string with that name.
        /// </summary>
        public override DataContext GetDataContext() { return new OptimizerDataContext(ConfigurationManager.ConnectionStrings["ConnectionStringName"].ConnectionString); }
        public override Type GetDataContextType() { return typeof(OptimizerDataContext); }
    }
}
