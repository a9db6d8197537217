<%@ WebHandler Language="C#" Class="fyyweb.handler" %>
