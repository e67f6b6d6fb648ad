<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.DayReport" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>日报表</title><script src="../Scripts/site.js"></script></head>
<body>
    <form id="report" method="post">
        <p>日期 <input type="text" id="_StartDate" runat="server" /> 间隔(分钟) <select id="_IntervalTime" runat="server"></select>
            <input type="hidden" id="_QueryQueue" runat="server" /> <button type="submit">查询</button></p>
        <ul id="sensors"></ul>
    </form>
    <div id="downloadify" runat="server" visible="false"></div>
    <asp:Literal ID="litContent" runat="server" />
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">
        sensorTree('<%= webSCADA.DAL.District.GetTreeView() %>', 'sensors');
        document.getElementById('report').onsubmit = function () { document.getElementById('_QueryQueue').value = queue('sensors'); };
        downloadify();
    </script>
</body>
</html>
