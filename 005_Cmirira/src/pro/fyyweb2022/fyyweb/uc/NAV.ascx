<%@ Control Language="C#" Inherits="fyyweb.uc.NAV" %>
<%
    string[] menus = { "", "日记", "计划", "事件", "记账", "文档", "人脉", "设置" };
    string[][] pages =
    {
        new string[0],
        new[] { "diarylist", "diarytimeline", "diarytj", "diaryimport" },
        new[] { "todolist", "plantimeline", "quadrant", "calendar", "plantask", "planimport" },
        new[] { "eventlist", "eventtimeline", "eventgrid", "eventcld", "eventimport" },
        new[] { "accountlist", "accounttimeline", "accountreport", "accountchart", "accountimport" },
        new[] { "doclist", "doctimeline", "doctreelist", "affixlist", "docimport" },
        new[] { "personlist", "teamtreelist", "personimport" },
        new[] { "userinfo", "diy", "pwdupdate", "log", "messagelist", "draft" }
    };
%>
<dl class="leftnav">
<% for (int i = 1; i < menus.Length; i++) { if (!IS_VIEW(i)) { continue; } %>
<dt class="<%= IS_SelectMenu(i) %>"><a href="<%= FetchViewPage(i) %>"><%= menus[i] %></a></dt>
<dd <%= IS_SubMenuDisplay(i) %>>
<% for (int j = 0; j < pages[i].Length; j++) { %><a class="<%= IS_SubMenuCur(i * 10 + j + 1) %>" href="<%= pages[i][j] %>.html"><%= pages[i][j] %></a>
<% } %></dd>
<% } %>
</dl>
