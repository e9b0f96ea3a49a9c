/*
 * Shows a fund's history in a grid. On first load, when the query string carries a FundID, the
 * grid is bound to the object data source and sorted descending by its first column. Each data row
 * is then rewritten with local time, operation name, formatted amount, order number and detail ID.
 */
using Fenrotor.Business.Fenrotor.SolmeTec;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec
{
	public class FundHistoryControl : StorefrontPortalModuleBase
	{
		protected UpdatePanel UpdatePanel1;
		protected GridView FundHistoryGridView;
		protected ObjectDataSource FundHistoryObjectDataSource;

		protected void Page_Load(object sender, EventArgs e)
		{
			DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref FundHistoryGridView, LocalResourceFile);

			if (!IsPostBack)
			{
				if (FundID != null)
				{
					// The data source is attached only here, so without a FundID the grid stays
					// unbound; the Sort call triggers binding.
					FundHistoryGridView.DataSourceID = FundHistoryObjectDataSource.ID;
					FundHistoryGridView.Sort(FundHistoryGridView.Columns[0].SortExpression, SortDirection.Descending);
				}
			}
		}

		public int? FundID
		{
			get
			{
				// A missing or empty value gives null; a non-numeric value such as "abc" makes
				// Int32.Parse throw.
				return (!String.IsNullOrEmpty(Request.QueryString["FundID"])) ? Int32.Parse(Request.QueryString["FundID"]) : (int?)null;
			}
		}

		protected void FundHistoryGridView_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				var fundHistory = (FundHistory)e.Row.DataItem;

				// HistoryDate is treated as UTC and shown in the portal's time zone in short
				// date-time format.
				e.Row.Cells[0].Text = TimeZoneInfo.ConvertTimeFromUtc(fundHistory.HistoryDate, PortalSettings.TimeZone).ToString("g");
				// An operation value not defined in FundOperationType is shown as its number.
				e.Row.Cells[1].Text = Enum.ToObject(typeof(FundOperationType), fundHistory.Operation).ToString();
				e.Row.Cells[2].Text = CurrencyController.Instance.FormatPrimaryCurrency(PortalId, fundHistory.AmountAdjustment);
				if (fundHistory.SalesOrderID != null)
				{
					e.Row.Cells[3].Text = fundHistory.SalesOrder.SalesOrderNumber;
				}
				if (fundHistory.SalesOrderDetailID != null)
				{
					e.Row.Cells[4].Text = fundHistory.SalesOrderDetailID.Value.ToString();
				}
			}
		}
	}
}
