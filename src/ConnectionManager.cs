/*
 * Opens a SQL Server connection from configuration, and turns any failure to open it into a WCF
 * FaultException with a fixed message.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.Data.SqlClient;

namespace MellaNor
{
    public class ConnectionManager
    {
        /// <summary>
        /// The caller gets an already opened connection and owns it, so it must close or dispose
        /// it.
        /// </summary>
        public static SqlConnection GetConnection()
        {
            //Returns an open connection built from the "connectionString" entry of the web/app.config <connectionStrings> element
            string connectionString = ConfigurationManager.ConnectionStrings["connectionString"].ConnectionString;
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
                return connection;
            }
            catch (Exception)
            {

                // Every exception thrown by Open gives this same message, and the original
                // exception is not attached.
                throw new FaultException("Unable to connect to the database.");
            }


        }
    }
}
