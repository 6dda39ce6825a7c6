/*
 * Employee-side data access for absences, per-task index values, change history and approval
 * records, all written as T-SQL text built with string.Format and run through the inherited
 * GetFromDB and ExecuteScalar helpers. Readers return the first table of the result, or log and
 * return null when no table comes back. Inserts return a new GUID string or "-1"; updates and
 * deletes pass the ExecuteScalar integer straight back. Deletes only stamp deletedAt, and most
 * readers filter on deletedAt IS NULL, so soft-deleted rows drop out of later reads. Most single
 * text inputs are embedded as quoted literals with single quotes doubled, while lists go through
 * ToSqlInList or Parameters.CheckGuidStartAndEndChars before landing inside an IN clause.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using static time.track.utils.Shared;

namespace Data
{
    public partial class Employees : MainObject
    {
        /// <summary>
        /// Returns live absences whose startDate lies inclusively between startDate and endDate,
        /// with one row per employee-absence link. An absence, its reason and its link all count as
        /// live only when not soft-deleted. Each row carries the reason's display and counting
        /// flags and a per-absence justification count. An absence that began before startDate is
        /// left out even if it runs into the range.
        /// </summary>
        public DataTable getEmployeesAbsencesDetails(string idEmployees, string number, DateTime startDate, DateTime endDate)
        {
            // Stays empty when neither ids nor numbers are given, and then every employee with an
            // absence in the range is returned.
            string where = "";

            // Compared with "" rather than IsNullOrEmpty, so only an empty string falls through to
            // the number filter; ids win over numbers when both are set.
            if (idEmployees != "")
            {
                // The id list is reshaped by Parameters.CheckGuidStartAndEndChars and placed
                // inside IN (...) as returned, without passing through ToSqlInList.
                idEmployees = Parameters.CheckGuidStartAndEndChars(idEmployees);
                where = String.Format("AND e.idEmployees in ({0})", idEmployees);
            }
            else if (number != "")
            {
                where = String.Format("AND e.number in ({0})", ToSqlInList(number));
            }

            // SET dateformat ymd makes SQL Server read the date literals from
            // Parameters.DateTimeToString as year-month-day whatever the session language. {0} is
            // the optional employee filter and starts with AND because it is appended after the
            // fixed conditions. totalJustifications counts every AbsencesJustification row for the
            // absence with no further filter.
            string cmd = string.Format(@"SET dateformat ymd
                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, a.deletedAt, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE a.deletedAt IS NULL AND r.deletedAt IS NULL AND ea.deletedAt IS NULL
                    AND a.idAbsences = ea.idAbsences  AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    {0}
                    ORDER BY a.startDate", where, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

            DataSet ds = GetFromDB(cmd);
            // A null DataSet or one without tables is treated as failure: the SQL is logged and
            // null returned. A query that simply finds nothing still returns a table with zero
            // rows.
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }
            Log.Info(cmd);
            return null;
        }

        /// <summary>
        /// Lists the live per-task index entries of one employee, joined to TaskManagement to add
        /// the task name and sorted by that name. An entry whose task is soft-deleted is hidden as
        /// well.
        /// </summary>
        public DataTable getEmployeesTaskManagementIndex(string idEmployee)
        {
            // Single quotes in idEmployee are doubled so the value stays one SQL string literal.
            string cmd = string.Format(@"SELECT etmi.idEmployeesTaskManagementIndex, etmi.idEmployees, etmi.idTaskManagement, etmi.taskManagementIndexType, etmi.taskManagementIndexValue, tm.name
                                            FROM EmployeesTaskManagementIndex etmi, TaskManagement tm
                                            WHERE etmi.deletedAt IS NULL AND tm.deletedAt IS NULL AND (etmi.idEmployees = '{0}') AND etmi.idTaskManagement = tm.idTaskManagement 
                                            ORDER BY tm.name", idEmployee?.Replace("'", "''"));

            DataSet ds = GetFromDB(cmd);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }
            // On failure both the SQL and an error naming the employee id are logged before null
            // is returned.
            Log.Info(cmd);
            Log.Error("Error get Employee Contracts (" + idEmployee + ")!");
            return null;
        }

        /// <summary>
        /// Same query as getEmployeesTaskManagementIndex narrowed to one task; it returns every
        /// live entry for that employee and task pair, and the SQL itself does not limit the result
        /// to one row.
        /// </summary>
        public DataTable getEmployeesTaskManagementIndexByTaskManagement(string idEmployee, string idTaskManagement)
        {
            string cmd = string.Format(@"SELECT etmi.idEmployeesTaskManagementIndex, etmi.idEmployees, etmi.idTaskManagement, etmi.taskManagementIndexType, etmi.taskManagementIndexValue, tm.name
                                            FROM EmployeesTaskManagementIndex etmi, TaskManagement tm
                                            WHERE etmi.deletedAt IS NULL AND tm.deletedAt IS NULL AND (etmi.idEmployees = '{0}') AND (etmi.idTaskManagement = '{1}') AND etmi.idTaskManagement = tm.idTaskManagement 
                                            ORDER BY tm.name", idEmployee?.Replace("'", "''"), idTaskManagement?.Replace("'", "''"));

            DataSet ds = GetFromDB(cmd);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }
            Log.Info(cmd);
            Log.Error("Error get Employee Contracts (" + idEmployee + ")!");
            return null;
        }

        /// <summary>
        /// Inserts a new index entry with createdAt from Parameters.DateTimeNowToString. Returns
        /// the new GUID when ExecuteScalar reports zero or more and "-1" otherwise, so callers
        /// compare against "-1" rather than test for null.
        /// </summary>
        public string addEmployeesTaskManagementIndex(string idEmployees, string idTaskManagement, int taskManagementIndexType, double taskManagementIndexValue)
        {
            // The key is generated here rather than by the database, so the id is known before the
            // insert runs and can be handed back to the caller.
            string newId = Guid.NewGuid().ToString();

            // The double is rendered with the current culture and any comma swapped for a dot, so
            // 2,75 under a comma-decimal culture is sent as '2.75'. The int type goes in quoted,
            // as '3', and SQL Server converts it.
            string cmd = string.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeesTaskManagementIndex] (idEmployeesTaskManagementIndex, idEmployees, idTaskManagement, taskManagementIndexType, taskManagementIndexValue, createdAt)
                    VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')",
                    newId, idEmployees?.Replace("'", "''"), idTaskManagement?.Replace("'", "''"), taskManagementIndexType, taskManagementIndexValue.ToString().Replace(",",".") , Parameters.DateTimeNowToString());

            // Zero counts as success here; only a negative result from ExecuteScalar turns into
            // "-1".
            int inserted = ExecuteScalar(cmd, false, false);
            if (inserted >= 0)
                return newId;
            else
                return "-1";
        }

        /// <summary>
        /// Overwrites every editable column of one entry by key and stamps updatedAt. The WHERE
        /// clause does not test deletedAt, so a soft-deleted entry is updated too and stays
        /// deleted. The raw ExecuteScalar result is returned for the caller to judge.
        /// </summary>
        public int updateEmployeesTaskManagementIndex(string idEmployeesTaskManagementIndex, string idEmployees, string idTaskManagement, int taskManagementIndexType, double taskManagementIndexValue)
        {
            // The decimal value gets the same comma-to-dot treatment as in
            // addEmployeesTaskManagementIndex.
            string cmd = string.Format(@"SET DATEFORMAT ymd
                                            UPDATE [EmployeesTaskManagementIndex]
                                               SET [idEmployees] = '{1}', [idTaskManagement] = '{2}', [taskManagementIndexType] = '{3}', [taskManagementIndexValue] = '{4}', updatedAt = '{5}'
                                             WHERE idEmployeesTaskManagementIndex = '{0}'",
                                            idEmployeesTaskManagementIndex?.Replace("'", "''"), idEmployees?.Replace("'", "''"), idTaskManagement?.Replace("'", "''"), taskManagementIndexType, taskManagementIndexValue.ToString().Replace(",", "."), Parameters.DateTimeNowToString());

            int updated = ExecuteScalar(cmd, false, false);

            return updated;
        }

        /// <summary>
        /// Soft-deletes one entry by stamping deletedAt. The deletedAt IS NULL test keeps the first
        /// deletion time, so a second call on an already deleted entry matches no row and leaves
        /// the stamp untouched.
        /// </summary>
        public int deleteEmployeesTaskManagementIndex(string idEmployeesTaskManagementIndex)
        {
            string cmd = string.Format(@"UPDATE EmployeesTaskManagementIndex SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployeesTaskManagementIndex = '{0}'",
                                                idEmployeesTaskManagementIndex?.Replace("'", "''"), Parameters.DateTimeNowToString());
            int deleted = ExecuteScalar(cmd, false, false);

            return deleted;
        }

        /// <summary>
        /// Builds one change history for the listed employees from two sources: department moves
        /// recorded in EmployeesDataChanged and schedule swaps in SchedulesChanges. Each row
        /// carries old and new names, a display date, the sortable originalDate and the employee's
        /// current department. Inner joins drop any change whose old or new department or schedule
        /// has no matching row.
        /// </summary>
        public DataTable GetAllChanges(string listIdEmployees, DateTime startDate, DateTime endDate)
        {   
            // The department branch tests edc.createdAt, a full timestamp, against the range. The
            // schedule branch rebuilds a yyyymmdd string from year, month and day and casts it to
            // midnight of that day; month 3 becomes RIGHT('003',2) = '03'. Style 105 gives
            // dd-mm-yyyy display text. UNION also removes exact duplicate rows, and ORDER BY
            // originalDate sorts both branches together. Ids go through ToSqlInList.
            string cmd = string.Format(@"SELECT e.idEmployees, e.number, e.name, 'Departamento' as typeChange, d.name as oldValue, d2.name as newValue, CONVERT(varchar, edc.createdAt, 105) as date, edc.createdAt as originalDate, e.rhEmployeeNumber, d3.name as department

            FROM Employees e, EmployeesDataChanged edc, Department d, Department d2, Department d3

            WHERE e.deletedAt IS NULL AND e.idDepartment = d3.idDepartment
            AND edc.name = 'idDepartment' AND e.idEmployees = edc.idEmployees AND edc.oldValue = d.idDepartment AND edc.value = d2.idDepartment
            AND e.idEmployees in ({0}) AND edc.createdAt BETWEEN '{1}' AND '{2}'

            UNION

            SELECT e.idEmployees, e.number, e.name, 'Horário' as typeChange, s2.name as oldValue, s.name as newValue, 
            CONVERT(varchar,cast(CAST(sc.year as char(4)) + RIGHT('00' + LTRIM(sc.month),2) + RIGHT('00' + LTRIM(sc.day),2) AS Date), 105) as date, 
            cast(CAST(sc.year as char(4)) + RIGHT('00' + LTRIM(sc.month),2) + RIGHT('00' + LTRIM(sc.day),2) AS Datetime) as originalDate, e.rhEmployeeNumber, d3.name as department

            FROM Employees e, SchedulesChanges sc, Schedules s, Schedules s2, Department d3

            WHERE e.deletedAt IS NULL AND sc.deletedAt IS NULL AND e.idDepartment = d3.idDepartment 
            AND e.idEmployees = sc.idEmployee AND s.idSchedules = sc.idScheduleAfter AND s2.idSchedules = idScheduleBefore
            AND e.idEmployees in ({0}) AND cast(CAST(sc.year as char(4)) + RIGHT('00' + LTRIM(sc.month),2) + RIGHT('00' + LTRIM(sc.day),2) AS Datetime) BETWEEN '{1}' AND '{2}'

            ORDER BY originalDate",
             ToSqlInList(listIdEmployees), Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

            DataSet ds = GetFromDB(cmd);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }
            // Failure path logs the SQL and the employee list, then returns null.
            Log.Info(cmd);
            Log.Error("Error GetAllChanges (" + listIdEmployees + ")!");
            return null;
        }

        /// <summary>
        /// Returns all live approval records whose idGeneral is in the given list, newest first,
        /// with every column of Approvals. The list passes through
        /// Parameters.CheckGuidStartAndEndChars and goes into IN (...) as returned.
        /// </summary>
        public DataTable GetApprovalsById(string idGeneral)
        {
            string cmd = string.Format(@"SELECT *
                                            FROM Approvals
                                            WHERE deletedAt IS NULL AND idGeneral in ({0}) 
                                            ORDER BY createdAt DESC ", Parameters.CheckGuidStartAndEndChars(idGeneral));

            DataSet ds = GetFromDB(cmd);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }
            Log.Info(cmd);
            Log.Error("Error GetApprovalsById (" + idGeneral + ")!");
            return null;
        }

        /// <summary>
        /// Records one approval step for the item identified by idGeneral, storing approved as an
        /// integer via Parameters.BoolToInt. Like the index insert, it returns the new GUID, or
        /// "-1" when ExecuteScalar gives a negative result.
        /// </summary>
        public string AddApprovals(string typeOfApproval, string idGeneral, string idEmployeesWhoApproved, int numberOfApprovals, int levelOfApproval, bool approved)
        {
            string newId = Guid.NewGuid().ToString();

            string cmd = string.Format(@"SET DATEFORMAT ymd
                INSERT INTO [Approvals] (idApprovals, typeOfApproval, idGeneral, idEmployeesWhoApproved, numberOfApprovals, levelOfApproval, approved, createdAt)
                    VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}')",
                    newId, typeOfApproval?.Replace("'", "''"), idGeneral?.Replace("'", "''"), idEmployeesWhoApproved?.Replace("'", "''"), numberOfApprovals, levelOfApproval, Parameters.BoolToInt(approved), Parameters.DateTimeNowToString());

            int inserted = ExecuteScalar(cmd, false, false);
            if (inserted >= 0)
                return newId;
            else
                return "-1";
        }

        /// <summary>
        /// Changes the approver, the counters and the approved flag of one approval by key, and
        /// stamps updatedAt. typeOfApproval and idGeneral keep their inserted values, and
        /// soft-deleted rows are not excluded.
        /// </summary>
        public int UpdateApprovals(string idApprovals, string idEmployeesWhoApproved, int numberOfApprovals, int levelOfApproval, bool approved)
        {
            string cmd = string.Format(@"SET DATEFORMAT ymd
                                            UPDATE [Approvals]
                                               SET [idEmployeesWhoApproved] = '{1}', [numberOfApprovals] = '{2}', levelOfApproval = '{3}', approved = '{4}', updatedAt = '{5}'
                                             WHERE idApprovals = '{0}'",
                                            idApprovals?.Replace("'", "''"), idEmployeesWhoApproved?.Replace("'", "''"), numberOfApprovals, levelOfApproval, Parameters.BoolToInt(approved), Parameters.DateTimeNowToString());

            int updated = ExecuteScalar(cmd, false, false);

            return updated;
        }

        /// <summary>
        /// Soft-deletes one approval. A repeat call matches no row because of the deletedAt IS NULL
        /// test.
        /// </summary>
        public int DeleteApprovals(string idApprovals)
        {
            string cmd = string.Format(@"UPDATE Approvals SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idApprovals = '{0}'",
                                                idApprovals?.Replace("'", "''"), Parameters.DateTimeNowToString());
            int deleted = ExecuteScalar(cmd, false, false);

            return deleted;
        }

        /// <summary>
        /// Turns a comma-separated list into SQL IN items. Entries that parse as whole numbers stay
        /// bare, and everything else becomes a quoted literal with inner quotes doubled. Entries
        /// already wrapped in quotes are unwrapped first, so they are not quoted twice. Example:
        /// "12, 'A''B', x'y" becomes 12,'A''B','x''y'.
        /// </summary>
        private static string ToSqlInList(string list)
        {
            // A null list comes back unchanged.
            if (list == null)
                return list;

            string[] items = list.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                // Whitespace around each entry is trimmed, so " 7" and "7" give the same item.
                string item = items[i].Trim();
                long parsed;
                // Already-quoted entries are unwrapped and their doubled quotes collapsed, then
                // fall through to the requoting below, so 'A''B' comes out exactly as it went in.
                // An entry of a single quote character is too short for this branch and is quoted
                // like plain text, giving ''''.
                if (item.Length >= 2 && item[0] == '\'' && item[item.Length - 1] == '\'')
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                else if (long.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                {
                    // Only integers within long's range stay unquoted, parsed with the invariant
                    // culture. NumberStyles.Integer accepts a leading sign, so -5 stays bare,
                    // while 1.5 or a value past long's range is quoted.
                    items[i] = item;
                    continue;
                }
                // Everything not kept bare is requoted here, including numbers that arrived
                // already in quotes, such as '12'.
                items[i] = "'" + item.Replace("'", "''") + "'";
            }
            return string.Join(",", items);
        }

        /// <summary>
        /// Returns the whole DataSet, not just its first table, of live employees whose
        /// typeOfApproval is not 0, ordered by number. On failure it logs only an error message,
        /// not the SQL.
        /// </summary>
        public DataSet getEmployeesToApprove()
        {
            string cmd = @"SET DATEFORMAT ymd SELECT *
                FROM Employees
                WHERE deletedAt IS NULL 
                AND typeOfApproval <> 0 
                ORDER BY number ";

            DataSet ds = GetFromDB(cmd);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds;
            }
            Log.Error("Error getting getEmployeesDataChangedToApprove");
            return null;
        }

        /// <summary>
        /// Sets an employee's typeOfApproval and enable flag together by id and stamps updatedAt.
        /// enable is written through Parameters.BoolToInt, and the row is matched whether or not it
        /// is soft-deleted. Returns the raw ExecuteScalar result.
        /// </summary>
        public int UpdateEmployeeTypeOfApproval(string idEmployees, int typeOfApproval, bool enable)
        {
            string cmd = string.Format(@"UPDATE Employees SET typeOfApproval = '{1}', enable = '{2}', updatedAt = '{3}' WHERE idEmployees = '{0}'",
                                                idEmployees?.Replace("'", "''"), typeOfApproval, Parameters.BoolToInt(enable), Parameters.DateTimeNowToString());

            int updated = ExecuteScalar(cmd, false, false);

            return updated;
        }

        /// <summary>
        /// Absence list filtered by a state code from 0 to 8, keeping the date range and joins of
        /// getEmployeesAbsencesDetails. The columns add r.idReasons and a.justify and drop the
        /// export and movement colour fields. Only reason.deletedAt is tested in every state;
        /// absence and link deletion are tested case by case.
        /// </summary>
        public DataTable getEmployeesAbsencesDetailsWithStates(string idEmployees, string number, DateTime startDate, DateTime endDate, int state, string rhNumber, string idDepartment)
        {
            string where = "";

            // Filters are tried in order: ids, then number, then rhNumber, and only the first
            // non-empty one is used. Null counts as empty here, unlike in
            // getEmployeesAbsencesDetails.
            if (!string.IsNullOrEmpty(idEmployees))
            {
                idEmployees = Parameters.CheckGuidStartAndEndChars(idEmployees);
                where = String.Format("AND e.idEmployees in ({0})", idEmployees);
            }
            else if (!string.IsNullOrEmpty(number))
            {
                where = String.Format("AND e.number in ({0})", ToSqlInList(number));
            }
            else if (!string.IsNullOrEmpty(rhNumber))
            {
                where = String.Format("AND e.rhEmployeeNumber in ({0})", ToSqlInList(rhNumber));
            }

            // The department condition is added on top of whichever employee filter was chosen, or
            // stands alone when none was. With no employee filter, it lists every absence in that
            // department.
            if (!string.IsNullOrEmpty(idDepartment))
            {
                where += string.Format(" AND e.idDepartment = '{0}' ", idDepartment.Replace("'", "''"));
            }

            // A state outside 0 to 8 matches no case, so cmd stays empty and that empty text is
            // what reaches GetFromDB.
            string cmd = "";

            switch (state)
            {
                // All absences in range, deleted or not, except that absences with one of the
                // three listed reason ids are kept only while not soft-deleted. ea.deletedAt is
                // not tested in this state.
                case 0://Todos os pedidos
                    cmd = string.Format(@"SET dateformat ymd
                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND 
                    (
                        (r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> 'de0032ab-357b-42e9-9188-d61592dbe2c5' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc')
                        OR 
                        ((r.idReasons = '64696ecc-4ffd-4e76-b646-67b947444cbb' OR r.idReasons = 'de0032ab-357b-42e9-9188-d61592dbe2c5' OR r.idReasons = '64696ecc-4ffd-4e76-b646-67b947444cbc') AND a.deletedAt IS NULL)
                    )
                    {0}
                    ORDER BY a.startDate", where, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));
                    break;

                // Live absences and links with both approval flags set to 1.
                case 1://Pedidos Aprovados
                    cmd = string.Format(@"SET dateformat ymd
                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 1 AND a.approvedBySuperior = 1 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL
                    {0}
                    ORDER BY a.startDate", where, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));
                    break;

                // Live absences with both flags still 0, of any reason.
                case 2://Pedidos por aprovar
                    cmd = string.Format(@"SET dateformat ymd
                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 0 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL
                    {0}
                    ORDER BY a.startDate", where, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));
                    break;

                // Live absences with approved = 1 while approvedBySuperior is still 0.
                case 3://Pedidos por aprovar por RH
                    cmd = string.Format(@"SET dateformat ymd
                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 1 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL
                    {0}
                    ORDER BY a.startDate", where, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));
                    break;

                // Soft-deleted absences with at least one flag at 0, excluding the three listed
                // reason ids. A deleted absence with approved = 1 and approvedBySuperior = 0 also
                // satisfies state 5, so these two states can overlap.
                case 4://Pedidos reprovados
                    cmd = string.Format(@"SET dateformat ymd
                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND (a.approved = 0 OR a.approvedBySuperior = 0) AND a.deletedAt IS NOT NULL 
                    AND (r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> 'de0032ab-357b-42e9-9188-d61592dbe2c5' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc')
                    {0}
                    ORDER BY a.startDate", where, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));
                    break;

                // Soft-deleted absences with at least one flag at 1, of any reason.
                case 5://Pedidos Aprovados eliminados
                    cmd = string.Format(@"SET dateformat ymd
                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND (a.approved = 1 OR a.approvedBySuperior = 1) AND a.deletedAt IS NOT NULL 
                    {0}
                    ORDER BY a.startDate", where, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));
                    break;

                // Subset of state 2. An absence with either of the two listed reason ids qualifies
                // only once updatedAt has been set, while all other reasons qualify straight away.
                // Only two of the three ids used in states 0 and 4 appear in this test.
                case 6://Pedidos por submeter
                    cmd = string.Format(@"SET dateformat ymd
                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 0 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL 
                    AND (a.updatedAt IS NOT NULL OR (r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc'))
                    {0}
                    ORDER BY a.startDate", where, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));
                    break;

                // Union of the state 1, 3, 4 and 6 queries. Each branch repeats the {0} filter
                // because string.Format substitutes every occurrence of it. UNION drops rows
                // repeated across branches, and the closing ORDER BY sorts the combined result.
                // Live absences with both flags 0 that state 6 leaves out never appear here.
                case 7://Pedidos aprovados + por aprovar RH + reprovados + por submeter
                    cmd = string.Format(@"SET dateformat ymd

                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 1 AND a.approvedBySuperior = 1 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL
                    {0}

                    UNION

                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 1 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL
                    {0}

                    UNION

                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND (a.approved = 0 OR a.approvedBySuperior = 0) AND a.deletedAt IS NOT NULL 
                    AND (r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> 'de0032ab-357b-42e9-9188-d61592dbe2c5' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc')
                    {0}

                    UNION

                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 0 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL 
                    AND (a.updatedAt IS NOT NULL OR (r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbb' AND r.idReasons <> '64696ecc-4ffd-4e76-b646-67b947444cbc'))
                    {0}

                    ORDER BY a.startDate", where, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));
                    break;
                
                // Live absences with both flags 0 and one of the two listed reason ids, whatever
                // updatedAt holds. Together with state 6 this covers all of state 2, and rows with
                // updatedAt set appear in both.
                case 8://Pedidos por aprovar ausencia
                    cmd = string.Format(@"SET dateformat ymd
                    SELECT e.idEmployees, e.name, e.number, a.idAbsences, a.startDate, a.endDate, a.numberDays, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes,
                    r.name as reasonName, r.backColor, r.textColor, r.countAbsenteeism, r.discountFromExpectedHours, (SELECT COUNT(*) FROM AbsencesJustification aj WHERE aj.idAbsences = a.idAbsences) as totalJustifications, 
                    a.deletedAt, r.idReasons, a.justify
                    FROM Absences a, Reasons r, EmployeeAbsences ea, Employees e
                    WHERE r.deletedAt IS NULL 
                    AND a.idAbsences = ea.idAbsences AND a.reason = r.idReasons AND ea.idEmployee = e.idEmployees
                    AND a.startDate BETWEEN '{1}' AND '{2}' 
                    AND a.approved = 0 AND a.approvedBySuperior = 0 AND a.deletedAt IS NULL AND ea.deletedAt IS NULL
                    AND (r.idReasons = '64696ecc-4ffd-4e76-b646-67b947444cbb' OR r.idReasons = '64696ecc-4ffd-4e76-b646-67b947444cbc')
                    {0}
                    ORDER BY a.startDate", where, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));
                    break;
                
            }

            // Same failure handling as the other readers: the SQL is logged and null returned when
            // no table comes back.
            DataSet ds = GetFromDB(cmd);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
            }
            Log.Info(cmd);
            return null;
        }    
    }
}
