using System.Xml.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class CommunicationController
    {
        /// <summary>
        /// The state HolderLineScope.CreateSalesOrderDetailXml keeps for one order line: the builder and the line. CreateChildXml turns a child
        /// line into its element through the same builder, so child lines nest to any depth.
        /// </summary>
        private sealed class LineHolder
        {
            public HolderLineScope scope;

            public SalesOrderDetail sod;

            internal XElement CreateChildXml(SalesOrderDetail child)
            {
                return this.scope.CreateSalesOrderDetailXml(child);
            }
        }
    }
}
