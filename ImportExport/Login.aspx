<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="src/Login.aspx.cs" Inherits="time.track_portal.Login" %>
<%-- Stand-in for the portal's sign-in (not rebuilt here): choose a user of the Users table; the session is then put in place as the portal's sign-in does. --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>time.track - sign in (stand-in)</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Sign in (stand-in)</h1>
        <p><asp:Label ID="LabelMessage" runat="server" /></p>
        <p>
            User: <asp:DropDownList ID="ddUsers" runat="server" />
            Language:
            <asp:DropDownList ID="ddLanguage" runat="server">
                <asp:ListItem Value="en-GB" Text="English" />
                <asp:ListItem Value="pt-PT" Text="Português" />
                <asp:ListItem Value="fr-FR" Text="Français" />
                <asp:ListItem Value="es-ES" Text="Español" />
            </asp:DropDownList>
            <asp:Button ID="ButtonSignIn" runat="server" Text="Sign in" OnClick="ButtonSignIn_Click" />
        </p>
        <asp:Panel ID="PanelPages" runat="server" Visible="false">
            <ul>
                <li><a href="EmployeeDayResumeFaults.aspx">Faults and exceptions report</a></li>
                <li><a href="ImportExport/ConfigSAP.aspx">SAP import and export</a></li>
                <li><a href="ImportExport/SAPImportSchedules.aspx">SAP schedules import</a></li>
                <li><a href="ImportExport/SAPImportVacations.aspx">SAP vacations import</a></li>
            </ul>
        </asp:Panel>
    </form>
</body>
</html>
