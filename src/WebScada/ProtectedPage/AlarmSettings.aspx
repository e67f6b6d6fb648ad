<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.ProtectedPage.AlarmSettings" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>报警设置</title><script src="../Scripts/site.js"></script></head>
<body>
    <h3>报警设置</h3>
    <p><span id="message"></span></p>
    <table>
        <tr><th>报警</th><th>类型</th><th>限值</th><th></th></tr>
        <asp:Repeater ID="rep" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("AlarmName") %></td>
                    <td><%# (byte)Eval("AlarmType") == 0 ? "最高值" : "最低值" %></td>
                    <td><%# Eval("LitmitValue") %></td>
                    <td><a href="#" onclick="post('Handler/AlarmSetting.ashx', 'Delete', { ID: '<%# Eval("ID") %>' }, function () { location.reload(); }); return false;">删除</a></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <asp:Literal ID="lit" runat="server" />
</body>
</html>
