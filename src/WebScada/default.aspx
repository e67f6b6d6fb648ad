<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA._default" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>登录</title></head>
<body>
    <form id="form1" runat="server">
        <p>帐号 <input type="text" id="LoginName" runat="server" /></p>
        <p>密码 <input type="password" id="Password" runat="server" /></p>
        <p><asp:CheckBox ID="RememberMe" runat="server" Text="记住我" /></p>
        <p><asp:Button ID="btnLogin" runat="server" Text="登录" OnClick="btnLogin_Click" /></p>
        <p><asp:Label ID="lblmsg" runat="server" /></p>
        <asp:Literal ID="lit" runat="server" />
    </form>
</body>
</html>
