<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.ConcernedStation" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>关注站点</title><script src="../Scripts/site.js"></script></head>
<body>
    <form id="append">
        <p>站号(逗号分隔) <input type="text" name="data" /> <button type="submit" accesskey="Append">关注</button> <span id="message"></span></p>
    </form>
    <asp:DataList ID="ds" runat="server">
        <ItemTemplate>
            <h4><a href="StationRealTimeData.aspx?StationSN=<%# Eval("StationSN") %>"><%# Eval("StationName") %></a> <%# Eval("EquipmentName") %>
                <a href="#" onclick="post('Handler/ConcernedStation.ashx', 'Delete', { stationSN: '<%# Eval("StationSN") %>' }, function () { location.reload(); }); return false;">取消关注</a></h4>
            <asp:Repeater runat="server" DataSource='<%# Eval("Sensors") %>'>
                <ItemTemplate><%# Eval("SensorName") %>(<%# Eval("Channel") %>) <%# Eval("Unit") %><br /></ItemTemplate>
            </asp:Repeater>
        </ItemTemplate>
    </asp:DataList>
    <asp:Literal ID="litmsg" runat="server" />
    <script type="text/javascript">postForm('append', 'Handler/ConcernedStation.ashx', function () { setTimeout(function () { location.reload(); }, 500); });</script>
</body>
</html>
