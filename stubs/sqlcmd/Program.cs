// Stand-in for SQL Server's sqlcmd tool (SQL Server can't be had here):
// sqlcmd -S server -d database -U user -P password -i file.sql [-b]
// splits the file on lines holding only GO and runs each batch through SqlHelper on MariaDB.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.ApplicationBlocks.Data;

namespace sqlcmd
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var builder = new SqlConnectionStringBuilder();
            var inputFiles = new List<string>();
            bool abortOnError = false;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "-S": builder.DataSource = value; i++; break;
                    case "-d": builder.InitialCatalog = value; i++; break;
                    case "-U": builder.UserID = value; i++; break;
                    case "-P": builder.Password = value; i++; break;
                    case "-i": inputFiles.Add(value); i++; break;
                    case "-b": abortOnError = true; break;
                    // Any other option gives usage and exit code 1 here; sqlcmd accepts many more,
                    // such as -Q.
                    default:
                        Console.Error.WriteLine("Usage: sqlcmd -S server -d database -U user -P password -i file.sql [-b]");
                        return 1;
                }
            }

            foreach (string file in inputFiles)
            {
                foreach (string batch in SplitBatches(File.ReadAllText(file)))
                {
                    try
                    {
                        int rows = SqlHelper.ExecuteNonQuery(builder.ConnectionString, CommandType.Text, batch);
                        if (rows >= 0) Console.WriteLine("({0} rows affected)", rows);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Msg: " + ex.Message);
                        Console.Error.WriteLine(batch.Trim());
                        if (abortOnError) return 1;
                    }
                }
            }
            return 0;
        }

        private static IEnumerable<string> SplitBatches(string script)
        {
            var batch = new StringBuilder();
            foreach (string line in script.Split('\n'))
            {
                // GO 5 does not match and stays in the batch; sqlcmd runs the batch five times.
                if (Regex.IsMatch(line, @"^\s*GO\s*$", RegexOptions.IgnoreCase))
                {
                    if (batch.ToString().Trim().Length > 0) yield return batch.ToString();
                    batch.Clear();
                }
                else batch.Append(line).Append('\n');
            }
            if (batch.ToString().Trim().Length > 0) yield return batch.ToString();
        }
    }
}
