<%@ Control Language="C#" Inherits="fyyweb.uc.PICBOX" %>
