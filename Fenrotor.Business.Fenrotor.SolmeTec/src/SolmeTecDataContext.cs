/*
 * Binds the store's entity classes to the database through LINQ to SQL. The class attribute names
 * the database, one static attribute mapping source serves all instances, and each constructor
 * passes a connection string or open connection, with a mapping source, to the base context. These
 * properties cover configuration, favorites, funds, fund history and product inventory; the order
 * tables are in the other part of this partial class.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	/// <summary>
	/// LINQ to SQL context over the store's tables (Sql/SolmeTec.sql).
	/// </summary>
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="FenrotorDNN")]
	public partial class SolmeTecDataContext : System.Data.Linq.ModelAdapter.Dnn.DotNetNukeDataContext
	{
		/// <summary>
		/// Attribute-based mapping that reads the Table, Column and Association attributes on the
		/// entity classes.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		/// <summary>
		/// Instances built here share the static mapping source, so the attribute model is built
		/// once and reused for every context.
		/// </summary>
		public SolmeTecDataContext(string connection) :
				base(connection, mappingSource)
		{
		}

		public SolmeTecDataContext(string connection, MappingSource mappingSource) :
				base(connection, mappingSource)
		{
		}

		public SolmeTecDataContext(System.Data.IDbConnection connection, MappingSource mappingSource) :
				base(connection, mappingSource)
		{
		}

		public System.Data.Linq.Table<Configuration> Configurations
		{
			get { return this.GetTable<Configuration>(); }
		}

		public System.Data.Linq.Table<Favorite> Favorites
		{
			get { return this.GetTable<Favorite>(); }
		}

		public System.Data.Linq.Table<Fund> Funds
		{
			get { return this.GetTable<Fund>(); }
		}

		public System.Data.Linq.Table<FundHistory> FundHistories
		{
			get { return this.GetTable<FundHistory>(); }
		}

		public System.Data.Linq.Table<ProductInventory> ProductInventories
		{
			get { return this.GetTable<ProductInventory>(); }
		}
	}
}
