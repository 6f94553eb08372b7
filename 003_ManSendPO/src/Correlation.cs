using System.Data.SqlClient;

namespace Man_SendPO
{
	/// <summary>
	/// Summary description for Correlation.
	/// </summary>
	public class Correlation{
		public Correlation()
		{
		}

		SqlConnection Connect()
		{
			// Both entries use Windows authentication, so the process identity needs rights on
			// dbPurchaseOrders and the stored procedure.
			string server="localhost";
			string database="dbPurchaseOrders";
			string sqlconnstring="Initial Catalog = "+database+";Data Source = "+server+";Integrated Security=SSPI;";
			SqlConnection conn=new SqlConnection(sqlconnstring);
			conn.Open();
			return (conn);
		}
		//creates the entry in the tblCorrelationInfo with the corresponding sked ID 
		//and queueID needed for archiving, and the purchase order id for the correlation key
		public void CreateCorrelationInfo(string skedid, string queueid, string purchaseorderid)
		{
			// The connection opened by Connect goes back to the pool when the command has run.
			SqlCommand cmd=new SqlCommand("usp_CreateCorrelationInfo");
			using(SqlConnection conn=Connect())
			{
				cmd.Connection=conn;
				cmd.CommandType=System.Data.CommandType.StoredProcedure;
				cmd.Parameters.Add(new SqlParameter("@SkedId", skedid));
				cmd.Parameters.Add(new SqlParameter("@QueueId", queueid));
				cmd.Parameters.Add(new SqlParameter("@PurchaseOrderId", purchaseorderid));
				cmd.ExecuteNonQuery();
			}
		}

		public string RetrieveCorrelationInfo(string correlation_key)
		{
			// Only the first matching row is used; if several rows share a purchase order id,
			// which QueueId is returned is not fixed by this query.
			string querystring="select QueueId From tblCorrelationInfo Where PurchaseOrderId = @PurchaseOrderId";
			// Closing the connection on either return closes the reader too.
			using(SqlConnection conn=Connect())
			{
				SqlCommand command=new SqlCommand(querystring, conn);
				// A null key is sent as an empty string, so a null or unmatched id both yield an empty
				// result rather than an exception.
				command.Parameters.Add(new SqlParameter("@PurchaseOrderId", correlation_key == null ? "" : correlation_key));
				SqlDataReader reader=command.ExecuteReader();
				if(reader.Read())
					return(reader.GetString(0));
				else
					return "";
			}
		}
	}
}
