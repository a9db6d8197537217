<%@ Control Language="C#" Inherits="fyyweb.uc.MEMBER" %>
