<%-- Stand-in for the manufacturer's invoice service: see InvoiceService.cs. --%>
<%@ WebService Language="c#" Class="ReceiveInvoice.InvoiceService" %>
