/*
 * Runs one pass over a table of employee alert rows. Each row is checked for whether it may run
 * now, then dispatched by its alert type id to a branch that queries the Logic.DbMethods data
 * layer, decides whether the condition holds, and calls NeedToSendEmails or adds rows to the
 * report tables. Every branch that finishes sets nextProcessDate, and the loop writes that value
 * back with UpdateEmployeesAlertsLastProcess before moving to the next row. Most branches judge
 * the day before today and call Logic.Core.RecalcData for that day before reading its summary.
 * Errors inside a branch are logged and the loop goes on, while errors outside a branch end the
 * whole pass.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Timers;
using time.track.logic;
using time.track;
using time.track.framework;

namespace time.track
{
    partial class timetrackService
    {
        /// <summary>
        /// Handles each row of dtEmployeesAlerts in turn and stores a next-process date for every
        /// row it reaches. Rows must carry idEmployeesAlerts, idEmployees, idAlertType,
        /// onlySendIfEmployeeHasFingerPrint and properties, plus the template and recipient columns
        /// that the report branch copies. The meaning of properties depends on the alert type: a
        /// threshold number, a day offset, a code list, or a flag. Rows are handled one after
        /// another, so a slow query in one branch delays every row after it.
        /// </summary>
        private void ProcessEmployeesAlerts(DataTable dtEmployeesAlerts)
        {
            // This outer try only catches what the per-branch try blocks do not, such as failures
            // in the fingerprint check, AlertCanBeProcessed, RecalcData or
            // UpdateEmployeesAlertsLastProcess; such an exception leaves all rows after the
            // failing one unprocessed in this pass.
            try
            {
                // Captured once for the whole pass, so every row's default next date and the
                // MovementsFailureSafeDay day window are based on the same moment, even if the
                // loop runs past midnight.
                DateTime lastProcessdate = DateTime.Now;
                // An empty table means the loop body never runs and nothing is written.
                foreach (DataRow drEmployeesAlerts in dtEmployeesAlerts.Rows)
                {
                    // Default next date is today at midnight; branches add days or years to it,
                    // and any path that does not change it stores today's date.
                    DateTime nextProcessDate = lastProcessdate.Date;

                    // ToString on the DataRow values turns DBNull into an empty string rather than
                    // throwing, so a missing id is passed on as "".
                    string idEmployeesAlert = drEmployeesAlerts["idEmployeesAlerts"].ToString();
                    string idEmployee = drEmployeesAlerts["idEmployees"].ToString();

                    // When the fingerprint rule says the alert must wait, the row is pushed a week
                    // out and the switch is skipped entirely. GetBoolFromString falls back to
                    // false when the column text cannot be read as a boolean.
                    if (NeedFingerPrintToSendAlert(Utils.GetBoolFromString(drEmployeesAlerts["onlySendIfEmployeeHasFingerPrint"].ToString(), false), idEmployee))
                    {
                        // Example: a pass at any time today stores today's midnight plus 7 days,
                        // so the row waits a week regardless of its alert type.
                        nextProcessDate = nextProcessDate.AddDays(7);
                        Logic.DbMethods.UpdateEmployeesAlertsLastProcess(idEmployeesAlert, nextProcessDate);
                        continue;
                    }

                    // The alert type id selects the switch branch below; an id that matches no
                    // case falls through to the final update with today's date unchanged.
                    string idAlertType = drEmployeesAlerts["idAlertType"].ToString();

                    // Only alert types listed by AlertsToCheckExecution are gated by
                    // NeedToExecute; for all others the expression short-circuits to true and the
                    // branch always runs.
                    bool needToExecute = !AlertsToCheckExecution(idAlertType) || NeedToExecute(drEmployeesAlerts, DateTime.Now);
                    if (!needToExecute)
                    {
                        // A gated alert that should not run now still gets its next date refreshed
                        // to today's midnight, then the loop continues to the next row.
                        Logic.DbMethods.UpdateEmployeesAlertsLastProcess(idEmployeesAlert, nextProcessDate);
                        continue;
                    }

                    // These locals exist only to receive the out values of VerifyHolidays and
                    // HasEmployeeSchedule in the NoMovementsInWorkDay branch.
                    bool NotToSendEmailMessage = false; string dateToSend = ""; bool needToAddToLog = true;

                    // previusDay is built from the clock at the moment this row is reached, unlike
                    // lastProcessdate which was fixed before the loop.
                    DateTime dtPreviusDay = DateTime.Now;
                    dtPreviusDay = dtPreviusDay.Date;
                    // Example: a pass at 03:15 on a given day sets previusDay to the day before at
                    // 00:00, which is the day most branches evaluate.
                    DateTime previusDay = dtPreviusDay.AddDays(-1);
                    // Case labels are compared as exact strings, so the id text must match in case
                    // and formatting.
                    switch (idAlertType)
                    {
                        // The nine ids in this group share one body that sends nothing and only
                        // moves the row's next date far into the future.
                        case "f2c5c798-6c3f-45f2-b943-00db280ca1a1":
                        case "a09ef9a1-0b2a-45eb-a11d-9d55572efee1":
                        case "520c60be-a294-4a5d-a37a-e2b20fafb567":
                        case "48dedf33-5a46-4842-a112-01c15a3f46bb":
                        case "c843159b-7162-46b3-93fa-6620b5e95190":
                        case "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc":
                        case "6534b33a-e945-432a-90fa-645669c3eb03":
                        case "9b2888f4-b719-4c9c-9201-3964eab4e3e6":
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f27":
                            // Fifty years ahead keeps these alert types out of any later pass that
                            // selects rows by their next-process date.
                            nextProcessDate = nextProcessDate.AddYears(50);
                            break;
                        // ConsecutiveFaults: sends when the number of trailing fault days, read
                        // from the last 31 days of work summary, reaches the configured count.
                        case "76fb09a9-5686-4a33-931c-6aa55d710ecc":  //ConsecutiveFaults
                            DataTable dtEmployeesCF;
                            // AlertCanBeProcessed decides whether yesterday can be judged for this
                            // employee; when it returns false the date is not advanced, so the row
                            // stays at today's midnight.
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtEmployeesCF))
                            {
                                // Recomputes yesterday's data before it is read, so the work
                                // summary below includes the latest movements.
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                try
                                {
                                    // Window runs from 30 days before yesterday to the end of
                                    // yesterday as given by GetEndDay, limiting the run that can
                                    // be counted.
                                    DateTime startDate = previusDay.AddDays(-30);
                                    DateTime endDate = time.track.utils.SharedUtils.GetEndDay(previusDay);

                                    DataTable dtWorkResume = Logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee);

                                    // properties holds the fault count threshold; a value that is
                                    // not a number throws here and is logged by the catch below.
                                    int properties = Convert.ToInt32(drEmployeesAlerts["properties"]);

                                    int consecutiveFaults = 0;
                                    // Walks from the last row backwards and stops at the first row
                                    // without a fault, so only the trailing run is counted in the
                                    // order the query returns rows. Example: fault flags [true,
                                    // false, true, true] give a count of 2.
                                    for (int i = dtWorkResume.Rows.Count - 1; i >= 0; i--)
                                    {
                                        if (Convert.ToBoolean(dtWorkResume.Rows[i]["fault"]))
                                        {
                                            consecutiveFaults++;
                                        }
                                        else
                                            break;
                                    }

                                    // Uses greater-or-equal, so a threshold of 2 sends as soon as
                                    // two trailing fault days exist; a threshold of 0 always
                                    // sends.
                                    if (consecutiveFaults >= properties)
                                    {
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", properties.ToString(), "");
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert ConsecutiveFaults, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                // Advanced only inside the AlertCanBeProcessed block, so
                                // tomorrow's midnight is stored even if the calculation above
                                // threw and was logged.
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // ConsecutiveLates: same shape as ConsecutiveFaults but counts the
                        // trailing run of rows flagged late.
                        case "3aea44ce-39e5-4fba-b13c-4493a5fb3071":  //ConsecutiveLates
                            DataTable dtEmployeesCL;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtEmployeesCL))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                try
                                {
                                    DateTime startDate = previusDay.AddDays(-30);
                                    DateTime endDate =  time.track.utils.SharedUtils.GetEndDay(previusDay);

                                    DataTable dtWorkResume = Logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee);

                                    int properties = Convert.ToInt32(drEmployeesAlerts["properties"]);

                                    // Example: late flags [false, true, true, true] read from the
                                    // end give 3; with properties 3 the alert sends.
                                    int consecutiveLates = 0;
                                    for (int i = dtWorkResume.Rows.Count - 1; i >= 0; i--)
                                    {
                                        if (Convert.ToBoolean(dtWorkResume.Rows[i]["late"]))
                                        {
                                            consecutiveLates++;
                                        }
                                        else
                                            break;
                                    }

                                    if (consecutiveLates >= properties)
                                    {
                                        // Unlike the fault case, the actual run length is passed
                                        // as an extra argument alongside the threshold.
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", properties.ToString(), "", consecutiveLates.ToString());
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert ConsecutiveLates, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // DayExtraHours: sums the extra-time quantity of yesterday's rows and
                        // sends when it exceeds the threshold. It does not call
                        // AlertCanBeProcessed or RecalcData, and always advances one day.
                        case "a3c091dd-6fb4-44cd-9ee7-561ff38df8e2":  //DayExtraHours
                            try
                            {
                                // startDate is yesterday at midnight, so the window covers exactly
                                // one day up to GetEndDay.
                                DateTime startDate = new DateTime(previusDay.Year, previusDay.Month, previusDay.Day, 0, 0, 0);
                                DateTime endDate =  time.track.utils.SharedUtils.GetEndDay(previusDay);

                                int properties = Convert.ToInt32(drEmployeesAlerts["properties"]);

                                // Tables[0] is taken from the returned DataSet; a null DataSet
                                // throws and is logged by the catch.
                                DataTable dtExtraHoursEmployee = Logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, startDate, endDate).Tables[0];

                                int days = 0;
                                // With no rows nothing is summed and no email is sent.
                                if (dtExtraHoursEmployee != null && dtExtraHoursEmployee.Rows.Count > 0)
                                {
                                    double minutes = 0.0;
                                    for (int i = 0; i < dtExtraHoursEmployee.Rows.Count; i++)
                                    {
                                        days += 1;
                                        minutes += Convert.ToDouble(dtExtraHoursEmployee.Rows[i]["quantity"]);
                                    }

                                    // Strictly greater: Example: quantities 30 and 45 against
                                    // properties 60 give 75 > 60, so the email gets "60", "75" and
                                    // a day count of "2".
                                    if (minutes > properties)
                                    {
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", properties.ToString(), minutes.ToString(), days.ToString());
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert DayExtraHours, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            // Advanced outside the try, so a failing query still moves the row to
                            // tomorrow.
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // DocumentsEnding: uses a day offset and a date type parsed from
                        // properties to check whether the employee's dated document falls on the
                        // computed date.
                        case "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5":  //DocumentsEnding
                            time.track.utils.Shared.Log.Debug((UseCloud ? ClientId : "") + " Documents");
                            try
                            {

                                // ParseProperties returns a (days, type) tuple; an empty type
                                // means nothing is configured and the check is skipped.
                                int daysSpecificDate = 0;
                                string specificDateType = "";
                                (daysSpecificDate, specificDateType) = ParseProperties(drEmployeesAlerts["properties"].ToString());

                                if (!String.IsNullOrEmpty(specificDateType))
                                {
                                    // The second argument true is passed when loading the
                                    // employee; the same call with true is used for the document
                                    // field checks in DocumentsNotFilled.
                                    DataTable dt = Logic.DbMethods.getEmployee(idEmployee, true);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        DateTime dateNow = DateTime.Now;
                                        dateNow = dateNow.Date;

                                        // Example: with daysSpecificDate 30 the comparison date is
                                        // today's midnight plus 30 days;
                                        // CheckAndSendAlertsDocumentsEnding does the matching and
                                        // sending.
                                        DateTime dateToCompare = dateNow.AddDays(daysSpecificDate);
                                        CheckAndSendAlertsDocumentsEnding(drEmployeesAlerts, idEmployee, specificDateType, dateToCompare, dt);
                                    }
                                }

                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert DocumentsEnding, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // LateLimite: totals the late minutes since the first of yesterday's month
                        // and sends when that total exceeds the threshold in minutes.
                        case "85c40452-0eb8-40b8-a3b1-2ab9791e5391":  //LateLimite
                            DataTable dtLL;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtLL))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);

                                try
                                {
                                    // Window starts on day 1 of yesterday's month, so on the first
                                    // of a month it covers only the last day of the previous
                                    // month.
                                    DateTime startDate = new DateTime(previusDay.Year, previusDay.Month, 1, 0, 0, 0);
                                    DateTime endDate =  time.track.utils.SharedUtils.GetEndDay(previusDay);

                                    int properties = Convert.ToInt32(drEmployeesAlerts["properties"]);
                                    DataTable dtWorkResume = Logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee);

                                    // tolerance holds the running total of late minutes and lates
                                    // the count of late rows.
                                    int tolerance = 0;
                                    int lates = 0;
                                    for (int i = 0; i < dtWorkResume.Rows.Count; i++)
                                    {
                                        if (Convert.ToBoolean(dtWorkResume.Rows[i]["late"]))
                                        {
                                            lates += 1;
                                            DateTime lateTime = Convert.ToDateTime(dtWorkResume.Rows[i]["lateTime"]);
                                            // Only the hour and minute of lateTime are used;
                                            // seconds and the date part are dropped, so a late
                                            // time is read as a time of day up to 23:59.
                                            tolerance += (lateTime.Hour * 60);
                                            tolerance += lateTime.Minute;
                                        }
                                    }

                                    // Example: late times 00:45 and 01:20 give 45 + 80 = 125
                                    // minutes; with properties 120 the alert sends.
                                    if (tolerance > properties)
                                    {
                                        // Converted to hours rounded to two places: 125 / 60 =
                                        // 2.0833 gives 2.08, passed with the threshold and the
                                        // late count.
                                        double lateHours = Math.Round(((double)tolerance) / 60, 2);
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", properties.ToString(), lateHours.ToString(), lates.ToString());
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert LateLimite, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // MonthExtraHours: sums extra-time quantity from the first of yesterday's
                        // month to the end of yesterday and sends when it exceeds the threshold.
                        case "85651ab8-fb3b-4f41-b106-16970aef36bf":  //MonthExtraHours
                            DataTable dtMEH;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtMEH))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                try
                                {
                                    // On the first day of a month this window covers the whole
                                    // previous month, since yesterday belongs to it.
                                    DateTime startDate = new DateTime(previusDay.Year, previusDay.Month, 1, 0, 0, 0);
                                    DateTime endDate =  time.track.utils.SharedUtils.GetEndDay(previusDay);

                                    int properties = Convert.ToInt32(drEmployeesAlerts["properties"]);

                                    // The same query as DayExtraHours, only with a longer window;
                                    // each returned row adds one to days.
                                    DataTable dtExtraHoursEmployee = Logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, startDate, endDate).Tables[0];

                                    int days = 0;

                                    if (dtExtraHoursEmployee != null && dtExtraHoursEmployee.Rows.Count > 0)
                                    {
                                        double hours = 0.0;
                                        for (int i = 0; i < dtExtraHoursEmployee.Rows.Count; i++)
                                        {
                                            days += 1;
                                            hours += Convert.ToDouble(dtExtraHoursEmployee.Rows[i]["quantity"]);
                                        }

                                        // Strictly greater; the sum is passed as text in the third
                                        // value slot and the row count in the fourth.
                                        if (hours > properties)
                                        {
                                            NeedToSendEmails(drEmployeesAlerts, previusDay, "", properties.ToString(), hours.ToString(), days.ToString());
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthExtraHours, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // MonthFaults: counts absences with a fixed reason id from the first of
                        // yesterday's month and sends when the count exceeds the threshold.
                        case "99212d54-b58a-46dd-9ea5-1459cf96f003":  //MonthFaults
                            DataTable dtMF;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtMF))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                try
                                {
                                    DateTime startDate = new DateTime(previusDay.Year, previusDay.Month, 1, 0, 0, 0);
                                    DateTime endDate =  time.track.utils.SharedUtils.GetEndDay(previusDay);

                                    int monthFaults = Convert.ToInt32(drEmployeesAlerts["properties"]);
                                    // The reason id literal is passed as is to the query; the same
                                    // literal appears in YearFault and in the weekly hours check.
                                    DataTable dtMonthFaults = Logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, startDate, endDate, "64696ecc-4ffd-4e76-b646-67b947444cbb");
                                    // Strictly greater: Example: properties 3 and four absence
                                    // rows send with "3" and "4"; exactly three rows send nothing.
                                    if (dtMonthFaults != null && dtMonthFaults.Rows.Count > monthFaults)
                                    {
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", monthFaults.ToString(), "", dtMonthFaults.Rows.Count.ToString());
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthFaults, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // MovementsNotSync: no condition is checked here, so the email call runs
                        // on every pass that reaches this branch, and the row moves to tomorrow.
                        case "47234c52-0764-42ae-8202-55e6d168c81e":  //MovementsNotSync
                            NeedToSendEmails(drEmployeesAlerts, DateTime.Now);
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // ReportsAvailaible: properties is a set of report codes; code 5 adds one
                        // row to _dtAccessReport, codes 1 to 4 add one row per superior to
                        // _dtEmployeesReport. No email is sent from this branch.
                        case "cd5df96e-2a65-42b7-9369-7dde78d2419a":  //ReportsAvailaible
                            try
                            {
                                string reportsAvailaible = drEmployeesAlerts["properties"].ToString();
                                // Checked first, so when 5 is present the superior rows are never
                                // built even if codes 1 to 4 are also listed.
                                if (reportsAvailaible.Contains("5"))
                                {
                                    // Copies the alert's recipient flags and templates together
                                    // with the report codes into the new row; the columns named
                                    // here must exist in _dtAccessReport.
                                    DataRow dataRow = _dtAccessReport.NewRow();
                                    dataRow["idEmployees"] = idEmployee;
                                    dataRow["sendToEmployees"] = drEmployeesAlerts["sendToEmployees"].ToString();
                                    dataRow["employeesSubjectTemplate"] = drEmployeesAlerts["employeesSubjectTemplate"].ToString();
                                    dataRow["employeesBodyTemplate"] = drEmployeesAlerts["employeesBodyTemplate"].ToString();
                                    dataRow["idEmployeesAlerts"] = drEmployeesAlerts["idEmployeesAlerts"].ToString();
                                    dataRow["sendToSuperior"] = drEmployeesAlerts["sendToSuperior"].ToString();
                                    dataRow["superiorSubjectTemplate"] = drEmployeesAlerts["superiorSubjectTemplate"].ToString();
                                    dataRow["superiorBodyTemplate"] = drEmployeesAlerts["superiorBodyTemplate"].ToString();
                                    dataRow["report"] = reportsAvailaible;
                                    dataRow["sendToSpecificEmail"] = drEmployeesAlerts["sendToSpecificEmail"].ToString();
                                    _dtAccessReport.Rows.Add(dataRow);
                                }
                                else if (reportsAvailaible.Contains("1") || reportsAvailaible.Contains("2") || reportsAvailaible.Contains("3") || reportsAvailaible.Contains("4"))
                                {
                                    // Superiors come from GetEmployeeSuperior; with none returned
                                    // no report rows are added.
                                    DataTable dtSuperior = Logic.DbMethods.GetEmployeeSuperior(idEmployee);
                                    if (dtSuperior != null && dtSuperior.Rows.Count > 0)
                                    {
                                        // One report row per superior, keyed by both the employee
                                        // and that superior's id.
                                        for (int i = 0; i < dtSuperior.Rows.Count; i++)
                                        {
                                            // A superior whose employee record cannot be loaded is
                                            // skipped instead of producing a row.
                                            DataTable dtEmployeeData = Logic.DbMethods.getEmployee(dtSuperior.Rows[i]["idEmployeesSuperior"].ToString(), false);

                                            if (dtEmployeeData != null && dtEmployeeData.Rows.Count > 0)
                                            {
                                                DataRow dataRow = _dtEmployeesReport.NewRow();
                                                dataRow["idEmployees"] = idEmployee;
                                                dataRow["idSuperior"] = dtSuperior.Rows[i]["idEmployeesSuperior"].ToString();
                                                dataRow["sendToEmployees"] = drEmployeesAlerts["sendToEmployees"].ToString();
                                                dataRow["employeesSubjectTemplate"] = drEmployeesAlerts["employeesSubjectTemplate"].ToString();
                                                dataRow["employeesBodyTemplate"] = drEmployeesAlerts["employeesBodyTemplate"].ToString();
                                                dataRow["idEmployeesAlerts"] = drEmployeesAlerts["idEmployeesAlerts"].ToString();
                                                dataRow["sendToSuperior"] = drEmployeesAlerts["sendToSuperior"].ToString();
                                                dataRow["superiorSubjectTemplate"] = drEmployeesAlerts["superiorSubjectTemplate"].ToString();
                                                dataRow["superiorBodyTemplate"] = drEmployeesAlerts["superiorBodyTemplate"].ToString();
                                                dataRow["report"] = reportsAvailaible;
                                                dataRow["sendToSpecificEmail"] = drEmployeesAlerts["sendToSpecificEmail"].ToString();
                                                _dtEmployeesReport.Rows.Add(dataRow);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert ReportsAvailaible, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // YearExtraHours: the same sum and strict comparison as MonthExtraHours,
                        // over the window from 1 January of yesterday's year.
                        case "3610e268-2b8a-44ae-9ece-647569501c4a":  //YearExtraHours
                            DataTable dtYEH;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtYEH))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                try
                                {
                                    // On 1 January the window is the whole previous year, because
                                    // yesterday is 31 December.
                                    DateTime startDate = new DateTime(previusDay.Year, 1, 1, 0, 0, 0);
                                    DateTime endDate =  time.track.utils.SharedUtils.GetEndDay(previusDay);

                                    int properties = Convert.ToInt32(drEmployeesAlerts["properties"]);

                                    DataTable dtExtraHoursEmployee = Logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, startDate, endDate).Tables[0];

                                    int days = 0;
                                    if (dtExtraHoursEmployee != null && dtExtraHoursEmployee.Rows.Count > 0)
                                    {
                                        double hours = 0.0;
                                        for (int i = 0; i < dtExtraHoursEmployee.Rows.Count; i++)
                                        {
                                            days += 1;
                                            hours += Convert.ToDouble(dtExtraHoursEmployee.Rows[i]["quantity"]);
                                        }

                                        if (hours > properties)
                                        {
                                            NeedToSendEmails(drEmployeesAlerts, previusDay, "", properties.ToString(), hours.ToString(), days.ToString());
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert YearExtraHours, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // YearFault: counts absences with the same fixed reason id as MonthFaults
                        // since 1 January of yesterday's year and sends when the count exceeds the
                        // threshold.
                        case "27e955cd-6bda-4490-96e9-c1e7c53a4f1d":  //YearFault
                            DataTable dtYFL;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtYFL))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                try
                                {
                                    DateTime startDate = new DateTime(previusDay.Year, 1, 1, 0, 0, 0);
                                    DateTime endDate =  time.track.utils.SharedUtils.GetEndDay(previusDay);

                                    int yearFaults = Convert.ToInt32(drEmployeesAlerts["properties"]);
                                    // Rows returned are counted one per absence record; the count
                                    // is passed as the last argument.
                                    DataTable dtYearFaults = Logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, startDate, endDate, "64696ecc-4ffd-4e76-b646-67b947444cbb");
                                    if (dtYearFaults != null && dtYearFaults.Rows.Count > yearFaults)
                                    {
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", yearFaults.ToString(), "", dtYearFaults.Rows.Count.ToString());
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert YearFaults, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // MovimentFailure: looks for an odd number of movements in yesterday's
                        // scheduled day, optionally closes the day automatically, and sends if the
                        // count is still odd.
                        case "27e955cd-6bda-4490-96e9-c1e7c53a4f1e": //MovimentFailure
                            DataTable dtW;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtW))
                            {
                                try
                                {
                                    // Only days with a schedule that are not holiday, vacation or
                                    // absence are checked; the call may refill dtW, whose first
                                    // row supplies the day bounds. Note that no RecalcData call
                                    // precedes this branch.
                                    if (Logic.Core.EmployeeHasScheduleAndIsNotHolidaysVacationOrAbsence(previusDay, idEmployee, ref dtW))
                                    {
                                        DataRow dr = dtW.Rows[0];

                                        DateTime startDate = Convert.ToDateTime(dr["startOfDay"]);
                                        DateTime endDate = Convert.ToDateTime(dr["endOfDay"]);

                                        // Movements are read between the schedule's startOfDay and
                                        // endOfDay values, not calendar midnight.
                                        DataTable dtMoviments = Logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, startDate, endDate);
                                        if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                                        {
                                            // Automatic closing only applies when the global
                                            // parameter is on, the count is odd and the schedule
                                            // row's isento flag is false.
                                            if (Logic.Parameters.AutomaticOutOnDayEnd && dtMoviments.Rows.Count % 2 != 0 && !Convert.ToBoolean(dr["isento"]))
                                            {
                                                Logic.Core.AutomaticCloseDays(idEmployee, previusDay, dtMoviments, dtW, startDate, endDate);
                                                // Re-read after AutomaticCloseDays so the parity
                                                // check below sees any movement it added.
                                                dtMoviments = Logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, startDate, endDate);
                                            }

                                            // Example: three movements stay odd unless an
                                            // automatic close added one more, making four and
                                            // suppressing the email.
                                            if (dtMoviments.Rows.Count % 2 != 0)
                                            {
                                                // The third argument here is a fixed id literal,
                                                // unlike the other branches which pass an empty
                                                // string.
                                                NeedToSendEmails(drEmployeesAlerts, previusDay, "47dbbf47-5a16-4c7b-85eb-f85f88e83cce");
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MovimentFailure, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // MonthLate: sums late minutes like LateLimite but decides on the number
                        // of late days instead of the total minutes.
                        case "27e955cd-6bda-4490-96e9-c1e7c53a4f1f":  //MonthLate
                            DataTable dtML;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtML))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                try
                                {
                                    DateTime startDate = new DateTime(previusDay.Year, previusDay.Month, 1, 0, 0, 0);
                                    DateTime endDate =  time.track.utils.SharedUtils.GetEndDay(previusDay);

                                    int properties = Convert.ToInt32(drEmployeesAlerts["properties"]);
                                    DataTable dtWorkResume = Logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee);

                                    int tolerance = 0;
                                    int lates = 0;
                                    for (int i = 0; i < dtWorkResume.Rows.Count; i++)
                                    {
                                        if (Convert.ToBoolean(dtWorkResume.Rows[i]["late"]))
                                        {
                                            lates += 1;
                                            DateTime lateTime = Convert.ToDateTime(dtWorkResume.Rows[i]["lateTime"]);
                                            tolerance += (lateTime.Hour * 60);
                                            tolerance += lateTime.Minute;
                                        }
                                    }

                                    // Example: properties 2 with three late rows sends; the late
                                    // total in hours and the count 3 go along with it.
                                    if (lates > properties)
                                    {
                                        double lateHours = Math.Round(((double)tolerance) / 60, 2);
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", properties.ToString(), lateHours.ToString(), lates.ToString());
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthLate, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // Birthday: decrypts the stored birth date and sends when its day and
                        // month equal today's.
                        case "773eaf06-ac37-4f37-b3e3-e32aef851850":  //Birthday
                            try
                            {
                                DataTable dtBirthday = Logic.DbMethods.getEmployee(idEmployee, false);
                                if (dtBirthday != null && dtBirthday.Rows.Count > 0)
                                {
                                    // dateBirth is stored encrypted; it is decrypted before
                                    // Convert.ToDateTime, which parses using the current culture.
                                    string dateBirth = Data.CryptorEngine.Decrypt(dtBirthday.Rows[0]["dateBirth"].ToString());
                                    DateTime dy = Convert.ToDateTime(dateBirth);

                                    time.track.utils.Shared.Log.Debug((UseCloud ? ClientId : "") + " dateBirth:" + dy.ToString("yyyy-MM-dd"));

                                    // Compares only day and month with today, so the year of birth
                                    // plays no part; a 29 February birth date matches only in leap
                                    // years.
                                    if (dy.Day == DateTime.Now.Day && dy.Month == DateTime.Now.Month)
                                    {
                                        NeedToSendEmails(drEmployeesAlerts, DateTime.Now);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert Birthday, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // BreakFailure: for each of yesterday's summary rows on a regular working
                        // day, sends when worked plus extra minutes fall below the minimum work
                        // minutes.
                        case "cc298845-8754-4c4b-9227-28c1364be6db":  //BreakFailure
                            DataTable dtMBF;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtMBF))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                try
                                {
                                    // The window is yesterday from 00:00:00 to 23:59:59.
                                    DataTable dtWorkHours = Logic.DbMethods.GetWorkResume(previusDay.Date, previusDay.Date.AddDays(1).AddSeconds(-1), idEmployee);
                                    for (int i = 0; i < dtWorkHours.Rows.Count; i++)
                                    {
                                        // Skips rows with a fixed schedule id, weekly schedules,
                                        // monthly isento rows, and days that
                                        // GetHolidayFromWorkResume reports as holidays.
                                        if (dtWorkHours.Rows[i]["idSchedule"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && !Convert.ToBoolean(dtWorkHours.Rows[i]["weekSchedule"]) &&
                                            !Convert.ToBoolean(dtWorkHours.Rows[i]["monthIsento"]) && !Logic.Core.GetHolidayFromWorkResume(dtWorkHours.Rows[i], previusDay, idEmployee))
                                        {
                                            // An absence counts only when the row is not also
                                            // flagged as a fault, so a faulted absence day is
                                            // still checked.
                                            bool isOnAbsence = Convert.ToBoolean(dtWorkHours.Rows[i]["isOnAbsences"]) && !Convert.ToBoolean(dtWorkHours.Rows[i]["fault"]);
                                            bool isOnVacancies = Convert.ToBoolean(dtWorkHours.Rows[i]["isOnVacancies"]);
                                            if (!isOnAbsence && !isOnVacancies)
                                            {
                                                int minWorkHours = 0;
                                                int efectiveWorkHours = 0;
                                                DateTime time1 = Convert.ToDateTime(dtWorkHours.Rows[i]["minWorkHours"]);
                                                DateTime time2 = Convert.ToDateTime(dtWorkHours.Rows[i]["efectiveWorkHours"]);
                                                DateTime time3 = Convert.ToDateTime(dtWorkHours.Rows[i]["extraHours"]);
                                                // Minutes are taken from the hour and minute of each
                                                // time value. Example: 08:00 gives 480.
                                                minWorkHours = time1.Hour * 60 + time1.Minute;
                                                // Extra hours are added to effective hours. Example:
                                                // 06:30 effective and 00:45 extra give 390 + 45 =
                                                // 435.
                                                efectiveWorkHours = time2.Hour * 60 + time2.Minute + time3.Hour * 60 + time3.Minute;

                                                // Example: a minimum of 480 and 435 worked sends; a
                                                // minimum of 0 never sends, whatever was worked.
                                                if (minWorkHours > 0 && efectiveWorkHours < minWorkHours)
                                                {
                                                    bool requireBreakClosedsInSampleData;
                                                    // A properties value that bool.TryParse cannot read
                                                    // leaves the flag false.
                                                    bool.TryParse(drEmployeesAlerts["properties"].ToString(), out requireBreakClosedsInSampleData);

                                                    // The last argument is the inverse of the parsed
                                                    // flag, so an empty or unparsable properties value
                                                    // passes true. One email can be sent per qualifying
                                                    // summary row.
                                                    NeedToSendEmails(drEmployeesAlerts, previusDay,"", "",  "", "", "", false, false, "", !requireBreakClosedsInSampleData);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthLate, employee id: " + idEmployee + ", message: " + exc.Message, exc);

                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // Day Late: sends when the first of yesterday's summary rows is flagged
                        // late.
                        case "ffcf7be3-257b-488b-bca7-2fea19a3353e":  //Day Late
                            DataTable dtDL;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtDL))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                try
                                {
                                    DataTable dtWorkResume = Logic.DbMethods.GetWorkResume(previusDay.Date, previusDay.Date.AddDays(1).AddSeconds(-1), idEmployee);
                                    // Only row 0 is inspected; further rows for the same day do
                                    // not affect the result.
                                    if (dtWorkResume != null && dtWorkResume.Rows.Count > 0 && Convert.ToBoolean(dtWorkResume.Rows[0]["late"]))
                                    {
                                        // The eighth argument is true here, as in WeekWHLow, while
                                        // most branches pass false.
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", "", "", "", "", true, false, "");
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthLate, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // WeekWHLow: on the pass after a Sunday, compares the week's worked
                        // minutes with the weekly minimum less 8 hours for each absence, vacation
                        // or holiday day.
                        case "ffcf7be3-257b-488b-bca7-2fea19a3353f":  //WeekWHLow
                            try
                            {
                                // Only runs when yesterday was Sunday, so the branch works on
                                // Mondays; every other day it only advances the date.
                                if (previusDay.DayOfWeek == DayOfWeek.Sunday)
                                {
                                    DateTime dtDateStart = new DateTime(previusDay.Year, previusDay.Month, previusDay.Day, 0, 0, 0);
                                    // Six days back from Sunday gives the Monday that starts the
                                    // week.
                                    dtDateStart = dtDateStart.AddDays(-6);
                                    DateTime dtDateEnd =  time.track.utils.SharedUtils.GetEndDay(previusDay);

                                    // The schedule is read as of Monday, so a schedule change
                                    // during the week is not considered.
                                    DataTable dtSchedule = Logic.DbMethods.GetEmployeeScheduleFromDate(idEmployee, dtDateStart);
                                    if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                                    {
                                        bool weekSchedule = Convert.ToBoolean(dtSchedule.Rows[0]["weekSchedule"]);
                                        if (weekSchedule)
                                        {
                                            string idSchedules = dtSchedule.Rows[0]["idSchedules"].ToString();

                                            DateTime minWeekWorkHours = Convert.ToDateTime(dtSchedule.Rows[0]["minWeekWorkHours"]);
                                            // minWeekWorkHours stores a duration as an offset from
                                            // 1 January 2001. Example: a stored value of
                                            // 2001-01-02 16:00 gives a 40-hour TimeSpan.
                                            var weekWorkHours = minWeekWorkHours - new DateTime(2001, 1, 1);
                                            // Steps one day at a time from Monday while before the
                                            // end of Sunday, giving seven iterations.
                                            for (DateTime dtCurrentDate = dtDateStart; dtCurrentDate < dtDateEnd; dtCurrentDate = dtCurrentDate.AddDays(1))
                                            {
                                                DataTable dtAbsencesInPeriod = Logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, dtCurrentDate, dtCurrentDate.AddDays(1).AddSeconds(-1), dtCurrentDate, Convert.ToBoolean(dtSchedule.Rows[0]["isento"]));
                                                for (int j = 0; j < dtAbsencesInPeriod.Rows.Count; j++)
                                                {
                                                    // Each absence whose reason is neither of the two
                                                    // fixed ids removes 8 hours, once per absence row,
                                                    // so two such rows on one day remove 16 hours.
                                                    if (dtAbsencesInPeriod.Rows[j]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbb" &&
                                                        dtAbsencesInPeriod.Rows[j]["idReason"].ToString() != "de0032ab-357b-42e9-9188-d61592dbe2c5")
                                                    {
                                                        weekWorkHours = weekWorkHours.Subtract(TimeSpan.FromHours(8));
                                                    }
                                                }

                                                bool isOnHoliday = false;
                                                int vacationOffset = 0;
                                                // A vacation day removes another 8 hours;
                                                // vacationOffset receives the call's out value.
                                                if (Logic.Core.IsEmployeeOnVacations(idEmployee, dtCurrentDate, out vacationOffset))
                                                {
                                                    weekWorkHours = weekWorkHours.Subtract(TimeSpan.FromHours(8));
                                                }
                                                string holidaysTime = "";
                                                // A holiday removes 8 hours as well; these
                                                // reductions add up and can push the target below
                                                // zero, in which case the email cannot be sent.
                                                if (Logic.Core.VerifyHolidays(dtCurrentDate, idEmployee, out isOnHoliday, out holidaysTime))
                                                {
                                                    weekWorkHours = weekWorkHours.Subtract(TimeSpan.FromHours(8));
                                                }
                                            }

                                            int minutes = 0;
                                            // Worked time is summed across the whole week as
                                            // effective plus extra minutes per summary row.
                                            DataTable dtWorkHours = Logic.DbMethods.GetWorkResume(dtDateStart, dtDateEnd, idEmployee);
                                            for (int i = 0; i < dtWorkHours.Rows.Count; i++)
                                            {
                                                DateTime time1 = Convert.ToDateTime(dtWorkHours.Rows[i]["efectiveWorkHours"]);
                                                DateTime time2 = Convert.ToDateTime(dtWorkHours.Rows[i]["extraHours"]);
                                                minutes += (time1.Hour * 60) + time1.Minute + (time2.Hour * 60) + time2.Minute;
                                            }

                                            // Example: a 40-hour target with one vacation day
                                            // becomes 32 hours, 1920 minutes; 1800 minutes worked
                                            // sends the alert.
                                            if (minutes < weekWorkHours.TotalMinutes)
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, previusDay, "", "", "", "", "", true, false, "");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthLate, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // DocumentsNotFilled: properties lists field codes; for each listed code
                        // whose employee field is empty, one email is sent naming that field.
                        case "7406a2d9-1f29-4953-8228-e6620f73b735":  //DocumentsNotFilled
                            try
                            {
                                string properties = drEmployeesAlerts["properties"].ToString();
                                // An empty properties value skips all checks, so no employee is
                                // loaded.
                                if (properties != "")
                                {
                                    DataTable dt = Logic.DbMethods.getEmployee(idEmployee, true);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        // HasPropertyCode matches the code only as a whole number.
                                        // Example: code "1" matches in "1;12" but not in "10;12".
                                        if (HasPropertyCode(properties, "1"))
                                        { 
                                            if (dt.Rows[0]["fiscalNumber"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "NIF");
                                            }
                                        }
                                        if (HasPropertyCode(properties, "2"))
                                        {
                                            if (dt.Rows[0]["identityTicket"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "CC/BI");
                                            }
                                        }
                                        if (HasPropertyCode(properties, "3"))
                                        {
                                            if (dt.Rows[0]["passportNumber"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "Passaporte");
                                            }
                                        }
                                        // From code 4 on the test is string.Contains, a substring
                                        // search on the properties text.
                                        if (properties.Contains("4"))
                                        {
                                            if (dt.Rows[0]["address"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "Morada");
                                            }
                                        }
                                        if (properties.Contains("5"))
                                        {
                                            if (dt.Rows[0]["postalCode"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "Código-Postal");
                                            }
                                        }
                                        if (properties.Contains("6"))
                                        {
                                            if (dt.Rows[0]["personalMobilePhone"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "Telemóvel Pessoal");
                                            }
                                        }
                                        if (properties.Contains("7"))
                                        {
                                            if (dt.Rows[0]["companyMobilePhone"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "Telemóvel Empresa");
                                            }
                                        }
                                        if (properties.Contains("8"))
                                        {
                                            if (dt.Rows[0]["personalHousePhone"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "Telefone Pessoal");
                                            }
                                        }
                                        if (properties.Contains("9"))
                                        {
                                            if (dt.Rows[0]["companyPhone"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "Telefone Empresa");
                                            }
                                        }
                                        if (properties.Contains("10"))
                                        {
                                            if (dt.Rows[0]["personalEmail"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "Email Pessoal");
                                            }
                                        }
                                        if (properties.Contains("11"))
                                        {
                                            if (dt.Rows[0]["companyEmail"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "Email Empresa");
                                            }
                                        }
                                        if (properties.Contains("12"))
                                        {
                                            if (dt.Rows[0]["nib"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "NIB");
                                            }
                                        }
                                        if (properties.Contains("13"))
                                        {
                                            if (dt.Rows[0]["socialSecurity"].ToString() == "")
                                            {
                                                NeedToSendEmails(drEmployeesAlerts, DateTime.Now, "", "", "", "", "", false, false, "Segurança Social");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert DocumentsNotFilled, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // HomeYears: sends on the day the decrypted join date plus the configured
                        // number of years equals today.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f09":  //HomeYears
                            try
                            {
                                int yearsToSend = Convert.ToInt32(drEmployeesAlerts["properties"]);
                                DataTable dt = Logic.DbMethods.getEmployee(idEmployee, false);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    string joinDate = Data.CryptorEngine.Decrypt(dt.Rows[0]["joinDate"].ToString());
                                    DateTime dtJoinDate = Convert.ToDateTime(joinDate);

                                    // AddYears moves a 29 February join date to 28 February in a
                                    // year that is not a leap year.
                                    var currentJoinDate = dtJoinDate.AddYears(yearsToSend);
                                    time.track.utils.Shared.Log.Debug((UseCloud ? ClientId : "") + " joinDate:" + currentJoinDate.ToString("yyyy-MM-dd"));
                                    // Only the date parts are compared. Example: properties 5
                                    // sends on the fifth anniversary of the join date and on no
                                    // other day.
                                    if (currentJoinDate.Date == DateTime.Now.Date)
                                    {
                                        NeedToSendEmails(drEmployeesAlerts, DateTime.Now);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert HomeYears, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // EmployeeMonthLessIsentFaults: sends when yesterday has any absence with
                        // another fixed reason id, passing the count.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f14":  //EmployeeMonthLessIsentFaults
                            DataTable dtEmployeesML2;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtEmployeesML2))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                try
                                {
                                    // The window starts at yesterday's midnight, so this counts
                                    // yesterday only, not the whole month.
                                    DateTime startDate = new DateTime(previusDay.Year, previusDay.Month, previusDay.Day, 0, 0, 0); ;
                                    DateTime endDate =  time.track.utils.SharedUtils.GetEndDay(previusDay);
                                    // The reason id literal differs from the one in MonthFaults in
                                    // its last character; any row found causes the email.
                                    DataTable dtMonthFaults = Logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, startDate, endDate, "64696ecc-4ffd-4e76-b646-67b947444cbc");
                                    if (dtMonthFaults != null && dtMonthFaults.Rows.Count > 0)
                                    {
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", "", "", dtMonthFaults.Rows.Count.ToString());
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthFaults, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // MovementsFailureSafeDay: checks today, not yesterday, for an absence or
                        // vacation that expects movements, and sends once such a movement appears.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f17":  //MovementsFailureSafeDay
                            bool needAlertMovementsFailureSafeDay = false;
                            try
                            {
                                // The day window is built from lastProcessdate, the time captured
                                // before the loop.
                                DateTime startOfDay = lastProcessdate.Date;
                                DateTime endOfDay =  time.track.utils.SharedUtils.GetEndDay(lastProcessdate);
                                bool execLastAlert = false;

                                DataTable dtMovimentsAbsences = Logic.DbMethods.GetEmployeeDatePeriodAbsences(idEmployee, startOfDay, endOfDay);
                                if (dtMovimentsAbsences != null && dtMovimentsAbsences.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dtMovimentsAbsences.Rows)
                                    {
                                        // Only absences flagged alertsWhenMovements matter; each
                                        // such row sets the wait flag before movements are
                                        // checked.
                                        if (Convert.ToBoolean(dr["alertsWhenMovements"]))
                                        {
                                            needAlertMovementsFailureSafeDay = true;

                                            // A movement without a work code clears the wait flag
                                            // and sends; with several flagged absences, a later
                                            // row can set the flag again and send again.
                                            DataTable dtMovimentsWithoutWorkCode = Logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, startOfDay, endOfDay, false);
                                            if (dtMovimentsWithoutWorkCode != null && dtMovimentsWithoutWorkCode.Rows.Count > 0)
                                            {
                                                needAlertMovementsFailureSafeDay = false;
                                                execLastAlert = true;

                                                NeedToSendEmails(drEmployeesAlerts, lastProcessdate, "", "", "", "", "", false, false);
                                            }
                                        }
                                    }
                                }

                                // Vacations are checked only when no absence sent or left a
                                // pending wait, and only when the global
                                // VacationsAlertsWhenMovements parameter is on.
                                if (!needAlertMovementsFailureSafeDay && !execLastAlert)
                                {
                                    if (Logic.Parameters.VacationsAlertsWhenMovements)
                                    {
                                        // Any vacation row today sets the wait flag; a movement
                                        // without work code then clears it and sends.
                                        DataTable dtVacations = Logic.DbMethods.getEmployeeVacationsByPeriod(idEmployee, startOfDay, endOfDay);
                                        if (dtVacations != null && dtVacations.Rows.Count > 0)
                                        {
                                            needAlertMovementsFailureSafeDay = true;

                                            DataTable dtMoviments = Logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, startOfDay, endOfDay, false);
                                            if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                                            {
                                                needAlertMovementsFailureSafeDay = false;
                                                NeedToSendEmails(drEmployeesAlerts, lastProcessdate, "", "", "", "", "", false, false);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MonthFaults, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            // An exception after the flag was set leaves it true, so the pending
                            // state is kept.
                            if (needAlertMovementsFailureSafeDay)
                            {
                                // While still waiting, the row stores the current time of the pass
                                // instead of tomorrow's midnight.
                                nextProcessDate = lastProcessdate;
                            }
                            else
                            {
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }

                            break;
                        // AlertOnDeviceDateDeadline: lists the devices tied to the employee's time
                        // zones on a date a set number of days ahead and sends one email naming
                        // them.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f20": //AlertOnDeviceDateDeadline
                            try
                            {
                                int days = Convert.ToInt32(drEmployeesAlerts["properties"]);
                                // Example: properties 7 looks at the current time plus 7 days,
                                // time of day included.
                                DateTime date = DateTime.Now.AddDays(days);
                                string deviceAlertNames = "";
                                DataTable dtDevices = Logic.DbMethods.GetTimeZonesOfEmployeeForDate(idEmployee, date);
                                if (dtDevices != null && dtDevices.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dtDevices.Rows)
                                    {
                                        // Names are joined with "; " between them. Example:
                                        // devices A and B give "A; B".
                                        deviceAlertNames += deviceAlertNames == "" ? $"{dr["device"]}" : $"; {dr["device"]}";
                                    }
                                    // The target date, not today, is passed as the alert date,
                                    // along with true and the joined device names.
                                    NeedToSendEmails(drEmployeesAlerts, date, "", "", "", "", "", false, false, "", true, deviceAlertNames);
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert ReportsAvailaible, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // Sends when yesterday was a scheduled working day with no movements at
                        // all between its start and end of day.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f22":
                            DataTable dtEmployeesMWN;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtEmployeesMWN))
                            {
                                Logic.Core.RecalcData(null, idEmployee, previusDay, previusDay, true);
                                // RecalcData and this schedule check are outside any inner try, so
                                // their exceptions reach the outer catch and end the pass.
                                if (Logic.Core.EmployeeHasScheduleAndIsNotHolidaysVacationOrAbsence(previusDay, idEmployee, ref dtEmployeesMWN))
                                {
                                    DateTime startOfDay = Convert.ToDateTime(dtEmployeesMWN.Rows[0]["startOfDay"]);
                                    DateTime endOfDay = Convert.ToDateTime(dtEmployeesMWN.Rows[0]["endOfDay"]);

                                    DataTable dtMoments = Logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, startOfDay, endOfDay);
                                    // A null result sends nothing; only an empty table counts as a
                                    // day without movements.
                                    if (dtMoments != null && dtMoments.Rows.Count == 0)
                                    {
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", "", "", "", "", false);
                                    }
                                }
                                // Advanced whenever AlertCanBeProcessed passed, whether or not the
                                // employee was scheduled.
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // MovementsTaskToBeApproved: sends when task movements older than the
                        // configured number of days are still awaiting approval.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f23":  //MovementsTaskToBeApproved
                            DataTable dtMovimenetsTasks;
                            if (AlertCanBeProcessed(idEmployee, previusDay, out dtMovimenetsTasks))
                            {
                                try
                                {
                                    int days = Convert.ToInt32(drEmployeesAlerts["properties"]);

                                    // The cutoff is the current time minus properties days.
                                    // Example: properties 3 passes a moment three days ago.
                                    DataTable dtMovementsTasksToApprove = Logic.DbMethods.GetTaskManagementMovementsToApprove(idEmployee, DateTime.Now.AddDays(-days));
                                    if (dtMovementsTasksToApprove != null && dtMovementsTasksToApprove.Rows.Count > 0)
                                    {
                                        NeedToSendEmails(drEmployeesAlerts, previusDay, "", days.ToString());
                                    }
                                }
                                catch (Exception exc)
                                {
                                    time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert MovementsTasksToBeApproved, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                                }
                                nextProcessDate = nextProcessDate.AddDays(1);
                            }
                            break;
                        // ProofOfLifeApproachingDate: sends when the proof-of-life query finds
                        // rows for the date properties days ahead.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f25":  //ProofOfLifeApproachingDate
                            try
                            {
                                int days = Convert.ToInt32(drEmployeesAlerts["properties"]); ;

                                // The date passed keeps the current time of day.
                                DataTable dtProofLife = Logic.DbMethods.GetEmployeesProofOfLifeApprochingDate(DateTime.Now.AddDays(days), idEmployee);
                                if (dtProofLife != null && dtProofLife.Rows.Count > 0)
                                {
                                    NeedToSendEmails(drEmployeesAlerts, DateTime.Now);
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert ProofOfLifeApproachingDate, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // ProofOfLifeSuspended: uses the same query with yesterday's date and
                        // sends when it returns rows.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f26":  //ProofOfLifeSuspended
                            try
                            {
                                DataTable dtProofLife = Logic.DbMethods.GetEmployeesProofOfLifeApprochingDate(DateTime.Now.AddDays(-1), idEmployee);
                                if (dtProofLife != null && dtProofLife.Rows.Count > 0)
                                {
                                    NeedToSendEmails(drEmployeesAlerts, DateTime.Now);
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert ProofOfLifeSuspended, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // TravelBreakYearLimit: compares each travel-break balance row with the
                        // threshold and sends once per row that reaches it.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f29":  //TravelBreakYearLimit
                            try
                            {
                                int days = Convert.ToInt32(drEmployeesAlerts["properties"]); ;
                                DataTable dtContingentVals = Logic.DbMethods.GetEmployeeContingentValuesTravelBreakByDate(idEmployee, previusDay);
                                if (dtContingentVals != null && dtContingentVals.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dtContingentVals.Rows)
                                    {
                                        var balanceDays = Convert.ToDouble(dr["balanceDays"].ToString());
                                        var balanceHours = Convert.ToDouble(dr["balanceHours"].ToString());
                                        // Days and hours are both compared with the same number;
                                        // either reaching it sends. Example: properties 10 with 4
                                        // days and 12 hours sends.
                                        if (balanceDays >= days || balanceHours >= days)
                                        {
                                            NeedToSendEmails(drEmployeesAlerts, DateTime.Now);
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert TravelBreakYearLimit, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // TravelBreakDaysWithoutBreak: sends when the employee has travel-break
                        // balance rows and travel-break absence rows for yesterday.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f30":  //TravelBreakDaysWithoutBreak
                            try
                            {
                                int days = Convert.ToInt32(drEmployeesAlerts["properties"]);
                                // A value of zero or less turns the check off for this row.
                                if (days > 0)
                                {
                                    DataTable dtContingentVals = Logic.DbMethods.GetEmployeeContingentValuesTravelBreakByDate(idEmployee, previusDay);
                                    if (dtContingentVals != null && dtContingentVals.Rows.Count > 0)
                                    {
                                        // Absences are only queried after balance rows were found;
                                        // either query coming back empty ends the check.
                                        DataTable dtAbsences = Logic.DbMethods.GetAbsencesEmployeeContingentValuesTravelBreakByDate(idEmployee, previusDay);
                                        if (dtAbsences != null && dtAbsences.Rows.Count > 0)
                                        {
                                            NeedToSendEmails(drEmployeesAlerts, DateTime.Now);
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert TravelBreakDaysWithoutBreak, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // TravelBreakOutsideHomeArea: sends when none of the device movements in a
                        // recent window was made at the employee's human resources area.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f31":  //TravelBreakOutsideHomeArea
                            try
                            {
                                int hours = Convert.ToInt32(drEmployeesAlerts["properties"]);
                                if (hours > 0)
                                {
                                    DataTable dtEmployee = Logic.DbMethods.getEmployee(idEmployee, false);
                                    if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                    {
                                        string location = dtEmployee.Rows[0]["humanResourcesArea"].ToString();
                                        if (!string.IsNullOrEmpty(location))
                                        {
                                            // startDate goes back the configured number of days
                                            // from yesterday's midnight. Example: properties 3
                                            // starts the window three days before yesterday.
                                            DateTime startDate = (previusDay.Date).AddDays(-hours);

                                            // The window ends at yesterday 23:59:59.
                                            DataTable dtMovementsLocation = Logic.DbMethods.GetDeviceMovementsLocation(idEmployee, startDate, previusDay.Date.AddDays(1).AddSeconds(-1));
                                            if (dtMovementsLocation != null && dtMovementsLocation.Rows.Count > 0)
                                            {
                                                // The location text is placed in a DataTable.Select
                                                // filter with single quotes doubled, the escape used
                                                // in DataColumn expression string literals.
                                                DataRow[] foundRows = dtMovementsLocation.Select("location = '" + location.Replace("'", "''") + "'");
                                                if (foundRows.Length == 0)
                                                {
                                                    // The first returned row's date must fall before the
                                                    // day after startDate. Example: with startDate three
                                                    // days before yesterday, the first row must lie
                                                    // within that first day.
                                                    DateTime minDate = Convert.ToDateTime(dtMovementsLocation.Rows[0]["date"]);
                                                    if (minDate < startDate.AddDays(1))
                                                    {
                                                        NeedToSendEmails(drEmployeesAlerts, DateTime.Now);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert TravelBreakOutsideHomeArea, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                        // NoMovementsInWorkDay: sends when yesterday was not a holiday, the
                        // employee had a schedule, and no movements fall within the schedule's day
                        // bounds.
                        case "08d8268f-7d1f-4cc5-9380-0238302a9f35":  //NoMovementsInWorkDay
                            try
                            {
                                DataTable Scheduless;
                                // VerifyHolidays and HasEmployeeSchedule both write into
                                // NotToSendEmailMessage, so the schedule call's value replaces the
                                // holiday call's; Scheduless is read only when both checks pass.
                                if (!Logic.Core.VerifyHolidays(previusDay, idEmployee, out NotToSendEmailMessage, out dateToSend) &&
                                    Logic.Core.HasEmployeeSchedule(idEmployee, previusDay, out Scheduless, out NotToSendEmailMessage, out needToAddToLog))
                                {
                                    DateTime startDate = Convert.ToDateTime(Scheduless.Rows[0]["startOfDay"]);
                                    DateTime endDate = Convert.ToDateTime(Scheduless.Rows[0]["endOfDay"]);

                                    DataTable dtAllMovements = Logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, startDate, endDate);
                                    // Unlike the unnamed branch above, a null movement table also
                                    // counts as a day without movements.
                                    if (dtAllMovements == null || dtAllMovements.Rows.Count == 0)
                                    {
                                        NeedToSendEmails(drEmployeesAlerts, previusDay);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alert NoMovementsInWorkDay, employee id: " + idEmployee + ", message: " + exc.Message, exc);
                            }
                            nextProcessDate = nextProcessDate.AddDays(1);
                            break;
                    }

                    // Writes the next date for every row that reached the switch, including
                    // unknown alert types, which keep today's midnight.
                    Logic.DbMethods.UpdateEmployeesAlertsLastProcess(idEmployeesAlert, nextProcessDate);
                }
            }
            catch (Exception exc)
            {
                // Only exceptions escaping the branch catches arrive here; the message is prefixed
                // with ClientId when UseCloud is set.
                time.track.utils.Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + exc.Message, exc);
            }
        }

        /// <summary>
        /// Tests whether a code appears in a properties list as a whole number, so one code is
        /// never found inside a longer number.
        /// </summary>
        private static bool HasPropertyCode(string properties, string code)
        {
            // The lookbehind and lookahead forbid a digit on either side and Regex.Escape makes
            // the code literal. Example: code "2" matches in "2,13" and "13;2" but not in "12" or
            // "21".
            return Regex.IsMatch(properties, @"(?<!\d)" + Regex.Escape(code) + @"(?!\d)");
        }
    }
}
