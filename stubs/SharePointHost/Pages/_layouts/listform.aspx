<%@ Page Language="C#" Inherits="SharePointHost.ListFormPage, SharePointHost" %>
