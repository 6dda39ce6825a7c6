/*
 * Computes one employee's hour-bank ("package hours") balance for a single date and saves it as a
 * daily resume row. Global parameters are copied into locals and may be overridden by per-employee
 * settings. The existing resume row for the day is then read: duplicates are deleted, and a locked
 * row stops processing. Month and week schedules are handed to resumePackageHoursMonth or
 * resumePackageHoursWeek. Otherwise the method builds a signed minute value from extra hours,
 * absences, lates, shortfall, holiday and vacation rules, applies percentages and day or month
 * limits, inserts or updates the resume, and then calls updateHoursPackageTable.
 */
using DataLayer;
using log4net;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using time.track.utils;
using Assembly = System.Reflection.Assembly;
using Data = DataLayer.DataLayer;
using HttpClient = System.Net.Http.HttpClient;
using System.Linq;

namespace time.track.logic
{
    public partial class Core
    {
         /// <summary>
         /// Returns the result of resumePackageHoursMonth or resumePackageHoursWeek when it
         /// delegates to them, and true on every other path, including after an error has been
         /// logged. A caller cannot use the return value to tell whether anything was saved.
         /// dtEmployee may be passed as null; it is then loaded here, but only when the
         /// hour-package feature is on.
         /// </summary>
         public bool resumePackageHours(string idEmployee, DateTime date, DataTable dtEmployee)
        {
            // The employee row is fetched only when the feature is enabled, so a disabled feature
            // costs no database call.
            if (_logic.Parameters.UseHourPackage && dtEmployee == null)
                dtEmployee = _logic.DbMethods.getEmployee(idEmployee);

            // If the feature is off, or the employee lookup returns null or no rows, the method
            // writes nothing and falls through to return true.
            if (_logic.Parameters.UseHourPackage && dtEmployee != null && dtEmployee.Rows.Count > 0)
            {
                // This try wraps the whole calculation: any exception not caught further in is
                // logged by the catch at the end, nothing more is written, and the method still
                // returns true.
                try
                {
                    // Declared at this level because it is filled in near the end only when
                    // ReduzirBancoHorasFerias is set, and it is passed to both
                    // InsertHoursPackageResume and UpdateHoursPackageResume. Otherwise it stays 0.
                    int worstScenarioVacDays = 0;
                    // Only employees whose hoursPackage column is true are processed. A DBNull in
                    // that column makes Convert.ToBoolean throw, and the outer catch handles it.
                    if (Convert.ToBoolean(dtEmployee.Rows[0]["hoursPackage"]))
                    {
                        // Shared by the absence step and the holiday-reason step, so the absences
                        // query runs at most once when both steps need it.
                        DataTable dtGetEmployeeAbsencesFromDate = null;
                        // Every setting is copied into a local first so the per-employee overrides
                        // below change only this call and never the shared Parameters object.
                        bool automaticallyApproved = _logic.Parameters.HoursPackageAutomaticallyApproved;
                        bool negativeValues = _logic.Parameters.HoursPackageNegativeValues;
                        // The day strings hold day codes ("1" Sunday to "7" Saturday, "8" holiday)
                        // and are later tested with Contains. For example, "23456" enables Monday
                        // to Friday.
                        string daysOfWeek = _logic.Parameters.HourPackageDayToUse;
                        string daysOfWeekNegative = _logic.Parameters.HourPackageDayToUseNegative;
                        bool equalsWorktime = _logic.Parameters.HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork;
                        bool automatic = _logic.Parameters.HourPackageUseAutomaticallyAbsences;
                        bool automaticDelay = _logic.Parameters.HourPackageUseAutomaticallyDelays;
                        bool fullDay = _logic.Parameters.HourPackagePermitDiscountFullDayOfAbsence;
                        // The day and month limits below are in minutes. A value of 0 turns a
                        // limit off, because each clamp also checks that the limit is greater than
                        // 0.
                        int maxDay = _logic.Parameters.HourPackageMaxDayMinutes;
                        int maxMonth = _logic.Parameters.HourPackageMaxMonthMinutes;
                        int maxMonthPass = _logic.Parameters.HourPackageMaxMonthPass;
                        int minDay = _logic.Parameters.HourPackageMinDayMinutes;
                        bool fullDayHoliday = _logic.Parameters.HourPackageFullDayHoliday;
                        bool notCountNightWork = _logic.Parameters.HourPackageNotCountNightWork;
                        // These two thresholds, in minutes, decide how extra hours are split
                        // between extra hours and the package. The first one, when positive, takes
                        // precedence over the second.
                        int firstToExtraHours = _logic.Parameters.HourPackageFirstToExtraHours;
                        int firstToPackageHours = _logic.Parameters.HourPackageFirstToPackageHours;
                        int hourPackagePercentage = _logic.Parameters.HoursPackagePercent;
                        int maxQuarterPass = _logic.Parameters.HourPackageMaxQuarterPass;
                        // The negative limits may be configured as positive numbers. They are
                        // turned negative after the overrides are applied.
                        int valueMaxDayNegative = _logic.Parameters.HourPackageMaxDayMinutesNegative;
                        int valueMaxMonthNegative = _logic.Parameters.HourPackageMaxMonthMinutesNegative;
                        int minutesAccumulateEachExtraHours = _logic.Parameters.HourPackageNumberOfMinutesToAccumulateForEachExtraHours;
                        // Same day-code format as daysOfWeek, but it only limits the "minutes per
                        // whole extra hour" rule.
                        string daysToUiminutesAccumulateEachExtraHours = _logic.Parameters.HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours;
                        bool onlyUnroundedTimeOfExtraHoursCounts = _logic.Parameters.HourPackageOnlyUnroundedTimeOfExtraHoursCounts;
                        int firstHourPercentage = _logic.Parameters.HourPackageFirstHourPercentage;
                        int secondHourPercentage = _logic.Parameters.HourPackageSecondHourPercentage;
                        int thirdHourPercentage = _logic.Parameters.HourPackageThirdHourPercentage;
                        int saturdayHourPercentage = _logic.Parameters.HourPackageSaturdayPercentage;
                        int sundayHourPercentage = _logic.Parameters.HourPackageSundayPercentage;
                        int holidayHourPercentage = _logic.Parameters.HourPackageHolidayPercentage;
                        bool requestJustification = _logic.Parameters.HourPackageNeedEmployeeJustification;
                        // A minimum package value for holidays. It applies only when at least
                        // holidayMinTimeToFixedValue minutes were worked.
                        int fixedValueHoliday = _logic.Parameters.HourPackageHolidayFixedValue;
                        int holidayMinTimeToFixedValue = _logic.Parameters.HourPackageHolidayMinTimeToUseFixedValue;

                        // If a conversion fails partway through the override loop, the overrides
                        // already applied stay in effect, the rest keep their global values, and
                        // processing continues.
                        try
                        {
                            // Per-employee overrides are read only when the employee row asks for
                            // a different configuration.
                            if (Convert.ToBoolean(dtEmployee.Rows[0]["differentPackageHoursConfigurations"]))
                            {
                                DataTable dtEmployeePackageHours = _logic.DbMethods.getEmployeesPackageHours(idEmployee);

                                if (dtEmployeePackageHours != null && dtEmployeePackageHours.Rows.Count > 0)
                                {
                                    // Each row is a name/value pair. If a name appears twice, the
                                    // later row wins. Names that match no case are ignored, and
                                    // matching is case-sensitive, exactly as spelled in the case
                                    // labels.
                                    for (int i = 0; i < dtEmployeePackageHours.Rows.Count; i++)
                                    {
                                        // Boolean values go through Convert.ToBoolean, so a stored
                                        // string such as "True" or "false" works. Numeric values
                                        // go through Convert.ToInt32.
                                        switch (dtEmployeePackageHours.Rows[i]["name"].ToString())
                                        {
                                            case "hoursPackageAutomaticallyApproved":
                                                automaticallyApproved = Convert.ToBoolean(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageUseAutomaticallyDelays":
                                                automaticDelay = Convert.ToBoolean(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackagePermitDiscountEffectiveWorkLessThanExpectedWork":
                                                equalsWorktime = Convert.ToBoolean(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageUseAutomaticallyAbsences":
                                                automatic = Convert.ToBoolean(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackagePermitDiscountFullDayOfAbsence":
                                                fullDay = Convert.ToBoolean(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hoursPackageNegativeValues":
                                                negativeValues = Convert.ToBoolean(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageDayToUse":
                                                // Kept as raw text because it is only ever searched
                                                // for day-code characters.
                                                daysOfWeek = dtEmployeePackageHours.Rows[i]["value"].ToString();
                                                break;
                                            case "hourPackageDayToUseNegative":
                                                daysOfWeekNegative = dtEmployeePackageHours.Rows[i]["value"].ToString();
                                                break;
                                            case "HourPackageMaxDayMinutes":
                                                // This label and the next two begin with an
                                                // upper-case letter, unlike most others, so the
                                                // stored name must use the same casing.
                                                maxDay = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "HourPackageMaxMonthMinutes":
                                                maxMonth = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "HourPackageMaxMonthPass":
                                                maxMonthPass = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageMinDayMinutes":
                                                minDay = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageFullDayHoliday":
                                                fullDayHoliday = Convert.ToBoolean(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageNotCountNightWork":
                                                notCountNightWork = Convert.ToBoolean(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageFirstToExtraHours":
                                                firstToExtraHours = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageFirstToPackageHours":
                                                firstToPackageHours = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hoursPackagePercent":
                                                hourPackagePercentage = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageMaxQuarterPass":
                                                maxQuarterPass = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageMaxDayMinutesNegative":
                                                valueMaxDayNegative = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageMaxMonthMinutesNegative":
                                                valueMaxMonthNegative = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageNumberOfMinutesToAccumulateForEachExtraHours":
                                                minutesAccumulateEachExtraHours = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours":
                                                // Overrides the day list for the per-hour
                                                // accumulation rule only; the general day lists are
                                                // unaffected.
                                                daysToUiminutesAccumulateEachExtraHours = dtEmployeePackageHours.Rows[i]["value"].ToString();
                                                break;
                                            case "hourPackageOnlyUnroundedTimeOfExtraHoursCounts":
                                                onlyUnroundedTimeOfExtraHoursCounts = Convert.ToBoolean(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageFirstHourPercentage":
                                                firstHourPercentage = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageSecondHourPercentage":
                                                secondHourPercentage = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageThirdHourPercentage":
                                                thirdHourPercentage = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageSaturdayPercentage":
                                                saturdayHourPercentage = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageSundayPercentage":
                                                sundayHourPercentage = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageHolidayPercentage":
                                                holidayHourPercentage = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageNeedEmployeeJustification":
                                                requestJustification = Convert.ToBoolean(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageHolidayFixedValue":
                                                fixedValueHoliday = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                            case "hourPackageHolidayMinTimeToUseFixedValue":
                                                holidayMinTimeToFixedValue = Convert.ToInt32(dtEmployeePackageHours.Rows[i]["value"]);
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception errorPackageHours)
                        {
                            // In cloud mode, log lines are prefixed with the account id. Only the
                            // error is recorded, and calculation continues with whatever settings
                            // are in place.
                            Shared.Log.Error($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}" + errorPackageHours);
                        }

                        // Normalises the daily negative limit to a negative number, e.g. 120
                        // becomes -120. A limit of 0 stays 0 and later means no limit.
                        if (valueMaxDayNegative > 0)
                            valueMaxDayNegative = valueMaxDayNegative * -1;

                        // Same normalisation for the monthly negative limit, so both clamps can
                        // compare with "<".
                        if (valueMaxMonthNegative > 0)
                            valueMaxMonthNegative = valueMaxMonthNegative * -1;

                        // Loads the resume rows already stored for this employee and date. Their
                        // presence decides between update and insert at the end.
                        DataTable dtPackage = _logic.DbMethods.GetHoursPackageResumeDay(idEmployee, date);

                        if (dtPackage != null && dtPackage.Rows.Count > 0)
                        {
                            //Delete duplicated rows
                            try
                            {
                                // Starts at index 1 so the first row survives. Only the database
                                // copies of the extra rows are deleted; they stay in dtPackage,
                                // and Rows[0] remains the row to update later.
                                for (int dup = 1; dup < dtPackage.Rows.Count; dup++)
                                {
                                    _logic.DbMethods.DeleteHoursPackageResumeById(dtPackage.Rows[dup]["idHoursPackageResume"].ToString());
                                }
                                // A DBNull locked value converts to an empty string and is
                                // skipped. Only a true value stops processing, so a locked day
                                // keeps its stored value untouched.
                                if (dtPackage.Rows[0]["locked"] != null && dtPackage.Rows[0]["locked"].ToString() != "" && Convert.ToBoolean(dtPackage.Rows[0]["locked"]))
                                {
                                    return true;
                                }
                            }
                            catch (Exception tryGetLocked)
                            {
                                // If reading the lock fails, the row is treated as unlocked and
                                // the day is recalculated.
                                Shared.Log.Error($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Error getting locked state: " + tryGetLocked.Message, tryGetLocked);
                            }
                        }

                        // Reads the work summary for the whole calendar day, from midnight to
                        // 23:59:59.
                        DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(date.Date, date.Date.AddDays(1).AddSeconds(-1), idEmployee);
                        bool isClosed = false;
                        // These defaults apply when no work summary exists: no schedule, a daily
                        // schedule, and an expected time of 0 minutes.
                        bool scheduleDefined = false;
                        bool monthSchedule = false;
                        bool weekSchedule = false;
                        bool isento = false;
                        DataTable dtHorary = null;
                        // minHorary carries the expected work time as a time of day, e.g. 08:00
                        // means 480 expected minutes. At midnight it means 0.
                        DateTime minHorary = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                        DateTime startOfDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                        // startOfDay and endOfDay bound the absences query. They default to the
                        // calendar day and may be replaced by the schedule's own bounds.
                        DateTime endOfDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0).AddDays(1).AddSeconds(-1);

                        if (dtWorkResume != null && dtWorkResume.Rows.Count > 0)
                        {
                            // A summary whose idSchedule equals this fixed id is treated as having
                            // no schedule, so the code falls back to HasEmployeeSchedule.
                            scheduleDefined = dtWorkResume.Rows[0]["idSchedule"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af";
                            monthSchedule = Convert.ToBoolean(dtWorkResume.Rows[0]["monthIsento"]);
                            weekSchedule = Convert.ToBoolean(dtWorkResume.Rows[0]["weekSchedule"]);
                            // Converting these columns throws on DBNull, and the outer catch then
                            // ends the calculation without saving.
                            minHorary = Convert.ToDateTime(dtWorkResume.Rows[0]["minWorkHours"]);
                            isento = Convert.ToBoolean(dtWorkResume.Rows[0]["isento"]);
                            startOfDay = Convert.ToDateTime(dtWorkResume.Rows[0]["startOfDay"]);
                            endOfDay = Convert.ToDateTime(dtWorkResume.Rows[0]["endOfDay"]);
                        }
                        // The closed flag is read only from a summary with a defined schedule. A
                        // missing or unconvertible value counts as not closed.
                        if (scheduleDefined)
                        {
                            try
                            {
                                isClosed = Convert.ToBoolean(dtWorkResume.Rows[0]["closed"]);
                            }
                            catch
                            {
                                isClosed = false;
                            }
                        }
                        else
                        {
                            // Fallback when the summary has no schedule. dtHorary is filled from
                            // the schedule lookup and replaces the summary as the source passed to
                            // the month or week calculation. The closed and def outputs are not
                            // used.
                            if (HasEmployeeSchedule(idEmployee, date, out dtHorary, out Boolean closed, out Boolean def))
                            {
                                scheduleDefined = true;
                                monthSchedule = Convert.ToBoolean(dtHorary.Rows[0]["monthIsento"]);
                                weekSchedule = Convert.ToBoolean(dtHorary.Rows[0]["weekSchedule"]);
                                minHorary = Convert.ToDateTime(dtHorary.Rows[0]["minWorkHours"]);
                                isento = Convert.ToBoolean(dtHorary.Rows[0]["isento"]);
                                startOfDay = Convert.ToDateTime(dtHorary.Rows[0]["startOfDay"]);
                                endOfDay = Convert.ToDateTime(dtHorary.Rows[0]["endOfDay"]);
                            }
                        }

                        // A closed day returns before anything is written, so the stored value (if
                        // any) stays as it was.
                        if (isClosed == true)
                            return true;

                        // Month schedules take precedence over week schedules. If neither flag is
                        // set, or a delegate throws and the error is logged, execution continues
                        // into the daily calculation below.
                        if (scheduleDefined)
                        {
                            try
                            {
                                if (monthSchedule)
                                {
                                    // Passes the schedule table when one was looked up, otherwise
                                    // the work summary, so the delegate sees the same flags used
                                    // here.
                                    return resumePackageHoursMonth(idEmployee, date, dtHorary == null ? dtWorkResume : dtHorary, automaticallyApproved, requestJustification);
                                }
                                else
                                {
                                    if (weekSchedule)
                                    {
                                        return resumePackageHoursWeek(idEmployee, date, dtHorary == null ? dtWorkResume : dtHorary, automaticallyApproved, requestJustification, daysOfWeek);
                                    }
                                }
                            }
                            catch (Exception error)
                            {
                                Shared.Log.Error($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Error calc package hours, week schedule", error);
                            }
                        }
                        else
                        {
                            // With no schedule for a Saturday, Friday's schedule (date minus 1)
                            // decides whether the weekend belongs to a month or week calculation.
                            // Otherwise the daily calculation runs with scheduleDefined still
                            // false.
                            if (date.DayOfWeek == DayOfWeek.Saturday)
                            {
                                if (HasEmployeeSchedule(idEmployee, date.AddDays(-1),
                                    out DataTable dtHoraryFriday, out Boolean closed, out Boolean def))
                                {
                                    try
                                    {
                                        if (Convert.ToBoolean(dtHoraryFriday.Rows[0]["monthIsento"]))
                                        {
                                            return resumePackageHoursMonth(idEmployee, date, dtHoraryFriday, automaticallyApproved, requestJustification);
                                        }
                                        else
                                        {
                                            if (Convert.ToBoolean(dtHoraryFriday.Rows[0]["weekSchedule"]))
                                            {
                                                return resumePackageHoursWeek(idEmployee, date, dtHoraryFriday, automaticallyApproved, requestJustification, daysOfWeek);
                                            }
                                        }
                                    }
                                    catch (Exception error)
                                    {
                                        Shared.Log.Error($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Error calc package hours, week schedule", error);
                                    }
                                }
                            }
                            else
                            {
                                // Sunday applies the same rule, looking back two days to Friday.
                                if (date.DayOfWeek == DayOfWeek.Sunday)
                                {
                                    if (HasEmployeeSchedule(idEmployee, date.AddDays(-2),
                                           out DataTable dtHoraryFriday, out Boolean closed, out Boolean def))
                                    {
                                        try
                                        {
                                            if (Convert.ToBoolean(dtHoraryFriday.Rows[0]["monthIsento"]))
                                            {
                                                return resumePackageHoursMonth(idEmployee, date, dtHoraryFriday, automaticallyApproved, requestJustification);
                                            }
                                            else
                                            {
                                                if (Convert.ToBoolean(dtHoraryFriday.Rows[0]["weekSchedule"]))
                                                {
                                                    return resumePackageHoursWeek(idEmployee, date, dtHoraryFriday, automaticallyApproved, requestJustification, daysOfWeek);
                                                }
                                            }
                                        }
                                        catch (Exception error)
                                        {
                                            Shared.Log.Error($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Error calc package hours, week schedule", error);
                                        }
                                    }
                                }
                            }
                        }

                        // A day counts as a holiday when the holiday check is true and either
                        // holidays are not treated as normal days or there is no schedule. The
                        // check uses the work summary row when one exists, otherwise
                        // VerifyHolidays. Despite the name, this flag comes only from holiday
                        // checks; Saturdays and Sundays are handled through the day codes.
                        bool isHolidayOrWeekend = (!_logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule || scheduleDefined == false)
                            && (dtWorkResume.Rows.Count > 0 ? GetHolidayFromWorkResume(dtWorkResume.Rows[0], date, idEmployee) : VerifyHolidays(date, idEmployee, out var isOptional, out var holidayName));

                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Calc package hours for employee: " + dtEmployee.Rows[0]["name"] + ", date: " + date.ToString("yyyy-MM-dd") + ", ID: " + idEmployee);

                        // Signed minute result for the day: gains add to it, discounts subtract
                        // from it. It starts at 0, so a day with nothing to count stores or
                        // inserts nothing beyond 0.
                        int valueToUpdateOrInsert = 0;

                        string dayOfWeek = string.Empty;

                        // A holiday replaces the weekday code with "8". A holiday therefore counts
                        // only when the configured day strings contain "8", whatever weekday it
                        // falls on.
                        if (isHolidayOrWeekend)
                        {
                            dayOfWeek = "8"; //this day is holiday
                            Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}This day is holiday!");
                        }
                        else
                            switch (date.DayOfWeek)
                            {
                                case DayOfWeek.Sunday:
                                    dayOfWeek = "1";
                                    break;

                                case DayOfWeek.Monday:
                                    dayOfWeek = "2";
                                    break;

                                case DayOfWeek.Tuesday:
                                    dayOfWeek = "3";
                                    break;

                                case DayOfWeek.Wednesday:
                                    dayOfWeek = "4";
                                    break;

                                case DayOfWeek.Thursday:
                                    dayOfWeek = "5";
                                    break;

                                case DayOfWeek.Friday:
                                    dayOfWeek = "6";
                                    break;

                                case DayOfWeek.Saturday:
                                    dayOfWeek = "7";
                                    break;

                                default:
                                    break;
                            }

                        // Substring tests: with daysOfWeek "23456" and code "4", the day is a
                        // positive package day. An empty code from the default branch would match
                        // any string, but every DayOfWeek value has a case.
                        bool isDayForPackageHours = daysOfWeek.Contains(dayOfWeek);
                        bool isDayOfNegativeHours = daysOfWeekNegative.Contains(dayOfWeek);

                        // When the day is neither a positive nor a negative package day, nothing
                        // is written, not even a reset, and updateHoursPackageTable is not called.
                        if (isDayForPackageHours || isDayOfNegativeHours)
                        {
                            // Placeholders at midnight, i.e. zero durations. They are only
                            // replaced when a work summary row exists.
                            DateTime entryTime = DateTime.Now.Date;
                            DateTime exitTime = DateTime.Now.Date;

                            // Without a work summary row the value stays 0. The insert or update
                            // below then inserts nothing, or resets an existing row to 0.
                            if (dtWorkResume != null && dtWorkResume.Rows.Count > 0)
                            {
                                string idWorkResume = dtWorkResume.Rows[0]["idWorkResume"].ToString();
                                // Durations are stored as DateTime values, and only their
                                // time-of-day part is used as hours, minutes and seconds.
                                DateTime extraHoursWorked = Convert.ToDateTime(dtWorkResume.Rows[0]["extraHours"]);
                                // Night extra time is removed from extra hours, e.g. 03:30 extra
                                // with 01:00 at night leaves 02:30. If the night part is equal or
                                // larger, the 1800-01-01 midnight value stands for zero extra
                                // time.
                                if (notCountNightWork)
                                {
                                    DateTime extraHoursWorkedJustNight = Convert.ToDateTime(dtWorkResume.Rows[0]["extraNight"]);
                                    if (extraHoursWorkedJustNight >= extraHoursWorked)
                                        extraHoursWorked = new DateTime(1800, 01, 01, 00, 00, 00);
                                    else
                                        extraHoursWorked = extraHoursWorked.AddHours(-extraHoursWorkedJustNight.Hour).AddMinutes(-extraHoursWorkedJustNight.Minute).AddSeconds(-extraHoursWorkedJustNight.Second);
                                }
                                // exitTime is the time actually credited as worked. Unless
                                // FullEffectiveHours is set, extra hours are added (hours and
                                // minutes, seconds dropped). Justified absences may add more later
                                // before the shortfall check.
                                exitTime = Convert.ToDateTime(dtWorkResume.Rows[0]["efectiveWorkHours"]);
                                if (!_logic.Parameters.FullEffectiveHours)
                                    exitTime = exitTime.AddHours(extraHoursWorked.Hour).AddMinutes(extraHoursWorked.Minute);
                                // entryTime is the expected work time, compared with exitTime in
                                // the shortfall check.
                                entryTime = Convert.ToDateTime(dtWorkResume.Rows[0]["minWorkHours"]);

                                if (isDayForPackageHours)
                                {
                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employee work on this day. Total extra hours to process: " + extraHoursWorked.ToString("HH:mm:ss"));

                                    // Holiday with full-day crediting: the whole effective time
                                    // plus extra time goes to the package, e.g. 06:00 effective
                                    // and 01:30 extra gives 450 minutes, bypassing every split
                                    // rule below.
                                    if (fullDayHoliday && isHolidayOrWeekend)
                                    {
                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}It's holiday, and option hourPackageFullDayHoliday is active!");
                                        DateTime hoursEffective = Convert.ToDateTime(dtWorkResume.Rows[0]["efectiveWorkHours"]);
                                        valueToUpdateOrInsert = (hoursEffective.Hour * 60) + hoursEffective.Minute + ((extraHoursWorked.Hour * 60) + extraHoursWorked.Minute);
                                    }
                                    else
                                    {
                                        // Because DateTime components are never negative, the
                                        // first group always holds. The test reduces to "extra
                                        // time is not exactly 00:00:00".
                                        if ((extraHoursWorked.Hour >= 0 && extraHoursWorked.Minute >= 0 && extraHoursWorked.Second >= 0) && (extraHoursWorked.Hour != 0 || extraHoursWorked.Minute != 0 || extraHoursWorked.Second != 0))
                                        {
                                            Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employees made extra hours! Going to Package hours!");
                                            // Sunday with its own rule uses the first enabled
                                            // option among full day, half day and fixed minutes.
                                            // If none is enabled, the value stays 0.
                                            if (dayOfWeek.Equals("1") && _logic.Parameters.HourPackageDifferentValueSunday)
                                            {
                                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Day of week sunday and have different value to Sunday!");
                                                if (_logic.Parameters.HourPackageFullDaySunday)
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Add full day of work!");
                                                    // Full day credits the expected time, e.g. an 08:00
                                                    // expected day gives 480 minutes, whatever extra
                                                    // time was worked.
                                                    valueToUpdateOrInsert = (entryTime.Hour * 60) + entryTime.Minute;
                                                }
                                                else if (_logic.Parameters.HourPackageHalfDaySunday)
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Add half day of work!");
                                                    // Integer division, e.g. 07:45 expected gives 465 /
                                                    // 2 = 232.
                                                    valueToUpdateOrInsert = ((entryTime.Hour * 60) + entryTime.Minute) / 2;
                                                }
                                                else if (_logic.Parameters.HourPackageFixedValueSunday)
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Add fixed value of work!");
                                                    valueToUpdateOrInsert = _logic.Parameters.HourPackageFixedValueSundayMinutes;
                                                }
                                            }
                                            else if (fullDayHoliday && isHolidayOrWeekend)
                                            {
                                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}It's holiday, and option hourPackageFullDayHoliday is active!");
                                                DateTime hoursEffective = Convert.ToDateTime(dtWorkResume.Rows[0]["efectiveWorkHours"]);
                                                valueToUpdateOrInsert = (hoursEffective.Hour * 60) + hoursEffective.Minute + ((extraHoursWorked.Hour * 60) + extraHoursWorked.Minute);
                                            }
                                            else
                                            {
                                                // Extra time in whole minutes, seconds dropped, e.g.
                                                // 02:30:40 gives 150. The split rules below are
                                                // tried in order, and only the first enabled one
                                                // applies.
                                                int jobValue = (extraHoursWorked.Hour * 60) + extraHoursWorked.Minute;

                                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Normal package hours, value to process: " + jobValue);
                                                // The first N minutes remain extra hours and the
                                                // rest goes to the package. With 150 extra and N =
                                                // 60, 90 goes to the package and the displayed extra
                                                // hours become 01:00.
                                                if (firstToExtraHours > 0)
                                                {
                                                    jobValue -= firstToExtraHours;
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}First " + firstToExtraHours + " minutes are for extra hours, remaining: " + jobValue);
                                                    if (jobValue > 0)
                                                    {
                                                        valueToUpdateOrInsert = jobValue;
                                                        TimeSpan spanRemaining = TimeSpan.FromMinutes(firstToExtraHours);
                                                        // Rewrites the extra hours shown on the work summary
                                                        // as both a DateTime on a fixed date and an "hh:mm"
                                                        // string, so the shown extra time excludes what
                                                        // moved to the package.
                                                        _logic.DbMethods.changeWorkResumeExtraHoursToDisplay(idWorkResume, new DateTime(2001, 1, 1, spanRemaining.Hours, spanRemaining.Minutes, spanRemaining.Seconds), spanRemaining.ToString("hh\\:mm"));
                                                    }
                                                    else
                                                    {
                                                        // When extra time does not exceed N, everything
                                                        // stays as extra hours and the displayed value is
                                                        // left unchanged.
                                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Does not remaining any value to package hours!");
                                                        valueToUpdateOrInsert = 0;
                                                    }
                                                }
                                                else if (firstToPackageHours > 0)
                                                {
                                                    jobValue -= firstToPackageHours;
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}First " + firstToPackageHours + " minutes are for package hours, remaining: " + jobValue);
                                                    if (jobValue > 0)
                                                    {
                                                        valueToUpdateOrInsert = firstToPackageHours;
                                                        TimeSpan spanRemaining = TimeSpan.FromMinutes(jobValue);
                                                        _logic.DbMethods.changeWorkResumeExtraHoursToDisplay(idWorkResume, new DateTime(2001, 1, 1, spanRemaining.Hours, spanRemaining.Minutes, spanRemaining.Seconds), spanRemaining.ToString("hh\\:mm"));
                                                    }
                                                    else
                                                    {
                                                        // When extra time is at most N, e.g. 40 with N = 60,
                                                        // jobValue is -20, so all 40 minutes go to the
                                                        // package and the displayed extra hours become
                                                        // 00:00.
                                                        valueToUpdateOrInsert = jobValue + firstToPackageHours;
                                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Does not remaining any value to extra hours!");
                                                        _logic.DbMethods.changeWorkResumeExtraHoursToDisplay(idWorkResume, new DateTime(2001, 1, 1, 0, 0, 0), "00:00");
                                                    }
                                                }
                                                else if (hourPackagePercentage > 0)
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}First " + hourPackagePercentage + " percent are for package hours!");
                                                    valueToUpdateOrInsert = (int)((hourPackagePercentage / 100.0) * jobValue);
                                                    jobValue -= valueToUpdateOrInsert;
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Value of packageHours: " + hourPackagePercentage + ", value of extra hours: " + jobValue);
                                                    TimeSpan spanRemaining = TimeSpan.FromMinutes(jobValue);
                                                    _logic.DbMethods.changeWorkResumeExtraHoursToDisplay(idWorkResume, new DateTime(2001, 1, 1, spanRemaining.Hours, spanRemaining.Minutes, spanRemaining.Seconds), spanRemaining.ToString("hh\\:mm"));
                                                }
                                                else if (minutesAccumulateEachExtraHours > 0 && daysToUiminutesAccumulateEachExtraHours.Contains(dayOfWeek))
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Only count " + minutesAccumulateEachExtraHours + " of each extra hours for package hours!");
                                                    valueToUpdateOrInsert = minutesAccumulateEachExtraHours * extraHoursWorked.Hour;
                                                }
                                                else if (onlyUnroundedTimeOfExtraHoursCounts)
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Only remain unrounded extra hours counts for package hours!");
                                                    DateTime extraHoursToProcess = extraHoursWorked;

                                                    if (_logic.Parameters.RoundExtraHours)
                                                    {
                                                        // Block size in minutes for extra-hour rounding.
                                                        // total_blocks is how many blocks fit in an hour,
                                                        // e.g. 15 gives 4.
                                                        Int32 minTimeExtraHours = Convert.ToInt32(_logic.Parameters.MinTimeForExtraHours);
                                                        var total_blocks = (60 / minTimeExtraHours);
                                                        for (Int32 i = 0; i < total_blocks; i++)
                                                        {
                                                            // Block 0 drops minutes that fall strictly between 0
                                                            // and one block, e.g. 01:07 with 15-minute blocks
                                                            // becomes 01:00.
                                                            if (i == 0)
                                                            {
                                                                if (extraHoursToProcess.Minute > 0 && extraHoursToProcess.Minute < minTimeExtraHours)
                                                                {
                                                                    extraHoursToProcess = extraHoursToProcess.AddMinutes(-extraHoursToProcess.Minute);
                                                                    extraHoursToProcess = extraHoursToProcess.AddSeconds(-extraHoursToProcess.Second);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Later blocks floor minutes strictly inside
                                                                // (block*i, block*(i+1)), e.g. 01:37 with i = 2
                                                                // becomes 01:30. Minutes exactly on a block
                                                                // boundary, such as 30, are left unchanged.
                                                                if (extraHoursToProcess.Minute > (minTimeExtraHours * i) && extraHoursToProcess.Minute < (minTimeExtraHours * (i + 1)))
                                                                {
                                                                    int ex = extraHoursToProcess.Minute;
                                                                    extraHoursToProcess = extraHoursToProcess.AddMinutes(((minTimeExtraHours * i) - ex));
                                                                    extraHoursToProcess = extraHoursToProcess.AddSeconds(-extraHoursToProcess.Second);
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // The remainder is the original minus the rounded
                                                    // value. For 01:37 rounded to 01:30 that is 7
                                                    // minutes, the value credited here.
                                                    DateTime extraHoursWorked2 = extraHoursWorked.AddHours(-extraHoursToProcess.Hour).AddMinutes(-extraHoursToProcess.Minute).AddSeconds(-extraHoursToProcess.Second);
                                                    valueToUpdateOrInsert = (extraHoursWorked2.Hour * 60) + extraHoursWorked2.Minute;
                                                    // Guards against a negative result, so this rule
                                                    // never subtracts from the package.
                                                    if (valueToUpdateOrInsert < 0)
                                                    {
                                                        valueToUpdateOrInsert = 0;
                                                    }
                                                }
                                                else
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}All value to package hours!");
                                                    // Default rule: all extra minutes go to the package,
                                                    // e.g. 01:20 gives 80.
                                                    valueToUpdateOrInsert = (extraHoursWorked.Hour * 60) + extraHoursWorked.Minute;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employee does not have extra hours on this day");
                                        }
                                    }
                                }
                                else
                                {
                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employee does not have option to add positive value on this day");
                                }

                                // The negative part runs whether or not the positive part ran, so
                                // a day in both lists nets gains against discounts.
                                if (isDayOfNegativeHours)
                                {
                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Check absences");
                                    // Discounts apply only when a schedule exists, because the
                                    // expected time and absence window depend on it.
                                    if (scheduleDefined)
                                    {
                                        // The current package balance, computed from the monthly
                                        // and quarterly limits. It decides whether an absence or
                                        // late arrival may be discounted without going below it.
                                        int totalHourPackage = getTotalHourPackage(idEmployee, maxMonth, maxMonthPass, maxQuarterPass, valueMaxMonthNegative);
                                        // Set when any absence or late arrival is discounted. It
                                        // then stops the shortfall check below from discounting
                                        // the same missing time a second time.
                                        bool hasJustification = false;
                                        // Absences between the schedule's start and end of day.
                                        // The result is kept for reuse by the holiday-reason step.
                                        dtGetEmployeeAbsencesFromDate = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, startOfDay, endOfDay, date, isento, false, true);

                                        if (dtGetEmployeeAbsencesFromDate != null && dtGetEmployeeAbsencesFromDate.Rows.Count > 0)
                                        {
                                            for (int entry = 0; entry < dtGetEmployeeAbsencesFromDate.Rows.Count; entry++)
                                            {
                                                bool dicountAbsence = false;
                                                bool discountFromPackageHours = false;
                                                // If reading these flags fails, the row is treated
                                                // as not discounting and as adding to effective
                                                // hours.
                                                bool addToEfectiveHours = true;
                                                try
                                                {
                                                    discountFromPackageHours = Convert.ToBoolean(dtGetEmployeeAbsencesFromDate.Rows[entry]["discountFromPackageHours"]);
                                                    addToEfectiveHours = Convert.ToBoolean(dtGetEmployeeAbsencesFromDate.Rows[entry]["addToEffectiveHours"]);
                                                }
                                                catch (Exception DiscountError)
                                                {
                                                    Shared.Log.Error($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}" + DiscountError);
                                                }

                                                // Absence length in minutes, e.g. 1 hour 20 minutes
                                                // gives 80.
                                                int valorAtraso = (Convert.ToInt32(dtGetEmployeeAbsencesFromDate.Rows[entry]["hours"]) * 60) + Convert.ToInt32(dtGetEmployeeAbsencesFromDate.Rows[entry]["minutes"]);

                                                // Rows with either of these two fixed reason ids
                                                // follow the automatic-absence rules below. Other
                                                // reasons are handled by the later branches.
                                                if (dtGetEmployeeAbsencesFromDate.Rows[entry]["idReason"].ToString() == "64696ecc-4ffd-4e76-b646-67b947444cbb" //se for falta
                                                   || dtGetEmployeeAbsencesFromDate.Rows[entry]["idReason"].ToString() == "64696ecc-4ffd-4e76-b646-67b947444cbe")//Se for ausência
                                                {
                                                    if (automatic)
                                                    {
                                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Discount hours for the absence");
                                                        // An absence covering at least the expected time
                                                        // (e.g. 480 or more minutes for an 08:00 day) is a
                                                        // full-day absence. It is discounted only when
                                                        // fullDay is allowed, and the balance is not
                                                        // checked.
                                                        if ((minHorary.Hour * 60) + minHorary.Minute <= valorAtraso)
                                                        {
                                                            if (fullDay)
                                                            {
                                                                dicountAbsence = true;
                                                                hasJustification = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A partial absence larger than the current balance
                                                            // is discounted only when negative balances are
                                                            // allowed. Otherwise the row is left as it is.
                                                            if (valorAtraso > totalHourPackage)
                                                            {
                                                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Not enough package hours to discount! minutesAbsence: " + valorAtraso + ", totalHoursPackage: " + totalHourPackage);
                                                                if (negativeValues)
                                                                {
                                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Is permited to have negative values, continue processing");
                                                                    dicountAbsence = true;
                                                                    hasJustification = true;
                                                                }
                                                                else
                                                                {
                                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Is not permited to have negative values, ignore justification");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                dicountAbsence = true;
                                                                hasJustification = true;
                                                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employee has value to discount on absence");
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Not allow to automatic discount on absences");
                                                    }
                                                }
                                                else if (dtGetEmployeeAbsencesFromDate.Rows[entry]["idReason"].ToString() == "de0032ab-357b-42e9-9188-d61592dbe2c5")//Se for atraso
                                                {
                                                    if (automaticDelay)
                                                    {
                                                        if (valorAtraso > totalHourPackage)
                                                        {
                                                            Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Not enough package hours to discount! minutesAbsence: " + valorAtraso + ", totalHoursPackage: " + totalHourPackage);
                                                            if (negativeValues)
                                                            {
                                                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Is permited to have negative values, continue processing");
                                                                dicountAbsence = true;
                                                                hasJustification = true;
                                                            }
                                                            else
                                                            {
                                                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Is not permited to have negative values, ignore justification");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            dicountAbsence = true;
                                                            hasJustification = true;
                                                            Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employee has value to discount on lates");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Not allow to automatic discount on lates");
                                                    }
                                                }
                                                else if (discountFromPackageHours)
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employees have package hours absence that discount");
                                                    valueToUpdateOrInsert -= (Convert.ToInt32(dtGetEmployeeAbsencesFromDate.Rows[entry]["hours"]) * 60) + Convert.ToInt32(dtGetEmployeeAbsencesFromDate.Rows[entry]["minutes"]);
                                                    if (addToEfectiveHours)
                                                    {
                                                        exitTime = exitTime.AddHours(Convert.ToInt32(dtGetEmployeeAbsencesFromDate.Rows[entry]["hours"]));
                                                        exitTime = exitTime.AddMinutes(Convert.ToInt32(dtGetEmployeeAbsencesFromDate.Rows[entry]["minutes"]));
                                                    }
                                                }
                                                else
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employees have justified absence that does not discount");
                                                    if (addToEfectiveHours)
                                                    {
                                                        exitTime = exitTime.AddHours(Convert.ToInt32(dtGetEmployeeAbsencesFromDate.Rows[entry]["hours"]));
                                                        exitTime = exitTime.AddMinutes(Convert.ToInt32(dtGetEmployeeAbsencesFromDate.Rows[entry]["minutes"]));
                                                    }
                                                }                                                

                                                // For each discounted row: the minutes are
                                                // subtracted, the absence reason is rewritten to the
                                                // Lates description, and UpdateAbsencesInfo is
                                                // called, once per row.
                                                if (dicountAbsence)
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Discount hours for the delay : " + valorAtraso);
                                                    valueToUpdateOrInsert -= (Convert.ToInt32(dtGetEmployeeAbsencesFromDate.Rows[entry]["hours"]) * 60) + Convert.ToInt32(dtGetEmployeeAbsencesFromDate.Rows[entry]["minutes"]);
                                                    _logic.DbMethods.updateAbsencesReason(dtGetEmployeeAbsencesFromDate.Rows[entry]["idAbsences"].ToString(), Generic.EnumHelper<enum_reasons.Reasons>.GetDescription(enum_reasons.Reasons.Lates));
                                                    UpdateAbsencesInfo(idEmployee, date);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employees does not have absences");
                                        }
                                        // The shortfall check runs only when no absence or late
                                        // arrival was discounted above.
                                        if (equalsWorktime && !hasJustification)
                                        {
                                            Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Check if employee work less than expected");
                                            // Only the time-of-day parts are compared, e.g. 08:00
                                            // expected against 07:10 effective gives a 50-minute
                                            // shortfall.
                                            TimeSpan tsExpected = new TimeSpan(entryTime.Hour, entryTime.Minute, entryTime.Second);
                                            TimeSpan tsEffective = new TimeSpan(exitTime.Hour, exitTime.Minute, exitTime.Second);

                                            Shared.Log.Debug($"tsExpected: {tsExpected.ToString(@"hh\:mm")}, tsEffective: {tsEffective.ToString(@"hh\:mm")}");
                                            if (tsExpected > tsEffective)
                                            {
                                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employee work less than expected, discount from package hours");
                                                TimeSpan tsDiff = tsExpected - tsEffective;
                                                bool scopeValid = true;
                                                // A positive MaxAbsencesWorkDays is a tolerance in
                                                // minutes. A shortfall below it is ignored; a
                                                // shortfall at or above it is discounted in full,
                                                // not just the excess. With a tolerance of 30, a
                                                // 50-minute shortfall removes 50.
                                                if (_logic.Parameters.MaxAbsencesWorkDays > 0)
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employee has tolerance, check if greater");
                                                    TimeSpan tsTest = TimeSpan.FromMinutes(_logic.Parameters.MaxAbsencesWorkDays);
                                                    if (tsDiff < tsTest)
                                                    {
                                                        scopeValid = false;
                                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Tolerance is greater, do not discount");
                                                    }
                                                }
                                                if (scopeValid)
                                                {
                                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Value to discount: " + (int)tsDiff.TotalMinutes);
                                                    // Whole minutes only, so a 50.5-minute gap removes
                                                    // 50.
                                                    valueToUpdateOrInsert -= (int)tsDiff.TotalMinutes;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Employee does not have option to add negative value on this day");
                                }

                                // On holidays with a fixed value, the result is raised to that
                                // value when enough time was worked. With fixed 240, a minimum of
                                // 120 and 03:00 worked, a value of 90 becomes 240. A higher value
                                // is kept.
                                if (isHolidayOrWeekend && fixedValueHoliday > 0)
                                {
                                    TimeSpan hours = new TimeSpan(exitTime.Hour, exitTime.Minute, exitTime.Second);
                                    if (hours.TotalMinutes >= holidayMinTimeToFixedValue && valueToUpdateOrInsert < fixedValueHoliday)
                                    {
                                        valueToUpdateOrInsert = fixedValueHoliday;
                                    }
                                }

                                if (isHolidayOrWeekend)//Se for feriado, verificar se colaborador faltou ou tem justificação de cada um (Certificado e justificação para feriado)
                                {
                                    // Holiday configuration rows map reason ids to minutes
                                    // credited when the employee has an absence with that reason
                                    // on the holiday.
                                    DataTable dtHoursPackageReasons = _logic.DbMethods.GetAllHoursPackageReasonsConfigurations();

                                    if (dtHoursPackageReasons != null && dtHoursPackageReasons.Rows.Count > 0)
                                    {
                                        // Reuses the absences loaded in the negative step, and
                                        // queries only if that step did not run.
                                        if (dtGetEmployeeAbsencesFromDate == null)
                                            dtGetEmployeeAbsencesFromDate = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, startOfDay, endOfDay, date, isento, false, true);

                                        if (dtGetEmployeeAbsencesFromDate != null && dtGetEmployeeAbsencesFromDate.Rows.Count > 0)
                                        {
                                            // Only the first absence with a configured reason is
                                            // credited; the break stops after one match, even if
                                            // more rows match.
                                            foreach (DataRow row in dtGetEmployeeAbsencesFromDate.Rows)
                                            {
                                                // DataTable.Select filter on idReasons, built from
                                                // the absence's reason value.
                                                DataRow[] rowsReason = dtHoursPackageReasons.Select(string.Format("idReasons = '{0}'", row["idReason"]));

                                                if (rowsReason != null && rowsReason.Length > 0)
                                                {
                                                    valueToUpdateOrInsert += Convert.ToInt32(rowsReason[0]["numberMinutes"]);
                                                    break;
                                                }
                                            }
                                        }
                                        // A separate configuration row with a fixed id adds its
                                        // minutes when GetEmployeeVacationFromDate returns rows
                                        // for this date.
                                        DataRow[] rowsVacation = dtHoursPackageReasons.Select("idReasons = '00000000-0000-0000-0000-000000000000'");
                                        if (rowsVacation != null && rowsVacation.Length > 0)
                                        {
                                            DataTable dtVac = _logic.DbMethods.GetEmployeeVacationFromDate(idEmployee, date);
                                            if (dtVac != null && dtVac.Rows.Count > 0)
                                            {
                                                valueToUpdateOrInsert += Convert.ToInt32(rowsVacation[0]["numberMinutes"]);
                                            }
                                        }
                                    }
                                }

                                // When enabled, computes a vacation "worst case" figure from two
                                // queries, each reading the first column of its first row. It is
                                // later added to positive values and stored with the resume.
                                if (_logic.Parameters.ReduzirBancoHorasFerias)
                                {
                                    //Charge worst case for discount from package hours
                                    DataTable dtVacDays = _logic.DbMethods.getWorstDaysOfVacations(idEmployee);
                                    worstScenarioVacDays = dtVacDays != null && dtVacDays.Rows.Count > 0 ? Convert.ToInt32(dtVacDays.Rows[0][0]) : 0;
                                    DataTable dtVacHours = _logic.DbMethods.getWorstHoursOfVacations(idEmployee);
                                    // Days and hours results are added into one count, which is
                                    // then multiplied by daily hours below.
                                    worstScenarioVacDays += dtVacHours != null && dtVacHours.Rows.Count > 0 ? Convert.ToInt32(dtVacHours.Rows[0][0]) : 0;
                                }

                                // Vacation credit and percentages apply only to a positive value;
                                // discounts keep their raw size.
                                if (valueToUpdateOrInsert > 0)
                                {
                                    // On weekdays, the count is raised to worstCaseScenario when
                                    // that is larger, then multiplied by the expected daily hours,
                                    // or 7.2 without a schedule. For example, 2 × 8.0 adds 16, and
                                    // 2 × 7.2 adds 14 after truncation.
                                    if (worstScenarioVacDays > 0 && (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday))
                                    {
                                        if (worstScenarioVacDays < worstCaseScenario(idEmployee, date))
                                        {
                                            worstScenarioVacDays = worstCaseScenario(idEmployee, date);
                                        }
                                        valueToUpdateOrInsert += (int)(worstScenarioVacDays * (scheduleDefined == false ? 7.2 : Convert.ToDateTime(minHorary).TimeOfDay.TotalHours));//Cálculo de banco de horas de Férias
                                    }

                                    // Only the first matching multiplier applies: holiday, then
                                    // Sunday, then Saturday, then hourly tiers. With a holiday
                                    // percentage of 150, 100 minutes becomes 150.
                                    if (isHolidayOrWeekend && holidayHourPercentage > 0)//Feriados
                                    {
                                        valueToUpdateOrInsert = (valueToUpdateOrInsert * holidayHourPercentage) / 100;
                                    }
                                    else if (dayOfWeek == "1" && daysOfWeek.Contains(dayOfWeek) && sundayHourPercentage > 0)//Domingos
                                    {
                                        valueToUpdateOrInsert = (valueToUpdateOrInsert * sundayHourPercentage) / 100;
                                    }
                                    else if (dayOfWeek == "7" && daysOfWeek.Contains(dayOfWeek) && saturdayHourPercentage > 0)//Sabados
                                    {
                                        valueToUpdateOrInsert = (valueToUpdateOrInsert * saturdayHourPercentage) / 100;
                                    }
                                    else if (firstHourPercentage > 0 || secondHourPercentage > 0 || thirdHourPercentage > 0)//Suas fases
                                    {
                                        int firstValue = 0;
                                        int secondValue = 0;
                                        int thirdValue = 0;

                                        // When a tier's percentage is 0, its minutes fall into the
                                        // next lower tier instead. With the third at 0, 150
                                        // minutes are split as 60 at the first percentage and 90
                                        // at the second.
                                        if (valueToUpdateOrInsert > (60 * 2) && thirdHourPercentage > 0)
                                        {
                                            thirdValue = valueToUpdateOrInsert - (60 * 2);
                                            valueToUpdateOrInsert = (60 * 2);
                                            thirdValue = (thirdValue * thirdHourPercentage) / 100;
                                        }

                                        if (valueToUpdateOrInsert > 60 && secondHourPercentage > 0)
                                        {
                                            secondValue = valueToUpdateOrInsert - 60;
                                            valueToUpdateOrInsert = 60;
                                            secondValue = (secondValue * secondHourPercentage) / 100;
                                        }

                                        // If firstHourPercentage is 0 while another tier is set,
                                        // the first 60 minutes contribute nothing, because
                                        // firstValue stays 0.
                                        if (valueToUpdateOrInsert > 0 && firstHourPercentage > 0)
                                        {
                                            firstValue = valueToUpdateOrInsert;
                                            firstValue = (firstValue * firstHourPercentage) / 100;
                                        }

                                        valueToUpdateOrInsert = firstValue + secondValue + thirdValue;
                                    }
                                }

                                // Package total already recorded for this month, used by the
                                // monthly clamps. The day is passed along with the month and year.
                                DataTable dtTotalHoursPackageFromMonth = _logic.DbMethods.GetTotalHoursPackageFromMonthOfEmployee(idEmployee, date.Month, date.Year, date.Day);

                                int monthValue = 0;

                                if (dtTotalHoursPackageFromMonth.Rows.Count > 0)
                                {
                                    try
                                    {
                                        // A DBNull or unconvertible total counts as 0, so the
                                        // monthly limits compare against today's value alone.
                                        monthValue = Convert.ToInt32(dtTotalHoursPackageFromMonth.Rows[0][0]);
                                    }
                                    catch
                                    {
                                        monthValue = 0;
                                    }
                                }

                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}value To Update before conditions: " + valueToUpdateOrInsert);
                                // Negative values are clamped by the daily limit and then the
                                // monthly limit; minDay and rounding do not apply to them.
                                if (valueToUpdateOrInsert < 0)//Desconto de hora bolsa
                                {
                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Negative value, has to discount");
                                    // Daily cap on discounts: -200 with a limit of -120 becomes
                                    // -120.
                                    if (valueToUpdateOrInsert < valueMaxDayNegative && valueMaxDayNegative < 0)
                                    {
                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Minutes to discount greater than the defined for the day!:   " + valueToUpdateOrInsert + "  <  " + valueMaxDayNegative);
                                        valueToUpdateOrInsert = valueMaxDayNegative;
                                    }

                                    // Monthly cap: with monthValue -300 and limit -400, a value of
                                    // -120 would reach -420, so it becomes -400 - (-300) = -100.
                                    if ((valueToUpdateOrInsert + monthValue) < valueMaxMonthNegative && valueMaxMonthNegative < 0)
                                    {
                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Minutes to discount greater than the defined to the max of the month, valueToUpdate: {valueToUpdateOrInsert} + monthValue: {monthValue}  >  {valueMaxMonthNegative}");
                                        valueToUpdateOrInsert = valueMaxMonthNegative - monthValue;
                                    }
                                }
                                else if (valueToUpdateOrInsert >= minDay)
                                {
                                    // Rounds to multiples of the configured block. With block 15
                                    // and value 52, rounding down gives 45 and rounding up gives
                                    // 60. A block of 0 makes the modulo throw, and the outer catch
                                    // ends the call without saving.
                                    if (_logic.Parameters.HourPackageRoundValues)
                                    {
                                        int blockValue = _logic.Parameters.HourPackageRoundValuesBlock;
                                        int minutesToRound = valueToUpdateOrInsert % blockValue;

                                        if (_logic.Parameters.HourPackageRoundLower)
                                            valueToUpdateOrInsert -= minutesToRound;
                                        else if (_logic.Parameters.HourPackageRoundHigher && minutesToRound > 0)
                                            valueToUpdateOrInsert += blockValue - minutesToRound;
                                    }

                                    // Daily cap on gains: with maxDay 240, 300 becomes 240.
                                    if (valueToUpdateOrInsert > maxDay && maxDay > 0)
                                    {
                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Minutes to add greater than the defined for the day!:   " + valueToUpdateOrInsert + "  >  " + maxDay);
                                        valueToUpdateOrInsert = maxDay;
                                    }
                                    // Monthly cap: with monthValue 900, maxMonth 1000 and value
                                    // 150, the value becomes 100, so the month total reaches
                                    // exactly the limit.
                                    if ((valueToUpdateOrInsert + monthValue) > maxMonth && maxMonth > 0)
                                    {
                                        Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Minutes to add greater than the defined to the max of the month, valueToUpdate: {valueToUpdateOrInsert} + monthValue: {monthValue}  >  {maxMonth}");
                                        valueToUpdateOrInsert = maxMonth - monthValue;
                                    }
                                }
                                else
                                {
                                    // Positive values below minDay are dropped, e.g. 20 minutes
                                    // with minDay 30 becomes 0.
                                    valueToUpdateOrInsert = 0;
                                    Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Not enough minutes to count to package hours!");
                                }
                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}value To Update after conditions: " + valueToUpdateOrInsert);
                            }
                            else
                            {
                                Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}This day is not day of package hours");
                            }

                            // A new row is inserted only for a non-zero value, so days with
                            // nothing to count leave no record.
                            if (dtPackage == null || dtPackage.Rows.Count == 0)
                            {
                                if (valueToUpdateOrInsert != 0)//Se não tiver nenhum registro, insere novo registro
                                {
                                    // The new row takes the approval flag, the package rule id
                                    // read through jsonGetAs, a flag that is the inverse of
                                    // requestJustification, and the vacation worst-case count.
                                    _logic.DbMethods.InsertHoursPackageResume(idEmployee, valueToUpdateOrInsert, date, automaticallyApproved, _logic.DbMethods.jsonGetAs("hourBank", "idRule", enum_rule.Rule.packageHour), !requestJustification, null, false, false, "", worstScenarioVacDays);
                                }
                            }
                            else//atualiza se já existir registro
                            {
                                // An existing row is always updated, even to 0, so recalculating a
                                // day replaces its previous value. This is the first row, kept
                                // after the duplicates were deleted.
                                _logic.DbMethods.UpdateHoursPackageResume(dtPackage.Rows[0]["idHoursPackageResume"].ToString(), valueToUpdateOrInsert, worstScenarioVacDays);
                            }
                            // Runs after every write for a package day, so the stored package
                            // totals stay in step with the daily resume.
                            updateHoursPackageTable(idEmployee, date);
                        }
                    }
                }
                catch (Exception error)
                {
                    // Catches any error from the whole calculation. A partial step, such as an
                    // absence-reason update, may already have been written before it was raised.
                    Shared.Log.Error($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}saveWorkResume: if (_logic.Parameters.defaultHourPackage)  ", error);
                }
            }
            // Reached after normal processing, after a logged error, or when the feature or
            // employee row was unavailable.
            return true;
        }
    }
}
