using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Microsoft.Web.Services.Security.X509;
using Xunit;

// The tests share the databases and the certificate store that stubs/start.sh sets up.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
	static class Databases
	{
		public static void Execute(string database, string sql, string value = null)
		{
			using (SqlConnection connection = new SqlConnection("Initial Catalog=" + database + ";Data Source=localhost;Integrated Security=SSPI;"))
			{
				connection.Open();
				SqlCommand command = new SqlCommand(sql, connection);
				if (value != null)
					command.Parameters.Add(new SqlParameter("@value", value));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>Connections to the SQL Server stand-in (port 1433, 0599 in hex) that are open on this machine, from any process.</summary>
		public static int OpenConnections()
		{
			return File.ReadLines("/proc/net/tcp").Select(line => line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				.Count(fields => fields[2].EndsWith(":0599") && fields[3] == "01");
		}

		/// <summary>Stores the key identifiers of the named test certificates in one party's database.</summary>
		public static void StoreIds(string database, string signing, string encryption)
		{
			Execute(database, "update signing_id set certificateID = @value", KeyId(signing));
			Execute(database, "update encrypt_id set certificateID = @value", KeyId(encryption));
		}

		public static string KeyId(string commonName)
		{
			X509CertificateStore store = X509CertificateStore.LocalMachineStore("My");
			store.OpenRead();
			return Convert.ToBase64String(store.FindCertificateBySubjectName("CN=" + commonName + ",")[0].GetKeyIdentifier());
		}
	}
}
