<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.Map" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" /><title>站点分布</title>
    <script src="../node_modules/echarts/dist/echarts.min.js"></script>
</head>
<body>
    <div id="map" style="width: 100%; height: 500px"></div>
    <ul id="stations"></ul>
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">
        // [station number, name, longitude, latitude] rows, plotted by their coordinates.
        var stations = <%= webSCADA.CommonPage.Map.GetStationMap %> || [];
        stations.forEach(function (s) {
            var li = document.createElement('li');
            li.innerHTML = s[0] + ' ' + s[1] + ' (' + s[2] + ', ' + s[3] + ')';
            document.getElementById('stations').appendChild(li);
        });
        echarts.init(document.getElementById('map')).setOption({
            tooltip: { formatter: function (p) { return p.data[2]; } },
            xAxis: { type: 'value', scale: true, name: '经度' }, yAxis: { type: 'value', scale: true, name: '纬度' },
            series: [{ type: 'scatter', data: stations.map(function (s) { return [s[2], s[3], s[1]]; }), label: { show: true, formatter: function (p) { return p.data[2]; } } }]
        });
    </script>
</body>
</html>
