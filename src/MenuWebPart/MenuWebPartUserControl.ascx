<%@ Control Language="C#" AutoEventWireup="true" Inherits="SolvaRa.MenuWebPart.MenuWebPartUserControl" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<SharePoint:CssRegistration ID="cssId" Name="/_layouts/Minoza-Consulting/Menu Web Part/Menu.css" runat="server" />
<ul class="menu"><asp:Literal ID="litMenu" runat="server" /></ul>
