<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.ChangePassword" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>修改密码</title><script src="../Scripts/site.js"></script></head>
<body>
    <form id="password">
        <h3>修改密码</h3>
        <p>旧密码 <input type="password" id="Password" name="Password" runat="server" /></p>
        <p>新密码 <input type="password" id="NewPassword" name="NewPassword" runat="server" /></p>
        <p><button type="submit" accesskey="ChangePassword">修改</button> <span id="message"></span></p>
    </form>
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">postForm('password', 'Handler/User.ashx');</script>
</body>
</html>
