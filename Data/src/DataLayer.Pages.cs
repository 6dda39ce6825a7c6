/*
 * Reads and writes the time-tracking database through the class's GetFromDBDataTable and
 * ExecuteScalar helpers. It covers the portal's user, role and visible-employee lookups, plus the
 * SAP import of employees, superiors, schedules, scales and departments and the SAP-facing reads.
 * Each import looks the record up by its SAP key, then updates it or inserts it with a new GUID,
 * returning the id or "-1" when the query fails or a statement reports a negative result. Records
 * are never removed: they are retired by setting deletedAt, every read filters on deletedAt IS
 * NULL, and child rows are replaced by retiring the old rows before inserting new ones. Ids flow
 * between calls: scale weeks and employee days take schedule ids from ImportScheduleSAP and a
 * scale id from ImportScaleSAP.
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
        /// <summary>
        /// Compared in getUserEmployees with the lowercased idRoles of the user's first role row,
        /// so it must stay in lowercase.
        /// </summary>
        private const string AdministratorRole = "d6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d";

        #region Portal users

        /// <summary>
        /// The users with their role (idRoles, onlyIsData), ordered by username.
        /// </summary>
        public DataTable getAllUsers()
        {
            // The role is joined with LEFT JOIN and its deletedAt test sits in the join, so users
            // with no role or a deleted role still appear, with onlyIsData forced to 0 by ISNULL.
            return GetFromDBDataTable(@"SELECT u.idUsers, u.idEmployees, u.name, u.username, u.idRoles, ISNULL(r.onlyIsData, 0) as onlyIsData 
                FROM Users as u LEFT JOIN Roles as r ON r.idRoles = u.idRoles AND r.deletedAt IS NULL 
                WHERE u.deletedAt IS NULL ORDER BY u.username");
        }

        /// <summary>
        /// The functions (pages and actions) the role is given.
        /// </summary>
        public DataTable getRoleFunctions(string idRoles)
        {
            // A null idRoles is sent as an empty string rather than as a null parameter.
            return GetFromDBDataTable("SELECT idFunctions FROM RolesFunctions WHERE deletedAt IS NULL AND idRoles = @idRoles", 0, new SqlParameter("@idRoles", idRoles ?? ""));
        }

        /// <summary>
        /// The enabled employees the user sees (idEmployees, number, name, department, idDepartment), ordered by number:
        /// all for an administrator, his own for an only-data role, else the ones of his departments, his own and the ones he is superior of.
        /// </summary>
        public DataTable getUserEmployees(string idUser)
        {
            // Base filter: enabled, not deleted, one fixed employee id left out, and
            // typeOfApproval 0, 3 or 4. Later fragments are appended starting with AND, so each
            // piece must end with a space.
            string sql = @"SELECT emp.idEmployees, emp.number, emp.name, dep.name as department, emp.idDepartment 
                FROM Employees as emp LEFT JOIN Department as dep ON dep.idDepartment = emp.idDepartment 
                WHERE emp.deletedAt IS NULL AND emp.enable = 1 AND emp.idEmployees <> '2f890c23-f934-4b95-ad6d-8a7cbda52b22' AND (emp.typeOfApproval = 0 OR emp.typeOfApproval = 3 OR emp.typeOfApproval = 4) ";

            // The user's roles, his employee id and his departments are all read through AuxTables
            // on this layer's connection string.
            AuxTables aux = new AuxTables(ConnectionString);
            DataSet dsUser = aux.GetUserRoles(idUser);
            string idEmployeeUser = aux.getIdEmployee(idUser);
            bool isAdmin = false;
            if (dsUser.Tables.Count > 0 && dsUser.Tables[0].Rows.Count > 0)
            {
                // Only the first role row decides; lowercasing lets an uppercase GUID from the
                // database still match the constant.
                isAdmin = dsUser.Tables[0].Rows[0]["idRoles"].ToString().ToLower() == AdministratorRole;
                // The only-data test runs before isAdmin is used, so a first role row with
                // onlyIsData = 1 limits the user to his own record even when it is the
                // administrator role.
                if (Convert.ToInt32(dsUser.Tables[0].Rows[0]["onlyIsData"]) == 1)
                {
                    return GetFromDBDataTable(sql + "AND emp.idEmployees = @idEmployees ORDER BY emp.number", 0, new SqlParameter("@idEmployees", idEmployeeUser));
                }
            }

            // Administrators get no extra filter. A user with no role rows has isAdmin still
            // false, so he falls through to the department rules.
            if (!isAdmin)
            {
                DataSet dsDepartment = aux.getUserDepartments(idUser);
                if (dsDepartment.Tables.Count > 0 && dsDepartment.Tables[0].Rows.Count > 0)
                {
                    // The department rows, the alias emp and the user's employee id are passed to
                    // Parameters.AddUserDepartmentsPermissions, which returns the extended query.
                    sql = Parameters.AddUserDepartmentsPermissions(sql, dsDepartment.Tables[0], "emp", idEmployeeUser, true);
                }
                else
                {
                    // Without departments the user sees his own record plus every employee whose
                    // active EmployeeSuperior row names him; both references use the single
                    // @idEmployees parameter.
                    sql += "AND (emp.idEmployees = @idEmployees OR emp.idEmployees IN (SELECT idEmployees FROM EmployeeSuperior WHERE deletedAt IS NULL AND idEmployeesSuperior = @idEmployees)) ";
                }
            }

            // @idEmployees is passed even when the administrator query does not reference it.
            return GetFromDBDataTable(sql + "ORDER BY emp.number", 0, new SqlParameter("@idEmployees", idEmployeeUser));
        }

        #endregion

        #region SAP integration

        /// <summary>
        /// The employee whose rhEmployeeNumber (the SAP personnel number) is rhNumber; decrypt decrypts the encrypted columns.
        /// </summary>
        public DataTable GetEmployeeFromRHNumber(string rhNumber, bool decrypt = false)
        {
            // The number is trimmed and a null becomes "", so surrounding spaces never prevent a
            // match. Callers in this file treat a null table as a failed query.
            DataTable dt = GetFromDBDataTable("SELECT * FROM [Employees] WHERE deletedAt IS NULL AND rhEmployeeNumber = @rhEmployeeNumber", 0,
                new SqlParameter("@rhEmployeeNumber", (rhNumber ?? "").Trim()));
            if (dt != null && decrypt)
                return decryptEmployees(dt);

            return dt;
        }

        /// <summary>
        /// Adds the employee of the SAP personnel number, or updates his name and company email; returns his id ("-1" on error).
        /// </summary>
        public string ImportEmployeeSAP(string rhNumber, string name, string companyEmail)
        {
            // rhNumber must not be null, since Trim is called on it. It is trimmed here so the
            // stored value matches the trimmed lookup below.
            rhNumber = rhNumber.Trim();
            // The email is stored encrypted with CryptorEngine; a null or empty email is stored as
            // "" without encryption.
            string email = string.IsNullOrEmpty(companyEmail) ? "" : CryptorEngine.Encrypt(companyEmail);
            // Read without decryption because only idEmployees is used.
            DataTable dt = GetEmployeeFromRHNumber(rhNumber);
            if (dt == null)
                return "-1";

            if (dt.Rows.Count > 0)
            {
                string idEmployee = dt.Rows[0]["idEmployees"].ToString();
                // Only the name, email and updatedAt change; number and rhEmployeeNumber keep
                // their values.
                int updated = ExecuteScalar("SET DATEFORMAT ymd UPDATE [Employees] SET name = @name, companyEmail = @companyEmail, updatedAt = @updatedAt WHERE idEmployees = @idEmployees",
                    new SqlParameter("@name", name), new SqlParameter("@companyEmail", email), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()),
                    new SqlParameter("@idEmployees", idEmployee));
                // A result of zero still returns the id; only a negative result counts as an
                // error.
                return updated < 0 ? "-1" : idEmployee;
            }

            int number;
            // TryParse leaves number at 0 for a non-numeric value, so "00123" gives 123 while
            // "A12" gives 0.
            int.TryParse(rhNumber, out number);
            string id = Guid.NewGuid().ToString();
            // New employees are enabled, marked imported, and get typeOfApproval 0, which is one
            // of the values getUserEmployees lists.
            int inserted = ExecuteScalar(@"SET DATEFORMAT ymd INSERT INTO [Employees] (idEmployees, number, name, companyEmail, rhEmployeeNumber, enable, typeOfApproval, imported, createdAt) 
                VALUES (@idEmployees, @number, @name, @companyEmail, @rhEmployeeNumber, 1, 0, 1, @createdAt)",
                new SqlParameter("@idEmployees", id), new SqlParameter("@number", number), new SqlParameter("@name", name), new SqlParameter("@companyEmail", email),
                new SqlParameter("@rhEmployeeNumber", rhNumber), new SqlParameter("@createdAt", Parameters.DateTimeNowToString()));
            if (inserted < 0)
            {
                Log.Error("Error adding SAP employee " + rhNumber + "!");
                return "-1";
            }

            return id;
        }

        /// <summary>
        /// Makes idSuperior the employee's only first-level superior.
        /// </summary>
        public int SetEmployeeSuperiorSAP(string idEmployee, string idSuperior)
        {
            // Every active level-1 row is retired first and its result is ignored, so repeated
            // calls leave one active first-level superior; rows of other levels are untouched.
            ExecuteScalar("SET DATEFORMAT ymd UPDATE EmployeeSuperior SET deletedAt = @now WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND level = 1",
                new SqlParameter("@now", Parameters.DateTimeNowToString()), new SqlParameter("@idEmployees", idEmployee));
            return ExecuteScalar("SET DATEFORMAT ymd INSERT INTO EmployeeSuperior (idEmployeeSuperior, idEmployees, idEmployeesSuperior, level, createdAt) VALUES (@id, @idEmployees, @idSuperior, 1, @now)",
                new SqlParameter("@id", Guid.NewGuid().ToString()), new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idSuperior", idSuperior),
                new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        /// <summary>
        /// Adds the schedule of the SAP code or updates it; its break, when given, replaces the schedule's breaks.
        /// The hours are times of day on 1800-01-01; a new schedule has no tolerances and its day changes at midnight. Returns the schedule's id ("-1" on error).
        /// </summary>
        public string ImportScheduleSAP(string code, string name, DateTime workHours, DateTime entryHour, DateTime exitHour, DateTime? breakEntry, DateTime? breakExit, DateTime? breakDuration)
        {
            DataTable dt = GetScheduleByCodeSAP(code);
            if (dt == null)
                return "-1";

            // An existing schedule keeps its id, and the same id is used below for its breaks.
            string idSchedule = dt.Rows.Count > 0 ? dt.Rows[0]["idSchedules"].ToString() : Guid.NewGuid().ToString();
            // The update leaves code and the tolerance columns as they are. The insert sets the
            // entry and exit windows, hourToChangeDay and notDiscountBreakIfWorkLessThan to the
            // zero time and isento to 0. Both statements get the full parameter set, and the
            // UPDATE simply does not use some of it.
            string sql = dt.Rows.Count > 0
                ? @"SET DATEFORMAT ymd UPDATE Schedules SET name = @name, minWorkHours = @minWorkHours, entryHour = @entryHour, exitHour = @exitHour, updatedAt = @now WHERE idSchedules = @idSchedules"
                : @"SET DATEFORMAT ymd INSERT INTO Schedules (idSchedules, name, code, entryHour, exitHour, startEntryHour, stopEntryHour, startExitHour, stopExitHour, minWorkHours, 
                    hourToChangeDay, notDiscountBreakIfWorkLessThan, isento, createdAt) 
                    VALUES (@idSchedules, @name, @code, @entryHour, @exitHour, @zero, @zero, @zero, @zero, @minWorkHours, @zero, @zero, 0, @now)";
            // Midnight on 1800-01-01 is the base date of the stored times of day, so it stands for
            // 00:00.
            string zero = Parameters.DateTimeToString(new DateTime(1800, 1, 1));
            if (ExecuteScalar(sql, new SqlParameter("@idSchedules", idSchedule), new SqlParameter("@name", name), new SqlParameter("@code", code),
                new SqlParameter("@entryHour", Parameters.DateTimeToString(entryHour)), new SqlParameter("@exitHour", Parameters.DateTimeToString(exitHour)),
                new SqlParameter("@minWorkHours", Parameters.DateTimeToString(workHours)), new SqlParameter("@zero", zero), new SqlParameter("@now", Parameters.DateTimeNowToString())) < 0)
            {
                Log.Error("Error importing SAP schedule " + code + "!");
                return "-1";
            }

            // Breaks are replaced only when breakEntry is given; otherwise the schedule's current
            // breaks stay. breakExit and breakDuration must then have values, because .Value
            // throws InvalidOperationException on an empty nullable. The results of both
            // statements are not checked.
            if (breakEntry.HasValue)
            {
                ExecuteScalar("SET DATEFORMAT ymd UPDATE SchedulesBreaks SET deletedAt = @now WHERE deletedAt IS NULL AND idSchedules = @idSchedules",
                    new SqlParameter("@now", Parameters.DateTimeNowToString()), new SqlParameter("@idSchedules", idSchedule));
                ExecuteScalar(@"SET DATEFORMAT ymd INSERT INTO SchedulesBreaks (idSchedulesBreaks, idSchedules, entryHour, exitHour, duration, startEntryHour, stopEntryHour, startExitHour, stopExitHour, createdAt) 
                    VALUES (@id, @idSchedules, @entryHour, @exitHour, @duration, @zero, @zero, @zero, @zero, @now)",
                    new SqlParameter("@id", Guid.NewGuid().ToString()), new SqlParameter("@idSchedules", idSchedule), new SqlParameter("@entryHour", Parameters.DateTimeToString(breakEntry.Value)),
                    new SqlParameter("@exitHour", Parameters.DateTimeToString(breakExit.Value)), new SqlParameter("@duration", Parameters.DateTimeToString(breakDuration.Value)),
                    new SqlParameter("@zero", zero), new SqlParameter("@now", Parameters.DateTimeNowToString()));
            }

            return idSchedule;
        }

        /// <summary>
        /// The schedule whose SAP code is code.
        /// </summary>
        public DataTable GetScheduleByCodeSAP(string code)
        {
            // The code must match exactly. Callers treat a null table as an error and zero rows as
            // a new schedule.
            return GetFromDBDataTable("SELECT * FROM Schedules WHERE deletedAt IS NULL AND code = @code", 0, new SqlParameter("@code", code));
        }

        /// <summary>
        /// The scale (ScalesServices) whose code is code.
        /// </summary>
        public DataTable GetScaleByCodeSAP(string code)
        {
            // Same contract as GetScheduleByCodeSAP, with id_ScalesServices as the key column.
            return GetFromDBDataTable("SELECT * FROM ScalesServices WHERE deletedAt IS NULL AND code = @code", 0, new SqlParameter("@code", code));
        }

        /// <summary>
        /// Adds the scale of the SAP code or renames it, and sets its week: idSchedulesByWeekDay holds the schedule of each day
        /// from Monday to Sunday ("" for a day off). Returns the scale's id ("-1" on error).
        /// </summary>
        public string ImportScaleSAP(string code, string name, string[] idSchedulesByWeekDay)
        {
            DataTable dt = GetScaleByCodeSAP(code);
            if (dt == null)
                return "-1";

            // Existing scales keep their id_ScalesServices; a new one gets a fresh GUID.
            string idScale = dt.Rows.Count > 0 ? dt.Rows[0]["id_ScalesServices"].ToString() : Guid.NewGuid().ToString();
            string sql = dt.Rows.Count > 0
                ? "SET DATEFORMAT ymd UPDATE ScalesServices SET name = @name, updatedAt = @now WHERE id_ScalesServices = @idScale"
                : "SET DATEFORMAT ymd INSERT INTO ScalesServices (id_ScalesServices, name, code, unitary, createdAt) VALUES (@idScale, @name, @code, 0, @now)";
            if (ExecuteScalar(sql, new SqlParameter("@idScale", idScale), new SqlParameter("@name", name), new SqlParameter("@code", code),
                new SqlParameter("@now", Parameters.DateTimeNowToString())) < 0)
            {
                Log.Error("Error importing SAP scale " + code + "!");
                return "-1";
            }

            // The whole week is retired before being rebuilt, so a schedule missing from the new
            // week leaves no active row.
            ExecuteScalar("SET DATEFORMAT ymd UPDATE ScalesServicesSchedules SET deletedAt = @now WHERE deletedAt IS NULL AND id_ScalesServices = @idScale",
                new SqlParameter("@now", Parameters.DateTimeNowToString()), new SqlParameter("@idScale", idScale));

            // The column names are listed in the same Monday-to-Sunday order as
            // idSchedulesByWeekDay, so index day maps to the column of that day.
            string[] weekDays = { "seg", "ter", "qua", "qui", "sex", "sab", "dom" };
            // The HashSet gives one row per distinct schedule, flagged on every day it covers.
            // Example: {A,A,A,A,A,B,""} yields row A with seg through sex true and sab, dom false,
            // and row B with only sab true; "" is skipped. The array needs at least seven entries
            // or the indexing throws.
            foreach (string idSchedule in new System.Collections.Generic.HashSet<string>(idSchedulesByWeekDay))
            {
                if (idSchedule == "")
                    continue;

                // Seven day flags, then idScale, idSchedules and now: ten parameters in all.
                SqlParameter[] parameters = new SqlParameter[10];
                for (int day = 0; day < 7; day++)
                {
                    // The boolean is true only for the days that hold this schedule.
                    parameters[day] = new SqlParameter("@" + weekDays[day], idSchedulesByWeekDay[day] == idSchedule);
                }
                parameters[7] = new SqlParameter("@idScale", idScale);
                parameters[8] = new SqlParameter("@idSchedules", idSchedule);
                parameters[9] = new SqlParameter("@now", Parameters.DateTimeNowToString());
                // NEWID() creates the row's id on the server, so no GUID is built in C#.
                ExecuteScalar(@"SET DATEFORMAT ymd INSERT INTO ScalesServicesSchedules (idScalesServicesSchedules, id_ScalesServices, idSchedules, seg, ter, qua, qui, sex, sab, dom, createdAt) 
                    VALUES (NEWID(), @idScale, @idSchedules, @seg, @ter, @qua, @qui, @sex, @sab, @dom, @now)", parameters);
            }

            return idScale;
        }

        /// <summary>
        /// The scale's week: idSchedules and the day flags (seg ... dom) of each of its schedules.
        /// </summary>
        public DataTable GetScaleWeekSchedulesSAP(string idScale)
        {
            // Returns the rows written by ImportScaleSAP: one per schedule with its day flags.
            return GetFromDBDataTable("SELECT idSchedules, seg, ter, qua, qui, sex, sab, dom FROM ScalesServicesSchedules WHERE deletedAt IS NULL AND id_ScalesServices = @idScale", 0,
                new SqlParameter("@idScale", idScale));
        }

        /// <summary>
        /// Gives the employee the scale from startDate to endDate (EmployeesScalesServices) and replaces his days (Scale) of that period
        /// with days: one row per day holding the date and the idSchedules of the day ("" for a day off).
        /// </summary>
        public int SetEmployeeScaleSAP(string idEmployee, string idScale, DateTime startDate, DateTime endDate, DataTable days)
        {
            // One timestamp serves every row of the call, so the inserts and the retirements share
            // the same time.
            string now = Parameters.DateTimeNowToString();
            // A new period is always inserted with percentage 100; earlier periods of the employee
            // are left as they are.
            if (ExecuteScalar(@"SET DATEFORMAT ymd INSERT INTO EmployeesScalesServices (idEmployeesScalesServices, idEmployees, id_ScalesServices, percentage, startDate, endDate, createdAt) 
                VALUES (@id, @idEmployees, @idScale, 100, @startDate, @endDate, @now)",
                new SqlParameter("@id", Guid.NewGuid().ToString()), new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idScale", idScale),
                new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)), new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)), new SqlParameter("@now", now)) < 0)
            {
                Log.Error("Error setting the SAP scale of employee " + idEmployee + "!");
                return -1;
            }

            // With no days the period is still recorded and the employee's Scale rows are left
            // untouched.
            if (days.Rows.Count == 0)
                return 0;

            // The first and last rows bound the range, so days must be ordered by date.
            DateTime first = Convert.ToDateTime(days.Rows[0]["date"]);
            DateTime last = Convert.ToDateTime(days.Rows[days.Rows.Count - 1]["date"]);
            // The range runs from midnight of the first day to 23:59:59 of the last. For example,
            // a last row on the 10th ends the range at 23:59:59 on the 10th, so rows carrying a
            // time that day are also retired.
            ExecuteScalar("SET DATEFORMAT ymd UPDATE Scale SET deletedAt = @now WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND date BETWEEN @startDate AND @endDate",
                new SqlParameter("@now", now), new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(first.Date)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(last.Date.AddDays(1).AddSeconds(-1))));

            foreach (DataRow day in days.Rows)
            {
                // A day off adds no row, but its old row was already retired above, so it ends up
                // empty.
                if (day["idSchedules"].ToString() == "")
                    continue;

                // The date is stored at midnight, matching the range used for retiring.
                ExecuteScalar("SET DATEFORMAT ymd INSERT INTO Scale (idScale, idEmployees, id_scalesServices, idSchedules, date, createdAt) VALUES (NEWID(), @idEmployees, @idScale, @idSchedules, @date, @now)",
                    new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idScale", idScale), new SqlParameter("@idSchedules", day["idSchedules"].ToString()),
                    new SqlParameter("@date", Parameters.DateTimeToString(Convert.ToDateTime(day["date"]).Date)), new SqlParameter("@now", now));
            }

            return 0;
        }

        /// <summary>
        /// The employee's scale periods for SAP (number = rhEmployeeNumber, name, code and name of the scale, startDate, endDate), oldest first.
        /// </summary>
        public DataTable GetEmployeeAllProfilesSAP(string idEmployee)
        {
            // The INNER JOIN on ScalesServices drops periods whose scale is deleted. The
            // employee's rhEmployeeNumber is returned under the name number.
            return GetFromDBDataTable(@"SELECT e.rhEmployeeNumber as number, e.name, ss.code, ss.name as scaleName, ess.startDate, ess.endDate 
                FROM EmployeesScalesServices as ess INNER JOIN Employees as e ON e.idEmployees = ess.idEmployees INNER JOIN ScalesServices as ss ON ss.id_ScalesServices = ess.id_ScalesServices 
                WHERE ess.deletedAt IS NULL AND ss.deletedAt IS NULL AND ess.idEmployees = @idEmployees ORDER BY ess.startDate", 0, new SqlParameter("@idEmployees", idEmployee));
        }

        /// <summary>
        /// The employee's schedule changes between startDate and endDate for SAP (number = rhEmployeeNumber, name, day, month, year,
        /// and the code and name of the schedules before and after), by date.
        /// </summary>
        public DataTable GetEmployeeSchedulesChangesSAP(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // Changes are stored as separate year, month and day columns, so both sides are folded
            // into one integer, year*10000 + month*100 + day, which sorts in calendar order. For
            // example, day 5 of month 3 of year 10 gives 100305. Times of day in startDate and
            // endDate are ignored, so both end days are included. The LEFT JOINs keep changes
            // whose schedule before or after is absent.
            return GetFromDBDataTable(@"SELECT e.rhEmployeeNumber as number, e.name, sc.[day], sc.[month], sc.[year], sb.code as codeBefore, sb.name as scheduleBefore, 
                sa.code as codeAfter, sa.name as scheduleAfter 
                FROM SchedulesChanges as sc INNER JOIN Employees as e ON e.idEmployees = sc.idEmployee LEFT JOIN Schedules as sb ON sb.idSchedules = sc.idScheduleBefore 
                LEFT JOIN Schedules as sa ON sa.idSchedules = sc.idScheduleAfter 
                WHERE sc.deletedAt IS NULL AND sc.idEmployee = @idEmployee AND sc.[year] * 10000 + sc.[month] * 100 + sc.[day] BETWEEN @startDay AND @endDay 
                ORDER BY sc.[year], sc.[month], sc.[day]", 0,
                new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDay", startDate.Year * 10000 + startDate.Month * 100 + startDate.Day),
                new SqlParameter("@endDay", endDate.Year * 10000 + endDate.Month * 100 + endDate.Day));
        }

        /// <summary>
        /// The department whose SAP code is code.
        /// </summary>
        public DataTable GetDepartmentByCodeSAP(string code)
        {
            // Same contract as GetScheduleByCodeSAP, for departments.
            return GetFromDBDataTable("SELECT * FROM Department WHERE deletedAt IS NULL AND code = @code", 0, new SqlParameter("@code", code));
        }

        /// <summary>
        /// Adds the department of the SAP code or renames it, under idFather ("" for none). Returns its id ("-1" on error).
        /// </summary>
        public string ImportDepartmentSAP(string code, string name, string idFather)
        {
            DataTable dt = GetDepartmentByCodeSAP(code);
            if (dt == null)
                return "-1";

            string idDepartment = dt.Rows.Count > 0 ? dt.Rows[0]["idDepartment"].ToString() : Guid.NewGuid().ToString();
            string sql = dt.Rows.Count > 0
                ? "SET DATEFORMAT ymd UPDATE Department SET name = @name, idFather = @idFather, updatedAt = @now WHERE idDepartment = @idDepartment"
                : "SET DATEFORMAT ymd INSERT INTO Department (idDepartment, code, name, idFather, createdAt) VALUES (@idDepartment, @code, @name, @idFather, @now)";
            // An empty idFather is stored as NULL, making a top-level department. The update also
            // re-parents an existing department.
            if (ExecuteScalar(sql, new SqlParameter("@idDepartment", idDepartment), new SqlParameter("@code", code), new SqlParameter("@name", name),
                new SqlParameter("@idFather", idFather == "" ? (object)DBNull.Value : idFather), new SqlParameter("@now", Parameters.DateTimeNowToString())) < 0)
            {
                Log.Error("Error importing SAP department " + code + "!");
                return "-1";
            }

            return idDepartment;
        }

        #endregion
    }
}
