<%@ WebService Language="c#" Codebehind="PurchaseOrderService.asmx.cs" Class="processpurchaseorder.PurchasingSvc" %>
