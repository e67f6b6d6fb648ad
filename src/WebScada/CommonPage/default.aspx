<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.Default" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>总览</title><script src="../Scripts/site.js"></script></head>
<body>
    <p>天气 <span id="currentWeather" runat="server"></span></p>
    <div id="stations"><asp:Literal ID="lit" runat="server" /></div>
    <ul id="alarms"></ul>
    <script type="text/javascript">
        listen({
            broadcastStationData: function (json) { showPacket(json, function (sn) { return document.getElementById(String(sn)); }); },
            broadcastAlarm: showAlarms
        });
    </script>
</body>
</html>
