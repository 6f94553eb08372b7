/*
 * Pairs a brief contact with a customer id for XML serialization, starting them as an empty
 * contact and an empty string.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace CommonLib.BusinessObjects
{
	public class BuyerInformation
	{
		private BriefContactBase _BriefContact;
		private string _CustomerId;

		/// <summary>
		/// With IsNullable false a null value writes no element at all, which the constructor
		/// defaults avoid.
		/// </summary>
		[XmlElement(IsNullable=false)]
		public BriefContactBase BriefContact
		{
			get { return _BriefContact; }
			set
			{
				_BriefContact = value;
			}
		}


		[XmlElement(IsNullable=false)]
		public string CustomerId
		{
			get { return _CustomerId; }
			set
			{
				_CustomerId = value;
			}
		}


		public BuyerInformation()
		{
			_CustomerId = "";
			_BriefContact = new BriefContactBase();
		}
	}
}
