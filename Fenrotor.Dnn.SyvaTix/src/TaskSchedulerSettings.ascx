<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SyvaTix.TaskSchedulerSettings" %>
<%@ Register TagPrefix="fenrotor" TagName="LicenseSetControl" Src="~/controls/LicenseSetControl.ascx" %>
<fenrotor:LicenseSetControl ID="LicenseSetControl" runat="server" />
