<%@ Control Language="C#" Inherits="fyyweb.uc.TOP" %>
<ul class="topnav">
<li class="<%= IS_SelectMenu(0) %>"><a href="portal.html">首页</a></li>
<li class="<%= IS_SelectMenu(1) %>"><a href="search.html">搜索</a></li>
<li class="<%= IS_SelectMenu(2) %>"><a href="diclist.html">分类</a></li>
<li class="<%= IS_SelectMenu(3) %>"><a href="userinfo.html">设置</a></li>
<li><a href="handler.ashx?optype=logout">退出</a></li>
</ul>
