<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.ProtectedPage.Station" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>站点</title><script src="../Scripts/site.js"></script></head>
<body>
    <form id="station">
        <h3 id="caption" runat="server">新增站点</h3>
        <input type="hidden" id="StationID" name="StationID" runat="server" disabled="disabled" />
        <p>站号 <input type="text" id="StationSN" name="StationSN" runat="server" /></p>
        <p>站名 <input type="text" id="StationName" name="StationName" runat="server" /></p>
        <p>经度 <input type="text" id="Longitude" name="Longitude" runat="server" /> 纬度 <input type="text" id="Latitude" name="Latitude" runat="server" /></p>
        <p>安装设备
            <select id="EquipmentName" name="EquipmentName" runat="server">
                <option value="">请选择</option>
                <option value="RTU-100">RTU-100</option>
                <option value="RTU-200">RTU-200</option>
                <option value="数据采集仪">数据采集仪</option>
            </select>
        </p>
        <p>上发频率 <input type="text" id="PostInterval" name="PostInterval" runat="server" /> 采集频率 <input type="text" id="CollectInterval" name="CollectInterval" runat="server" /></p>
        <p>所属分区 <span id="DistrictName" runat="server"></span><input type="hidden" id="DistrictID" name="DistrictID" runat="server" /></p>
        <ul id="tree"></ul>
        <p><button id="btnSubmit" runat="server" type="submit">新增站点</button> <span id="message"></span></p>
    </form>
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">
        buildTree('<%= webSCADA.DAL.District.GetTreeView() %>', 'tree', function (kind, id, name) {
            return kind == 'D' ? '<a href="#" onclick="pick(' + id + ', this.textContent); return false;">' + name + '</a>' : '';
        });
        function pick(id, name) {
            document.getElementById('DistrictID').value = id;
            document.getElementById('DistrictName').textContent = name;
        }
        postForm('station', 'Handler/Station.ashx');
    </script>
</body>
</html>
