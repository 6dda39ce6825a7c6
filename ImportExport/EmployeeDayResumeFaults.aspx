<%@ Page Language="C#" AutoEventWireup="false" CodeBehind="src/EmployeeDayResumeFaults.aspx.cs" Inherits="EmployeeDayResumeFaults" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>time.track - faults and exceptions</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Panel ID="MainPanel" runat="server">
            <h1><asp:Image ID="ImageTitle" runat="server" Visible="false" /><asp:Label ID="Label28" runat="server" /></h1>
            <p>
                <dx:ASPxLabel ID="ASPxLabel1" runat="server" />
                <dx:ASPxDropDownEdit ID="ddNodes" runat="server">
                    <DropDownWindowTemplate>
                        <dx:ASPxTreeList ID="TreeDeps" runat="server" KeyFieldName="id" ParentFieldName="idParent" />
                    </DropDownWindowTemplate>
                </dx:ASPxDropDownEdit>
            </p>
            <p>
                <dx:ASPxLabel ID="ASPxLabel3" runat="server" /> <dx:ASPxDateEdit ID="ASPxDateEdit1" runat="server" />
                <dx:ASPxLabel ID="ASPxLabel2" runat="server" /> <dx:ASPxDateEdit ID="ASPxDateEdit2" runat="server" />
            </p>
            <p>
                <dx:ASPxCheckBox ID="ASPxCheckBoxShowJustification" runat="server" />
                <dx:ASPxCheckBox ID="ASPxCheckBoxShowMovementsDetailsInObservations" runat="server" Text="Movements details in the observations" />
                <dx:ASPxCheckBox ID="ASPxCheckBoxincludeLateOnFault" runat="server" Text="Late entries are faults" />
            </p>
            <p><dx:ASPxButton ID="ASPxButtonReport" runat="server" OnClick="ButtonGenerateReport_Click" /></p>
        </asp:Panel>
        <asp:Panel ID="GridPanel" runat="server">
            <dx:ASPxWebDocumentViewer ID="ASPxWebDocumentViewer1" runat="server" Visible="false" />
        </asp:Panel>
    </form>
</body>
</html>
