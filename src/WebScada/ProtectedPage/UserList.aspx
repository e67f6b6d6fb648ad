<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.ProtectedPage.UserList" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>用户管理</title><script src="../Scripts/site.js"></script></head>
<body>
    <h3>用户管理</h3>
    <p><a href="User.aspx">新增用户</a> <span id="message"></span></p>
    <table>
        <tr><th>姓名</th><th>帐号</th><th>角色</th><th></th></tr>
        <asp:Repeater ID="rep" runat="server">
            <ItemTemplate>
                <tr>
                    <td><a href="User.aspx?UserID=<%# Eval("UserID") %>"><%# Eval("Name") %></a></td>
                    <td><%# Eval("LoginName") %></td>
                    <td><%# Eval("Role") %></td>
                    <td><a href="#" onclick="post('Handler/User.ashx', 'Delete', { UserID: '<%# Eval("UserID") %>' }, function () { location.reload(); }); return false;">删除</a></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <asp:Literal ID="lit" runat="server" />
</body>
</html>
