// Stand-in for the manufacturer's invoice service, which the supplier's web service calls. It
// takes Process(Invoice) through the WSE stand-in and writes each invoice it accepts, with the
// name of the certificate that signed it, to invoices/<PurchaseOrderId>.xml under its web root.
using System;
using System.IO;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Web.Services;
using Microsoft.Web.Services.Security;
using processpurchaseorder.localhost;

namespace ReceiveInvoice
{
	[WebService(Namespace = "http://microsoft.com/sample/wse_biztalk/")]
	public class InvoiceService : WebService
	{
		[WebMethod, SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare, OneWay = true)]
		public void Process([XmlElement(Namespace = "uri:CommonInvoice")] Invoice Invoice)
		{
			SoapContext context = (SoapContext)Context.Items["RequestSoapContext"];
			X509SecurityToken signer = null;
			for (int i = 0; context != null && signer == null && i < context.Security.Elements.Count; i++)
			{
				Signature signature = context.Security.Elements[i] as Signature;
				if (signature != null && (signature.SignatureOptions & SignatureOptions.IncludeSoapBody) != 0)
					signer = signature.SecurityToken as X509SecurityToken;
			}
			if (signer == null)
				throw new ApplicationException("An invoice must be signed");

			XmlDocument received = new XmlDocument();
			using (XmlWriter writer = received.CreateNavigator().AppendChild())
				new XmlSerializer(typeof(Invoice), new XmlRootAttribute("Invoice") { Namespace = "uri:CommonInvoice" })
					.Serialize(writer, Invoice);
			received.DocumentElement.SetAttribute("Signer", signer.Certificate.GetName());
			string folder = Server.MapPath("invoices");
			Directory.CreateDirectory(folder);
			received.Save(Path.Combine(folder, Invoice.PurchaseOrderId + ".xml"));
		}
	}
}
