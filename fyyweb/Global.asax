<%@ Application Language="C#" Inherits="fyyweb.Global" %>
