/*
 * Builds SQL Server query text for employee absences and vacations and runs it: reads through
 * GetFromDB, writes through ExecuteScalar. Values are put into the SQL with string.Format or
 * concatenation. Text values pass through EscapeSqlLiteral and dates through
 * Parameters.DateTimeToString, and every query starts with SET DATEFORMAT ymd so the date literals
 * are read as year-month-day. Every inline read skips rows whose deletedAt is set. Reads return
 * null when GetFromDB gives null or a set with no tables; writes return 0, or the new id in
 * AddVacation. The user-based absence listing and the on-vacation lookup narrow their rows by the
 * caller's role and departments using the aux helpers.
 */
using System;
using System.Data;
using static time.track.utils.Shared;

namespace Data
{
    public partial class Employees : MainObject
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal without
        /// closing it early, e.g. a'b becomes a''b. Null stays null, and string.Format writes a
        /// null argument as empty text, so a null id ends up as ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the approved absences of one employee whose start falls in the day range and
        /// whose reason equals idReason. Each row is joined with its reason's display and counting
        /// flags, the employee and the department.
        /// </summary>
        public DataSet GetEmployeeDatePeriodAbsencesByReason(string idEmployee, DateTime startDate, DateTime endDate, string idReason)
        {
            // Widening to midnight of the first day and 23:59:59 of the last day makes the
            // inclusive BETWEEN cover both whole days. For example, a start at 14:30 becomes
            // 00:00:00 of that day, and an end at 09:00 becomes 23:59:59 of its day.
            DateTime first = new DateTime(startDate.Year, startDate.Month, startDate.Day, 00, 00, 00);
            DateTime last = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
            // Placeholder {0} appears twice, once for the absence link and once for the employee
            // row, so both joins use the same id. idReason is concatenated into the text before
            // string.Format runs, while the employee id and dates are filled in later through the
            // placeholders.
            string query = "SET DATEFORMAT ymd " +
                           "SELECT ea.idEmployee, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription, e.number, e.name as emplName, d.name as depName,a.hours, a.minutes, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation" +
                           ", r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff " +
                           "FROM EmployeeAbsences as ea, Absences as a, Reasons as r, Employees as e, Department as d " +
                           "WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences AND a.startDate BETWEEN '{1}' AND '{2}' AND a.reason = r.idReasons " +
                           "AND approved = 1 AND approvedBySuperior = 1 AND e.idEmployees = '{0}' AND e.idDepartment = d.idDepartment AND a.reason = '" + EscapeSqlLiteral(idReason) + "'";

            // The dates are formatted after the time of day has been set, so any time carried by
            // the caller's DateTime values is ignored.
            string result = string.Format(query, EscapeSqlLiteral(idEmployee), Parameters.DateTimeToString(first, false), Parameters.DateTimeToString(last, false));

            // The check tests only for tables, not rows, so a query that matches nothing still
            // returns a DataSet with one empty table. Callers must check Rows.Count themselves. No
            // log entry is written on failure here.
            DataSet items = GetFromDB(result);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;

            return null;
        }

        /// <summary>
        /// Same shape as the by-reason lookup but without the extra reason flags at the end of the
        /// column list. The reason is limited to three fixed reason identifiers that are written
        /// directly into the SQL.
        /// </summary>
        public DataSet GetEmployeeDatePeriodAbsencesUnjustified(string idEmployee, DateTime startDate, DateTime endDate)
        {
            DateTime first = new DateTime(startDate.Year, startDate.Month, startDate.Day, 00, 00, 00);
            DateTime last = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
            // The verbatim string contains real line breaks. That is fine for SQL, and the {0},
            // {1} and {2} placeholders still work because string.Format is applied afterwards.
            string query = @"SET DATEFORMAT ymd 
                SELECT ea.idEmployee, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription, e.number, e.name as emplName, d.name as depName,a.hours, a.minutes, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation
                FROM EmployeeAbsences as ea, Absences as a, Reasons as r, Employees as e, Department as d 
                WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences AND a.startDate BETWEEN '{1}' AND '{2}' AND a.reason = r.idReasons " +
                           "AND approved = 1 AND approvedBySuperior = 1 AND e.idEmployees = '{0}' AND e.idDepartment = d.idDepartment AND (a.reason = '64696ecc-4ffd-4e76-b646-67b947444cbb' OR a.reason = '64696ecc-4ffd-4e76-b646-67b947444cbc' OR a.reason = '64696ecc-4ffd-4e76-b646-67b947444cbd' )";

            string result = string.Format(query, EscapeSqlLiteral(idEmployee), Parameters.DateTimeToString(first, false), Parameters.DateTimeToString(last, false));

            DataSet items = GetFromDB(result);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;

            return null;
        }

        /// <summary>
        /// Lists all absences starting in the range, newest first, with reason, employee,
        /// department and photo columns. The rows are cut down to what idUser may see. A topResults
        /// of zero or less means no limit.
        /// </summary>
        public DataSet GetAllAbsencesWDetailsDates(DateTime startDate, DateTime endDate, string idUser, int topResults)
        {
            // all becomes true only when the user's first role row carries the fixed role
            // identifier checked below. In that case the department filter is skipped.
            bool all = false;
            string top_results = "";
            // For example, topResults = 50 puts TOP 50 right after SELECT through placeholder {2}.
            if (topResults > 0)
                top_results = string.Format("TOP {0}", topResults);
            // The WHERE clause ends with a join condition and no ORDER BY. This lets the
            // permission filters below be appended with AND, and the ORDER BY must be added only
            // after them.
            string query = string.Format(@"SET DATEFORMAT ymd 
            SELECT {2} Absences.idAbsences, startDate, endDate, numberDays, r.name as 'nameReason', 
            Absences.approved, Absences.approvedBySuperior, Absences.comments, e.name  as 'nameEmployee', 
            e.idEmployees as 'idEmployee',dp.idDepartment, dp.name as 'department', Absences.hours, Absences.minutes, Absences.justify, 
            r.backColor, r.textColor, r.idReasons, r.countAbsenteeism, r.discountFromExpectedHours, e.idEmployees, r.countToEffectiveHours, 
            r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, 
            r.textColorWhenMovements, r.alertsWhenMovements, e.photo as photoName, r.abbreviation, r.mandatoryAddJustificationDocument, 
            r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
            
            FROM Absences, reasons r, EmployeeAbsences as ea, Employees as e, Department as dp 
            
            WHERE Absences.deletedAt IS NULL AND ea.deletedAt IS NULL AND Absences.idAbsences = ea.idAbsences " +
                @"AND Absences.reason = r.idReasons AND ea.idEmployee = e.idEmployees 
            AND startDate BETWEEN '{0}' AND '{1}' AND dp.idDepartment = e.idDepartment 
            
             ", Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false), top_results);

            bool onlyEmp = false;
            // Only the first row of the first table of the user's roles is read. Any later role
            // rows have no effect on the filter.
            DataSet moduleuser = aux.GetUserRoles(idUser);
            if (moduleuser.Tables.Count != 0)
            {
                if (moduleuser.Tables[0].Rows.Count != 0)
                {
                    // onlyIsData = 1 limits the list to the employee linked to idUser. It also
                    // stops the department filter from being added, even if the role check below
                    // sets all.
                    if (Convert.ToInt32(moduleuser.Tables[0].Rows[0]["onlyIsData"]) == 1)
                    {
                        onlyEmp = true;
                        query += " AND e.idEmployees = '" + aux.getIdEmployee(idUser) + "' ";
                    }
                    if (moduleuser.Tables[0].Rows[0]["idRoles"].ToString().ToLower() == "d6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d")
                        all = true;
                }
            }

            // A user who is neither limited to their own data nor holds the fixed role gets the
            // department rules. Those rules apply to the departments linked to the user when there
            // are any; otherwise they apply to the user's own employee and the employees whose
            // listed superior is that employee.
            if (!all && !onlyEmp)
            {
                DataSet userDepartments = aux.getUserDepartments(idUser);
                if (userDepartments.Tables.Count != 0)
                {
                    string idEmployee = aux.getIdEmployee(idUser);
                    if (userDepartments.Tables[0].Rows.Count != 0)
                    {
                        // Parameters.AddUserDepartmentsPermissions takes the whole query and
                        // returns the rewritten text. Its result replaces query before ORDER BY is
                        // added.
                        query = Parameters.AddUserDepartmentsPermissions(query, userDepartments.Tables[0], "e", idEmployee, true, "");
                    }
                    else
                    {
                        // {0} is used twice, matching the user's own employee row and the superior
                        // column in EmployeeSuperior, whose soft-deleted links are skipped.
                        query += String.Format(" AND (e.idEmployees = '{0}' OR e.idEmployees IN (SELECT idEmployees FROM EmployeeSuperior WHERE deletedAt IS NULL AND idEmployeesSuperior = '{0}')) ", idEmployee);
                    }
                }
                else
                {
                    // A user-departments result with no tables ends the call with null and no
                    // query is run. Zero rows, by contrast, falls back to the
                    // self-and-subordinates filter above.
                    Log.Error("Error finding allowed departments for user: " + idUser + "!");
                    return null;
                }
            }


            // This must stay the last addition, since any text appended after ORDER BY would land
            // outside the WHERE clause.
            query += " ORDER BY startDate DESC";

            DataSet items = GetFromDB(query);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            // The full SQL is logged at info level before the error, so a failing query can be
            // found in the logs.
            Log.Info(query);
            Log.Error("Error getting absencesWDetails!");
            return null;
        }

        /// <summary>
        /// Overload with no user and no TOP: it returns every absence starting in the range, oldest
        /// first. It adds the reason code as codereason and leaves out the photo column. The dates
        /// are used as given, not widened to whole days.
        /// </summary>
        public DataSet GetAllAbsencesWDetailsDates(DateTime startDate, DateTime endDate)
        {
            string query = string.Format(@"SET DATEFORMAT ymd 
            SELECT Absences.idAbsences, startDate, endDate, numberDays, r.name as 'nameReason', 
            Absences.approved, Absences.approvedBySuperior, Absences.comments, e.name  as 'nameEmployee', 
            e.idEmployees as 'idEmployee',dp.idDepartment, dp.name as 'department', Absences.hours, Absences.minutes, Absences.justify, 
            r.backColor, r.textColor, r.idReasons, r.countAbsenteeism, r.discountFromExpectedHours, e.idEmployees, r.countToEffectiveHours, 
            r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, 
            r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.code as codereason, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
            
            FROM Absences, reasons r, EmployeeAbsences as ea, Employees as e, Department as dp 
            
            WHERE Absences.deletedAt IS NULL AND ea.deletedAt IS NULL AND Absences.idAbsences = ea.idAbsences " +
                                        @"AND Absences.reason = r.idReasons AND ea.idEmployee = e.idEmployees 
            AND startDate BETWEEN '{0}' AND '{1}' AND dp.idDepartment = e.idDepartment 
            
            ORDER BY startdate ASC ", Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));


            DataSet items = GetFromDB(query);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;

            Log.Info(query);
            Log.Error("Error getting absencesWDetails!");
            return null;
        }
        /// <summary>
        /// Returns every absence whose start date falls in the given year, oldest first, for all
        /// employees. year is compared with YEAR(startDate) as a quoted literal, which SQL Server
        /// converts to a number for the comparison.
        /// </summary>
        public DataSet GetAllAbsencesWDetailsYear(string year)
        {
            string query = String.Format(@"SET DATEFORMAT ymd 
            SELECT Absences.idAbsences, startDate, endDate, numberDays, r.name as 'nameReason', 
            Absences.approved, Absences.approvedBySuperior, Absences.comments, e.name  as 'nameEmployee', 
            e.idEmployees as 'idEmployee',dp.idDepartment, dp.name as 'department', Absences.hours, Absences.minutes, Absences.justify, 
            r.backColor, r.textColor, r.idReasons, r.countAbsenteeism, r.discountFromExpectedHours, e.idEmployees, r.countToEffectiveHours, 
            r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, 
            r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
            
            FROM Absences, reasons r, EmployeeAbsences as ea, Employees as e, Department as dp 
            
            WHERE Absences.deletedAt IS NULL AND ea.deletedAt IS NULL AND Absences.idAbsences = ea.idAbsences " +
                                        @"AND Absences.reason = r.idReasons AND ea.idEmployee = e.idEmployees 
            AND YEAR(startDate) = '{0}' AND dp.idDepartment = e.idDepartment 
            
            ORDER BY startdate ASC ", EscapeSqlLiteral(year));
        

            DataSet items = GetFromDB(query);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(query);
            Log.Error("Error getting absencesWDetails!");
            return null;
        }

        /// <summary>
        /// Same columns and ordering as the yearly list. deps is appended verbatim after AND, so
        /// the caller must pass a complete SQL condition written with the query's aliases, such as
        /// e or dp.
        /// </summary>
        public DataSet GetAllAbsencesWDetailsYearWithDepartments(string year, string deps)
        {
            string query = "SET DATEFORMAT ymd SELECT Absences.idAbsences, startDate, endDate, numberDays, r.name as 'nameReason', Absences.approved, Absences.approvedBySuperior, Absences.comments, e.name ";
            query += "as 'nameEmployee', e.idEmployees as 'idEmployee',dp.idDepartment, dp.name as 'department', Absences.hours, Absences.minutes, Absences.justify, r.backColor, r.textColor, r.idReasons, r.countAbsenteeism, r.discountFromExpectedHours, e.idEmployees, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff ";
            query += "FROM Absences, reasons r, EmployeeAbsences as ea, Employees as e, Department as dp ";
            query += "WHERE Absences.deletedAt IS NULL AND ea.deletedAt IS NULL AND Absences.idAbsences = ea.idAbsences AND Absences.reason = r.idReasons AND ea.idEmployee = e.idEmployees AND YEAR(startDate) = '" + EscapeSqlLiteral(year) + "' ";
            query += "AND dp.idDepartment = e.idDepartment AND " + deps + " ORDER BY startdate ASC";

            DataSet items = GetFromDB(query);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(query);
            Log.Error("Error getting absencesWDetails!");
            return null;
        }


        /// <summary>
        /// Runs the class's fixed query for all absences with details, with no date or user filter.
        /// On failure it logs that query text.
        /// </summary>
        public DataSet GetAllAbsencesWDetails()
        {
            DataSet items = GetFromDB(Employees.SQL_GET_ALL_AbsencesWDetails);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(Employees.SQL_GET_ALL_AbsencesWDetails);
            Log.Error("Error getting absencesWDetails!");
            return null;
        }

        /// <summary>
        /// With all = false only requests approved both ways are returned. With all = true every
        /// non-deleted request of the employee is returned, whatever its approval state.
        /// </summary>
        public DataSet GetEmployeeVacations(string idEmployee, bool all = false)
        {
            string typeOfRequest = all ? "" : "AND approved = 1 AND approvedBySuperior = 1";
            string result = string.Format("SET DATEFORMAT ymd " +
                "SELECT Vacations.idVacations, startDate, endDate, observations, approved, approvedBySuperior, e.number, e.name, e.idEmployees, [numberDays] " +
                "FROM Vacations, EmployeeVacations as ev, Employees as e " +
                "WHERE Vacations.deletedAt IS NULL AND ev.deletedAt IS NULL AND ev.idEmployees = '{0}' AND ev.idVacations = Vacations.idVacations AND e.idEmployees = '{0}' {1} ", EscapeSqlLiteral(idEmployee), typeOfRequest);

            DataSet items = GetFromDB(result);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(result);
            Log.Error("Error getting employee(" + idEmployee + ") vacations!");
            return null;
        }

        /// <summary>
        /// Returns approved vacations that lie wholly inside the day range, for the listed
        /// employees or for all employees when the list is null or empty. The first table is passed
        /// through decryptEmployees, so the return type is a DataTable and not a DataSet.
        /// </summary>
        public DataTable getEmployeeVacationsByPeriodAndListEmployees(string listEmployee, DateTime start, DateTime stop)
        {
            // listEmployee is placed inside IN (...) as given, so it must already be a
            // comma-separated list of quoted ids.
            string emptext = string.IsNullOrEmpty(listEmployee) ? "" : " AND ev.idEmployees in (" + listEmployee + ")";
            // Both startDate and endDate must fall inside the range. A vacation that starts before
            // the range and ends inside it is left out.
            string result = string.Format("SET DATEFORMAT ymd " +
                @"SELECT Vacations.idVacations, startDate, endDate, observations, approved,  approvedBySuperior, e.number, e.name, e.idEmployees, [numberDays], e.rhEmployeeNumber, e.professionalSituation, e.numberProfessionalSituation
                FROM Vacations, EmployeeVacations as ev, Employees as e 
                WHERE Vacations.deletedAt IS NULL AND ev.deletedAt IS NULL AND ev.idVacations = Vacations.idVacations AND e.idEmployees = ev.idEmployees AND approved = 1 AND approvedBySuperior = 1 
                AND startDate BETWEEN '{1}' AND '{2}' AND endDate BETWEEN '{1}' AND '{2}' {0}", emptext,
                Parameters.DateTimeToString(new DateTime(start.Year, start.Month, start.Day, 00, 00, 00), false), Parameters.DateTimeToString(new DateTime(stop.Year, stop.Month, stop.Day, 23, 59, 59), false));

            DataSet items = GetFromDB(result);
            if (items != null)
                if (items.Tables.Count > 0)
                    return decryptEmployees(items.Tables[0]);
            Log.Info(result);
            Log.Error("Error getting employee(" + listEmployee + ") vacations!");

            return null;
        }

        /// <summary>
        /// Same whole-range rule as above, limited to one employee, with the rows returned as the
        /// raw DataSet.
        /// </summary>
        public DataSet getEmployeeVacationsByPeriod(string idEmployee, DateTime start, DateTime stop)
        {
            string result = string.Format("SET DATEFORMAT ymd " +
                "SELECT Vacations.idVacations, startDate, endDate, observations, approved,  approvedBySuperior, e.number, e.name, e.idEmployees, [numberDays], e.rhEmployeeNumber " +
                "FROM Vacations, EmployeeVacations as ev, Employees as e " +
                "WHERE Vacations.deletedAt IS NULL AND ev.deletedAt IS NULL AND ev.idEmployees = '{0}' AND ev.idVacations = Vacations.idVacations AND e.idEmployees = '{0}' " +
                "AND approved = 1 AND approvedBySuperior = 1 AND startDate BETWEEN '{1}' AND '{2}' AND endDate BETWEEN '{1}' AND '{2}'", EscapeSqlLiteral(idEmployee),
                Parameters.DateTimeToString(new DateTime(start.Year, start.Month, start.Day, 00, 00, 00), false), Parameters.DateTimeToString(new DateTime(stop.Year, stop.Month, stop.Day, 23, 59, 59), false));

            DataSet items = GetFromDB(result);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(result);
            Log.Error("Error getting employee(" + idEmployee + ") vacations!");
            return null;
        }

        /// <summary>
        /// Same whole-range rule as above, for every employee whose current department is
        /// idDepartment.
        /// </summary>
        public DataSet getEmployeeVacationsByPeriodAll(DateTime start, DateTime stop, string idDepartment)
        {
            string result = string.Format("SET DATEFORMAT ymd " +
                "SELECT Vacations.idVacations, startDate, endDate, observations, approved,  approvedBySuperior, e.number, e.name, e.idEmployees, [numberDays], e.rhEmployeeNumber " +
                "FROM Vacations, EmployeeVacations as ev, Employees as e " +
                "WHERE Vacations.deletedAt IS NULL AND ev.deletedAt IS NULL AND ev.idVacations = Vacations.idVacations AND e.idEmployees = ev.idEmployees AND e.idDepartment = '{0}' " +
                "AND approved = 1 AND approvedBySuperior = 1 AND startDate BETWEEN '{1}' AND '{2}' AND endDate BETWEEN '{1}' AND '{2}'", EscapeSqlLiteral(idDepartment),
                Parameters.DateTimeToString(new DateTime(start.Year, start.Month, start.Day, 00, 00, 00), false), Parameters.DateTimeToString(new DateTime(stop.Year, stop.Month, stop.Day, 23, 59, 59), false));


            DataSet items = GetFromDB(result);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(result);
            Log.Error("Error getting employee with idDepartment:(" + idDepartment + ") vacations!");
            return null;
        }

        /// <summary>
        /// Fills the class's to-approve template with the employee id ({0}) and the day range
        /// widened to midnight and 23:59:59 ({1} and {2}).
        /// </summary>
        public DataSet getEmployeeVacationsByPeriodToApprove(string idEmployee, DateTime start, DateTime stop)
        {
            string result = string.Format(Employees.SQL_GET_Employee_VacationsByPeriodToApprove, EscapeSqlLiteral(idEmployee),
                Parameters.DateTimeToString(new DateTime(start.Year, start.Month, start.Day, 0, 0, 0), false),
                Parameters.DateTimeToString(new DateTime(stop.Year, stop.Month, stop.Day, 23, 59, 59), false));

            DataSet items = GetFromDB(result);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(result);
            Log.Error("Error getting employee(" + idEmployee + ") vacations!");
            return null;
        }

        /// <summary>
        /// Returns one employee's approved vacations lying wholly in the range, with department
        /// name and description, ordered by start date.
        /// </summary>
        public DataSet getEmployeeVacationsByPeriodToPrimavera(string idEmployee, DateTime start, DateTime stop)
        {
            // v.approved = 'true' is compared against the approval column, and SQL Server converts
            // the string 'true' to 1 when the column is a bit.
            string q = @"SET DATEFORMAT ymd 
                SELECT ev.idEmployees, v.idVacations , v.startDate, v.endDate, v.numberDays, v.observations, 
                e.number, e.name as emplName, d.name as depName, 
                d.description as depDescription, e.rhEmployeeNumber

                FROM EmployeeVacations as ev, Vacations as v, Employees as e, Department as d

                WHERE ev.deletedAt IS NULL AND v.deletedAt IS NULL AND ev.idEmployees = '{0}' AND ev.idVacations = v.idVacations AND v.approved = 'true' AND v.approvedBySuperior = 1
                AND e.idEmployees = '{0}' AND e.idDepartment = d.idDepartment
                AND v.startDate BETWEEN '{1}' AND '{2}' AND v.endDate BETWEEN '{1}' AND '{2}'

                ORDER BY v.startDate";
            
            // Unlike the other period lookups, start and stop are formatted as passed, with no
            // widening to whole days. The times the caller supplies therefore set the exact
            // bounds.
            string result = string.Format(q, EscapeSqlLiteral(idEmployee), Parameters.DateTimeToString(start, false), Parameters.DateTimeToString(stop, false));

            DataSet items = GetFromDB(result);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(result);
            Log.Error("Error getting employee(" + idEmployee + ") vacations to primavera!");
            return null;
        }

        /// <summary>
        /// The only method in this file with a try/catch. A failure in formatting or in GetFromDB
        /// is logged, and the method returns null instead of throwing.
        /// </summary>
        public DataSet GetEmployeeMonthVacations(string idEmployee, int year, int month)
        {
            try
            {
                // Fills the month template with the employee id ({0}), year ({1}) and month ({2}).
                // year and month are ints, so they are written as plain numbers.
                string result = string.Format(Employees.SQL_GET_Employee_Month_Vacations, EscapeSqlLiteral(idEmployee), year, month);
                DataSet items = GetFromDB(result);
                if (items != null)
                    if (items.Tables.Count > 0)
                        return items;
                Log.Info(result);
                Log.Error("Error getting employee(" + idEmployee + ") month vacations!");
            }
            catch (Exception e)
            {
                Log.Error("", e);
            }
            return null;
        }

        /// <summary>
        /// Adds one link row between an employee and a vacation under a newly generated id. The id
        /// returned by AddVacation can be passed as idVacations. The method returns 0 whatever the
        /// insert does.
        /// </summary>
        public int AddEmployeeVacations(string idEmployee, string idVacations)
        {
            string id = Guid.NewGuid().ToString();
            string query = string.Format("SET DATEFORMAT ymd " +
                "INSERT INTO EmployeeVacations (idEmployeeVacations, idEmployees, idVacations, createdAt) " +
                "Values('{0}', '{1}', '{2}', '{3}')", id, EscapeSqlLiteral(idEmployee), EscapeSqlLiteral(idVacations), Parameters.DateTimeNowToString());
            // The value returned by ExecuteScalar is thrown away, so a failed insert cannot be
            // told apart from a successful one by the return value.
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Fills the class's delete template with the employee id, the vacation id and the current
        /// time, in that order, and returns 0 whatever the outcome.
        /// </summary>
        public int DelEmployeeVacations(string idEmployee, string idVacations)
        {
            string result = string.Format(Employees.SQL_DEL_Employee_Vacations, EscapeSqlLiteral(idEmployee), EscapeSqlLiteral(idVacations), Parameters.DateTimeNowToString());
            ExecuteScalar(result, false, false);
            return 0;
        }

        /// <summary>
        /// Returns one idEmployees row for each approved vacation overlapping the given day, for
        /// enabled employees whose typeOfApproval is 0, 3 or 4. The rows are narrowed by the
        /// caller's role and departments.
        /// </summary>
        public DataSet GetEmployeesOnVacationsFromDate(DateTime date, string idUser)
        {
            bool all = false;
            DataSet moduleuser = aux.GetUserRoles(idUser);
            if (moduleuser.Tables.Count != 0)
            {
                if (moduleuser.Tables[0].Rows.Count != 0)
                {
                    // This uses the same fixed role check as the absence listing, but no
                    // onlyIsData check is made here.
                    if (moduleuser.Tables[0].Rows[0]["idRoles"].ToString().ToLower() == "d6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d")
                        all = true;
                }
            }

            // The overlap test below is start <= 23:59:59 of the day and end >= 00:00:00 of the
            // day. It matches any vacation touching the day, including ones that begin earlier or
            // end later.
            DateTime a = new DateTime(date.Year, date.Month, date.Day, 00, 00, 00);
            DateTime b = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
            // Placeholders {1} and {0} are swapped in the text on purpose: {0} is the start of day
            // (a) and {1} is the end of day (b). There is no DISTINCT, so an employee with two
            // overlapping vacations appears twice.
            string query = string.Format("SET DATEFORMAT ymd " +
                "SELECT ev.idEmployees FROM EmployeeVacations as ev, Vacations as v, Employees as e WHERE ev.deletedAt IS NULL AND v.deletedAt IS NULL AND ev.idVacations =" +
                "v.idVacations AND v.startDate <= '{1}' AND v.endDate >= '{0}' AND v.approved  = 1 AND approvedBySuperior = 1 AND e.idEmployees = ev.idEmployees AND e.enable = 1 AND (typeOfApproval = 0 OR typeOfApproval = 3 OR typeOfApproval = 4) ", Parameters.DateTimeToString(a, false),
                Parameters.DateTimeToString(b, false));
            // The department rules are the same as in the absence listing: departments linked to
            // the user, else self and subordinates, else log and return null.
            if (!all)
            {
                DataSet userDepartments = aux.getUserDepartments(idUser);
                if (userDepartments.Tables.Count != 0 )
                {
                    string idEmployee = aux.getIdEmployee(idUser);
                    if (userDepartments.Tables[0].Rows.Count != 0)
                    {
                        query = Parameters.AddUserDepartmentsPermissions(query, userDepartments.Tables[0], "e", idEmployee, true, "");
                    }
                    else
                    {
                        query += String.Format(" AND (e.idEmployees = '{0}' OR e.idEmployees IN (SELECT idEmployees FROM EmployeeSuperior WHERE deletedAt IS NULL AND idEmployeesSuperior = '{0}')) ", idEmployee);
                    }
                }
                else
                {
                    Log.Error("Error finding allowed departments for user: " + idUser + "!");
                    return null;
                }
            }
            DataSet items = GetFromDB(query);

            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(query);
            Log.Error("Error GetEmployeesOnVacationsFromDate!");
            return null;
        }

        /// <summary>
        /// Returns every non-deleted vacation, approved or not, without employee columns.
        /// </summary>
        public DataSet GetAllVacations()
        {
            string query = "SET DATEFORMAT ymd " +
                "SELECT [idVacations], [startDate], [endDate], [observations], [approved], [numberDays] FROM Vacations WHERE deletedAt IS NULL ";

            DataSet items = GetFromDB(query);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(query);
            Log.Error("Error getting all vacations!");
            return null;
        }

        /// <summary>
        /// Returns only vacations approved by both approved and approvedBySuperior, across all
        /// employees.
        /// </summary>
        public DataSet GetAllVacationsApproved()
        {
            string query = "SET DATEFORMAT ymd " +
                "SELECT [idVacations], [startDate], [endDate], [numberDays], [observations], [approved], approvedBySuperior FROM Vacations " +
                " WHERE deletedAt IS NULL AND approved = 1 AND approvedBySuperior = 1 ";

            DataSet items = GetFromDB(query);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(query);
            Log.Error("Error getting all vacations approved!");
            return null;
        }

        /// <summary>
        /// A vacation that exists but is not fully approved yields an empty table, not null.
        /// </summary>
        public DataSet GetVacationsApproved(string idVacations)
        {
            string query = "SET DATEFORMAT ymd " +
                "SELECT [idVacations], [startDate], [endDate], [numberDays], [observations], [approved], approvedBySuperior FROM Vacations " +
                " WHERE deletedAt IS NULL AND idVacations = '{0}' AND approved = 1 AND approvedBySuperior = 1 ";
            string result = string.Format(query, EscapeSqlLiteral(idVacations));
            DataSet items = GetFromDB(result);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(result);
            Log.Error("Error getting vacation detail!");
            return null;
        }

        /// <summary>
        /// Returns one employee's vacations that start or end in the given month, oldest first. A
        /// vacation that starts before the month and ends after it matches neither test and is left
        /// out; for example, one from January to March is not returned for February.
        /// </summary>
        public DataSet GetEmployeeAllMonthVacations(string idEmployee, int year, int month, bool onlyApproved)
        {
            // This local string aux hides the class's aux member for the rest of the method. The
            // aux helper calls used elsewhere are therefore not reachable here under that name.
            string aux = "";
            // ToLower is called before anything else, so a null idEmployee throws here.
            // Lowercasing makes the id text match the form the SQL compares against.
            idEmployee = idEmployee.ToLower();
            // onlyApproved adds only v.approved = 1. Superior approval is not checked, and when
            // the flag is false every approval state is returned.
            if (onlyApproved)
                aux = "AND v.approved = 1";
            string result = string.Format("SET DATEFORMAT ymd " +
                @"SELECT v.idVacations, v.startDate, v.endDate, v.approved, v.approvedBySuperior, [numberDays] 
            FROM Vacations as v, EmployeeVacations as ev  
            WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL 
            AND ev.idEmployees = '{0}' AND ev.idVacations = v.idVacations 
            AND ((DATEPART(year,v.startdate) = '{1}' AND DATEPART(month,startdate) = '{2}') OR (DATEPART(year,v.endDate) = '{1}' AND DATEPART(month,endDate) = '{2}')) 
            {3} 
            ORDER BY v.startDate ASC", EscapeSqlLiteral(idEmployee), year, month, aux);

            DataSet items = GetFromDB(result);
            if (items != null)
                if (items.Tables.Count > 0)
                    return items;
            Log.Info(result);
            Log.Error("Error getting vacation detail!");
            return null;
        }

        /// <summary>
        /// Inserts a new Vacations row under a generated GUID and returns that id, so the caller
        /// can then link it to an employee.
        /// </summary>
        public string AddVacation(DateTime start, DateTime end, double numbDays, string comm, bool approved, string vacationsType, bool approvedBySuperior)
        {
            string id = Guid.NewGuid().ToString();
            // numbDays.ToString() follows the current culture, and the comma-to-dot Replace keeps
            // the SQL number valid where the decimal separator is a comma, e.g. 1,5 becomes 1.5.
            // Each value is written as a quoted literal.
            string query = string.Format("SET DATEFORMAT ymd " +
                "INSERT INTO Vacations (idVacations, startDate, endDate, observations, approved, numberDays, typeVacation, createdAt, approvedBySuperior) " +
                "Values('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}')", id, Parameters.DateTimeToString(start, false),
                Parameters.DateTimeToString(end, false), EscapeSqlLiteral(comm), Parameters.BoolToInt(approved), numbDays.ToString().Replace(',', '.'), EscapeSqlLiteral(vacationsType), Parameters.DateTimeNowToString(), Parameters.BoolToInt(approvedBySuperior));
            ExecuteScalar(query, false, false);
            return id;
        }

        /// <summary>
        /// The arguments must match the update template's placeholders in order: start {0}, end
        /// {1}, observations {2}, approved {3}, days {4}, vacation id {5}, type {6}, update time
        /// {7}.
        /// </summary>
        public int UpdateVacations(string idVacations, DateTime startDate, DateTime endDate, double numDays, string obs, bool approved, string idTypeVac)
        {
            string query = string.Format(SQL_UPDATE_Vacations, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false), EscapeSqlLiteral(obs), Parameters.BoolToInt(approved), numDays.ToString().Replace(',', '.'),
                EscapeSqlLiteral(idVacations), EscapeSqlLiteral(idTypeVac), Parameters.DateTimeNowToString());
            // For exactly 0.5 days, any text numberDays = '0,5' in the filled template is
            // rewritten with a dot.
            if (numDays == 0.5)
                query = query.Replace("numberDays = '0,5'", "numberDays = '0.5'");
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Changes only observations, approved and updatedAt. approvedBySuperior and the dates are
        /// left as they were.
        /// </summary>
        public int UpdateVacationsApproved(string idVacations, string observations, bool approved)
        {
            string query = string.Format("SET DATEFORMAT ymd UPDATE [Vacations] SET observations = '{0}', approved = '{1}', updatedAt = '{2}' WHERE idVacations = '{3}'", EscapeSqlLiteral(observations), Parameters.BoolToInt(approved), Parameters.DateTimeNowToString(), EscapeSqlLiteral(idVacations));

            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Fills the class's delete template with the vacation id and the current time, and returns
        /// 0 whatever the outcome.
        /// </summary>
        public int DelVacations(string idVacations)
        {
            string result = string.Format(Employees.SQL_DEL_Vacations, EscapeSqlLiteral(idVacations), Parameters.DateTimeNowToString());
            ExecuteScalar(result, false, false);
            return 0;
        }

        /// <summary>
        /// Fills the delete-with-justification template in the order id, current time,
        /// justification. The justification is escaped like every other text value.
        /// </summary>
        public int DeleteVacationsWithJustification(string idVacations, string justification)
        {
            string result = string.Format(Employees.SQL_DEL_VacationsWithJustification, EscapeSqlLiteral(idVacations), Parameters.DateTimeNowToString(), EscapeSqlLiteral(justification));
            ExecuteScalar(result, false, false);
            return 0;
        }

    }
}
