<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.ProtectedPage.StationList" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>站点管理</title><script src="../Scripts/site.js"></script></head>
<body>
    <h3>站点管理</h3>
    <p><a href="Station.aspx">新增站点</a> <span id="message"></span></p>
    <table>
        <tr><th>站号</th><th>站名</th><th>设备</th><th>分区</th><th>上发频率</th><th>采集频率</th><th></th></tr>
        <asp:Repeater ID="rep" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("StationSN") %></td>
                    <td><a href="Station.aspx?StationID=<%# Eval("StationID") %>"><%# Eval("StationName") %></a></td>
                    <td><%# Eval("EquipmentName") %></td>
                    <td><%# Eval("DistrictName") %></td>
                    <td><%# Eval("PostInterval") %></td>
                    <td><%# Eval("CollectInterval") %></td>
                    <td>
                        <a href="SensorList.aspx?StationSN=<%# Eval("StationSN") %>&amp;StationName=<%# HttpUtility.UrlEncode(HttpUtility.HtmlDecode((string)Eval("StationName"))) %>">传感器</a>
                        <a href="AlarmSettings.aspx?StationSN=<%# Eval("StationSN") %>">报警设置</a>
                        <a href="#" onclick="post('Handler/Station.ashx', 'Delete', { StationID: '<%# Eval("StationID") %>' }, function () { location.reload(); }); return false;">删除</a>
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <asp:Literal ID="lit" runat="server" />
</body>
</html>
