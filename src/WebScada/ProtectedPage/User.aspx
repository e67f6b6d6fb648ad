<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.ProtectedPage.User" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>用户</title><script src="../Scripts/site.js"></script></head>
<body>
    <form id="user">
        <h3 id="caption" runat="server">新增用户</h3>
        <input type="hidden" id="UserID" name="UserID" runat="server" disabled="disabled" />
        <p>姓名 <input type="text" id="Name" name="Name" runat="server" /></p>
        <p>帐号 <input type="text" id="LoginName" name="LoginName" runat="server" /></p>
        <p>密码 <input type="password" id="Password" name="Password" runat="server" /> <span id="prompt" runat="server"></span></p>
        <p>角色 <select id="Role" name="Role" runat="server" datatextfield="Value" datavaluefield="Key"></select></p>
        <p><button id="btnSubmit" runat="server" type="submit">新增用户</button> <span id="message"></span></p>
    </form>
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">postForm('user', 'Handler/User.ashx');</script>
</body>
</html>
