<%@ Page Language="C#" AutoEventWireup="true" CodeFile="PositionFileSpanNSEFO_Auto.aspx.cs" Inherits="Reports_PositionFileSpanNSEFO_Auto" %>
<%@ Register Assembly="DevExpress.Web.ASPxEditors.Stub" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>SPAN Position File NSE FO</title>
    <script type="text/javascript">
        var selType = '';
        function $id(id) { return document.getElementById(id); }
        function SignOff() { window.location = '../Login.aspx'; }
        function Page_Load() {
            var group = $id('ddlGroup').value == '1';
            $id('rowBranch').style.display = group ? 'none' : '';
            $id('rowGroup').style.display = group ? '' : 'none';
            var select = (!group && $id('rdbranchSelected').checked) || (group && $id('rdddlgrouptypeSelected').checked) || $id('rdbClientSelected').checked;
            $id('rowSelect').style.display = select ? '' : 'none';
        }
        function AfterGenerateClick_Load() { Page_Load(); }
        function GroupChanged() {
            if ($id('ddlGroup').value == '1') $id('btnhide').click();
            else Page_Load();
        }
        function Choose(type) { selType = type; Page_Load(); }
        function Done() {
            var ids = $id('txtSelect').value.split(','), items = [];
            for (var i = 0; i < ids.length; i++) {
                var id = ids[i].trim();
                if (id != '') items.push(id + ';' + id);
            }
            if (selType != '' && items.length > 0) CallServer(selType + '~' + items.join(','), '');
        }
        function ReceiveServerData(result, context) {
            var parts = result.split('~');
            $id('HiddenField_' + (parts[0] == 'Clients' ? 'Client' : parts[0])).value = parts[1];
        }
        function Error(msg) { alert(msg); }
        function NORECORD(n) { alert('No Record Found'); }
    </script>
</head>
<body onload="Page_Load()">
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <table>
            <tr><td>Date</td><td><dxe:ASPxDateEdit ID="dtDate" runat="server" /></td></tr>
            <tr><td>By</td><td>
                <asp:DropDownList ID="ddlGroup" runat="server" onchange="GroupChanged()">
                    <asp:ListItem Value="0">Branch</asp:ListItem>
                    <asp:ListItem Value="1">Group</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr id="rowBranch"><td>Branch</td><td>
                <asp:RadioButton ID="rdbranchAll" runat="server" GroupName="branch" Text="All" Checked="true" onclick="Page_Load()" />
                <asp:RadioButton ID="rdbranchSelected" runat="server" GroupName="branch" Text="Selected" onclick="Choose('Branch')" /></td></tr>
            <tr id="rowGroup"><td>Group</td><td>
                <asp:DropDownList ID="ddlgrouptype" runat="server" />
                <asp:RadioButton ID="rdddlgrouptypeAll" runat="server" GroupName="group" Text="All" Checked="true" onclick="Page_Load()" />
                <asp:RadioButton ID="rdddlgrouptypeSelected" runat="server" GroupName="group" Text="Selected" onclick="Choose('Group')" /></td></tr>
            <tr><td>Clients</td><td>
                <asp:RadioButton ID="rdbClientALL" runat="server" GroupName="client" Text="All" Checked="true" onclick="Page_Load()" />
                <asp:RadioButton ID="rdbClientSelected" runat="server" GroupName="client" Text="Selected" onclick="Choose('Clients')" /></td></tr>
            <tr id="rowSelect"><td>Ids</td><td>
                <input type="text" id="txtSelect" />
                <input type="button" id="btnDone" value="Done" onclick="Done()" /></td></tr>
            <tr><td></td><td><asp:CheckBox ID="CheckBox1" runat="server" Text="Open positions only" /></td></tr>
            <tr><td></td><td>
                <asp:Button ID="btnGenerate" runat="server" Text="Generate" OnClick="btnGenerate_Click" />
                <asp:Button ID="BtnExport" runat="server" Text="Export" OnClick="BtnExport_Click" />
                <asp:Button ID="btnhide" runat="server" Text="hide" OnClick="btnhide_Click" style="display:none" /></td></tr>
        </table>
        <asp:HiddenField ID="HiddenField_Client" runat="server" />
        <asp:HiddenField ID="HiddenField_Group" runat="server" />
        <asp:HiddenField ID="HiddenField_Branch" runat="server" />
    </form>
</body>
</html>
