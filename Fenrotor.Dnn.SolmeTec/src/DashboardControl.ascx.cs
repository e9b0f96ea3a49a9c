/*
 * Builds a store administration dashboard for a DotNetNuke module, and does all of its work on the
 * first, non-postback load of the page. It first checks that the portal has live instances of the
 * five storefront module definitions it needs and shows one combined warning for any that are
 * missing. It then points every status hyperlink at a filtered order search. It fetches one
 * two-year sales-by-date report and reads it through five SalesSnapshotItem objects, one per
 * period, to fill current-versus-previous revenue, order count and average order labels. It counts
 * orders per order, payment, shipping and recurring status, emits a chart script from the newest
 * 25 report rows, lists items from a cached remote news feed, and shows the assembly version with
 * either a free-trial note or the licensed editions.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.UserControls;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using System.ComponentModel;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;
using Fenrotor.Net;

namespace Fenrotor.Dnn.SolmeTec {
  /// <summary>
  /// Code-behind for the dashboard user control. The protected fields below are bound by ASP.NET to
  /// the markup controls with the same IDs, so renaming a field needs the same change in the .ascx
  /// file. PortalId, SellerID, SessionStore and GetPortalModuleContext come from
  /// StorefrontPortalModuleBase. When SellerID has a value, every report query in Page_Load takes
  /// the overload that receives it, which narrows the figures to that seller.
  /// </summary>
  public class DashboardControl : StorefrontPortalModuleBase {
    #region Controls

    /// <summary>
    /// Receives the warning control built when required storefront modules are missing. Nothing is
    /// added to it when all five definitions have a live instance.
    /// </summary>
    protected PlaceHolder MessagePlaceHolder;
    /// <summary>
    /// Grand total of NumberOfOrders over every row of the order status report. Unlike the
    /// per-status labels, it is always written and shows 0 when the report is empty.
    /// </summary>
    protected Label TotalOrderStatusTotalLabel;
    protected Label OrderSubHeaderLabel;
    protected Label PaymentSubHeaderLabel;
    protected Label ShipmentSubHeaderLabel;
    /// <summary>
    /// Grand total over every row of the recurring order status report. It is always written, like
    /// the order total.
    /// </summary>
    protected Label TotalRecurringOrderStatusTotalLabel;
    protected Label RecurringOrderSubHeaderLabel;
    /// <summary>
    /// Each status has a Label for its count and a HyperLink to the matching search. The Label is
    /// only written when the report holds at least one row for that status, so with no such orders
    /// it keeps whatever text the markup gives it.
    /// </summary>
    protected Label IncompleteOrderStatusTotalLabel;
    protected HyperLink IncompleteOrderStatusHyperLink;
    /// <summary>
    /// Payment pairs count rows by SalesPaymentStatus, independently of their order status. Their
    /// links filter the orders page by payment status instead of by order status.
    /// </summary>
    protected Label PaymentIncompleteOrderStatusTotalLabel;
    protected HyperLink PaymentIncompleteOrderStatusHyperLink;
    /// <summary>
    /// Shipping pairs count rows by ShippingStatus, so one report row can add to an order count, a
    /// payment count and a shipping count at the same time.
    /// </summary>
    protected Label ShippingNotRequiredOrderStatusTotalLabel;
    protected HyperLink ShippingNotRequiredOrderStatusHyperLink;
    /// <summary>
    /// Recurring pairs read a separate report returned by RecurringSalesOrderController, and their
    /// links go to the recurring orders page rather than the orders page.
    /// </summary>
    protected Label RecurringOrderActiveOrderStatusTotalLabel;
    protected HyperLink RecurringOrderActiveOrderStatusHyperLink;
    protected Label PendingOrderStatusTotalLabel;
    protected HyperLink PendingOrderStatusHyperLink;
    protected Label PaymentPendingOrderStatusTotalLabel;
    protected HyperLink PaymentPendingOrderStatusHyperLink;
    protected Label ShippingNotShippedOrderStatusTotalLabel;
    protected HyperLink ShippingNotShippedOrderStatusHyperLink;
    protected Label RecurringOrderHoldOrderStatusTotalLabel;
    protected HyperLink RecurringOrderHoldOrderStatusHyperLink;
    protected Label QuotedOrderStatusTotalLabel;
    protected HyperLink QuotedOrderStatusHyperLink;
    protected Label PaymentPaidOrderStatusTotalLabel;
    protected HyperLink PaymentPaidOrderStatusHyperLink;
    protected Label ShippingPackingOrderStatusTotalLabel;
    protected HyperLink ShippingPackingOrderStatusHyperLink;
    protected Label RecurringOrderInvalidOrderStatusTotalLabel;
    protected HyperLink RecurringOrderInvalidOrderStatusHyperLink;
    protected Label PreorderedOrderStatusTotalLabel;
    protected HyperLink PreorderedOrderStatusHyperLink;
    protected Label PaymentDeclinedOrderStatusTotalLabel;
    protected HyperLink PaymentDeclinedOrderStatusHyperLink;
    protected Label ShippingPackedOrderStatusTotalLabel;
    protected HyperLink ShippingPackedOrderStatusHyperLink;
    protected Label RecurringOrderCancelledOrderStatusTotalLabel;
    protected HyperLink RecurringOrderCancelledOrderStatusHyperLink;
    protected Label OrderedOrderStatusTotalLabel;
    protected HyperLink OrderedOrderStatusHyperLink;
    protected Label PaymentRefundedOrderStatusTotalLabel;
    protected HyperLink PaymentRefundedOrderStatusHyperLink;
    protected Label ShippingDispatchingOrderStatusTotalLabel;
    protected HyperLink ShippingDispatchingOrderStatusHyperLink;
    protected Label ProcessingOrderStatusTotalLabel;
    protected HyperLink ProcessingOrderStatusHyperLink;
    protected Label PaymentCancelledOrderStatusTotalLabel;
    protected HyperLink PaymentCancelledOrderStatusHyperLink;
    protected Label ShippingShippedOrderStatusTotalLabel;
    protected HyperLink ShippingShippedOrderStatusHyperLink;
    protected Label CompletedOrderStatusTotalLabel;
    protected HyperLink CompletedOrderStatusHyperLink;
    protected Label ShippingUndeliverableOrderStatusTotalLabel;
    protected HyperLink ShippingUndeliverableOrderStatusHyperLink;
    protected Label DeclinedOrderStatusTotalLabel;
    protected HyperLink DeclinedOrderStatusHyperLink;
    protected Label CancelledOrderStatusTotalLabel;
    protected HyperLink CancelledOrderStatusHyperLink;
    /// <summary>
    /// The snapshot area has one tab label and one details panel for each period: day, week, month,
    /// quarter and year. Page_Load fills only the figures inside the panels.
    /// </summary>
    protected Panel SalesSnapshotTabPanel;
    protected Label DaySalesSnapshotDetailsViewTabLabel;
    protected Label WeekSalesSnapshotDetailsViewTabLabel;
    protected Label MonthSalesSnapshotDetailsViewTabLabel;
    protected Label QuarterSalesSnapshotDetailsViewTabLabel;
    protected Label YearSalesSnapshotDetailsViewTabLabel;
    /// <summary>
    /// Each period panel has three rows: revenue, number of orders and average order value. Each
    /// row has a previous value, a current value and a percent change label. The LabelControl
    /// fields hold the row captions and are not written in Page_Load.
    /// </summary>
    protected Panel DaySalesSnapshotDetailsViewPanel;
    protected Label YesterdayLabel;
    protected Label TodayLabel;
    protected Label PercentChangeTodayLabel;
    protected LabelControl RevenueByDayLabelControl;
    protected Label RevenueYesterdayLabel;
    protected Label RevenueTodayLabel;
    protected Label PercentChangeRevenueTodayLabel;
    protected LabelControl NumberOfOrdersByDayLabelControl;
    protected Label NumberOfOrdersYesterdayLabel;
    protected Label NumberOfOrdersTodayLabel;
    protected Label PercentChangeNumberOfOrdersTodayLabel;
    protected LabelControl AvgOrderValueByDayLabelControl;
    protected Label AvgOrderValueYesterdayLabel;
    protected Label AvgOrderValueTodayLabel;
    protected Label PercentChangeAvgOrderValueTodayLabel;
    /// <summary>
    /// Week figures compare the days from the latest Sunday through today with the seven days
    /// before that Sunday.
    /// </summary>
    protected Panel WeekSalesSnapshotDetailsViewPanel;
    protected Label LastWeekLabel;
    protected Label ThisWeekLabel;
    protected Label PercentChangeThisWeekLabel;
    protected LabelControl RevenueByWeekLabelControl;
    protected Label RevenueLastWeekLabel;
    protected Label RevenueThisWeekLabel;
    protected Label PercentChangeRevenueThisWeekLabel;
    protected LabelControl NumberOfOrdersByWeekLabelControl;
    protected Label NumberOfOrdersLastWeekLabel;
    protected Label NumberOfOrdersThisWeekLabel;
    protected Label PercentChangeNumberOfOrdersThisWeekLabel;
    protected LabelControl AvgOrderValueByWeekLabelControl;
    protected Label AvgOrderValueLastWeekLabel;
    protected Label AvgOrderValueThisWeekLabel;
    protected Label PercentChangeAvgOrderValueThisWeekLabel;
    /// <summary>
    /// Month figures compare this month so far with the whole of last month.
    /// </summary>
    protected Panel MonthSalesSnapshotDetailsViewPanel;
    protected Label LastMonthLabel;
    protected Label ThisMonthLabel;
    protected Label PercentChangeThisMonthLabel;
    protected LabelControl RevenueByMonthLabelControl;
    protected Label RevenueLastMonthLabel;
    protected Label RevenueThisMonthLabel;
    protected Label PercentChangeRevenueThisMonthLabel;
    protected LabelControl NumberOfOrdersByMonthLabelControl;
    protected Label NumberOfOrdersLastMonthLabel;
    protected Label NumberOfOrdersThisMonthLabel;
    protected Label PercentChangeNumberOfOrdersThisMonthLabel;
    protected LabelControl AvgOrderValueByMonthLabelControl;
    protected Label AvgOrderValueLastMonthLabel;
    protected Label AvgOrderValueThisMonthLabel;
    protected Label PercentChangeAvgOrderValueThisMonthLabel;
    /// <summary>
    /// Quarter figures compare the whole current calendar quarter, through its last day, with the
    /// whole previous quarter.
    /// </summary>
    protected Panel QuarterSalesSnapshotDetailsViewPanel;
    protected Label LastQuarterLabel;
    protected Label ThisQuarterLabel;
    protected Label PercentChangeThisQuarterLabel;
    protected LabelControl RevenueByQuarterLabelControl;
    protected Label RevenueLastQuarterLabel;
    protected Label RevenueThisQuarterLabel;
    protected Label PercentChangeRevenueThisQuarterLabel;
    protected LabelControl NumberOfOrdersByQuarterLabelControl;
    protected Label NumberOfOrdersLastQuarterLabel;
    protected Label NumberOfOrdersThisQuarterLabel;
    protected Label PercentChangeNumberOfOrdersThisQuarterLabel;
    protected LabelControl AvgOrderValueByQuarterLabelControl;
    protected Label AvgOrderValueLastQuarterLabel;
    protected Label AvgOrderValueThisQuarterLabel;
    protected Label PercentChangeAvgOrderValueThisQuarterLabel;
    /// <summary>
    /// Year figures compare this year so far with the whole of last year.
    /// </summary>
    protected Panel YearSalesSnapshotDetailsViewPanel;
    protected Label LastYearLabel;
    protected Label ThisYearLabel;
    protected Label PercentChangeThisYearLabel;
    protected LabelControl RevenueByYearLabelControl;
    protected Label RevenueLastYearLabel;
    protected Label RevenueThisYearLabel;
    protected Label PercentChangeRevenueThisYearLabel;
    protected LabelControl NumberOfOrdersByYearLabelControl;
    protected Label NumberOfOrdersLastYearLabel;
    protected Label NumberOfOrdersThisYearLabel;
    protected Label PercentChangeNumberOfOrdersThisYearLabel;
    protected LabelControl AvgOrderValueByYearLabelControl;
    protected Label AvgOrderValueLastYearLabel;
    protected Label AvgOrderValueThisYearLabel;
    protected Label PercentChangeAvgOrderValueThisYearLabel;
    /// <summary>
    /// Link to the store's features settings page. It carries this page as ReturnUrl plus one extra
    /// appended parameter.
    /// </summary>
    protected HyperLink AddFeaturesHyperLink;
    /// <summary>
    /// Filled with at most four items from the news feed. It stays empty when the feed text is
    /// empty or fetching or parsing fails before the first item.
    /// </summary>
    protected BulletedList NewsBulletedList;
    /// <summary>
    /// Shows the executing assembly's version, followed by either a free-trial suffix or the
    /// upper-cased licensed editions.
    /// </summary>
    protected Literal VersionLiteral;
    protected DotNetNuke.Web.UI.WebControls.DnnWindow AutoInstallDnnWindow;
    protected PlaceHolder AutoInstallPlaceHolder;

    #endregion

    #region Event Handlers

    /// <summary>
    /// All work sits inside the IsPostBack check, so the dashboard is computed once on the first
    /// request. On a postback every control keeps the state ASP.NET restores for it.
    /// salesPerformanceByDateReportItems feeds both the five snapshots and the chart, and it must
    /// be read by the snapshots before it is trimmed to 25 rows. Only the news block is wrapped in
    /// a try. A failure anywhere else, including the license lookup at the end, propagates out of
    /// the handler.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e) {
      if (!this.IsPostBack) {
        // Passing false to Redirect does not end the response, so the rest of this handler still
        // runs and fills the controls even though the browser is sent to the install target.
        if (Configuration.GeneralInstallAutoActive) {
          this.Response.Redirect(Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetInstall[1337] } }), false);
        }

        // Sets the UserContext session value to the NullString token on every first load of the
        // dashboard.
        this.SessionStore.SetValue(Global.SessionKeys.UserContext, Global.Tokens.NullString[41872]);

        // Collects one message per missing storefront module. They are joined into a single
        // warning further down.
        var messages = new List<string>();

        // GetModulesByDefinition lists the definition's module instances in the portal, and each
        // check counts only instances whose IsDeleted is false. A portal whose only cart module is
        // marked deleted therefore still gets the message.
        var cartModules = ModuleController.Instance.GetModulesByDefinition(this.PortalId, Global.ModuleDefinitionNames.Cart).Cast<ModuleInfo>().ToList();

        if (cartModules.Where(c => !c.IsDeleted).Count() == 0) {
          messages.Add(Global.Tokens.ConfigureMessageFormat[39789]);
        }

        // The same check runs for the checkout, confirmation, product detail and product list
        // definitions. Each missing one adds its own message, so the warning can name up to five
        // modules.
        var checkoutModules = ModuleController.Instance.GetModulesByDefinition(this.PortalId, Global.ModuleDefinitionNames.Checkout).Cast<ModuleInfo>().ToList();

        if (checkoutModules.Where(c => !c.IsDeleted).Count() == 0) {
          messages.Add(Global.Tokens.ConfigureMessageFormat[39839]);
        }

        var confirmationModules = ModuleController.Instance.GetModulesByDefinition(this.PortalId, Global.ModuleDefinitionNames.Confirmation).Cast<ModuleInfo>().ToList();

        if (confirmationModules.Where(c => !c.IsDeleted).Count() == 0) {
          messages.Add(Global.Tokens.ConfigureMessageFormat[39915]);
        }

        var productDetailModules = ModuleController.Instance.GetModulesByDefinition(this.PortalId, Global.ModuleDefinitionNames.ProductDetail).Cast<ModuleInfo>().ToList();

        if (productDetailModules.Where(c => !c.IsDeleted).Count() == 0) {
          messages.Add(Global.Tokens.ConfigureMessageFormat[40090]);
        }

        var productListModules = ModuleController.Instance.GetModulesByDefinition(this.PortalId, Global.ModuleDefinitionNames.ProductList).Cast<ModuleInfo>().ToList();

        if (productListModules.Where(c => !c.IsDeleted).Count() == 0) {
          messages.Add(Global.Tokens.ConfigureMessageFormat[40146]);
        }

        // If, say, cart and checkout are missing, their two messages are joined with the separator
        // token and placed into the ConfigureMessage format together with a RouteUrl link to the
        // modules page. Skin.GetModuleMessageControl turns the result into a yellow warning, which
        // is added to MessagePlaceHolder.
        if (messages.Count > 0) {
          this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Format(Global.Tokens.ConfigureMessage[40205], string.Join(Global.Tokens.ConfigureMessageSeparator[42479], messages.ToArray()), Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetModules[42600] } })), ModuleMessage.ModuleMessageType.YellowWarning));
        }

        // One controller instance serves both the date report and the order status report queries
        // below.
        var salesOrderController = new SalesOrderController();

        // Each order-status link routes to the orders target with the status enum's integer value
        // as the search filter. ReturnUrl is set to this request's raw URL so the search page can
        // send the user back here. A new status needs a link line here, a field pair above and a
        // count block below, all in matching style.
        IncompleteOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[42954] }, { Global.QueryStringKeys.SearchSalesOrderStatus, ((int)SalesOrderStatusType.Incomplete).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        PendingOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43027] }, { Global.QueryStringKeys.SearchSalesOrderStatus, ((int)SalesOrderStatusType.Pending).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        QuotedOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43074] }, { Global.QueryStringKeys.SearchSalesOrderStatus, ((int)SalesOrderStatusType.Quoted).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        PreorderedOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43141] }, { Global.QueryStringKeys.SearchSalesOrderStatus, ((int)SalesOrderStatusType.Preordered).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        OrderedOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43208] }, { Global.QueryStringKeys.SearchSalesOrderStatus, ((int)SalesOrderStatusType.Ordered).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        ProcessingOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43272] }, { Global.QueryStringKeys.SearchSalesOrderStatus, ((int)SalesOrderStatusType.Processing).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        CompletedOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43338] }, { Global.QueryStringKeys.SearchSalesOrderStatus, ((int)SalesOrderStatusType.Completed).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        DeclinedOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43402] }, { Global.QueryStringKeys.SearchSalesOrderStatus, ((int)SalesOrderStatusType.Declined).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        CancelledOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43452] }, { Global.QueryStringKeys.SearchSalesOrderStatus, ((int)SalesOrderStatusType.Cancelled).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        // Payment links send the NullString token in the order-status filter and put the enum
        // value in SearchSalesOrderSalesPaymentStatus, so the search selects by payment status
        // alone.
        PaymentIncompleteOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43502] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[43510] }, { Global.QueryStringKeys.SearchSalesOrderSalesPaymentStatus, ((int)SalesPaymentStatusType.Incomplete).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        PaymentPendingOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43558] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[43566] }, { Global.QueryStringKeys.SearchSalesOrderSalesPaymentStatus, ((int)SalesPaymentStatusType.Pending).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        PaymentPaidOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43614] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[43622] }, { Global.QueryStringKeys.SearchSalesOrderSalesPaymentStatus, ((int)SalesPaymentStatusType.Paid).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        PaymentDeclinedOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43670] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[43678] }, { Global.QueryStringKeys.SearchSalesOrderSalesPaymentStatus, ((int)SalesPaymentStatusType.Declined).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        PaymentRefundedOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43726] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[43734] }, { Global.QueryStringKeys.SearchSalesOrderSalesPaymentStatus, ((int)SalesPaymentStatusType.Refunded).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        PaymentCancelledOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43782] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[43790] }, { Global.QueryStringKeys.SearchSalesOrderSalesPaymentStatus, ((int)SalesPaymentStatusType.Cancelled).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        // Shipping links follow the same pattern as the payment links, but place the filter in
        // SearchSalesOrderShippingStatus.
        ShippingNotRequiredOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43838] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[43846] }, { Global.QueryStringKeys.SearchSalesOrderShippingStatus, ((int)ShippingStatusType.NotRequired).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        ShippingNotShippedOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43894] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[43908] }, { Global.QueryStringKeys.SearchSalesOrderShippingStatus, ((int)ShippingStatusType.NotShipped).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        ShippingPackingOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[43956] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[43970] }, { Global.QueryStringKeys.SearchSalesOrderShippingStatus, ((int)ShippingStatusType.Packing).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        ShippingPackedOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[44020] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[44034] }, { Global.QueryStringKeys.SearchSalesOrderShippingStatus, ((int)ShippingStatusType.Packed).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        ShippingDispatchingOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[44084] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[44094] }, { Global.QueryStringKeys.SearchSalesOrderShippingStatus, ((int)ShippingStatusType.Dispatching).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        ShippingShippedOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[44142] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[44154] }, { Global.QueryStringKeys.SearchSalesOrderShippingStatus, ((int)ShippingStatusType.Shipped).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        ShippingUndeliverableOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetOrders[44198] }, { Global.QueryStringKeys.SearchSalesOrderStatus, Global.Tokens.NullString[44212] }, { Global.QueryStringKeys.SearchSalesOrderShippingStatus, ((int)ShippingStatusType.Undeliverable).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        // Recurring links route to the recurring orders target and pass only
        // SearchRecurringSalesOrderStatus, with no NullString order-status entry.
        RecurringOrderActiveOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetRecurringOrders[44256] }, { Global.QueryStringKeys.SearchRecurringSalesOrderStatus, ((int)RecurringSalesOrderStatusType.Active).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        RecurringOrderHoldOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetRecurringOrders[44326] }, { Global.QueryStringKeys.SearchRecurringSalesOrderStatus, ((int)RecurringSalesOrderStatusType.OnHold).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        RecurringOrderInvalidOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetRecurringOrders[44398] }, { Global.QueryStringKeys.SearchRecurringSalesOrderStatus, ((int)RecurringSalesOrderStatusType.Invalid).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
        RecurringOrderCancelledOrderStatusHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetRecurringOrders[44464] }, { Global.QueryStringKeys.SearchRecurringSalesOrderStatus, ((int)RecurringSalesOrderStatusType.Cancelled).ToString() }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });

        // One query covers all five snapshots and the chart. Going 731 days back from now always
        // reaches 1 January of the previous year, the earliest date any snapshot asks for. For
        // example, on 31 December of a leap year that date is 730 days earlier.
        var salesPerformanceByDateReportItems = (this.SellerID.HasValue)
          ? salesOrderController.GetSalesPerformanceByDateReportItems(this.PortalId, this.SellerID, DateTime.UtcNow.AddDays(-731), DateTime.UtcNow)
          : salesOrderController.GetSalesPerformanceByDateReportItems(this.PortalId, DateTime.UtcNow.AddDays(-731), DateTime.UtcNow);

        // Seeds eight revenue labels with the portal's primary-currency rendering of 0.00. The
        // text is formatted once and copied to the other seven day, week, month and year labels.
        this.RevenueYesterdayLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, 0.00M);
        this.RevenueTodayLabel.Text = this.RevenueYesterdayLabel.Text;
        this.RevenueLastWeekLabel.Text = this.RevenueYesterdayLabel.Text;
        this.RevenueThisWeekLabel.Text = this.RevenueYesterdayLabel.Text;
        this.RevenueLastMonthLabel.Text = this.RevenueYesterdayLabel.Text;
        this.RevenueThisMonthLabel.Text = this.RevenueYesterdayLabel.Text;
        this.RevenueLastYearLabel.Text = this.RevenueYesterdayLabel.Text;
        this.RevenueThisYearLabel.Text = this.RevenueYesterdayLabel.Text;

        // In the day snapshot, the third and fourth arguments are both today's UTC date and the
        // fifth and sixth are both yesterday's, so each side covers a single day. The first two
        // arguments are view-state key tokens handed to SalesSnapshotItem.
        var todaysSalesSnapshotItem = new SalesSnapshotItem(Global.Tokens.DaySalesSnapshotDateViewState[44476], Global.Tokens.DaySalesSnapshotPreviousDateViewState[44502], DateTime.UtcNow.Date, DateTime.UtcNow.Date, DateTime.UtcNow.AddDays(-1).Date, DateTime.UtcNow.AddDays(-1).Date);

        // The snapshot's properties read below are used only after this call has loaded it from
        // the shared report rows.
        todaysSalesSnapshotItem.LoadFromSalesPerformanceByDateReportItems(salesPerformanceByDateReportItems);

        // Revenue and order counts are always written, so a day with no sales shows the currency's
        // zero and 0.
        this.RevenueTodayLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, todaysSalesSnapshotItem.CurrentRevenue);
        this.RevenueYesterdayLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, todaysSalesSnapshotItem.PreviousRevenue);
        this.NumberOfOrdersTodayLabel.Text = todaysSalesSnapshotItem.CurrentNumberOfOrders.ToString();
        this.NumberOfOrdersYesterdayLabel.Text = todaysSalesSnapshotItem.PreviousNumberOfOrders.ToString();

        // The average order amounts and all percent changes are nullable. A null leaves its label
        // with the markup text instead of writing a number.
        if (todaysSalesSnapshotItem.CurrentAvgOrderAmount.HasValue)
          this.AvgOrderValueTodayLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, todaysSalesSnapshotItem.CurrentAvgOrderAmount.Value);

        if (todaysSalesSnapshotItem.PreviousAvgOrderAmount.HasValue)
          this.AvgOrderValueYesterdayLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, todaysSalesSnapshotItem.PreviousAvgOrderAmount.Value);

        // Each measure has its own percent format token, and the same three token names are reused
        // for every period below.
        if (todaysSalesSnapshotItem.PercentChangeRevenue.HasValue)
          this.PercentChangeRevenueTodayLabel.Text = todaysSalesSnapshotItem.PercentChangeRevenue.Value.ToString(Global.Tokens.PercentChangeRevenueStringFormat[44516]);

        if (todaysSalesSnapshotItem.PercentChangeNumberOfOrders.HasValue)
          this.PercentChangeNumberOfOrdersTodayLabel.Text = todaysSalesSnapshotItem.PercentChangeNumberOfOrders.Value.ToString(Global.Tokens.PercentChangeNumberOfOrdersStringFormat[44573]);

        if (todaysSalesSnapshotItem.PercentChangeAvgOrderAmount.HasValue)
          this.PercentChangeAvgOrderValueTodayLabel.Text = todaysSalesSnapshotItem.PercentChangeAvgOrderAmount.Value.ToString(Global.Tokens.PercentChangeAvgOrderAmountStringFormat[44630]);

        // DayOfWeek counts from Sunday as 0, so subtracting it lands on the most recent Sunday.
        // Take Wednesday the 17th: DayOfWeek is 3, so the current range runs from the 14th to the
        // 17th. The previous range starts seven days before that Sunday, on the 7th, and ends the
        // day before it, on the 13th. On a Sunday the current range is just today.
        var currentSalesSnapshotItem = new SalesSnapshotItem(Global.Tokens.WeekSalesSnapshotDateViewState[44687], Global.Tokens.WeekSalesSnapshotPreviousDateViewState[44717], DateTime.UtcNow.AddDays((-1) * (int)DateTime.UtcNow.DayOfWeek).Date, DateTime.UtcNow.Date, DateTime.UtcNow.AddDays((-1) * (int)DateTime.UtcNow.DayOfWeek).Date.AddDays(-7), DateTime.UtcNow.AddDays((-1) * (int)DateTime.UtcNow.DayOfWeek - 1).Date);

        // The same variable is reused for the week, month, quarter and year snapshots. Each new
        // instance replaces the last one, and its labels are written before the next replacement.
        currentSalesSnapshotItem.LoadFromSalesPerformanceByDateReportItems(salesPerformanceByDateReportItems);

        this.RevenueThisWeekLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.CurrentRevenue);
        this.RevenueLastWeekLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.PreviousRevenue);
        this.NumberOfOrdersThisWeekLabel.Text = currentSalesSnapshotItem.CurrentNumberOfOrders.ToString();
        this.NumberOfOrdersLastWeekLabel.Text = currentSalesSnapshotItem.PreviousNumberOfOrders.ToString();

        if (currentSalesSnapshotItem.CurrentAvgOrderAmount.HasValue)
          this.AvgOrderValueThisWeekLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.CurrentAvgOrderAmount.Value);

        if (currentSalesSnapshotItem.PreviousAvgOrderAmount.HasValue)
          this.AvgOrderValueLastWeekLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.PreviousAvgOrderAmount.Value);

        if (currentSalesSnapshotItem.PercentChangeRevenue.HasValue)
          this.PercentChangeRevenueThisWeekLabel.Text = currentSalesSnapshotItem.PercentChangeRevenue.Value.ToString(Global.Tokens.PercentChangeRevenueStringFormat[44743]);

        if (currentSalesSnapshotItem.PercentChangeNumberOfOrders.HasValue)
          this.PercentChangeNumberOfOrdersThisWeekLabel.Text = currentSalesSnapshotItem.PercentChangeNumberOfOrders.Value.ToString(Global.Tokens.PercentChangeNumberOfOrdersStringFormat[44800]);

        if (currentSalesSnapshotItem.PercentChangeAvgOrderAmount.HasValue)
          this.PercentChangeAvgOrderValueThisWeekLabel.Text = currentSalesSnapshotItem.PercentChangeAvgOrderAmount.Value.ToString(Global.Tokens.PercentChangeAvgOrderAmountStringFormat[44857]);

        // The current range runs from the first of this month to today. The previous range runs
        // from the first of last month to the day before this month began. For 15 March, that is 1
        // to 15 March against 1 February to 28 or 29 February.
        currentSalesSnapshotItem
          = new SalesSnapshotItem(Global.Tokens.MonthSalesSnapshotDateViewState[44914], Global.Tokens.MonthSalesSnapshotPreviousDateViewState[44942], new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1), DateTime.UtcNow.Date, (new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1)).AddMonths(-1), (new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1)).AddDays(-1));

        currentSalesSnapshotItem.LoadFromSalesPerformanceByDateReportItems(salesPerformanceByDateReportItems);

        this.RevenueThisMonthLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.CurrentRevenue);
        this.RevenueLastMonthLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.PreviousRevenue);
        this.NumberOfOrdersThisMonthLabel.Text = currentSalesSnapshotItem.CurrentNumberOfOrders.ToString();
        this.NumberOfOrdersLastMonthLabel.Text = currentSalesSnapshotItem.PreviousNumberOfOrders.ToString();

        if (currentSalesSnapshotItem.CurrentAvgOrderAmount.HasValue)
          this.AvgOrderValueThisMonthLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.CurrentAvgOrderAmount.Value);

        if (currentSalesSnapshotItem.PreviousAvgOrderAmount.HasValue)
          this.AvgOrderValueLastMonthLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.PreviousAvgOrderAmount.Value);

        if (currentSalesSnapshotItem.PercentChangeRevenue.HasValue)
          this.PercentChangeRevenueThisMonthLabel.Text = currentSalesSnapshotItem.PercentChangeRevenue.Value.ToString(Global.Tokens.PercentChangeRevenueStringFormat[44960]);

        if (currentSalesSnapshotItem.PercentChangeNumberOfOrders.HasValue)
          this.PercentChangeNumberOfOrdersThisMonthLabel.Text = currentSalesSnapshotItem.PercentChangeNumberOfOrders.Value.ToString(Global.Tokens.PercentChangeNumberOfOrdersStringFormat[45017]);

        if (currentSalesSnapshotItem.PercentChangeAvgOrderAmount.HasValue)
          this.PercentChangeAvgOrderValueThisMonthLabel.Text = currentSalesSnapshotItem.PercentChangeAvgOrderAmount.Value.ToString(Global.Tokens.PercentChangeAvgOrderAmountStringFormat[45074]);

        // Ceiling(month / 3) * 3 gives the last month of the current quarter, and two less gives
        // its first. For May, 5 / 3 is about 1.67, its ceiling is 2, and times 3 gives June. So
        // the current range is 1 April to 30 June, with DaysInMonth supplying the end day. The
        // previous range is 1 January to 31 March. Unlike the other periods, the current range
        // ends at the quarter's end rather than at today.
        currentSalesSnapshotItem
          = new SalesSnapshotItem(Global.Tokens.QuarterSalesSnapshotDateViewState[45131], Global.Tokens.QuarterSalesSnapshotPreviousDateViewState[45161], new DateTime(DateTime.UtcNow.Year, (int)System.Math.Ceiling((double)DateTime.UtcNow.Month / 3) * 3 - 2, 1), new DateTime(DateTime.UtcNow.Year, (int)System.Math.Ceiling((double)DateTime.UtcNow.Month / 3) * 3, DateTime.DaysInMonth(DateTime.UtcNow.Year, (int)System.Math.Ceiling((double)DateTime.UtcNow.Month / 3) * 3)), new DateTime(DateTime.UtcNow.Year, (int)System.Math.Ceiling((double)DateTime.UtcNow.Month / 3) * 3 - 2, 1).AddMonths(-3), new DateTime(DateTime.UtcNow.Year, (int)System.Math.Ceiling((double)DateTime.UtcNow.Month / 3) * 3 - 2, 1).AddDays(-1));

        currentSalesSnapshotItem.LoadFromSalesPerformanceByDateReportItems(salesPerformanceByDateReportItems);

        // The quarter revenue labels were not seeded with zero above, so these two writes are
        // their first values.
        this.RevenueThisQuarterLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.CurrentRevenue);
        this.RevenueLastQuarterLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.PreviousRevenue);
        this.NumberOfOrdersThisQuarterLabel.Text = currentSalesSnapshotItem.CurrentNumberOfOrders.ToString();
        this.NumberOfOrdersLastQuarterLabel.Text = currentSalesSnapshotItem.PreviousNumberOfOrders.ToString();

        if (currentSalesSnapshotItem.CurrentAvgOrderAmount.HasValue)
          this.AvgOrderValueThisQuarterLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.CurrentAvgOrderAmount.Value);

        if (currentSalesSnapshotItem.PreviousAvgOrderAmount.HasValue)
          this.AvgOrderValueLastQuarterLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.PreviousAvgOrderAmount.Value);

        if (currentSalesSnapshotItem.PercentChangeRevenue.HasValue)
          this.PercentChangeRevenueThisQuarterLabel.Text = currentSalesSnapshotItem.PercentChangeRevenue.Value.ToString(Global.Tokens.PercentChangeRevenueStringFormat[45178]);

        if (currentSalesSnapshotItem.PercentChangeNumberOfOrders.HasValue)
          this.PercentChangeNumberOfOrdersThisQuarterLabel.Text = currentSalesSnapshotItem.PercentChangeNumberOfOrders.Value.ToString(Global.Tokens.PercentChangeNumberOfOrdersStringFormat[45235]);

        if (currentSalesSnapshotItem.PercentChangeAvgOrderAmount.HasValue)
          this.PercentChangeAvgOrderValueThisQuarterLabel.Text = currentSalesSnapshotItem.PercentChangeAvgOrderAmount.Value.ToString(Global.Tokens.PercentChangeAvgOrderAmountStringFormat[45292]);

        // On 15 March, this snapshot compares 1 January to 15 March with the whole previous
        // calendar year, from 1 January to 31 December.
        currentSalesSnapshotItem = new SalesSnapshotItem(Global.Tokens.YearSalesSnapshotDateViewState[45349], Global.Tokens.YearSalesSnapshotPreviousDateViewState[45380], new DateTime(DateTime.UtcNow.Year, 1, 1), DateTime.UtcNow.Date, new DateTime(DateTime.UtcNow.Year, 1, 1).AddYears(-1), new DateTime(DateTime.UtcNow.Year, 1, 1).AddDays(-1));

        currentSalesSnapshotItem.LoadFromSalesPerformanceByDateReportItems(salesPerformanceByDateReportItems);

        this.RevenueThisYearLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.CurrentRevenue);
        this.RevenueLastYearLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.PreviousRevenue);
        this.NumberOfOrdersThisYearLabel.Text = currentSalesSnapshotItem.CurrentNumberOfOrders.ToString();
        this.NumberOfOrdersLastYearLabel.Text = currentSalesSnapshotItem.PreviousNumberOfOrders.ToString();

        if (currentSalesSnapshotItem.CurrentAvgOrderAmount.HasValue)
          this.AvgOrderValueThisYearLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.CurrentAvgOrderAmount.Value);

        if (currentSalesSnapshotItem.PreviousAvgOrderAmount.HasValue)
          this.AvgOrderValueLastYearLabel.Text = CurrencyController.Instance.FormatPrimaryCurrency(this.PortalId, currentSalesSnapshotItem.PreviousAvgOrderAmount.Value);

        if (currentSalesSnapshotItem.PercentChangeRevenue.HasValue)
          this.PercentChangeRevenueThisYearLabel.Text = currentSalesSnapshotItem.PercentChangeRevenue.Value.ToString(Global.Tokens.PercentChangeRevenueStringFormat[45412]);

        if (currentSalesSnapshotItem.PercentChangeNumberOfOrders.HasValue)
          this.PercentChangeNumberOfOrdersThisYearLabel.Text = currentSalesSnapshotItem.PercentChangeNumberOfOrders.Value.ToString(Global.Tokens.PercentChangeNumberOfOrdersStringFormat[45469]);

        if (currentSalesSnapshotItem.PercentChangeAvgOrderAmount.HasValue)
          this.PercentChangeAvgOrderValueThisYearLabel.Text = currentSalesSnapshotItem.PercentChangeAvgOrderAmount.Value.ToString(Global.Tokens.PercentChangeAvgOrderAmountStringFormat[45526]);

        // The status reports take no date range, unlike the date report above. With SellerID set,
        // the overload that receives it narrows the rows to that seller.
        var salesOrderStatusReportItems = (this.SellerID.HasValue)
          ? salesOrderController.GetSalesOrderStatusReportItems(this.PortalId, this.SellerID)
          : salesOrderController.GetSalesOrderStatusReportItems(this.PortalId);

        // Recurring counts come from a RecurringSalesOrderController created in whichever branch
        // runs.
        var recurringSalesOrderStatusReportItems = (this.SellerID.HasValue)
          ? new RecurringSalesOrderController().GetRecurringSalesOrderStatusReportItems(this.PortalId, this.SellerID)
          : new RecurringSalesOrderController().GetRecurringSalesOrderStatusReportItems(this.PortalId);

        // Each count filters the report rows on one field and sums NumberOfOrders over the
        // matches, so several rows sharing a status add up. For example, two Pending rows holding
        // 3 and 2 orders make the Pending label show 5.
        var incompleteSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.Status == SalesOrderStatusType.Incomplete).ToList();

        // The label is only written when at least one row matched. With none, it keeps its markup
        // text even though Sum would give 0.
        if (incompleteSalesOrderStatusReportItems.Count > 0)
          this.IncompleteOrderStatusTotalLabel.Text = incompleteSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var pendingSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.Status == SalesOrderStatusType.Pending).ToList();

        if (pendingSalesOrderStatusReportItems.Count > 0)
          this.PendingOrderStatusTotalLabel.Text = pendingSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var quotedSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.Status == SalesOrderStatusType.Quoted).ToList();

        if (quotedSalesOrderStatusReportItems.Count > 0)
          this.QuotedOrderStatusTotalLabel.Text = quotedSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var preorderedSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.Status == SalesOrderStatusType.Preordered).ToList();

        if (preorderedSalesOrderStatusReportItems.Count > 0)
          this.PreorderedOrderStatusTotalLabel.Text = preorderedSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var orderedSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.Status == SalesOrderStatusType.Ordered).ToList();

        if (orderedSalesOrderStatusReportItems.Count > 0)
          this.OrderedOrderStatusTotalLabel.Text = orderedSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var processingSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.Status == SalesOrderStatusType.Processing).ToList();

        if (processingSalesOrderStatusReportItems.Count > 0)
          this.ProcessingOrderStatusTotalLabel.Text = processingSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var completedSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.Status == SalesOrderStatusType.Completed).ToList();

        if (completedSalesOrderStatusReportItems.Count > 0)
          this.CompletedOrderStatusTotalLabel.Text = completedSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var declinedSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.Status == SalesOrderStatusType.Declined).ToList();

        if (declinedSalesOrderStatusReportItems.Count > 0)
          this.DeclinedOrderStatusTotalLabel.Text = declinedSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var cancelledSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.Status == SalesOrderStatusType.Cancelled).ToList();

        if (cancelledSalesOrderStatusReportItems.Count > 0)
          this.CancelledOrderStatusTotalLabel.Text = cancelledSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        // Payment counts filter the same rows on SalesPaymentStatus, so each row counted above by
        // order status is counted again here by payment status.
        var paymentIncompleteSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.SalesPaymentStatus == SalesPaymentStatusType.Incomplete).ToList();

        if (paymentIncompleteSalesOrderStatusReportItems.Count > 0)
          this.PaymentIncompleteOrderStatusTotalLabel.Text = paymentIncompleteSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var paymentPendingSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.SalesPaymentStatus == SalesPaymentStatusType.Pending).ToList();

        if (paymentPendingSalesOrderStatusReportItems.Count > 0)
          this.PaymentPendingOrderStatusTotalLabel.Text = paymentPendingSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var paymentPaidSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.SalesPaymentStatus == SalesPaymentStatusType.Paid).ToList();

        if (paymentPaidSalesOrderStatusReportItems.Count > 0)
          this.PaymentPaidOrderStatusTotalLabel.Text = paymentPaidSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var paymentDeclinedSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.SalesPaymentStatus == SalesPaymentStatusType.Declined).ToList();

        if (paymentDeclinedSalesOrderStatusReportItems.Count > 0)
          this.PaymentDeclinedOrderStatusTotalLabel.Text = paymentDeclinedSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var paymentRefundedSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.SalesPaymentStatus == SalesPaymentStatusType.Refunded).ToList();

        if (paymentRefundedSalesOrderStatusReportItems.Count > 0)
          this.PaymentRefundedOrderStatusTotalLabel.Text = paymentRefundedSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var paymentCancelledSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.SalesPaymentStatus == SalesPaymentStatusType.Cancelled).ToList();

        if (paymentCancelledSalesOrderStatusReportItems.Count > 0)
          this.PaymentCancelledOrderStatusTotalLabel.Text = paymentCancelledSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        // Shipping counts filter the same rows a third time, on ShippingStatus.
        var shippingNotRequiredSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.ShippingStatus == ShippingStatusType.NotRequired).ToList();

        if (shippingNotRequiredSalesOrderStatusReportItems.Count > 0)
          this.ShippingNotRequiredOrderStatusTotalLabel.Text = shippingNotRequiredSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var shippingNotShippedSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.ShippingStatus == ShippingStatusType.NotShipped).ToList();

        if (shippingNotShippedSalesOrderStatusReportItems.Count > 0)
          this.ShippingNotShippedOrderStatusTotalLabel.Text = shippingNotShippedSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var shippingPackingSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.ShippingStatus == ShippingStatusType.Packing).ToList();

        if (shippingPackingSalesOrderStatusReportItems.Count > 0)
          this.ShippingPackingOrderStatusTotalLabel.Text = shippingPackingSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var shippingPackedSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.ShippingStatus == ShippingStatusType.Packed).ToList();

        if (shippingPackedSalesOrderStatusReportItems.Count > 0)
          this.ShippingPackedOrderStatusTotalLabel.Text = shippingPackedSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var shippingDispatchingSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.ShippingStatus == ShippingStatusType.Dispatching).ToList();

        if (shippingDispatchingSalesOrderStatusReportItems.Count > 0)
          this.ShippingDispatchingOrderStatusTotalLabel.Text = shippingDispatchingSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var shippingShippedSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.ShippingStatus == ShippingStatusType.Shipped).ToList();

        if (shippingShippedSalesOrderStatusReportItems.Count > 0)
          this.ShippingShippedOrderStatusTotalLabel.Text = shippingShippedSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var shippingUndeliverableSalesOrderStatusReportItems = salesOrderStatusReportItems.Where(c => c.ShippingStatus == ShippingStatusType.Undeliverable).ToList();

        if (shippingUndeliverableSalesOrderStatusReportItems.Count > 0)
          this.ShippingUndeliverableOrderStatusTotalLabel.Text = shippingUndeliverableSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        // Recurring counts filter the recurring report's own Status field, in the same way as the
        // order counts.
        var recurringOrderActiveSalesOrderStatusReportItems = recurringSalesOrderStatusReportItems.Where(c => c.Status == RecurringSalesOrderStatusType.Active).ToList();

        if (recurringOrderActiveSalesOrderStatusReportItems.Count > 0)
          this.RecurringOrderActiveOrderStatusTotalLabel.Text = recurringOrderActiveSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var recurringOrderHoldSalesOrderStatusReportItems = recurringSalesOrderStatusReportItems.Where(c => c.Status == RecurringSalesOrderStatusType.OnHold).ToList();

        if (recurringOrderHoldSalesOrderStatusReportItems.Count > 0)
          this.RecurringOrderHoldOrderStatusTotalLabel.Text = recurringOrderHoldSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var recurringOrderInvalidSalesOrderStatusReportItems = recurringSalesOrderStatusReportItems.Where(c => c.Status == RecurringSalesOrderStatusType.Invalid).ToList();

        if (recurringOrderInvalidSalesOrderStatusReportItems.Count > 0)
          this.RecurringOrderInvalidOrderStatusTotalLabel.Text = recurringOrderInvalidSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        var recurringOrderCancelledSalesOrderStatusReportItems = recurringSalesOrderStatusReportItems.Where(c => c.Status == RecurringSalesOrderStatusType.Cancelled).ToList();

        if (recurringOrderCancelledSalesOrderStatusReportItems.Count > 0)
          this.RecurringOrderCancelledOrderStatusTotalLabel.Text = recurringOrderCancelledSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        // The totals sum every row, so each row adds once to its total even though it can also
        // appear in an order, a payment and a shipping count above.
        this.TotalOrderStatusTotalLabel.Text = salesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();
        this.TotalRecurringOrderStatusTotalLabel.Text = recurringSalesOrderStatusReportItems.Sum(c => c.NumberOfOrders).ToString();

        // Keeps only the last 25 rows for the chart by skipping from the front. With 40 rows,
        // Skip(15) leaves rows 16 to 40 in the order the controller returned them. The snapshots
        // have already read the full list, so this reassignment does not change their figures.
        int count = salesPerformanceByDateReportItems.Count;

        if (count > 25) {
          salesPerformanceByDateReportItems = salesPerformanceByDateReportItems.Skip(count - 25).ToList();
        }

        // When there are no rows, neither the chart library include nor the drawing script is
        // registered.
        if (salesPerformanceByDateReportItems.Count > 0) {
          // ClientScriptManager ignores a second include registered under the same key, so the
          // library is referenced once per page.
          this.Page.ClientScript.RegisterClientScriptInclude(Global.Tokens.GoogleChartApiUrl[45586], Global.Tokens.GooglePlatformApiUrl[45642]);

          // The script text is a prefix token, then one data row per report item, then a suffix
          // token.
          var generateLineChartScript = Global.Tokens.GenerateLineChartScriptPrefix[45668];
          // js counts the rows already written, so the separator token goes before every row
          // except the first.
          var js = 0;

          foreach (var salesPerformanceByDateReportItem in salesPerformanceByDateReportItems) {
            if (js > 0)
              generateLineChartScript += Global.Tokens.GenerateLineChartScriptCartesianProductToken[47132];

            // Each row holds the date in the date format token, then the number of orders, then
            // the revenue. Revenue is converted with the invariant culture, so a current culture
            // that writes decimals with a comma cannot change the number in the script. For
            // example, 1234.5 is always written as 1234.5.
            generateLineChartScript += Global.Tokens.ChartDataTableNewRowPrefixDelimitier[47174] + salesPerformanceByDateReportItem.Date.ToString(Global.Tokens.ChartDataTable_newRow_DateStringFormat[47182]) + Global.Tokens.ChartDataTable_newRow_NumberDelimitier[47196] + salesPerformanceByDateReportItem.NumberOfOrders + Global.Tokens.ChartDataTable_newRow_NumberDelimitier[47206] + System.Convert.ToString(salesPerformanceByDateReportItem.Revenue, CultureInfo.InvariantCulture) + Global.Tokens.ChartDataTable_newRow_NumberSuffix[47214];

            js++;
          }

          generateLineChartScript += Global.Tokens.GenerateLineChartScriptSuffix[47220];

          // The final true makes ASP.NET wrap the text in a script element. The page type plus the
          // identifier token forms the key that prevents a duplicate block.
          this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), Global.Tokens.GenerateLineChartScriptIdentifier[47752], generateLineChartScript, true);
        }

        // The ReturnRootUrlParameter token is appended after RouteUrl has built the URL, so it
        // follows the query string RouteUrl produced.
        this.AddFeaturesHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.PageTarget, Global.Tokens.TargetStoresSettingsModulesFeatures[47792] }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } }) + Global.Tokens.ReturnRootUrlParameter[47852];

        // Everything about the news feed sits in this try. Any exception, from the fetch, the XML
        // parse or a missing element, is swallowed, and the list keeps whatever items were added
        // before it.
        try {
          // The feed text is cached under the DashboardNews key, so later dashboard loads read it
          // from DataCache instead of fetching it again.
          var newsString = (string)DataCache.GetCache(Global.CacheKeys.DashboardNews);

          if (newsString == null) {
            // The fetched text is cached for 24 hours, so a change to the remote feed only appears
            // once the cache entry has expired.
            newsString = NetUtil.HttpWebGet(Global.Tokens.DashboardNewsRssUrl[47874], 5000);

            DataCache.SetCache(Global.CacheKeys.DashboardNews, newsString, new TimeSpan(24, 0, 0));
          }

          // Null or empty text skips parsing and leaves the list empty.
          if (!string.IsNullOrEmpty(newsString)) {
            var rssElement = XElement.Parse(newsString);

            // i is incremented before the check, so the fifth item triggers the break and at most
            // four items are listed.
            var i = 0;

            foreach (var item in rssElement.Descendants(Global.Tokens.RssItem[47972])) {
              if (++i >= 5)
                break;

              // Each list item shows the feed item's title as its text and carries its description
              // as its value. If an item lacks either element, Element returns null, and reading
              // Value throws, which ends the loop through the catch.
              this.NewsBulletedList.Items.Add(new ListItem(item.Element(Global.Tokens.RssItemTitle[47984]).Value, item.Element(Global.Tokens.RssItemDescription[47998]).Value));
            }
          }
        }
        catch { }

        // The version is read from the assembly that is executing this code.
        this.VersionLiteral.Text = Global.Tokens.VersionLiteralPrefix[48010] + Assembly.GetExecutingAssembly().GetName().Version.ToString() + Global.Tokens.VersionLiteralSuffix[48016];

        // Asks DnnLicenseProvider for a license for this control's type, passing the PublicKey
        // token and the module context. The direct cast to LicenseSet throws if the provider
        // returns any other type.
        var licenseControl = (LicenseSet)new DnnLicenseProvider().GetLicense(LicenseManager.CurrentContext, this.GetType(), new LicenseControl(Global.Tokens.PublicKey, this.GetPortalModuleContext(this)), true);

        // With no application licenses, the version gets the free-trial suffix and the handler
        // ends. The return only skips the edition text below.
        if (licenseControl.ApplicationLicenses.Count == 0) {
          this.VersionLiteral.Text += Global.Tokens.VersionLiteralSuffixFreeTrial[48022];

          return;
        }

        // Otherwise each license's Edition is upper-cased, and the results are joined with the
        // separator token after the edition prefix. Two licenses give two names, in the order
        // ApplicationLicenses holds them.
        this.VersionLiteral.Text += Global.Tokens.VersionLiteralEditionPrefix[48036] + string.Join(Global.Tokens.VersionLiteralEditionSeparator[48064], licenseControl.ApplicationLicenses.Select(c => c.Edition.ToUpper()).ToArray());
      }
    }

    #endregion
  }
}
