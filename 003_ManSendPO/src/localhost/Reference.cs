/*
 * A SOAP client proxy for the PurchasingSvc service, plus the XML-serializable purchase order
 * types it sends. Process posts a PurchaseOrder as a one-way, document-literal, bare call, so the
 * order element itself, in the uri:CommonPurchaseOrder namespace, forms the message body and no
 * reply is read. BeginProcess and EndProcess make the same call without blocking and must be
 * paired on one IAsyncResult. LineItem writes its fields as unqualified XML attributes. Each
 * Specified flag is skipped by the serializer and decides whether its matching value-type
 * attribute is written, so an unset flag drops LineNumber, QuantityOrdered or ExtendedPrice from
 * the message.
 */
namespace Man_SendPO.localhost {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Description;
    using Microsoft.Web.Services;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PurchasingSvcSoap", Namespace="http://microsoft.com/sample/wse_biztalk/")]
    public class PurchasingSvc : Microsoft.Web.Services.WebServicesClientProtocol {
        
        /// <remarks/>
        public PurchasingSvc() {
            // Default endpoint. Callers can assign Url before calling Process to reach a different
            // host.
            this.Url = "http://localhost/processpurchaseorder/PurchasingSvc.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://microsoft.com/sample/wse_biztalk/Process", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare, OneWay=true)]
        public void Process([System.Xml.Serialization.XmlElementAttribute(Namespace="uri:CommonPurchaseOrder")] PurchaseOrder PurchaseOrder) {
            // Invoke serializes the single argument as the method attributes direct. Because the
            // operation is one-way, it returns once the request is sent, with no result to unpack.
            this.Invoke("Process", new object[] {
                        PurchaseOrder});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginProcess(PurchaseOrder PurchaseOrder, System.AsyncCallback callback, object asyncState) {
            // Starts the same request without waiting. The callback, if one is given, runs when
            // the request completes, and asyncState comes back through the returned IAsyncResult.
            return this.BeginInvoke("Process", new object[] {
                        PurchaseOrder}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndProcess(System.IAsyncResult asyncResult) {
            // Takes the IAsyncResult from BeginProcess, waits for the send to finish and rethrows
            // any error it raised.
            this.EndInvoke(asyncResult);
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="uri:CommonPurchaseOrder")]
    public class PurchaseOrder {
        
        /// <remarks/>
        public System.Guid PurchaseOrderId;
        
        /// <remarks/>
        public LineItem[] LineItems;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="uri:CommonPurchaseOrder")]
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
