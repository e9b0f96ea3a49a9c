<%@ Application Language="C#" Inherits="Fenrotor.Host.HostApplication" %>
