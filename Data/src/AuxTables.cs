/*
 * Looks up a user's role, employee id and departments, and the reason list. Every query goes
 * through MainObject's database helpers and skips rows whose deletedAt is set. Failures are
 * logged. The user lookups then hand back an empty DataSet or "", while the reason lookup hands
 * back null.
 */
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    /// <summary>
    /// Lookups of the user's role, employee and departments, and of the reasons, used by the Employees queries.
    /// </summary>
    public class AuxTables : MainObject
    {
        public AuxTables(string conn)
        {
            // Must run before any lookup, since every query uses this connection.
            SetConnection(conn);
        }

        public DataSet GetUserRoles(string idUser)
        {
            string sql = @"SELECT r.idRoles, r.name, r.onlyIsData 
            FROM Users u, Roles r 
            WHERE u.deletedAt IS NULL AND r.deletedAt IS NULL AND u.idRoles = r.idRoles AND u.idUsers = @idUsers";

            // A null id is sent as "" so the parameter always carries a value.
            DataSet ds = GetFromDB(sql, new SqlParameter("@idUsers", idUser ?? ""));
            // Returning an empty DataSet on failure lets callers test Tables.Count instead of
            // null, as GetEmployeesOnAbsencesFromDate does.
            if (ds != null && ds.Tables.Count > 0)
                return ds;

            Log.Error("Error getting roles of user: " + idUser + "!");
            return new DataSet();
        }

        public string getIdEmployee(string idUser)
        {
            DataTable dt = GetFromDBDataTable(@"SELECT idEmployees FROM Users WHERE deletedAt IS NULL AND idUsers = @idUsers", 0,
                new SqlParameter("@idUsers", idUser ?? ""));

            // Only the first row is read; "" comes back when the user has no row or the query
            // fails.
            if (dt != null && dt.Rows.Count > 0)
                return dt.Rows[0]["idEmployees"].ToString();

            return "";
        }

        public DataSet getUserDepartments(string idUser)
        {
            string sql = @"SELECT ud.idDepartment, d.name 
            FROM UsersDepartments ud, Department d 
            WHERE ud.deletedAt IS NULL AND d.deletedAt IS NULL AND ud.idDepartment = d.idDepartment AND ud.idUsers = @idUsers";

            DataSet ds = GetFromDB(sql, new SqlParameter("@idUsers", idUser ?? ""));
            if (ds != null && ds.Tables.Count > 0)
                return ds;

            Log.Error("Error getting departments of user: " + idUser + "!");
            return new DataSet();
        }

        public DataSet GetAllReasons()
        {
            DataSet ds = GetFromDB("SELECT idReasons, name FROM Reasons WHERE deletedAt IS NULL ORDER BY name");
            if (ds != null && ds.Tables.Count > 0)
                return ds;

            Log.Error("Error getting reasons!");
            // Unlike the user lookups, this returns null, so callers must check for null rather
            // than Tables.Count.
            return null;
        }
    }
}
