<%@ Page Language="C#" Inherits="SharePointHost.ListViewPage, SharePointHost" %>
