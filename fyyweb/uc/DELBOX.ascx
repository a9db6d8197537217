<%@ Control Language="C#" Inherits="fyyweb.uc.DELBOX" %>
