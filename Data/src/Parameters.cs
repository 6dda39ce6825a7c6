using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Data
{
    /// <summary>
    /// Formats values for the T-SQL text of the Data classes.
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// Date as "yyyy-MM-dd HH:mm:ss" (read with SET DATEFORMAT ymd), or "yyyy-MM-dd" when onlyDate.
        /// </summary>
        public static string DateTimeToString(DateTime date, bool onlyDate = false)
        {
            return date.ToString(onlyDate ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string DateTimeNowToString()
        {
            return DateTimeToString(DateTime.Now);
        }

        public static int BoolToInt(bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// Turns a comma list of ids (quoted or not) into a quoted list for IN (...).
        /// </summary>
        public static string CheckGuidStartAndEndChars(string csvIds)
        {
            return string.Join(",", csvIds.Split(',').Select(id => "'" + id.Trim().Trim('\'').Replace("'", "''") + "'"));
        }

        /// <summary>
        /// Limits the query to the employees of the user's departments (userDepartments.idDepartment);
        /// with includeOwnAndSubordinates also the user's employee and the ones he is superior of.
        /// </summary>
        public static string AddUserDepartmentsPermissions(string sql, DataTable userDepartments, string employeeAlias, string idEmployee, bool includeOwnAndSubordinates, string orCondition = "")
        {
            string departments = string.Join(",", userDepartments.Rows.Cast<DataRow>().Select(row => "'" + row["idDepartment"].ToString().Replace("'", "''") + "'"));

            string clause = string.Format(" AND ({0}.idDepartment IN ({1})", employeeAlias, departments);

            if (includeOwnAndSubordinates)
            {
                clause += string.Format(" OR {0}.idEmployees = '{1}' OR {0}.idEmployees IN (SELECT idEmployees FROM EmployeeSuperior WHERE deletedAt IS NULL AND idEmployeesSuperior = '{1}')", employeeAlias, idEmployee?.Replace("'", "''"));
            }

            if (!string.IsNullOrEmpty(orCondition))
            {
                clause += " OR " + orCondition;
            }

            return sql + clause + ") ";
        }
    }
}
