<%@ WebService Language="c#" Class="ReceiveInvoice.InvoiceService" %>
