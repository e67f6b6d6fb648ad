<%@ Page Language="C#" AutoEventWireup="true" Inherits="webSCADA.ProtectedPage.District" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>分区管理</title><script src="../Scripts/site.js"></script></head>
<body>
    <h3>分区管理</h3>
    <ul id="tree"></ul>
    <form id="district">
        <input type="hidden" id="DistrictID" name="DistrictID" />
        <input type="hidden" id="ParentDistrictID" name="ParentDistrictID" />
        <p>选中 <span id="selected"></span> 名称 <input type="text" id="DistrictName" name="DistrictName" /></p>
        <p>
            <button type="submit">新增下级分区</button>
            <input type="button" value="改名" onclick="post('Handler/District.ashx', 'Update', new FormData(this.form), reload)" />
            <input type="button" value="删除" onclick="post('Handler/District.ashx', 'Delete', new FormData(this.form), reload)" />
            <span id="message"></span>
        </p>
    </form>
    <asp:Literal ID="lit" runat="server" />
    <script type="text/javascript">
        buildTree('<%= webSCADA.DAL.District.GetTreeView() %>', 'tree', function (kind, id, name) {
            return kind == 'D' ? '<a href="#" onclick="pick(' + id + ', this.textContent); return false;">' + name + '</a>' : kind == 'S' ? name : '';
        });
        function pick(id, name) {
            document.getElementById('DistrictID').value = document.getElementById('ParentDistrictID').value = id;
            document.getElementById('selected').textContent = name;
        }
        function reload() { setTimeout(function () { location.reload(); }, 1000); }
        postForm('district', 'Handler/District.ashx', reload);
    </script>
</body>
</html>
