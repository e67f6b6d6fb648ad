<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebScada.realtrend" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>实时趋势</title>
    <script src="node_modules/echarts/dist/echarts.min.js"></script>
</head>
<body>
    <div id="chart" style="width: 100%; height: 500px"></div>
    <script type="text/javascript">
        var timer = 1000, title = '实时趋势', countdata = 600, querytags = '';
        var seriesdata = {}, lengthdefine = [], lengthname = {}, units = {}, seriesdefine = [];
        <%= JavascriptCode %>
        seriesdefine.forEach(function (s) { s.name = lengthname[s.name] + (units[s.name] ? ' (' + units[s.name] + ')' : ''); });
        var chart = echarts.init(document.getElementById('chart'));
        chart.setOption({
            title: { text: title }, tooltip: { trigger: 'axis' },
            legend: { top: 30 }, xAxis: { type: 'time' }, yAxis: { type: 'value' }, series: seriesdefine
        });
        function poll() {
            fetch('getrealdatas.ashx?tags=' + encodeURIComponent(querytags)).then(function (r) { return r.json(); }).then(function (d) {
                var now = new Date();
                d.names.forEach(function (name, i) {
                    if (!seriesdata[name]) return;
                    seriesdata[name].push([now, d.values[i]]);
                    if (seriesdata[name].length > countdata) seriesdata[name].shift();
                });
                chart.setOption({ series: seriesdefine });
            });
        }
        if (querytags) { poll(); setInterval(poll, timer); }
    </script>
</body>
</html>
