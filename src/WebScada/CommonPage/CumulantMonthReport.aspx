<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.CumulantMonthReport" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>累积量月报</title><script src="../Scripts/site.js"></script></head>
<body>
    <form id="report" method="post">
        <p>月份 <input type="text" id="_QueryMonth" runat="server" /> <input type="hidden" id="_QueryQueue" runat="server" /> <button type="submit">查询</button></p>
        <ul id="sensors"></ul>
    </form>
    <div id="downloadify" runat="server" visible="false"></div>
    <asp:Literal ID="reportContent" runat="server" />
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">
        sensorTree('<%= webSCADA.DAL.District.GetTreeView() %>', 'sensors');
        document.getElementById('report').onsubmit = function () { document.getElementById('_QueryQueue').value = queue('sensors'); };
        downloadify();
    </script>
</body>
</html>
