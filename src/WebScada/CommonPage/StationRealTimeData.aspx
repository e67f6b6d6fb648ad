<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.StationRealTimeData" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>实时数据</title><script src="../Scripts/site.js"></script></head>
<body>
    <table id="station">
        <caption id="caption" runat="server"><span id="stationName" runat="server"></span> <span id="stationMeta" runat="server"></span></caption>
        <asp:Repeater ID="rep" runat="server">
            <ItemTemplate><tr><th accesskey="<%# Eval("Item1") %>"><%# Eval("Item2") %>:</th><td><span></span> <%# Eval("Item3") %></td></tr></ItemTemplate>
        </asp:Repeater>
    </table>
    <ul id="alarms"></ul>
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">
        var caption = document.getElementById('caption');
        listen({
            broadcastStationData: function (json) {
                showPacket(json, function (sn) { return caption.getAttribute('accesskey') == String(sn) ? document.getElementById('station') : null; });
            },
            broadcastAlarm: showAlarms
        });
    </script>
</body>
</html>
