/*
 * Round-trips a purchase order through XmlSerializer and checks that line items keep their numbers
 * and fields. It also checks the XML form of the payment details.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using CommonLib.BusinessObjects;
using Xunit;

namespace Backend.Tests
{
	public class PurchaseOrderXmlTests
	{
		[Fact]
		public void PurchaseOrderWithTwoLineItemsComesBackFromXml()
		{
			PurchaseOrder order = new PurchaseOrder();
			order.LineItems.Add(new LineItem("P-1", 3, "Bolts", 7.50m));
			order.LineItems.Add(new LineItem("P-2", 1, "Nuts", 2.25m));
			XmlSerializer serializer = new XmlSerializer(typeof(PurchaseOrder));
			StringWriter xml = new StringWriter();
			serializer.Serialize(xml, order);
			// No line number is passed to LineItem, so the 2 is assigned from the item's position
			// in LineItems.
			Assert.Contains("LineNumber=\"2\"", xml.ToString());

			PurchaseOrder back = (PurchaseOrder)serializer.Deserialize(new StringReader(xml.ToString()));
			Assert.Equal(order.PurchaseOrderId, back.PurchaseOrderId);
			Assert.Equal(2, back.LineItems.Count());
			back.LineItems.GetEnumerator();
			// line starts at 1 and rises with each MoveNext, so the k-th item read must have
			// LineNumber k. For example, the second pass expects P-2, quantity 1 and 2.25.
			for (int line = 1; back.LineItems.MoveNext(); line++)
			{
				LineItem item = back.LineItems.Current;
				Assert.Equal(line, item.LineNumber);
				Assert.Equal(line == 1 ? "P-1" : "P-2", item.ProductId);
				Assert.Equal(line == 1 ? 3 : 1, item.QuantityOrdered);
				Assert.Equal(line == 1 ? "Bolts" : "Nuts", item.Description);
				Assert.Equal(line == 1 ? 7.50m : 2.25m, item.ExtendedPrice);
			}
		}

		[Fact]
		public void PaymentInformationWritesMastercardAndTheDateAlone()
		{
			PaymentInformation payment = new PaymentInformation();
			payment.CardType = PaymentInformation.PaymentTypeEnum.MasterCard;
			payment.ExpirationDate = new DateTime(2027, 5, 31, 13, 45, 0);
			StringWriter xml = new StringWriter();
			new XmlSerializer(typeof(PaymentInformation)).Serialize(xml, payment);
			// The enum member is spelt MasterCard, but the XML text is Mastercard.
			Assert.Contains("<CardType>Mastercard</CardType>", xml.ToString());
			Assert.Contains("<ExpirationDate>2027-05-31</ExpirationDate>", xml.ToString());
		}
	}
}
