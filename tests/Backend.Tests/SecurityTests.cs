/*
 * Checks both Security classes, which read the stored key ids from their party's tables and return
 * the matching certificates as tokens. The first test stores cross ids and checks that each side
 * signs with its own certificate and encrypts to the other's. The second walks three failures in
 * turn: an encryption certificate that cannot encrypt, a signing id that matches no certificate,
 * and no encrypt_id row at all. Its finally block puts one encrypt_id row back in each database.
 */
using System;
using Xunit;

namespace Backend.Tests
{
	/// <summary>Both Security classes: the manufacturer's (003) and the supplier's (004).</summary>
	public class SecurityTests
	{
		const string Manufacturer = "dbManufacturerCertificates", Supplier = "dbSupplierCertificates";

		[Fact]
		public void TokensAreTheCertificatesWhoseIdsAreStored()
		{
			Databases.StoreIds(Manufacturer, "Manufacturer", "Supplier");
			Databases.StoreIds(Supplier, "Supplier", "Manufacturer");
			Man_SendPO.Security manufacturer = new Man_SendPO.Security();
			processpurchaseorder.Security supplier = new processpurchaseorder.Security();
			Assert.Contains("CN=Manufacturer,", manufacturer.GetSecurityTokenForSigning().Certificate.GetName());
			Assert.Contains("CN=Supplier,", manufacturer.GetSecurityTokenForEncryption().Certificate.GetName());
			Assert.Contains("CN=Supplier,", supplier.GetSecurityTokenForSigning().Certificate.GetName());
			Assert.Contains("CN=Manufacturer,", supplier.GetSecurityTokenForEncryption().Certificate.GetName());
		}

		[Fact]
		public void ErrorPaths()
		{
			try
			{
				// The Signing Only certificate exists in the store, so lookup succeeds and only
				// its lack of encryption support raises the error.
				Databases.StoreIds(Manufacturer, "Manufacturer", "Signing Only");
				Databases.StoreIds(Supplier, "Supplier", "Signing Only");
				Assert.Equal("Encryption certificate does not support Encryption",
					Assert.Throws<ApplicationException>(() => new Man_SendPO.Security().GetSecurityTokenForEncryption()).Message);
				Assert.Equal("Encryption certificate does not support Encryption",
					Assert.Throws<ApplicationException>(() => new processpurchaseorder.Security().GetSecurityTokenForEncryption()).Message);

				Databases.Execute(Manufacturer, "update signing_id set certificateID = @value", Convert.ToBase64String(new byte[20]));
				Databases.Execute(Supplier, "update signing_id set certificateID = @value", Convert.ToBase64String(new byte[20]));
				Assert.Equal("No matching certificates were found for the key ID provided for Signing.",
					Assert.Throws<ApplicationException>(() => new Man_SendPO.Security().GetSecurityTokenForSigning()).Message);
				Assert.Equal("No matching certificates were found for the key ID provided for Signing.",
					Assert.Throws<ApplicationException>(() => new processpurchaseorder.Security().GetSecurityTokenForSigning()).Message);

				// With the row gone there is no id to look up, which gives a different message
				// from an id that matches nothing.
				Databases.Execute(Manufacturer, "delete from encrypt_id");
				Databases.Execute(Supplier, "delete from encrypt_id");
				Assert.Equal("Certificate ID not found for Encryption",
					Assert.Throws<ApplicationException>(() => new Man_SendPO.Security().GetSecurityTokenForEncryption()).Message);
				Assert.Equal("Certificate ID not found for Encryption",
					Assert.Throws<ApplicationException>(() => new processpurchaseorder.Security().GetSecurityTokenForEncryption()).Message);
			}
			finally
			{
				// StoreIds uses update, which changes only rows that exist. Without a restored
				// row, later tests would store nothing and hit "not found". The restore sits in
				// finally so it runs even when an assertion fails.
				Databases.Execute(Manufacturer, "delete from encrypt_id; insert into encrypt_id (certificateID) values ('')");
				Databases.Execute(Supplier, "delete from encrypt_id; insert into encrypt_id (certificateID) values ('')");
			}
		}
	}
}
