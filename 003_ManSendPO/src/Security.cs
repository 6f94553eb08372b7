using System;
using System.Data.SqlClient;
using Microsoft.Web.Services.Security.X509;
using Microsoft.Web.Services.Security ;

namespace Man_SendPO
{
	/// <summary>
	/// Summary description for Security.
	/// </summary>
	public class Security : IDisposable {
		
		/// these manage the connection to certificate data in SQL Server
		X509CertificateStore store;
		SqlConnection connection;
		
		public Security() {
			// open the certificates stored in the LocalMachine - My area
			store = X509CertificateStore.LocalMachineStore(X509CertificateStore.MyStore);
			// The result of OpenRead is not checked; if the store fails to open, the failure only
			// shows up later at certificate lookup.
			store.OpenRead();
			
			string server="localhost";
			string database="dbManufacturerCertificates";
			string sqlconnstring="Initial Catalog = "+database+";Data Source = "+server+";Integrated Security=SSPI;";

			// create SQL Connection
			connection=new SqlConnection(sqlconnstring);
			try	{
				// The connection stays open until Dispose and is shared by every key lookup, so
				// one instance must not run two lookups at once.
				connection.Open();
			} catch (Exception e) {
				// Any open failure is wrapped in an ApplicationException, with the original kept
				// as the inner exception.
				throw new ApplicationException(
					string.Format ("Connection error, inner message {0}",
					e.Message), e);
			}
		}
		
		public void Dispose() {
			connection.Close();
		}
		
		// load the key identifier from the database for a X509SecurityToken
		private string get_certificate_KeyIdentifier (string sql_command, string type) {
			SqlCommand command = new SqlCommand(sql_command, connection);
			// Only the first column of the first row is read, so the table's first column must
			// hold the base64 key id.
			SqlDataReader reader = 	command.ExecuteReader();
			if(reader.Read()) {
				// GetString throws if the value is NULL or not a string column.
				string keyIdentifier = reader.GetString(0);
				reader.Close();
				return keyIdentifier;
			} else {
				reader.Close();
				// If no key identifier is found, throw an ApplicationException.
				throw new ApplicationException(string.Format ("Certificate ID not found for {0}", type)
					);
			}
			
		}
		
		// returns a client-side security token containing the signing key
		public X509SecurityToken GetSecurityTokenForSigning() {
			
			X509SecurityToken signingToken = null;
			// Load the key identifier from the database
			string keyValue = this.get_certificate_KeyIdentifier (
				"select * from signing_id", "Signing");
			// Convert the base64 encoded to binary
			byte[] binaryKeyValue = System.Convert.FromBase64String(keyValue);
			// Key ids are matched against the LocalMachine My store only; a certificate in the
			// user store is not found.
			X509CertificateCollection certsByKeyId = 
				store.FindCertificateByKeyIdentifier(binaryKeyValue);  
			if (certsByKeyId.Count == 0) {
				throw new ApplicationException(
					string.Format("No matching certificates were found for the key ID provided for {0}.","Signing"));
			}
			// When several certificates share the key id, the first one returned is used.
			X509Certificate cert = certsByKeyId[0];
			// The signing certificate must support digital signatures
			if (!cert.SupportsDigitalSignature) 
			{
				throw new ApplicationException("Signature certificate does not support DigitalSignatures");
			}
			// The private key must be reachable by the process identity for signing to succeed
			// later.
			signingToken = new X509SecurityToken(cert);
			return (signingToken);
		}
		
		// returns a client-side security token containing the encryption key
		public X509SecurityToken GetSecurityTokenForEncryption()
		{
      X509SecurityToken encryptToken = null;
      // The encryption key id comes from encrypt_id under the same first-column rule as
      // signing_id.
      string keyValue = this.get_certificate_KeyIdentifier("select * from encrypt_id","Encryption");
			// Convert the base64 encoded to binary
			byte[] binaryKeyValue = System.Convert.FromBase64String(keyValue);
			X509CertificateCollection certsByKeyId = 
				store.FindCertificateByKeyIdentifier(binaryKeyValue);  
			if (certsByKeyId.Count == 0)
			{
				throw new ApplicationException(
					string.Format("No matching certificates were found for the key ID provided for {0}.","Encryption"));
			}
			// As with signing, only the first matching certificate is considered.
			X509Certificate cert = certsByKeyId[0];
			// The encryption certificate must support data encryption
			if (!cert.SupportsDataEncryption) 
			{
				// A certificate lacking the data-encryption usage is rejected even when one was
				// found.
				throw new ApplicationException("Encryption certificate does not support Encryption");
			}
			encryptToken = new X509SecurityToken(cert);
			return (encryptToken);
		}
	}
}
