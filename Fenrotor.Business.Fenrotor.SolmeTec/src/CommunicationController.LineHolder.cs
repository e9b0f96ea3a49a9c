using System.Xml.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class CommunicationController
    {
        /// <summary>
        /// The state dz.azu keeps for one order line: the builder and the line. baa turns a child
        /// line into its element through the same builder, so child lines nest to any depth.
        /// </summary>
        private sealed class ea
        {
            public dz azz;

            public SalesOrderDetail sod;

            internal XElement baa(SalesOrderDetail child)
            {
                return this.azz.azu(child);
            }
        }
    }
}
