<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Category.Standard3.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<dnnweb:DnnTreeView ID="CategoryDnnTreeView" runat="server" />
