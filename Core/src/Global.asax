<%@ Application Codebehind="Global.asax.cs" Inherits="Core.MvcApplication" Language="C#" %>
