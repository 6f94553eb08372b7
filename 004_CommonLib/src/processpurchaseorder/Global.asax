<%@ Application Codebehind="Global.asax.cs" Inherits="processpurchaseorder.Global" %>
