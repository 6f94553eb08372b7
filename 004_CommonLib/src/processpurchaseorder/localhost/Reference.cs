/*
 * Client proxy and message types for calling the invoice service's one-way Process operation over
 * SOAP. InvoiceService derives from the WSE client protocol, which gives each instance a
 * RequestSoapContext for adding security tokens and elements before a call. Invoice and LineItem
 * are serialized in namespace uri:CommonInvoice, with line item values written as unqualified
 * attributes. Each value-type field paired with a Specified flag is written only when that flag is
 * true, so a caller that leaves LineNumberSpecified false sends no LineNumber attribute.
 */
namespace processpurchaseorder.localhost {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using Microsoft.Web.Services;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="InvoiceServiceSoap", Namespace="http://microsoft.com/sample/wse_biztalk/")]
    public class InvoiceService : Microsoft.Web.Services.WebServicesClientProtocol {
        
        public InvoiceService() {
            // Points at a fixed local address; set Url before calling Process to reach another
            // host.
            this.Url = "http://localhost/ReceiveInvoice/InvoiceService.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://microsoft.com/sample/wse_biztalk/Process", OneWay=true, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        public void Process([System.Xml.Serialization.XmlElementAttribute(Namespace="uri:CommonInvoice")] Invoice Invoice) {
            // The operation is one-way, so the call ends once the server accepts the request and
            // no reply is returned.
            object[] results = this.Invoke("Process", new object[] {
                        Invoice});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginProcess(Invoice Invoice, System.AsyncCallback callback, object asyncState) {
            // Starts the same call without blocking; the callback runs when it finishes.
            return this.BeginInvoke("Process", new object[] {
                        Invoice}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndProcess(System.IAsyncResult asyncResult) {
            // Must receive the IAsyncResult returned by BeginProcess; it waits for completion and
            // rethrows any error from the call.
            this.EndInvoke(asyncResult);
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="uri:CommonInvoice")]
    public class Invoice {
        
        /// <remarks/>
        public System.Guid PurchaseOrderId;
        
        /// <remarks/>
        public System.Guid InvoiceId;
        
        /// <remarks/>
        public LineItem[] LineItems;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="uri:CommonInvoice")]
    public class LineItem {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int LineNumber;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LineNumberSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ProductId;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int QuantityOrdered;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantityOrderedSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Description;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal ExtendedPrice;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExtendedPriceSpecified;
    }
}
