<%@ Page Language="C#" Inherits="fyyweb.biz.person.teamtreelist" %>
<%@ Register Src="~/uc/TOP.ascx" TagPrefix="uc" TagName="TOP" %>
<%@ Register Src="~/uc/NAV.ascx" TagPrefix="uc" TagName="NAV" %>
<%@ Register Src="~/uc/SELBOX.ascx" TagPrefix="uc" TagName="SELBOX" %>
<%@ Register Src="~/uc/DELBOX.ascx" TagPrefix="uc" TagName="DELBOX" %>
<%@ Register Src="~/uc/QUERY.ascx" TagPrefix="uc" TagName="QUERY" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>OKTODO</title></head>
<body>
<form id="form1" runat="server">
<uc:TOP ID="topnav" runat="server" />
<uc:NAV ID="leftnav" runat="server" />
<uc:SELBOX ID="selbox1" runat="server" />
<uc:DELBOX ID="delbox1" runat="server" />
<uc:QUERY ID="query1" runat="server" />
</form>
</body>
</html>
