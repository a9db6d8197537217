<%@ Control Language="C#" Inherits="fyyweb.uc.AUTHORITY" %>
