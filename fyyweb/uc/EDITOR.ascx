<%@ Control Language="C#" Inherits="fyyweb.uc.EDITOR" %>
<div class="editor" data-bizid="<%= BIZID %>" data-islocal="<%= ISLOCAL %>" data-uploadable="<%= UPLOADABLE %>" data-isdarkmode="<%= ISDARKMODE %>"></div>
