// Stand-in for Enterprise Library's Data Access Block (Microsoft.Practices.EnterpriseLibrary.Data), which no registry here serves.
// It replaces the real block with just the members that the site calls, and hands on to MySqlConnector against MariaDB.
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// A database reached through a connection string
    /// </summary>
    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Runs a stored procedure with the values given by position, and returns its result sets
        /// </summary>
        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = new MySqlCommand(storedProcedureName, connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                connection.Open();
                MySqlCommandBuilder.DeriveParameters(command);
                for (int i = 0; i < parameterValues.Length; i++)
                {
                    command.Parameters[i].Value = parameterValues[i];
                }
                DataSet ds = new DataSet();
                new MySqlDataAdapter(command).Fill(ds);
                return ds;
            }
        }
    }

    public static class DatabaseFactory
    {
        /// <summary>
        /// The database of web.config's connection string of that name; the stand-in does not act on the bool
        /// </summary>
        public static Database CreateDatabase(string name, bool flag)
        {
            return new Database(ConfigurationManager.ConnectionStrings[name].ConnectionString);
        }
    }
}
