<%@ Control Language="C#" Inherits="fyyweb.uc.SELBOX" %>
