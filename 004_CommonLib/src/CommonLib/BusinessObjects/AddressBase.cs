using System;
using System.Xml.Serialization;

namespace CommonLib.BusinessObjects
{
	/// <summary>
	/// The street address held by BillingInformation and ShippingInformation. Only the
	/// parameterless constructor is called, so it carries no fields yet.
	/// </summary>
	[Serializable()]
	public class AddressBase
	{
		public AddressBase()
		{
		}
	}
}
