/*
 * Holds card payment details serialized as XML elements, with the card type written through the
 * enum's XmlEnum names.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace CommonLib.BusinessObjects
{

	[Serializable()]
	public class PaymentInformation
	{
		private PaymentTypeEnum _CardType;
		private DateTime _ExpirationDate;
		private string _CardName;
		private string _CardNumber;

		public enum PaymentTypeEnum
		{
			[XmlEnumAttribute("Unspecified")]
			Unspecified,

			[XmlEnumAttribute("Visa")]
			Visa,

			/// <summary>
			/// The C# name is MasterCard but the XML text is Mastercard, so documents must use that
			/// spelling.
			/// </summary>
			[XmlEnumAttribute("Mastercard")]
			MasterCard,
        
			[XmlEnumAttribute("Amex")]
			Amex
		};

		[XmlElement(ElementName="CardType",IsNullable=false)]
		public PaymentTypeEnum CardType
		{
			get { return _CardType; }
			set
			{
				_CardType = value;
			}
		}

		[XmlElement(ElementName="CardName", DataType="string", IsNullable=false)]
		public string CardName
		{
			get { return _CardName; }
			set
			{
				_CardName = value;
			}
		}

		[XmlElement(ElementName="CardNumber", DataType="string", IsNullable=false)]
		public string CardNumber
		{
			get { return _CardNumber; }
			set
			{
				_CardNumber = value;
			}
		}

		/// <summary>
		/// DataType date writes only the date part, so any time of day is dropped on serialization.
		/// </summary>
		[XmlElement(ElementName="ExpirationDate", DataType="date", IsNullable=false)]
		public DateTime ExpirationDate
		{
			get { return _ExpirationDate; }
			set
			{
				_ExpirationDate = value;
			}
		}

		public PaymentInformation()
		{
			// ExpirationDate is not set here and keeps the DateTime default, DateTime.MinValue.
			_CardType = PaymentInformation.PaymentTypeEnum.Unspecified;
			_CardName = "";
			_CardNumber = "";
		}
	}
}
