<%@ Page MasterPageFile="~/Site.master" %>
<asp:Content ContentPlaceHolderID="Main" runat="server"><h1>Home</h1></asp:Content>
