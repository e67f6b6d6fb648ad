<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.CurveAnalysis" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" /><title>曲线分析</title>
    <script src="../Scripts/site.js"></script>
    <script src="../node_modules/echarts/dist/echarts.min.js"></script>
</head>
<body>
    <form id="curves">
        <p>从 <input type="text" id="StartDateTime" name="StartDateTime" runat="server" /> 到 <input type="text" id="EndDateTime" name="EndDateTime" runat="server" />
            <button type="submit">查询</button></p>
        <ul id="sensors"></ul>
    </form>
    <div id="chart" style="width: 100%; height: 500px"></div>
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">
        sensorTree('<%= webSCADA.DAL.District.GetTreeView() %>', 'sensors');
        var chart = echarts.init(document.getElementById('chart'));
        document.getElementById('curves').onsubmit = function (e) {
            e.preventDefault();
            var fields = new FormData(this);
            fields.append('QueryQueue', queue('sensors'));
            fetch('Handler/CurveAnalysis.ashx', { method: 'POST', body: new URLSearchParams(fields), credentials: 'same-origin' })
                .then(function (r) { return r.json(); }).then(function (curves) {
                    chart.setOption({
                        tooltip: { trigger: 'axis' }, legend: {}, xAxis: { type: 'time' }, yAxis: { type: 'value' },
                        series: (curves || []).map(function (c) { return { name: c.name, type: 'line', data: c.data }; })
                    }, true);
                });
        };
    </script>
</body>
</html>
