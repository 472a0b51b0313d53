// Stand-in for the outside ATPLDAL library, which cannot be had here. It keeps the two members
// that MellaNor calls and hands each call to MariaDB (the stand-in for SQL Server) through
// MySqlConnector: same connection string, each SqlParameter passed on by name, value and
// direction, and each output value copied back into the caller's SqlParameter.
using System.Data;
using System.Data.SqlClient;
using MySqlConnector;

namespace ATPLDAL
{
    public static class SqlHelper
    {
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            DataSet ds = new DataSet();
            Execute(connectionString, commandType, commandText, commandParameters, command => new MySqlDataAdapter(command).Fill(ds));
            return ds;
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Execute(connectionString, commandType, commandText, commandParameters, command => command.ExecuteNonQuery());
        }

        private static int Execute(string connectionString, CommandType commandType, string commandText, SqlParameter[] commandParameters, System.Func<MySqlCommand, int> run)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = new MySqlCommand(commandText, connection))
            {
                connection.Open();
                command.CommandType = commandType;
                foreach (SqlParameter p in commandParameters)
                    command.Parameters.Add(new MySqlParameter(p.ParameterName, p.Value) { Direction = p.Direction });
                int result = run(command);
                for (int i = 0; i < commandParameters.Length; i++)
                    if (commandParameters[i].Direction != ParameterDirection.Input)
                        commandParameters[i].Value = command.Parameters[i].Value;
                return result;
            }
        }
    }
}
