<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.StationHistoryData" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" /><title>历史数据</title>
    <script src="../node_modules/echarts/dist/echarts.min.js"></script>
</head>
<body>
    <form id="history" method="post">
        <input type="hidden" name="StationSN" value="<%= HttpUtility.HtmlAttributeEncode(Request.QueryString["StationSN"] ?? Request.Form["StationSN"]) %>" />
        <p>从 <input type="text" id="StartDateTime" runat="server" /> 到 <input type="text" id="EndDateTime" runat="server" /> <button type="submit">查询</button></p>
    </form>
    <div id="chartControl" runat="server" visible="false" style="width: 100%; height: 400px"></div>
    <table id="report"><asp:Literal ID="lit" runat="server" /></table>
    <script type="text/javascript">
        var chartElement = document.getElementById('chartControl');
        if (chartElement) {
            var heads = Array.prototype.slice.call(document.querySelectorAll('#report thead th'));
            var rows = Array.prototype.slice.call(document.querySelectorAll('#report tbody tr'));
            var series = [];
            heads.forEach(function (th, i) {
                if (i == 0 || th.getAttribute('data-graph-skip')) return;
                series.push({
                    name: th.textContent, type: 'line', connectNulls: true,
                    data: rows.map(function (tr) { var v = tr.cells[i].textContent; return [new Date(tr.cells[0].textContent.replace(/-/g, '/')), v === '' ? null : +v]; })
                });
            });
            echarts.init(chartElement).setOption({ tooltip: { trigger: 'axis' }, legend: {}, xAxis: { type: 'time' }, yAxis: { type: 'value' }, series: series });
        }
    </script>
</body>
</html>
