/*
 * Groups a billing contact with a street address; the constructor creates an empty instance of
 * each, so a fresh object has no null members until a setter is given null.
 */
using System;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace CommonLib.BusinessObjects
{
	[Serializable()]
	public class BillingInformation
	{
		private BriefContactBase _ContactInfo;
		private AddressBase _StreetAddress;

		public BriefContactBase Contact
		{
			get { return _ContactInfo; }
			set
			{
				_ContactInfo = value;
			}
		}


		public AddressBase StreetAddress
		{
			get { return _StreetAddress; }
			set
			{
				_StreetAddress = value;
			}
		}

		public BillingInformation()
		{
			_ContactInfo = new BriefContactBase();
			_StreetAddress= new AddressBase();
		}
	}
}
