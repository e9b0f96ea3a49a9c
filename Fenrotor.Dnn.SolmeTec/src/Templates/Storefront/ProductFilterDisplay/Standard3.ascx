<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductFilter.Standard3.Display" %>
<%@ Import Namespace="Fenrotor.Business.Fenrotor.SolmeTec" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // The filter travels in the query string as "definitionID=value|value&..." (see ClientProductFilter).
  function Standard3ProductFilter(filter) {
    var key = '<%= Global.QueryStringKeys.ProductFilter %>';
    var query = location.search.replace(/^\?/, '').split('&').filter(function (p) { return p && decodeURIComponent(p.split('=')[0]) !== key; });
    if (filter) query.push(key + '=' + encodeURIComponent(filter));
    location.href = location.pathname + (query.length ? '?' + query.join('&') : '');
    return false;
  }
  function Standard3ApplyProductFilter(container) {
    var values = {};
    var boxes = container.querySelectorAll('input.ProductAttributeDefinitionValueCheckBox');
    for (var i = 0; i < boxes.length; i++) {
      if (boxes[i].checked) { var id = boxes[i].getAttribute('data-productattributedefinitionid'); (values[id] = values[id] || []).push(boxes[i].value); }
    }
    var sliders = container.querySelectorAll('.SliderControl');
    for (var j = 0; j < sliders.length; j++) {
      var s = sliders[j], inputs = s.getElementsByTagName('input');
      if (inputs.length == 2 && (inputs[0].value !== s.getAttribute('data-slidermin') || inputs[1].value !== s.getAttribute('data-slidermax')))
        values[s.getAttribute('data-sliderproductattributedefinitionid')] = [inputs[0].value, inputs[1].value];
    }
    var parts = [];
    for (var k in values) parts.push(k + '=' + values[k].map(encodeURIComponent).join('|'));
    return Standard3ProductFilter(parts.join('&'));
  }
  // Without a slider script each range is typed in; selected values come highlighted.
  document.addEventListener('DOMContentLoaded', function () {
    var sliders = document.querySelectorAll('.SliderControl');
    for (var i = 0; i < sliders.length; i++) {
      var s = sliders[i];
      ['data-sliderstart', 'data-sliderend'].forEach(function (a) {
        var input = document.createElement('input');
        input.type = 'number'; input.min = s.getAttribute('data-slidermin'); input.max = s.getAttribute('data-slidermax'); input.value = s.getAttribute(a);
        s.appendChild(input);
      });
    }
    var boxes = document.querySelectorAll('input.HighlightProductFilterControlField');
    for (var j = 0; j < boxes.length; j++) boxes[j].checked = true;
  });
</script>
<div class="ProductFilter" id="<%= ClientID %>_Filter">
  <asp:ListView ID="FilterListView" runat="server">
    <LayoutTemplate><div class="ProductFilterView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
    <ItemTemplate>
      <div class="ProductFilterItem" data-definition="<%# Eval("ProductAttributeDefinitionID") %>">
        <div class="ProductFilterItemName" title="<%# Eval("ProductAttributeDefinitionHelpText") %>"><%# Eval("ProductAttributeDefinitionName") %></div>
        <%# Eval("HtmlContent") %>
      </div>
    </ItemTemplate>
  </asp:ListView>
  <a href="#" class="ProductFilterApply" onclick="return Standard3ApplyProductFilter(document.getElementById('<%= ClientID %>_Filter'));">Apply</a>
</div>
<asp:LinkButton ID="ResetProductFilterLinkButton" runat="server" Text="Reset" CausesValidation="false" OnClientClick="return Standard3ProductFilter('');" />
<dnnweb:DnnSlider ID="HiddenDnnSlider" runat="server" Visible="false" />
