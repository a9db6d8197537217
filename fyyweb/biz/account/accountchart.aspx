<%@ Page Language="C#" Inherits="fyyweb.biz.account.accountchart" %>
<%@ Register Src="~/uc/TOP.ascx" TagPrefix="uc" TagName="TOP" %>
<%@ Register Src="~/uc/NAV.ascx" TagPrefix="uc" TagName="NAV" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>OKTODO</title></head>
<body>
<form id="form1" runat="server">
<uc:TOP ID="topnav" runat="server" />
<uc:NAV ID="leftnav" runat="server" />
</form>
</body>
</html>
