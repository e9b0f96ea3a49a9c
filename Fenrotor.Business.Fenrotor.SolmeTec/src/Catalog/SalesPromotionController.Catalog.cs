using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using DotNetNuke.Entities.Users;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The promotions of a portal and the entry point that prices a variant with them (the rule
    /// evaluation itself is CalculatePromotionPrice). Active: switched on and within its dates.
    /// </summary>
    public partial class SalesPromotionController
    {
        private const string CacheName = "ActiveSalesPromotions";

        public SalesPromotionController() { }

        public SalesPromotionController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public SalesPromotion GetSalesPromotion(int salesPromotionID)
        {
            return this.CurrentDataContext.GetTable<SalesPromotion>().Where(sp => sp.SalesPromotionID == salesPromotionID).FirstOrDefault();
        }

        public IQueryable<SalesPromotion> GetSalesPromotions(int portalID)
        {
            return this.CurrentDataContext.GetTable<SalesPromotion>().Where(sp => sp.PortalID == portalID).OrderBy(sp => sp.DisplayOrder);
        }

        /// <summary>
        /// The active promotions of one type, in display order (the order their rules run in).
        /// </summary>
        public List<SalesPromotion> GetCachedActiveSalesPromotionsByPromotionType(int portalID, SalesPromotionType promotionType)
        {
            var now = DateTime.UtcNow;
            return CatalogCache.GetList<SalesPromotion>(CacheName, portalID, dc => dc.GetTable<SalesPromotion>().Where(sp => sp.PortalID == portalID && sp.Active).OrderBy(sp => sp.DisplayOrder))
                .Where(sp => sp.PromotionType == (int)promotionType && (sp.StartDate == null || sp.StartDate <= now) && (sp.StopDate == null || sp.StopDate >= now)).ToList();
        }

        /// <summary>
        /// Sets productVariant.PromotionPrice for the quantity bought (null when no promotion applies).
        /// </summary>
        public void CalculateProductPromotion(ProductVariant productVariant, int quantity, DateTime? bookingStartDate, DateTime? bookingStopDate, XElement extension, int portalID, UserInfo user, string userName)
        {
            this.CalculatePromotionPrice(productVariant, quantity, bookingStartDate, bookingStopDate, extension, portalID, user, userName);
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }
    }
}
