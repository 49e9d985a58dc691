<%@ Control Language="C#" %>
<%@ Register TagPrefix="SharePoint" Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebControls" %>
<SharePoint:RenderingTemplate ID="CarbonCopyFieldControl" runat="server">
  <Template>
    <SharePoint:InputFormTextBox ID="CarbonCopy" runat="server" Columns="60" /><br />
    <span class="ms-formdescription"><asp:Literal ID="carbon_description" runat="server" /></span>
  </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="FromFieldControl" runat="server">
  <Template>
    <SharePoint:InputFormTextBox ID="FromBox" runat="server" Columns="60" />
  </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="FormatFieldControl" runat="server">
  <Template>
    <asp:DropDownList ID="FormatSelector" runat="server" />
  </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="PriorityFieldControl" runat="server">
  <Template>
    <asp:DropDownList ID="PrioritySelector" runat="server" />
  </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="GroupFieldControl" runat="server">
  <Template>
    <div id="GroupSelectAllList">
      <input type="checkbox" onclick="DoCheck('GroupSelectAllList')" /> Alle auswählen
      <SharePoint:InputFormCheckBoxList ID="GroupSelector" runat="server" RepeatLayout="Table" />
    </div>
    <table>
      <tr id="trheader" runat="server"><th>Weitere Gruppen der Websitesammlung</th></tr>
    </table>
    <SharePoint:InputFormCheckBoxList ID="SiteGroupSelector" runat="server" RepeatLayout="Table" />
  </Template>
</SharePoint:RenderingTemplate>
