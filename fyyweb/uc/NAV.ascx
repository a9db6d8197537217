<%@ Control Language="C#" Inherits="fyyweb.uc.NAV" %>
<%
    string[] menus = { "", "日记", "计划", "事件", "记账", "文档", "人脉", "设置" };
    string[][] pages =
    {
        new string[0],
        new[] { "diarylist:列表", "diarytimeline:时间轴", "diarytj:统计", "diaryimport:导入" },
        new[] { "todolist:列表", "plantimeline:时间轴", "quadrant:四象限", "calendar:日历", "plantask:任务", "planimport:导入" },
        new[] { "eventlist:列表", "eventtimeline:时间轴", "eventgrid:宫格", "eventcld:日历", "eventimport:导入" },
        new[] { "accountlist:列表", "accounttimeline:时间轴", "accountreport:统计", "accountchart:图表", "accountimport:导入" },
        new[] { "doclist:列表", "doctimeline:时间轴", "doctreelist:分类", "affixlist:附件", "docimport:导入" },
        new[] { "personlist:列表", "teamtreelist:团队", "personimport:导入" },
        new[] { "userinfo:个人信息", "diy:个性化", "pwdupdate:修改密码", "log:访问日志", "messagelist:消息", "draft:草稿" }
    };
%>
<dl class="leftnav">
<% for (int i = 1; i < menus.Length; i++) { if (!IS_VIEW(i)) { continue; } %>
<dt class="<%= IS_SelectMenu(i) %>"><a href="<%= FetchViewPage(i) %>"><%= menus[i] %></a></dt>
<dd <%= IS_SubMenuDisplay(i) %>>
<% for (int j = 0; j < pages[i].Length; j++) { %><a class="<%= IS_SubMenuCur(i * 10 + j + 1) %>" href="<%= pages[i][j].Split(':')[0] %>.html"><%= pages[i][j].Split(':')[1] %></a>
<% } %></dd>
<% } %>
</dl>
