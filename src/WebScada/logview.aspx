<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebScada.logview" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>日志</title></head>
<body>
    <form id="form1" runat="server">
        <table>
            <asp:Literal ID="logdata" runat="server" />
        </table>
    </form>
</body>
</html>
