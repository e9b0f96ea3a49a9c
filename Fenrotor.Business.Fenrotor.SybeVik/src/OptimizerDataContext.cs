/*
 * LINQ to SQL data context for the optimizer's two tables. It is built on the DotNetNuke
 * data-context base and mapped by the attributes on the entity classes. ViewStates and
 * Configurations each return this context's table for their entity.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Web;

namespace Fenrotor.Business.Fenrotor.SybeVik
{
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="FenrotorDNN")]
	public class OptimizerDataContext : System.Data.Linq.ModelAdapter.Dnn.DotNetNukeDataContext
	{
		
		/// <summary>
		/// Static, so every instance created through the one-argument constructor shares mapping
		/// metadata that is built once.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
		public OptimizerDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public OptimizerDataContext(string connection, MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}

        public OptimizerDataContext(System.Data.IDbConnection connection, MappingSource mappingSource)
            : base(connection, mappingSource)
        {

        }
		
		public System.Data.Linq.Table<ViewState> ViewStates
		{
			get
			{
				return this.GetTable<ViewState>();
			}
		}
		
		public System.Data.Linq.Table<Configuration> Configurations
		{
			get
			{
				return this.GetTable<Configuration>();
			}
		}
	}
}
