<%@ Page Language="C#" Inherits="fyyweb.biz.plan.planview" %>
<%@ Register Src="~/uc/TOP.ascx" TagPrefix="uc" TagName="TOP" %>
<%@ Register Src="~/uc/NAV.ascx" TagPrefix="uc" TagName="NAV" %>
<%@ Register Src="~/uc/PICBOX.ascx" TagPrefix="uc" TagName="PICBOX" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>OKTODO</title></head>
<body>
<form id="form1" runat="server">
<uc:TOP ID="topnav" runat="server" />
<uc:NAV ID="leftnav" runat="server" />
<uc:PICBOX ID="picbox1" runat="server" />
</form>
</body>
</html>
