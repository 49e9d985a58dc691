<%@ Page Language="C#" Inherits="SharePointHost.ListSettingsPage, SharePointHost" %>
<%-- Stand-in for one of SharePoint Server's list pages; the code is in SharePointHost/Pages.cs. --%>
