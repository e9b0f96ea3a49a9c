<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.DrameLor.BlockView" %>
<%= Content %>
