// Stands in for Enterprise Library's Data Access Application Block: only the members that
// FileTransferDataAccess calls, running stored procedures on MariaDB through MySqlConnector.
using System;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// Opens a Database on a connection string of the application's configuration file.
    /// </summary>
    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
                throw new ConfigurationErrorsException("No connection string named '" + name + "' is configured.");
            return new Database(settings.ConnectionString);
        }
    }

    /// <summary>
    /// Runs stored procedures, binding the values to the procedure's parameters by position.
    /// </summary>
    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = CreateCommand(connection, storedProcedureName, parameterValues))
            {
                DataSet dataSet = new DataSet();
                new MySqlDataAdapter(command).Fill(dataSet);
                return dataSet;
            }
        }

        public int ExecuteNonQuery(string storedProcedureName, params object[] parameterValues)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = CreateCommand(connection, storedProcedureName, parameterValues))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static MySqlCommand CreateCommand(MySqlConnection connection, string storedProcedureName, object[] parameterValues)
        {
            connection.Open();
            MySqlCommand command = new MySqlCommand(storedProcedureName, connection);
            command.CommandType = CommandType.StoredProcedure;
            MySqlCommandBuilder.DeriveParameters(command);
            if (command.Parameters.Count != parameterValues.Length)
                throw new InvalidOperationException("The procedure " + storedProcedureName + " takes " + command.Parameters.Count + " parameters, not " + parameterValues.Length + ".");
            for (int i = 0; i < parameterValues.Length; i++)
            {
                // SQL Server's client sent a char[] as text; MySqlConnector refuses it.
                command.Parameters[i].Value = parameterValues[i] is char[] chars ? new string(chars) : parameterValues[i];
            }
            return command;
        }
    }
}
