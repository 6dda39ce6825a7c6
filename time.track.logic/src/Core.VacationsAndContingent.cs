/*
 * Generates automatic attendance movements for an employee, sorts employees between the lists of
 * those who clocked in, those late and those with faults, and keeps two kinds of per-employee
 * balances: yearly vacation summaries and contingent values. All database work goes through
 * _logic.DbMethods and settings come from _logic.Parameters. Errors in every method except
 * doCoreOperation are caught and written to Shared.Log, with the account id as a prefix when
 * UseCloud is on. verifyAutomaticInsOuts walks forward one day at a time from each configuration's
 * stored last run, then saves a new last run so the next call starts where this one stopped.
 * CalcEmployeeContingent fills the contingent balance for the period that contains a date, and
 * DeleteEmployeeContingent reduces the used days or hours when an absence for a reason is removed.
 */
using System;
using System.Data;
using time.track.utils;
using Data;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Replays every automatic in/out configuration of the employee over the days since its
        /// last run and inserts the movements those days call for. Any exception ends the whole
        /// run, including the rows not yet handled, and is only logged, so the method returns true
        /// in every case.
        /// </summary>
        public bool verifyAutomaticInsOuts(string idEmployee)
        {
            try
            {

                // Each row is one configuration. It holds its own lastRun, its beginDate/endDate
                // validity range, the days to repeat, and either a fixed time with a movement type
                // or the accordingToSchedule flag.
                DataTable dtAutomaticMoviments = _logic.DbMethods.GetEmployeesAutomaticInsOutsToProcess(idEmployee);
                if (dtAutomaticMoviments != null)
                {
                    for (int i = 0; i < dtAutomaticMoviments.Rows.Count; i++)
                    {
                        string idEmployeesAutomaticInsOuts = dtAutomaticMoviments.Rows[i]["idEmployeesAutomaticInsOuts"].ToString();
                        // lastRun is read from every row without a DBNull check, so a
                        // configuration must already carry a last-run date.
                        DateTime lastRun = Convert.ToDateTime(dtAutomaticMoviments.Rows[i]["lastRun"]);
                        DateTime beginDate = Convert.ToDateTime(dtAutomaticMoviments.Rows[i]["beginDate"]);
                        DateTime endDate = Convert.ToDateTime(dtAutomaticMoviments.Rows[i]["endDate"]);
                        // The cursor starts on the day after the last processed one and is set to
                        // 23:59:59 of that day. The comparison with DateTime.Now below therefore
                        // only lets a day through once it has fully ended.
                        lastRun = lastRun.AddDays(1);
                        lastRun = new DateTime(lastRun.Year, lastRun.Month, lastRun.Day, 23, 59, 59);
                        DateTime endDateLimit = endDate.AddHours(23);
                        endDateLimit = endDateLimit.AddMinutes(59);
                        endDateLimit = endDateLimit.AddSeconds(59);

                        // Jumps the cursor forward to the start of the validity range, one day at
                        // a time, when the last run is older than beginDate. Each step keeps the
                        // 23:59:59 time.
                        while (lastRun < beginDate.AddDays(-1))
                        {
                            lastRun = lastRun.AddDays(1);
                            lastRun = new DateTime(lastRun.Year, lastRun.Month, lastRun.Day, 23, 59, 59);
                        }
                        // Processes one day per pass. The loop stops at the first day that has not
                        // yet ended or that lies past the inclusive end of the configuration.
                        while (lastRun < DateTime.Now && lastRun <= endDateLimit)
                        {
                            bool deviceHolidays;
                            string nameHolidays;
                            // Holidays and vacation days are skipped entirely. On those days no
                            // movement is added, but the cursor still advances and the day counts
                            // as run.
                            bool isHoliday = VerifyHolidays(lastRun, idEmployee, out deviceHolidays, out nameHolidays);

                            bool isOnVacations = IsEmployeeOnVacations(idEmployee, lastRun, out _);

                            if (!isHoliday && !isOnVacations)
                            {
                                // daysToRepeat is matched with a substring Contains test against
                                // the single digit worked out from the weekday, so a value that
                                // lists several digits selects all of those weekdays.
                                string valuesDaysWork = dtAutomaticMoviments.Rows[i]["daysToRepeat"].ToString();
                                // 1 - "Sunday", 2 - "Monday", 3 - "Tuesday", 4 - "Wednesday", 5 - "Thursday", 6 - "Friday", 7 - "Saturday"
                                string findDay = "";

                                bool runToday = false;

                                string diaSemana = lastRun.DayOfWeek.ToString();
                                switch (diaSemana)
                                {
                                    case "Sunday": findDay = "1"; break;
                                    case "Monday": findDay = "2"; break;
                                    case "Tuesday": findDay = "3"; break;
                                    case "Wednesday": findDay = "4"; break;
                                    case "Thursday": findDay = "5"; break;
                                    case "Friday": findDay = "6"; break;
                                    case "Saturday": findDay = "7"; break;
                                }
                                if (valuesDaysWork.Contains(findDay))
                                {
                                    runToday = true;
                                }

                                Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "runToday: " + runToday);
                                if (runToday)
                                {
                                    bool runNow = true;
                                    // With onlyAddIfHaveMovements set, the day qualifies only if
                                    // it already has a movement from a device other than the
                                    // identifier that this method passes to addMoviment. This
                                    // keeps earlier automatic movements from counting as proof
                                    // that the employee was present.
                                    if (Convert.ToBoolean(dtAutomaticMoviments.Rows[i]["onlyAddIfHaveMovements"]))
                                    {
                                        runNow = false;
                                        DataTable dtL = _logic.DbMethods.GetLastMovimentFromDate(idEmployee, lastRun);
                                        if (dtL != null && dtL.Rows.Count > 0)
                                        {
                                            foreach (DataRow row in dtL.Rows)
                                            {
                                                if (row["device"].ToString() != "1b427d1e-48e0-43b4-b960-30020af78eaa")
                                                {
                                                    runNow = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (runNow)
                                    {
                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Run today");
                                        // There are two modes. accordingToSchedule takes the entry
                                        // and exit times from the employee's schedule for that
                                        // day. The else branch inserts one movement of a
                                        // configured type at a fixed time.
                                        if (Convert.ToBoolean(dtAutomaticMoviments.Rows[i]["accordingToSchedule"]))
                                        {
                                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "accordingToSchedule");
                                            if (HasEmployeeSchedule(idEmployee, lastRun, out DataTable dtSchedule, out deviceHolidays, out _))
                                            {
                                                // Only a schedule with exactly one row that is not
                                                // marked isento produces movements. Days with split
                                                // or missing schedules are passed over without a log
                                                // entry.
                                                if (dtSchedule != null && dtSchedule.Rows.Count == 1 && !Convert.ToBoolean(dtSchedule.Rows[0]["isento"]))
                                                {
                                                    Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "process automatic in and out");
                                                    DateTime entryHour = Convert.ToDateTime(dtSchedule.Rows[0]["entryHour"]);
                                                    // The schedule's clock times are moved onto the
                                                    // processed day. Only their hour, minute and second
                                                    // parts are kept.
                                                    entryHour = new DateTime(lastRun.Year, lastRun.Month, lastRun.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);
                                                    DateTime startEntryHour = Convert.ToDateTime(dtSchedule.Rows[0]["startEntryHour"]);
                                                    DateTime startEntryDate = entryHour;
                                                    startEntryDate = startEntryDate.AddHours(-startEntryHour.Hour);
                                                    startEntryDate = startEntryDate.AddMinutes(-startEntryHour.Minute);
                                                    startEntryDate = startEntryDate.AddSeconds(-startEntryHour.Second);
                                                    DateTime stopEntryHour = Convert.ToDateTime(dtSchedule.Rows[0]["stopEntryHour"]);
                                                    DateTime stopEntryDate = entryHour;
                                                    stopEntryDate = stopEntryDate.AddHours(stopEntryHour.Hour);
                                                    stopEntryDate = stopEntryDate.AddMinutes(stopEntryHour.Minute);
                                                    stopEntryDate = stopEntryDate.AddSeconds(stopEntryHour.Second);

                                                    DateTime exitHour = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);
                                                    exitHour = new DateTime(lastRun.Year, lastRun.Month, lastRun.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);
                                                    DateTime startExitHour = Convert.ToDateTime(dtSchedule.Rows[0]["startExitHour"]);
                                                    DateTime startExitDate = exitHour;
                                                    startExitDate = startExitDate.AddHours(-startExitHour.Hour);
                                                    startExitDate = startExitDate.AddMinutes(-startExitHour.Minute);
                                                    startExitDate = startExitDate.AddSeconds(-startExitHour.Second);
                                                    DateTime stopExitHour = Convert.ToDateTime(dtSchedule.Rows[0]["stopExitHour"]);
                                                    DateTime stopExitDate = exitHour;
                                                    stopExitDate = stopExitDate.AddHours(stopExitHour.Hour);
                                                    stopExitDate = stopExitDate.AddMinutes(stopExitHour.Minute);
                                                    stopExitDate = stopExitDate.AddSeconds(stopExitHour.Second);

                                                    DateTime timeToChangeDay = Convert.ToDateTime(dtSchedule.Rows[0]["hourToChangeDay"]);

                                                    bool isPreviousDay = Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);

                                                    // An exit earlier than the entry means a shift that
                                                    // runs past midnight, so the exit moves to the next
                                                    // day.
                                                    if (exitHour < entryHour) exitHour = exitHour.AddDays(1);

                                                    // Builds the 24-hour window that counts as this
                                                    // working day. It starts at hourToChangeDay on the
                                                    // processed date, or one day earlier when
                                                    // startPreviousDay is set, and ends one second
                                                    // before the same time the next day.
                                                    DateTime changeDayLimitInf = new DateTime(lastRun.Year, lastRun.Month, lastRun.Day, 0, 0, 0);
                                                    changeDayLimitInf = changeDayLimitInf.AddHours(timeToChangeDay.Hour).AddMinutes(timeToChangeDay.Minute);
                                                    if (isPreviousDay) changeDayLimitInf = changeDayLimitInf.AddDays(-1);
                                                    DateTime changeDayLimitSup = changeDayLimitInf.AddDays(1).AddSeconds(-1);

                                                    // Shifts the whole shift by a day so it lands inside
                                                    // the window. Example with hourToChangeDay 06:00,
                                                    // entry 22:00 and exit 06:00: the exit first becomes
                                                    // next day 06:00 and the window runs from 06:00 to
                                                    // next day 05:59:59. The exit is past the upper
                                                    // limit, so both shift back a day and the shift runs
                                                    // from the previous day 22:00 to this day 06:00.
                                                    if (entryHour < changeDayLimitInf)
                                                    {
                                                        entryHour = entryHour.AddDays(1);
                                                        exitHour = exitHour.AddDays(1);
                                                    }
                                                    if (exitHour > changeDayLimitSup)
                                                    {
                                                        entryHour = entryHour.AddDays(-1);
                                                        exitHour = exitHour.AddDays(-1);
                                                    }


                                                    Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "after initialize entries and exist");
                                                    DataTable dtLastMoviment = _logic.DbMethods.GetLastMovimentFromDateFiltredByMovimentType(idEmployee, lastRun, "47dbbf47-5a16-4c7b-85eb-f85f88e83cce");
                                                    if (dtLastMoviment == null || dtLastMoviment.Rows.Count == 0)
                                                    {
                                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "add moviment of entry");
                                                        _logic.DbMethods.addMoviment(new DateTime(entryHour.Year, entryHour.Month, entryHour.Day, entryHour.Hour, entryHour.Minute, entryHour.Second), idEmployee, "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", "1b427d1e-48e0-43b4-b960-30020af78eaa", string.Empty, _logic.Parameters.UserAutentication.IdUser, "Marcação Automática", "0", "", "", true, true, false, true, 0, true, "");
                                                    }

                                                    dtLastMoviment = _logic.DbMethods.GetLastMovimentFromDateFiltredByMovimentType(idEmployee, lastRun, "15fdeb65-f005-4af2-bce3-b65007b2044a");
                                                    if (dtLastMoviment == null || dtLastMoviment.Rows.Count == 0)
                                                    {
                                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "add moviment of exit");
                                                        _logic.DbMethods.addMoviment(new DateTime(exitHour.Year, exitHour.Month, exitHour.Day, exitHour.Hour, exitHour.Minute, exitHour.Second), idEmployee, "15fdeb65-f005-4af2-bce3-b65007b2044a", "1b427d1e-48e0-43b4-b960-30020af78eaa", string.Empty, _logic.Parameters.UserAutentication.IdUser, "Marcação Automática", "0", "", "", true, true, false, true, 0, true, "");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "not accordingToSchedule");
                                            string time = dtAutomaticMoviments.Rows[i]["time"].ToString();
                                            // The fixed time must have exactly three
                                            // colon-separated parts (hours, minutes, seconds). Any
                                            // other form quietly adds nothing for that day.
                                            string[] timeSplit = time.Split(':');
                                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "time: " + time);
                                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "timeSplit.Length: " + timeSplit.Length);
                                            if (timeSplit.Length == 3)
                                            {
                                                DateTime movDate = new DateTime(lastRun.Year, lastRun.Month, lastRun.Day, Convert.ToInt32(timeSplit[0]), Convert.ToInt32(timeSplit[1]), Convert.ToInt32(timeSplit[2]));
                                                string movType = dtAutomaticMoviments.Rows[i]["movimentType"].ToString();
                                                // Looks for any movement within TimeBetweenMovs
                                                // seconds either side of the planned time. For
                                                // example, with 300 and a planned time of 08:00:00
                                                // the window is 07:55:00 to 08:05:00.
                                                DataTable lastMov = _logic.DbMethods.GetLastEmployeeMovimentsFrominterval(idEmployee, movDate.AddSeconds(-_logic.Parameters.TimeBetweenMovs), movDate.AddSeconds(_logic.Parameters.TimeBetweenMovs), true);
                                                if (lastMov != null && lastMov.Rows.Count > 0)
                                                {
                                                    Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ignore this day ");
                                                    Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "lastMov.Rows.Count: " + lastMov.Rows.Count);
                                                    // continue skips the increment at the end of the
                                                    // loop, so the cursor has to move to the next day
                                                    // here.
                                                    lastRun = lastRun.AddDays(1);
                                                    continue;
                                                }
                                                else
                                                {
                                                    _logic.DbMethods.addMoviment(movDate, idEmployee, movType, "1b427d1e-48e0-43b4-b960-30020af78eaa", string.Empty, _logic.Parameters.UserAutentication.IdUser, "Marcação Automática", "0", "", "", true, true, false, true, 0, true, "");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            lastRun = lastRun.AddDays(1);
                        }
                        // When the loop ends the cursor is one day past the last day handled, so
                        // the day before it is stored. If no day was processed, this writes back
                        // the original last-run date, now set to 23:59:59.
                        _logic.DbMethods.UpdateEmployeesAutomaticInsOutsLastRun(idEmployeesAutomaticInsOuts, lastRun.AddDays(-1));
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "verifyAutomaticInsOuts error ", ex);
            };
            return true;
        }
        /// <summary>
        /// Applies one scheduling event to the employee lists shared by this class. Type 1 marks as
        /// late-out every listed employee who is not in EmployeesIN. Type 2 takes listed employees
        /// off that late list and records a fault for those not on it. Type 0 does nothing, and an
        /// unknown type only logs an error.
        /// </summary>
        public void doCoreOperation(CoreOperations ope)
        {
            switch (ope.OperationType)
            {
                case 1:
                    for (int i = 0; i < ope.Employees.Count; i++)
                    {
                        string element = ope.Employees[i].ToString();
                        bool findIN = false;

                        // Matching compares ToString values, so list entries must use the same id
                        // text as ope.Employees. An employee listed twice in one operation is
                        // added to EmployeesLATEOUT twice.
                        for (int j = 0; (j < EmployeesIN.Count); j++)
                        {
                            if (element == EmployeesIN[j].ToString())
                            {
                                findIN = true;
                                break;
                            }
                        }
                        if (!findIN) EmployeesLATEOUT.Add(element);
                    }
                    break;
                case 2:
                    for (int i = 0; i < ope.Employees.Count; i++)
                    {
                        bool find = false;
                        string element = ope.Employees[i].ToString();
                        // Only the first matching entry is removed. The extra !find test is
                        // redundant with the break, and both end the search at the first match.
                        for (int j = 0; (j < EmployeesLATEOUT.Count) && !find; j++)
                        {
                            if (element == EmployeesLATEOUT[j].ToString())
                            {
                                EmployeesLATEOUT.RemoveAt(j);
                                find = true;
                                break;
                            }
                        }
                        if (!find)
                        {
                            EmployeesFAULTS.Add(element);
                            // The fault is recorded as a one-day absence on DateToday at midnight,
                            // used as both start and end date. A return value of -1 is the only
                            // failure that is checked, and it is just logged.
                            DateTime date = new DateTime(DateToday.Year, DateToday.Month, DateToday.Day, 0, 0, 0);
                            if (_logic.DbMethods.addEmployeeAbsences(element, date, date, 1, "1", "System fault - not appear on respective schedule.", true, 0, 0, "", out string idEmployeeAbsence, true) == -1)
                            {
                                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (doOperation) - error adding employee fault...");
                            }
                        }
                    }
                    break;
                case 3:
                    // Operation type 3 only writes a warning and changes no list.
                    Shared.Log.Warn("WHAT TO DO WHEN A NEW SCHEDULE START??????????????????");
                    break;
                case 0: break;
                default:
                    Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (doCoreOperation) - Unable to find the operationType.");
                    break;
            }
        }






        /// <summary>
        /// Builds or refreshes one employee's vacation summary for a year. The summary holds the
        /// days granted for that year, the days carried over from the previous year, and the used
        /// days and notes already stored.
        /// </summary>
        public void CalcVacationsResume(string idEmployee, int year)
        {
            try
            {

                DataTable dtC = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year);
                // A past year that never had a summary gets an all-zero row and nothing more, so a
                // missed year gives no carry-over credit.
                if (year < DateTime.Now.Year && dtC.Rows.Count == 0)
                {
                    _logic.DbMethods.AddVacationsResume(idEmployee, year, 0, 0, 0, "", "", true);
                    return;
                }
                double lastYearToGet = 0;
                // Carry-over is the previous year's granted days plus its carried-over days, minus
                // its used days. The carried-over part counts only if olderApproved is set.
                // Example: total 22, older 3 not approved, used 20 gives 22 + 0 - 20 = 2.
                DataTable dtLY = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year - 1);
                if (dtLY != null && dtLY.Rows.Count > 0)
                {
                    double lastYearTotal = Convert.ToDouble(dtLY.Rows[0]["total"]);
                    double lastYearUsed = Convert.ToDouble(dtLY.Rows[0]["used"]);
                    double lastYearOlder = Convert.ToDouble(dtLY.Rows[0]["older"]);
                    if (!Convert.ToBoolean(dtLY.Rows[0]["olderApproved"]))
                    {
                        lastYearOlder = 0;
                    }
                    lastYearToGet = lastYearTotal + lastYearOlder - lastYearUsed;
                }

                // The default grant comes from VacationsDays. A summary marked manualyClassified
                // keeps its stored total and skips both the seniority rules and the absence
                // discount below.
                double total = _logic.Parameters.VacationsDays;
                bool manualyClassified = false;
                if (dtC != null && dtC.Rows.Count > 0)
                {
                    manualyClassified = Convert.ToBoolean(dtC.Rows[0]["manualyClassified"]);
                    if (manualyClassified)
                    {
                        total = Convert.ToInt32(dtC.Rows[0]["total"]);
                    }
                }
                if (!manualyClassified)
                {
                    DataTable dtVacationsConfiguration = _logic.DbMethods.GetAllVacationsConfiguration();
                    if (dtVacationsConfiguration != null && dtVacationsConfiguration.Rows.Count > 0)
                    {
                        //calc years to employee
                        DataTable dtE = _logic.DbMethods.getEmployee(idEmployee, false);
                        // Both join dates are stored encrypted and are decrypted before parsing. A
                        // public-function date with a year before 1940 is treated as not set, and
                        // the ordinary join date is used instead.
                        DateTime publicFunctionJoinDate = Convert.ToDateTime(CryptorEngine.Decrypt(dtE.Rows[0]["publicFunctionJoinDate"].ToString()));
                        DateTime normalJoinDate = Convert.ToDateTime(CryptorEngine.Decrypt(dtE.Rows[0]["joinDate"].ToString()));
                        if (publicFunctionJoinDate.Year < 1940)
                        {
                            publicFunctionJoinDate = normalJoinDate;
                        }
                        // Seniority is measured up to today, not up to the year being calculated,
                        // so the rule that applies can change with the date the method runs.
                        int yearsToDate = Utils.CalculateYearsToDate(publicFunctionJoinDate, DateTime.Now);
                        for (int i = 0; i < dtVacationsConfiguration.Rows.Count; i++)
                        {
                            int firstYear = Convert.ToInt32(dtVacationsConfiguration.Rows[i]["firstYear"]);
                            int lastYear = Convert.ToInt32(dtVacationsConfiguration.Rows[i]["lastYear"]);
                            int numberDaysToAdd = Convert.ToInt32(dtVacationsConfiguration.Rows[i]["numberDaysToAdd"]);
                            bool twoDayForEachMonthOfWork = Convert.ToBoolean(dtVacationsConfiguration.Rows[i]["twoDayForEachMonthOfWork"]);
                            bool oneDayForEachMonthOfWork = Convert.ToBoolean(dtVacationsConfiguration.Rows[i]["oneDayForEachMonthOfWork"]);
                            // A configuration applies when seniority falls in the half-open range
                            // from firstYear (included) to lastYear (excluded). Every matching row
                            // adds its numberDaysToAdd, so overlapping rows add up.
                            if (yearsToDate >= firstYear && yearsToDate < lastYear)
                            {
                                if (twoDayForEachMonthOfWork)
                                {
                                    // In the join year only, the grant is prorated by the months
                                    // left after the join month. Example: joining in March gives
                                    // (12 - 3) * 2 = 18 days, and joining in January gives 22,
                                    // which is capped at 20. This replaces the total instead of
                                    // adding to it.
                                    if (normalJoinDate.Year == year)
                                    {
                                        total = 0;
                                        int toAdd = (12 - normalJoinDate.Month) * 2;
                                        if (toAdd > 20) toAdd = 20;
                                        total = toAdd;
                                    }
                                }
                                else if (oneDayForEachMonthOfWork)
                                {
                                    if (normalJoinDate.Year == year)
                                    {
                                        // In the join year with one day per month, joining in
                                        // March gives 12 - 3 = 9 days.
                                        total = 12 - normalJoinDate.Month;
                                    }
                                }
                                total += numberDaysToAdd;
                            }
                        }
                    }

                    double toDiscount = 0;
                    // Absences from the previous year that are flagged to reduce vacations are
                    // each counted as a full day when longer than 300 minutes and as half a day
                    // otherwise. Example: 6 h 00 m is 360 minutes and takes off 1 day, while 4 h
                    // 30 m takes off 0.5.
                    DataTable dtA = _logic.DbMethods.GetEmployeeAbsencesDiscountVacationsNextYear(idEmployee, year - 1, -1);
                    if (dtA != null)
                    {
                        foreach (DataRow row in dtA.Rows)
                        {
                            TimeSpan ts = new TimeSpan(Convert.ToInt32(row["hours"]), Convert.ToInt32(row["minutes"]), 0);
                            if (ts.TotalMinutes > 300)
                            {
                                toDiscount++;
                            }
                            else
                            {
                                toDiscount += 0.5;
                            }
                        }
                    }
                    total -= toDiscount;
                }


                // An existing summary keeps its used days, code and notes, and only total and
                // carry-over are recalculated. A new one starts with zero used days, and its final
                // flag is the negation of ApprovalOlderVacationsRequired.
                if (dtC != null && dtC.Rows.Count > 0)
                {
                    _logic.DbMethods.UpdateVacationsResume(dtC.Rows[0]["idVacationsResume"].ToString(), idEmployee, year, total, Convert.ToDouble(dtC.Rows[0]["used"]), lastYearToGet, dtC.Rows[0]["code"].ToString(), dtC.Rows[0]["notes"].ToString());
                }
                else
                {
                    _logic.DbMethods.AddVacationsResume(idEmployee, year, total, 0, lastYearToGet, "", "", !_logic.Parameters.ApprovalOlderVacationsRequired);
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            };
        }

        /// <summary>
        /// Calculates, for each contingent assigned to the employee, the balance of the sub-period
        /// that contains dateCalc. It then updates the matching value row or inserts a new one.
        /// When dtEmployeeContigent is null it is loaded here, so callers can pass an already
        /// loaded table.
        /// </summary>
        public void CalcEmployeeContingent(string idEmployee, DataTable dtEmployeeContigent, DateTime dateCalc)
        {
            try
            {
                if (dtEmployeeContigent == null) dtEmployeeContigent = _logic.DbMethods.getEmployeeContingent(idEmployee);

                foreach (DataRow row in dtEmployeeContigent.Rows)
                {
                    DateTime sDatec = Convert.ToDateTime(row["startDate"]);
                    DateTime edatec = Convert.ToDateTime(row["endDate"]);
                    int typec = Convert.ToInt32(row["calcValues"]);
                    // fixedValue is converted to an integer before use, so a fractional fixed
                    // value is rounded.
                    double valuesc = Convert.ToInt32(row["fixedValue"]);
                    int periodc = Convert.ToInt32(row["period"]);
                    int dayOrHourC = Convert.ToInt32(row["daysOrHours"]);
                    string idEmployeesContingent = row["idEmployeesContingent"].ToString();
                    string idContingent = row["idContingent"].ToString();

                    // Both bounds are exclusive. A dateCalc exactly equal to the contingent's
                    // start or end date leaves that contingent untouched.
                    if (dateCalc > sDatec && dateCalc < edatec)
                    {
                        bool newRow = true;
                        string idEmployeesContingentValues = "";
                        DateTime startDate = new DateTime();
                        DateTime endDate = new DateTime();
                        DataTable dtEmployeeContigentValuesByIdEmployeesContingent = _logic.DbMethods.getEmployeeContingentValuesByIdEmployeesContingent(idEmployeesContingent);
                        if (dtEmployeeContigentValuesByIdEmployeesContingent != null && dtEmployeeContigentValuesByIdEmployeesContingent.Rows.Count > 0)
                        {
                            // Looks for an existing value row for this date. Type 6 rows only
                            // match when their startDate equals dateCalc exactly. Other types
                            // match any row whose range contains dateCalc, and that row's own
                            // dates then become the calculation period.
                            foreach (DataRow rowValueC in dtEmployeeContigentValuesByIdEmployeesContingent.Rows)
                            {
                                startDate = Convert.ToDateTime(rowValueC["startDate"]);
                                endDate = Convert.ToDateTime(rowValueC["endDate"]);
                                if (typec == 6)
                                {
                                    if (dateCalc == startDate)
                                    {
                                        idEmployeesContingentValues = rowValueC["idEmployeesContingentValues"].ToString();
                                        newRow = false;
                                        break;
                                    }

                                }
                                else if (dateCalc >= startDate && dateCalc <= endDate)
                                {
                                    idEmployeesContingentValues = rowValueC["idEmployeesContingentValues"].ToString();
                                    newRow = false;
                                    break;
                                }
                            }
                        }

                        double calcValue = 0;
                        if (newRow)
                        {
                            startDate = sDatec;
                            endDate = edatec;
                            int dayNumber = -1;
                            // Maps the period code to a length in months: 1, 2, 3, 6 or 12. Code
                            // 6, and any code not listed other than 7, keeps -1 and means the
                            // calendar year of dateCalc. Code 7 keeps the contingent's full start
                            // and end dates.
                            switch (periodc)
                            {
                                case 1: dayNumber = 1; break;
                                case 2: dayNumber = 2; break;
                                case 3: dayNumber = 3; break;
                                case 4: dayNumber = 6; break;
                                case 5: dayNumber = 12; break;
                                case 6: dayNumber = -1; break;
                            }
                            if (periodc != 7)
                            {
                                // Moves the period start forward in whole periods until the
                                // current one reaches dateCalc. Example: start Jan 1, quarterly (3
                                // months), dateCalc May 10. Jan 1 + 3 months - 1 s is before May
                                // 10, so the start becomes Apr 1, and Jul 1 - 1 s is not, so the
                                // loop stops with the period running from Apr 1 to Jun 30
                                // 23:59:59.
                                while (startDate.AddMonths(dayNumber).AddSeconds(-1) < dateCalc && dayNumber != -1)
                                {
                                    startDate = startDate.AddMonths(dayNumber);
                                }

                                endDate = startDate.AddMonths(dayNumber);

                                // The period never runs past the contingent's own end date, and
                                // the last second is removed so the end is inclusive.
                                if (endDate > edatec)
                                    endDate = edatec;
                                endDate = endDate.AddSeconds(-1);
                                if (dayNumber == -1)
                                {
                                    // With a -1 length the result of the loop above is discarded
                                    // and the period is set to Jan 1 through Dec 31 of dateCalc's
                                    // year, both at midnight.
                                    startDate = new DateTime(dateCalc.Year, 1, 1);
                                    endDate = new DateTime(dateCalc.Year, 12, 31);
                                }
                            }
                        }
                        // Calculation types are: 1 fixed value; 2 extra minutes worked on Sundays;
                        // 3 extra minutes on weekdays or holidays; 4 all extra minutes; 5 net
                        // surplus of the previous month; 6 fixed value granted by location. Types
                        // 2 to 5 are converted from minutes to hours.
                        if (typec == 1)
                        {
                            calcValue = valuesc;
                        }
                        else if (typec == 2)
                        {

                            DataTable dt = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee, "", false, false, false, false, false, false);
                            if (dt != null)
                            {
                                foreach (DataRow row1 in dt.Rows)
                                {
                                    // DayOfWeek 0 is Sunday, so only Sunday extra minutes are
                                    // added.
                                    if ((int)Convert.ToDateTime(row1["date"]).DayOfWeek == 0)
                                    {
                                        calcValue += int.Parse(row1["HoursExtra"].ToString());
                                    }
                                }
                            }
                            if (calcValue > 0) calcValue /= 60;

                        }
                        else if (typec == 3)
                        {
                            DataTable dt = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee, "", false, false, false, false, false, false);
                            if (dt != null)
                            {
                                foreach (DataRow row1 in dt.Rows)
                                {
                                    DateTime currentDate = Convert.ToDateTime(row1["date"]);
                                    if (currentDate.DayOfWeek == DayOfWeek.Monday || currentDate.DayOfWeek == DayOfWeek.Tuesday ||
                                        currentDate.DayOfWeek == DayOfWeek.Wednesday || currentDate.DayOfWeek == DayOfWeek.Thursday ||
                                        currentDate.DayOfWeek == DayOfWeek.Friday ||
                                        GetHolidayFromWorkResume(row1, currentDate, idEmployee))
                                    {
                                        calcValue += int.Parse(row1["HoursExtra"].ToString());
                                    }
                                }
                            }
                            if (calcValue > 0) calcValue /= 60;
                        }
                        else if (typec == 4)
                        {
                            DataTable dt = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee, "", false, false, false, false, false, false);
                            if (dt != null)
                            {
                                foreach (DataRow row1 in dt.Rows)
                                {
                                    calcValue += int.Parse(row1["HoursExtra"].ToString());
                                }
                            }
                            if (calcValue > 0) calcValue /= 60;
                        }
                        else if (typec == 5)
                        {
                            // Type 5 looks at the whole calendar month before the period start,
                            // not at the period itself. For a period starting Apr 1, it reads Mar
                            // 1 to Mar 31 23:59:59.
                            DateTime dt11 = startDate.AddMonths(-1);
                            dt11 = new DateTime(dt11.Year, dt11.Month, 1);
                            DataTable dt = _logic.DbMethods.GetWorkResume(dt11, dt11.AddMonths(1).AddSeconds(-1), idEmployee, "", false, false, false, false, false, false);
                            int hoursExpectedWork = 0;
                            int hoursEfectiveWork = 0;
                            if (dt != null)
                            {
                                foreach (DataRow row1 in dt.Rows)
                                {
                                    hoursExpectedWork += int.Parse(row1["HoursExpectedWork"].ToString());
                                    hoursEfectiveWork += int.Parse(row1["HoursEfectiveWork"].ToString());
                                    // Extra minutes that were not approved are added to the
                                    // effective minutes, so they count toward the surplus here.
                                    if (!Convert.ToBoolean(row1["extraHoursAproved"]))
                                    {
                                        hoursEfectiveWork += int.Parse(row1["HoursExtra"].ToString());
                                    }
                                }
                            }
                            // The surplus is clamped to 0–420 minutes and then turned into hours,
                            // so it is at most 7. Example: 9900 effective minus 9600 expected
                            // gives 300 minutes, which is 5 hours.
                            calcValue = hoursEfectiveWork - hoursExpectedWork;
                            if (calcValue < 0) calcValue = 0;
                            if (calcValue > 420) calcValue = 420;

                            if (calcValue > 0) calcValue /= 60;
                        }
                        else if (typec == 6)
                        {
                            DataTable dtE = _logic.DbMethods.getEmployee(idEmployee, false);
                            if (dtE != null && dtE.Rows.Count > 0)
                            {
                                // Type 6 applies only to employees with a human-resources area,
                                // and that area is compared with movement locations.
                                string humanResource = dtE.Rows[0]["humanResourcesArea"].ToString();
                                if (!string.IsNullOrEmpty(humanResource))
                                {
                                    // Checks the last 90 days, or back to the contingent start if
                                    // that is later. If a value row already starts in that window,
                                    // continue moves on to the next contingent, so nothing is
                                    // added or deleted for this one.
                                    int daysToCheck = -90;
                                    DateTime dtStartCheck = dateCalc.Date.AddDays(daysToCheck);
                                    if (dtStartCheck < sDatec)
                                        dtStartCheck = sDatec;
                                    if (dtEmployeeContigentValuesByIdEmployeesContingent.Select(string.Format("startDate >= '{0}' AND startDate <= '{1}'", dtStartCheck, dateCalc)).Length != 0)//Caso já exista num dos últimos períodos ignoramos
                                        continue;
                                    DataTable dtSeach = _logic.DbMethods.GetDeviceMovementsLocation(idEmployee, dtStartCheck, dateCalc.Date.AddDays(1).AddSeconds(-1));

                                    // The value is granted only when the window has movements,
                                    // none of them at the employee's HR area location, and the
                                    // first returned movement falls within one day of the window
                                    // start.
                                    if (dtSeach != null && dtSeach.Rows.Count > 0 && dtSeach.Select("location = '" + humanResource + "'").Length == 0 && Convert.ToDateTime(dtSeach.Rows[0]["date"]) < dtStartCheck.AddDays(1))
                                    {

                                        calcValue = valuesc;
                                        if (!newRow)
                                            _logic.DbMethods.updateEmployeeContingentValuesBalance(idEmployeesContingentValues, calcValue);
                                        else
                                            _logic.DbMethods.addEmployeeContingentValues(idEmployeesContingent, idEmployee, idContingent, dateCalc, endDate, (int)calcValue, calcValue, 0, 0, 0);
                                    }
                                }
                            }

                            // An existing type 6 row for this date that no longer qualifies is
                            // deleted, not set to zero.
                            if (calcValue == 0 && !newRow)//Caso nao exista registo nos ultimos 90 dias e exista um registo para um dos periodos entao apgamos
                            {
                                _logic.DbMethods.deleteEmployeeContingentValues(idEmployeesContingentValues);
                            }

                        }
                        // Types other than 6 are always written, even when the result is 0. A new
                        // row receives the balance both as-is and cast to int, so for example 7.5
                        // is also stored as 7.
                        if (typec != 6)
                        {
                            if (!newRow)
                            {
                                _logic.DbMethods.updateEmployeeContingentValuesBalance(idEmployeesContingentValues, calcValue);
                            }
                            else
                            {
                                _logic.DbMethods.addEmployeeContingentValues(idEmployeesContingent, idEmployee, idContingent, startDate, endDate, (int)calcValue, calcValue, 0, 0, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            };
        }

        /// <summary>
        /// Gives back contingent usage when an absence with a reason that needs a contingent is
        /// removed. Only value rows active on startDate are touched, and for each contingent linked
        /// to the reason, the used days or used hours are reduced.
        /// </summary>
        public void DeleteEmployeeContingent(string idReasons, string idEmployee, DateTime startDate, DateTime endDate, bool diasSeguidos)
        {
            try
            {
                DataRow[] selReasons = _logic.Parameters.AllAuxTab.Reasons.Select(string.Format("idReasons = '{0}' ", idReasons));
                // needContingent is stored as a number and turned into a boolean through
                // Convert.ToInt32. A reason that is missing from the cached Reasons table changes
                // nothing.
                if (selReasons.Length != 0 && Convert.ToBoolean(Convert.ToInt32(selReasons[0]["needContingent"])))
                {

                    DataTable dtC = _logic.DbMethods.getEmployeeContingentValuesByDate(idEmployee, startDate);
                    DataTable dtReasonsContingent = _logic.DbMethods.getReasonsContingent(idReasons);
                    foreach (DataRow rowRC in dtReasonsContingent.Rows)
                    {
                        DataRow[] sel;
                        sel = dtC.Select(string.Format("idContingent = '{0}' ", rowRC["idContingent"]));
                        if (sel.Length != 0)
                        {
                            foreach (DataRow rowC in sel)
                            {
                                // A days-based contingent gives back exactly one day, whatever the
                                // length of the absence range.
                                if (rowC["daysOrHours"].ToString() == "1")
                                {
                                    _logic.DbMethods.updateEmployeeContingentValues(rowC["idEmployeesContingentValues"].ToString(), Convert.ToDouble(rowC["usedDays"]) - 1);
                                }
                                else
                                {
                                    double usedHours = 0;
                                    DateTime DATE = startDate;
                                    // Seven hours is the fixed charge per calendar day used when
                                    // diasSeguidos is set, and it replaces the schedule-based
                                    // calculation.
                                    TimeSpan tsRds = new TimeSpan(7, 0, 0);
                                    while (DATE <= endDate)
                                    {
                                        // Without diasSeguidos, only days with a schedule that are
                                        // not holidays count. With it, every day in the range
                                        // counts, although the schedule and holiday checks still
                                        // run.
                                        if ((HasEmployeeSchedule(idEmployee, DATE, out DataTable dtSchedule, out bool isDeviceHoliday, out _) || diasSeguidos))
                                        {
                                            if (!VerifyHolidays(DATE, idEmployee, out isDeviceHoliday, out string comment) || diasSeguidos)
                                            {

                                                DateTime beginDate = startDate;
                                                DateTime finalDate = endDate;
                                                TimeSpan ts = new TimeSpan(0, 0, 0, 0);
                                                if (!diasSeguidos)
                                                {
                                                    // CalculateAbsenceTime gets the whole absence range
                                                    // together with the day being counted and the
                                                    // schedule for that day.
                                                    ts = CalculateAbsenceTime(dtSchedule, DATE, beginDate, finalDate, TimeSpan.FromSeconds(0));
                                                }
                                                else
                                                {
                                                    ts = tsRds;
                                                }
                                                // Whole days are removed from the span and only the
                                                // part under 24 hours is kept. For example, 1 day 2
                                                // h counts as 2 h.
                                                if (ts.Days >= 1)
                                                    ts = ts.Subtract(new TimeSpan(ts.Days, 0, 0, 0));
                                                usedHours += ts.TotalHours;
                                            }
                                        }
                                        DATE = DATE.AddDays(1);
                                    }
                                    // The hours added up over the whole range are subtracted from
                                    // the row's stored usedHours in a single update.
                                    _logic.DbMethods.updateEmployeeContingentValues(rowC["idEmployeesContingentValues"].ToString(), Convert.ToDouble(rowC["usedHours"]) - usedHours);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            };
        }
    }
}
