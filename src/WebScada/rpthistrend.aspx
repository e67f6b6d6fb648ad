<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebScada.histrend" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>历史趋势</title>
    <script src="node_modules/echarts/dist/echarts.min.js"></script>
</head>
<body>
    <p>开始时间 <input type="text" id="tm" /> 时长(秒) <input type="text" id="len" value="3600" /> <input type="button" id="query" value="查询" /></p>
    <div id="chart" style="width: 100%; height: 500px"></div>
    <script type="text/javascript">
        var title = '历史趋势', querytags = '';
        var seriesdata = {}, lengthdefine = [], lengthname = {}, units = {}, seriesdefine = [];
        <%= JavascriptCode %>
        var chart = echarts.init(document.getElementById('chart'));
        function pad(n) { return (n < 10 ? '0' : '') + n; }
        var start = new Date(Date.now() - 3600 * 1000);
        document.getElementById('tm').value = start.getFullYear() + '-' + (start.getMonth() + 1) + '-' + start.getDate() + ' ' +
            pad(start.getHours()) + ':' + pad(start.getMinutes()) + ':' + pad(start.getSeconds());
        function query() {
            var body = 'tm=' + encodeURIComponent(document.getElementById('tm').value) + '&len=' + encodeURIComponent(document.getElementById('len').value) +
                '&tags=' + encodeURIComponent(querytags);
            fetch('queryhist.ashx', { method: 'POST', headers: { 'Content-Type': 'application/x-www-form-urlencoded' }, body: body })
                .then(function (r) { return r.json(); }).then(function (list) {
                    list.forEach(function (h) {
                        if (!seriesdata[h.name]) return;
                        seriesdata[h.name].length = 0;
                        h.data.forEach(function (p) { seriesdata[h.name].push({ name: p.name, value: [p.value[0].replace(/-/g, '/'), p.value[1]] }); });
                    });
                    chart.setOption({
                        title: { text: title },
                        tooltip: { trigger: 'axis', formatter: function (ps) { return ps.map(function (p) { return lengthname[p.seriesName] + ': ' + p.name + ' ' + units[p.seriesName]; }).join('<br/>'); } },
                        legend: { top: 30, formatter: function (name) { return lengthname[name]; } },
                        xAxis: { type: 'time' }, yAxis: { type: 'value' }, series: seriesdefine
                    }, true);
                });
        }
        document.getElementById('query').onclick = query;
        if (querytags) query();
    </script>
</body>
</html>
