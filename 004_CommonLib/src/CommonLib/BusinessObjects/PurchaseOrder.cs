/*
 * Defines the PurchaseOrder XML root in namespace uri:CommonPurchaseOrder, carrying an order id
 * and its line items.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace CommonLib.BusinessObjects
{
		[XmlRootAttribute(ElementName="PurchaseOrder", Namespace="uri:CommonPurchaseOrder", IsNullable=false)]
		public class PurchaseOrder
		{
			private Guid _PurchaseOrderId;
			private LineItems _LineItems;

			[XmlElement(ElementName="PurchaseOrderId", IsNullable=false)]
			public Guid PurchaseOrderId
			{
				get { return _PurchaseOrderId; }
				set
				{
					_PurchaseOrderId = value;
				}
			}

			/// <summary>
			/// Writes the collection as a LineItems element holding one LineItem element per item.
			/// </summary>
			[XmlArray(ElementName="LineItems"), 
			 XmlArrayItem(ElementName="LineItem", Type=typeof(LineItem))]
			public LineItems LineItems
			{
				get { return _LineItems; }
				set
				{
					_LineItems = value;
				}
			}

			public PurchaseOrder()
			{
				// Every new order gets a fresh Guid; deserialization replaces it through the
				// setter when the document supplies one.
				_PurchaseOrderId = System.Guid.NewGuid();
				_LineItems = new LineItems();
			}
		}
}
