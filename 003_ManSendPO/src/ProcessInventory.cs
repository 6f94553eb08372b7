using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Web.Services;
using Microsoft.Web.Services.Security;
using Man_SendPO.localhost;

namespace Man_SendPO
{
	public partial class SendPO
	{
		/// <summary>
		/// Reads the purchase order document, records its correlation with the calling instance and
		/// queue, and sends it to the supplier signed with the manufacturer's signing certificate
		/// and encrypted with its encryption certificate.
		/// </summary>
		public void ProcessInventory(string strDocument, string instance, string queueid)
		{
			XmlRootAttribute root = new XmlRootAttribute("PurchaseOrder");
			root.Namespace = "uri:CommonPurchaseOrder";
			XmlSerializer serializer = new XmlSerializer(typeof(PurchaseOrder), root);
			PurchaseOrder purchaseOrder = (PurchaseOrder)serializer.Deserialize(new StringReader(strDocument));

			Correlation correlation = new Correlation();
			correlation.CreateCorrelationInfo(instance, queueid, purchaseOrder.PurchaseOrderId.ToString());

			X509SecurityToken tokenSigner, tokenCrypt;
			using (Security security = new Security())
			{
				tokenSigner = security.GetSecurityTokenForSigning();
				tokenCrypt = security.GetSecurityTokenForEncryption();
			}

			PurchasingSvc srv = new PurchasingSvc();
			SoapContext context = srv.RequestSoapContext;
			context.Security.Tokens.Add(tokenSigner);
			context.Security.Tokens.Add(tokenCrypt);
			context.Security.Elements.Add(new Signature(tokenSigner));
			context.Security.Elements.Add(new EncryptedData(tokenCrypt));
			srv.Process(purchaseOrder);
		}
	}
}
