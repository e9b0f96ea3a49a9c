<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.DashboardControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Label ID="TotalOrderStatusTotalLabel" runat="server" />
<asp:Label ID="OrderSubHeaderLabel" runat="server" />
<asp:Label ID="PaymentSubHeaderLabel" runat="server" />
<asp:Label ID="ShipmentSubHeaderLabel" runat="server" />
<asp:Label ID="TotalRecurringOrderStatusTotalLabel" runat="server" />
<asp:Label ID="RecurringOrderSubHeaderLabel" runat="server" />
<asp:Label ID="IncompleteOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="IncompleteOrderStatusHyperLink" runat="server" Text="IncompleteOrderStatus" />
<asp:Label ID="PaymentIncompleteOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="PaymentIncompleteOrderStatusHyperLink" runat="server" Text="PaymentIncompleteOrderStatus" />
<asp:Label ID="ShippingNotRequiredOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="ShippingNotRequiredOrderStatusHyperLink" runat="server" Text="ShippingNotRequiredOrderStatus" />
<asp:Label ID="RecurringOrderActiveOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="RecurringOrderActiveOrderStatusHyperLink" runat="server" Text="RecurringOrderActiveOrderStatus" />
<asp:Label ID="PendingOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="PendingOrderStatusHyperLink" runat="server" Text="PendingOrderStatus" />
<asp:Label ID="PaymentPendingOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="PaymentPendingOrderStatusHyperLink" runat="server" Text="PaymentPendingOrderStatus" />
<asp:Label ID="ShippingNotShippedOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="ShippingNotShippedOrderStatusHyperLink" runat="server" Text="ShippingNotShippedOrderStatus" />
<asp:Label ID="RecurringOrderHoldOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="RecurringOrderHoldOrderStatusHyperLink" runat="server" Text="RecurringOrderHoldOrderStatus" />
<asp:Label ID="QuotedOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="QuotedOrderStatusHyperLink" runat="server" Text="QuotedOrderStatus" />
<asp:Label ID="PaymentPaidOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="PaymentPaidOrderStatusHyperLink" runat="server" Text="PaymentPaidOrderStatus" />
<asp:Label ID="ShippingPackingOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="ShippingPackingOrderStatusHyperLink" runat="server" Text="ShippingPackingOrderStatus" />
<asp:Label ID="RecurringOrderInvalidOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="RecurringOrderInvalidOrderStatusHyperLink" runat="server" Text="RecurringOrderInvalidOrderStatus" />
<asp:Label ID="PreorderedOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="PreorderedOrderStatusHyperLink" runat="server" Text="PreorderedOrderStatus" />
<asp:Label ID="PaymentDeclinedOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="PaymentDeclinedOrderStatusHyperLink" runat="server" Text="PaymentDeclinedOrderStatus" />
<asp:Label ID="ShippingPackedOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="ShippingPackedOrderStatusHyperLink" runat="server" Text="ShippingPackedOrderStatus" />
<asp:Label ID="RecurringOrderCancelledOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="RecurringOrderCancelledOrderStatusHyperLink" runat="server" Text="RecurringOrderCancelledOrderStatus" />
<asp:Label ID="OrderedOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="OrderedOrderStatusHyperLink" runat="server" Text="OrderedOrderStatus" />
<asp:Label ID="PaymentRefundedOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="PaymentRefundedOrderStatusHyperLink" runat="server" Text="PaymentRefundedOrderStatus" />
<asp:Label ID="ShippingDispatchingOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="ShippingDispatchingOrderStatusHyperLink" runat="server" Text="ShippingDispatchingOrderStatus" />
<asp:Label ID="ProcessingOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="ProcessingOrderStatusHyperLink" runat="server" Text="ProcessingOrderStatus" />
<asp:Label ID="PaymentCancelledOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="PaymentCancelledOrderStatusHyperLink" runat="server" Text="PaymentCancelledOrderStatus" />
<asp:Label ID="ShippingShippedOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="ShippingShippedOrderStatusHyperLink" runat="server" Text="ShippingShippedOrderStatus" />
<asp:Label ID="CompletedOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="CompletedOrderStatusHyperLink" runat="server" Text="CompletedOrderStatus" />
<asp:Label ID="ShippingUndeliverableOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="ShippingUndeliverableOrderStatusHyperLink" runat="server" Text="ShippingUndeliverableOrderStatus" />
<asp:Label ID="DeclinedOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="DeclinedOrderStatusHyperLink" runat="server" Text="DeclinedOrderStatus" />
<asp:Label ID="CancelledOrderStatusTotalLabel" runat="server" />
<asp:HyperLink ID="CancelledOrderStatusHyperLink" runat="server" Text="CancelledOrderStatus" />
<asp:Panel ID="SalesSnapshotTabPanel" runat="server" />
<asp:Label ID="DaySalesSnapshotDetailsViewTabLabel" runat="server" />
<asp:Label ID="WeekSalesSnapshotDetailsViewTabLabel" runat="server" />
<asp:Label ID="MonthSalesSnapshotDetailsViewTabLabel" runat="server" />
<asp:Label ID="QuarterSalesSnapshotDetailsViewTabLabel" runat="server" />
<asp:Label ID="YearSalesSnapshotDetailsViewTabLabel" runat="server" />
<asp:Panel ID="DaySalesSnapshotDetailsViewPanel" runat="server" />
<asp:Label ID="YesterdayLabel" runat="server" />
<asp:Label ID="TodayLabel" runat="server" />
<asp:Label ID="PercentChangeTodayLabel" runat="server" />
<dnn:LabelControl ID="RevenueByDayLabelControl" runat="server" Text="RevenueByDay" />
<asp:Label ID="RevenueYesterdayLabel" runat="server" />
<asp:Label ID="RevenueTodayLabel" runat="server" />
<asp:Label ID="PercentChangeRevenueTodayLabel" runat="server" />
<dnn:LabelControl ID="NumberOfOrdersByDayLabelControl" runat="server" Text="NumberOfOrdersByDay" />
<asp:Label ID="NumberOfOrdersYesterdayLabel" runat="server" />
<asp:Label ID="NumberOfOrdersTodayLabel" runat="server" />
<asp:Label ID="PercentChangeNumberOfOrdersTodayLabel" runat="server" />
<dnn:LabelControl ID="AvgOrderValueByDayLabelControl" runat="server" Text="AvgOrderValueByDay" />
<asp:Label ID="AvgOrderValueYesterdayLabel" runat="server" />
<asp:Label ID="AvgOrderValueTodayLabel" runat="server" />
<asp:Label ID="PercentChangeAvgOrderValueTodayLabel" runat="server" />
<asp:Panel ID="WeekSalesSnapshotDetailsViewPanel" runat="server" />
<asp:Label ID="LastWeekLabel" runat="server" />
<asp:Label ID="ThisWeekLabel" runat="server" />
<asp:Label ID="PercentChangeThisWeekLabel" runat="server" />
<dnn:LabelControl ID="RevenueByWeekLabelControl" runat="server" Text="RevenueByWeek" />
<asp:Label ID="RevenueLastWeekLabel" runat="server" />
<asp:Label ID="RevenueThisWeekLabel" runat="server" />
<asp:Label ID="PercentChangeRevenueThisWeekLabel" runat="server" />
<dnn:LabelControl ID="NumberOfOrdersByWeekLabelControl" runat="server" Text="NumberOfOrdersByWeek" />
<asp:Label ID="NumberOfOrdersLastWeekLabel" runat="server" />
<asp:Label ID="NumberOfOrdersThisWeekLabel" runat="server" />
<asp:Label ID="PercentChangeNumberOfOrdersThisWeekLabel" runat="server" />
<dnn:LabelControl ID="AvgOrderValueByWeekLabelControl" runat="server" Text="AvgOrderValueByWeek" />
<asp:Label ID="AvgOrderValueLastWeekLabel" runat="server" />
<asp:Label ID="AvgOrderValueThisWeekLabel" runat="server" />
<asp:Label ID="PercentChangeAvgOrderValueThisWeekLabel" runat="server" />
<asp:Panel ID="MonthSalesSnapshotDetailsViewPanel" runat="server" />
<asp:Label ID="LastMonthLabel" runat="server" />
<asp:Label ID="ThisMonthLabel" runat="server" />
<asp:Label ID="PercentChangeThisMonthLabel" runat="server" />
<dnn:LabelControl ID="RevenueByMonthLabelControl" runat="server" Text="RevenueByMonth" />
<asp:Label ID="RevenueLastMonthLabel" runat="server" />
<asp:Label ID="RevenueThisMonthLabel" runat="server" />
<asp:Label ID="PercentChangeRevenueThisMonthLabel" runat="server" />
<dnn:LabelControl ID="NumberOfOrdersByMonthLabelControl" runat="server" Text="NumberOfOrdersByMonth" />
<asp:Label ID="NumberOfOrdersLastMonthLabel" runat="server" />
<asp:Label ID="NumberOfOrdersThisMonthLabel" runat="server" />
<asp:Label ID="PercentChangeNumberOfOrdersThisMonthLabel" runat="server" />
<dnn:LabelControl ID="AvgOrderValueByMonthLabelControl" runat="server" Text="AvgOrderValueByMonth" />
<asp:Label ID="AvgOrderValueLastMonthLabel" runat="server" />
<asp:Label ID="AvgOrderValueThisMonthLabel" runat="server" />
<asp:Label ID="PercentChangeAvgOrderValueThisMonthLabel" runat="server" />
<asp:Panel ID="QuarterSalesSnapshotDetailsViewPanel" runat="server" />
<asp:Label ID="LastQuarterLabel" runat="server" />
<asp:Label ID="ThisQuarterLabel" runat="server" />
<asp:Label ID="PercentChangeThisQuarterLabel" runat="server" />
<dnn:LabelControl ID="RevenueByQuarterLabelControl" runat="server" Text="RevenueByQuarter" />
<asp:Label ID="RevenueLastQuarterLabel" runat="server" />
<asp:Label ID="RevenueThisQuarterLabel" runat="server" />
<asp:Label ID="PercentChangeRevenueThisQuarterLabel" runat="server" />
<dnn:LabelControl ID="NumberOfOrdersByQuarterLabelControl" runat="server" Text="NumberOfOrdersByQuarter" />
<asp:Label ID="NumberOfOrdersLastQuarterLabel" runat="server" />
<asp:Label ID="NumberOfOrdersThisQuarterLabel" runat="server" />
<asp:Label ID="PercentChangeNumberOfOrdersThisQuarterLabel" runat="server" />
<dnn:LabelControl ID="AvgOrderValueByQuarterLabelControl" runat="server" Text="AvgOrderValueByQuarter" />
<asp:Label ID="AvgOrderValueLastQuarterLabel" runat="server" />
<asp:Label ID="AvgOrderValueThisQuarterLabel" runat="server" />
<asp:Label ID="PercentChangeAvgOrderValueThisQuarterLabel" runat="server" />
<asp:Panel ID="YearSalesSnapshotDetailsViewPanel" runat="server" />
<asp:Label ID="LastYearLabel" runat="server" />
<asp:Label ID="ThisYearLabel" runat="server" />
<asp:Label ID="PercentChangeThisYearLabel" runat="server" />
<dnn:LabelControl ID="RevenueByYearLabelControl" runat="server" Text="RevenueByYear" />
<asp:Label ID="RevenueLastYearLabel" runat="server" />
<asp:Label ID="RevenueThisYearLabel" runat="server" />
<asp:Label ID="PercentChangeRevenueThisYearLabel" runat="server" />
<dnn:LabelControl ID="NumberOfOrdersByYearLabelControl" runat="server" Text="NumberOfOrdersByYear" />
<asp:Label ID="NumberOfOrdersLastYearLabel" runat="server" />
<asp:Label ID="NumberOfOrdersThisYearLabel" runat="server" />
<asp:Label ID="PercentChangeNumberOfOrdersThisYearLabel" runat="server" />
<dnn:LabelControl ID="AvgOrderValueByYearLabelControl" runat="server" Text="AvgOrderValueByYear" />
<asp:Label ID="AvgOrderValueLastYearLabel" runat="server" />
<asp:Label ID="AvgOrderValueThisYearLabel" runat="server" />
<asp:Label ID="PercentChangeAvgOrderValueThisYearLabel" runat="server" />
<asp:HyperLink ID="AddFeaturesHyperLink" runat="server" Text="AddFeatures" />
<asp:BulletedList ID="NewsBulletedList" runat="server" />
<asp:Literal ID="VersionLiteral" runat="server" />
<dnnweb:DnnWindow ID="AutoInstallDnnWindow" runat="server" />
<asp:PlaceHolder ID="AutoInstallPlaceHolder" runat="server" />
