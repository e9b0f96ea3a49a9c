<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageWishList" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="BackControl" Src="~/controls/BackControl.ascx" %>
<%@ Register TagPrefix="store" TagName="UserAddressDropDownList" Src="UserAddressDropDownList.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:MultiView ID="ContentMultiView" runat="server">
  <asp:View ID="ListView" runat="server">
    <asp:GridView ID="WishListGridView" runat="server" OnRowDeleting="WishListGridView_RowDeleting" OnRowDataBound="WishListGridView_RowDataBound" AutoGenerateColumns="false" DataKeyNames="WishListID">
  <Columns>
    <asp:TemplateField><ItemTemplate><asp:HyperLink ID="EditHyperLink" runat="server" Text="Edit" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField><ItemTemplate><asp:LinkButton ID="DeleteHyperLink" runat="server" CommandName="Delete" CausesValidation="false" Text="Delete" /></ItemTemplate></asp:TemplateField>
    <asp:BoundField DataField="Name" HeaderText="Name" />
    <asp:BoundField DataField="EventDate" HeaderText="Event date" />
    <asp:BoundField HeaderText="Type" />
  </Columns>
    </asp:GridView>
    <asp:ObjectDataSource ID="WishListObjectDataSource" runat="server" OnSelecting="WishListObjectDataSource_Selecting" TypeName="Fenrotor.Business.Fenrotor.SolmeTec.WishListController" SelectMethod="GetWishListsByUser">
  <SelectParameters><asp:Parameter Name="userID" Type="Int32" /></SelectParameters>
    </asp:ObjectDataSource>
    <asp:HyperLink ID="AddHyperLink" runat="server" Text="Add" />
  </asp:View>
  <asp:View ID="DetailsView" runat="server">
    <asp:Label ID="GeneralDetailsViewTabLabel" runat="server" />
    <asp:Label ID="ProductDetailsViewTabLabel" runat="server" />
    <asp:Panel ID="GeneralDetailsViewPanel" runat="server">
      <dnn:LabelControl ID="WishListIDLabelControl" runat="server" Text="WishListID" ControlName="WishListIDLabel" />
      <asp:Label ID="WishListIDLabel" runat="server" />
      <dnn:LabelControl ID="NameLabelControl" runat="server" Text="Name" ControlName="NameTextBox" />
      <asp:RequiredFieldValidator ID="NameRequiredFieldValidator" runat="server" ControlToValidate="NameTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="NameTextBox" runat="server" />
      <dnn:LabelControl ID="WishListTypeLabelControl" runat="server" Text="WishListType" ControlName="WishListTypeRadioButtonList" />
      <asp:RadioButtonList ID="WishListTypeRadioButtonList" runat="server">
  <asp:ListItem Value="1" Text="WishList" />
      </asp:RadioButtonList>
      <dnn:LabelControl ID="RegistrantFirstNameLabelControl" runat="server" Text="RegistrantFirstName" ControlName="RegistrantFirstNameTextBox" />
      <asp:RequiredFieldValidator ID="RegistrantFirstNameRequiredFieldValidator" runat="server" ControlToValidate="RegistrantFirstNameTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="RegistrantFirstNameTextBox" runat="server" />
      <dnn:LabelControl ID="RegistrantLastNameLabelControl" runat="server" Text="RegistrantLastName" ControlName="RegistrantLastNameTextBox" />
      <asp:RequiredFieldValidator ID="RegistrantLastNameRequiredFieldValidator" runat="server" ControlToValidate="RegistrantLastNameTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="RegistrantLastNameTextBox" runat="server" />
      <dnn:LabelControl ID="Registrant2FirstNameLabelControl" runat="server" Text="Registrant2FirstName" ControlName="Registrant2FirstNameTextBox" />
      <asp:TextBox ID="Registrant2FirstNameTextBox" runat="server" />
      <dnn:LabelControl ID="Registrant2LastNameLabelControl" runat="server" Text="Registrant2LastName" ControlName="Registrant2LastNameTextBox" />
      <asp:TextBox ID="Registrant2LastNameTextBox" runat="server" />
      <dnn:LabelControl ID="PersonalMessageLabelControl" runat="server" Text="PersonalMessage" ControlName="PersonalMessageTextBox" />
      <asp:TextBox ID="PersonalMessageTextBox" runat="server" />
      <dnn:LabelControl ID="PublishedLabelControl" runat="server" Text="Published" ControlName="PublishedCheckBox" />
      <asp:CheckBox ID="PublishedCheckBox" runat="server" />
      <dnn:LabelControl ID="ShareLinkLabelControl" runat="server" Text="ShareLink" ControlName="ShareLinkHyperLink" />
      <asp:HyperLink ID="ShareLinkHyperLink" runat="server" Text="ShareLink" />
      <dnn:LabelControl ID="UserAddressLabelControl" runat="server" Text="UserAddress" ControlName="UserAddressDropDownListControl" />
      <store:UserAddressDropDownList ID="UserAddressDropDownListControl" runat="server" />
      <dnn:LabelControl ID="ShippingFirstNameLabelControl" runat="server" Text="ShippingFirstName" ControlName="ShippingFirstNameTextBox" />
      <asp:RequiredFieldValidator ID="ShippingFirstNameRequiredFieldValidator" runat="server" ControlToValidate="ShippingFirstNameTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="ShippingFirstNameTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingLastNameLabelControl" runat="server" Text="ShippingLastName" ControlName="ShippingLastNameTextBox" />
      <asp:RequiredFieldValidator ID="ShippingLastNameRequiredFieldValidator" runat="server" ControlToValidate="ShippingLastNameTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="ShippingLastNameTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingCompanyLabelControl" runat="server" Text="ShippingCompany" ControlName="ShippingCompanyTextBox" />
      <asp:TextBox ID="ShippingCompanyTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingCountryLabelControl" runat="server" Text="ShippingCountry" ControlName="ShippingCountryDropDownList" />
      <asp:RequiredFieldValidator ID="ShippingCountryRequiredFieldValidator" runat="server" ControlToValidate="ShippingCountryDropDownList" Display="Dynamic" ErrorMessage="*" />
      <asp:DropDownList ID="ShippingCountryDropDownList" runat="server" OnSelectedIndexChanged="ShippingCountryDropDownList_SelectedIndexChanged" AutoPostBack="true" />
      <dnn:LabelControl ID="ShippingStreetLabelControl" runat="server" Text="ShippingStreet" ControlName="ShippingStreetTextBox" />
      <asp:RequiredFieldValidator ID="ShippingStreetRequiredFieldValidator" runat="server" ControlToValidate="ShippingStreetTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:RegularExpressionValidator ID="ShippingStreetRegularExpressionValidator" runat="server" ControlToValidate="ShippingStreetTextBox" Display="Dynamic" ErrorMessage="*" ValidationExpression="^[\s\S]{0,250}$" />
      <asp:TextBox ID="ShippingStreetTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingCityLabelControl" runat="server" Text="ShippingCity" ControlName="ShippingCityTextBox" />
      <asp:RequiredFieldValidator ID="ShippingCityRequiredFieldValidator" runat="server" ControlToValidate="ShippingCityTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="ShippingCityTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingSubdivisionLabelControl" runat="server" Text="ShippingSubdivision" ControlName="ShippingSubdivisionDropDownList" />
      <asp:DropDownList ID="ShippingSubdivisionDropDownList" runat="server" />
      <dnn:LabelControl ID="ShippingPostalCodeLabelControl" runat="server" Text="ShippingPostalCode" ControlName="ShippingPostalCodeTextBox" />
      <asp:RequiredFieldValidator ID="ShippingPostalCodeRequiredFieldValidator" runat="server" ControlToValidate="ShippingPostalCodeTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="ShippingPostalCodeTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingPhoneLabelControl" runat="server" Text="ShippingPhone" ControlName="ShippingPhoneTextBox" />
      <asp:RequiredFieldValidator ID="ShippingPhoneRequiredFieldValidator" runat="server" ControlToValidate="ShippingPhoneTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="ShippingPhoneTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingEmailLabelControl" runat="server" Text="ShippingEmail" ControlName="ShippingEmailTextBox" />
      <asp:RegularExpressionValidator ID="ShippingEmailRegularExpressionValidator" runat="server" ControlToValidate="ShippingEmailTextBox" Display="Dynamic" ErrorMessage="*" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" />
      <asp:TextBox ID="ShippingEmailTextBox" runat="server" />
      <dnn:LabelControl ID="EventDateLabelControl" runat="server" Text="EventDate" ControlName="EventDateDnnDatePicker" />
      <dnnweb:DnnDatePicker ID="EventDateDnnDatePicker" runat="server" />
      <dnn:LabelControl ID="EventCountryCodeLabelControl" runat="server" Text="EventCountryCode" ControlName="EventCountryCodeDropDownList" />
      <asp:DropDownList ID="EventCountryCodeDropDownList" runat="server" OnSelectedIndexChanged="EventCountryCodeDropDownList_SelectedIndexChanged" AutoPostBack="true" />
      <dnn:LabelControl ID="EventSubdivisionCodeLabelControl" runat="server" Text="EventSubdivisionCode" ControlName="EventSubdivisionCodeDropDownList" />
      <asp:DropDownList ID="EventSubdivisionCodeDropDownList" runat="server" />
      <dnn:LabelControl ID="EventCityLabelControl" runat="server" Text="EventCity" ControlName="EventCityTextBox" />
      <asp:TextBox ID="EventCityTextBox" runat="server" />
    </asp:Panel>
    <asp:Panel ID="ProductDetailsViewPanel" runat="server">
      <asp:GridView ID="WishListDetailGridView" runat="server" OnPageIndexChanging="WishListDetailGridView_PageIndexChanging" OnRowDeleting="WishListDetailGridView_RowDeleting" OnRowCommand="WishListDetailGridView_RowCommand" AutoGenerateColumns="false" AllowPaging="true" DataKeyNames="WishListDetailID">
  <Columns>
    <asp:TemplateField HeaderText="Product"><ItemTemplate><asp:HyperLink ID="ProductHyperLink" runat="server" NavigateUrl='<%# Eval("ProductDetailUrl") %>' Text='<%# Eval("ProductNameText") %>' /> <%# Eval("ProductOptionNameHtml") %> <%# Eval("PriceHtml") %></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Desired quantity"><ItemTemplate><telerik:RadNumericTextBox ID="DesiredQuantityTextBox" runat="server" Text='<%# Eval("DesiredQuantity") %>' /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Order"><ItemTemplate><telerik:RadNumericTextBox ID="OrderQuantityTextBox" runat="server" Text='<%# Eval("OrderQuantityDefaultValue") %>' Visible='<%# Eval("OrderQuantityVisible").Equals(true) %>' />
      <asp:LinkButton ID="AddToCartLinkButton" runat="server" CommandName="1" CommandArgument='<%# Eval("ProductVariantID") %>' CausesValidation="false" Text="Add to cart" Visible='<%# Eval("AddToCartVisible").Equals(true) %>' />
      <asp:LinkButton ID="BuyNowLinkButton" runat="server" CommandName="2" CommandArgument='<%# Eval("ProductVariantID") %>' CausesValidation="false" Text="Buy now" Visible='<%# Eval("BuyNowVisible").Equals(true) %>' />
      <asp:LinkButton ID="DeleteLinkButton" runat="server" CommandName="Delete" CausesValidation="false" Text="Remove" /></ItemTemplate></asp:TemplateField>
  </Columns>
      </asp:GridView>
    </asp:Panel>
    <asp:LinkButton ID="SaveLinkButton" runat="server" OnClick="SaveLinkButton_Click" Text="Save" />
    <fenrotor:BackControl ID="BackControl" runat="server" />
  </asp:View>
</asp:MultiView>
