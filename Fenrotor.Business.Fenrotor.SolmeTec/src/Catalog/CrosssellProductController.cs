using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using DotNetNuke.Entities.Users;

using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Products offered in the cart: a cross-sell names the product that triggers it (none: any
    /// cart) and the product it offers.
    /// </summary>
    public class CrosssellProductController : ControllerBase<CrosssellProduct, DataContextManager>
    {
        public CrosssellProductController() { }

        public CrosssellProductController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// Published cross-sells in their date range whose trigger product is in the cart and whose
        /// offered product is not, in display order.
        /// </summary>
        public IEnumerable<CrosssellProduct> GetActiveCrosssellProductsBySalesOrder(SalesOrderSet salesOrderSet, int portalID)
        {
            var productIDs = CartProductIDs(salesOrderSet);
            var now = DateTime.Now;
            return this.CurrentDataContext.GetTable<CrosssellProduct>()
                .Where(c => c.PortalID == portalID && c.Published && (c.StartDate == null || c.StartDate <= now) && (c.StopDate == null || c.StopDate >= now))
                .OrderBy(c => c.DisplayOrder).ToList()
                .Where(c => (c.ProductID == null || productIDs.Contains(c.ProductID.Value)) && !productIDs.Contains(c.OfferProductID))
                .ToList();
        }

        /// <summary>
        /// True unless the cross-sell's availability rule says false for this cart and visitor.
        /// </summary>
        public bool IsAvailable(CrosssellProduct crosssellProduct, SalesOrderSet salesOrderSet, UserInfo userInfo, string remoteAddress, int portalID)
        {
            var item = new XElement("crosssellProduct",
                new XElement("crosssellProductId", crosssellProduct.CrosssellProductID),
                new XElement("offerProductId", crosssellProduct.OfferProductID),
                new XElement("salesOrder", CartProductIDs(salesOrderSet).Select(id => new XElement("productId", id))));
            return Rule.Evaluate(crosssellProduct.AvailabilityRule, ProductController.AvailabilityInput(item, null, userInfo, remoteAddress));
        }

        private static HashSet<int> CartProductIDs(SalesOrderSet salesOrderSet)
        {
            return new HashSet<int>(salesOrderSet.SalesOrderDetails
                .Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted && d.CachedProductVariant != null)
                .Select(d => d.CachedProductVariant.ProductID));
        }
    }
}
