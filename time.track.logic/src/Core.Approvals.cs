/*
 * Validates and books absence requests against yearly vacation balances and quota ("contingent")
 * balances, averages task production over a look-back window, and decides and records approvals,
 * tracking entries and mailbox alerts. All data comes from and goes back to `_logic.DbMethods`,
 * and approval behaviour is switched by flags in `_logic.Parameters`. For approvals,
 * `CheckApprovedOrNot` reads the stored approvals record for a request to decide whether it now
 * counts as approved. `AddOrUpdateApprovals` writes the same record: approver list, approval count
 * and reached level. Every public method catches its own exceptions and logs them, prefixed with
 * the account id when `UseCloud` is set. It then returns a default value, so callers cannot tell a
 * failure from a normal result.
 */
using log4net;
using System;
using System.Data;
using System.Linq;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Recounts the used amount of each of the employee's quota rows that covers `date` and
        /// belongs to a contingent linked to `reason`. The count runs over all of that reason's
        /// absences in the row's whole period, so it replaces the stored value rather than adding
        /// to it. Exceptions are logged and swallowed.
        /// </summary>
        public void RecalcEmployeeContingentValues(string idEmployee, DateTime date, string reason)
        {
            try
            {
                // Quota value rows loaded for this employee and date; each row carries its own
                // period, unit and id, used below.
                DataTable dtTable = _logic.DbMethods.getEmployeeContingentValuesByDate(idEmployee, date);
                // The contingents linked to the reason; each one drives a filter over the
                // employee's quota rows.
                DataTable dtTableReason = _logic.DbMethods.getReasonsContingent(reason);
                foreach (DataRow row in dtTableReason.Rows)
                {
                    // Keeps only the employee's quota rows for this contingent; an employee with
                    // no row for it is skipped.
                    DataRow[] contingents = dtTable.Select(string.Format("idContingent = '{0}' ",
                        row["idContingent"]));
                    if (contingents.Length != 0)
                    {
                        foreach (DataRow rowContingent in contingents)
                        {
                            DateTime startDate = Convert.ToDateTime(rowContingent["startDate"]);
                            DateTime endDate = Convert.ToDateTime(rowContingent["endDate"]);
                            // Both bounds are inclusive: a date equal to startDate or endDate
                            // also recalculates that quota row.
                            if (date >= startDate && date <= endDate)
                            {
                                // Starts at zero, so a period with no absences of this reason
                                // writes 0 and clears any earlier value.
                                double used = 0;
                                bool justDays = false;
                                // A `daysOrHours` value of "1" counts each absence row as one day;
                                // any other value sums hours and minutes.
                                if (rowContingent["daysOrHours"].ToString() == "1")
                                    justDays = true;
                                // Absences are fetched for the quota row's full period, not just
                                // `date`, which is what makes the result a full recount.
                                DataTable dtAbsences = _logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, startDate, endDate, reason);
                                if (dtAbsences != null && dtAbsences.Rows.Count > 0)
                                {
                                    foreach (DataRow rowAbs in dtAbsences.Rows)
                                    {
                                        if (justDays)
                                            used = used + 1;
                                        else
                                        {
                                            // Hours mode example: rows of 2h30 and 1h15 give 2 +
                                            // 0.5 + 1 + 0.25 = 3.75 hours used.
                                            int hours = Convert.ToInt32(rowAbs["hours"]);
                                            int minutes = Convert.ToInt32(rowAbs["minutes"]);
                                            used = used + hours;
                                            used = used + ((double)minutes / 60.0);
                                        }
                                    }
                                }
                                // Rounding to two decimals keeps fractional minutes short: a
                                // single 20-minute absence gives 0.333… stored as 0.33.
                                used = Math.Round(used, 2);
                                _logic.DbMethods.updateEmployeeContingentValues(rowContingent["idEmployeesContingentValues"].ToString(), used);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log prefix is the account id plus a space only when `UseCloud` is set,
                // otherwise empty.
                time.track.utils.Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }
        }

        /// <summary>
        /// Checks whether an absence with `reason` can be taken from `startDate` to `endDate`. It
        /// returns an empty string when allowed, or when the reason is unknown or an exception
        /// occurs. Otherwise it returns a localized message ending with the employee number. The
        /// checks run in order: vacation balance on insert, then minimum and maximum day counts,
        /// then quota balance. On insert or reason change, the quota check also writes the new used
        /// amount to the first quota row with room.
        /// </summary>
        public string CheckReasonsContingent(string idEmployee, string emplNumber,
                                            string reason, DateTime startDate, DateTime endDate,
                                            bool diasSeguidos, bool insert, bool reasonChanged = false)
        {
            try
            {
                // The reason is looked up in the cached auxiliary reasons table; when it is not
                // found, no check runs and the method returns "".
                DataRow[] dtAux = _logic.Parameters.AllAuxTab.Reasons.Select(
                        string.Format("idReasons = '{0}' ", reason));
                if (dtAux.Length != 0)
                {
                    int minDuration = Convert.ToInt32(dtAux[0]["minDuration"]);
                    int maxDuration = Convert.ToInt32(dtAux[0]["maxDuration"]);
                    bool adjustFixedPeriod = Convert.ToBoolean(dtAux[0]["adjustFixedPeriod"]);
                    bool separateFixedPeriod = Convert.ToBoolean(dtAux[0]["separateFixedPeriod"]);
                    // These two flags are stored as numbers; converting through `ToInt32` turns 0
                    // into false and any other value into true.
                    bool discountFromVacations = Convert.ToBoolean(Convert.ToInt32(dtAux[0]["discountFromVacations"]));
                    bool reasonNeedContingent = Convert.ToBoolean(Convert.ToInt32(dtAux[0]["needContingent"]));

                    int days = 0;
                    // Requested length in whole days, plus one when the leftover part is 7 hours
                    // or more. For example, Mon 09:00 to Wed 18:00 is 2 days 9 hours, giving 3. A
                    // same-day request from 09:00 to 13:00 gives 0.
                    TimeSpan interval = endDate - startDate;
                    int numberOfDays = interval.Days;
                    if (interval.Hours >= 7)
                        numberOfDays++;
                    // The vacation balance is checked only when inserting, so edits of existing
                    // absences skip this check.
                    if (discountFromVacations && insert)
                    {
                        DataTable dtResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, startDate.Year);
                        // When no summary row exists for the start year, one is calculated and
                        // then reloaded before the check.
                        if (dtResume.Rows.Count < 1)
                        {
                            _logic.Core.CalcVacationsResume(idEmployee, startDate.Year);
                            dtResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, startDate.Year);
                        }
                        if (dtResume != null && dtResume.Rows.Count > 0)
                        {
                            double total = Convert.ToDouble(dtResume.Rows[0]["total"]);
                            double olderTotal = Convert.ToDouble(dtResume.Rows[0]["older"]);
                            // The balance carried from earlier years counts only when it has been
                            // approved.
                            if (!Convert.ToBoolean(dtResume.Rows[0]["olderApproved"]))
                                olderTotal = 0;
                            double used = Convert.ToDouble(dtResume.Rows[0]["used"]);
                            // Example: total 22, approved older balance 3 and used 10 give 15
                            // available, so a request counted as 16 days is refused.
                            double available = (total + olderTotal) - used;
                            if (numberOfDays > available)
                                return Resources.Localization.Resx.CannotSelectMoreDaysThanTheDaysYouHaveAvailable + " " + emplNumber + "!";
                        }
                    }

                    // Walks each calendar day from `startDate` to `endDate`, keeping `startDate`'s
                    // time of day. For example, Mon 09:00 to Wed 18:00 visits Mon, Tue and Wed at
                    // 09:00. It builds both `days` (qualifying days) and `hoursTotalSum` (absence
                    // hours).
                    double hoursTotalSum = 0;
                    DateTime nextDay = startDate;
                    TimeSpan sevenHours = new TimeSpan(7, 0, 0);
                    while (nextDay <= endDate)
                    {
                        DataTable dtSchedule;
                        bool isLocked;
                        // A day qualifies when the employee has a schedule on it or `diasSeguidos`
                        // is set; otherwise it adds neither days nor hours.
                        if (HasEmployeeSchedule(idEmployee, nextDay, out dtSchedule,
                                                out isLocked, out bool isWorkDay) || diasSeguidos)
                        {
                            // Holidays are skipped only when `diasSeguidos` is false; with it set,
                            // holidays count like any other day.
                            if (VerifyHolidays(nextDay, idEmployee, out isWorkDay, out string typeOfHoliday) && diasSeguidos == false)
                            {
                                nextDay = nextDay.AddDays(1);
                                continue;
                            }
                            bool fixedPeriod1 = false;
                            // Fixed-period bounds default to midnight of the current day. They
                            // only take effect when the schedule row sets the matching fixed flag.
                            DateTime fixedStart1 = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, 0, 0, 0);
                            DateTime fixedStop1 = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, 0, 0, 0);
                            bool fixedPeriod2 = false;
                            DateTime fixedStart2 = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, 0, 0, 0);
                            DateTime fixedStop2 = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, 0, 0, 0);
                            if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                            {
                                try
                                {
                                    // Only the time of day is taken from the schedule's fixed
                                    // times; the date is replaced by the day being visited.
                                    fixedPeriod1 = Convert.ToBoolean(dtSchedule.Rows[0]["fixed1"]);
                                    fixedStart1 = Convert.ToDateTime(dtSchedule.Rows[0]["fixedStart1"]);
                                    fixedStart1 = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, fixedStart1.Hour, fixedStart1.Minute, fixedStart1.Second);
                                    fixedStop1 = Convert.ToDateTime(dtSchedule.Rows[0]["fixedStop1"]);
                                    fixedStop1 = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, fixedStop1.Hour, fixedStop1.Minute, fixedStop1.Second);
                                    fixedPeriod2 = Convert.ToBoolean(dtSchedule.Rows[0]["fixed2"]);
                                    fixedStart2 = Convert.ToDateTime(dtSchedule.Rows[0]["fixedStart2"]);
                                    fixedStart2 = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, fixedStart2.Hour, fixedStart2.Minute, fixedStart2.Second);
                                    fixedStop2 = Convert.ToDateTime(dtSchedule.Rows[0]["fixedStop2"]);
                                    fixedStop2 = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, fixedStop2.Hour, fixedStop2.Minute, fixedStop2.Second);
                                }
                                catch (Exception ex)
                                {
                                    // If reading a column fails, values assigned before the
                                    // failing column are kept and the rest keep their midnight or
                                    // false defaults.
                                    time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error: startPreviousDay not defined. Use default (false)", ex);
                                }
                            }

                            // Each qualifying day counts here, even one whose computed hours come
                            // out as zero.
                            days = days + 1;

                            // The bounds restart from the full request every day and are then
                            // clamped to that day's fixed periods. For example, a request from Mon
                            // 08:00 to Wed 17:00 with fixed periods 09:00–13:00 and 14:00–18:00 is
                            // clamped on Tue to Tue 09:00–18:00.
                            DateTime localStartDate = startDate;
                            DateTime localEndDate = endDate;
                            if (adjustFixedPeriod)
                            {
                                // With both fixed periods set, the window runs from the first
                                // period's start to the second period's stop.
                                if (fixedPeriod1 && fixedPeriod2)
                                {
                                    if (localStartDate < fixedStart1)
                                        localStartDate = fixedStart1;
                                    if (localEndDate > fixedStop2)
                                        localEndDate = fixedStop2;
                                }
                                else if (fixedPeriod1)
                                {
                                    if (localStartDate < fixedStart1)
                                        localStartDate = fixedStart1;
                                    if (localEndDate > fixedStop1)
                                        localEndDate = fixedStop1;
                                }
                                else if (fixedPeriod2)
                                {
                                    if (localStartDate < fixedStart2)
                                        localStartDate = fixedStart2;
                                    if (localEndDate > fixedStop2)
                                        localEndDate = fixedStop2;
                                }
                            }
                            TimeSpan hoursTotal = new TimeSpan(0, 0, 0, 0);
                            // Requests counted as more than one day, or any request when
                            // `diasSeguidos` is false, go through `CalculateAbsenceTime`. A
                            // request of at most one day with `diasSeguidos` set is counted as a
                            // flat 7 hours.
                            if (numberOfDays > 1)
                            {
                                hoursTotal = CalculateAbsenceTime(dtSchedule, nextDay, localStartDate, localEndDate, new TimeSpan(0, 0, 0, 0));
                            }
                            else if (diasSeguidos == false)
                            {
                                hoursTotal = CalculateAbsenceTime(dtSchedule, nextDay, localStartDate, localEndDate, new TimeSpan(0, 0, 0, 0));
                            }
                            else
                                hoursTotal = sevenHours;

                            // Whole days are dropped and only the hour part is kept; for example,
                            // 1 day 3 hours becomes 3 hours.
                            if (hoursTotal.Days >= 1)
                                hoursTotal = hoursTotal.Subtract(new TimeSpan(hoursTotal.Days, 0, 0, 0));
                            hoursTotalSum = hoursTotalSum + hoursTotal.TotalHours;
                        }
                        nextDay = nextDay.AddDays(1);
                    }

                    // The summed hours are rounded to two decimals before they are compared with
                    // hour balances.
                    hoursTotalSum = Math.Round(hoursTotalSum, 2);
                    // A limit of 0 means no limit. The limits apply to `days` (qualifying days
                    // visited), not to `numberOfDays`.
                    if (minDuration != 0 && days < minDuration)
                        return Resources.Localization.Resx.NotHaveTheMinimumNumberOfDaysSelectedToUseThisAbsence +
                               " " + emplNumber + "!";
                    if (maxDuration != 0 && days > maxDuration)
                        return Resources.Localization.Resx.HaveSelectedMoreDaysThanAllowedToBeAbleToUseThisAbsenceReason +
                               " " + emplNumber + "!";
                    // The quota check runs only for reasons that need a quota, and only on insert
                    // or when an edit changed the reason.
                    if (reasonNeedContingent)
                    {
                        if (insert || (!insert & reasonChanged))
                        {
                            // Quota values are recalculated from the start date before the
                            // balances are read.
                            CalcEmployeeContingent(idEmployee, null, startDate);
                            DataTable dtGetEmployeeContingentValuesByDate = _logic.DbMethods.getEmployeeContingentValuesByDate(idEmployee, startDate);
                            DataTable dtTableReason = _logic.DbMethods.getReasonsContingent(reason);
                            bool findContingent = false;
                            bool foundBalance = false;
                            // Contingents are tried in table order. The first quota row with
                            // enough room is updated and ends both loops, so at most one row is
                            // written.
                            foreach (DataRow row in dtTableReason.Rows)
                            {
                                DataRow[] contingents = dtGetEmployeeContingentValuesByDate.Select(string.Format("idContingent = '{0}' ",
                                    row["idContingent"]));
                                if (contingents.Length != 0)
                                {
                                    // Set as soon as any matching quota row exists, even if none
                                    // of them has enough balance; this decides which message is
                                    // returned.
                                    findContingent = true;
                                    foreach (DataRow rowContingent in contingents)
                                    {
                                        if (rowContingent["daysOrHours"].ToString() == "1")
                                        {
                                            int balanceDays = Convert.ToInt32(rowContingent["balanceDays"]);
                                            int usedDays = Convert.ToInt32(rowContingent["usedDays"]);
                                            // Example: balance 22, used 20 and a request of 3 days
                                            // give 23 > 22, so this row is skipped and the next
                                            // one is tried.
                                            if (days + usedDays > balanceDays)
                                                continue;
                                            // Stores the new used total, so this check also books
                                            // the usage.
                                            _logic.DbMethods.updateEmployeeContingentValues(rowContingent["idEmployeesContingentValues"].ToString(), days + usedDays);
                                            foundBalance = true;
                                            break;
                                        }
                                        else
                                        {
                                            double balanceHours = Convert.ToDouble(rowContingent["balanceHours"]);
                                            double usedHours = Convert.ToDouble(rowContingent["usedHours"]);
                                            // Example: balance 40 hours, used 35.5 and a request
                                            // of 4.25 give 39.75 ≤ 40, so this row is updated to
                                            // 39.75.
                                            if (hoursTotalSum + usedHours <= balanceHours)
                                            {
                                                _logic.DbMethods.updateEmployeeContingentValues(rowContingent["idEmployeesContingentValues"].ToString(), hoursTotalSum + usedHours);
                                                foundBalance = true;
                                                break;
                                            }
                                            else
                                                continue;
                                        }
                                    }
                                    if (foundBalance)
                                        break;
                                }
                            }
                            // A missing quota and an exhausted quota return different messages.
                            if (!findContingent)
                                return Resources.Localization.Resx.DoesNotHaveNecessaryQuotaToUseAbsence + " " + emplNumber + "!";
                            if (!foundBalance)
                                return Resources.Localization.Resx.TheEmployeeHasNoBalanceToUseThisAbsence + " " + emplNumber + "!";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                time.track.utils.Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }
            // Reached on success and after a logged exception alike; both return "".
            return "";
        }

        /// <summary>
        /// Works out an employee's production index for a task. Type 0 returns the stored value.
        /// Type 1 averages production rows from a window of days before `startDate`, and type 2
        /// from whole months before it. It returns -1 when an exception reaches the outer catch.
        /// </summary>
        public double RecalcTaskManagementProduction(string idEmployees, DateTime startDate, string idTaskManagement,
                                                     int taskManagementIndexType, double taskManagementIndexValue)
        {
            try
            {
                // -1 means no index was passed in; the task's own settings are loaded, and type
                // and value fall back to 0 when the task is not found.
                if (taskManagementIndexType == -1)
                {
                    taskManagementIndexType = 0;
                    taskManagementIndexValue = 0;
                    DataTable dtGetTaskManagementById = _logic.DbMethods.getTaskManagementById(idTaskManagement);
                    if (dtGetTaskManagementById != null && dtGetTaskManagementById.Rows.Count > 0)
                    {
                        taskManagementIndexType = Convert.ToInt32(dtGetTaskManagementById.Rows[0]["taskManagementIndexType"]);
                        taskManagementIndexValue = Convert.ToDouble(dtGetTaskManagementById.Rows[0]["taskManagementIndexValue"]);
                    }
                }
                // An employee-specific index row overrides both the passed-in and the task-level
                // settings.
                DataTable dtGetEmployeesTaskManagementIndex = _logic.DbMethods.getEmployeesTaskManagementIndexByTaskManagement(idEmployees, idTaskManagement);
                if (dtGetEmployeesTaskManagementIndex != null && dtGetEmployeesTaskManagementIndex.Rows.Count > 0)
                {
                    try
                    {
                        taskManagementIndexType = Convert.ToInt32(dtGetEmployeesTaskManagementIndex.Rows[0]["taskManagementIndexType"]);
                        // If the value fails to convert after the type succeeded, the new type is
                        // kept with the earlier value.
                        taskManagementIndexValue = Convert.ToDouble(dtGetEmployeesTaskManagementIndex.Rows[0]["taskManagementIndexValue"]);
                    }
                    catch (Exception ex)
                    {
                        time.track.utils.Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
                    }
                }

                double average = 0;
                // Type values other than 0, 1 or 2 leave the average at 0.
                switch (taskManagementIndexType)
                {
                    case 0:
                        average = taskManagementIndexValue;
                        break;
                    case 1: //Last x days
                        int numDays = 0;
                        double averageSum = 0;
                        // The window ends one second before midnight of `startDate` and starts
                        // `taskManagementIndexValue` days earlier, cut back to midnight. For
                        // example, 10 Mar 14:00 with value 7 queries from 2 Mar 00:00 to 9 Mar
                        // 23:59:59.
                        DateTime start = startDate.Date.AddSeconds(-1);
                        DateTime end = start.AddDays(-taskManagementIndexValue);
                        DataTable dtGetTaskManagementProduction = _logic.DbMethods.getTaskManagementProductionByDateAndIdEmployees(end.Date, start, idEmployees);
                        if (dtGetTaskManagementProduction != null && dtGetTaskManagementProduction.Rows.Count > 0)
                        {
                            foreach (DataRow row in dtGetTaskManagementProduction.Rows)
                            {
                                // The divisor is the number of rows returned, not the number of
                                // days in the window; with no rows, the average stays 0.
                                numDays = numDays + 1;
                                averageSum = averageSum + Convert.ToDouble(row["average"]);
                            }
                        }
                        if (numDays > 0)
                            average = Math.Round(averageSum / numDays, 2);
                        break;
                    case 2: //Last x months
                        int numMonths = 0;
                        averageSum = 0;
                        DateTime startMonth = startDate.Date;
                        // The month count is truncated to an integer, so 2.7 becomes 2. For
                        // example, 15 Mar with 2 starts on 1 Jan and ends on the last second of
                        // February, covering the two whole months before the current one.
                        startMonth = startMonth.AddMonths(-(int)taskManagementIndexValue);
                        startMonth = new DateTime(startMonth.Year, startMonth.Month, 1);
                        DataTable dtGetTaskManagementProductionByMonth = _logic.DbMethods.getTaskManagementProductionByDateAndIdEmployees(startMonth, startMonth.AddMonths((int)taskManagementIndexValue).AddSeconds(-1), idEmployees);
                        if (dtGetTaskManagementProductionByMonth != null && dtGetTaskManagementProductionByMonth.Rows.Count > 0)
                        {
                            foreach (DataRow row in dtGetTaskManagementProductionByMonth.Rows)
                            {
                                // As for days, each returned row counts once in the divisor.
                                numMonths = numMonths + 1;
                                averageSum = averageSum + Convert.ToDouble(row["average"]);
                            }
                        }
                        if (numMonths > 0)
                            average = Math.Round(averageSum / numMonths, 2);
                        break;
                }
                return average;
            }
            catch (Exception ex)
            {
                time.track.utils.Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }
            return -1;
        }

        /// <summary>
        /// Returns true when the request counts as approved. That holds for a self-made request
        /// with `automaticApproval` set, for a type whose approval is not required, and when no
        /// level or count rule applies. It also holds when the required level or number of
        /// approvals is reached, counting the current approval when `isToApprove` is set. It
        /// returns false otherwise, and after a logged exception.
        /// </summary>
        public bool CheckApprovedOrNot(bool onlyIsData, string type, string idGeneral, string idEmployeeMakesRequest,
                                        string idEmployeeForWichIsRequest, bool automaticApproval, bool insert, bool isToApprove)
        {
            bool needApproval = false;
            try
            {
                // When the employees match, `automaticApproval` alone decides the result and no
                // parameters are read.
                if (idEmployeeForWichIsRequest == idEmployeeMakesRequest)
                    needApproval = automaticApproval;
                else
                {
                    DataTable dtTableApprovals = new DataTable();
                    // The stored approvals record is read only for an edit of an existing item. On
                    // insert, or when the id is "-1", the empty table counts as zero approvals at
                    // level 0.
                    if (!insert && idGeneral != "-1")
                        dtTableApprovals = _logic.DbMethods.GetApprovalsById(idGeneral);

                    // Types not listed here, or with their approval flag off, fall through to the
                    // final else and count as approved.
                    if ((type == "vacations" && _logic.Parameters.ApprovalVacationsRequired) ||
                        (type == "absences" && _logic.Parameters.ApprovalAbsencesRequired) ||
                        (type == "moviments" && _logic.Parameters.ApprovalMovimentsRequired) ||
                        (type == "extraHours" && _logic.Parameters.ApprovalExtraHoursRequired) ||
                        (type == "newEmployee" && _logic.Parameters.ApprovalNewEmployeesRequired) ||
                        (type == "editEmployee" && _logic.Parameters.ApprovalEditEmployeesRequired) ||
                        (type == "deleteEmployee" && _logic.Parameters.ApprovalDeleteEmployeesRequired))
                    {
                        // Level-based approval applies only to vacations, absences, movements and
                        // extra hours; the employee types go to the count rule or are approved
                        // outright.
                        if (_logic.Parameters.ApprovalByLevels &&
                            ((type == "vacations" && _logic.Parameters.ApprovalByLevelsVacations) ||
                             (type == "absences" && _logic.Parameters.ApprovalByLevelsAbsences) ||
                             (type == "moviments" && _logic.Parameters.ApprovalByLevelsMoviments) ||
                             (type == "extraHours" && _logic.Parameters.ApprovalByLevelsExtraHours)))
                        {
                            int levelOfApproval = 0;
                            int customLevel = -1;
                            // For an absence with custom levels, the last entry of the comma list
                            // sets the final level needed. For example, "1,3" gives 3, and a
                            // non-numeric last entry gives -1, meaning no custom limit.
                            if (type == "absences" && idGeneral != "-1")
                            {
                                DataTable custDataTable = _logic.DbMethods.GetAbsence(idGeneral);
                                if (custDataTable != null && custDataTable.Rows.Count > 0 &&
                                    !Convert.ToBoolean(custDataTable.Rows[0]["allSuperiorLevels"]))
                                {
                                    string[] levels = custDataTable.Rows[0]["customApprovalLevels"].ToString().Split(',');
                                    if (levels.Length != 0)
                                    {
                                        if (!int.TryParse(levels[levels.Length - 1], out customLevel))
                                            customLevel = -1;
                                    }
                                }
                            }

                            if (dtTableApprovals.Rows.Count > 0)
                                levelOfApproval = Convert.ToInt32(dtTableApprovals.Rows[0]["levelOfApproval"]);
                            DataTable dtTableEmployeeSuperiors = _logic.DbMethods.GetEmployeeSuperior(idEmployeeForWichIsRequest);
                            // When approving, the approver's own level among the subject's
                            // superiors raises the reached level if it is higher.
                            if (isToApprove)
                            {
                                foreach (DataRow rowSuphigh in dtTableEmployeeSuperiors.Rows)
                                {
                                    if (rowSuphigh["idEmployeesSuperior"].ToString() == idEmployeeMakesRequest)
                                    {
                                        if (levelOfApproval < Convert.ToInt32(rowSuphigh["level"]))
                                        {
                                            levelOfApproval = Convert.ToInt32(rowSuphigh["level"]);
                                            break;
                                        }
                                    }
                                }
                            }

                            // Counts as approved when the employee has no superiors, or when the
                            // reached level equals or passes the level in the last superior row.
                            // It also counts when a custom final level exists and is reached.
                            // Example: superior levels 1, 2, 3, stored level 1 and an approver at
                            // level 3 give 3 ≥ 3, so the result is true.
                            if (dtTableEmployeeSuperiors.Rows.Count == 0 ||
                                (levelOfApproval >= Convert.ToInt32(dtTableEmployeeSuperiors.Rows[dtTableEmployeeSuperiors.Rows.Count - 1]["level"])) ||
                                (customLevel > -1 && levelOfApproval >= customLevel))
                                needApproval = true;
                        }
                        else if (_logic.Parameters.RequiredNumberOfApprovals)
                        {
                            // Absences may carry their own required count; only a parsed value
                            // above 0 replaces the global setting.
                            int requiredNumberOfApprovals = _logic.Parameters.NumberOfApprovals;
                            if (type == "absences" && idGeneral != "-1")
                            {
                                DataTable custDataTable = _logic.DbMethods.GetAbsence(idGeneral);
                                if (custDataTable != null && custDataTable.Rows.Count > 0)
                                {
                                    int requiredNumberApprovalsClassification;
                                    if (int.TryParse(custDataTable.Rows[0]["numberOfApprovalsRequired"].ToString(), out requiredNumberApprovalsClassification))
                                    {
                                        if (requiredNumberApprovalsClassification > 0)
                                            requiredNumberOfApprovals = requiredNumberApprovalsClassification;
                                    }
                                }
                            }
                            // The approval being given counts as one, plus the stored count. For
                            // example, a required count of 2 with 1 stored and `isToApprove` set
                            // gives 2, so the result is true.
                            int numberOfApprovals = 0;
                            if (isToApprove)
                                numberOfApprovals = 1;
                            if (dtTableApprovals.Rows.Count > 0)
                                numberOfApprovals = numberOfApprovals + Convert.ToInt32(dtTableApprovals.Rows[0]["numberOfApprovals"]);
                            if (numberOfApprovals >= requiredNumberOfApprovals)
                                needApproval = true;
                        }
                        else
                            needApproval = true;
                    }
                    else needApproval = true;
                }
            }
            catch (Exception ex)
            {
                time.track.utils.Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }
            return needApproval;
        }

        /// <summary>
        /// Records one approval step in the approvals record of `idGeneral`. For an existing
        /// record, it returns -2 when the approver is already listed. Otherwise, when `isToApprove`
        /// is set, it appends the approver and updates the count or level. When no record exists,
        /// one is always created. Every other path returns 1, including after a logged exception.
        /// </summary>
        public int AddOrUpdateApprovals(string type, string idGeneral, string idEmployeeMakesRequest,
                                        string idEmployeeForWichIsRequest, bool approved, bool isToApprove)
        {
            try
            {
                string idApprovals = "";
                int numberOfApprovals = 0;
                int levelOfApproval = 0;
                string listIdEmployees = "";
                DataTable dtTableApprovals = _logic.DbMethods.GetApprovalsById(idGeneral);
                if (dtTableApprovals != null && dtTableApprovals.Rows.Count > 0)
                {
                    DataRow dtTableApprovalsRow = dtTableApprovals.Rows[0];
                    idApprovals = dtTableApprovalsRow["idApprovals"].ToString();
                    listIdEmployees = dtTableApprovalsRow["idEmployeesWhoApproved"].ToString();
                    numberOfApprovals = Convert.ToInt32(dtTableApprovalsRow["numberOfApprovals"]);
                    levelOfApproval = Convert.ToInt32(dtTableApprovalsRow["levelOfApproval"]);
                    // The check is a substring test on the ';'-separated approver list, and
                    // returning -2 leaves the record unchanged.
                    if (listIdEmployees.Contains(idEmployeeMakesRequest))
                        return -2;

                    // An existing record with `isToApprove` false is left untouched and the method
                    // still returns 1.
                    if (isToApprove)
                    {
                        UpdateApproval(ref listIdEmployees, idEmployeeMakesRequest, ref numberOfApprovals, ref levelOfApproval, 
                            type, idEmployeeForWichIsRequest, approved, idGeneral);
                        _logic.DbMethods.UpdateApprovals(idApprovals, listIdEmployees, numberOfApprovals, levelOfApproval, approved);
                    }
                }
                else
                {
                    if (isToApprove)
                    {
                        UpdateApproval(ref listIdEmployees, idEmployeeMakesRequest, ref numberOfApprovals, ref levelOfApproval, 
                            type, idEmployeeForWichIsRequest, approved, idGeneral);
                    }
                    else
                    {
                        // On creation without an approval, only absences under level rules get a
                        // starting level, through the custom-level skip in
                        // `AdjustLevelOfApproval`.
                        if (_logic.Parameters.ApprovalByLevels &&
                            type == "absences" && _logic.Parameters.ApprovalByLevelsAbsences) //create mode
                            AdjustLevelOfApproval(type, idGeneral, ref levelOfApproval, approved);
                    }
                    _logic.DbMethods.AddApprovals(type, idGeneral, listIdEmployees, numberOfApprovals, levelOfApproval, approved);
                }
            }
            catch (Exception ex)
            {
                time.track.utils.Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }

            return 1;
        }

        /// <summary>
        /// Applies one approver to the in-memory record values that the caller then saves. The
        /// approver is appended to the ';'-separated list, so "" becomes "A" and "A" becomes "A;B".
        /// Then either the level is raised (level rules) or the count goes up by one (count rule).
        /// </summary>
        private void UpdateApproval(ref string listIdEmployees,
                                    string idEmployeeMakesRequest, 
                                    ref int numberOfApprovals,
                                    ref int levelOfApproval,
                                    string type, 
                                    string idEmployeeForWichIsRequest,
                                    bool approved, 
                                    string idGeneral)
        {
            if (!string.IsNullOrEmpty(listIdEmployees))
                listIdEmployees = listIdEmployees + ";";
            listIdEmployees = listIdEmployees + idEmployeeMakesRequest;

            // Passing false restricts the test to the level rule, so the count rule is handled by
            // the branch below.
            if (IsApprovalByLevelsRequired(type, false))
            {
                AdjustLevelOfApproval(type, idGeneral, ref levelOfApproval, approved, 
                    idEmployeeMakesRequest, idEmployeeForWichIsRequest);
            }
            else if (_logic.Parameters.RequiredNumberOfApprovals)
            {
                numberOfApprovals++;
            }
        }

        /// <summary>
        /// True when level approval is enabled globally and for this type. With `numberOfApprovals`
        /// set, it is also true whenever a required number of approvals is configured.
        /// </summary>
        private bool IsApprovalByLevelsRequired(string type, bool numberOfApprovals)
        {
            return (_logic.Parameters.ApprovalByLevels &&
                                    ((type == "vacations" && _logic.Parameters.ApprovalByLevelsVacations) ||
                                    (type == "absences" && _logic.Parameters.ApprovalByLevelsAbsences) ||
                                    (type == "moviments" && _logic.Parameters.ApprovalByLevelsMoviments) ||
                                    (type == "extraHours" && _logic.Parameters.ApprovalByLevelsExtraHours)))
                                    || (numberOfApprovals && _logic.Parameters.RequiredNumberOfApprovals);
        }


        private void AdjustLevelOfApproval(string type, string idGeneral, ref int levelOfApproval, bool approved,
                                                            string idEmployeeMakesRequest = null,
                                                            string idEmployeeForWichIsRequest = null)
        {
            // The level is raised from the approver's superior row only when both employee ids are
            // given; the create-mode call passes neither.
            if (!string.IsNullOrEmpty(idEmployeeMakesRequest) && !string.IsNullOrEmpty(idEmployeeForWichIsRequest))
            {
                DataTable dtTableEmployeeSuperiors = _logic.DbMethods.GetEmployeeSuperior(idEmployeeForWichIsRequest);
                foreach (DataRow rowSuphigh in dtTableEmployeeSuperiors.Rows)
                { 
                    if (rowSuphigh["idEmployeesSuperior"].ToString() == idEmployeeMakesRequest &&
                        levelOfApproval < Convert.ToInt32(rowSuphigh["level"]))
                    {
                        levelOfApproval = Convert.ToInt32(rowSuphigh["level"]);
                        break;
                    }
                }
            }

            // For a not-yet-approved absence with custom levels, the level advances until the next
            // level appears in the custom list. For example, level 0 with "2,3" moves to 1 and
            // stops, because level 2 is next.
            if (type == "absences" && idGeneral != "-1" && !approved)
            {
                DataTable custDataTable = _logic.DbMethods.GetAbsence(idGeneral);
                if (custDataTable != null && custDataTable.Rows.Count > 0 &&
                    !Convert.ToBoolean(custDataTable.Rows[0]["allSuperiorLevels"]))
                {
                    string customApprovalLevels = custDataTable.Rows[0]["customApprovalLevels"].ToString();
                    // The cap of 20 ends the loop when no later level is found in the list.
                    while (!customApprovalLevels.Contains((levelOfApproval + 1).ToString()) && levelOfApproval < 20)
                        levelOfApproval++;
                }
            }
        }

        /// <summary>
        /// Keeps a single tracking record per `idGeneral`. An existing record gets the acting
        /// employee added to its approved or deleted list. When none exists, a record is created
        /// and its flags are set at once. The acting employee defaults to the authenticated user
        /// when none is given.
        /// </summary>
        public void CheckTrackingRequests(string idGeneral, string type, string idEmployee, bool approved, bool delete,
                                            string idEmployeeApproveReject = "")
        {
            try
            {
                idEmployeeApproveReject = string.IsNullOrEmpty(idEmployeeApproveReject) ? 
                    _logic.Parameters.UserAutentication.IdEmployee : idEmployeeApproveReject;

                DataTable dtTableTrackingRequests = _logic.DbMethods.getTrackingRequestsByIdGeneral(idGeneral);
                if (dtTableTrackingRequests != null && dtTableTrackingRequests.Rows.Count > 0)
                {
                    string idTrackingRequests = dtTableTrackingRequests.Rows[0]["idTrackingRequests"].ToString();
                    string listEmployeesApproved = dtTableTrackingRequests.Rows[0]["idEmployeesApprovedRejected"].ToString();
                    string listEmployeesDeleted = dtTableTrackingRequests.Rows[0]["idEmployeesDeleted"].ToString();

                    // When neither flag is set, an existing tracking record is left unchanged.
                    if (approved || delete)
                    {
                        UpdateApprovalAndDeletion(type, approved, delete, idEmployeeApproveReject, idTrackingRequests, ref listEmployeesApproved, ref listEmployeesDeleted);
                    }
                }
                else
                {
                    // A new record stores the current time and the acting employee as the first
                    // approver or rejecter.
                    string idTrackingRequests = _logic.DbMethods.addTrackingRequests(type, idGeneral, idEmployee, DateTime.Now,
                        idEmployeeApproveReject);
                    HandleNewTrackingRequest(idTrackingRequests, approved, delete, idEmployeeApproveReject);
                }
            }
            catch (Exception ex)
            {
                time.track.utils.Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }
        }

        /// <summary>
        /// Under level or count rules, each distinct employee is appended to the approved or
        /// deleted list. Otherwise only the first approval and the first deletion are recorded, and
        /// later ones are ignored.
        /// </summary>
        private void UpdateApprovalAndDeletion(string type, bool approved, bool delete, string idEmployeeApproveReject,
                                       string idTrackingRequests, ref string listEmployeesApproved, ref string listEmployeesDeleted)
        {
            if (IsApprovalByLevelsRequired(type, true))
            {
                // The substring check keeps the same employee from being appended twice.
                if (approved && !listEmployeesApproved.Contains(idEmployeeApproveReject))
                {
                    UpdateListAndDb(ref listEmployeesApproved, idEmployeeApproveReject, idTrackingRequests, approved, true);
                }

                if (delete && !listEmployeesDeleted.Contains(idEmployeeApproveReject))
                {
                    UpdateListAndDb(ref listEmployeesDeleted, idEmployeeApproveReject, idTrackingRequests, delete, false);
                }
            } 
            else
            {
                if (approved && string.IsNullOrEmpty(listEmployeesApproved))
                {
                    UpdateListAndDb(ref listEmployeesApproved, idEmployeeApproveReject, idTrackingRequests, approved, true);
                }

                if (delete && string.IsNullOrEmpty(listEmployeesDeleted))
                {
                    UpdateListAndDb(ref listEmployeesDeleted, idEmployeeApproveReject, idTrackingRequests, delete, false);
                }
            }
        }

        /// <summary>
        /// Sets the flags on a freshly created tracking record. When both flags are set, approval
        /// is written as "true" and then "false", so the deletion state is what remains.
        /// </summary>
        private void HandleNewTrackingRequest(string idTrackingRequests, bool approved, bool delete, string idEmployeeApproveReject)
        {
            if (approved)
            {
                _logic.DbMethods.updateTrackingRequestsApproved(idTrackingRequests, "true", idEmployeeApproveReject, DateTime.Now);
            }

            if (delete)
            {
                _logic.DbMethods.updateTrackingRequestsApproved(idTrackingRequests, "false", idEmployeeApproveReject, DateTime.Now);
                _logic.DbMethods.updateTrackingRequestsDeleted(idTrackingRequests, "true", idEmployeeApproveReject, DateTime.Now);
            }
        }

        /// <summary>
        /// Appends the employee with a ';' separator and writes the whole list with the status
        /// text. `bool.ToString` produces "True" or "False".
        /// </summary>
        private void UpdateListAndDb(ref string list, string idEmployeeApproveReject, string idTrackingRequests, bool status, bool isApproval)
        {
            if (!string.IsNullOrEmpty(list))
                list += ";";
            list += idEmployeeApproveReject;

            if (isApproval)
            {
                _logic.DbMethods.updateTrackingRequestsApproved(idTrackingRequests, status.ToString(), list, DateTime.Now);
            } else
            {
                _logic.DbMethods.updateTrackingRequestsDeleted(idTrackingRequests, status.ToString(), list, DateTime.Now);
            }
        }


        /// <summary>
        /// Builds a mailbox alert text from the alert type and writes it through `AddMailBox`. For
        /// the first group of types, the text uses `strApprovedDeleted` and the entry is stored
        /// with false. The other types look up the employee's name and number and store with true.
        /// Unknown types, or a missing employee row, store nothing.
        /// </summary>
        public void MailBox(string idEmployee, string idAlertsType, DateTime occurrenceDate, string strApprovedDeleted)
        {
            try
            {
                // Each of these three alert type ids picks its own request-type label for the
                // message.
                if (idAlertsType == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc" ||
                   idAlertsType == "9b2888f4-b719-4c9c-9201-3964eab4e3e6" ||
                   idAlertsType == "48dedf33-5a46-4842-a112-01c15a3f46bb")
                {
                    string typeRequest = "ausência/movimento/férias";
                    if (idAlertsType == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc")
                        typeRequest = "ausência";
                    else if (idAlertsType == "9b2888f4-b719-4c9c-9201-3964eab4e3e6")
                        typeRequest = "movimento";
                    else if (idAlertsType == "48dedf33-5a46-4842-a112-01c15a3f46bb")
                        typeRequest = "férias";
                    // The message combines the label, the `strApprovedDeleted` text and the date
                    // formatted by `Utils.DateTimeToString`.
                    string messageAlert = string.Format("O seu pedido de {0} foi {1} no dia {2}",
                        typeRequest, strApprovedDeleted, Utils.DateTimeToString(occurrenceDate));
                    _logic.DbMethods.AddMailBox(idEmployee, idAlertsType, occurrenceDate, messageAlert, false);
                }
                else if (idAlertsType == "c843159b-7162-46b3-93fa-6620b5e95190" ||
                    idAlertsType == "6534b33a-e945-432a-90fa-645669c3eb03" ||
                    idAlertsType == "520c60be-a294-4a5d-a37a-e2b20fafb567")
                {
                    // The employee row provides the name and number shown in the message; without
                    // it no entry is written.
                    DataTable dtEmplContact = _logic.DbMethods.getEmployee(idEmployee, false);
                    if (dtEmplContact != null && dtEmplContact.Rows.Count > 0)
                    {
                        string typeRequest = "ausência/movimento/férias";
                        if (idAlertsType == "c843159b-7162-46b3-93fa-6620b5e95190")
                            typeRequest = "ausência";
                        else if (idAlertsType == "6534b33a-e945-432a-90fa-645669c3eb03")
                            typeRequest = "movimento";
                        else if (idAlertsType == "520c60be-a294-4a5d-a37a-e2b20fafb567")
                            typeRequest = "férias";
                        string messageAlert = string.Format("O funcionário {0}, com o número {1} submeteu um pedido de {2} na data {3}",
                            dtEmplContact.Rows[0]["name"].ToString(), dtEmplContact.Rows[0]["number"].ToString(), typeRequest, Utils.DateTimeToString(occurrenceDate));
                        _logic.DbMethods.AddMailBox(idEmployee, idAlertsType, occurrenceDate, messageAlert, true);
                    }
                }
                else if (idAlertsType == "08d8268f-7d1f-4cc5-9380-0238302a9f21")
                {
                    // This alert type always uses the same fixed label in its message.
                    DataTable dtEmplContact = _logic.DbMethods.getEmployee(idEmployee, false);
                    if (dtEmplContact != null && dtEmplContact.Rows.Count > 0)
                    {
                        string typeRequest = "férias";
                        string messageAlert = string.Format("O funcionário {0}, com o número {1} desmarcou um dia de {2} na data {3}",
                            dtEmplContact.Rows[0]["name"].ToString(), dtEmplContact.Rows[0]["number"].ToString(), typeRequest, Utils.DateTimeToString(occurrenceDate));
                        _logic.DbMethods.AddMailBox(idEmployee, idAlertsType, occurrenceDate, messageAlert, true);
                    }
                }
                else if (idAlertsType == "employees")
                {
                    DataTable dtEmplContact = _logic.DbMethods.getEmployee(idEmployee, false);
                    if (dtEmplContact != null && dtEmplContact.Rows.Count > 0)
                    {
                        string messageAlert = string.Format("O funcionário {0}, com o número {1} submeteu um pedido de alteração de dados ({2}) na data {3}",
                            dtEmplContact.Rows[0]["name"].ToString(), dtEmplContact.Rows[0]["number"].ToString(), strApprovedDeleted, Utils.DateTimeToString(occurrenceDate));
                        _logic.DbMethods.AddMailBox(idEmployee, idAlertsType, occurrenceDate, messageAlert, true);
                    }
                }
            }
            catch (Exception ex)
            {
                time.track.utils.Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }
        }
    }
}
