using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using Microsoft.Web.Services;
using Microsoft.Web.Services.Security;

using CommonLib.BusinessObjects;
using CommonLib.Database;

namespace processpurchaseorder
{
	[WebService(Namespace="http://microsoft.com/sample/wse_biztalk/"  )]
	public class PurchasingSvc : System.Web.Services.WebService
	{
		// Required by the Web Designer
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Time-to-live applied to the outgoing invoice message's timestamp.
		/// </summary>
		private const long messageTTL = 480000;

		public PurchasingSvc()
		{
			InitializeComponent();
		}


		#region Web Service Methods

		/// <summary>
		/// Process incoming purchase orders and forward them to appropriate supplier.
		/// </summary>
		/// <param name="purchaseOrder"></param>
		[WebMethod, SoapDocumentMethod(ParameterStyle=SoapParameterStyle.Bare, OneWay=true)]
		public void Process(PurchaseOrder purchaseOrder)
		{
				// WSE stores the parsed request context under "RequestSoapContext". A null context
				// means no WSE processing took place, so the order is rejected.
				SoapContext context = (SoapContext)this.Context.Items["RequestSoapContext"];
				// check that the message has been signed
				if (context == null) 
					throw (new ApplicationException("Web Method requires Encryption"));

				// The sender's certificate serves two roles: it proves who signed the order and it
				// is the key the outgoing invoice is encrypted for.
				X509SecurityToken tokenSignature = ExtractSignature(context);

				// check that the message contains a signature
				if (tokenSignature == null)
					throw (new ApplicationException("Web Method requires a sender signature"));
				
				// send the invoice to the appropriate supplier
				localhost.Invoice invoice = new localhost.Invoice();
				// The array is sized from the order's line count, so the loop below fills each
				// slot exactly once.
				invoice.LineItems = new localhost.LineItem[purchaseOrder.LineItems.Count()];
				invoice.PurchaseOrderId = purchaseOrder.PurchaseOrderId;

				int x = 0;
				// GetEnumerator resets and returns the collection itself, so calling MoveNext on
				// the collection advances this same enumerator.
				System.Collections.IEnumerator lineItems = purchaseOrder.LineItems.GetEnumerator();

				for (;x < purchaseOrder.LineItems.Count();x++)
				{
					purchaseOrder.LineItems.MoveNext();
					LineItem item = (LineItem)lineItems.Current;
					localhost.LineItem new_item = new localhost.LineItem();
					new_item.Description = item.Description;
					new_item.ExtendedPrice = item.ExtendedPrice;
					// Each Specified flag must be true, or the serializer omits the matching
					// value-type attribute from the invoice.
					new_item.ExtendedPriceSpecified = true;
					new_item.LineNumber = item.LineNumber;
					new_item.LineNumberSpecified = true;
					new_item.ProductId = item.ProductId;
					new_item.QuantityOrdered = item.QuantityOrdered;
					new_item.QuantityOrderedSpecified = true;
					invoice.LineItems.SetValue(new_item, x);
				}
				
				// Tokens and elements added to this proxy's request context apply to its next call
				// to Process.
				localhost.InvoiceService srv = new localhost.InvoiceService();
				SoapContext rcntx = srv.RequestSoapContext;
				rcntx.Timestamp.Ttl = messageTTL;
				
				// create a new security object, whose connection is closed once the token is read
				X509SecurityToken tokenSigner;
				using (Security security = new Security())
				{
					// get our security token for signing the message
					tokenSigner = security.GetSecurityTokenForSigning();
				}

				// encrypt for the sender of the purchase order
				X509SecurityToken tokenCrypt = tokenSignature;
				
				// add tokens to the context
				rcntx.Security.Tokens.Add(tokenSigner);			
				rcntx.Security.Tokens.Add(tokenCrypt);

				// sign the message with our token
				rcntx.Security.Elements.Add(new Microsoft.Web.Services.Security.Signature(tokenSigner));

				// encrypt the message with the recipient's token
				rcntx.Security.Elements.Add(new Microsoft.Web.Services.Security.EncryptedData(tokenCrypt));				
			
				// send the SOAP message
				srv.Process(invoice);
			
		}
		#endregion
        


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		#endregion



		/// <summary>
		/// Look for the X509 signature certificate in the security context.
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		private X509SecurityToken ExtractSignature(SoapContext context)
		{
			// Returns the X509 token of the first signature that covers the SOAP body. Returns
			// null when the message has no tokens or no such signature.
			if (context.Security.Tokens.Count == 0)
				return null;

			X509SecurityToken val = null;			

			// The loop stops at the first match. Signatures that do not include the body are
			// skipped.
			for(int i = 0; val == null &&  i < context.Security.Elements.Count; i++)
			{
				Signature signature = context.Security.Elements[i] as Signature;

				if(signature != null && (signature.SignatureOptions & SignatureOptions.IncludeSoapBody ) != 0)
					val = signature.SecurityToken as X509SecurityToken;				
			}

			return(val);
		}

	}
}
