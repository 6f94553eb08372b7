/*
 * Sends purchase orders through the manufacturer's SendPO and checks what the supplier's side
 * leaves behind: an invoice file named after the order id, plus a correlation row that gives back
 * the queue id. Before each order, both certificate tables are rewired so that each party signs
 * with its own certificate and encrypts to the other's. A second test counts open database
 * connections across two sends. A third calls the web service proxy directly, without SendPO, and
 * expects no invoice.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CommonLib.BusinessObjects;
using Man_SendPO;
using Xunit;

namespace Backend.Tests
{
	/// <summary>SendPO to the supplier's web service, which answers ReceiveInvoice (stubs/start.sh starts both).</summary>
	public class PurchaseOrderFlowTests
	{
		static readonly string Invoices = Path.GetFullPath(Path.Combine(
			AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/ReceiveInvoice/invoices"));

		static PurchaseOrder TwoItemOrder()
		{
			// Done for every order because other tests overwrite the same signing_id and
			// encrypt_id rows.
			Databases.StoreIds("dbManufacturerCertificates", "Manufacturer", "Supplier");
			Databases.StoreIds("dbSupplierCertificates", "Supplier", "Manufacturer");
			PurchaseOrder order = new PurchaseOrder();
			order.LineItems.Add(new LineItem("BOLT-10", 250, "Hex bolt M10", 37.50m));
			order.LineItems.Add(new LineItem("NUT-10", 100, "Hex nut M10", 12.25m));
			return order;
		}

		static void Send(PurchaseOrder order)
		{
			StringWriter document = new StringWriter();
			new XmlSerializer(typeof(PurchaseOrder)).Serialize(document, order);
			new SendPO().ProcessInventory(document.ToString(), "instance-3", "queue-3");
		}

		[Fact]
		public void SignedAndEncryptedOrderComesBackAsASignedInvoice()
		{
			PurchaseOrder order = TwoItemOrder();
			Send(order);

			Assert.Equal("queue-3", new Correlation().RetrieveCorrelationInfo(order.PurchaseOrderId.ToString()));
			XmlDocument invoice = new XmlDocument();
			// Load throws if the supplier wrote no file for this order, which fails the test.
			invoice.Load(Path.Combine(Invoices, order.PurchaseOrderId + ".xml"));
			XmlNamespaceManager ns = new XmlNamespaceManager(invoice.NameTable);
			ns.AddNamespace("i", "uri:CommonInvoice");
			Assert.StartsWith("CN=Supplier,", invoice.DocumentElement.GetAttribute("Signer"));
			XmlNodeList items = invoice.SelectNodes("/i:Invoice/i:LineItems/i:LineItem", ns);
			Assert.Equal(2, items.Count);
			XmlElement second = (XmlElement)items[1];
			Assert.Equal("2", second.GetAttribute("LineNumber"));
			Assert.Equal("NUT-10", second.GetAttribute("ProductId"));
			Assert.Equal("100", second.GetAttribute("QuantityOrdered"));
			Assert.Equal("Hex nut M10", second.GetAttribute("Description"));
			// ExtendedPrice is carried over as given and is not multiplied by quantity: 100 ×
			// 12.25 would give 1225, yet 12.25 is expected.
			Assert.Equal("12.25", second.GetAttribute("ExtendedPrice"));
		}

		[Fact]
		public void OrdersLeaveNoDatabaseConnectionOpen()
		{
			// The first order fills the pools, on both sides; the second must find its connections there.
			Send(TwoItemOrder());
			int open = Databases.OpenConnections();
			PurchaseOrder order = TwoItemOrder();
			Send(order);
			Assert.True(File.Exists(Path.Combine(Invoices, order.PurchaseOrderId + ".xml")));
			Assert.InRange(Databases.OpenConnections(), 0, open);
		}

		[Fact]
		public void UnsignedOrderYieldsNoInvoice()
		{
			PurchaseOrder order = TwoItemOrder();
			// The proxy's own PurchaseOrder type carries no signature or encryption, and it has
			// just one default line item.
			Man_SendPO.localhost.PurchaseOrder unsigned = new Man_SendPO.localhost.PurchaseOrder();
			unsigned.PurchaseOrderId = order.PurchaseOrderId;
			unsigned.LineItems = new Man_SendPO.localhost.LineItem[] { new Man_SendPO.localhost.LineItem() };

			new Man_SendPO.localhost.PurchasingSvc().Process(unsigned);

			Assert.False(File.Exists(Path.Combine(Invoices, order.PurchaseOrderId + ".xml")));
		}
	}
}
