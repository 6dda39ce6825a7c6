/*
 * Reads the auxiliary lookup tables through GetFromDBDataTable, and each query leaves out
 * soft-deleted rows (those with deletedAt set).
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Data;
using static time.track.utils.Shared;

namespace DataLayer
{
    public partial class DataLayer
    {
        #region Auxiliary tables

        /// <summary>
        /// The account's parameters as name/value rows.
        /// </summary>
        public DataTable getAllParameters()
        {
            return GetFromDBDataTable("SELECT idParameters, name, value FROM Parameters WHERE deletedAt IS NULL ORDER BY name");
        }

        public DataTable getAllHolidays()
        {
            // The query has no ORDER BY, so holidays come back in no set order.
            return GetFromDBDataTable("SELECT idHolidays, day, month, year, fixed, holidayCity, halfDay, name FROM Holidays WHERE deletedAt IS NULL");
        }

        public DataTable getAllReasons()
        {
            return GetFromDBDataTable("SELECT * FROM Reasons WHERE deletedAt IS NULL ORDER BY name");
        }

        public DataTable getAllSystemAuditType()
        {
            return GetFromDBDataTable("SELECT idSystemAuditType, resources FROM SystemAuditType WHERE deletedAt IS NULL");
        }

        public DataTable getAllDevices()
        {
            // SELECT * returns every column, so a column added to Devices also appears in the
            // result.
            return GetFromDBDataTable("SELECT * FROM Devices WHERE deletedAt IS NULL ORDER BY name");
        }

        /// <summary>
        /// Departments the user sees: all for an administrator, else the ones given to him in UsersDepartments.
        /// </summary>
        public DataTable getAllDepartments(string idUser)
        {
            // The EXISTS test does not depend on d, so it is true or false for every row at once.
            // The UsersDepartments list limits the result only when that test is false.
            string sql = @"SELECT d.idDepartment, d.name FROM Department as d 
                WHERE d.deletedAt IS NULL AND (EXISTS (SELECT u.idUsers FROM Users as u WHERE u.deletedAt IS NULL AND u.idUsers = @idUsers AND u.idRoles = 'd6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d') 
                OR d.idDepartment IN (SELECT ud.idDepartment FROM UsersDepartments as ud WHERE ud.deletedAt IS NULL AND ud.idUsers = @idUsers)) 
                ORDER BY d.name";
            // A null idUser is sent as an empty string, because a SqlParameter whose value is null
            // is left out and the query would then fail.
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idUsers", idUser ?? ""));
        }

        #endregion
    }
}
