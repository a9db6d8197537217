<%@ Page Language="C#" Inherits="fyyweb.biz.preview" %>
<% Business.SessionBIZ.FetchCurrUser(); %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>OKTODO</title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
