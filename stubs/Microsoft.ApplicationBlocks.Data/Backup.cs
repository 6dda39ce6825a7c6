// Stand-in part of Microsoft.ApplicationBlocks.Data (SQL Server can't be had here):
// SQL Server's BACKUP DATABASE, done on MariaDB as a dump of the database's tables (SQL text) written to the file.
using System;
using System.Data.SqlClient;
using MySqlConnector;

namespace Microsoft.ApplicationBlocks.Data
{
    internal static class Backup
    {
        /// <summary>Dumps the connection's database to the file, named as a string or as one of the parameters (@name).</summary>
        public static void ToFile(MySqlConnection connection, string file, SqlParameter[] parameters)
        {
            if (file.StartsWith("@"))
            {
                SqlParameter parameter = Array.Find(parameters ?? new SqlParameter[0], p => p != null && ("@" + p.ParameterName.TrimStart('@')).Equals(file, StringComparison.OrdinalIgnoreCase));
                if (parameter == null)
                    throw new ArgumentException("The parameterized query expects the parameter '" + file + "', which was not supplied.");
                file = parameter.Value.ToString();
            }

            using (MySqlCommand command = new MySqlCommand())
            {
                command.Connection = connection;
                using (MySqlBackup backup = new MySqlBackup(command))
                {
                    backup.ExportToFile(file);
                }
            }
        }
    }
}
