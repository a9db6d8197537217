<%@ Control Language="C#" Inherits="fyyweb.uc.QUERY" %>
