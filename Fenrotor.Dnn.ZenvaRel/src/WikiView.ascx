<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.WikiView" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:MultiView ID="MainMultiView" runat="server">
  <asp:View ID="SearchResultView" runat="server">
    <asp:Label ID="SearchResultHeaderLabel" runat="server" />
    <asp:Panel ID="MachineAnswerPanel" runat="server" Visible="false">
      <asp:Label ID="MachineAnswerLabel" runat="server" />
      <asp:HyperLink ID="MachineSourceHyperLink" runat="server" />
    </asp:Panel>
    <asp:ListView ID="SearchResultListView" runat="server" OnPagePropertiesChanging="SearchResultListView_PagePropertiesChanging">
      <LayoutTemplate><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></LayoutTemplate>
      <ItemTemplate><div><a href='<%# Eval("Link") %>'><%# Eval("Title") %></a> <%# Eval("Description") %> <%# Eval("ModifiedTimeUtc") %></div></ItemTemplate>
    </asp:ListView>
    <asp:DataPager ID="SearchResultDataPager" runat="server" PagedControlID="SearchResultListView" PageSize="10">
      <Fields><asp:NumericPagerField /></Fields>
    </asp:DataPager>
  </asp:View>
  <asp:View ID="WelcomeView" runat="server">
    <asp:Literal ID="WelcomeGuideLiteral" runat="server" />
  </asp:View>
  <asp:View ID="ViewTopicView" runat="server">
    <asp:Panel ID="ViewMenuPanel" runat="server">
      <asp:LinkButton ID="TopicViewLinkButton" runat="server" Text="Topic" OnClick="TopicViewLinkButton_Click" />
      <asp:LinkButton ID="SectionViewLinkButton" runat="server" Text="Section" OnClick="SectionViewLinkButton_Click" />
      <asp:HyperLink ID="PrintTopicHyperLink" runat="server" Text="Print" />
    </asp:Panel>
    <asp:Panel ID="SocialSharePanel" runat="server">
      <asp:HyperLink ID="EmailTopicHyperLink" runat="server" Text="E-mail" />
    </asp:Panel>
    <asp:Repeater ID="TopicContentRepeater" runat="server" OnItemDataBound="TopicContentRepeater_ItemDataBound">
      <ItemTemplate>
        <asp:HiddenField ID="TopicIDHiddenField" runat="server" Value='<%# Eval("TopicID") %>' />
        <h2><%# Eval("Name") %></h2>
        <div><%# Eval("UpdateDate") %> (<%# Eval("EstimatedPageCount") %>)</div>
        <div><%# Eval("Content") %></div>
        <asp:Repeater ID="DetailCommentsRepeater" runat="server">
          <ItemTemplate>
            <div class='<%# Eval("Level") %>'><%# Eval("CommentedBy") %> <%# Eval("CreateDate") %> <%# Eval("Message") %>
              <asp:LinkButton ID="DeleteCommentLinkButton" runat="server" Text="Delete" CommandArgument='<%# Eval("CommentID") %>' Visible='<%# Eval("Editable") %>' OnClick="DeleteCommentLinkButton_Click" />
            </div>
          </ItemTemplate>
        </asp:Repeater>
      </ItemTemplate>
    </asp:Repeater>
    <asp:Panel ID="SubTopicPanel" runat="server">
      <asp:Label ID="SubTopicHeaderLabel" runat="server" Text="Sub-topics" />
      <asp:BulletedList ID="SubTopicBulletedList" runat="server" DisplayMode="HyperLink" />
    </asp:Panel>
    <asp:HyperLink ID="PreviousTopicHyperLink" runat="server" Text="Previous" />
    <asp:HyperLink ID="NextTopicHyperLink" runat="server" Text="Next" />
  </asp:View>
</asp:MultiView>
