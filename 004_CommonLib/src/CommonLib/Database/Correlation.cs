/*
 * Records and looks up correlation rows that tie a purchase order id to a queue id and a sked id,
 * in a SQL Server database named in application settings. Each public method opens its own
 * connection through Connect and closes it before returning, so no state is kept between calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace CommonLib.Database
{
    /// <summary>
    /// Database Class Helper for the ProcessPurchaseOrder
    /// </summary>
    public class Correlation
    {
        public Correlation()
        {
        }

        /// <summary>
        /// Builds the connection string from four appSettings keys and returns an already open
        /// connection that the caller must dispose; a missing key yields null, and calling ToString
        /// on it throws NullReferenceException.
        /// </summary>
        private SqlConnection Connect()
        {
            string DSNServer   = ConfigurationSettings.AppSettings["DSNServer"].ToString();
            string DSNDatabase = ConfigurationSettings.AppSettings["DSNDatabase"].ToString();
            string DSNUserID   = ConfigurationSettings.AppSettings["DSNUserID"].ToString();
            string DSNPassword = ConfigurationSettings.AppSettings["DSNPassword"].ToString();
            string connectionString = "Initial Catalog = " + DSNDatabase + ";Data Source = " + DSNServer + ";User ID = " + DSNUserID + ";password= " + DSNPassword + ";";

            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            return conn;
        }


        public void CreateCorrelationInfo(string skedid, string queueid, string purchaseorderid)
        {
            //create db command
            SqlCommand cmd = new SqlCommand("usp_CreateCorrelationInfo");

            //make connection to the database, closed when the command has run
            using (SqlConnection conn = Connect())
            {
                cmd.Connection = conn;
                cmd.CommandType = CommandType.StoredProcedure;
                // Values reach the stored procedure as parameters rather than being joined into
                // the command text.
                cmd.Parameters.Add(new SqlParameter("@SkedId", skedid));
                cmd.Parameters.Add(new SqlParameter("@QueueId", queueid));
                cmd.Parameters.Add(new SqlParameter("@PurchaseOrderId", purchaseorderid));

                cmd.ExecuteNonQuery();
            }
        }

        public string RetrieveCorrelationInfo(string correlation_key)
        {
            string sql_command = "select QueueId From tblCorrelationInfo Where PurchaseOrderId = @PurchaseOrderId";

            // closing the connection closes the reader too
            using (SqlConnection conn = Connect())
            {
                // create db command
                SqlCommand cmd = new SqlCommand(sql_command, conn);
                // A null key is sent as an empty string, since a parameter whose value is null is
                // not sent at all.
                cmd.Parameters.Add(new SqlParameter("@PurchaseOrderId", correlation_key ?? String.Empty));

                //execute the db command
                SqlDataReader objDataReader = cmd.ExecuteReader();

                // Only the first matching row is read; when none matches, the method returns an
                // empty string rather than null.
                string queueid;

                // Check the results to see if the specified id was found or not
                if (objDataReader.Read()) queueid = objDataReader.GetString(0);
                else queueid = "";

                return queueid;
            }
        }
    }
}
