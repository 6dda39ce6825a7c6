/*
 * Reads and writes absences, vacations, vacation summaries, reasons and contingents through the
 * shared ExecuteScalar and GetFromDBDataTable helpers. Rows are soft-deleted by stamping
 * deletedAt, and reads skip stamped rows. Dates are sent as strings from
 * Parameters.DateTimeToString behind SET DATEFORMAT ymd, so SQL Server reads them as
 * year-month-day. A whole day is the window from date.Date to one second before the next midnight.
 * A record counts as approved only when both approved and approvedBySuperior are 1.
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
        #region Absences

        /// <summary>
        /// Adds the absence (Absences) and links it to the employee (EmployeeAbsences); a justification
        /// path is kept in AbsencesJustification. Returns 0, or -1 when the absence was not written.
        /// </summary>
        public int addEmployeeAbsences(string idEmployee, DateTime startDate, DateTime endDate, int numberDays, string reason, string comments, bool approved,
            int hours, int minutes, string absenceJustificationPath, out string idAbsences, bool approvedBySuperior)
        {
            // The absence row is written first, because the link insert below copies idAbsences
            // out of Absences and finds nothing if that row is missing.
            idAbsences = AddAbsence(startDate, endDate, numberDays, reason, comments, approved, hours, minutes, idEmployee, approvedBySuperior);

            // INSERT ... SELECT inserts zero rows when no Absences row has the id, which is how an
            // unwritten absence is detected below.
            string sql = @"SET DATEFORMAT ymd INSERT INTO EmployeeAbsences (idEmployeeAbsences, idEmployee, idAbsences, createdAt) 
                SELECT @idEmployeeAbsences, @idEmployee, idAbsences, @createdAt FROM Absences WHERE idAbsences = @idAbsences";
            // A result below 1 means no link row was written.
            if (ExecuteScalar(sql, new SqlParameter("@idEmployeeAbsences", Guid.NewGuid().ToString()), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@idAbsences", idAbsences), new SqlParameter("@createdAt", Parameters.DateTimeNowToString())) < 1)
            {
                Log.Error("Error adding employee(" + idEmployee + ") absence!");
                // The out id is also set to "-1" so the caller cannot use an absence that has no
                // employee link.
                idAbsences = "-1";
                return -1;
            }

            // The justification is optional, and its insert result is not checked, so the method
            // returns 0 even if this write fails.
            if (!string.IsNullOrEmpty(absenceJustificationPath))
            {
                sql = @"SET DATEFORMAT ymd INSERT INTO AbsencesJustification (idAbsencesJustification, idAbsences, path, createdAt) 
                    VALUES (@idAbsencesJustification, @idAbsences, @path, @createdAt)";
                ExecuteScalar(sql, new SqlParameter("@idAbsencesJustification", Guid.NewGuid().ToString()), new SqlParameter("@idAbsences", idAbsences),
                    new SqlParameter("@path", absenceJustificationPath), new SqlParameter("@createdAt", Parameters.DateTimeNowToString()));
            }

            return 0;
        }

        public int delEmployeeAbsences(string idEmployee, string idAbsences)
        {
            // Both updates run in one batch with the same timestamp. The deletedAt IS NULL guards
            // keep the time of an earlier deletion.
            string sql = @"SET DATEFORMAT ymd UPDATE [EmployeeAbsences] SET deletedAt = @deletedAt WHERE deletedAt IS NULL AND idEmployee = @idEmployee AND idAbsences = @idAbsences; 
                UPDATE [Absences] SET deletedAt = @deletedAt WHERE deletedAt IS NULL AND idAbsences = @idAbsences";
            return ExecuteScalar(sql, new SqlParameter("@deletedAt", Parameters.DateTimeNowToString()), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@idAbsences", idAbsences));
        }

        public DataTable GetAbsence(string idAbsences)
        {
            // The inner join with Reasons drops an absence whose reason id matches no reason. It
            // adds the reason's approval settings to the absence's columns.
            string sql = @"SET DATEFORMAT ymd SELECT a.idAbsences, a.startDate, a.endDate, a.numberDays, a.reason as idReason, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes, 
                r.allSuperiorLevels, r.customApprovalLevels, r.numberOfApprovalsRequired 
                FROM Absences as a, Reasons as r 
                WHERE a.deletedAt IS NULL AND a.reason = r.idReasons AND a.idAbsences = @idAbsences";

            DataTable dt = GetFromDBDataTable(sql, 0, new SqlParameter("@idAbsences", idAbsences));
            // Null means the query failed, and an unknown id gives an empty table.
            if (dt == null)
                Log.Error("Error getting absence (" + idAbsences + ")!");
            return dt;
        }

        /// <summary>
        /// Absences of the employee starting in the period that still wait for an approval.
        /// </summary>
        public DataTable GetAbsencesToApproveAdminByDate(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // Only startDate is tested against the period. An absence that starts before startDate
            // but runs into the period is left out. The BETWEEN bounds are inclusive.
            string sql = @"SET DATEFORMAT ymd SELECT a.idAbsences, a.startDate, a.endDate, a.numberDays, a.reason as idReason, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes 
                FROM EmployeeAbsences as ea, Absences as a 
                WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = @idEmployee AND ea.idAbsences = a.idAbsences 
                AND (a.approved = 0 OR a.approvedBySuperior = 0) AND a.startDate BETWEEN @startDate AND @endDate 
                ORDER BY a.startDate";

            DataTable dt = GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)), new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
            if (dt == null)
                Log.Error("Error getting GetAbsencesToApproveAdminByDate!");
            return dt;
        }

        /// <summary>
        /// Employees (column 0) with an approved absence on the date, and its reason; limited to the
        /// user's departments unless the user has the administrator role.
        /// </summary>
        public DataTable GetEmployeesOnAbsencesFromDate(DateTime date, string idUser)
        {
            // This is an overlap test on the day. With startOfDay at 00:00:00 and endOfDay at
            // 23:59:59, an absence from the previous evening to this morning still matches.
            string sql = @"SET DATEFORMAT ymd SELECT ea.idEmployee, a.reason 
                FROM EmployeeAbsences as ea, Absences as a, Employees as e 
                WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idAbsences = a.idAbsences AND e.idEmployees = ea.idEmployee AND e.enable = 1 
                AND a.startDate <= @endOfDay AND a.endDate >= @startOfDay AND a.approved = 1 AND a.approvedBySuperior = 1 ";

            string idEmployee = "";
            // A second lookup object is built on this connection to read the user's role,
            // departments and employee id.
            AuxTables auxTables = new AuxTables(ConnectionString);
            DataSet moduleuser = auxTables.GetUserRoles(idUser);
            // The first role row's id is compared in lower case with a fixed id. A user without a
            // role row gets all = false and is filtered.
            bool all = moduleuser.Tables.Count != 0 && moduleuser.Tables[0].Rows.Count != 0
                && moduleuser.Tables[0].Rows[0]["idRoles"].ToString().ToLower() == "d6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d";
            if (!all)
            {
                DataSet userDepartments = auxTables.getUserDepartments(idUser);
                // No tables only happens when the departments query failed, since AuxTables
                // returns an empty DataSet then. The method returns null rather than run
                // unfiltered.
                if (userDepartments.Tables.Count == 0)
                {
                    Log.Error("Error finding allowed departments for user: " + idUser + "!");
                    return null;
                }
                // This is "" when the user has no employee, so the filters below then match no
                // employee through @idEmployeeUser.
                idEmployee = auxTables.getIdEmployee(idUser);
                // With no departments, the user sees only their own employee and the employees
                // whose superior it is.
                if (userDepartments.Tables[0].Rows.Count != 0)
                    sql = Parameters.AddUserDepartmentsPermissions(sql, userDepartments.Tables[0], "e", idEmployee, true, "");
                else
                    sql += " AND (e.idEmployees = @idEmployeeUser OR e.idEmployees IN (SELECT idEmployees FROM EmployeeSuperior WHERE deletedAt IS NULL AND idEmployeesSuperior = @idEmployeeUser)) ";
            }

            // @idEmployeeUser is always passed, even when the SQL does not use it, as for the
            // fixed role.
            DataTable dt = GetFromDBDataTable(sql, 0, new SqlParameter("@startOfDay", Parameters.DateTimeToString(date.Date)),
                new SqlParameter("@endOfDay", Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))), new SqlParameter("@idEmployeeUser", idEmployee));
            if (dt == null)
                Log.Error("Error GetEmployeesOnAbsencesFromDate!");
            return dt;
        }

        public int updateAbsencesReason(string idAbsences, string idReason)
        {
            // There is no deletedAt guard, so a soft-deleted absence is updated too.
            string sql = @"SET DATEFORMAT ymd UPDATE [Absences] SET reason = @reason, updatedAt = @updatedAt WHERE idAbsences = @idAbsences";
            return ExecuteScalar(sql, new SqlParameter("@reason", idReason), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()),
                new SqlParameter("@idAbsences", idAbsences));
        }

        #endregion

        #region Vacations

        /// <summary>
        /// Approved vacations of the employee covering the date.
        /// </summary>
        public DataTable GetEmployeeVacationFromDate(string idEmployee, DateTime date)
        {
            // Same day-overlap test as for absences. Entries starting before the day or ending
            // after it still match if they cover it.
            string sql = @"SET DATEFORMAT ymd SELECT v.idVacations, v.startDate, v.endDate, v.numberDays, v.observations, v.approved, v.approvedBySuperior 
                FROM Vacations as v, EmployeeVacations as ev 
                WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL AND ev.idVacations = v.idVacations AND ev.idEmployees = @idEmployee 
                AND v.approved = 1 AND v.approvedBySuperior = 1 AND v.startDate <= @endOfDay AND v.endDate >= @startOfDay 
                ORDER BY v.startDate";

            DataTable dt = GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@startOfDay", Parameters.DateTimeToString(date.Date)), new SqlParameter("@endOfDay", Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))));
            if (dt == null)
                Log.Error("Error getting employee(" + idEmployee + ") vacation from date!");
            return dt;
        }

        public DataTable GetEmployeeYearVacationsResume(string idEmployee, int year)
        {
            // Every live row for the employee and year is returned. Callers wanting one summary
            // read row 0.
            string sql = @"SELECT idVacationsResume, idEmployee, year, total, used, older, manualyClassified, olderApproved, code, notes 
                FROM VacationsResume WHERE deletedAt IS NULL AND idEmployee = @idEmployee AND year = @year";

            DataTable dt = GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@year", year));
            if (dt == null)
                Log.Error("Error getting employee(" + idEmployee + ") vacations resume!");
            return dt;
        }

        public int UpdateVacationsResume(string idVacationsResume, string idEmployee, int year, double total, double used, double older, string code, string notes)
        {
            // Every listed column is overwritten, including idEmployee and year. manualyClassified
            // and olderApproved are left as they are. Null code or notes are stored as "".
            string sql = @"SET DATEFORMAT ymd UPDATE [VacationsResume] SET idEmployee = @idEmployee, year = @year, total = @total, used = @used, older = @older, code = @code, notes = @notes, updatedAt = @updatedAt 
                WHERE idVacationsResume = @idVacationsResume";
            return ExecuteScalar(sql, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@year", year), new SqlParameter("@total", total),
                new SqlParameter("@used", used), new SqlParameter("@older", older), new SqlParameter("@code", code ?? ""), new SqlParameter("@notes", notes ?? ""),
                new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()), new SqlParameter("@idVacationsResume", idVacationsResume));
        }

        public string AddVacationsResume(string idEmployee, int year, double total, double used, double older, string code, string notes, bool olderApproved)
        {
            // The id is made here so it can be returned without reading the row back.
            string idVacationsResume = Guid.NewGuid().ToString();
            // A new summary always starts with manualyClassified at 0.
            string sql = @"SET DATEFORMAT ymd INSERT INTO [VacationsResume] (idVacationsResume, idEmployee, year, total, used, older, manualyClassified, olderApproved, code, notes, createdAt) 
                VALUES (@idVacationsResume, @idEmployee, @year, @total, @used, @older, 0, @olderApproved, @code, @notes, @createdAt)";
            // Only a negative result counts as failure here, so a result of 0 still returns the
            // new id.
            if (ExecuteScalar(sql, new SqlParameter("@idVacationsResume", idVacationsResume), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@year", year),
                new SqlParameter("@total", total), new SqlParameter("@used", used), new SqlParameter("@older", older), new SqlParameter("@olderApproved", Parameters.BoolToInt(olderApproved)),
                new SqlParameter("@code", code ?? ""), new SqlParameter("@notes", notes ?? ""), new SqlParameter("@createdAt", Parameters.DateTimeNowToString())) < 0)
            {
                return "-1";
            }
            return idVacationsResume;
        }

        /// <summary>
        /// [0][0]: the whole days of the employee's approved vacations (entries of one day or more) in the current year.
        /// </summary>
        public DataTable getWorstDaysOfVacations(string idEmployee)
        {
            // ISNULL turns "no rows" into 0. The cast drops fractions: entries of 2.5 and 3 days
            // sum to 5.5 and give 5. Only entries starting inside the year count.
            string sql = @"SET DATEFORMAT ymd SELECT CAST(ISNULL(SUM(v.numberDays), 0) AS int) as days 
                FROM Vacations as v, EmployeeVacations as ev 
                WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL AND ev.idVacations = v.idVacations AND ev.idEmployees = @idEmployee 
                AND v.approved = 1 AND v.approvedBySuperior = 1 AND v.numberDays >= 1 AND v.startDate BETWEEN @startYear AND @endYear";
            return GetFromDBDataTable(sql, 0, YearVacationsParameters(idEmployee));
        }

        /// <summary>
        /// [0][0]: the employee's approved vacations of part of a day (in hours) in the current year, each counted as a whole day.
        /// </summary>
        public DataTable getWorstHoursOfVacations(string idEmployee)
        {
            // COUNT counts entries, not time. Three half-day entries give 3, matching the "each
            // counted as a whole day" rule.
            string sql = @"SET DATEFORMAT ymd SELECT COUNT(*) as days 
                FROM Vacations as v, EmployeeVacations as ev 
                WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL AND ev.idVacations = v.idVacations AND ev.idEmployees = @idEmployee 
                AND v.approved = 1 AND v.approvedBySuperior = 1 AND v.numberDays < 1 AND v.startDate BETWEEN @startYear AND @endYear";
            return GetFromDBDataTable(sql, 0, YearVacationsParameters(idEmployee));
        }

        private static SqlParameter[] YearVacationsParameters(string idEmployee)
        {
            // The year comes from the server clock. The window runs from midnight on 1 January to
            // the last second of the year, one second before the next year starts.
            DateTime startYear = new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 0);
            return new SqlParameter[] { new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startYear", Parameters.DateTimeToString(startYear)),
                new SqlParameter("@endYear", Parameters.DateTimeToString(startYear.AddYears(1).AddSeconds(-1))) };
        }

        public DataTable GetAllVacationsConfiguration()
        {
            // Rows come ordered by firstYear so callers can walk the year ranges in order.
            string sql = @"SELECT idVacationsConfiguration, firstYear, lastYear, numberDaysToAdd, twoDayForEachMonthOfWork, oneDayForEachMonthOfWork 
                FROM VacationsConfiguration WHERE deletedAt IS NULL ORDER BY firstYear";
            return GetFromDBDataTable(sql);
        }

        #endregion

        #region Reasons and contingents

        public DataTable getReasonsByCode(string code)
        {
            // SELECT * returns every column. Several live reasons sharing a code all come back.
            return GetFromDBDataTable("SELECT * FROM Reasons WHERE deletedAt IS NULL AND code = @code", 0, new SqlParameter("@code", code));
        }

        public DataTable getReasonsById(string idReasons)
        {
            return GetFromDBDataTable("SELECT * FROM Reasons WHERE deletedAt IS NULL AND idReasons = @idReasons", 0, new SqlParameter("@idReasons", idReasons));
        }

        /// <summary>
        /// Contingents (idContingent) the reason counts against.
        /// </summary>
        public DataTable getReasonsContingent(string idReasons)
        {
            // The inner join drops links to soft-deleted contingents, though the link rows
            // themselves are not deleted.
            string sql = @"SELECT rc.idReasonsContingent, rc.idReasons, rc.idContingent 
                FROM ReasonsContingent as rc, Contingent as c 
                WHERE rc.deletedAt IS NULL AND c.deletedAt IS NULL AND rc.idContingent = c.idContingent AND rc.idReasons = @idReasons";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idReasons", idReasons));
        }

        /// <summary>
        /// Reasons (idReasons) that count against the contingent.
        /// </summary>
        public DataTable getReasonsContingentByContigent(string idContingent)
        {
            // The inner join drops links to soft-deleted reasons, the counterpart of
            // getReasonsContingent.
            string sql = @"SELECT rc.idReasonsContingent, rc.idReasons, rc.idContingent 
                FROM ReasonsContingent as rc, Reasons as r 
                WHERE rc.deletedAt IS NULL AND r.deletedAt IS NULL AND rc.idReasons = r.idReasons AND rc.idContingent = @idContingent";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idContingent", idContingent));
        }

        /// <summary>
        /// Minutes each reason adds to the hour package on a holiday; idReasons 00000000-0000-0000-0000-000000000000 stands for vacations.
        /// </summary>
        public DataTable GetAllHoursPackageReasonsConfigurations()
        {
            // There is no parameter or ordering; every live configuration row is returned.
            return GetFromDBDataTable("SELECT idHoursPackageReasonsConfigurations, idReasons, numberMinutes FROM HoursPackageReasonsConfigurations WHERE deletedAt IS NULL");
        }

        #endregion
    }
}
