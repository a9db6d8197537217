<%@ Page Language="C#" Inherits="fyyweb.download" %>
<form id="form1" runat="server"></form>
