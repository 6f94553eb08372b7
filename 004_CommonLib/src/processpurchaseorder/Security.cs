using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Microsoft.Web.Services.Security;
using Microsoft.Web.Services.Security.X509;

namespace processpurchaseorder
{
	/// <summary>
	/// Finds this service's certificates in the local machine "My" store by key identifiers read
	/// from the dbSupplierCertificates database. The constructor opens both; Dispose closes the
	/// connection.
	/// </summary>
	public class Security : IDisposable
	{
		private X509CertificateStore store;
		private SqlConnection connection;
		
	
		public Security()
		{
			// get access to the machine certificates			
			store = X509CertificateStore.LocalMachineStore( "My" );
			store.OpenRead();
			string strServer   = "localhost";
			string strDatabase = "dbSupplierCertificates";
			string strConn = "Initial Catalog = " + strDatabase + ";Data Source = " + strServer + ";Integrated Security=SSPI;";
            
			// create an object to represent our database connection
			connection = new SqlConnection( strConn );
			// A failed database open is rethrown as ApplicationException, with the original
			// exception kept as the inner one.
			try
			{
				connection.Open();
			}
			catch(System.Exception ex)
			{
				throw new ApplicationException(string.Format("COnnection error inner {0}",ex.Message),ex);
			}


		}

		public void Dispose()
		{
			connection.Close();
		}

		/// <summary>
		/// Runs sql_command and returns the first column of the first row as the key id. If there
		/// is no row, it throws, naming type in the message.
		/// </summary>
		private string get_certificate_KeyIdentifier (string sql_command, string type)
		{
			SqlCommand command = new SqlCommand( sql_command, connection );
			// get a DataReader for the specified certificate type
			SqlDataReader RecordReader = command.ExecuteReader();
			string key_id;
			if (RecordReader.Read()) 
				key_id = RecordReader.GetString(0); 
			else
			{
				RecordReader.Close();
				throw(new ApplicationException(string.Format( "Certificate ID not found for {0}",type)));
			}

			RecordReader.Close();
			return key_id;
		}

		public X509SecurityToken GetSecurityTokenForSigning()
		{
			X509SecurityToken token = null;

			// get the ID of the signing certificate
			string key_id = get_certificate_KeyIdentifier("select * from signing_id","Signing");
				
			// load the certificate by the key ID into a token for signing
			byte[] key = Convert.FromBase64String(key_id);
			// The key id is stored as base64 text. FromBase64String throws FormatException if the
			// stored value is not valid base64.
			X509CertificateCollection certCollection = store.FindCertificateByKeyIdentifier( key );

			// make sure the certificate was found
			if (certCollection.Count == 0)
				throw(new ApplicationException(string.Format("No matching certificates were found for the key ID provided for {0}." , "Signing" )));

			// The first certificate will be the one we want because
			// nothing else makes sense
			X509Certificate cert = certCollection[ 0 ];

			// if the certificate is being used for signing, then need to look
			// to see if it supports digital signatures
			if (!cert.SupportsDigitalSignature)
				throw( new ApplicationException("Signature certificate does not support DigitalSignatures") );

			// create the token for signing
			token = new X509SecurityToken( cert );
			return token;
			
		}
		/// <summary>
		/// Same lookup as signing, but reads encrypt_id and requires a certificate that supports
		/// data encryption.
		/// </summary>
		public X509SecurityToken GetSecurityTokenForEncryption()
		{
			X509SecurityToken token = null;

			// get the ID of the encryption certificate
			string key_id = get_certificate_KeyIdentifier("select * from encrypt_id","Encryption");
			// load the certificate by the key ID into a token for encryption
			byte[] key = Convert.FromBase64String(key_id);
			X509CertificateCollection certCollection = store.FindCertificateByKeyIdentifier( key );

			// make sure the certificate was found
			if (certCollection.Count == 0)
				throw(new ApplicationException(string.Format("No matching certificates were found for the key ID provided for {0}." , "Encryption" )));

			// The first certificate will be the one we want because
			// nothing else makes sense
			X509Certificate cert = certCollection[ 0 ];

			// the certificate is being used for encryption, so check
			// that it supports data encryption
			if (!cert.SupportsDataEncryption)
				throw( new ApplicationException("Encryption certificate does not support Encryption") );

			// create the token for encryption
			token = new X509SecurityToken( cert );
			return token;
			
		}		
	}
}
