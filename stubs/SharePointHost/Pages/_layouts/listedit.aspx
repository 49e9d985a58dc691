<%@ Page Language="C#" Inherits="SharePointHost.ListSettingsPage, SharePointHost" %>
