/*
 * Describes one order line: product, quantity, description and extended price, serialized as XML
 * attributes. Its line number is not stored; it is computed from the line's position in the owning
 * LineItems collection. StockOnHand is runtime-only: it is kept out of the XML and starts at zero.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;

namespace CommonLib.BusinessObjects
{
    [Serializable]
    public class LineItem
    {
        public LineItem()
        {
            // Strings start as empty rather than null, unlike the contact class.
            _ProductId = "";
            _QuantityOrdered = 0;
            _Description = "";
            _ExtendedPrice = 0;
            _StockOnHand = 0;
        }
        public LineItem(string productId, int quantityOrdered, string description, decimal extendedPrice)
        {
            _ProductId = productId;
            _QuantityOrdered = quantityOrdered;
            _Description = description;
            _ExtendedPrice = extendedPrice;
            _StockOnHand = 0;
        }

        /// <summary>
        /// Back-reference to the owning collection, reachable only from within the assembly; while
        /// it is null the line reports number 0.
        /// </summary>
        internal LineItems _LineItems;

        [XmlAttribute(AttributeName = "LineNumber", DataType = "int", Form = XmlSchemaForm.Unqualified)]
        public int LineNumber
        {
            // Converts the zero-based index to a one-based number: the third line has index 2 and
            // reports 3.
            get
            {
                if (_LineItems != null)
                    return _LineItems.IndexOf(this) + 1;
                else
                    return 0;
            }
            // XmlSerializer only writes public read/write properties, so this setter lets
            // LineNumber reach the XML. Any value read back in is discarded, because the number is
            // always recomputed from the collection.
            set
            {
            }
        }

        private string _ProductId;
        [XmlAttribute(AttributeName = "ProductId", DataType = "string", Form = XmlSchemaForm.Unqualified)]
        public string ProductId
        {
            get
            {
                return _ProductId;
            }
            set
            {
                _ProductId = value;
            }
        }
        private int _QuantityOrdered;
        [XmlAttribute(AttributeName = "QuantityOrdered", DataType = "int", Form = XmlSchemaForm.Unqualified)]
        public int QuantityOrdered
        {
            get
            {
                return _QuantityOrdered;
            }
            set
            {
                _QuantityOrdered = value;
            }
        }
        private string _Description;
        [XmlAttribute(AttributeName = "Description", DataType = "string", Form = XmlSchemaForm.Unqualified)]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }
        private decimal _ExtendedPrice;
        [XmlAttribute(AttributeName = "ExtendedPrice", DataType = "decimal", Form = XmlSchemaForm.Unqualified)]
        public decimal ExtendedPrice
        {
            get
            {
                return _ExtendedPrice;
            }
            set
            {
                _ExtendedPrice = value;
            }
        }
        private int _StockOnHand;
        /// <summary>
        /// Never written to XML, so a deserialized line has stock zero until it is set again.
        /// </summary>
        [XmlIgnore]
        public int StockOnHand
        {
            get
            {
                return _StockOnHand;
            }
            set
            {
                _StockOnHand = value;
            }
        }
    }
}
