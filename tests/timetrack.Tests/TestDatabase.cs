/*
 * Gives the tests one connection string and thin SqlHelper wrappers for writing and reading rows,
 * plus helpers that insert a department and an employee under fresh GUID ids. Every helper and the
 * service under test read the same ConnectionString, so fixtures and jobs share one database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace timetrack.Tests
{
    // The test database (scripts/db.sh timetrack_test loads the schema); TIMETRACK_TEST_DB overrides the connection string.
    public static class TestDatabase
    {
        public static string ConnectionString
        {
            get
            {
                // The ?? falls back only when the variable is unset; a set value, even an empty
                // one, is used as is.
                return Environment.GetEnvironmentVariable("TIMETRACK_TEST_DB")
                    ?? "Data Source=127.0.0.1;Initial Catalog=timetrack_test;User ID=timetrack;Password=timetrack";
            }
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        // Writes rows no Data method writes (fixtures), with parameters.
        public static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.Text, sql, parameters);
        }

        public static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            // Only the first result set of the statement is returned.
            return SqlHelper.ExecuteDataset(ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        public static string AddDepartment()
        {
            string id = NewId();
            // The name is built from the id so it is unique as well.
            Execute("INSERT INTO Department (idDepartment, name) VALUES (@id, @name)",
                new SqlParameter("@id", id), new SqlParameter("@name", "dep " + id));
            return id;
        }

        public static string AddEmployee(string idDepartment)
        {
            string id = NewId();
            // A new Random per call draws the number from 100000 to int.MaxValue - 1; Punch reads
            // this number into clock lines, and the employee is enabled with typeOfApproval 0.
            Execute("INSERT INTO Employees (idEmployees, number, name, idDepartment, enable, typeOfApproval) VALUES (@id, @number, @name, @idDepartment, 1, 0)",
                new SqlParameter("@id", id), new SqlParameter("@number", new Random().Next(100000, int.MaxValue)),
                new SqlParameter("@name", "employee " + id), new SqlParameter("@idDepartment", idDepartment));
            return id;
        }
    }
}
