/*
 * Runs SQL Server text queries for employee absences through the base class's GetFromDB and
 * ExecuteScalar. Read methods join EmployeeAbsences, Absences and Reasons, and sometimes Employees
 * and Department, using join conditions in the WHERE clause. They skip rows whose deletedAt is
 * set, filter by a date window and approval flags, and return the raw DataSet or null. Write
 * methods resolve a reason id, stamp the current time through Parameters, and run an INSERT or
 * UPDATE. Most string arguments go through EscapeSqlValue before being placed inside quotes, and
 * the inline statements start with SET DATEFORMAT ymd so date literals are read in year-month-day
 * order.
 */
using System;
using System.Data;
using static time.track.utils.Shared;
using Microsoft.ApplicationBlocks.Data;

namespace Data
{
    public partial class Employees : MainObject
    {
        /// <summary>
        /// Doubles every single quote so a value such as O'Neil becomes O''Neil and stays inside
        /// its quoted SQL literal. Null is returned unchanged, and string.Format renders a null
        /// argument as empty text, so a null id becomes ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one employee's absences that lie entirely inside [startDate, endDate], filtered
        /// by approval state. When isento is set and the window has zero length, absences inside
        /// the calendar day of date are also returned. Returns null, after logging the SQL, when
        /// the query yields no DataSet or one with no tables.
        /// </summary>
        public DataSet GetEmployeeAbsencesFromDate(string idEmployee, DateTime startDate, DateTime endDate, DateTime date, bool isento, bool all, bool approved)
        {
            DateTime startMonthyear = startDate;
            DateTime endMonthyear = endDate;
            // Only the calendar day of date is kept. The two values bracket that day from 00:00:00
            // to 23:59:59, whatever the time part of date was.
            DateTime dateDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            DateTime dateNextDay = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
            string sqlwherefim = "";
            // The extra OR branch is added only when start and end are exactly equal, time
            // included. With a zero-length window, the main condition matches only absences that
            // start and end at that instant, so this branch widens the match to the whole day of
            // date.
            if (isento && startMonthyear == endMonthyear)
            {
                sqlwherefim = string.Format(" OR (a.startDate >= '{0}' AND a.endDate <= '{1}')", Parameters.DateTimeToString(dateDay, false), Parameters.DateTimeToString(dateNextDay, false));
            }

            // The default requires both approval flags to be 1, and all=true drops the filter.
            // approved=false requires both flags to be 0, so an absence with one flag set and the
            // other clear is returned only when all is true.
            string approvedsql = "AND approved = 1 AND approvedBySuperior = 1 ";
            if (all) approvedsql = "";
            else if (!approved) approvedsql = "AND approved = 0 AND approvedBySuperior = 0 ";

            // Format slots: {0} is the escaped employee id, {1} and {2} are the window bounds, {5}
            // is the optional day clause and {6} is the approval filter. An absence that starts
            // before the window or ends after it is excluded, because the match requires
            // containment, not overlap.
            string source = string.Format(@"SET DATEFORMAT ymd SELECT ea.idEmployee, a.idAbsences, a.startDate, a.endDate, a.numberDays, 
            a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription,a.hours,a.minutes,a.approved, 
            r.backColor, r.textColor, a.approvedBySuperior, r.countAbsenteeism, r.discountFromExpectedHours, r.discountFromPackageHours, r.addToEffectiveHours, r.countToMealAllowance, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported,
            a.updatedAt, r.code as codereason, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
            FROM EmployeeAbsences as ea, Absences as a, Reasons as r  
            WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences 
            AND ((a.startDate >= '{1}' AND a.endDate <= '{2}'){5}) AND a.reason = r.idReasons 
            {6}
            ORDER BY a.startDate",
                            EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startMonthyear, false), Parameters.DateTimeToString(endMonthyear, false), Parameters.DateTimeToString(dateDay, false), Parameters.DateTimeToString(dateNextDay, false), sqlwherefim,
                            approvedsql);

            // A DataSet holding an empty table counts as success. Only a null result or one with
            // zero tables is logged and turned into null.
            DataSet data = base.GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            Log.Info(source);
            Log.Error("Error get employee absences from date.");
            return null;

        }

        /// <summary>
        /// Same result shape as GetEmployeeAbsencesFromDate, but it matches every absence that
        /// overlaps the window, and the approval filter is chosen by a numeric option. The column
        /// list leaves out the reason code.
        /// </summary>
        public DataSet GetEmployeeAbsencesFromDateWithOptions(string idEmployee, DateTime startDate, DateTime endDate, DateTime date, bool isento, int option)
        {
            DateTime startMonthyear = startDate;
            DateTime endMonthyear = endDate;
            DateTime dateDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            DateTime dateNextDay = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
            string sqlwherefim = "";

            string approvedsql = "AND approved = 1 AND approvedBySuperior = 1 ";

            // 0 removes the approval filter, 1 keeps rows with both flags 0, and 2 keeps rows with
            // both flags 1. Any other value keeps the approved-by-both default set above.
            switch(option)
            {
                case 0: //TODAS
                    approvedsql = "";
                    break;
                case 1: //Apenas por aprovar
                    approvedsql = "AND approved = 0 AND approvedBySuperior = 0 ";
                    break;
                case 2: //apenas aprovadas
                    approvedsql = "AND approved = 1 AND approvedBySuperior = 1  ";
                    break;
            }

            // The four OR branches cover an absence inside the window, one spanning it, one
            // starting in it and one ending in it. For a window from the 10th to the 20th, an
            // absence from the 5th to the 25th matches the second branch, and one from the 18th to
            // the 22nd matches the third.
            string source = string.Format(@"SET DATEFORMAT ymd SELECT ea.idEmployee, a.idAbsences, a.startDate, a.endDate, a.numberDays, 
            a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription,a.hours,a.minutes,a.approved, 
            r.backColor, r.textColor, a.approvedBySuperior, r.countAbsenteeism, r.discountFromExpectedHours, r.discountFromPackageHours, r.addToEffectiveHours, r.countToMealAllowance, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported,
            a.updatedAt, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
            FROM EmployeeAbsences as ea, Absences as a, Reasons as r  
            WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences 
            AND (
(a.startDate >= '{1}' AND a.endDate <= '{2}') 
OR (a.startDate <= '{1}' AND a.endDate >= '{2}')
OR (a.startDate BETWEEN '{1}' AND '{2}')
OR (a.endDate BETWEEN '{1}' AND '{2}')
{5}) 
AND a.reason = r.idReasons 
            {6}
            ORDER BY a.startDate",
                            EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startMonthyear, false), Parameters.DateTimeToString(endMonthyear, false), Parameters.DateTimeToString(dateDay, false), Parameters.DateTimeToString(dateNextDay, false), sqlwherefim,
                            approvedsql);

            // A null result or a DataSet without tables is logged and returned as null, as in the
            // other readers.
            DataSet data = base.GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            Log.Info(source);
            Log.Error("Error get employee absences from date.");
            return null;

        }

        /// <summary>
        /// Returns the approved absences, with both flags set, whose reason has
        /// discountFromVacations = 1 and that lie fully inside the chosen year or month, ordered by
        /// start date.
        /// </summary>
        public DataSet GetEmployeeAbsencesDiscountVacations(string idEmployee, int year, int month)
        {
            DateTime startMonthyear = new DateTime(year, 1, 1, 0, 0, 0);
            DateTime endMonthyear = new DateTime(year, 12, 31, 23, 59, 59);

            // month = -1 keeps the whole-year window. Any other value must be 1 to 12, or the
            // DateTime constructor throws ArgumentOutOfRangeException.
            if (!(month == -1))
            {
                startMonthyear = new DateTime(year, month, 1, 0, 0, 0);
                // The end is the first instant of the next month minus one second. For month 4 the
                // window runs from the 1st at 00:00:00 to the 30th at 23:59:59, and month 12 rolls
                // into the next year before the second is removed.
                endMonthyear = startMonthyear.AddMonths(1).AddSeconds(-1);
            }

            // Containment test, so an absence crossing a month or year boundary is excluded from
            // both periods. Extra vacation-related reason columns are selected here.
            string source = string.Format(@"SET DATEFORMAT ymd SELECT ea.idEmployee, a.idAbsences, a.startDate, a.endDate, a.numberDays, 
            a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription,a.hours,a.minutes,a.approved, 
            r.backColor, r.textColor, a.approvedBySuperior, r.countAbsenteeism, r.discountFromExpectedHours, r.discountFromPackageHours, r.addToEffectiveHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.discountFromVacations, r.discountFromVacationsNextYear, r.showInVacations, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
            FROM EmployeeAbsences as ea, Absences as a, Reasons as r  
            WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences 
            AND a.startDate >= '{1}' AND a.endDate <= '{2}' AND a.reason = r.idReasons AND r.discountFromVacations = 1 AND a.approved = 1 AND a.approvedBySuperior = 1 
            ORDER BY a.startDate",
                            EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startMonthyear, false), Parameters.DateTimeToString(endMonthyear, false));

            DataSet data = base.GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            Log.Info(source);
            Log.Error("Error get employee absences from date.");
            return null;
        }

        /// <summary>
        /// Same window logic as GetEmployeeAbsencesDiscountVacations, but it selects reasons with
        /// showInVacations = 1 and also returns r.code.
        /// </summary>
        public DataSet GetEmployeeAbsencesShowInVacations(string idEmployee, int year, int month)
        {
            DateTime startMonthyear = new DateTime(year, 1, 1, 0, 0, 0);
            DateTime endMonthyear = new DateTime(year, 12, 31, 23, 59, 59);

            if (!(month == -1))
            {
                startMonthyear = new DateTime(year, month, 1, 0, 0, 0);
                endMonthyear = startMonthyear.AddMonths(1).AddSeconds(-1);
            }

            // Requires both approval flags to be 1 and the absence to lie entirely inside the
            // computed window.
            string source = string.Format(@"SET DATEFORMAT ymd SELECT ea.idEmployee, a.idAbsences, a.startDate, a.endDate, a.numberDays, 
            a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription,a.hours,a.minutes,a.approved, 
            r.backColor, r.textColor, a.approvedBySuperior, r.countAbsenteeism, r.discountFromExpectedHours, r.discountFromPackageHours, r.addToEffectiveHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.code, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
            FROM EmployeeAbsences as ea, Absences as a, Reasons as r  
            WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences 
            AND a.startDate >= '{1}' AND a.endDate <= '{2}' AND a.reason = r.idReasons AND r.showInVacations = 1 AND a.approved = 1 AND a.approvedBySuperior = 1 
            ORDER BY a.startDate",
                            EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startMonthyear, false), Parameters.DateTimeToString(endMonthyear, false));

            DataSet data = base.GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            Log.Info(source);
            Log.Error("Error get employee absences from date.");
            return null;
        }

        /// <summary>
        /// Same window logic, selecting reasons with discountFromVacationsNextYear = 1. This query
        /// applies no approval filter, so pending absences are included.
        /// </summary>
        public DataSet GetEmployeeAbsencesDiscountVacationsNextYear(string idEmployee, int year, int month)
        {
            DateTime startMonthyear = new DateTime(year, 1, 1, 0, 0, 0);
            DateTime endMonthyear = new DateTime(year, 12, 31, 23, 59, 59);

            if (!(month == -1))
            {
                startMonthyear = new DateTime(year, month, 1, 0, 0, 0);
                endMonthyear = startMonthyear.AddMonths(1).AddSeconds(-1);
            }

            // Unlike the two vacation queries above, the WHERE clause has no approved or
            // approvedBySuperior condition.
            string source = string.Format(@"SET DATEFORMAT ymd SELECT ea.idEmployee, a.idAbsences, a.startDate, a.endDate, a.numberDays, 
            a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription,a.hours,a.minutes,a.approved, 
            r.backColor, r.textColor, a.approvedBySuperior, r.countAbsenteeism, r.discountFromExpectedHours, r.discountFromPackageHours, r.addToEffectiveHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
            FROM EmployeeAbsences as ea, Absences as a, Reasons as r  
            WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences 
            AND a.startDate >= '{1}' AND a.endDate <= '{2}' AND a.reason = r.idReasons AND r.discountFromVacationsNextYear = 1
            ORDER BY a.startDate",
                            EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startMonthyear, false), Parameters.DateTimeToString(endMonthyear, false));

            DataSet data = base.GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            Log.Info(source);
            Log.Error("Error get employee absences from date.");
            return null;
        }

        /// <summary>
        /// Runs the SQL_GET_ALL_Absences statement unchanged. Null or a table-less result is logged
        /// and returned as null.
        /// </summary>
        public DataSet GetAllAbsences()
        {
            DataSet data = GetFromDB(SQL_GET_ALL_Absences);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            Log.Info(SQL_GET_ALL_Absences);
            Log.Error("Error getting absences!");
            return null;
        }

        /// <summary>
        /// Returns every non-deleted absence across all employees with both approval flags set,
        /// selecting only columns from the Absences table.
        /// </summary>
        public DataSet GetAllAbsencesApproved()
        {
            string source = @"SET DATEFORMAT ymd SELECT [idAbsences], [startDate], [endDate], [numberDays], [reason], [comments], [approved], approvedBySuperior FROM Absences  WHERE deletedAt IS NULL AND approved = 1 AND approvedBySuperior = 1 ";

            DataSet data = GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            Log.Info(source);
            Log.Error("Error getting absences approved!");
            return null;
        }

        /// <summary>
        /// Inserts one Absences row with a newly generated id and returns that id as a string. Only
        /// the Absences table is written here, while the readers in this class reach absences
        /// through EmployeeAbsences rows, which this method does not create.
        /// </summary>
        public string AddAbsence(DateTime start, DateTime end, int numbDays, string reason, string comm, bool approved, int hours, int minutes, string idEmployees, bool approvedBySuperior)
        {
            // Fallback reason id, kept when reason is neither a GUID nor a name found in the
            // reasons table.
            string idreason = "64696ecc-4ffd-4e76-b646-67b947444cbb"; //tipo desconhecido

            Guid result;
            // Any string that parses as a GUID is stored as given, without checking that a
            // matching Reasons row exists.
            if (Guid.TryParse(reason, out result))
            {
                idreason = reason;
            }
            else
            {
                // Reason names are looked up in the first table returned by aux.GetAllReasons().
                DataTable reasons = aux.GetAllReasons().Tables[0];
                for (int i = 0; i < reasons.Rows.Count; i++)
                {
                    // Column 1 is compared ordinally and case-insensitively, so "Sick" matches
                    // "sick", and the id is taken from column 0. The first matching row wins
                    // because of the break.
                    if (reasons.Rows[i][1].ToString().Equals(reason, StringComparison.OrdinalIgnoreCase))
                    {
                        idreason = reasons.Rows[i][0].ToString();
                        break;
                    }
                }
            }

            // result is reused here to hold a fresh GUID, which becomes the new row's primary key.
            result = Guid.NewGuid();
            string codigo = result.ToString();

            // Every value, numbers included, is written as a quoted literal. Booleans become 0 or
            // 1 through BoolToInt, and createdAt takes the current time.
            string source = string.Format("SET DATEFORMAT ymd INSERT INTO Absences (idAbsences, startDate, endDate, numberDays, reason, comments, approved,hours, minutes, idEmployees, createdAt, approvedBySuperior) " +
                "Values('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}')", codigo, Parameters.DateTimeToString(start, false), Parameters.DateTimeToString(end, false), numbDays, EscapeSqlValue(idreason), EscapeSqlValue(comm), Parameters.BoolToInt(approved), hours, minutes, EscapeSqlValue(idEmployees), Parameters.DateTimeNowToString(), Parameters.BoolToInt(approvedBySuperior));

            // The id is returned whatever ExecuteScalar produced, so the caller can refer to the
            // new row.
            base.ExecuteScalar(source, false, false);
            return codigo;
        }

        /// <summary>
        /// Overwrites the dates, day count, reason, comments, approval flags and hours of one
        /// absence, and stamps updatedAt. The reason is resolved exactly as in AddAbsence, and the
        /// method always returns 0.
        /// </summary>
        public int UpdateAbsences(string idAbsences, DateTime startDate, DateTime endDate, int numbDays, string reason, string obs, bool approved, int hours, int minutes, bool approvedBySuperior)
        {
            string idreason = "64696ecc-4ffd-4e76-b646-67b947444cbb"; //tipo desconhecido

            Guid result;
            if (Guid.TryParse(reason, out result))
            {
                idreason = reason;
            }
            else
            {
                DataTable reasons = aux.GetAllReasons().Tables[0];
                for (int i = 0; i < reasons.Rows.Count; i++)
                {
                    if (reasons.Rows[i][1].ToString().Equals(reason, StringComparison.OrdinalIgnoreCase))
                    {
                        idreason = reasons.Rows[i][0].ToString();
                        break;
                    }
                }
            }

            // The placeholders are not in argument order: {8} is the absence id used in WHERE, {9}
            // is the updatedAt timestamp and {10} is approvedBySuperior. Keep the argument list
            // aligned with these indexes when editing.
            string source = string.Format("SET DATEFORMAT ymd UPDATE [Absences] SET startDate = '{0}', endDate = '{1}', numberDays = '{2}', reason = '{3}', comments = '{4}', approved = '{5}', hours='{6}', minutes='{7}', updatedAt = '{9}', approvedBySuperior = '{10}' WHERE idAbsences = '{8}'",
                Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false), numbDays, EscapeSqlValue(idreason), EscapeSqlValue(obs), Parameters.BoolToInt(approved), hours, minutes, EscapeSqlValue(idAbsences), Parameters.DateTimeNowToString(), Parameters.BoolToInt(approvedBySuperior));
            base.ExecuteScalar(source, false, false);
            return 0;
        }

        /// <summary>
        /// Sets only the approved flag and leaves approvedBySuperior unchanged. observations is
        /// written to both justify and comments, and idReasons is stored directly, with no
        /// name-to-id lookup. Always returns 0.
        /// </summary>
        public int UpdateAbsencesApproved(string idAbsences, bool approved, string observations, string idReasons)
        {
            // {0} is the approved flag, {1} the absence id used in WHERE, {2} the timestamp, {3}
            // the observations text used twice and {4} the reason id.
            string source = string.Format("SET DATEFORMAT ymd UPDATE [Absences] SET approved = '{0}', updatedAt = '{2}', justify = '{3}', comments = '{3}', reason = '{4}' WHERE idAbsences = '{1}' ", Parameters.BoolToInt(approved), EscapeSqlValue(idAbsences), Parameters.DateTimeNowToString(), EscapeSqlValue(observations), EscapeSqlValue(idReasons));
            base.ExecuteScalar(source, false, false);
            return 0;
        }

        /// <summary>
        /// Writes the same value to both approved and approvedBySuperior, so approving or rejecting
        /// through this method always leaves the two flags equal. The other fields are written as
        /// in UpdateAbsencesApproved.
        /// </summary>
        public int updateAbsencesApprovedAdmin(string idAbsences, bool approvedBySuperior, string observations, string idReasons)
        {
            string source = string.Format("SET DATEFORMAT ymd UPDATE [Absences] SET approved = '{0}', approvedBySuperior = '{0}', updatedAt = '{2}', justify = '{3}', comments = '{3}', reason = '{4}' WHERE idAbsences = '{1}'", Parameters.BoolToInt(approvedBySuperior), EscapeSqlValue(idAbsences), Parameters.DateTimeNowToString(), EscapeSqlValue(observations), EscapeSqlValue(idReasons));
            base.ExecuteScalar(source, false, false);
            return 0;
        }

        /// <summary>
        /// Fills the SQL_DEL_Absences template with the escaped id as {0} and the current timestamp
        /// as {1}, then returns 0.
        /// </summary>
        public int DelAbsences(string idAbsences)
        {
            string source = string.Format(SQL_DEL_Absences, EscapeSqlValue(idAbsences), Parameters.DateTimeNowToString());
            base.ExecuteScalar(source, false, false);
            return 0;
        }

        /// <summary>
        /// Fills SQL_DEL_AbsencesWithJustification with the id as {0}, the timestamp as {1} and the
        /// escaped justification as {2}.
        /// </summary>
        public int DeleteAbsencesWithJustification(string idAbsences, string justification)
        {
            string source = string.Format(SQL_DEL_AbsencesWithJustification, EscapeSqlValue(idAbsences), Parameters.DateTimeNowToString(), EscapeSqlValue(justification));
            base.ExecuteScalar(source, false, false);
            return 0;
        }

        /// <summary>
        /// The only reader in this file wrapped in try/catch. Any exception while building or
        /// running the query is logged and turns into a null result.
        /// </summary>
        public DataSet GetEmployeeMonthAbsences(string idEmployee, int year, int month, string comparation)
        {
            try
            {
                // year and month fill {1} and {2}, and comparation is inserted as {3} exactly as
                // passed, without escaping.
                string source = string.Format(SQL_GET_Employee_Month_Absences, EscapeSqlValue(idEmployee), year, month, comparation);

                DataSet data = GetFromDB(source);
                if (data != null)
                {
                    if (data.Tables.Count > 0)
                    {
                        return data;
                    }
                }
                Log.Info(source);
                Log.Error("Error getting employee(" + idEmployee + ") month absences!");
            }
            catch (Exception e)
            {
                // The exception is logged with an empty message, and execution falls through to
                // return null.
                Log.Error("", e);

            }
            return null;
        }

        /// <summary>
        /// Returns the employee's absences with approved = 0, whatever approvedBySuperior holds,
        /// together with employee and department columns. Unlike the readers above, a failure
        /// returns null without logging.
        /// </summary>
        public DataSet GetEmployeeDatePeriodAbsencesToApprove(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // BETWEEN is inclusive and tests only startDate, so an absence that began before
            // startDate is missed even if it runs into the period. There is no ORDER BY, so the
            // query sets no row order.
            string preSource = @"SET DATEFORMAT ymd SELECT ea.idEmployee, a.idAbsences,a.approved, a.approvedBySuperior, a.startDate, a.endDate, a.numberDays, a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription, e.number, e.name as emplName, d.name as depName, d.description as depDescription,a.hours, a.minutes, r.code as codereason, e.rhEmployeeNumber, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff FROM EmployeeAbsences as ea, Absences as a, Reasons as r, Employees as e, Department as d WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences AND a.startDate BETWEEN '{1}' AND '{2}' AND a.reason = r.idReasons AND approved = 0 AND e.idEmployees = '{0}' AND e.idDepartment = d.idDepartment ";
            string source = string.Format(preSource, EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

            DataSet data = GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns approved absences, with both flags set, that start inside the period, excluding
        /// four fixed reason ids. {0} fills both the EmployeeAbsences and the Employees id
        /// conditions.
        /// </summary>
        public DataSet GetEmployeeDatePeriodAbsences(string idEmployee, DateTime startDate, DateTime endDate)
        {
            string preSource = @"SET DATEFORMAT ymd SELECT ea.idEmployee, a.idAbsences,a.approved, a.approvedBySuperior, a.startDate, a.endDate, a.numberDays, a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription, e.number, e.name as emplName, d.name as depName, d.description as depDescription,a.hours, a.minutes, r.code as codereason, e.rhEmployeeNumber, r.backColor, r.textColor, r.idReasons, r.countAbsenteeism, r.discountFromExpectedHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff FROM EmployeeAbsences as ea, Absences as a, Reasons as r, Employees as e, Department as d WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences AND a.startDate BETWEEN '{1}' AND '{2}' AND a.reason = r.idReasons AND approved = 1 AND approvedBySuperior = 1 AND e.idEmployees = '{0}' AND e.idDepartment = d.idDepartment AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc' AND r.idReasons <> 'de0032ab-357b-42e9-9188-d61592dbe2c5' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbd' ";
            string source = string.Format(preSource, EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

            DataSet data = GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Same period test as GetEmployeeDatePeriodAbsences, but it keeps only reasons with
        /// countAbsenteeism = 1 instead of excluding fixed ids.
        /// </summary>
        public DataSet GetEmployeeDatePeriodAbsencesAbsenteeism(string idEmployee, DateTime startDate, DateTime endDate)
        {
            string preSource = @"SET DATEFORMAT ymd SELECT ea.idEmployee, a.idAbsences,a.approved, a.approvedBySuperior, a.startDate, a.endDate, a.numberDays, a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription, e.number, e.name as emplName, d.name as depName, d.description as depDescription,a.hours, a.minutes, r.code as codereason, e.rhEmployeeNumber, r.backColor, r.textColor, r.idReasons, r.countAbsenteeism, r.discountFromExpectedHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff FROM EmployeeAbsences as ea, Absences as a, Reasons as r, Employees as e, Department as d WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences AND a.startDate BETWEEN '{1}' AND '{2}' AND a.reason = r.idReasons AND approved = 1 AND approvedBySuperior = 1 AND e.idEmployees = '{0}' AND e.idDepartment = d.idDepartment AND r.countAbsenteeism = 1 ";
            string source = string.Format(preSource, EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

            DataSet data = GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            return null;
        }

        //quando é preciso saber todas as ausências que tenham IN no intervalo de datas
        // a.startDate BETWEEN X AND Y  OK
        // a.endDate BETWEEN X AND Y
        // a.startDate < X and a.endDate > Y
        public DataSet GetEmployeeDatePeriodAbsencesWithInclude(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // The first two BETWEEN tests are inclusive and catch absences touching either edge.
            // The third uses strict < and > for absences spanning the whole period. For a period
            // from the 10th to the 20th, an absence from the 5th to the 12th matches through
            // endDate, and one from the 1st to the 30th matches the third branch. Only absences
            // with both approval flags set are returned.
            string preSource = @"SET DATEFORMAT ymd 
                    SELECT ea.idEmployee, a.idAbsences,a.approved, a.approvedBySuperior, a.startDate, a.endDate, a.numberDays, a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription, e.number, e.name as emplName, d.name as depName, d.description as depDescription,a.hours, a.minutes, r.code as codereason, e.rhEmployeeNumber, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
                    FROM EmployeeAbsences as ea, Absences as a, Reasons as r, Employees as e, Department as d 
                    WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences 
                    AND ((a.startDate BETWEEN '{1}' AND '{2}' OR a.endDate BETWEEN '{1}' AND '{2}') OR (a.startDate < '{1}' AND a.endDate > '{2}')) 
                    AND a.reason = r.idReasons AND approved = 1 AND approvedBySuperior = 1 AND e.idEmployees = '{0}' AND e.idDepartment = d.idDepartment 
                    
                    ORDER BY a.startDate";
            // {1} and {2} appear several times in the template, so one formatted bound feeds every
            // branch.
            string source = string.Format(preSource, EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

            DataSet data = GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Same overlap test as GetEmployeeDatePeriodAbsencesWithInclude, but with no approval
        /// condition, so pending, rejected and approved absences are all returned.
        /// </summary>
        public DataSet GetEmployeeDatePeriodAbsencesWithIncludeAndNotApprove(string idEmployee, DateTime startDate, DateTime endDate)
        {
            string preSource = @"SET DATEFORMAT ymd 
                    SELECT ea.idEmployee, a.idAbsences,a.approved, a.approvedBySuperior, a.startDate, a.endDate, a.numberDays, a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription, e.number, e.name as emplName, d.name as depName, d.description as depDescription,a.hours, a.minutes, r.code as codereason, e.rhEmployeeNumber, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
                    FROM EmployeeAbsences as ea, Absences as a, Reasons as r, Employees as e, Department as d 
                    WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences 
                    AND ((a.startDate BETWEEN '{1}' AND '{2}' OR a.endDate BETWEEN '{1}' AND '{2}') OR (a.startDate < '{1}' AND a.endDate > '{2}'))  
                    AND a.reason = r.idReasons AND e.idEmployees = '{0}' AND e.idDepartment = d.idDepartment 
                    ORDER BY a.startDate ";
            string source = string.Format(preSource, EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

            DataSet data = GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns approved absences, with both flags set, that start inside the period, with the
        /// widest column set in this file, including export, insurance and cost-center fields,
        /// sorted by ascending start date.
        /// </summary>
        public DataSet GetEmployeeDatePeriodAbsencesAll(string idEmployee, DateTime startDate, DateTime endDate, bool onlyToExport)
        {
            string sqlIsExport = "";
            // When onlyToExport is true, the {3} slot receives a filter on r.isExported = 1.
            // Otherwise it is empty and every reason is kept.
            if (onlyToExport)
            {
                sqlIsExport = " AND r.isExported = 1 ";
            }

            string preSource = @"SET DATEFORMAT ymd SELECT ea.idEmployee, a.idAbsences, a.approved, a.approvedBySuperior, a.startDate, a.endDate, a.numberDays, a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription, e.number, e.name as emplName, d.name as depName, d.description as depDescription, a.hours, a.minutes, r.code as codereason, e.rhEmployeeNumber, r.backColor, r.textColor, e.professionalSituation, e.numberProfessionalSituation, r.countAbsenteeism, r.discountFromExpectedHours, r.discountFromSalary, r.justifiedAbsences, r.discountMealAllowance, r.countBalanceReport, r.discountBalanceReport, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, e.notes, d.code as departmentCode, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, e.companyNumber, e.idCostCenter, e.pharmaceuticalAssociationRegistrationNumber, e.pharmaceuticalAssociationProfessionalCard, e.insuranceType, e.insuranceCompany, e.insurancePolicy, e.insuranceStartDate, e.insuranceEndDate, r.groupOnExport, r.exportedInDays, r.abbreviation, r.deleteVacationDay, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff FROM EmployeeAbsences as ea, Absences as a, Reasons as r, Employees as e, Department as d WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences AND a.startDate BETWEEN '{1}' AND '{2}' AND a.reason = r.idReasons AND approved = 1 AND approvedBySuperior = 1 AND e.idEmployees = '{0}' AND e.idDepartment = d.idDepartment {3} ORDER BY a.startDate ASC";
            string source = string.Format(preSource, EscapeSqlValue(idEmployee), Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false), sqlIsExport);

            // A failure returns null without logging. A period with no absences yields a DataSet
            // whose table has zero rows.
            DataSet data = GetFromDB(source);
            if (data != null)
            {
                if (data.Tables.Count > 0)
                {
                    return data;
                }
            }
            return null;
        }

    }
}
