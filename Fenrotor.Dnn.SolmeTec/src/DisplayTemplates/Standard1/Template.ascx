<%@ Control Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Fenrotor.Business.Fenrotor.SolmeTec" %>
<%-- The currency selector (Configuration.CurrencyDisplayTemplate "Standard1"): the portal's active currencies, each a link to the page in its culture. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        var portalSettings = DotNetNuke.Entities.Portals.PortalSettings.Current;
        CurrencyRepeater.DataSource = new CurrencyController().GetAll().Where(c => c.PortalID == portalSettings.PortalId && c.Active).ToList().Select(c => new
        {
            Text = new System.Globalization.RegionInfo(c.CultureCode).ISOCurrencySymbol,
            Url = DotNetNuke.Common.Globals.NavigateURL(portalSettings.ActiveTab.TabID, "", "language=" + c.CultureCode),
            Selected = String.Equals(c.CultureCode, Global.GetCurrentCulture(), StringComparison.OrdinalIgnoreCase)
        });
        CurrencyRepeater.DataBind();
    }
</script>
<asp:Repeater ID="CurrencyRepeater" runat="server">
  <ItemTemplate><asp:HyperLink runat="server" NavigateUrl='<%# Eval("Url") %>' Text='<%# Eval("Text") %>' CssClass='<%# (bool)Eval("Selected") ? "Selected" : "" %>' /> </ItemTemplate>
</asp:Repeater>
