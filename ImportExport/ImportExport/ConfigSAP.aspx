<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../src/time/track_portal/ImportExport/ConfigSAP.aspx.cs" Inherits="time.track_portal.ImportExport.SAP" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>time.track - SAP import and export</title>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h1>SAP import and export</h1>
        <h2>Employees</h2>
        <p>
            <asp:FileUpload ID="FileUpload1" runat="server" />
            <asp:Button ID="ButtonUpload2" runat="server" Text="Load" OnClick="UploadFile2" />
            <asp:Label ID="Label2" runat="server" Text="File read" Visible="false" />
            <dx:ASPxButton ID="ASPxButton1" runat="server" Text="Import" Enabled="false" OnClick="ButtonImport2_Click" />
            <small>number [0,8) name [8,88) email [210,260) superior's number [492,500)</small>
        </p>
        <dx:ASPxGridView ID="ASPxGridView2" runat="server" Visible="false" />
        <h2>Scales</h2>
        <p>
            <asp:FileUpload ID="FileUpload2" runat="server" />
            <asp:Button ID="ButtonUpload3" runat="server" Text="Load" OnClick="UploadFile3" />
            <asp:Label ID="Label3" runat="server" Text="File read" Visible="false" />
            <dx:ASPxButton ID="ASPxButton2" runat="server" Text="Import" Enabled="false" OnClick="ButtonImport3_Click" />
            <small>code [0,8) name [8,48) schedule codes Monday..Sunday [48,104), 8 each</small>
        </p>
        <dx:ASPxGridView ID="ASPxGridView3" runat="server" Visible="false" />
        <h2>Employees' scales</h2>
        <p>
            <asp:FileUpload ID="FileUpload3" runat="server" />
            <asp:Button ID="ButtonUpload4" runat="server" Text="Load" OnClick="UploadFile4" />
            <asp:Label ID="Label4" runat="server" Text="File read" Visible="false" />
            <dx:ASPxButton ID="ASPxButton3" runat="server" Text="Import" Enabled="false" OnClick="ButtonImport4_Click" />
            <small>number [0,8) scale code [8,16) begin [16,24) end [24,32)</small>
        </p>
        <dx:ASPxGridView ID="ASPxGridView4" runat="server" Visible="false" />
        <h2>Departments</h2>
        <p>
            <asp:FileUpload ID="FileUpload4" runat="server" />
            <asp:Button ID="ButtonUpload5" runat="server" Text="Load" OnClick="UploadFile5" />
            <asp:Label ID="Label5" runat="server" Text="File read" Visible="false" />
            <dx:ASPxButton ID="ASPxButton4" runat="server" Text="Import" Enabled="false" OnClick="ButtonImport5_Click" />
            <small>code [0,8) name [8,48) father's code [48,56)</small>
        </p>
        <dx:ASPxGridView ID="ASPxGridView5" runat="server" Visible="false" />
        <h2>Employees' departments</h2>
        <p>
            <asp:FileUpload ID="FileUpload5" runat="server" />
            <asp:Button ID="ButtonUpload6" runat="server" Text="Load" OnClick="UploadFile6" />
            <asp:Label ID="Label6" runat="server" Text="File read" Visible="false" />
            <dx:ASPxButton ID="ASPxButton5" runat="server" Text="Import" Enabled="false" OnClick="ButtonImport6_Click" />
            <small>number [0,8) department code [8,16)</small>
        </p>
        <dx:ASPxGridView ID="ASPxGridView6" runat="server" Visible="false" />
        <h2>Vacations</h2>
        <p>
            <asp:FileUpload ID="FileUpload6" runat="server" />
            <asp:Button ID="ButtonUpload7" runat="server" Text="Load" OnClick="UploadFile7" />
            <asp:Label ID="Label7" runat="server" Text="File read" Visible="false" />
            <dx:ASPxButton ID="ASPxButton6" runat="server" Text="Import" Enabled="false" OnClick="ButtonImport7_Click" />
            <small>number [0,8) begin [8,16) end [16,24)</small>
        </p>
        <dx:ASPxGridView ID="ASPxGridView7" runat="server" Visible="false" />

        <h2>Export</h2>
        <p>
            Employees:
            <dx:ASPxDropDownEdit ID="ddNodes" runat="server">
                <DropDownWindowTemplate>
                    <dx:ASPxTreeList ID="TreeDeps" runat="server" KeyFieldName="id" ParentFieldName="idParent" />
                </DropDownWindowTemplate>
            </dx:ASPxDropDownEdit>
        </p>
        <h3>Change of scale</h3>
        <p>
            <dx:ASPxButton ID="ASPxButtonConsult8" runat="server" Text="Consult" OnClick="ButtonImport8_Click" />
            <dx:ASPxButton ID="ASPxButtonCreate" runat="server" Text="Create file" OnClick="ButtonCreate_Click" />
        </p>
        <dx:ASPxGridView ID="ASPxGridView8" runat="server" />
        <h3>Change of schedule</h3>
        <p>
            From <dx:ASPxDateEdit ID="ASPxDateEdit1" runat="server" /> to <dx:ASPxDateEdit ID="ASPxDateEdit2" runat="server" />
            <dx:ASPxButton ID="ASPxButtonConsult9" runat="server" Text="Consult" OnClick="ButtonImport9_Click" />
            <dx:ASPxButton ID="ASPxButtonCreate2" runat="server" Text="Create file" OnClick="ButtonCreate2_Click" />
        </p>
        <dx:ASPxGridView ID="ASPxGridView9" runat="server" />
    </form>
</body>
</html>
