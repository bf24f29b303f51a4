<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SyncronizationDevice.aspx.cs" Inherits="AutoSyncronization.SyncronizationDevice" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <title>Device Syncronization</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager runat="server" />
        <asp:GridView ID="gvTerminal" runat="server" DataKeyNames="TerminalID" AllowPaging="true" PageSize="5"
            OnPageIndexChanging="gvTerminal_PageIndexChanging" OnRowDataBound="RowDataBound">
            <Columns>
                <asp:TemplateField>
                    <ItemTemplate>
                        <asp:CheckBox ID="CheckBox1" runat="server" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:Button ID="btnSelectDevice" runat="server" Text="Select Device" OnClick="btnSelectDevice_Click" />
        <asp:Button ID="btn_Clear" runat="server" Text="Clear" OnClick="btn_Clear_Click" />
        <asp:GridView ID="gvSelected" runat="server" AllowPaging="true" PageSize="5" OnPageIndexChanging="OnPaging_Selected" />
        <asp:Button ID="btnSyncDevice" runat="server" Text="Sync Device" OnClick="btnSyncDevice_onclick" />
        <asp:Button ID="btnSelectClear" runat="server" Text="Clear Selected" OnClick="btnSelectClear_Click" />
    </form>
</body>
</html>
