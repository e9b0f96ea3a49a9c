<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.TopicPermissionControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
  <ContentTemplate>
    <asp:GridView ID="TopicPermissionGridView" runat="server" AutoGenerateColumns="false" OnRowCommand="TopicPermissionGridView_RowCommand">
      <Columns>
        <asp:BoundField DataField="Title" HeaderText="Role or user" />
        <asp:ButtonField ButtonType="Button" DataTextField="ViewTopic" CommandName="ViewTopicToggle" HeaderText="View" />
        <asp:ButtonField ButtonType="Button" DataTextField="AddTopic" CommandName="AddTopicToggle" HeaderText="Add" />
        <asp:ButtonField ButtonType="Button" DataTextField="EditTopic" CommandName="EditTopicToggle" HeaderText="Edit" />
        <asp:ButtonField ButtonType="Button" DataTextField="MoveTopic" CommandName="MoveTopicToggle" HeaderText="Move" />
        <asp:ButtonField ButtonType="Button" DataTextField="DeleteTopic" CommandName="DeleteTopicToggle" HeaderText="Delete" />
        <asp:ButtonField ButtonType="Button" DataTextField="EditPermission" CommandName="EditPermissionToggle" HeaderText="Permissions" />
        <asp:ButtonField ButtonType="Button" Text="Remove" CommandName="Delete" />
      </Columns>
    </asp:GridView>
    <asp:Panel ID="AddRolePanel" runat="server">
      <dnn:LabelControl ID="AddRoleLabelControl" runat="server" ControlName="RoleDropDownList" Text="Role" />
      <asp:DropDownList ID="RoleDropDownList" runat="server" />
      <asp:LinkButton ID="AddRoleUserLinkButton" runat="server" Text="Add role" OnClick="AddRoleUserLinkButton_Click" />
    </asp:Panel>
    <asp:Panel ID="AddUserPanel" runat="server">
      <dnn:LabelControl ID="AddUserLabelControl" runat="server" ControlName="UserQueryTextBox" Text="User ID" />
      <asp:TextBox ID="UserQueryTextBox" runat="server" />
      <asp:LinkButton ID="AddUserLinkButton" runat="server" Text="Add user" OnClick="AddUserLinkButton_Click" />
    </asp:Panel>
  </ContentTemplate>
</asp:UpdatePanel>
<asp:LinkButton ID="CancelLinkButton" runat="server" Text="Cancel" OnClick="CancelLinkButton_Click" />
