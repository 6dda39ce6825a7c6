<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../src/time/track_portal/ImportExport/SAPImportVacations.aspx.cs" Inherits="time.track_portal.ImportExport.SAPImportVacations" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>time.track - SAP vacations import</title>
    <script>
        // a file chosen is uploaded at once
        function UploadFile(input) {
            if (input.value) document.getElementById('<%= ButtonUploadDocument.ClientID %>').click();
        }
    </script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <Triggers>
                <asp:PostBackTrigger ControlID="ButtonUploadDocument" />
            </Triggers>
            <ContentTemplate>
                <asp:Panel ID="MainPanel" runat="server">
                    <h1><asp:Image ID="ImageTitle" runat="server" Visible="false" /><asp:Label ID="Label28" runat="server" /></h1>
                    <p>
                        <asp:FileUpload ID="FileUploadDocument" runat="server" />
                        <asp:Button ID="ButtonUploadDocument" runat="server" OnClick="UploadFile" />
                        <asp:Label ID="Label1" runat="server" Text="File read" Visible="false" />
                        <dx:ASPxButton ID="ButtonImport" runat="server" Enabled="false" OnClick="ButtonImport_Click" />
                    </p>
                </asp:Panel>
                <asp:Panel ID="MainGridPanel" runat="server">
                    <dx:ASPxGridView ID="ASPxGridView1" runat="server">
                        <Columns>
                            <dx:GridViewDataTextColumn Name="number" FieldName="number" />
                            <dx:GridViewDataTextColumn Name="beginDate" FieldName="beginDate" />
                            <dx:GridViewDataTextColumn Name="endDate" FieldName="endDate" />
                        </Columns>
                    </dx:ASPxGridView>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
