<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductFilter.Standard2.Display" %>
<%@ Import Namespace="Fenrotor.Business.Fenrotor.SolmeTec" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // The filter travels in the query string as "definitionID=value|value&..." (see ClientProductFilter).
  function Standard2ProductFilter(filter) {
    var key = '<%= Global.QueryStringKeys.ProductFilter %>';
    var query = location.search.replace(/^\?/, '').split('&').filter(function (p) { return p && decodeURIComponent(p.split('=')[0]) !== key; });
    if (filter) query.push(key + '=' + encodeURIComponent(filter));
    location.href = location.pathname + (query.length ? '?' + query.join('&') : '');
    return false;
  }
  function Standard2ApplyProductFilter(container) {
    var values = {};
    var boxes = container.querySelectorAll('input[type=checkbox][pada]');
    for (var i = 0; i < boxes.length; i++) {
      if (boxes[i].checked) { var id = boxes[i].getAttribute('pada'); (values[id] = values[id] || []).push(boxes[i].value); }
    }
    var ranges = container.querySelectorAll('.ProductFilterItemToValue');
    for (var j = 0; j < ranges.length; j++) {
      var pada = ranges[j].getAttribute('pada');
      var min = document.getElementById('ProductFilterItemMinimum' + pada).value, max = document.getElementById('ProductFilterItemMaximum' + pada).value;
      if (min !== ranges[j].getAttribute('min') || max !== ranges[j].getAttribute('max')) values[pada] = [min, max];
    }
    var parts = [];
    for (var k in values) parts.push(k + '=' + values[k].map(encodeURIComponent).join('|'));
    return Standard2ProductFilter(parts.join('&'));
  }
  // Without a range slider script the range bounds are typed in.
  document.addEventListener('DOMContentLoaded', function () {
    var inputs = document.querySelectorAll('input[id^=ProductFilterItemMinimum], input[id^=ProductFilterItemMaximum]');
    for (var i = 0; i < inputs.length; i++) inputs[i].type = 'number';
  });
</script>
<div class="ProductFilter" id="<%= ClientID %>_Filter">
  <asp:ListView ID="FilterListView" runat="server">
    <LayoutTemplate><div class="ProductFilterView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
    <ItemTemplate>
      <div class="ProductFilterItem" data-definition="<%# Eval("ProductAttributeDefinitionID") %>">
        <div class="ProductFilterItemName" title="<%# Eval("HelpText") %>"><%# Eval("Name") %></div>
        <%# Eval("Control") %>
      </div>
    </ItemTemplate>
  </asp:ListView>
  <a href="#" class="ProductFilterApply" onclick="return Standard2ApplyProductFilter(document.getElementById('<%= ClientID %>_Filter'));">Apply</a>
</div>
<dnnweb:DnnRadButton ID="ResetProductFilterDnnRadButton" runat="server" Text="Reset" CausesValidation="false" OnClientClick="return Standard2ProductFilter('');" />
<dnnweb:DnnSlider ID="HiddenDnnSlider" runat="server" Visible="false" />
