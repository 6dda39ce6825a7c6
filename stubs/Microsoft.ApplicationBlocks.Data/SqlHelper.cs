// Stand-in for Microsoft.ApplicationBlocks.Data.SqlHelper (SQL Server can't be had here):
// runs the project's T-SQL on MariaDB through MySqlConnector.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using MySqlConnector;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        // MariaDB's MSSQL mode: lenient writes like SQL Server's conversions ('' into int), [names] and "names".
        // innodb_strict_mode off: wide SQL Server tables are created (row size is checked on write instead).
        const string SessionSetup = "SET SESSION sql_mode = 'MSSQL', SESSION innodb_strict_mode = OFF";

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            var dataSet = new DataSet();
            Run(connectionString, commandType, commandText, commandParameters, dataSet);
            return dataSet;
        }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            // Unlike the library's overload, which runs the command on the connection it is given,
            // this stub reads only that connection's string and opens a new MariaDB connection for
            // the call.
            return ExecuteDataset(connection.ConnectionString, commandType, commandText, commandParameters);
        }

        /// <summary>Runs the batch; returns the rows its INSERT/UPDATE/DELETE statements touched, -1 when none ran.</summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return Run(connectionString, commandType, commandText, commandParameters, null);
        }

        static int Run(string connectionString, CommandType commandType, string commandText, SqlParameter[] parameters, DataSet dataSet)
        {
            // The library's SqlHelper also runs CommandType.StoredProcedure commands, but this
            // stub throws for anything other than Text.
            if (commandType != CommandType.Text)
                throw new NotSupportedException("The SqlHelper stand-in runs only CommandType.Text.");

            // Unlike the library, which hands commandText to SQL Server as it is, this stub first
            // rewrites the T-SQL into MariaDB statements and then runs them one at a time on a
            // single connection.
            var statements = TSqlTranslator.Translate(commandText);
            int rowsAffected = -1;
            MySqlException firstError = null;
            using (var connection = new MySqlConnection(ToMySqlConnectionString(connectionString)))
            {
                connection.Open();
                using (var setup = new MySqlCommand(SessionSetup, connection))
                    setup.ExecuteNonQuery();

                foreach (TranslatedStatement statement in statements)
                {
                    if (statement.BackupToDisk != null)
                    {
                        Backup.ToFile(connection, statement.BackupToDisk, parameters);
                        continue;
                    }
                    using (var command = new MySqlCommand(statement.Sql, connection))
                    {
                        if (parameters != null)
                            foreach (SqlParameter parameter in parameters)
                                if (parameter != null) command.Parameters.Add(ToMySqlParameter(parameter));

                        int affected;
                        MySqlDataReader reader;
                        try
                        {
                            reader = command.ExecuteReader();
                        }
                        catch (MySqlException ex) when (IsStatementError(ex))
                        {
                            // SQL Server ends only the failing statement; the batch goes on and the error is raised at its end.
                            if (firstError == null) firstError = ex;
                            continue;
                        }
                        using (reader)
                        {
                            do
                            {
                                if (reader.FieldCount > 0 && dataSet != null)
                                    dataSet.Tables.Add(Load(reader, dataSet.Tables.Count == 0 ? "Table" : "Table" + dataSet.Tables.Count, statement.BitColumns));
                                else
                                    while (reader.Read()) { }
                            } while (reader.NextResult());
                            affected = reader.RecordsAffected;
                        }

                        if (statement.CountsRows || (statement.CountsOnlyIfRows && affected > 0))
                            rowsAffected = Math.Max(rowsAffected, 0) + Math.Max(affected, 0);
                    }
                }
            }
            if (firstError != null) throw firstError;
            return rowsAffected;
        }

        /// <summary>Duplicate key, NULL into NOT NULL, foreign key: errors that end one statement in SQL Server.</summary>
        static bool IsStatementError(MySqlException ex)
        {
            return ex.Number == 1062 || ex.Number == 1048 || ex.Number == 1451 || ex.Number == 1452;
        }

        /// <summary>One result set as SqlDataAdapter fills it: repeated names get 1, 2..., nameless columns ColumnN.</summary>
        static DataTable Load(MySqlDataReader reader, string tableName, HashSet<string> bitColumns)
        {
            var table = new DataTable(tableName);
            var bits = new List<int>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                if (string.IsNullOrEmpty(name)) name = "Column" + (i + 1);
                string unique = name;
                for (int n = 1; table.Columns.Contains(unique); n++) unique = name + n;
                Type type = reader.GetFieldType(i);
                // Signed TINYINT only comes from bit columns (tinyint is unsigned): a UNION loses their BOOL mark.
                if ((bitColumns.Contains(name) || type == typeof(sbyte)) && type != typeof(bool)) bits.Add(i);
                table.Columns.Add(unique, bits.Contains(i) ? typeof(bool) : type);
            }

            var values = new object[reader.FieldCount];
            table.BeginLoadData();
            while (reader.Read())
            {
                reader.GetValues(values);
                foreach (int i in bits)
                    if (values[i] != DBNull.Value) values[i] = Convert.ToBoolean(values[i]);
                table.LoadDataRow(values, true);
            }
            table.EndLoadData();
            return table;
        }

        /// <summary>SQL Server connection string (Data Source=host[,port][\instance]; Initial Catalog; User ID; Password) for MariaDB.</summary>
        static string ToMySqlConnectionString(string connectionString)
        {
            var sql = new SqlConnectionStringBuilder(connectionString);
            string host = sql.DataSource ?? "";
            if (host.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase)) host = host.Substring(4);
            uint port = 3306;
            int comma = host.IndexOf(',');
            if (comma >= 0)
            {
                port = uint.Parse(host.Substring(comma + 1).Trim(), CultureInfo.InvariantCulture);
                host = host.Substring(0, comma);
            }
            int backslash = host.IndexOf('\\');
            if (backslash >= 0) host = host.Substring(0, backslash);
            host = host.Trim();
            if (host == "" || host == "." || host.Equals("(local)", StringComparison.OrdinalIgnoreCase)) host = "127.0.0.1";

            var mysql = new MySqlConnectionStringBuilder
            {
                Server = host,
                Port = port,
                Database = sql.InitialCatalog,
                UserID = sql.UserID,
                Password = sql.Password,
                ConnectionTimeout = (uint)sql.ConnectTimeout,
                GuidFormat = MySqlGuidFormat.None,
                SslMode = MySqlSslMode.None,
                ConvertZeroDateTime = true,
                CharacterSet = "utf8mb4",
            };
            return mysql.ConnectionString;
        }

        static MySqlParameter ToMySqlParameter(SqlParameter parameter)
        {
            string name = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
            object value = parameter.Value;
            if (value == null)
                throw new ArgumentException("The parameterized query expects the parameter '" + name + "', which was not supplied.");
            else if (value is Guid) value = value.ToString();
            return new MySqlParameter(name, value);
        }
    }
}
