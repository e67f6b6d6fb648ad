<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.CommonPage.LeakageAnalysis" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>漏损分析</title><script src="../Scripts/site.js"></script></head>
<body>
    <form id="report" method="post" action="LeakageAnalysis.aspx">
        <p>日期 <input type="text" id="StartDate" runat="server" /> <input type="hidden" id="SensorID" runat="server" /> <button type="submit">查询</button></p>
    </form>
    <div id="downloadify" runat="server" visible="false"></div>
    <asp:Literal ID="litContent" runat="server" />
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">
        // 漏损 = the first sensor's value - the sum of its child sensors' values; 漏损率 = 漏损 / the first sensor's value.
        var table = document.querySelector('table[data-colsize]');
        if (table) {
            var size = +table.getAttribute('data-colsize');
            Array.prototype.forEach.call(table.tBodies[0].rows, function (tr) {
                var first = tr.cells[1].textContent;
                if (first === '') return;
                var leakage = +first;
                for (var i = 2; i < size; i++) leakage -= +tr.cells[i].textContent;
                tr.cells[size].textContent = leakage.toFixed(2);
                tr.cells[size + 1].textContent = (leakage / first * 100).toFixed(2) + '%';
            });
        }
        downloadify();
    </script>
</body>
</html>
