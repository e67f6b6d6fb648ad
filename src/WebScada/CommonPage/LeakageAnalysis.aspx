<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.LeakageAnalysis" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>漏损分析</title></head>
<body>
    <form id="report" method="post">
        <p>日期 <input type="text" id="StartDate" runat="server" /> <input type="hidden" id="SensorID" runat="server" /> <button type="submit">查询</button></p>
    </form>
    <div id="downloadify" runat="server" visible="false"></div>
    <asp:Literal ID="litContent" runat="server" />
    <asp:Literal ID="lit" runat="server" />
</body>
</html>
