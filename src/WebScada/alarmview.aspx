<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebScada.alarmview" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>实时报警</title>
    <asp:Literal ID="headscript" runat="server" />
</head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr><th>名称</th><th>值</th><th>开始时间</th><th>结束时间</th><th>状态</th><th>描述</th></tr>
            <asp:Literal ID="alarmdata" runat="server" />
        </table>
        <input type="button" id="ackall" value="全部确认" />
    </form>
    <script type="text/javascript">
        var ids = [];
        function show(json) {
            for (var i = 0; i < acount; i++) {
                var a = json.values[i];
                ids[i] = a ? a.id : -1;
                ['name', 'value', 'stime', 'etime', 'state', 'desc'].forEach(function (f) {
                    document.getElementById(f + i).textContent = a ? a[f] : '\u00a0';
                });
                document.getElementById('row' + i).style.fontWeight = a && a.ack == 0 ? 'bold' : 'normal';
            }
        }
        function load(ack) {
            var body = 'count=' + acount + (ack === undefined ? '' : '&ack=' + ack);
            fetch('getrealalarms.ashx', { method: 'POST', headers: { 'Content-Type': 'application/x-www-form-urlencoded' }, body: body })
                .then(function (r) { return r.json(); }).then(show);
        }
        for (var i = 0; i < acount; i++) {
            (function (i) { document.getElementById('row' + i).onclick = function () { if (ids[i] > 0) load(ids[i]); }; })(i);
        }
        document.getElementById('ackall').onclick = function () { load(0); };
        load();
        setInterval(load, 1000);
    </script>
</body>
</html>
