<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.ProtectedPage.SensorList" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>传感器管理</title><script src="../Scripts/site.js"></script></head>
<body>
    <h3 id="caption" runat="server">传感器管理</h3>
    <p><a href="Sensor.aspx?StationSN=<%= HttpUtility.UrlEncode(Request.QueryString["StationSN"]) %>">新增传感器</a> <span id="message"></span></p>
    <table>
        <tr><th>名称</th><th>通道</th><th>单位</th><th>顺序</th><th></th></tr>
        <asp:Repeater ID="rep" runat="server">
            <ItemTemplate>
                <tr>
                    <td><a href="Sensor.aspx?SensorID=<%# Eval("SensorID") %>"><%# Eval("SensorName") %></a></td>
                    <td><%# Eval("Channel") %></td>
                    <td><%# Eval("Unit") %></td>
                    <td><%# Eval("Sort") %></td>
                    <td>
                        <a href="AlarmSetting.aspx?SensorID=<%# Eval("SensorID") %>">报警设置</a>
                        <a href="#" onclick="post('Handler/Sensor.ashx', 'Delete', { SensorID: '<%# Eval("SensorID") %>' }, function () { location.reload(); }); return false;">删除</a>
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <asp:Literal ID="lit" runat="server" />
</body>
</html>
