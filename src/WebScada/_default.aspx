<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebScada._default" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>系统状态</title></head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr><td>StartScada</td><td><asp:Label ID="startscada" runat="server" /></td></tr>
            <tr><td>IOServer</td><td><asp:Label ID="ioserver" runat="server" /></td><td><asp:Label ID="ioserverport" runat="server" /></td></tr>
            <tr><td>TCPQuery</td><td><asp:Label ID="tcpquery" runat="server" /></td><td><asp:Label ID="tcpqueryport" runat="server" /></td></tr>
        </table>
        <p><asp:Label ID="state" runat="server" /></p>
    </form>
</body>
</html>
