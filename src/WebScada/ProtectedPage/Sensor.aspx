<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.ProtectedPage.Sensor" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>传感器</title><script src="../Scripts/site.js"></script></head>
<body>
    <form id="sensor">
        <h3 id="caption" runat="server">新增传感器</h3>
        <input type="hidden" id="SensorID" name="SensorID" runat="server" disabled="disabled" />
        <p>站点 <span id="StationName" runat="server"></span><input type="hidden" id="StationSN" name="StationSN" runat="server" /></p>
        <p>名称 <input type="text" id="SensorName" name="SensorName" runat="server" /></p>
        <p>通道 <input type="text" id="Channel" name="Channel" runat="server" /></p>
        <p>单位 <input type="text" id="Unit" name="Unit" runat="server" /></p>
        <p>顺序 <input type="text" id="Sort" name="Sort" runat="server" value="0" /></p>
        <p><button id="btnSubmit" runat="server" type="submit">新增传感器</button> <span id="message"></span></p>
    </form>
    <form id="parent" hidden="hidden">
        <input type="hidden" name="sensorID" />
        <p>父传感器ID(-1 清除) <input type="text" name="parentSensorID" /> <button type="submit" accesskey="UpdateParentSensorID">设置父传感器</button></p>
    </form>
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">
        var sn = document.getElementById('StationSN');
        if (!sn.value) sn.value = new URLSearchParams(location.search).get('StationSN') || '';
        postForm('sensor', 'Handler/Sensor.ashx');
        var id = document.getElementById('SensorID'), parentForm = document.getElementById('parent');
        if (!id.disabled) {
            parentForm.hidden = false;
            parentForm.sensorID.value = id.value;
            postForm('parent', 'Handler/Sensor.ashx');
        }
    </script>
</body>
</html>
