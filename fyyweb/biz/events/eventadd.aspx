<%@ Page Language="C#" Inherits="fyyweb.biz.events.eventadd" %>
<%@ Register Src="~/uc/TOP.ascx" TagPrefix="uc" TagName="TOP" %>
<%@ Register Src="~/uc/NAV.ascx" TagPrefix="uc" TagName="NAV" %>
<%@ Register Src="~/uc/EDITOR.ascx" TagPrefix="uc" TagName="EDITOR" %>
<%@ Register Src="~/uc/SELBOX.ascx" TagPrefix="uc" TagName="SELBOX" %>
<%@ Register Src="~/uc/AUTHORITY.ascx" TagPrefix="uc" TagName="AUTHORITY" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>OKTODO</title></head>
<body>
<form id="form1" runat="server">
<uc:TOP ID="topnav" runat="server" />
<uc:NAV ID="leftnav" runat="server" />
<uc:NAV ID="NAV1" runat="server" />
<uc:EDITOR ID="editorRJ" runat="server" />
<uc:SELBOX ID="selbox1" runat="server" />
<uc:AUTHORITY ID="authority1" runat="server" />
</form>
</body>
</html>
