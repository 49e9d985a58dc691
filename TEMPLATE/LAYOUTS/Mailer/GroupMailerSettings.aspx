<%@ Page Language="C#" Inherits="de.solrevik.rz.campus.Mailer.GroupMailerSettings, Backend" %>
<%@ Register TagPrefix="SharePoint" Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebControls" %>
<html>
<head><meta charset="utf-8"/><title>Mailer-Einstellungen</title></head>
<body>
  <form id="SettingsForm" runat="server">
    <h2>Mailer-Einstellungen</h2>
    <p>Im Feld &quot;An&quot; auch die übrigen Gruppen der Websitesammlung anzeigen?</p>
    <SharePoint:InputFormRadioButton ID="InputFormRadioButton1" runat="server" GroupName="ShowSiteGroups" Text="Ja, weitere Gruppen anzeigen" /><br />
    <SharePoint:InputFormRadioButton ID="InputFormRadioButton2" runat="server" GroupName="ShowSiteGroups" Text="Nein, nur die Gruppen dieser Website" /><br />
    <asp:Button ID="SubmitButton" runat="server" Text="OK" OnClick="SubmitButton_Click" />
    <a href="<%= PageToRedirectOnCancel %>">Abbrechen</a>
  </form>
</body>
</html>
