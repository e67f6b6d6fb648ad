<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.ProtectedPage.AlarmSetting" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>报警设置</title><script src="../Scripts/site.js"></script></head>
<body>
    <form id="alarm">
        <h3 id="caption" runat="server">新增报警设置</h3>
        <input type="hidden" id="SensorID" name="SensorID" runat="server" />
        <p>名称 <input type="text" id="AlarmName" name="AlarmName" runat="server" /></p>
        <p>类型
            <select id="AlarmType" name="AlarmType" runat="server">
                <option value="0">最高值</option>
                <option value="1">最低值</option>
            </select>
        </p>
        <p>限值 <input type="text" id="LitmitValue" name="LitmitValue" runat="server" /></p>
        <p><button id="btnSubmit" runat="server" type="submit">新增报警设置</button> <span id="message"></span></p>
    </form>
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">postForm('alarm', 'Handler/AlarmSetting.ashx');</script>
</body>
</html>
