<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.SensorRelations" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>传感器关系</title></head>
<body>
    <table>
        <tr><th>站点</th><th>传感器</th><th>下级传感器</th></tr>
        <asp:Repeater ID="rep" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("StationName") %></td>
                    <td><a href="LeakageAnalysis.aspx?SensorID=<%# Eval("SensorID") %>"><%# Eval("SensorName") %>(<%# Eval("Channel") %>)</a></td>
                    <td><%# string.Join("<br />", ((System.Collections.Generic.Dictionary<int, string>)Eval("ChildrenSensor")).Values) %></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <asp:Literal ID="lit" runat="server" />
</body>
</html>
