/*
 * Computes and stores one employee's daily work summary. It starts from the expected, effective,
 * break and extra times the caller has already worked out, together with the day's movements and
 * schedule. Extra hours then pass through a chain of rules driven by parameters: tolerance
 * discounts, a minimum, a fixed discount, a dinner discount and daily, weekly, monthly and yearly
 * caps. Absences are created for late entries, early exits, missed fixed windows, unclocked breaks
 * and long breaks. Durations are held as DateTime values on 1800-01-01 whose time of day is the
 * length, so a subtraction that goes below zero shows up as a change of date. auxAbsencesDates and
 * auxTotalAbsenceTimeAddedToEffectiveHoursColumn are passed by ref into every absence-creating
 * call, so each check sees the absences made before it. The summary row is then inserted, updated
 * or deleted before its extra-hour detail rows are rebuilt, and the method returns true only when
 * that database step leaves result at 0.
 */
using System;
using System.Linq;
using System.Data;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {
        #region WorkResume
        /// <summary>
        /// The caller supplies the expected, effective and break spans, which this method adjusts
        /// without recomputing them from movements. late, lateTime, fault, onAbsences and
        /// effectiveWorkHours are local copies that later steps overwrite before the values are
        /// saved. todayMoviments is treated as time-ordered: the checks read its first, last,
        /// previous and next rows as the earliest, latest and neighbouring movements. dtEmployee
        /// needs at least one row, because its country column is read further down without a row
        /// check.
        /// </summary>
        public bool SaveWorkResume(string idWorkResume, DataTable dtWorkResume, string idEmployee, DateTime date, string idSchedule, bool onAbsences, bool onVacancies, bool changedSchedule, bool isento, TimeSpan expectedWorkHours, TimeSpan effectiveWorkHours, TimeSpan expectedBreaktime, TimeSpan breakTime,
              TimeSpan extraHours, string comments, string resumeInfo, bool late, bool fault, DateTime lateTime, bool existExceptions,
              DataTable todayMoviments, bool removeBreakHour, bool weekIsento, DateTime startDay, DateTime endDay, DataTable dtSchedule, bool schoolSchedule,
              TimeSpan tsFullEffectiveWorkHours, DataTable dtEmployee, TimeSpan discountFromCompensatoryBreakTime, bool extraHoursManual,
              DateTime extraHoursManualValue, bool isHoliday, bool halfHoliday, DataTable dtScheduleBreaks, Schedules todaySchedule)
        {
            // A summary for a moment still in the future is never written. The method returns
            // false before any database call, so a caller cannot tell this case apart from a
            // failed save by the return value alone.
            if (date > DateTime.Now)
            {
                Shared.Log.Info($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Save work resume skiped because date ({date.ToString()}) > DateTime.Now ({DateTime.Now.ToString()})");
                return false;
            }

            // The employee's extra-hour records for this date are removed first. The night-hour
            // and holiday-hour inserts further down therefore start from an empty set each time a
            // day is recalculated.
            _logic.DbMethods.DelExtraHoursFromEmployeeOnDate(idEmployee, date);

            // Each span becomes a time of day on 1800-01-01 so it can be stored as a DateTime.
            // Only the Hours, Minutes and Seconds parts are used, so whole days are not carried: a
            // span of 25:30 becomes 01:30.
            var tsExpectedWorkhours = new DateTime(1800, 1, 1, expectedWorkHours.Hours, expectedWorkHours.Minutes, expectedWorkHours.Seconds);
            var tsEffectiveWorkhours = new DateTime(1800, 1, 1, effectiveWorkHours.Hours, effectiveWorkHours.Minutes, effectiveWorkHours.Seconds);
            var tsExpectedBreaktime = new DateTime(1800, 1, 1, expectedBreaktime.Hours,expectedBreaktime.Minutes, expectedBreaktime.Seconds);
            var tsBreaktime = new DateTime(1800, 1, 1, breakTime.Hours, breakTime.Minutes, breakTime.Seconds);
            // Extra hours are the exception and keep whole days in the Day component. For example,
            // 26:15 becomes 1800-01-02 02:15, and the display text built near the end rebuilds 26
            // hours from (Day - 1) * 24 + Hour.
            var tsExtraHours = new DateTime(1800, 1, 1 + extraHours.Days, extraHours.Hours, extraHours.Minutes, extraHours.Seconds);
            var tsTotalEffectiveWorkhours = new DateTime(1800, 1, 1, tsFullEffectiveWorkHours.Hours, tsFullEffectiveWorkHours.Minutes, tsFullEffectiveWorkHours.Seconds);
            // tsDinner is never changed in this method and is stored as a zero span.
            var tsDinner = new DateTime(1800, 1, 1, 0, 0, 0);
            // The frames default to the bounds of the working day. They keep these values only
            // when idSchedule is the 0c4ee874 id, and most blocks that read the frames skip that
            // id anyway.
            var entryFrame = startDay;
            var startEntryFrame = startDay;
            var endEntryFrame = endDay;
            var exitFrame = endDay;
            var startExitFrame = startDay;
            var stopEntryFrame = startDay;
            var stopExitFrame = endDay;

            // For any other schedule, entryFrame is the scheduled entry hour on date, shifted by
            // one day where needed so it falls inside [startDay, endDay]. Example: startDay D
            // 20:00, endDay D+1 19:59:59 and EntryHour 02:00 give D 02:00, which is before
            // startDay, so entryFrame becomes D+1 02:00.
            if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            {
                entryFrame = new DateTime(date.Year, date.Month, date.Day, todaySchedule.EntryHour.Hour, todaySchedule.EntryHour.Minute, todaySchedule.EntryHour.Second);

                if (entryFrame < startDay)
                {
                    entryFrame = entryFrame.AddDays(1);
                }

                if (entryFrame > endDay)
                {
                    entryFrame = entryFrame.AddDays(-1);
                }

                stopEntryFrame = entryFrame;
                // StartEntryHour and StopEntryHour are clock values read as lengths, giving a
                // window around entryFrame. Example: entry 09:00 with 00:15 on each side gives a
                // window from 08:45 to 09:15. stopEntryFrame has just been set to entryFrame and
                // may move to the window end below.
                startEntryFrame = entryFrame.AddHours(-todaySchedule.StartEntryHour.Hour).AddMinutes(-todaySchedule.StartEntryHour.Minute).AddSeconds(-todaySchedule.StartEntryHour.Second);
                endEntryFrame = entryFrame.AddHours(todaySchedule.StopEntryHour.Hour).AddMinutes(todaySchedule.StopEntryHour.Minute).AddSeconds(todaySchedule.StopEntryHour.Second);

                // The exit hour is placed inside [startDay, endDay] in the same way as the entry,
                // so a shift that ends after midnight lands on the following calendar day.
                exitFrame = new DateTime(date.Year, date.Month, date.Day, todaySchedule.ExitHour.Hour, todaySchedule.ExitHour.Minute, todaySchedule.ExitHour.Second);

                if (exitFrame < startDay)
                {
                    exitFrame = exitFrame.AddDays(1);
                }

                if (exitFrame > endDay)
                {
                    exitFrame = exitFrame.AddDays(-1);
                }

                // The exit window mirrors the entry window. Example: exit 18:00 with StartExitHour
                // 00:10 and StopExitHour 00:30 gives a window from 17:50 to 18:30.
                startExitFrame = exitFrame.AddHours(-todaySchedule.StartExitHour.Hour).AddMinutes(-todaySchedule.StartExitHour.Minute).AddSeconds(-todaySchedule.StartExitHour.Second);
                stopExitFrame = exitFrame.AddHours(todaySchedule.StopExitHour.Hour).AddMinutes(todaySchedule.StopExitHour.Minute).AddSeconds(todaySchedule.StopExitHour.Second);

                // stopEntryFrame is where lateness is measured from. With
                // ToleranceCountToLateEntry on it stays at entryFrame, so an arrival at 09:20
                // against a window ending at 09:15 counts 20 minutes. With the parameter off it
                // moves to the window end, and the same arrival counts 5 minutes.
                if (!_logic.Parameters.ToleranceCountToLateEntry)
                {
                    stopEntryFrame = endEntryFrame;
                }
            }

            // When effective time equals expected time, the time of day of lateTime is still taken
            // off effective time, floored at zero. Example: 08:00 expected and effective with
            // lateTime 00:10 leaves 07:50, and the stored DateTime form is rebuilt from the
            // reduced span.
            if (_logic.Parameters.AlwaysDiscountLateTime && expectedWorkHours == effectiveWorkHours)
            {
                var timeDiff = new TimeSpan(lateTime.Hour, lateTime.Minute, lateTime.Second);

                if (timeDiff < effectiveWorkHours)
                {
                    effectiveWorkHours -= timeDiff;
                }
                else
                {
                    effectiveWorkHours = new TimeSpan(0, 0, 0);
                }

                tsEffectiveWorkhours = new DateTime(1800, 1, 1, effectiveWorkHours.Hours, effectiveWorkHours.Minutes, effectiveWorkHours.Seconds);
            }

            // emptyTs is the zero duration that the stored spans are compared with.
            var emptyTs = new DateTime(1800, 1, 1);

            // canSendToApprove decides whether a summary row exists at all. It turns false only
            // when extra, effective and expected time are all zero, none of the status flags is
            // set, today has no movements and the database finds no work-code movements in the
            // interval. In that case an existing row is deleted and no new row is inserted.
            var canSendToApprove = true;
            if ((tsExtraHours == emptyTs) && (tsEffectiveWorkhours == emptyTs) && (tsExpectedWorkhours == emptyTs))
            {
                if (onAbsences || onVacancies || isento || late || fault || todayMoviments.Rows.Count > 0)
                {
                    canSendToApprove = true;
                }
                else
                {
                    var dtMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWorkCodeFrominterval(idEmployee, startDay, endDay);
                    if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                    {
                        canSendToApprove = true;
                    }
                    else
                    {
                        canSendToApprove = false;
                    }
                }
            }

            // School schedules take their entry and exit hours from the first dtSchedule row. The
            // frames above were built before this step, so the new hours only reach later readers
            // of todaySchedule, such as the exit hour used in the rest-between-shifts check.
            if (schoolSchedule && dtSchedule != null && dtSchedule.Rows.Count > 0)
            {
                todaySchedule.EntryHour = Convert.ToDateTime(dtSchedule.Rows[0]["entryHour"]);
                todaySchedule.ExitHour = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);
            }

            // This tolerance discount takes back out of extra hours the minutes worked early
            // inside the entry window and late inside the exit window. It runs for non-exempt days
            // with a real schedule that are not full holidays. Half holidays and holidays treated
            // as normal days still qualify.
            if (_logic.Parameters.ExtraHoursDiscountTolerancePeriod && !isento)
            {
                if (!isHoliday || (isHoliday && halfHoliday) || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                {
                    if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        var newExtraHours = tsExtraHours;

                        // There is nothing to discount when the time of day is midnight, that is,
                        // when there are no extra minutes below a whole day.
                        if (newExtraHours.Hour > 0 || newExtraHours.Minute > 0 || newExtraHours.Second > 0)
                        {
                            try
                            {
                                for (int i = 0; i < todayMoviments.Rows.Count; i++)
                                {
                                    var lastMov = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                    // With IgnoreSecondsOfMovements on, each movement time is
                                    // truncated to the whole minute. Every movement read in this
                                    // method is truncated the same way, so frames and movements
                                    // compare at minute precision.
                                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                                    {
                                        lastMov = lastMov.AddSeconds(-lastMov.Second);
                                        lastMov = lastMov.AddMilliseconds(-lastMov.Millisecond);
                                    }

                                    // Both bounds are strict. Example: frame 09:00, window 08:45
                                    // to 09:15 and a movement at 08:50 give a 10-minute discount.
                                    // A movement at 09:05 gives a negative difference and is
                                    // ignored.
                                    if (lastMov > startEntryFrame && lastMov < endEntryFrame)
                                    {
                                        var timeDiffMin = entryFrame - lastMov;

                                        if (timeDiffMin.TotalMinutes > 0)
                                        {
                                            newExtraHours = newExtraHours.AddMinutes(-timeDiffMin.TotalMinutes);
                                        }
                                    }

                                    // The exit side works the same way: a movement at 18:20 with
                                    // exit 18:00 and a window ending at 18:30 removes 20 minutes.
                                    // Every movement row is tested against both windows.
                                    if (lastMov > startExitFrame && lastMov < stopExitFrame)
                                    {
                                        var timeDiffMin = lastMov - exitFrame;

                                        if (timeDiffMin.TotalMinutes > 0)
                                        {
                                            newExtraHours = newExtraHours.AddMinutes(-timeDiffMin.TotalMinutes);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // If an exception is raised partway through the loop, it is
                                // logged, and the discount gathered so far is still applied by the
                                // step below.
                                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error extraHoursDiscountTolerancePeriod, for employee(id):  " + idEmployee, ex);
                            }

                            // Subtracting past zero moves the value back to 1799-12-31, so a
                            // change in the date parts means the discount was larger than the
                            // extra time, and the result is set to zero hours on the original
                            // date. Example: 00:10 of extra minus 15 minutes gives 1799-12-31
                            // 23:55, which is reset to 00:00.
                            if (tsExtraHours.Year == newExtraHours.Year && tsExtraHours.Month == newExtraHours.Month && tsExtraHours.Day == newExtraHours.Day)
                            {
                                tsExtraHours = newExtraHours;
                            }
                            else
                            {
                                tsExtraHours = new DateTime(tsExtraHours.Year, tsExtraHours.Month, tsExtraHours.Day, 0, 0, 0);
                            }
                        }
                    }
                }
            }

            // A second tolerance rule applies to movements at or before the start of the entry
            // window, or at or after the end of the exit window. Each such movement removes the
            // full width of that side of the window, once for every movement that qualifies.
            // Example: with a 15-minute window before a 09:00 entry, an entry at 08:00 removes 15
            // minutes, not 60.
            if (_logic.Parameters.RemoveToleranceTimeFromExtraHours && !isento)
            {
                if (!isHoliday || (isHoliday && halfHoliday) || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                {
                    if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        var newExtraHours = tsExtraHours;

                        if (newExtraHours.Hour > 0 || newExtraHours.Minute > 0 || newExtraHours.Second > 0)
                        {
                            try
                            {
                                for (int i = 0; i < todayMoviments.Rows.Count; i++)
                                {
                                    var lastMov = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                                    {
                                        lastMov = lastMov.AddSeconds(-lastMov.Second);
                                        lastMov = lastMov.AddMilliseconds(-lastMov.Millisecond);
                                    }

                                    // Here the discount is the fixed width entryFrame -
                                    // startEntryFrame, not the distance from the movement to the
                                    // frame.
                                    if (lastMov <= startEntryFrame)
                                    {
                                        var timeDiffMin = entryFrame - startEntryFrame;

                                        if (timeDiffMin.TotalMinutes > 0)
                                        {
                                            newExtraHours = newExtraHours.AddMinutes(-timeDiffMin.TotalMinutes);
                                        }
                                    }

                                    // The exit side uses the fixed width stopExitFrame -
                                    // exitFrame: a 30-minute window after the exit removes 30
                                    // minutes from each movement at or after its end.
                                    if (lastMov >= stopExitFrame)
                                    {
                                        var timeDiffMin = stopExitFrame - exitFrame;

                                        if (timeDiffMin.TotalMinutes > 0)
                                        {
                                            newExtraHours = newExtraHours.AddMinutes(-timeDiffMin.TotalMinutes);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error extraHoursDiscountTolerancePeriod, for employee(id):  " + idEmployee, ex);
                            }

                            // The same underflow guard as the previous rule sets the result to
                            // zero when the discount crossed below midnight.
                            if (tsExtraHours.Year == newExtraHours.Year && tsExtraHours.Month == newExtraHours.Month && tsExtraHours.Day == newExtraHours.Day)
                            {
                                tsExtraHours = newExtraHours;
                            }
                            else
                            {
                                tsExtraHours = new DateTime(tsExtraHours.Year, tsExtraHours.Month, tsExtraHours.Day, 0, 0, 0);
                            }
                        }
                    }
                }
            }

            // The last argument is true only when the full effective time has zero minutes.
            removeFaultToAbsences(idEmployee, startDay, endDay, date, isento, dtEmployee, tsFullEffectiveWorkHours.TotalMinutes == 0);

            // auxAbsencesDates collects start/stop pairs of the day's absences.
            // auxTotalAbsenceTimeAddedToEffectiveHoursColumn accumulates absence time, and the
            // fault step subtracts it from the shortfall.
            var auxTotalAbsenceTimeAddedToEffectiveHoursColumn = new TimeSpan();
            var auxAbsencesDates = new DataTable();
            auxAbsencesDates.Columns.Add("start", typeof(DateTime));
            auxAbsencesDates.Columns.Add("stop", typeof(DateTime));

            // AbsenceInNotApprove selects which of the two absence queries seeds the table. Each
            // returned row becomes one start/stop pair taken from its startDate and endDate
            // columns.
            var getPeriodAbsences = _logic.Parameters.AbsenceInNotApprove ? _logic.DbMethods.GetEmployeeDatePeriodAbsencesWithInclude(idEmployee, startDay, endDay) : _logic.DbMethods.GetEmployeeDatePeriodAbsencesWithIncludeAndNotApprove(idEmployee, startDay, endDay);
            if (getPeriodAbsences != null && getPeriodAbsences.Rows.Count > 0)
            {
                foreach (DataRow absenceDate in getPeriodAbsences.Rows)
                {
                    auxAbsencesDates.Rows.Add(new object[] { Convert.ToDateTime(absenceDate["startDate"]), Convert.ToDateTime(absenceDate["endDate"]) });
                }
            }

            // Breaks are processed only for non-exempt days. todayMoviments goes in by ref and may
            // be replaced, so every later read of the movements sees whatever this call leaves in
            // it.
            if (!isento)
            {
                ProccessTimeAndMovsFromBreaks(idEmployee, dtScheduleBreaks, startDay, endDay, true, ref todayMoviments, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn, ref auxAbsencesDates);
            }

            // The global IgnoreExtraHours default is replaced by the employee's column when that
            // column is present and not blank. A value that fails to convert is logged, and the
            // global default is kept.
            bool ignoreExtraHoursCol = _logic.Parameters.IgnoreExtraHours;

            try
            {
                if (dtEmployee != null && dtEmployee.Rows.Count > 0 && dtEmployee.Rows[0]["ignoreExtraHours"] != null && dtEmployee.Rows[0]["ignoreExtraHours"].ToString() != "")
                {
                    ignoreExtraHoursCol = Convert.ToBoolean(dtEmployee.Rows[0]["ignoreExtraHours"]);
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", ex);
            }

            if (ignoreExtraHoursCol)
            {
                //SET TO 0
                tsExtraHours = tsExtraHours.AddHours(-tsExtraHours.Hour);
                // Together with the hour step above, these calls bring the value to midnight of
                // tsExtraHours's own date. The constructor then also drops milliseconds.
                tsExtraHours = tsExtraHours.AddMinutes(-tsExtraHours.Minute);
                tsExtraHours = tsExtraHours.AddSeconds(-tsExtraHours.Second);
                tsExtraHours = new DateTime(tsExtraHours.Year, tsExtraHours.Month, tsExtraHours.Day, 0, 0, 0);
            }

            //MIN EXTRA HOURS TO COUNT
            if (_logic.Parameters.MinExtraHoursWorkDays > 0)
            {
                // Extra time below MinExtraHoursWorkDays minutes is discarded entirely rather than
                // reduced. Example: a minimum of 30 with 00:25 of extra gives zero, while 00:40 is
                // kept whole.
                emptyTs = new DateTime(1800, 1, 1);
                var tsMinExtraHours = emptyTs.AddMinutes(_logic.Parameters.MinExtraHoursWorkDays);

                if (tsExtraHours < tsMinExtraHours)
                {
                    tsExtraHours = new DateTime(tsExtraHours.Year, tsExtraHours.Month, tsExtraHours.Day, 0, 0, 0);
                }
            }

            //REMOVE FIXED VALUE FROM EXTRA HOURS
            if (_logic.Parameters.ValueToDiscountFromExtraHours > 0)
            {
                // A fixed number of minutes comes off each day's extra time, floored at zero.
                // Example: 30 with 00:45 of extra leaves 00:15, and with 00:20 it leaves zero.
                emptyTs = new DateTime(1800, 1, 1);
                var minExtraHours = emptyTs.AddMinutes(_logic.Parameters.ValueToDiscountFromExtraHours);

                if (tsExtraHours < minExtraHours)
                {
                    tsExtraHours = new DateTime(tsExtraHours.Year, tsExtraHours.Month, tsExtraHours.Day, 0, 0, 0);
                }
                else
                {
                    tsExtraHours = tsExtraHours.AddMinutes(-_logic.Parameters.ValueToDiscountFromExtraHours);
                }
            }

            //DISCOUNT MAX LATE PER MONTH OF NEXT OCCURENCES
            if ((_logic.Parameters.MaxLateMonth > 0) & late)
            {
                // This is the monthly lateness allowance. The lateTime values of the summaries
                // saved from the first of the month to the end of yesterday are summed in minutes.
                // Once the sum exceeds MaxLateMonth, today's lateness becomes an absence.
                var startPeriod = new DateTime(date.Year, date.Month, 1, 0, 0, 0);
                var endPeriod = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
                // endPeriod is yesterday at 23:59:59, so today's own saved row is left out of the
                // sum. On the first of the month the range is empty.
                endPeriod = endPeriod.AddDays(-1);

                var dtResume = _logic.DbMethods.GetWorkResume(startPeriod, endPeriod, idEmployee, "", false, false, false, false, false, false);
                int totalCountableMinutes = 0;

                for (int i = 0; i < dtResume.Rows.Count; i++)
                {
                    var timeDiff = Convert.ToDateTime(dtResume.Rows[i]["lateTime"]);
                    totalCountableMinutes += (int)(timeDiff.TimeOfDay.TotalMinutes);
                }

                if (totalCountableMinutes > _logic.Parameters.MaxLateMonth)
                {
                    // Only the first entry movement is examined. An entry at or before entryFrame
                    // means there was no lateness and the loop ends. Otherwise the absence covers
                    // entryFrame to the entry, for example 09:00 to 09:12, with the de0032ab
                    // reason id.
                    for (int y = 0; y < todayMoviments.Rows.Count; y++)
                    {
                        if (Utils.IsEntryMovement(todayMoviments.Rows[y]["movimentType"].ToString(), false))
                        {
                            var entryTimeMoviment = Convert.ToDateTime(todayMoviments.Rows[y]["date"]);

                            if (_logic.Parameters.IgnoreSecondsOfMovements)
                            {
                                entryTimeMoviment = entryTimeMoviment.AddSeconds(-entryTimeMoviment.Second);
                                entryTimeMoviment = entryTimeMoviment.AddMilliseconds(-entryTimeMoviment.Millisecond);
                            }

                            if (entryTimeMoviment <= entryFrame)
                            {
                                break;
                            }

                            CheckIfCanAddAbsence(idEmployee, entryFrame, entryTimeMoviment, "de0032ab-357b-42e9-9188-d61592dbe2c5", true, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                            break;
                        }
                    }
                }
            }

            // These are the lateness and early-exit rules. They apply on non-holiday days, or on
            // holidays worked as normal days, with a real schedule, at least one movement, and no
            // exemption or vacation. Rows are classed by position and type: the first row as the
            // day's entry, the last row as the day's exit, and rows of type e1129b5a or 0570cc01
            // are checked against the schedule's breaks.
            if (_logic.Parameters.FaultInCaseOfLateEntryOrEarlyExit || _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExitBreaks)
            {
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                {
                    if (!isento && !onVacancies && todayMoviments.Rows.Count > 0 && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        try
                        {
                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                var movimentType = todayMoviments.Rows[i]["movimentType"].ToString();

                                // Only the very first row counts as the day's entry. Later entry
                                // rows of other types are not checked for lateness here.
                                if (Utils.IsEntryMovement(movimentType, false) && _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExit && i == 0)
                                {
                                    var entryTimeMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                                    {
                                        entryTimeMoviment = entryTimeMoviment.AddSeconds(-entryTimeMoviment.Second);
                                        entryTimeMoviment = entryTimeMoviment.AddMilliseconds(-entryTimeMoviment.Millisecond);
                                    }

                                    //FIXED 1
                                    if (_logic.Parameters.FaultInCaseOfMissingFixedSchedule)
                                    {
                                        if (todaySchedule.Fixed1)
                                        {
                                            var fixedStart1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart1.Hour, todaySchedule.FixedStart1.Minute, todaySchedule.FixedStart1.Second);
                                            var fixedStop1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop1.Hour, todaySchedule.FixedStop1.Minute, todaySchedule.FixedStop1.Second);

                                            if (entryTimeMoviment > fixedStart1 && entryTimeMoviment < fixedStop1)
                                            {
                                                entryTimeMoviment = fixedStart1;
                                            }
                                        }

                                        if (todaySchedule.Fixed2)
                                        {
                                            var fixedStart2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart2.Hour, todaySchedule.FixedStart2.Minute, todaySchedule.FixedStart2.Second);
                                            var fixedStop2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop2.Hour, todaySchedule.FixedStop2.Minute, todaySchedule.FixedStop2.Second);

                                            if (entryTimeMoviment > fixedStart2 && entryTimeMoviment < fixedStop2)
                                            {
                                                entryTimeMoviment = fixedStart2;
                                            }
                                        }
                                    }

                                    // Arriving after the end of the entry window creates an
                                    // absence from stopEntryFrame to the arrival. lateTime grows
                                    // here only when the caller had not already flagged the day as
                                    // late, so a lateness worked out upstream is not added again.
                                    if (entryTimeMoviment > endEntryFrame)
                                    {
                                        var lateTimeTmp = CheckIfCanAddAbsence(idEmployee, stopEntryFrame, entryTimeMoviment, "de0032ab-357b-42e9-9188-d61592dbe2c5", true, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);

                                        if (!late && lateTimeTmp.TotalMinutes > 0)
                                        {
                                            late = true;
                                            lateTime = lateTime.Add(lateTimeTmp);
                                        }
                                    }
                                }
                                else if (Utils.IsExitMovement(movimentType, false) && i + 1 == todayMoviments.Rows.Count && _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExit)
                                {
                                    var exitTimeMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                                    {
                                        exitTimeMoviment = exitTimeMoviment.AddSeconds(-exitTimeMoviment.Second);
                                        exitTimeMoviment = exitTimeMoviment.AddMilliseconds(-exitTimeMoviment.Millisecond);
                                    }

                                    //FIXED 2
                                    if (_logic.Parameters.FaultInCaseOfMissingFixedSchedule)
                                    {
                                        if (todaySchedule.Fixed1)
                                        {
                                            var fixedStart1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart1.Hour, todaySchedule.FixedStart1.Minute, todaySchedule.FixedStart1.Second);
                                            var fixedStop1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop1.Hour, todaySchedule.FixedStop1.Minute, todaySchedule.FixedStop1.Second);

                                            if (exitTimeMoviment < fixedStop1 && exitTimeMoviment > fixedStart1)
                                            {
                                                exitTimeMoviment = fixedStop1;
                                            }
                                        }

                                        if (todaySchedule.Fixed2)
                                        {
                                            var fixedStart2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart2.Hour, todaySchedule.FixedStart2.Minute, todaySchedule.FixedStart2.Second);
                                            var fixedStop2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop2.Hour, todaySchedule.FixedStop2.Minute, todaySchedule.FixedStop2.Second);

                                            if (exitTimeMoviment < fixedStop2 && exitTimeMoviment > fixedStart2)
                                            {
                                                exitTimeMoviment = fixedStop2;
                                            }
                                        }
                                    }

                                    // Leaving before the exit window opens creates an absence from
                                    // the exit to exitFrame with the reason id ending cbe. The
                                    // returned span is not used. Example: with an exit window
                                    // opening at 17:50 for an 18:00 exit, leaving at 17:30 gives
                                    // 17:30 to 18:00.
                                    if (exitTimeMoviment < startExitFrame)
                                    {
                                        var earlyTimeDiff = CheckIfCanAddAbsence(idEmployee, exitTimeMoviment, exitFrame, "64696ecc-4ffd-4e76-b646-67b947444cbe", false, true, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                    }
                                }
                                else if (movimentType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53" && _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExitBreaks)
                                {
                                    var entryTimeMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                                    {
                                        entryTimeMoviment = entryTimeMoviment.AddSeconds(-entryTimeMoviment.Second);
                                        entryTimeMoviment = entryTimeMoviment.AddMilliseconds(-entryTimeMoviment.Millisecond);
                                    }

                                    // A single break is used directly. With several breaks, one
                                    // whose EntryHour-to-ExitHour range contains the movement is
                                    // chosen at once. Otherwise the break whose ExitHour is
                                    // nearest is kept, provided it is less than 60 minutes away.
                                    // Example: with breaks ending at 10:15 and 13:00, a movement
                                    // at 13:20 picks the second; at 14:30 neither is close enough
                                    // and nothing is checked.
                                    Breaks correctBreak = null;
                                    int minDifferenceBreak = int.MaxValue;

                                    //get closest break
                                    if (todaySchedule.BreaksList.Count == 1)
                                    {
                                        correctBreak = (Breaks)todaySchedule.BreaksList[0];
                                    }
                                    else
                                    {
                                        for (int j = 0; j < todaySchedule.BreaksList.Count; j++)
                                        {
                                            var breakTmp = (Breaks)todaySchedule.BreaksList[j];
                                            var entryHourBrk = new DateTime(date.Year, date.Month, date.Day, breakTmp.EntryHour.Hour, breakTmp.EntryHour.Minute, breakTmp.EntryHour.Second);
                                            var exitHourBrk = new DateTime(date.Year, date.Month, date.Day, breakTmp.ExitHour.Hour, breakTmp.ExitHour.Minute, breakTmp.ExitHour.Second);

                                            if (entryTimeMoviment >= entryHourBrk && entryTimeMoviment <= exitHourBrk)
                                            {
                                                correctBreak = breakTmp;
                                                break;
                                            }

                                            // The gap is cut to whole minutes and then made
                                            // positive, so a movement before or after the break's
                                            // end is measured the same way.
                                            var differenceTotalMin = (int)(exitHourBrk - entryTimeMoviment).TotalMinutes;

                                            if (differenceTotalMin < 0)
                                            {
                                                differenceTotalMin = differenceTotalMin * -1;
                                            }

                                            if (differenceTotalMin < minDifferenceBreak && differenceTotalMin < 60)
                                            {
                                                minDifferenceBreak = differenceTotalMin;
                                                correctBreak = breakTmp;
                                            }
                                        }
                                    }

                                    if (correctBreak != null)
                                    {
                                        bool alreadyCheckLast = false;
                                        var breakExitHour = new DateTime(date.Year, date.Month, date.Day, correctBreak.ExitHour.Hour, correctBreak.ExitHour.Minute, correctBreak.ExitHour.Second);
                                        // grantTime adds only the minute part of StopEntryHour to
                                        // the break's ExitHour. Example: ExitHour 13:00 with
                                        // StopEntryHour 00:10 gives 13:10. breakDuration is worked
                                        // out but not read in this branch.
                                        var grantTime = breakExitHour.AddMinutes(correctBreak.StopEntryHour.Minute);
                                        var breakDuration = new TimeSpan(correctBreak.Duration.Hour, correctBreak.Duration.Minute, correctBreak.Duration.Second);

                                        //FIXED 1 or 2
                                        if (_logic.Parameters.FaultInCaseOfMissingFixedSchedule)
                                        {
                                            if (todaySchedule.Fixed1)
                                            {
                                                var fixedStart1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart1.Hour, todaySchedule.FixedStart1.Minute, todaySchedule.FixedStart1.Second);
                                                var fixedStop1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop1.Hour, todaySchedule.FixedStop1.Minute, todaySchedule.FixedStop1.Second);

                                                if (entryTimeMoviment > fixedStart1 && entryTimeMoviment < fixedStop1)
                                                {
                                                    entryTimeMoviment = fixedStart1;
                                                }
                                            }

                                            if (todaySchedule.Fixed2)
                                            {
                                                var fixedStart2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart2.Hour, todaySchedule.FixedStart2.Minute, todaySchedule.FixedStart2.Second);
                                                var fixedStop2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop2.Hour, todaySchedule.FixedStop2.Minute, todaySchedule.FixedStop2.Second);

                                                if (entryTimeMoviment > fixedStart2 && entryTimeMoviment < fixedStop2)
                                                {
                                                    entryTimeMoviment = fixedStart2;
                                                }
                                            }
                                        }

                                        // Returning after grantTime is late. The absence starts at
                                        // the break's ExitHour when ToleranceCountToLateEntry is
                                        // on, and at grantTime otherwise. Example: a return at
                                        // 13:15 gives 13:00 to 13:15, or 13:10 to 13:15.
                                        if (entryTimeMoviment > grantTime)
                                        {
                                            var lateTimeTmp = CheckIfCanAddAbsence(idEmployee, _logic.Parameters.ToleranceCountToLateEntry ? breakExitHour : grantTime, entryTimeMoviment, "de0032ab-357b-42e9-9188-d61592dbe2c5", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);

                                            if (lateTimeTmp.TotalMinutes > 0)
                                            {
                                                late = true;
                                                lateTime = lateTime.Add(lateTimeTmp);
                                                // alreadyCheckLast stops the duration check below
                                                // from adding a second absence for the same return.
                                                alreadyCheckLast = true;
                                            }
                                        }

                                        //If is the 2nd entry movement
                                        if (i > 0 && !alreadyCheckLast && todayMoviments.Rows[i - 1]["movimentType"].ToString() == "0570cc01-35b1-4060-a64b-dc047fcb5276")
                                        {
                                            var exitTimeMoviment = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);
                                            
                                            if (_logic.Parameters.IgnoreSecondsOfMovements)
                                            {
                                                exitTimeMoviment = exitTimeMoviment.AddSeconds(-exitTimeMoviment.Second);
                                                exitTimeMoviment = exitTimeMoviment.AddMilliseconds(-exitTimeMoviment.Millisecond);
                                            }

                                            var breakTotalSpentMinutes = entryTimeMoviment - exitTimeMoviment;
                                            var durationTotalMinutes = new TimeSpan(correctBreak.Duration.Hour, correctBreak.Duration.Minute, correctBreak.Duration.Second);
                                            
                                            if (breakTotalSpentMinutes > durationTotalMinutes)
                                            {
                                                var createBreakLateTimeTmp = CheckIfCanAddAbsence(idEmployee, entryTimeMoviment.AddMinutes(-(breakTotalSpentMinutes - durationTotalMinutes).TotalMinutes), entryTimeMoviment, "de0032ab-357b-42e9-9188-d61592dbe2c5", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);

                                                if (createBreakLateTimeTmp.TotalMinutes > 0)
                                                {
                                                    late = true;
                                                    lateTime = lateTime.Add(createBreakLateTimeTmp);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (movimentType == "0570cc01-35b1-4060-a64b-dc047fcb5276" && _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExitBreaks)
                                {
                                    var exitTimeMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                                    {
                                        exitTimeMoviment = exitTimeMoviment.AddSeconds(-exitTimeMoviment.Second);
                                        exitTimeMoviment = exitTimeMoviment.AddMilliseconds(-exitTimeMoviment.Millisecond);
                                    }

                                    Breaks correctBreak = null;
                                    int minDifferenceBreak = int.MaxValue;

                                    //get closest break
                                    if (todaySchedule.BreaksList.Count == 1)
                                    {
                                        correctBreak = (Breaks)todaySchedule.BreaksList[0];
                                    }
                                    else
                                    {
                                        for (int j = 0; j < todaySchedule.BreaksList.Count; j++)
                                        {
                                            var breakTmp = (Breaks)todaySchedule.BreaksList[j];
                                            var entryHourBrk = new DateTime(date.Year, date.Month, date.Day, breakTmp.EntryHour.Hour, breakTmp.EntryHour.Minute, breakTmp.EntryHour.Second);
                                            var exitHourBrk = new DateTime(date.Year, date.Month, date.Day, breakTmp.ExitHour.Hour, breakTmp.ExitHour.Minute, breakTmp.ExitHour.Second);

                                            if (exitTimeMoviment >= entryHourBrk && exitTimeMoviment <= exitHourBrk)
                                            {
                                                correctBreak = breakTmp;
                                                break;
                                            }

                                            // The distance here is measured to the break's start,
                                            // unlike the return check, which measures to its end.
                                            var differenceTotalMin = (int)(entryHourBrk - exitTimeMoviment).TotalMinutes;

                                            if (differenceTotalMin < 0)
                                            {
                                                differenceTotalMin = differenceTotalMin * -1;
                                            }

                                            if (differenceTotalMin < minDifferenceBreak && differenceTotalMin < 60)
                                            {
                                                minDifferenceBreak = differenceTotalMin;
                                                correctBreak = breakTmp;
                                            }
                                        }
                                    }

                                    if (correctBreak != null)
                                    {
                                        var startEntryHourBrk = new DateTime(date.Year, date.Month, date.Day, correctBreak.EntryHour.Hour, correctBreak.EntryHour.Minute, correctBreak.EntryHour.Second);
                                        // grantTime is the break's EntryHour minus the minute part
                                        // of StartExitHour. Example: EntryHour 12:00 with 00:10
                                        // gives 11:50.
                                        var grantTime = startEntryHourBrk.AddMinutes(-correctBreak.StartExitHour.Minute);

                                        //FIXED 1 or 2
                                        if (_logic.Parameters.FaultInCaseOfMissingFixedSchedule)
                                        {
                                            var breakDuration = new TimeSpan(correctBreak.Duration.Hour, correctBreak.Duration.Minute, correctBreak.Duration.Second);

                                            if (todaySchedule.Fixed1)
                                            {
                                                var fixedStart1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart1.Hour, todaySchedule.FixedStart1.Minute, todaySchedule.FixedStart1.Second);
                                                var fixedStop1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop1.Hour, todaySchedule.FixedStop1.Minute, todaySchedule.FixedStop1.Second);

                                                if (exitTimeMoviment > fixedStart1 && exitTimeMoviment < fixedStop1)
                                                {
                                                    exitTimeMoviment = fixedStop1;
                                                }
                                            }

                                            if (todaySchedule.Fixed2)
                                            {
                                                var fixedStart2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart2.Hour, todaySchedule.FixedStart2.Minute, todaySchedule.FixedStart2.Second);
                                                var fixedStop2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop2.Hour, todaySchedule.FixedStop2.Minute, todaySchedule.FixedStop2.Second);

                                                if (exitTimeMoviment > fixedStart2 && exitTimeMoviment < fixedStop2)
                                                {
                                                    exitTimeMoviment = fixedStop2;
                                                }
                                            }
                                        }

                                        // Leaving before grantTime creates an absence up to the
                                        // break's EntryHour when ToleranceCountToLateEntry is on,
                                        // or up to grantTime otherwise. Example: leaving at 11:40
                                        // gives 11:40 to 12:00, or 11:40 to 11:50.
                                        if (exitTimeMoviment < grantTime)
                                        {
                                            var earlyExitTimeTmp = CheckIfCanAddAbsence(idEmployee, exitTimeMoviment, _logic.Parameters.ToleranceCountToLateEntry ? startEntryHourBrk : grantTime, "64696ecc-4ffd-4e76-b646-67b947444cbe", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception in the walk is logged, and the absences created before
                            // it remain.
                            Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error extraHoursDiscountTolerancePeriod, for employee(id):  " + idEmployee, ex);
                        }
                    }
                }
            }

            // For fixed windows on days with movements, each enabled window (FixedStart to
            // FixedStop on date) that the employee was not present for produces absences with the
            // reason id ending cbc. Fixed1 and Fixed2 run the same walk separately. Holidays,
            // vacation days and the 0c4ee874 id follow the same exclusions as the lateness rules.
            if (_logic.Parameters.FaultInCaseOfMissingFixedSchedule && todayMoviments.Rows.Count > 0)
            {
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                {
                    if (!onVacancies)
                    {
                        if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                        {
                            if (todaySchedule.Fixed1)
                            {
                                var fixedStart1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart1.Hour, todaySchedule.FixedStart1.Minute, todaySchedule.FixedStart1.Second);
                                var fixedStop1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop1.Hour, todaySchedule.FixedStop1.Minute, todaySchedule.FixedStop1.Second);

                                // A single movement cannot show presence across the window, so the
                                // whole window is marked absent.
                                if (todayMoviments.Rows.Count == 1)
                                {
                                    CheckIfCanAddAbsence(idEmployee, fixedStart1, fixedStop1, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                }
                                else
                                {
                                    // fixed1Check records whether the walk created any absence for
                                    // the window. If it created none, the fallback after the loop
                                    // checks whether the employee was out across the whole window.
                                    bool fixed1Check = false;

                                    for (int i = 0; i < todayMoviments.Rows.Count; i++)
                                    {
                                        var movimentType = todayMoviments.Rows[i]["movimentType"].ToString();
                                        var entryTimeMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);
                                        // An untruncated copy of the movement time is kept for the
                                        // row filters, which look for other movements between this
                                        // one and the window's edges.
                                        var entryTimeMovimentToLookInternalAbsence = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            entryTimeMoviment = entryTimeMoviment.AddSeconds(-entryTimeMoviment.Second);
                                            entryTimeMoviment = entryTimeMoviment.AddMilliseconds(-entryTimeMoviment.Millisecond);
                                        }

                                        if (Utils.IsEntryMovement(movimentType, false))
                                        {
                                            // Entering inside the window gives an absence that
                                            // ends at the entry. It starts at the first movement
                                            // the filter returns between the window start and one
                                            // second before this entry, or at the window start
                                            // when there is none. Example: a window from 10:00 to
                                            // 12:00 and an entry at 10:30 give 10:00 to 10:30.
                                            if (entryTimeMoviment > fixedStart1 && entryTimeMoviment < fixedStop1)
                                            {
                                                var dtInternalAbsences = todayMoviments.Select(string.Format("date > '{0}' AND date <= '{1}' ", Utils.DateTimeToString(fixedStart1), Utils.DateTimeToString(entryTimeMovimentToLookInternalAbsence.AddSeconds(-1))));
                                                var absence = CheckIfCanAddAbsence(idEmployee, dtInternalAbsences.Length > 0 ? Convert.ToDateTime(dtInternalAbsences[0]["date"]) : fixedStart1, entryTimeMoviment, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);

                                                if (absence.TotalMinutes > 0)
                                                {
                                                    fixed1Check = true;
                                                }
                                            }
                                            else if (i == 0 && entryTimeMoviment > fixedStop1)
                                            {
                                                var absence = CheckIfCanAddAbsence(idEmployee, fixedStart1, fixedStop1, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                                if (absence.TotalMinutes > 0)
                                                {
                                                    fixed1Check = true;
                                                }
                                            }
                                        }
                                        else if (Utils.IsExitMovement(movimentType, false))
                                        {
                                            // Leaving inside the window gives an absence from the
                                            // exit until the window end, or until the first later
                                            // movement before the end. In that second case the
                                            // loop index is advanced so the return row is not
                                            // examined again. Example: exit 11:00, re-entry 11:20
                                            // and window end 12:00 give 11:00 to 11:20.
                                            if (entryTimeMoviment > fixedStart1 && entryTimeMoviment < fixedStop1)
                                            {
                                                var exitTimeMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                                {
                                                    exitTimeMoviment = exitTimeMoviment.AddSeconds(-exitTimeMoviment.Second);
                                                    exitTimeMoviment = exitTimeMoviment.AddMilliseconds(-exitTimeMoviment.Millisecond);
                                                }

                                                var dtInternalAbsences = todayMoviments.Select(string.Format("date >= '{0}' AND date < '{1}' ", Utils.DateTimeToString(entryTimeMovimentToLookInternalAbsence.AddSeconds(1)), Utils.DateTimeToString(fixedStop1)));
                                                var maxDate = fixedStop1;

                                                if (dtInternalAbsences.Length > 0)
                                                {
                                                    maxDate = Convert.ToDateTime(dtInternalAbsences[0]["date"]);
                                                    i++;
                                                }

                                                var absence2 = CheckIfCanAddAbsence(idEmployee, exitTimeMoviment, maxDate, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                                if (absence2.TotalMinutes > 0)
                                                {
                                                    fixed1Check = true;
                                                }
                                            }
                                            else if (i == todayMoviments.Rows.Count - 1 && entryTimeMoviment < fixedStart1)
                                            {
                                                var absence2 = CheckIfCanAddAbsence(idEmployee, fixedStart1, fixedStop1, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);

                                                if (absence2.TotalMinutes > 0)
                                                {
                                                    fixed1Check = true;
                                                }
                                            }
                                        }
                                    }

                                    // Fallback: the employee was out for the full window when the
                                    // last movement at or before the window start is an exit and
                                    // the first movement at or after its end is an entry.
                                    if (!fixed1Check)
                                    {
                                        var lastMoviBeforeStart = todayMoviments.Select(string.Format("date <= '{0}' ", fixedStart1.ToString("yyyy-MM-dd HH:mm:ss")));
                                        if (lastMoviBeforeStart.Length > 0)
                                        {
                                            var lastMovimFixed1Start = lastMoviBeforeStart[lastMoviBeforeStart.Length - 1]["movimentType"].ToString();
                                            var firstMoviAfterStop = todayMoviments.Select(string.Format("date >= '{0}' ", fixedStop1.ToString("yyyy-MM-dd HH:mm:ss")));

                                            if (firstMoviAfterStop.Length > 0)
                                            {
                                                var firstMovimFixed1Stop = firstMoviAfterStop[0]["movimentType"].ToString();

                                                if (Utils.IsExitMovement(lastMovimFixed1Start, false) && Utils.IsEntryMovement(firstMovimFixed1Stop, false))
                                                {
                                                    CheckIfCanAddAbsence(idEmployee, fixedStart1, fixedStop1, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The second fixed window repeats the same walk with its own start,
                            // stop and check flag.
                            if (todaySchedule.Fixed2)
                            {
                                var fixedStart2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart2.Hour, todaySchedule.FixedStart2.Minute, todaySchedule.FixedStart2.Second);
                                var fixedStop2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop2.Hour, todaySchedule.FixedStop2.Minute, todaySchedule.FixedStop2.Second);

                                if (todayMoviments.Rows.Count == 1)
                                {
                                    CheckIfCanAddAbsence(idEmployee, fixedStart2, fixedStop2, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                }
                                else
                                {
                                    bool fixed2Check = false;

                                    for (int i = 0; i < todayMoviments.Rows.Count; i++)
                                    {
                                        var movimentType = todayMoviments.Rows[i]["movimentType"].ToString();
                                        var entryTimeMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);
                                        var entryTimeMovimentToLookInternalAbsence = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            entryTimeMoviment = entryTimeMoviment.AddSeconds(-entryTimeMoviment.Second);
                                            entryTimeMoviment = entryTimeMoviment.AddMilliseconds(-entryTimeMoviment.Millisecond);
                                        }

                                        if (Utils.IsEntryMovement(movimentType, false))
                                        {
                                            if (entryTimeMoviment > fixedStart2 && entryTimeMoviment < fixedStop2)
                                            {
                                                var dtInternalAbsences = todayMoviments.Select(string.Format("date > '{0}' AND date <= '{1}' ", Utils.DateTimeToString(fixedStart2), Utils.DateTimeToString(entryTimeMovimentToLookInternalAbsence.AddSeconds(-1))));
                                                var absence = CheckIfCanAddAbsence(idEmployee, dtInternalAbsences.Length > 0 ? Convert.ToDateTime(dtInternalAbsences[0]["date"]) : fixedStart2, entryTimeMoviment, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);

                                                if (absence.TotalMinutes > 0)
                                                {
                                                    fixed2Check = true;
                                                }
                                            }
                                            else if (i == 0 && entryTimeMoviment > fixedStop2)
                                            {
                                                var absence = CheckIfCanAddAbsence(idEmployee, fixedStart2, fixedStop2, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                                if (absence.TotalMinutes > 0)
                                                {
                                                    fixed2Check = true;
                                                }
                                            }
                                        }
                                        else if (Utils.IsExitMovement(movimentType, false))
                                        {
                                            if (entryTimeMoviment > fixedStart2 && entryTimeMoviment < fixedStop2)
                                            {
                                                var exitTimeMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                                {
                                                    exitTimeMoviment = exitTimeMoviment.AddSeconds(-exitTimeMoviment.Second);
                                                    exitTimeMoviment = exitTimeMoviment.AddMilliseconds(-exitTimeMoviment.Millisecond);
                                                }

                                                var dtInternalAbsences = todayMoviments.Select(string.Format("date >= '{0}' AND date < '{1}' ", Utils.DateTimeToString(entryTimeMovimentToLookInternalAbsence.AddSeconds(1)), Utils.DateTimeToString(fixedStop2)));
                                                var maxDate = fixedStop2;

                                                if (dtInternalAbsences.Length > 0)
                                                {
                                                    maxDate = Convert.ToDateTime(dtInternalAbsences[0]["date"]);
                                                    i++;
                                                }

                                                var absence2 = CheckIfCanAddAbsence(idEmployee, exitTimeMoviment, maxDate, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);

                                                if (absence2.TotalMinutes > 0)
                                                {
                                                    fixed2Check = true;
                                                }
                                            }
                                            else if (i == todayMoviments.Rows.Count - 1 && entryTimeMoviment < fixedStart2)
                                            {
                                                var absence2 = CheckIfCanAddAbsence(idEmployee, fixedStart2, fixedStop2, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);

                                                if (absence2.TotalMinutes > 0)
                                                {
                                                    fixed2Check = true;
                                                }
                                            }
                                        }
                                    }

                                    // Without an absence from the walk, an exit at or before the
                                    // window start followed by an entry at or after its end still
                                    // marks the whole second window absent.
                                    if (!fixed2Check)
                                    {
                                        var lastMoviBeforeStart = todayMoviments.Select(string.Format("date <= '{0}' ", fixedStart2.ToString("yyyy-MM-dd HH:mm:ss")));
                                        if (lastMoviBeforeStart.Length > 0)
                                        {
                                            var lastMovimFixed2Start = lastMoviBeforeStart[lastMoviBeforeStart.Length - 1]["movimentType"].ToString();
                                            var firstMoviAfterStop = todayMoviments.Select(string.Format("date >= '{0}' ", fixedStop2.ToString("yyyy-MM-dd HH:mm:ss")));

                                            if (firstMoviAfterStop.Length > 0)
                                            {
                                                var firstMovimFixed2Stop = firstMoviAfterStop[0]["movimentType"].ToString();

                                                if (Utils.IsExitMovement(lastMovimFixed2Start, false) && Utils.IsEntryMovement(firstMovimFixed2Stop, false))
                                                {
                                                    CheckIfCanAddAbsence(idEmployee, fixedStart2, fixedStop2, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                                }
                                            }
                                        }
                                    }


                                }
                            }
                        }
                    }
                }
            }

            // On days with no movements at all, each enabled fixed window is absent as a whole,
            // subject to the same holiday, vacation and schedule exclusions.
            if (_logic.Parameters.FaultInCaseOfMissingFixedSchedule && todayMoviments.Rows.Count == 0)
            {
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                {
                    if (!onVacancies && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        if (todaySchedule.Fixed1)
                        {
                            var fixedStart1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart1.Hour, todaySchedule.FixedStart1.Minute, todaySchedule.FixedStart1.Second);
                            var fixedStop1 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop1.Hour, todaySchedule.FixedStop1.Minute, todaySchedule.FixedStop1.Second);
                            TimeSpan absenceCreated = CheckIfCanAddAbsence(idEmployee, fixedStart1, fixedStop1, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);

                            // When CheckIfCanAddAbsence returns zero for the whole window, the
                            // gaps around the collected absences are tried instead, walking
                            // auxAbsencesDates in row order. Example: a window from 10:00 to 12:00
                            // and an absence from 10:30 to 11:00 give attempts for 10:00 to 10:30
                            // and 11:00 to 12:00.
                            if (absenceCreated.TotalMinutes == 0)
                            {
                                var tmpStart = fixedStart1;

                                foreach (DataRow auxAbsencesDate in auxAbsencesDates.Rows)
                                {
                                    var tmpAbsenceStart = Convert.ToDateTime(auxAbsencesDate["start"]);

                                    if (tmpStart < tmpAbsenceStart)
                                    {
                                        CheckIfCanAddAbsence(idEmployee, tmpStart, tmpAbsenceStart, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                    }
                                    tmpStart = Convert.ToDateTime(auxAbsencesDate["stop"]);
                                }

                                if (tmpStart < fixedStop1)
                                {
                                    CheckIfCanAddAbsence(idEmployee, tmpStart, fixedStop1, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                }
                            }
                        }

                        if (todaySchedule.Fixed2)
                        {
                            var fixedStart2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStart2.Hour, todaySchedule.FixedStart2.Minute, todaySchedule.FixedStart2.Second);
                            var fixedStop2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.FixedStop2.Hour, todaySchedule.FixedStop2.Minute, todaySchedule.FixedStop2.Second);

                            TimeSpan absenceCreated = CheckIfCanAddAbsence(idEmployee, fixedStart2, fixedStop2, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);

                            // The second window uses the same gap filling. auxAbsencesDates may by
                            // now also hold absences created for the first window.
                            if (absenceCreated.TotalMinutes == 0)
                            {
                                var tmpStart = fixedStart2;

                                foreach (DataRow auxAbsencesDate in auxAbsencesDates.Rows)
                                {
                                    var tmpAbsenceStart = Convert.ToDateTime(auxAbsencesDate["start"]);

                                    if (tmpStart < tmpAbsenceStart)
                                    {
                                        CheckIfCanAddAbsence(idEmployee, tmpStart, tmpAbsenceStart, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                    }
                                    tmpStart = Convert.ToDateTime(auxAbsencesDate["stop"]);
                                }

                                if (tmpStart < fixedStop2)
                                {
                                    CheckIfCanAddAbsence(idEmployee, tmpStart, fixedStop2, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                                }
                            }
                        }
                    }
                }
            }

            // With exactly two movements, any schedule break lying wholly between them was not
            // clocked. It becomes an absence with the reason id ending cbb. The rows are read by
            // position, without checking their types.
            if (_logic.Parameters.AddAbsenceIfNoBreakMovements && todayMoviments.Rows.Count == 2)
            {
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                {
                    if (!onVacancies && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        var entry = Convert.ToDateTime(todayMoviments.Rows[0]["date"]);
                        var exit = Convert.ToDateTime(todayMoviments.Rows[1]["date"]);

                        for (int y = 0; y < todaySchedule.BreaksList.Count; y++)
                        {
                            var breakTmp = (Breaks)todaySchedule.BreaksList[y];
                            var entryHourBrk = new DateTime(date.Year, date.Month, date.Day, breakTmp.EntryHour.Hour, breakTmp.EntryHour.Minute, breakTmp.EntryHour.Second);
                            var exitHourBrk = new DateTime(date.Year, date.Month, date.Day, breakTmp.ExitHour.Hour, breakTmp.ExitHour.Minute, breakTmp.ExitHour.Second);
                            var timeDuration = new TimeSpan(breakTmp.Duration.Hour, breakTmp.Duration.Minute, breakTmp.Duration.Second);

                            if (entry < entryHourBrk && exit > exitHourBrk)
                            {
                                // A break window wider than its Duration is cut to Duration from
                                // its start. Example: a window from 12:00 to 14:00 with a 1-hour
                                // Duration gives 12:00 to 13:00.
                                if ((exitHourBrk - entryHourBrk).TotalMinutes > timeDuration.TotalMinutes)
                                {
                                    exitHourBrk = entryHourBrk.Add(timeDuration);
                                }

                                CheckIfCanAddAbsence(idEmployee, entryHourBrk, exitHourBrk, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                            }
                        }
                    }
                }
            }

            // This rule handles long breaks. For each exit followed by an entry among the inner
            // rows, time away beyond the matching break's Duration is removed from the full
            // effective time and from extra hours. The first and last rows are never the exit of
            // such a pair. Example: out 12:00 and back 13:30 with a 1-hour Duration removes 30
            // minutes.
            try
            {
                if (_logic.Parameters.AddAbsenceIfBreakLongerThanDuration)
                {
                    if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                    {
                        if (!onVacancies && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                        {
                            if (todayMoviments.Rows.Count > 2)
                            {
                                for (int y = 1; y < todayMoviments.Rows.Count - 1; y++)
                                {
                                    var exitType = todayMoviments.Rows[y]["movimentType"].ToString();
                                    var entryType = todayMoviments.Rows[y + 1]["movimentType"].ToString();

                                    if (Utils.IsExitMovement(exitType, false) && Utils.IsEntryMovement(entryType, false))
                                    {
                                        var exitDate = Convert.ToDateTime(todayMoviments.Rows[y]["date"]);
                                        var entryDate = Convert.ToDateTime(todayMoviments.Rows[y + 1]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            exitDate = exitDate.AddSeconds(-exitDate.Second);
                                            exitDate = exitDate.AddMilliseconds(-exitDate.Millisecond);
                                            entryDate = entryDate.AddSeconds(-entryDate.Second);
                                            entryDate = entryDate.AddMilliseconds(-entryDate.Millisecond);
                                        }

                                        // GetCorrectBreak picks the break for the exit time; when
                                        // it returns no break, the gap is not checked.
                                        Breaks correctBreak = GetCorrectBreak(todaySchedule, exitDate, date, startDay, endDay);

                                        if (correctBreak != null)
                                        {
                                            var durationTotalMinutes = new TimeSpan(correctBreak.Duration.Hour, correctBreak.Duration.Minute, correctBreak.Duration.Second);
                                            var TotalSpentMinutes = entryDate - exitDate;

                                            if (TotalSpentMinutes > durationTotalMinutes)
                                            {
                                                var timeToDiscountFromExtraHours = TotalSpentMinutes - durationTotalMinutes;

                                                // Full effective time is floored at zero. Effective
                                                // time only takes the reduced value when it falls
                                                // below expected time, so a day still above its
                                                // target keeps its effective value and loses the
                                                // excess through extra hours alone.
                                                tsFullEffectiveWorkHours = tsFullEffectiveWorkHours.Add(-timeToDiscountFromExtraHours);

                                                if (tsFullEffectiveWorkHours.TotalMinutes < 0)
                                                {
                                                    tsFullEffectiveWorkHours = new TimeSpan(0, 0, 0);
                                                }

                                                if (tsFullEffectiveWorkHours < expectedWorkHours)
                                                {
                                                    effectiveWorkHours = tsFullEffectiveWorkHours;
                                                }

                                                tsEffectiveWorkhours = new DateTime(1800, 1, 1, effectiveWorkHours.Hours, effectiveWorkHours.Minutes, effectiveWorkHours.Seconds);
                                                var discountedExtraHours = tsExtraHours.Add(-timeToDiscountFromExtraHours);
                                                // Extra hours are floored at emptyTs, the zero value
                                                // on 1800-01-01, instead of rolling back into 1799.
                                                tsExtraHours = discountedExtraHours < emptyTs ? emptyTs : discountedExtraHours;
                                                tsTotalEffectiveWorkhours = new DateTime(1800, 1, 1, tsFullEffectiveWorkHours.Hours, tsFullEffectiveWorkHours.Minutes, tsFullEffectiveWorkHours.Seconds);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged, and the reductions made before it remain.
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", ex);
            }

            // These are per-employee flags that require two or four movements a day. Parameter
            // names other than these two are ignored. A conversion failure stops the reading and
            // keeps whatever was read before it.
            bool mandatoryToMake2Movements = false;
            bool mandatoryToMake4Movements = false;
            var employeesParameters = _logic.DbMethods.GetEmployeesParameters(idEmployee);

            if (employeesParameters != null && employeesParameters.Rows.Count > 0)
            {
                try
                {
                    for (int x = 0; x < employeesParameters.Rows.Count; x++)
                    {
                        switch (employeesParameters.Rows[x]["name"].ToString())
                        {
                            case "mandatoryToMake2Movements":
                                mandatoryToMake2Movements = _logic.Parameters.ConvertStringToBoolean(employeesParameters.Rows[x]["value"].ToString());
                                break;
                            case "mandatoryToMake4Movements":
                                mandatoryToMake4Movements = _logic.Parameters.ConvertStringToBoolean(employeesParameters.Rows[x]["value"].ToString());
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error reading employee parameters, for employee(id):  " + idEmployee, ex);
                }                
            }

            // A fault passed in by the caller is recorded through addFaultToAbsences. Half
            // holidays pass false together with the expected work time; other days pass true
            // together with a zero span.
            if (fault)
            {
                if (halfHoliday)
                {
                    addFaultToAbsences(idEmployee, date, false, expectedWorkHours, startDay, endDay, todayMoviments, dtSchedule, todaySchedule, auxAbsencesDates, auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                }
                else
                {
                    addFaultToAbsences(idEmployee, date, true, new TimeSpan(0, 0, 0), startDay, endDay, todayMoviments, dtSchedule, todaySchedule, auxAbsencesDates, auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                }
            }
            else if (tsEffectiveWorkhours < tsExpectedWorkhours && _logic.Parameters.AbsenceInNotFullWork)
            {
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") || (isHoliday && halfHoliday))
                {
                    bool faultAdd = true;
                    // tsMinus is expected time minus effective time, minus the day's stored
                    // absences, minus the absence time created above. Example: 08:00 expected,
                    // 07:00 effective and 00:30 of absences give 30 minutes.
                    var tsMinus = tsExpectedWorkhours - tsEffectiveWorkhours - GetTotalAbsencesForDay(idEmployee, startDay, endDay) - auxTotalAbsenceTimeAddedToEffectiveHoursColumn;

                    if (tsMinus.TotalMinutes > 0)
                    {
                        // Shortfalls under MaxAbsencesWorkDays minutes are tolerated. Example:
                        // with a limit of 45 the 30-minute shortfall is skipped, while a 60-minute
                        // one would still be recorded.
                        if (_logic.Parameters.MaxAbsencesWorkDays > 0)
                        {
                            TimeSpan maxAbsenceTime = TimeSpan.FromMinutes(_logic.Parameters.MaxAbsencesWorkDays);
                            if (tsMinus < maxAbsenceTime)
                            {
                                faultAdd = false;
                            }
                        }

                        if (faultAdd)
                        {
                            // fault is set here so the summary row stores it, although the absence
                            // reading further down may change it again.
                            fault = true;
                            addFaultToAbsences(idEmployee, date, false, tsMinus, startDay, endDay, todayMoviments, dtSchedule, todaySchedule, auxAbsencesDates, auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                        }
                    }
                }
            }

            // The movement-count rules test todaySchedule.IdSchedules rather than idSchedule.
            // These absences are created after the fault step, so they do not reduce tsMinus.
            if (todaySchedule.IdSchedules != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            {
                if (mandatoryToMake2Movements)
                {
                    if ((todayMoviments.Rows.Count == 1))
                    {
                        // One movement where two are required gives an absence ending at exitFrame
                        // whose length is a quarter of MinWorkHours: Ticks / 2 halves the span and
                        // TotalMinutes / 2 halves it again. Example: MinWorkHours 08:00 gives 120
                        // minutes, so 16:00 to 18:00 for an 18:00 exit.
                        var newEntry = exitFrame.AddMinutes(-(TimeSpan.FromTicks(new TimeSpan(todaySchedule.MinWorkHours.Hour, todaySchedule.MinWorkHours.Minute, todaySchedule.MinWorkHours.Second).Ticks / 2).TotalMinutes / 2));

                        CheckIfCanAddAbsence(idEmployee, newEntry, exitFrame, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                    }
                }
                else if (mandatoryToMake4Movements)
                {
                    if ((todayMoviments.Rows.Count == 1))
                    {
                        // One movement where four are required marks the whole scheduled day, from
                        // entryFrame to exitFrame, as absent.
                        CheckIfCanAddAbsence(idEmployee, entryFrame, exitFrame, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                    }
                    else if ((todayMoviments.Rows.Count == 2 || todayMoviments.Rows.Count == 3))
                    {
                        // Two or three movements where four are required give the same
                        // quarter-of-MinWorkHours span before exitFrame, but with the de0032ab
                        // reason id instead of the one ending cbb.
                        var newEntry = exitFrame.AddMinutes(-(TimeSpan.FromTicks(new TimeSpan(todaySchedule.MinWorkHours.Hour, todaySchedule.MinWorkHours.Minute, todaySchedule.MinWorkHours.Second).Ticks / 2).TotalMinutes / 2));

                        CheckIfCanAddAbsence(idEmployee, newEntry, exitFrame, "de0032ab-357b-42e9-9188-d61592dbe2c5", false, false, todaySchedule, ref auxAbsencesDates, ref auxTotalAbsenceTimeAddedToEffectiveHoursColumn);
                    }
                }
            }

            // Outside-schedule mode replaces the extra hours computed so far. It restarts from
            // zero and adds, movement by movement, the time before the entry window and the time
            // after the exit window.
            if (_logic.Parameters.AllWorkingTimeOutsideTheSchedulePeriodIsConsideredExtraHours)
            {
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                {
                    if (!isento && todaySchedule.IdSchedules != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && todayMoviments.Rows.Count > 0)
                    {
                        tsExtraHours = new DateTime(tsExtraHours.Year, tsExtraHours.Month, tsExtraHours.Day, 0, 0, 0);
                        for (var i = 0; i < todayMoviments.Rows.Count; i++)
                        {
                            var timeTmp = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                            if (_logic.Parameters.IgnoreSecondsOfMovements)
                            {
                                timeTmp = timeTmp.AddSeconds(-timeTmp.Second);
                                timeTmp = timeTmp.AddMilliseconds(-timeTmp.Millisecond);
                            }

                            var movimentType = todayMoviments.Rows[i]["movimentType"].ToString();
                            if (Utils.IsEntryMovement(movimentType, false))
                            {
                                // An entry before the entry window counts up to entryFrame, or up
                                // to the next exit when that exit comes before entryFrame.
                                // Example: an entry at 07:00 with entryFrame 09:00 and a window
                                // starting at 08:45 adds 120 minutes; with an exit at 08:00 it
                                // adds 60.
                                if (timeTmp < startEntryFrame)
                                {
                                    var tmpData = entryFrame;

                                    if ((i + 1) < todayMoviments.Rows.Count)
                                    {
                                        var tmp2 = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            tmp2 = tmp2.AddSeconds(-tmp2.Second);
                                            tmp2 = tmp2.AddMilliseconds(-tmp2.Millisecond);
                                        }

                                        var tmpType = todayMoviments.Rows[i + 1]["movimentType"].ToString();
                                        if (tmp2 < entryFrame && Utils.IsExitMovement(tmpType, false))
                                        {
                                            tmpData = tmp2;
                                        }
                                    }

                                    var diffTime = tmpData - timeTmp;
                                    tsExtraHours = tsExtraHours.AddMinutes(diffTime.TotalMinutes);
                                }
                            }
                            else if (Utils.IsExitMovement(movimentType, false))
                            {
                                // An exit after the exit window counts from exitFrame, or from the
                                // previous entry when that entry is later than exitFrame. Example:
                                // an exit at 20:00 with exitFrame 18:00 adds 120 minutes.
                                if (timeTmp > stopExitFrame)
                                {
                                    var tmpData = exitFrame;

                                    if (i > 0)
                                    {
                                        var tmp2 = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            tmp2 = tmp2.AddSeconds(-tmp2.Second);
                                            tmp2 = tmp2.AddMilliseconds(-tmp2.Millisecond);
                                        }

                                        var tmpType = todayMoviments.Rows[i - 1]["movimentType"].ToString();
                                        if (tmp2 > exitFrame && Utils.IsEntryMovement(tmpType, false))
                                        {
                                            tmpData = tmp2;
                                        }
                                    }

                                    var diffTime = timeTmp - tmpData;
                                    tsExtraHours = tsExtraHours.AddMinutes(diffTime.TotalMinutes);
                                }
                            }
                        }
                    }
                }
            }

            // The dinner rule takes one hour off extra hours when any movement is at 20:00 or
            // later, or falls on a different calendar day from the first movement. The loop stops
            // at the first match, so at most one hour is removed.
            if (_logic.Parameters.DiscountOneHourDinnerAfter20h)
            {
                var newExtraHours = tsExtraHours;

                if (newExtraHours.Hour > 0 || newExtraHours.Minute > 0 || newExtraHours.Second > 0)
                {
                    //Discount dinner if worked until 20h or more
                    try
                    {
                        // The initial value is replaced on the first pass, since the first row is
                        // always read before any comparison.
                        DateTime dateFirstMoviment = DateTime.Now;

                        for (int i = 0; i < todayMoviments.Rows.Count; i++)
                        {
                            if (i == 0)
                            {
                                dateFirstMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                {
                                    dateFirstMoviment = dateFirstMoviment.AddSeconds(-dateFirstMoviment.Second);
                                    dateFirstMoviment = dateFirstMoviment.AddMilliseconds(-dateFirstMoviment.Millisecond);
                                }
                            }

                            var dateMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);
                          
                            if (_logic.Parameters.IgnoreSecondsOfMovements)
                            {
                                dateMoviment = dateMoviment.AddSeconds(-dateMoviment.Second);
                                dateMoviment = dateMoviment.AddMilliseconds(-dateMoviment.Millisecond);
                            }

                            if (dateMoviment.Hour >= 20 || dateMoviment.Day != dateFirstMoviment.Day)
                            {
                                newExtraHours = newExtraHours.AddHours(-1);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error discountOneHourDinnerAfter20h, for employee(id):  " + idEmployee, ex);
                    }

                    // As in the tolerance rules, a result that fell back into the previous date is
                    // reset to zero.
                    if (tsExtraHours.Year == newExtraHours.Year && tsExtraHours.Month == newExtraHours.Month && tsExtraHours.Day == newExtraHours.Day)
                    {
                        tsExtraHours = newExtraHours;
                    }
                    else
                    {
                        tsExtraHours = new DateTime(tsExtraHours.Year, tsExtraHours.Month, tsExtraHours.Day, 0, 0, 0);
                    }
                }
            }

            // The daily cap applies on scheduled days that are not full holidays: more than
            // MaxExtraHoursWorkDays hours is cut to exactly that many. Only the time of day is
            // compared. Example: a cap of 2 with 02:45 of extra gives 02:00.
            if (_logic.Parameters.MaxExtraHoursWorkDays > 0 && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            {
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                {
                    if (tsExtraHours.TimeOfDay.TotalMinutes > 0)
                    {
                        int totalMinutesToCompare = _logic.Parameters.MaxExtraHoursWorkDays * 60;
                        if (tsExtraHours.TimeOfDay.TotalMinutes > totalMinutesToCompare)
                        {
                            tsExtraHours = tsExtraHours.AddHours(-tsExtraHours.Hour);
                            tsExtraHours = tsExtraHours.AddMinutes(-tsExtraHours.Minute);
                            tsExtraHours = tsExtraHours.AddSeconds(-tsExtraHours.Second);
                            tsExtraHours = tsExtraHours.AddHours(_logic.Parameters.MaxExtraHoursWorkDays);
                        }
                    }
                }
            }

            // The same cap applies to the 0c4ee874 schedule id and to holidays, using
            // MaxExtraHoursNotWorkDays instead.
            if (_logic.Parameters.MaxExtraHoursNotWorkDays > 0 && (idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" || isHoliday))
            {
                if (tsExtraHours.TimeOfDay.TotalMinutes > 0)
                {
                    int totalMinutesToCompare = _logic.Parameters.MaxExtraHoursNotWorkDays * 60;
                    if (tsExtraHours.TimeOfDay.TotalMinutes > totalMinutesToCompare)
                    {
                        tsExtraHours = tsExtraHours.AddHours(-tsExtraHours.Hour);
                        tsExtraHours = tsExtraHours.AddMinutes(-tsExtraHours.Minute);
                        tsExtraHours = tsExtraHours.AddSeconds(-tsExtraHours.Second);
                        tsExtraHours = tsExtraHours.AddHours(_logic.Parameters.MaxExtraHoursNotWorkDays);
                    }
                }
            }

            // For the weekly cap, the week starts on Monday and the HoursExtra values of earlier
            // days, read as whole minutes, are summed. If they plus today's extra exceed the cap,
            // today keeps only what is left, never below zero. Example: a cap of 10 hours (600
            // minutes) with 540 already saved and 01:30 today gives 60 minutes.
            if (_logic.Parameters.MaxExtraHoursWeek > 0)
            {
                if (tsExtraHours.TimeOfDay.TotalMinutes > 0)
                {
                    int totalMinutesToCompare = _logic.Parameters.MaxExtraHoursWeek * 60;
                    var startWeekDay = date;

                    switch (date.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            startWeekDay = date.Date;
                            break;
                        case DayOfWeek.Tuesday:
                            startWeekDay = date.Date.AddDays(-1);
                            break;
                        case DayOfWeek.Wednesday:
                            startWeekDay = date.Date.AddDays(-2);
                            break;
                        case DayOfWeek.Thursday:
                            startWeekDay = date.Date.AddDays(-3);
                            break;
                        case DayOfWeek.Friday:
                            startWeekDay = date.Date.AddDays(-4);
                            break;
                        case DayOfWeek.Saturday:
                            startWeekDay = date.Date.AddDays(-5);
                            break;
                        case DayOfWeek.Sunday:
                            startWeekDay = date.Date.AddDays(-6);
                            break;
                    }

                    var finalWeekDay = startWeekDay.AddDays(7).AddSeconds(-1);

                    // The end of the week normally lies after date, so the range is cut to the end
                    // of yesterday and today's own saved row is left out. On a Monday the range is
                    // empty.
                    if (finalWeekDay > date)
                    {
                        finalWeekDay = date.Date.AddSeconds(-1);
                    }

                    var dtResume = _logic.DbMethods.GetWorkResume(startWeekDay, finalWeekDay, idEmployee, "", false, false, false, false, false, false);
                    int totalExtraMinutes = 0;

                    foreach (DataRow dr in dtResume.Rows)
                    {
                        totalExtraMinutes += int.Parse(dr["HoursExtra"].ToString());
                    }

                    double totalWorkedExtraMinutes = totalExtraMinutes;

                    // Seconds of today's extra count in the comparison, but the reduced value is
                    // rebuilt from whole minutes.
                    if ((totalWorkedExtraMinutes + tsExtraHours.TimeOfDay.TotalMinutes) > totalMinutesToCompare)
                    {
                        int diffOfAvailableMinutes = Math.Max(0, totalMinutesToCompare - totalExtraMinutes);

                        tsExtraHours = tsExtraHours.AddHours(-tsExtraHours.Hour);
                        tsExtraHours = tsExtraHours.AddMinutes(-tsExtraHours.Minute);
                        tsExtraHours = tsExtraHours.AddSeconds(-tsExtraHours.Second);
                        tsExtraHours = tsExtraHours.AddMinutes(diffOfAvailableMinutes);
                    }
                }
            }

            // The monthly cap works the same way from the first of the month through yesterday.
            // Example: a cap of 20 hours with 1150 minutes saved and 01:00 today leaves 50
            // minutes.
            if (_logic.Parameters.MaxExtraHoursMonth > 0)
            {
                if (tsExtraHours.TimeOfDay.TotalMinutes > 0)
                {
                    int totalMinutesToCompare = _logic.Parameters.MaxExtraHoursMonth * 60;

                    var startMonthDay = new DateTime(date.Year, date.Month, 1, 0, 0, 0);
                    var finalMonthDay = startMonthDay.AddMonths(1).AddSeconds(-1);

                    if (finalMonthDay > date)
                    {
                        finalMonthDay = date.Date.AddSeconds(-1);
                    }

                    var dtResume = _logic.DbMethods.GetWorkResume(startMonthDay, finalMonthDay, idEmployee, "", false, false, false, false, false, false);
                    int totalExtraMinutes = 0;

                    foreach (DataRow dr in dtResume.Rows)
                    {
                        totalExtraMinutes += int.Parse(dr["HoursExtra"].ToString());
                    }

                    double totalWorkedExtraMinutes = totalExtraMinutes;

                    if ((totalWorkedExtraMinutes + tsExtraHours.TimeOfDay.TotalMinutes) > totalMinutesToCompare)
                    {
                        int diffOfAvailableMinutes = Math.Max(0, totalMinutesToCompare - totalExtraMinutes);

                        tsExtraHours = tsExtraHours.AddHours(-tsExtraHours.Hour);
                        tsExtraHours = tsExtraHours.AddMinutes(-tsExtraHours.Minute);
                        tsExtraHours = tsExtraHours.AddSeconds(-tsExtraHours.Second);
                        tsExtraHours = tsExtraHours.AddMinutes(diffOfAvailableMinutes);
                    }
                }
            }

            // The yearly cap works the same way from 1 January through yesterday, again never
            // below zero.
            if (_logic.Parameters.MaxExtraHoursYear > 0)
            {
                if (tsExtraHours.TimeOfDay.TotalMinutes > 0)
                {
                    int totalMinutesToCompare = _logic.Parameters.MaxExtraHoursYear * 60;

                    var startYearDay = new DateTime(date.Year, 1, 1, 0, 0, 0);
                    var finalYearDay = startYearDay.AddYears(1).AddSeconds(-1);

                    if (finalYearDay > date)
                    {
                        finalYearDay = date.Date.AddSeconds(-1);
                    }

                    var dtResume = _logic.DbMethods.GetWorkResume(startYearDay, finalYearDay, idEmployee, "", false, false, false, false, false, false);
                    int totalExtraMinutes = 0;

                    foreach (DataRow dr in dtResume.Rows)
                    {
                        totalExtraMinutes += int.Parse(dr["HoursExtra"].ToString());
                    }

                    double totalWorkedExtraMinutes = totalExtraMinutes;

                    if ((totalWorkedExtraMinutes + tsExtraHours.TimeOfDay.TotalMinutes) > totalMinutesToCompare)
                    {
                        int diffOfAvailableMinutes = Math.Max(0, totalMinutesToCompare - totalExtraMinutes);

                        tsExtraHours = tsExtraHours.AddHours(-tsExtraHours.Hour);
                        tsExtraHours = tsExtraHours.AddMinutes(-tsExtraHours.Minute);
                        tsExtraHours = tsExtraHours.AddSeconds(-tsExtraHours.Second);
                        tsExtraHours = tsExtraHours.AddMinutes(diffOfAvailableMinutes);
                    }
                }
            }

            // The country id later chooses which table of extra-hour types is used.
            var countryId = dtEmployee.Rows[0]["country"].ToString();
            
            // Extra-hour records are written unless HiddeExtraHours hides them. The flag is
            // overridden for the 0c4ee874 id, for absence or vacation days, and for full holidays
            // not worked as normal days. The holiday term reduces to: a holiday that is not a half
            // holiday, with either HolidayAsNormalDayIfEmployeeHasSchedule off or the 0c4ee874 id.
            if (!_logic.Parameters.HiddeExtraHours || idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" || onAbsences || onVacancies || (isHoliday && (!isHoliday || !_logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule || idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") && !(isHoliday && halfHoliday)))
            {
                var AddExtraHoursToRow = tsExtraHours.TimeOfDay;

                // A manual value replaces the computed figure for this record. The fourth argument
                // tells AddExtraHours whether the day has a real schedule.
                if (extraHoursManual)
                {
                    AddExtraHoursToRow = extraHoursManualValue.TimeOfDay;
                }

                if (AddExtraHoursToRow > new TimeSpan(0, 0, 0))
                {
                    AddExtraHours(idEmployee, date, AddExtraHoursToRow, idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af", todayMoviments, dtEmployee, todaySchedule, startDay, endDay, removeBreakHour, countryId, isHoliday);
                }
            }

            if (weekIsento && _logic.Parameters.AddAbsencesAndExtraHoursInExemptSchedules)
            {
                CheckAbsencesAndExtraHoursOnWeekSchedule(idEmployee, date, dtSchedule, dtEmployee);
            }

            // The night window hours start from the global parameters and are replaced by the
            // employee's own values when differentParameters is set. differentTypeExtraHours
            // selects employee-specific extra-hour types. A conversion failure is logged and keeps
            // whatever was read before it.
            var hourStartNightShift = _logic.Parameters.ExtraHourNightShift;
            var hourEndNightShift = _logic.Parameters.ExtraHourNightShiftEnd;
            var useExclusiveExtraHourTypes = false;

            try
            {
                if (dtEmployee.Rows.Count > 0)
                {
                    useExclusiveExtraHourTypes = Convert.ToBoolean(dtEmployee.Rows[0]["differentTypeExtraHours"]);

                    if (Convert.ToBoolean(dtEmployee.Rows[0]["differentParameters"]))
                    {
                        if (employeesParameters != null && employeesParameters.Rows.Count > 0)
                        {
                            for (int i = 0; i < employeesParameters.Rows.Count; i++)
                            {
                                switch (employeesParameters.Rows[i]["name"].ToString())
                                {
                                    case "initHourNightShift":
                                        hourStartNightShift = Convert.ToDateTime(employeesParameters.Rows[i]["value"]);
                                        break;
                                    case "endHourNightShift":
                                        hourEndNightShift = Convert.ToDateTime(employeesParameters.Rows[i]["value"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", ex); }

            //dates to same day
            var eveningNightShiftSOD = new DateTime(date.Year, date.Month, date.Day, hourStartNightShift.Hour, hourStartNightShift.Minute, hourStartNightShift.Second);
            // Four bounds make two night windows inside [startDay, endDay]. One runs from the
            // start hour on the day before to the end hour on date; the other runs from the start
            // hour on date to the end hour on the next day. Each bound is clamped to the working
            // day. Example: night 22:00 to 07:00 with startDay D 00:00 and endDay D 23:59:59 gives
            // 00:00 to 07:00 and 22:00 to 23:59:59.
            eveningNightShiftSOD = eveningNightShiftSOD.AddDays(-1);

            if (eveningNightShiftSOD < startDay)
            {
                eveningNightShiftSOD = startDay;
            }
            if (eveningNightShiftSOD > endDay)
            {
                eveningNightShiftSOD = endDay;
            }

            var eveningNightShiftEOD = new DateTime(date.Year, date.Month, date.Day, hourEndNightShift.Hour, hourEndNightShift.Minute, hourEndNightShift.Second);

            if (eveningNightShiftEOD < startDay)
            {
                eveningNightShiftEOD = startDay;
            }
            if (eveningNightShiftEOD > endDay)
            {
                eveningNightShiftEOD = endDay;
            }

            var morningNightShiftSOD = new DateTime(date.Year, date.Month, date.Day, hourStartNightShift.Hour, hourStartNightShift.Minute, hourStartNightShift.Second);

            // A start hour earlier than the first window's end, as with a window from 06:00 to
            // 08:00, pushes the second window's start to the next day before clamping.
            if (morningNightShiftSOD < eveningNightShiftEOD)
            {
                morningNightShiftSOD = morningNightShiftSOD.AddDays(1);
            }
            if (morningNightShiftSOD < startDay)
            {
                morningNightShiftSOD = startDay;
            }
            if (morningNightShiftSOD > endDay)
            {
                morningNightShiftSOD = endDay;
            }

            var morningNightShiftEOD = new DateTime(date.Year, date.Month, date.Day, hourEndNightShift.Hour, hourEndNightShift.Minute, hourEndNightShift.Second);
            morningNightShiftEOD = morningNightShiftEOD.AddDays(1);

            if (morningNightShiftEOD < startDay)
            {
                morningNightShiftEOD = startDay;
            }
            if (morningNightShiftEOD > endDay)
            {
                morningNightShiftEOD = endDay;
            }

            double nightExtraHours = 0;
            bool calculatedNightWork = false;
            DataTable dtTypesOfExtrahours;

            // The types of extra hours come from the employee's own list, from all types for the
            // 45eebe60 country id, or from the country's list, falling back to all types when the
            // country has none.
            if (useExclusiveExtraHourTypes)
            {
                dtTypesOfExtrahours = _logic.DbMethods.GetEmployeesTypeExtraHours(idEmployee);
            }
            else if (countryId == "45eebe60-f844-40e1-92d5-c1cc1527b450")
            {
                dtTypesOfExtrahours = _logic.DbMethods.GetAllTypeExtraHours();
            }
            else
            {
                dtTypesOfExtrahours = _logic.DbMethods.GetTypeExtraHoursByCountry(countryId);

                if (dtTypesOfExtrahours == null || dtTypesOfExtrahours.Rows.Count == 0)
                {
                    dtTypesOfExtrahours = _logic.DbMethods.GetAllTypeExtraHours();
                }
                else
                {
                    // calculatedNightWork is true only when country rows were found. It decides
                    // whether the idTypeExtraHoursByCountry column or the text "NULL" is passed
                    // with each insert.
                    calculatedNightWork = true;
                }
            }

            if (dtTypesOfExtrahours != null && dtTypesOfExtrahours.Rows.Count > 0)
            {
                for (int i = 0; i < dtTypesOfExtrahours.Rows.Count; i++)
                {
                    var typeOfExtraHourId = dtTypesOfExtrahours.Rows[i]["idTypeExtraHours"].ToString();
                    var typeOfExtraHourFactor = Convert.ToDecimal(dtTypesOfExtrahours.Rows[i]["factor"]);

                    // The type 20bc091b…210 with a positive factor stands for night hours. Other
                    // types are skipped except the holiday type handled below.
                    if (typeOfExtraHourId == "20bc091b-dfce-43d9-b09d-d45a989ff210" && typeOfExtraHourFactor > decimal.Zero)
                    {
                        bool countAsNightHours = false;

                        if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                        {
                            try
                            {
                                // A missing or unconvertible countAsNightHours value is logged and
                                // treated as false.
                                countAsNightHours = Convert.ToBoolean(dtSchedule.Rows[0]["countAsNightHours"]);
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", ex);
                            }
                        }

                        // When the schedule counts as night hours and there are at least two
                        // movements, the whole MinWorkHours is credited if the first movement is
                        // no later than the entry window end and the last no earlier than the exit
                        // window start. Otherwise the smaller of MinWorkHours and the full
                        // effective time is credited.
                        if (countAsNightHours)
                        {
                            if (todayMoviments.Rows.Count > 1)
                            {
                                DateTime firstMoviment = Convert.ToDateTime(todayMoviments.Rows[0]["date"]);

                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                {
                                    firstMoviment = firstMoviment.AddSeconds(-firstMoviment.Second);
                                    firstMoviment = firstMoviment.AddMilliseconds(-firstMoviment.Millisecond);
                                }

                                DateTime lastMoviment = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]);
                                
                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                {
                                    lastMoviment = lastMoviment.AddSeconds(-lastMoviment.Second);
                                    lastMoviment = lastMoviment.AddMilliseconds(-lastMoviment.Millisecond);
                                }

                                if (firstMoviment <= endEntryFrame && lastMoviment >= startExitFrame)
                                {
                                    var minWorkHours = new TimeSpan(todaySchedule.MinWorkHours.Hour, todaySchedule.MinWorkHours.Minute, todaySchedule.MinWorkHours.Second);
                                    nightExtraHours = minWorkHours.TotalHours;
                                }
                                else
                                {
                                    var minWorkHours = new TimeSpan(todaySchedule.MinWorkHours.Hour, todaySchedule.MinWorkHours.Minute, todaySchedule.MinWorkHours.Second);
                                    
                                    if (minWorkHours > tsFullEffectiveWorkHours)
                                    {
                                        minWorkHours = tsFullEffectiveWorkHours;
                                    }

                                    nightExtraHours = minWorkHours.TotalHours;
                                }
                            }
                        }
                        else
                        {
                            // Otherwise each entry/exit pair is clipped to both night windows.
                            // entryDate and exitDate both start from the entry time and are raised
                            // to the start of each window. The exit time is then lowered to each
                            // window's end, and the positive differences are added. Example with
                            // windows 00:00 to 07:00 and 22:00 to 23:59:59: an entry at 05:00 and
                            // exit at 10:00 give 2 hours from the first window and nothing from
                            // the second.
                            DateTime entryDate = DateTime.Now;
                            DateTime exitDate = DateTime.Now;
                            bool nextIsEntry = true;

                            for (int y = 0; y < todayMoviments.Rows.Count; y++)
                            {
                                if (nextIsEntry)
                                {
                                    if (Utils.IsEntryMovement(todayMoviments.Rows[y]["movimentType"].ToString(), false))
                                    {
                                        nextIsEntry = false;

                                        entryDate = Convert.ToDateTime(todayMoviments.Rows[y]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            entryDate = entryDate.AddSeconds(-entryDate.Second);
                                            entryDate = entryDate.AddMilliseconds(-entryDate.Millisecond);
                                        }

                                        if (entryDate < eveningNightShiftSOD)
                                        {
                                            entryDate = eveningNightShiftSOD;
                                        }

                                        exitDate = Convert.ToDateTime(todayMoviments.Rows[y]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            exitDate = exitDate.AddSeconds(-exitDate.Second);
                                            exitDate = exitDate.AddMilliseconds(-exitDate.Millisecond);
                                        }

                                        if (exitDate < morningNightShiftSOD)
                                        {
                                            exitDate = morningNightShiftSOD;
                                        }
                                    }
                                }
                                else
                                {
                                    if (Utils.IsExitMovement(todayMoviments.Rows[y]["movimentType"].ToString(), false))
                                    {
                                        nextIsEntry = true;

                                        var tmpEntryDate = Convert.ToDateTime(todayMoviments.Rows[y]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            tmpEntryDate = tmpEntryDate.AddSeconds(-tmpEntryDate.Second);
                                            tmpEntryDate = tmpEntryDate.AddMilliseconds(-tmpEntryDate.Millisecond);
                                        }

                                        if (tmpEntryDate > eveningNightShiftEOD)
                                        {
                                            tmpEntryDate = eveningNightShiftEOD;
                                        }

                                        var tmpExitDate = Convert.ToDateTime(todayMoviments.Rows[y]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            tmpExitDate = tmpExitDate.AddSeconds(-tmpExitDate.Second);
                                            tmpExitDate = tmpExitDate.AddMilliseconds(-tmpExitDate.Millisecond);
                                        }

                                        if (tmpExitDate > morningNightShiftEOD)
                                        {
                                            tmpExitDate = morningNightShiftEOD;
                                        }

                                        if (entryDate < tmpEntryDate)
                                        {
                                            nightExtraHours += (tmpEntryDate - entryDate).TotalHours;
                                        }

                                        if (exitDate < tmpExitDate)
                                        {
                                            nightExtraHours += (tmpExitDate - exitDate).TotalHours;
                                        }
                                    }
                                    else
                                    {
                                        // A row that is not an exit while an exit is expected ends
                                        // the pair without adding anything. That row is not reused
                                        // as the next entry.
                                        nextIsEntry = true;
                                    }
                                }
                            }
                        }

                        // Night time under ToleranceNightWork minutes is dropped. Example: a
                        // tolerance of 30 discards 0.4 hours, which is 24 minutes.
                        if (_logic.Parameters.ToleranceNightWork > 0)
                        {
                            if (TimeSpan.FromHours(nightExtraHours).TotalMinutes < _logic.Parameters.ToleranceNightWork)
                            {
                                nightExtraHours = 0;
                            }
                        }

                        if (nightExtraHours > 0)
                        {
                            // The value is stored as fractional hours in text form, so 90 minutes
                            // becomes 1.5.
                            _logic.DbMethods.AddExtraHours(date, nightExtraHours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff210", idEmployee, calculatedNightWork ? dtTypesOfExtrahours.Rows[i]["idTypeExtraHoursByCountry"].ToString() : "NULL", date);
                        }
                    }
                    else if (typeOfExtraHourId == "20bc091b-dfce-43d9-b09d-d45a989ff214" && typeOfExtraHourFactor > decimal.Zero && isHoliday)
                    {
                        // The type 20bc091b…214, on a holiday and with a positive factor, stores
                        // the whole full effective time as fractional hours.
                        _logic.DbMethods.AddExtraHours(date, tsFullEffectiveWorkHours.TotalHours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff214", idEmployee, calculatedNightWork ? dtTypesOfExtrahours.Rows[i]["idTypeExtraHoursByCountry"].ToString() : "NULL", date);
                    }
                }
            }

            // With FullEffectiveHours on, the stored effective time becomes the full effective
            // time, which also changes the minutes counted for compensatory rest below.
            if (_logic.Parameters.FullEffectiveHours)
            {
                tsEffectiveWorkhours = new DateTime(1800, 1, 1, tsFullEffectiveWorkHours.Hours, tsFullEffectiveWorkHours.Minutes, tsFullEffectiveWorkHours.Seconds);
            }

            var hourPackageNotCountNightWork = _logic.Parameters.HourPackageNotCountNightWork;
            var showExtraHoursHourPackage = false;

            // Hour package settings start from the global parameters and are replaced by the
            // employee's package settings when differentPackageHoursConfigurations is set. The
            // night hours read here come after the night windows above were built, so they only
            // reach the free-time split further down.
            if (_logic.Parameters.UseHourPackage && dtEmployee != null && dtEmployee.Rows.Count > 0)
            {
                try
                {
                    if (Convert.ToBoolean(dtEmployee.Rows[0]["hoursPackage"]))
                    {
                        var hourPackageDayToUse = _logic.Parameters.HourPackageDayToUse;
                        var hourPackageDayToUseNegative = _logic.Parameters.HourPackageDayToUseNegative;

                        try
                        {
                            if (Convert.ToBoolean(dtEmployee.Rows[0]["differentPackageHoursConfigurations"]))
                            {
                                var hourPackageParams = _logic.DbMethods.getEmployeesPackageHours(idEmployee);

                                if (hourPackageParams != null && hourPackageParams.Rows.Count > 0)
                                {
                                    for (int i = 0; i < hourPackageParams.Rows.Count; i++)
                                    {
                                        switch (hourPackageParams.Rows[i]["name"].ToString())
                                        {
                                            case "hourPackageDayToUse":
                                                hourPackageDayToUse = hourPackageParams.Rows[i]["value"].ToString();
                                                break;
                                            case "hourPackageDayToUseNegative":
                                                hourPackageDayToUseNegative = hourPackageParams.Rows[i]["value"].ToString();
                                                break;
                                            case "hourPackageNotCountNightWork":
                                                hourPackageNotCountNightWork = Convert.ToBoolean(hourPackageParams.Rows[i]["value"]);
                                                break;
                                            case "initHourNightShift":
                                                hourStartNightShift = Convert.ToDateTime(hourPackageParams.Rows[i]["value"]);
                                                break;
                                            case "endHourNightShift":
                                                hourEndNightShift = Convert.ToDateTime(hourPackageParams.Rows[i]["value"]);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", ex);
                        }

                        try
                        {
                            if (Convert.ToBoolean(dtEmployee.Rows[0]["differentParameters"]))
                            {
                                if (employeesParameters != null && employeesParameters.Rows.Count > 0)
                                {
                                    for (int i = 0; i < employeesParameters.Rows.Count; i++)
                                    {
                                        switch (employeesParameters.Rows[i]["name"].ToString())
                                        {
                                            case "initHourNightShift":
                                                hourStartNightShift = Convert.ToDateTime(employeesParameters.Rows[i]["value"]);
                                                break;
                                            case "endHourNightShift":
                                                hourEndNightShift = Convert.ToDateTime(employeesParameters.Rows[i]["value"]);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", ex);
                        }

                        // showExtraHoursHourPackage is true when hourPackageDayToUse contains
                        // today's digit: 1 for Sunday through 7 for Saturday, or 8 on any holiday.
                        // Example: "23456" matches Monday to Friday, but not a holiday falling on
                        // a Wednesday.
                        var dayOfWeekToCompare = string.Empty;

                        if (isHoliday)
                        {
                            dayOfWeekToCompare = "8";
                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "This day is holiday!");
                        }
                        else
                        {
                            switch (date.DayOfWeek)
                            {
                                case DayOfWeek.Sunday:
                                    dayOfWeekToCompare = "1";
                                    break;
                                case DayOfWeek.Monday:
                                    dayOfWeekToCompare = "2";
                                    break;
                                case DayOfWeek.Tuesday:
                                    dayOfWeekToCompare = "3";
                                    break;
                                case DayOfWeek.Wednesday:
                                    dayOfWeekToCompare = "4";
                                    break;
                                case DayOfWeek.Thursday:
                                    dayOfWeekToCompare = "5";
                                    break;
                                case DayOfWeek.Friday:
                                    dayOfWeekToCompare = "6";
                                    break;
                                case DayOfWeek.Saturday:
                                    dayOfWeekToCompare = "7";
                                    break;
                                default:
                                    break;
                            }
                        }

                        showExtraHoursHourPackage = hourPackageDayToUse.Contains(dayOfWeekToCompare);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the package settings is logged and leaves
                    // showExtraHoursHourPackage false.
                    Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "", ex);
                }
            }

            // Unused movement slots stay at 1800-01-01 midnight, which is what gets stored for
            // days with fewer movements.
            var morningEntry = new DateTime(1800, 1, 1, 0, 0, 0);
            var breakStart = new DateTime(1800, 1, 1, 0, 0, 0);
            var breakEnd = new DateTime(1800, 1, 1, 0, 0, 0);
            var eveningExit = new DateTime(1800, 1, 1, 0, 0, 0);
            var fixedMovStart1 = new DateTime(1800, 1, 1, 0, 0, 0);
            var fixedMovStop1 = new DateTime(1800, 1, 1, 0, 0, 0);
            var fixedMovStart2 = new DateTime(1800, 1, 1, 0, 0, 0);
            var fixedMovStop2 = new DateTime(1800, 1, 1, 0, 0, 0);
            var freeMovStart2 = new DateTime(1800, 1, 1, 0, 0, 0);
            var freeMovStop2 = new DateTime(1800, 1, 1, 0, 0, 0);
            var lastMovementTimeTmp = new DateTime(1800, 1, 1, 0, 0, 0);

            if (todayMoviments != null)
            {
                // The first ten movements are stored in fixed slots by position, whatever their
                // types. lastMovementTimeTmp ends up as the last of those ten, and rows after the
                // tenth are ignored.
                for (var i = 0; i < todayMoviments.Rows.Count; i++)
                {
                    switch (i)
                    {
                        case 0: morningEntry = Convert.ToDateTime(todayMoviments.Rows[i]["date"]); lastMovementTimeTmp = morningEntry; break;
                        case 1: breakStart = Convert.ToDateTime(todayMoviments.Rows[i]["date"]); lastMovementTimeTmp = breakStart; break;
                        case 2: breakEnd = Convert.ToDateTime(todayMoviments.Rows[i]["date"]); lastMovementTimeTmp = breakEnd; break;
                        case 3: eveningExit = Convert.ToDateTime(todayMoviments.Rows[i]["date"]); lastMovementTimeTmp = eveningExit; break;
                        case 4: fixedMovStart1 = Convert.ToDateTime(todayMoviments.Rows[i]["date"]); lastMovementTimeTmp = fixedMovStart1; break;
                        case 5: fixedMovStop1 = Convert.ToDateTime(todayMoviments.Rows[i]["date"]); lastMovementTimeTmp = fixedMovStop1; break;
                        case 6: fixedMovStart2 = Convert.ToDateTime(todayMoviments.Rows[i]["date"]); lastMovementTimeTmp = fixedMovStart2; break;
                        case 7: fixedMovStop2 = Convert.ToDateTime(todayMoviments.Rows[i]["date"]); lastMovementTimeTmp = fixedMovStop2; break;
                        case 8: freeMovStart2 = Convert.ToDateTime(todayMoviments.Rows[i]["date"]); lastMovementTimeTmp = freeMovStart2; break;
                        case 9: freeMovStop2 = Convert.ToDateTime(todayMoviments.Rows[i]["date"]); lastMovementTimeTmp = freeMovStop2; break;
                        default:
                            break;
                    }
                }
            }

            var cpChekboxWeekly = false;
            var cpChekboxDay = false;

            // Both rest flags come from the schedule when it has a row. Otherwise they come from
            // the last seven days' schedules: cpChekboxDay is set when day7 and day1 hold the
            // 0c4ee874 id and days 2 to 6 do not, and cpChekboxWeekly is set when day1 and day2
            // hold it and days 3 to 7 do not.
            if (dtSchedule != null && dtSchedule.Rows.Count > 0)
            {
                cpChekboxWeekly = Convert.ToBoolean(dtSchedule.Rows[0]["weeklyComplementaryBreak"]);
                cpChekboxDay = Convert.ToBoolean(dtSchedule.Rows[0]["weeklyRequiredBreak"]);
            }
            else
            {
                var dtScheduleLast7Days = _logic.DbMethods.GetEmployeeScheduleFromLastSevenDays(idEmployee, date);

                if (dtScheduleLast7Days != null && dtScheduleLast7Days.Rows.Count > 0)
                {
                    if (dtScheduleLast7Days.Rows[0]["day7"].ToString() == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day6"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day5"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day4"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day3"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day2"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day1"].ToString() == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        cpChekboxDay = true;
                    }
                    else if (dtScheduleLast7Days.Rows[0]["day7"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day6"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day5"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day4"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day3"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day2"].ToString() == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && dtScheduleLast7Days.Rows[0]["day1"].ToString() == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        cpChekboxWeekly = true;
                    }
                }
            }

            var freeWorkTime = new DateTime(1800, 1, 1, 0, 0, 0);
            var tsNightExtraHours = new DateTime(1800, 1, 1, 0, 0, 0);
            var beforeStart = new DateTime(1800, 1, 1, 0, 0, 0);
            var beforeEnd = new DateTime(1800, 1, 1, 0, 0, 0);
            var afterStart = new DateTime(1800, 1, 1, 0, 0, 0);
            var afterEnd = new DateTime(1800, 1, 1, 0, 0, 0);
            var afterRestStart = new DateTime(1800, 1, 1, 0, 0, 0);
            var holidayRestEnd = new DateTime(1800, 1, 1, 0, 0, 0);
            var holidayRestStart = new DateTime(1800, 1, 1, 0, 0, 0);
            var calculateCompensatoryEnd = new DateTime(1800, 1, 1, 0, 0, 0);
            var compensatoryRestEnd = new DateTime(1800, 1, 1, 0, 0, 0);
            var compensatoryRestStart = new DateTime(1800, 1, 1, 0, 0, 0);
            var compensatoryRestEndToShow = new DateTime(1800, 1, 1, 0, 0, 0);

            // The minutes worked are effective time plus extra time, unless FullEffectiveHours is
            // on. Only hours and minutes are counted, so whole days in the extra value are not
            // added.
            var totalWorkedhoursTmp = tsEffectiveWorkhours.Hour * 60 + tsEffectiveWorkhours.Minute;

            if (!_logic.Parameters.FullEffectiveHours)
            {
                totalWorkedhoursTmp += tsExtraHours.Hour * 60 + tsExtraHours.Minute;
            }

            var totalWorkedhoursTmpTs = TimeSpan.FromMinutes(totalWorkedhoursTmp);

            // With cpChekboxDay, up to 480 minutes go to compensatoryRestEnd and the rest to
            // compensatoryRestEndToShow. Example: 540 minutes give 08:00 and 01:00.
            if (cpChekboxDay)
            {
                if (totalWorkedhoursTmp > 480)
                {
                    compensatoryRestEnd = new DateTime(1800, 1, 1, 8, 0, 0);//480
                    var tmpTs = totalWorkedhoursTmpTs.Subtract(TimeSpan.FromMinutes(480));
                    compensatoryRestEndToShow = new DateTime(1800, 1, 1, tmpTs.Hours, tmpTs.Minutes, tmpTs.Seconds);
                }
                else
                {
                    compensatoryRestEnd = new DateTime(1800, 1, 1, totalWorkedhoursTmpTs.Hours, totalWorkedhoursTmpTs.Minutes, totalWorkedhoursTmpTs.Seconds);//480
                }
            }
            else if (cpChekboxWeekly)
            {
                // The weekly flag splits the same way, into calculateCompensatoryEnd and
                // compensatoryRestStart, and both parts feed totalFreeTime.
                if (totalWorkedhoursTmp > 480)//480
                {
                    calculateCompensatoryEnd = new DateTime(1800, 1, 1, 8, 0, 0);//480
                    var tmpTs = totalWorkedhoursTmpTs.Subtract(TimeSpan.FromMinutes(480));
                    compensatoryRestStart = new DateTime(1800, 1, 1, tmpTs.Hours, tmpTs.Minutes, tmpTs.Seconds);
                }
                else
                {
                    calculateCompensatoryEnd = new DateTime(1800, 1, 1, totalWorkedhoursTmpTs.Hours, totalWorkedhoursTmpTs.Minutes, totalWorkedhoursTmpTs.Seconds);//480
                }
            }
            else if (isHoliday)
            {
                // Holidays split the minutes into holidayRestEnd, up to 480, and holidayRestStart
                // for the rest.
                if (totalWorkedhoursTmp > 480)
                {
                    holidayRestEnd = new DateTime(1800, 1, 1, 8, 0, 0);
                    var tmpTs = totalWorkedhoursTmpTs.Subtract(TimeSpan.FromMinutes(480));
                    holidayRestStart = new DateTime(1800, 1, 1, tmpTs.Hours, tmpTs.Minutes, tmpTs.Seconds);
                }
                else
                {
                    holidayRestEnd = new DateTime(1800, 1, 1, totalWorkedhoursTmpTs.Hours, totalWorkedhoursTmpTs.Minutes, totalWorkedhoursTmpTs.Seconds);
                }
            }
            else
            {
                // On ordinary days only the time beyond expected is split around the night start
                // hour on date, which moves to the next day when it is not after startDay.
                // Example: 8 hours expected, 10 worked, night start 22:00 and last movement 22:30
                // put 30 minutes into freeWorkTime (22:00 to 22:30). The other 90 minutes go to
                // afterStart, with afterRestStart at 20:30 and afterEnd at 22:00.
                if (totalWorkedhoursTmp > expectedWorkHours.TotalMinutes)
                {
                    var timeTmp = TimeSpan.FromMinutes(totalWorkedhoursTmp - expectedWorkHours.TotalMinutes);

                    DateTime dtCompareFreeTimeHour = date.Date.AddHours(hourStartNightShift.Hour).AddMinutes(hourStartNightShift.Minute);

                    if (dtCompareFreeTimeHour <= startDay)
                    {
                        dtCompareFreeTimeHour = dtCompareFreeTimeHour.AddDays(1);
                    }

                    if (lastMovementTimeTmp > dtCompareFreeTimeHour)
                    {
                        var diffTime = lastMovementTimeTmp - dtCompareFreeTimeHour;
                        if (diffTime.TotalMinutes > timeTmp.TotalMinutes)
                        {
                            // When the time past the night start covers all the excess, the before
                            // window is simply the excess ending at the last movement.
                            freeWorkTime = new DateTime(1800, 1, 1, timeTmp.Hours, timeTmp.Minutes, timeTmp.Seconds);
                            beforeEnd = lastMovementTimeTmp;
                            beforeStart = lastMovementTimeTmp.Add(-timeTmp);
                        }
                        else
                        {
                            freeWorkTime = new DateTime(1800, 1, 1, diffTime.Hours, diffTime.Minutes, diffTime.Seconds);
                            beforeStart = dtCompareFreeTimeHour;
                            beforeEnd = lastMovementTimeTmp;

                            timeTmp = timeTmp.Subtract(diffTime);

                            afterStart = new DateTime(1800, 1, 1, timeTmp.Hours, timeTmp.Minutes, timeTmp.Seconds);
                            afterEnd = dtCompareFreeTimeHour;
                            afterRestStart = dtCompareFreeTimeHour.Add(-timeTmp);
                        }
                    }
                    else
                    {
                        // A last movement not after the night start puts all the excess into
                        // afterStart, ending at that movement.
                        afterStart = new DateTime(1800, 1, 1, timeTmp.Hours, timeTmp.Minutes, timeTmp.Seconds);
                        afterEnd = lastMovementTimeTmp;
                        afterRestStart = afterEnd.Add(-timeTmp);
                    }
                }
            }

            // totalFreeTime is a quarter of the minutes held in six of these parts. Example:
            // afterStart 02:00 alone gives 30.
            var totalFreeTime = (afterStart.Hour * 60 + afterStart.Minute
                + freeWorkTime.Hour * 60 + freeWorkTime.Minute
                + calculateCompensatoryEnd.Hour * 60 + calculateCompensatoryEnd.Minute
                + compensatoryRestStart.Hour * 60 + compensatoryRestStart.Minute
                + holidayRestEnd.Hour * 60 + holidayRestEnd.Minute
                + holidayRestStart.Hour * 60 + holidayRestStart.Minute) * 0.25;

            if (_logic.Parameters.CompensatoryBreakCalculatedThroughRestHoursBetweenShifts)
            {
                // In rest-between-shifts mode, free time becomes how far today's scheduled exit
                // plus 11 hours runs past tomorrow's scheduled entry. Example: exit 22:00 and
                // tomorrow's entry 08:00 give 09:00, so 60 minutes. No schedule tomorrow, or the
                // 0c4ee874 id, leaves zero.
                totalFreeTime = 0;
                var tomorrowDate = date.AddDays(1);
                var hasTomorrowSchedule = HasEmployeeSchedule(idEmployee, tomorrowDate, out DataTable dtScheduleTomorrow, out bool isFolgaTomorrow, out bool isFeriadoTomorrow);

                if (hasTomorrowSchedule && dtScheduleTomorrow.Rows[0]["idSchedules"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                {
                    var scheduleEntryHour = Convert.ToDateTime(dtScheduleTomorrow.Rows[0]["entryHour"]);
                    var scheduleEntryHourTomorrow = new DateTime(tomorrowDate.Year, tomorrowDate.Month, tomorrowDate.Day, scheduleEntryHour.Hour, scheduleEntryHour.Minute, scheduleEntryHour.Second);
                    var scheduleHourToChangeDay = Convert.ToDateTime(dtScheduleTomorrow.Rows[0]["hourToChangeDay"]);
                    // A null or DBNull startPreviousDay counts as false.
                    bool scheduleStartPeviousDay = dtScheduleTomorrow.Rows[0]["startPreviousDay"] != null && dtScheduleTomorrow.Rows[0]["startPreviousDay"] != DBNull.Value ? Convert.ToBoolean(dtScheduleTomorrow.Rows[0]["startPreviousDay"]) : false;
                    // Tomorrow's working day starts at its hourToChangeDay, a day earlier when
                    // startPreviousDay is set, and lasts one day less one second. Tomorrow's entry
                    // is shifted by a day where needed to fall inside it.
                    var scheduleEntryHourTomorrowStartDay = new DateTime(tomorrowDate.Year, tomorrowDate.Month, tomorrowDate.Day, 0, 0, 0);
                    scheduleEntryHourTomorrowStartDay = scheduleEntryHourTomorrowStartDay.AddHours(scheduleHourToChangeDay.Hour);
                    scheduleEntryHourTomorrowStartDay = scheduleEntryHourTomorrowStartDay.AddMinutes(scheduleHourToChangeDay.Minute);

                    if (scheduleStartPeviousDay)
                    {
                        scheduleEntryHourTomorrowStartDay = scheduleEntryHourTomorrowStartDay.AddDays(-1);
                    }

                    var scheduleEntryHourTomorrowStopDay = scheduleEntryHourTomorrowStartDay.AddDays(1).AddSeconds(-1);

                    if (scheduleEntryHourTomorrow < scheduleEntryHourTomorrowStartDay)
                    {
                        scheduleEntryHourTomorrow = scheduleEntryHourTomorrow.AddDays(1);
                    }
                    if (scheduleEntryHourTomorrow > scheduleEntryHourTomorrowStopDay)
                    {
                        scheduleEntryHourTomorrow = scheduleEntryHourTomorrow.AddDays(-1);
                    }

                    // Today's exit uses todaySchedule.ExitHour, which may have been replaced for
                    // school schedules, and is placed in [startDay, endDay] the same way as
                    // exitFrame.
                    var dataTmpExit = new DateTime(date.Year, date.Month, date.Day, todaySchedule.ExitHour.Hour, todaySchedule.ExitHour.Minute, todaySchedule.ExitHour.Second);
                    if (dataTmpExit < startDay)
                    {
                        dataTmpExit = dataTmpExit.AddDays(1);
                    }
                    if (dataTmpExit > endDay)
                    {
                        dataTmpExit = dataTmpExit.AddDays(-1);
                    }

                    if (dataTmpExit.AddHours(11) > scheduleEntryHourTomorrow)
                    {
                        var diffTime = (dataTmpExit.AddHours(11)) - scheduleEntryHourTomorrow;
                        totalFreeTime = diffTime.TotalMinutes;
                    }
                }
            }

            var compensatoryRestEndTmp = new DateTime(2000, 1, 1, 0, 0, 0);
            var correctTime = 0;

            // compensatoryRestEndTmp holds the free time as minutes on 2000-01-01, and correctTime
            // holds the same amount in seconds (minutes * 60). On hour-package days without the
            // weekly flag or rest-between-shifts mode, only freeWorkTime counts when
            // hourPackageNotCountNightWork is set, and nothing counts otherwise.
            if (!showExtraHoursHourPackage || cpChekboxWeekly || _logic.Parameters.CompensatoryBreakCalculatedThroughRestHoursBetweenShifts)
            {
                compensatoryRestEndTmp = new DateTime(2000, 1, 1, 0, 0, 0);
                compensatoryRestEndTmp = compensatoryRestEndTmp.AddMinutes(totalFreeTime);
                correctTime = (int)(totalFreeTime * 60);
            }
            else if (hourPackageNotCountNightWork)
            {
                totalFreeTime = (freeWorkTime.Hour * 60 + freeWorkTime.Minute) * 0.25;
                compensatoryRestEndTmp = new DateTime(2000, 1, 1, 0, 0, 0);
                compensatoryRestEndTmp = compensatoryRestEndTmp.AddMinutes(totalFreeTime);
                correctTime = (int)(totalFreeTime * 60);
            }

            // The caller's discount is subtracted in seconds and can make correctTime negative.
            correctTime = correctTime - (int)discountFromCompensatoryBreakTime.TotalSeconds;

            var mealCorrect = 0;
            // mealCorrect is 1 when the full effective time exceeds MinimumWokTimeToCountMeal
            // minutes on real schedules, or MinimumWokTimeOnDayOffToCountMeal on the 0c4ee874 id.
            // When the matching parameter is unset, more than half the expected time is needed.
            // Example: 8 hours expected and 04:01 effective give 1.
            if (_logic.Parameters.MinimumWokTimeToCountMeal > 0 && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            {
                if (tsFullEffectiveWorkHours.TotalMinutes > _logic.Parameters.MinimumWokTimeToCountMeal)
                {
                    mealCorrect = 1;
                }
            }
            else if (_logic.Parameters.MinimumWokTimeOnDayOffToCountMeal > 0 && idSchedule == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            {
                if (tsFullEffectiveWorkHours.TotalMinutes > _logic.Parameters.MinimumWokTimeOnDayOffToCountMeal)
                {
                    mealCorrect = 1;
                }
            }
            else
            {
                if ((expectedWorkHours.TotalMinutes / 2) < tsFullEffectiveWorkHours.TotalMinutes)
                {
                    mealCorrect = 1;
                }
            }

            // If no night hours were found above, they are measured here from the movements and
            // the two night windows; otherwise the earlier figure is used. Bounds are strict, so a
            // movement exactly on a window edge adds nothing.
            if (nightExtraHours == 0)
            {
                if (todayMoviments != null)
                {
                    for (var i = 0; i < todayMoviments.Rows.Count; i++)
                    {
                        var timeTmp = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                        {
                            timeTmp = timeTmp.AddSeconds(-timeTmp.Second);
                            timeTmp = timeTmp.AddMilliseconds(-timeTmp.Millisecond);
                        }

                        var movimentType = todayMoviments.Rows[i]["movimentType"].ToString();

                        if (Utils.IsEntryMovement(movimentType, false))
                        {
                            // An entry inside a window counts up to the window's end, or up to the
                            // next row when that row is an exit before the end; the exit row is
                            // then skipped. Example: an entry at 05:00 inside 00:00 to 07:00 with
                            // an exit at 06:30 gives 01:30. An entry with no row after it adds
                            // nothing.
                            if (timeTmp > eveningNightShiftSOD && timeTmp < eveningNightShiftEOD)
                            {
                                if ((i + 1) < todayMoviments.Rows.Count)
                                {
                                    var tmpData = eveningNightShiftEOD;

                                    var tmp2 = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);

                                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                                    {
                                        tmp2 = tmp2.AddSeconds(-tmp2.Second);
                                        tmp2 = tmp2.AddMilliseconds(-tmp2.Millisecond);
                                    }

                                    var tmpType = todayMoviments.Rows[i + 1]["movimentType"].ToString();

                                    if (Utils.IsExitMovement(tmpType, false) && tmp2 < eveningNightShiftEOD)
                                    {
                                        tmpData = tmp2;
                                        i++;
                                    }

                                    tsNightExtraHours = tsNightExtraHours.Add((tmpData - timeTmp));
                                }
                            }
                            else if (timeTmp > morningNightShiftSOD && timeTmp < morningNightShiftEOD)
                            {
                                if ((i + 1) < todayMoviments.Rows.Count)
                                {
                                    var tmpData = morningNightShiftEOD;

                                    var tmp2 = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);
                                    
                                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                                    {
                                        tmp2 = tmp2.AddSeconds(-tmp2.Second);
                                        tmp2 = tmp2.AddMilliseconds(-tmp2.Millisecond);
                                    }

                                    var tmpType = todayMoviments.Rows[i + 1]["movimentType"].ToString();

                                    if (Utils.IsExitMovement(tmpType, false) && tmp2 < morningNightShiftEOD)
                                    {
                                        tmpData = tmp2;
                                        i++;
                                    }

                                    tsNightExtraHours = tsNightExtraHours.Add((tmpData - timeTmp));
                                }
                            }
                        }
                        else if (Utils.IsExitMovement(movimentType, false))
                        {
                            // An exit whose entry was not paired above counts from the window's
                            // start, or from the previous row when that row is an entry after the
                            // start. Example: an entry at 20:00 and exit at 23:00 inside a window
                            // starting at 22:00 give 01:00.
                            if (timeTmp > eveningNightShiftSOD && timeTmp < eveningNightShiftEOD)
                            {
                                if ((i - 1) >= 0)
                                {
                                    var tmpData = eveningNightShiftSOD;

                                    var tmp2 = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);
                                    
                                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                                    {
                                        tmp2 = tmp2.AddSeconds(-tmp2.Second);
                                        tmp2 = tmp2.AddMilliseconds(-tmp2.Millisecond);
                                    }

                                    var tmpType = todayMoviments.Rows[i - 1]["movimentType"].ToString();

                                    if (Utils.IsEntryMovement(tmpType, false) && tmp2 > eveningNightShiftSOD)
                                    {
                                        tmpData = tmp2;
                                    }

                                    tsNightExtraHours = tsNightExtraHours.Add((timeTmp - tmpData));
                                }
                            }
                            else if (timeTmp > morningNightShiftSOD && timeTmp < morningNightShiftEOD)
                            {
                                if ((i - 1) >= 0)
                                {
                                    var tmpData = morningNightShiftSOD;

                                    var tmp2 = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);
                                    
                                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                                    {
                                        tmp2 = tmp2.AddSeconds(-tmp2.Second);
                                        tmp2 = tmp2.AddMilliseconds(-tmp2.Millisecond);
                                    }

                                    var tmpType = todayMoviments.Rows[i - 1]["movimentType"].ToString();

                                    if (Utils.IsEntryMovement(tmpType, false) && tmp2 > morningNightShiftSOD)
                                    {
                                        tmpData = tmp2;
                                    }

                                    tsNightExtraHours = tsNightExtraHours.Add((timeTmp - tmpData));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                tsNightExtraHours = tsNightExtraHours.AddHours(nightExtraHours);
            }

            if (_logic.Parameters.ToleranceNightWork > 0)
            {
                // Only the time of day is tested against ToleranceNightWork, so totals of 24 hours
                // or more are measured without their whole days.
                var checkNightExtraHours = new TimeSpan(tsNightExtraHours.Hour, tsNightExtraHours.Minute, tsNightExtraHours.Second);

                if (checkNightExtraHours.TotalMinutes < _logic.Parameters.ToleranceNightWork)
                {
                    tsNightExtraHours = new DateTime(1800, 1, 1, 0, 0, 0);
                }
            }

            // The day's stored absences decide the final absence and fault flags. Any absence row
            // sets onAbsences and first clears fault. fault is then set again when any absence
            // carries one of the four reason ids this method uses for the absences it creates.
            var dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, startDay, endDay, date, isento, false, true);
            if (dtAbsences != null && dtAbsences.Rows.Count > 0)
            {
                onAbsences = true;
                fault = false;
                foreach (DataRow absenceTmp in dtAbsences.Rows)
                {
                    if (absenceTmp["idReason"].ToString() == "64696ecc-4ffd-4e76-b646-67b947444cbb" || absenceTmp["idReason"].ToString() == "64696ecc-4ffd-4e76-b646-67b947444cbc" || absenceTmp["idReason"].ToString() == "de0032ab-357b-42e9-9188-d61592dbe2c5" || absenceTmp["idReason"].ToString() == "64696ecc-4ffd-4e76-b646-67b947444cbe")
                    {
                        fault = true;
                    }
                    try
                    {
                        // Absences flagged absenceTimeIsAddedToTheEffectiveHoursColumn add hours *
                        // 60 + minutes to both effective totals. Example: 1 hour 30 adds 90
                        // minutes. A bad value is logged and that row adds nothing.
                        if (Convert.ToBoolean(absenceTmp["absenceTimeIsAddedToTheEffectiveHoursColumn"]))
                        {
                            tsEffectiveWorkhours = tsEffectiveWorkhours.AddMinutes((Convert.ToInt32(absenceTmp["hours"]) * 60 + Convert.ToInt32(absenceTmp["minutes"])));
                            tsTotalEffectiveWorkhours = tsTotalEffectiveWorkhours.AddMinutes((Convert.ToInt32(absenceTmp["hours"]) * 60 + Convert.ToInt32(absenceTmp["minutes"])));
                        }
                    }
                    catch (Exception ex)
                    {
                        Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error adding absence time to effective hours, for employee(id):  " + idEmployee, ex);
                    }
                }
            }

            // Four variants of the absence text are built, selected by the three flags.
            string resumeTitle = Utils.BuildAbsenceInfo(dtAbsences, false, false, false);
            string resumeTitlePortuguese = Utils.BuildAbsenceInfo(dtAbsences, true, false, false);
            string resumeTitleFrench = Utils.BuildAbsenceInfo(dtAbsences, false, true, false);
            string resumeTitleSpanish = Utils.BuildAbsenceInfo(dtAbsences, false, false, true);

            //Check if exist a absence/vacation/hourspackage to approve
            DataTable moviments = _logic.DbMethods.GetLastEmployeeMovimentsFromintervalToApproveAdmin(idEmployee, startDay, endDay, "");
            DataTable absences = _logic.DbMethods.GetAbsencesToApproveAdminByDate(idEmployee, startDay, endDay);
            DataTable vacations = _logic.DbMethods.GetVacationsToApproveAdminByDate(idEmployee, date);
            DataTable hourspackages = _logic.DbMethods.GetHoursPackageToApprove(idEmployee, startDay, endDay);

            // Each flag is set when its approval query returns any rows. Together they take part
            // in the colour choice and are stored with the summary.
            var movimentsToAprove = false;

            if (moviments != null && moviments.Rows.Count > 0)
            {
                movimentsToAprove = true;
            }

            var absencesToAprove = false;
            if (absences != null && absences.Rows.Count > 0)
            {
                absencesToAprove = true;
            }

            var vacationsToAprove = false;
            if (vacations != null && vacations.Rows.Count > 0)
            {
                vacationsToAprove = true;
            }

            var hourspackagesToAprove = false;
            if (hourspackages != null && hourspackages.Rows.Count > 0)
            {
                hourspackagesToAprove = true;
            }

            var textColor = "";
            var backColor = "";

            // The colours follow a fixed priority: stored absences first, then vacation,
            // exceptions, pending approvals, holiday and weekend. Later cases are reached only
            // when earlier ones do not match, and no match leaves both colours empty.
            try
            {
                if (dtAbsences != null && dtAbsences.Rows.Count > 0)
                {
                    bool useVacationDifferentColorsDfWM = false;

                    // When today has movements, the first absence that asks for different colours
                    // with movements supplies them. Otherwise the first absence row's normal
                    // colours are used.
                    if (todayMoviments.Rows.Count > 0)
                    {
                        foreach (DataRow absenceTmp in dtAbsences.Rows)
                        {
                            if (Convert.ToBoolean(absenceTmp["differentColorsWhenMovements"]))
                            {
                                useVacationDifferentColorsDfWM = true;
                                backColor = absenceTmp["backColorWhenMovements"].ToString();
                                textColor = absenceTmp["textColorWhenMovements"].ToString();
                                break;
                            }
                        }
                    }

                    if (!useVacationDifferentColorsDfWM)
                    {
                        backColor = dtAbsences.Rows[0]["backColor"].ToString();
                        textColor = dtAbsences.Rows[0]["textColor"].ToString();
                    }
                }
                else if (onVacancies)
                {
                    if (todayMoviments.Rows.Count > 0 && _logic.Parameters.VacationsDifferentColorsWhenMovements)
                    {
                        backColor = _logic.Parameters.VacationsBackColorWhenMovements;
                        textColor = _logic.Parameters.VacationsTextColorWhenMovements;
                    }
                    else
                    {
                        backColor = _logic.Parameters.VacationsBackColor;
                        textColor = _logic.Parameters.VacationsTextColor;
                    }
                    // On vacation days the localized Vacations text is appended to the title after
                    // " | ", or used alone when the title is blank.
                    resumeTitle = resumeTitle.Trim() == "" ? Resources.Localization.Resx.Vacations : resumeTitle + " | " + Resources.Localization.Resx.Vacations;
                }
                else if (existExceptions)
                {
                    backColor = _logic.Parameters.ExceptionsBackColor;
                    textColor = _logic.Parameters.ExceptionsTextColor;
                }
                else if (movimentsToAprove | absencesToAprove | vacationsToAprove | hourspackagesToAprove)
                {
                    backColor = _logic.Parameters.ApprovalsBackColor;
                    textColor = _logic.Parameters.ApprovalsTextColor;
                }
                else if (isHoliday)
                {
                    backColor = _logic.Parameters.HolidaysBackColor;
                    textColor = _logic.Parameters.HolidaysTextColor;
                }
                else if (Utils.IsWeekend(date))
                {
                    backColor = _logic.Parameters.WeekendsBackColor;
                    textColor = _logic.Parameters.WeekendsTextColor;
                }
            }
            catch
            {
                // A missing or unconvertible colour column leaves both colours empty instead of
                // failing the save.
                backColor = string.Empty;
                textColor = string.Empty;
            }

            // The default text is Utils' formatting of a midnight value. It is replaced below
            // whenever the extra hours are shown.
            var tsextraHoursStr = Utils.DateTimeToStringOnlyHourAbbreviated(new DateTime(1999, 1, 1, 0, 0, 0));

            // The extra-hours text is built unless HiddeExtraHours is on, or today is an
            // hour-package day while HourPackageShowExtraHours is off.
            if (_logic.Parameters.HiddeExtraHours == false && ((_logic.Parameters.HourPackageShowExtraHours == false && showExtraHoursHourPackage == true) == false))
            {
                var minutesESTR = tsExtraHours;

                if (_logic.Parameters.RoundExtraHours)
                {
                    // Rounding splits each hour into 60 / round slots and snaps minutes that fall
                    // strictly inside a slot to one of its edges. Example with round 15: 10
                    // minutes become 15 with RoundExtraHoursUp, since they are past half the slot,
                    // and 00 without it. 20 minutes become 15 either way. Minutes that sit exactly
                    // on an edge, such as 15 or 30, are left alone.
                    var round = Convert.ToInt32(_logic.Parameters.MinTimeForExtraHours);
                    var checkRounds = 60 / round;
                    
                    for (var i2 = 0; i2 < checkRounds; i2++)
                    {
                        if (i2 == 0)
                        {
                            if (minutesESTR.Minute > 0 && minutesESTR.Minute < round)
                            {
                                if (_logic.Parameters.RoundExtraHoursUp)
                                {
                                    double meioCiclo = _logic.Parameters.MinTimeForExtraHours / 2;

                                    if (minutesESTR.Minute >= meioCiclo)
                                    {
                                        // Rounding up to the slot edge also clears seconds. In the
                                        // last slot, rounding up to 60 carries into the next hour.
                                        minutesESTR = minutesESTR.AddMinutes(round - minutesESTR.Minute);
                                        minutesESTR = minutesESTR.AddSeconds(-minutesESTR.Second);
                                    }
                                    else
                                    {
                                        minutesESTR = minutesESTR.AddMinutes(-minutesESTR.Minute);
                                        minutesESTR = minutesESTR.AddSeconds(-minutesESTR.Second);
                                    }
                                }
                                else
                                {
                                    minutesESTR = minutesESTR.AddMinutes(-minutesESTR.Minute);
                                    minutesESTR = minutesESTR.AddSeconds(-minutesESTR.Second);
                                }
                            }
                        }
                        else
                        {
                            if (minutesESTR.Minute > round * i2 && minutesESTR.Minute < round * (i2 + 1))
                            {
                                if (_logic.Parameters.RoundExtraHoursUp)
                                {
                                    double cicloMetade = _logic.Parameters.MinTimeForExtraHours / 2;
                                    int minutos = minutesESTR.Minute - (round * i2);

                                    if (minutos >= cicloMetade)
                                    {
                                        minutesESTR = minutesESTR.AddMinutes(round - minutos);
                                        minutesESTR = minutesESTR.AddSeconds(-minutesESTR.Second);
                                    }
                                    else
                                    {
                                        int minutos2 = minutesESTR.Minute;
                                        minutesESTR = minutesESTR.AddMinutes(round * i2 - minutos2);
                                        minutesESTR = minutesESTR.AddSeconds(-minutesESTR.Second);
                                    }
                                }
                                else
                                {
                                    int minutos = minutesESTR.Minute;
                                    minutesESTR = minutesESTR.AddMinutes(round * i2 - minutos);
                                    minutesESTR = minutesESTR.AddSeconds(-minutesESTR.Second);
                                }
                            }
                        }
                    }
                }

                string zeroMinutesStr = "";
                // The hour count folds whole days back in, so 1800-01-02 01:30 gives 25. PadLeft
                // on the hour part with its colon makes "5:" into "05:", and the minutes get a
                // leading zero, so the result reads 05:07 or 25:30.
                var totalHourMin = minutesESTR.Hour + ((minutesESTR.Day - 1) * 24);
                var totalMin = minutesESTR.Minute;
                var hourMinCorrected = (totalHourMin.ToString() + ":");

                if (totalMin < 10)
                {
                    zeroMinutesStr = "0";
                }

                zeroMinutesStr += totalMin.ToString();
                hourMinCorrected = hourMinCorrected.PadLeft(3, '0');
                zeroMinutesStr = zeroMinutesStr.PadLeft(2, '0');

                tsextraHoursStr = hourMinCorrected + zeroMinutesStr;
            }

            // When the shown extra hours are "00:00" and resumeInfo holds the 54a695ab id, it is
            // replaced by the 787b6557 id. The comparison is against the text, so it reflects the
            // rounding and hiding rules above.
            if (tsextraHoursStr == "00:00" && resumeInfo == "54a695ab-7a75-4aa3-864d-2058e8ac9d67")
            {
                resumeInfo = "787b6557-0ebc-4309-9545-93c15d26323a";
            }

            if (extraHoursManual)
            {
                // A manual value replaces the displayed text but not tsExtraHours, which is still
                // stored and used for the detail rows below.
                tsextraHoursStr = Utils.DateTimeToStringOnlyHourAbbreviated(extraHoursManualValue);
            }

            //Discount Observed Tolerance Period
            if (_logic.Parameters.ToleranceTimeDoesNotCountToEffectiveHours && !isento)
            {
                // Tolerance minutes are not counted as effective time here. The day starts from
                // the total effective time and loses early-entry minutes inside the entry window
                // and late-exit minutes inside the exit window, with inclusive bounds. The result
                // is capped at expected time. Example: an entry at 08:50 against a 09:00 frame
                // removes 10 minutes.
                if (!isHoliday || (isHoliday && halfHoliday) || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                {
                    if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        try
                        {
                            var newEffectiveWorkhours = tsTotalEffectiveWorkhours;

                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                var lastMov = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                {
                                    lastMov = lastMov.AddSeconds(-lastMov.Second);
                                    lastMov = lastMov.AddMilliseconds(-lastMov.Millisecond);
                                }

                                if (lastMov >= startEntryFrame && lastMov <= endEntryFrame)
                                {
                                    var timeDiffMin = entryFrame - lastMov;
                                    var timeDiffMinutes = timeDiffMin.TotalMinutes;

                                    if (timeDiffMinutes > 0)
                                    {
                                        newEffectiveWorkhours = newEffectiveWorkhours.AddMinutes(-timeDiffMinutes);
                                    }
                                }

                                if (lastMov >= startExitFrame && lastMov <= stopExitFrame)
                                {
                                    var timeDiffMin = lastMov - exitFrame;
                                    var timeDiffMinutes = timeDiffMin.TotalMinutes;

                                    if (timeDiffMinutes > 0)
                                    {
                                        newEffectiveWorkhours = newEffectiveWorkhours.AddMinutes(-timeDiffMinutes);
                                    }
                                }
                            }

                            if (newEffectiveWorkhours > tsExpectedWorkhours)
                            {
                                newEffectiveWorkhours = tsExpectedWorkhours;
                            }

                            // tsEffectiveWorkhours is replaced only when the whole walk completes;
                            // an exception is logged and keeps the earlier value.
                            tsEffectiveWorkhours = newEffectiveWorkhours;
                        }
                        catch (Exception ex)
                        {
                            Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error extraHoursDiscountTolerancePeriod, for employee(id):  " + idEmployee, ex);
                        }
                    }
                }
            }

            // result stays at int.MinValue, and the method returns false, unless one of the
            // database calls below sets it.
            int result = int.MinValue;

            // "0" means no row exists yet. An insert that returns "-1" leaves result unset, and
            // the detail step below is skipped for that id. The extra-hours approval column is
            // stored as the opposite of ApprovalExtraHoursRequired.
            if (idWorkResume == "0")
            {
                if (canSendToApprove)
                {
                    idWorkResume = _logic.DbMethods.addWorkResume(idEmployee, date, idSchedule, onAbsences, onVacancies, changedSchedule, isento, tsExpectedWorkhours, tsEffectiveWorkhours, tsExtraHours, comments, resumeInfo, late, fault, lateTime, existExceptions, tsExpectedBreaktime, tsBreaktime, 0, 0, removeBreakHour, !_logic.Parameters.ApprovalExtraHoursRequired, "", "", tsTotalEffectiveWorkhours, tsDinner, morningEntry, breakStart, breakEnd,
                       eveningExit, fixedMovStart1, fixedMovStop1, fixedMovStart2, fixedMovStop2, freeMovStart2, freeMovStop2, afterStart, afterRestStart, afterEnd, freeWorkTime, beforeStart, beforeEnd, calculateCompensatoryEnd, compensatoryRestStart, holidayRestEnd, holidayRestStart, compensatoryRestEndTmp,
                       compensatoryRestEnd, compensatoryRestEndToShow, mealCorrect, correctTime, showExtraHoursHourPackage, existExceptions, tsextraHoursStr, textColor, backColor, resumeTitle, resumeTitlePortuguese, resumeTitleFrench,
                       resumeTitleSpanish, startDay, endDay, tsNightExtraHours, extraHoursManual, extraHoursManualValue, movimentsToAprove, absencesToAprove, vacationsToAprove, hourspackagesToAprove, isHoliday);

                    if (idWorkResume != "-1")
                    {
                        result = 0;
                    }
                }
            }
            else
            {
                // An existing row is updated, or deleted when canSendToApprove is false. Whatever
                // number either call returns becomes the result.
                if (canSendToApprove)
                {
                    result = _logic.DbMethods.changeWorkResume(idWorkResume, idEmployee, date, idSchedule, onAbsences, onVacancies, changedSchedule, isento, tsExpectedWorkhours,
                        tsEffectiveWorkhours, tsExtraHours, comments, resumeInfo, late, fault, lateTime, existExceptions, tsExpectedBreaktime, tsBreaktime, 0, 0, removeBreakHour,
                        tsTotalEffectiveWorkhours, tsDinner, morningEntry, breakStart, breakEnd, eveningExit, fixedMovStart1, fixedMovStop1, fixedMovStart2, fixedMovStop2,
                        freeMovStart2, freeMovStop2, afterStart, afterRestStart, afterEnd, freeWorkTime, beforeStart, beforeEnd, calculateCompensatoryEnd, compensatoryRestStart, holidayRestEnd, holidayRestStart, compensatoryRestEndTmp,
                        compensatoryRestEnd, compensatoryRestEndToShow, mealCorrect, correctTime, showExtraHoursHourPackage, existExceptions, tsextraHoursStr, textColor, backColor,
                        resumeTitle, resumeTitlePortuguese, resumeTitleFrench, resumeTitleSpanish, startDay, endDay, tsNightExtraHours, extraHoursManual, extraHoursManualValue, movimentsToAprove, absencesToAprove, vacationsToAprove, hourspackagesToAprove, isHoliday);
                }
                else
                {
                    result = _logic.DbMethods.delWorkResume(idWorkResume);
                }
            }

            // The extra-hour detail rows are rebuilt only for a saved row. Existing details that
            // match an interval exactly have their toDelete set to 0 in memory, new intervals are
            // inserted, and any detail still reading 1 afterwards is deleted.
            if (canSendToApprove && idWorkResume != "-1")
            {
                DataTable dtWorkResumeExtraHoursDetails = _logic.DbMethods.GetWorkResumeExtraHoursDetails(idWorkResume);
                // totalMinutes is the pool of minutes to place into intervals. Only hours and
                // minutes count, so whole days in tsExtraHours are not placed.
                int totalMinutes = tsExtraHours.Hour * 60 + tsExtraHours.Minute;

                if (totalMinutes > 0)
                {
                    bool aprovedExtraHours = _logic.Parameters.ApprovalExtraHoursRequired == false;

                    // An existing row's extraHoursAproved value takes precedence over the
                    // ApprovalExtraHoursRequired default.
                    if (dtWorkResume != null && dtWorkResume.Rows.Count > 0)
                    {
                        aprovedExtraHours = Convert.ToBoolean(dtWorkResume.Rows[0]["extraHoursAproved"]);
                    }

                    // On scheduled non-holiday days the minutes go first to early entries, late
                    // exits and shortened breaks. Whatever is still left is placed before the last
                    // movement.
                    if (todaySchedule.IdSchedules != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && !isHoliday)
                    {
                        if (todayMoviments != null)
                        {
                            var lastMoviment = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]);

                            if (_logic.Parameters.IgnoreSecondsOfMovements)
                            {
                                lastMoviment = lastMoviment.AddSeconds(-lastMoviment.Second);
                                lastMoviment = lastMoviment.AddMilliseconds(-lastMoviment.Millisecond);
                            }

                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                var dateToDeduct = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                {
                                    dateToDeduct = dateToDeduct.AddSeconds(-dateToDeduct.Second);
                                    dateToDeduct = dateToDeduct.AddMilliseconds(-dateToDeduct.Millisecond);
                                }

                                var movimentType = todayMoviments.Rows[i]["movimentType"].ToString();
                                var isLasMOviment = (i == todayMoviments.Rows.Count - 1);

                                if (Utils.IsEntryMovement(movimentType, false))
                                {
                                    // An entry counts as early when it is before the entry window,
                                    // or before entryFrame while ExtraHoursDiscountTolerancePeriod
                                    // is off. It also needs a following row to bound the interval.
                                    if (i + 1 < todayMoviments.Rows.Count && (dateToDeduct < startEntryFrame || (dateToDeduct < entryFrame && !_logic.Parameters.ExtraHoursDiscountTolerancePeriod)))
                                    {
                                        var auxNextDate = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            auxNextDate = auxNextDate.AddSeconds(-auxNextDate.Second);
                                            auxNextDate = auxNextDate.AddMilliseconds(-auxNextDate.Millisecond);
                                        }

                                        var auxNextMovimentType = todayMoviments.Rows[i + 1]["movimentType"].ToString();

                                        // If the next movement is after entryFrame, the interval
                                        // runs from the entry to entryFrame. When the pool is
                                        // smaller, only the pool's minutes from the entry are
                                        // placed and the walk stops. Example: an entry at 08:00
                                        // with entryFrame 09:00 and 45 minutes left gives 08:00 to
                                        // 08:45.
                                        if (auxNextDate > entryFrame)
                                        {
                                            var totalMinutesToAdd = (int)(entryFrame - dateToDeduct).TotalMinutes;

                                            if (totalMinutes >= totalMinutesToAdd)
                                            {
                                                var extraHoursToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutesToAdd);
                                                var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dateToDeduct), Utils.DateTimeToString(entryFrame)));

                                                if (dtWorkResumeRows.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dateToDeduct, entryFrame, extraHoursToAdd, aprovedExtraHours);
                                                }
                                                else
                                                {
                                                    dtWorkResumeRows[0]["toDelete"] = 0;
                                                }

                                                totalMinutes = totalMinutes - totalMinutesToAdd;
                                            }
                                            else
                                            {
                                                var maxDate = dateToDeduct.AddMinutes(totalMinutes);
                                                var extraHoursToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutes);
                                                var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dateToDeduct), Utils.DateTimeToString(maxDate)));

                                                if (dtWorkResumeRows.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dateToDeduct, maxDate, extraHoursToAdd, aprovedExtraHours);
                                                }
                                                else
                                                {
                                                    dtWorkResumeRows[0]["toDelete"] = 0;
                                                }

                                                totalMinutes = 0;
                                                break;
                                            }
                                        }
                                        else if (Utils.IsExitMovement(auxNextMovimentType, false))
                                        {
                                            var totalMinutesToAdd = (int)(auxNextDate - dateToDeduct).TotalMinutes;

                                            if (totalMinutes >= totalMinutesToAdd)
                                            {
                                                var extraHoursToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutesToAdd);
                                                var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dateToDeduct), Utils.DateTimeToString(auxNextDate)));

                                                if (dtWorkResumeRows.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dateToDeduct, auxNextDate, extraHoursToAdd, aprovedExtraHours);
                                                }
                                                else
                                                {
                                                    dtWorkResumeRows[0]["toDelete"] = 0;
                                                }

                                                totalMinutes -= totalMinutesToAdd;
                                            }
                                            else
                                            {
                                                var maxDate = dateToDeduct.AddMinutes(totalMinutes);
                                                var extraHoursToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutes);
                                                var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dateToDeduct), Utils.DateTimeToString(maxDate)));

                                                if (dtWorkResumeRows.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dateToDeduct, maxDate, extraHoursToAdd, aprovedExtraHours);
                                                }
                                                else
                                                {
                                                    dtWorkResumeRows[0]["toDelete"] = 0;
                                                }

                                                totalMinutes = 0;
                                                break;
                                            }

                                            i++;
                                        }
                                    }
                                }
                                else if (movimentType == "15fdeb65-f005-4af2-bce3-b65007b2044a" || movimentType == "537680e4-965b-4464-a75d-9571fca36bb5")
                                {
                                    if (i > 0 && (dateToDeduct > stopExitFrame || (dateToDeduct > exitFrame && !_logic.Parameters.ExtraHoursDiscountTolerancePeriod)))
                                    {
                                        var dateAfter = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            dateAfter = dateAfter.AddSeconds(-dateAfter.Second);
                                            dateAfter = dateAfter.AddMilliseconds(-dateAfter.Millisecond);
                                        }

                                        var dateAfterMovType = todayMoviments.Rows[i - 1]["movimentType"].ToString();

                                        // When the previous movement is before exitFrame and this
                                        // is the last movement, the whole remaining pool is placed
                                        // as an interval ending at the exit. Example: 30 minutes
                                        // left and an exit at 18:45 give 18:15 to 18:45.
                                        if (dateAfter < exitFrame)
                                        {
                                            if (isLasMOviment)
                                            {
                                                DateTime auxOldDateTmp = dateToDeduct.AddMinutes(-totalMinutes);
                                                var totalMinutesToAdd = (int)(dateToDeduct - auxOldDateTmp).TotalMinutes;

                                                if (totalMinutes >= totalMinutesToAdd)
                                                {
                                                    var extraHoursToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutesToAdd);
                                                    var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(auxOldDateTmp), Utils.DateTimeToString(dateToDeduct)));

                                                    if (dtWorkResumeRows.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, auxOldDateTmp, dateToDeduct, extraHoursToAdd, aprovedExtraHours);
                                                    }
                                                    else
                                                    {
                                                        dtWorkResumeRows[0]["toDelete"] = 0;
                                                    }

                                                    totalMinutes -= totalMinutesToAdd;
                                                    break;
                                                }

                                                var auxDateTmp = dateToDeduct.AddMinutes(-totalMinutes);
                                                var extratotalMinutesToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutes);
                                                var auxDtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(auxDateTmp), Utils.DateTimeToString(dateToDeduct)));

                                                if (auxDtWorkResumeRows.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, auxDateTmp, dateToDeduct, extratotalMinutesToAdd, aprovedExtraHours);
                                                }
                                                else
                                                {
                                                    auxDtWorkResumeRows[0]["toDelete"] = 0;
                                                }

                                                totalMinutes = 0;
                                                break;
                                            }
                                            else
                                            {
                                                // For a late exit that is not the last movement, the
                                                // interval runs from exitFrame to the exit. When the
                                                // pool is smaller, only the pool's minutes ending at
                                                // the exit are placed and the walk stops.
                                                var totalMinutesToAdd = (int)(dateToDeduct - exitFrame).TotalMinutes;

                                                if (totalMinutes >= totalMinutesToAdd)
                                                {
                                                    var extraHoursToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutesToAdd);
                                                    var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(exitFrame), Utils.DateTimeToString(dateToDeduct)));

                                                    if (dtWorkResumeRows.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, exitFrame, dateToDeduct, extraHoursToAdd, aprovedExtraHours);
                                                    }
                                                    else
                                                    {
                                                        dtWorkResumeRows[0]["toDelete"] = 0;
                                                    }

                                                    totalMinutes -= totalMinutesToAdd;
                                                }
                                                else
                                                {
                                                    var maxDate = dateToDeduct.AddMinutes(-totalMinutes);
                                                    var extraHoursToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutes);
                                                    var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(maxDate), Utils.DateTimeToString(dateToDeduct)));

                                                    if (dtWorkResumeRows.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, maxDate, dateToDeduct, extraHoursToAdd, aprovedExtraHours);
                                                    }
                                                    else
                                                    {
                                                        dtWorkResumeRows[0]["toDelete"] = 0;
                                                    }

                                                    totalMinutes = 0;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When the previous movement is an entry after
                                            // exitFrame, the stretch from that entry to this exit
                                            // is one interval, cut to the pool's size when needed.
                                            // The loop index is advanced past the next row
                                            // afterwards.
                                            if (Utils.IsEntryMovement(dateAfterMovType, false))
                                            {
                                                var totalMinutesToAdd = (int)(dateToDeduct - dateAfter).TotalMinutes;

                                                if (totalMinutes >= totalMinutesToAdd)
                                                {
                                                    var extratotalMinutesToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutesToAdd);
                                                    var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dateAfter), Utils.DateTimeToString(dateToDeduct)));

                                                    if (dtWorkResumeRows.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dateAfter, dateToDeduct, extratotalMinutesToAdd, aprovedExtraHours);
                                                    }
                                                    else
                                                    {
                                                        dtWorkResumeRows[0]["toDelete"] = 0;
                                                    }

                                                    totalMinutes -= totalMinutesToAdd;
                                                }
                                                else
                                                {
                                                    var maxDate = dateToDeduct.AddMinutes(-totalMinutes);
                                                    var extratotalMinutesToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutes);
                                                    var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(maxDate), Utils.DateTimeToString(dateToDeduct)));

                                                    if (dtWorkResumeRows.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, maxDate, dateToDeduct, extratotalMinutesToAdd, aprovedExtraHours);
                                                    }
                                                    else
                                                    {
                                                        dtWorkResumeRows[0]["toDelete"] = 0;
                                                    }

                                                    totalMinutes = 0;
                                                    break;
                                                }

                                                i++;
                                            }
                                        }
                                    }
                                }
                                else if (movimentType == "0570cc01-35b1-4060-a64b-dc047fcb5276" && removeBreakHour == false && i + 1 < todayMoviments.Rows.Count)
                                {
                                    Breaks correctBreak = null;
                                    int minDifferenceBreak = int.MaxValue;

                                    //get closest break
                                    if (todaySchedule.BreaksList.Count == 1)
                                    {
                                        correctBreak = (Breaks)todaySchedule.BreaksList[0];
                                    }
                                    else
                                    {
                                        for (int j = 0; j < todaySchedule.BreaksList.Count; j++)
                                        {
                                            var breakTmp = (Breaks)todaySchedule.BreaksList[j];
                                            var entryHour = new DateTime(date.Year, date.Month, date.Day, breakTmp.EntryHour.Hour, breakTmp.EntryHour.Minute, breakTmp.EntryHour.Second);
                                            var exitHour = new DateTime(date.Year, date.Month, date.Day, breakTmp.ExitHour.Hour, breakTmp.ExitHour.Minute, breakTmp.ExitHour.Second);

                                            if (dateToDeduct >= entryHour && dateToDeduct <= exitHour)
                                            {
                                                correctBreak = breakTmp;
                                                break;
                                            }

                                            var differenceTotalMin = (int)(entryHour - dateToDeduct).TotalMinutes;

                                            if (differenceTotalMin < 0)
                                            {
                                                differenceTotalMin = differenceTotalMin * -1;
                                            }

                                            if (differenceTotalMin < minDifferenceBreak && differenceTotalMin < 60)
                                            {
                                                minDifferenceBreak = differenceTotalMin;
                                                correctBreak = breakTmp;
                                            }
                                        }
                                    }

                                    if (correctBreak != null)
                                    {
                                        var auxNextDate = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            auxNextDate = auxNextDate.AddSeconds(-auxNextDate.Second);
                                            auxNextDate = auxNextDate.AddMilliseconds(-auxNextDate.Millisecond);
                                        }

                                        var breakTotalSpentMinutes = auxNextDate - dateToDeduct;
                                        var durationTotalMinutes = new TimeSpan(correctBreak.Duration.Hour, correctBreak.Duration.Minute, correctBreak.Duration.Second);

                                        // Only a break taken longer than its Duration is examined.
                                        // Leaving after the break's EntryHour places the minutes
                                        // between the EntryHour and leaving. Returning before its
                                        // ExitHour places the minutes between the return and the
                                        // ExitHour. Each is cut to what is left in the pool.
                                        if (breakTotalSpentMinutes > durationTotalMinutes)
                                        {
                                            var entryHour = new DateTime(date.Year, date.Month, date.Day, correctBreak.EntryHour.Hour, correctBreak.EntryHour.Minute, correctBreak.EntryHour.Second);
                                            var exitHour = new DateTime(date.Year, date.Month, date.Day, correctBreak.ExitHour.Hour, correctBreak.ExitHour.Minute, correctBreak.ExitHour.Second);

                                            if (dateToDeduct > entryHour)
                                            {
                                                var totalMinutesToAdd = (int)(dateToDeduct - entryHour).TotalMinutes;

                                                if (totalMinutes >= totalMinutesToAdd)
                                                {
                                                    var extratotalMinutesToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutesToAdd);
                                                    var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(entryHour), Utils.DateTimeToString(dateToDeduct)));

                                                    if (dtWorkResumeRows.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, entryHour, dateToDeduct, extratotalMinutesToAdd, aprovedExtraHours);
                                                    }
                                                    else
                                                    {
                                                        dtWorkResumeRows[0]["toDelete"] = 0;
                                                    }

                                                    totalMinutes -= totalMinutesToAdd;
                                                }
                                                else
                                                {
                                                    var maxDate = dateToDeduct.AddMinutes(-totalMinutes);
                                                    var extratotalMinutesToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutes);
                                                    var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(maxDate), Utils.DateTimeToString(dateToDeduct)));

                                                    if (dtWorkResumeRows.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, maxDate, dateToDeduct, extratotalMinutesToAdd, aprovedExtraHours);
                                                    }
                                                    else
                                                    {
                                                        dtWorkResumeRows[0]["toDelete"] = 0;
                                                    }

                                                    totalMinutes = 0;
                                                    break;
                                                }
                                            }

                                            if (auxNextDate < exitHour)
                                            {
                                                var totalMinutesToAdd = (int)(exitHour - auxNextDate).TotalMinutes;

                                                if (totalMinutes >= totalMinutesToAdd)
                                                {
                                                    var extratotalMinutesToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutesToAdd);
                                                    var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(auxNextDate), Utils.DateTimeToString(exitHour)));

                                                    if (dtWorkResumeRows.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, auxNextDate, exitHour, extratotalMinutesToAdd, aprovedExtraHours);
                                                    }
                                                    else
                                                    {
                                                        dtWorkResumeRows[0]["toDelete"] = 0;
                                                    }

                                                    totalMinutes -= totalMinutesToAdd;
                                                }
                                                else
                                                {
                                                    var maxDate = auxNextDate.AddMinutes(totalMinutes);
                                                    var extratotalMinutesToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutes);
                                                    var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(auxNextDate), Utils.DateTimeToString(maxDate)));

                                                    if (dtWorkResumeRows.Length == 0)
                                                    {
                                                        _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, auxNextDate, maxDate, extratotalMinutesToAdd, aprovedExtraHours);
                                                    }
                                                    else
                                                    {
                                                        dtWorkResumeRows[0]["toDelete"] = 0;
                                                    }

                                                    totalMinutes = 0;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // The return row is always skipped here, whether or not a
                                    // break matched.
                                    i++;
                                }

                                // Once the pool is used up, the walk ends.
                                if (totalMinutes <= 0)
                                {
                                    break;
                                }
                            }

                            // Minutes still left are placed as one interval ending at the last
                            // movement. Example: 20 minutes left and a last movement at 19:00 give
                            // 18:40 to 19:00.
                            if (totalMinutes > 0)
                            {
                                var newExtraHoursToAdd = lastMoviment.AddMinutes(-totalMinutes);
                                var extraHoursToAdd = new DateTime(1800, 1, 1).AddMinutes(totalMinutes);
                                var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(newExtraHoursToAdd), Utils.DateTimeToString(lastMoviment)));

                                if (dtWorkResumeRows.Length == 0)
                                {
                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, newExtraHoursToAdd, lastMoviment, extraHoursToAdd, aprovedExtraHours);
                                }
                                else
                                {
                                    dtWorkResumeRows[0]["toDelete"] = 0;
                                }
                            }
                        }

                        // Details not matched by any interval in this pass are removed, so a
                        // recalculation leaves only the intervals it produced.
                        foreach (DataRow dtdelete in dtWorkResumeExtraHoursDetails.Rows)
                        {
                            if (dtdelete["toDelete"].ToString() == "1")
                            {
                                _logic.DbMethods.DeleteWorkResumeExtraHoursById(dtdelete["idWorkResumeExtraHours"].ToString());
                            }
                        }
                    }
                    else
                    {
                        // On holidays and the 0c4ee874 id, each entry followed by an exit is one
                        // interval, used in time order until the pool runs out. The last interval
                        // is cut to the pool's size. Example: pairs 10:00 to 12:00 and 13:00 to
                        // 15:00 with 150 minutes give 10:00 to 12:00 and then 13:00 to 13:30.
                        if (todayMoviments != null)
                        {
                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                var dateToDeduct = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                {
                                    dateToDeduct = dateToDeduct.AddSeconds(-dateToDeduct.Second);
                                    dateToDeduct = dateToDeduct.AddMilliseconds(-dateToDeduct.Millisecond);
                                }

                                if (Utils.IsEntryMovement(todayMoviments.Rows[i]["movimentType"].ToString(), false))
                                {
                                    if ((i + 1) < todayMoviments.Rows.Count)
                                    {
                                        var nextDate = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);

                                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                                        {
                                            nextDate = nextDate.AddSeconds(-nextDate.Second);
                                            nextDate = nextDate.AddMilliseconds(-nextDate.Millisecond);
                                        }

                                        if (Utils.IsExitMovement(todayMoviments.Rows[i + 1]["movimentType"].ToString(), false))
                                        {
                                            var totalMinutesToAdd = (int)(nextDate - dateToDeduct).TotalMinutes;

                                            if (totalMinutes >= totalMinutesToAdd)
                                            {
                                                var extratotalMinutesToAdd2 = new DateTime(1800, 1, 1).AddMinutes(totalMinutesToAdd);
                                                var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dateToDeduct), Utils.DateTimeToString(nextDate)));

                                                if (dtWorkResumeRows.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dateToDeduct, nextDate, extratotalMinutesToAdd2, aprovedExtraHours);
                                                }
                                                else
                                                {
                                                    dtWorkResumeRows[0]["toDelete"] = 0;
                                                }

                                                totalMinutes -= totalMinutesToAdd;
                                            }
                                            else
                                            {
                                                var maxDate = dateToDeduct.AddMinutes(totalMinutes);
                                                var extratotalMinutesToAdd2 = new DateTime(1800, 1, 1).AddMinutes(totalMinutes);
                                                var dtWorkResumeRows = dtWorkResumeExtraHoursDetails.Select(string.Format("extraStart = '{0}' AND extraEnd = '{1}' ", Utils.DateTimeToString(dateToDeduct), Utils.DateTimeToString(maxDate)));

                                                if (dtWorkResumeRows.Length == 0)
                                                {
                                                    _logic.DbMethods.AddWorkResumeExtraHours(idWorkResume, dateToDeduct, maxDate, extratotalMinutesToAdd2, aprovedExtraHours);
                                                    break;
                                                }
                                                
                                                dtWorkResumeRows[0]["toDelete"] = 0;
                                                break;
                                            }

                                            i++;
                                        }
                                    }
                                }

                                if (totalMinutes <= 0)
                                {
                                    break;
                                }
                            }
                        }

                        foreach (DataRow dtdelete in dtWorkResumeExtraHoursDetails.Rows)
                        {
                            if (dtdelete["toDelete"].ToString() == "1")
                            {
                                _logic.DbMethods.DeleteWorkResumeExtraHoursById(dtdelete["idWorkResumeExtraHours"].ToString());
                            }
                        }
                    }
                }
                else
                {
                    // With no extra minutes, any detail rows for this summary are removed
                    // together.
                    if (dtWorkResumeExtraHoursDetails.Rows.Count > 0)
                    {
                        _logic.DbMethods.DeleteWorkResumeExtraHours(idWorkResume);
                    }
                }
            }

            // Only an insert that returned an id other than "-1", or an update or delete that
            // returned 0, counts as success.
            if (result == 0)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
