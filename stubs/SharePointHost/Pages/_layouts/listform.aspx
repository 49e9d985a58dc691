<%@ Page Language="C#" Inherits="SharePointHost.ListFormPage, SharePointHost" %>
<%-- Stand-in for one of SharePoint Server's list pages; the code is in SharePointHost/Pages.cs. --%>
