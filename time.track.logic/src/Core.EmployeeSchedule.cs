/*
 * Works out which schedule applies to an employee on a given day, and turns time the employee
 * still owes into absence intervals. HasEmployeeSchedule chooses, in order, a schedule change, the
 * normal schedule or a row built from school schedule scales. Every table it returns with true has
 * passed through AddColumnsStartAndEndOfDay, which writes the working-day window into startOfDay
 * and endOfDay. GetCorrectScheduleDay reads those columns to find whether the given day's, the
 * next day's or the previous day's schedule contains a movement time. addFaultToAbsences takes one
 * schedule table and the day's movements and offers each gap to CheckIfCanAddAbsence, passing the
 * same added-absences table and running total by ref on every call.
 */
using System;
using System.Linq;

using time.track.utils;
using System.Data;

using log4net;


namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Splits the time to register into intervals and passes each one to CheckIfCanAddAbsence
        /// with the same fixed id string. When full is true, the whole scheduled span (or the
        /// startDay..endDay window for isento rows) is measured with CalculateAbsenceTime.
        /// Otherwise ts is spent on gaps found in earlier absences or in the movements, and each
        /// value returned shrinks newTotalTime. Whatever remains goes before exitHour or after the
        /// last movement. startDay and endDay must be the working-day window that
        /// AddColumnsStartAndEndOfDay wrote for this schedule.
        /// </summary>
        public void addFaultToAbsences(string idEmployee, DateTime date, bool full, TimeSpan ts, DateTime startDay, DateTime endDay, DataTable todayMoviments, DataTable dtSchedule, Schedules todaySchedule, DataTable dtAbsencessAdded, TimeSpan tsTotalAbsences)
        {
            // Stays zero when dtSchedule is null or has no rows, so the check near the end returns
            // before any absence is offered.
            TimeSpan newTotalTime = new TimeSpan(0, 0, 0);
            DateTime startAbsenceFault = date;
            DateTime endAbsenceFault = date;
            Boolean employeeIsento = false;
            bool isTodayScheduleStartDayBefore = false;
            // Only row 0 of the schedule is read; every step that depends on the schedule sits
            // inside this block.
            if (dtSchedule != null && dtSchedule.Rows.Count > 0)
            {
                isTodayScheduleStartDayBefore = Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);
                employeeIsento = Convert.ToBoolean(dtSchedule.Rows[0]["isento"]);
                DateTime todayScheduleEntryHour = Convert.ToDateTime(dtSchedule.Rows[0]["entryHour"]);
                // Only the time of day of the stored entryHour is kept, with seconds dropped, and
                // it is placed on date: stored 08:30:15 on day D becomes D 08:30:00. exitHour is
                // rebuilt the same way on the next line.
                todayScheduleEntryHour = new DateTime(date.Year, date.Month, date.Day, todayScheduleEntryHour.Hour, todayScheduleEntryHour.Minute, 0);
                DateTime todayScheduleExitHour = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);
                todayScheduleExitHour = new DateTime(date.Year, date.Month, date.Day, todayScheduleExitHour.Hour, todayScheduleExitHour.Minute, 0);
                // Overnight schedules: entry 22:00 and exit 06:00, both on D, give exit before
                // entry, so exit moves to D+1 06:00 and the span stays eight hours.
                if (todayScheduleEntryHour > todayScheduleExitHour)
                {
                    todayScheduleExitHour = todayScheduleExitHour.AddDays(1);
                }
                // Moves the pair into the startDay..endDay window. With a window of D 06:00 to D+1
                // 05:59:59 and an entry at D 02:00, both ends move one day forward. The next check
                // moves them back a day when entry lies past the window.
                if (todayScheduleEntryHour < startDay)
                {
                    todayScheduleEntryHour = todayScheduleEntryHour.AddDays(1);
                    todayScheduleExitHour = todayScheduleExitHour.AddDays(1);
                }
                if (todayScheduleEntryHour > endDay)
                {
                    todayScheduleEntryHour = todayScheduleEntryHour.AddDays(-1);
                    todayScheduleExitHour = todayScheduleExitHour.AddDays(-1);
                }

                // Full-day case: the whole period is owed, so the interval is the full schedule or
                // window, and ts is not used.
                if (full)
                {
                    // isento rows use the whole working-day window, because no fixed entry and
                    // exit hour bounds them; other rows use the scheduled entry and exit hours.
                    if (employeeIsento)
                    {
                        startAbsenceFault = startDay;
                        endAbsenceFault = endDay;
                    }
                    else
                    {
                        startAbsenceFault = todayScheduleEntryHour;
                        endAbsenceFault = todayScheduleExitHour;
                    }

                    // A value whose year is below 2010 keeps only its time of day and is rebuilt
                    // on date. The rebuild can undo the overnight and window shifts, so the same
                    // corrections follow for this interval.
                    if (startAbsenceFault.Year < 2010)
                    {
                        startAbsenceFault = new DateTime(date.Year, date.Month, date.Day, startAbsenceFault.Hour, startAbsenceFault.Minute, startAbsenceFault.Second);
                    }

                    if (endAbsenceFault.Year < 2010)
                    {
                        endAbsenceFault = new DateTime(date.Year, date.Month, date.Day, endAbsenceFault.Hour, endAbsenceFault.Minute, endAbsenceFault.Second);
                    }
                    if (endAbsenceFault < startAbsenceFault)
                    {
                        endAbsenceFault = endAbsenceFault.AddDays(1);
                    }

                    if (startAbsenceFault < startDay)
                    {
                        startAbsenceFault = startAbsenceFault.AddDays(1);
                        endAbsenceFault = endAbsenceFault.AddDays(1);
                    }
                    if (startAbsenceFault > endDay)
                    {
                        startAbsenceFault = startAbsenceFault.AddDays(-1);
                        endAbsenceFault = endAbsenceFault.AddDays(-1);
                    }


                    // The interval and a zero-minute value go to CalculateAbsenceTime. Its result
                    // becomes newTotalTime, which both sets the length of the final absence and
                    // drives the early return when it is under one minute.
                    newTotalTime = CalculateAbsenceTime(dtSchedule, date.Date, startAbsenceFault,
                        endAbsenceFault, TimeSpan.FromMinutes(0));

                    // For isento rows the window spans a whole day, so the end is pulled back to
                    // start plus the computed time; that keeps the stored end consistent with the
                    // length that is passed on.
                    if (employeeIsento)
                    {
                        endAbsenceFault = startAbsenceFault.Add(newTotalTime);
                    }
                    
                }
                else
                {
                    // Partial case: ts is the time still owed. newTotalTime is the part not yet
                    // placed and goes down each time a gap is accepted.
                    newTotalTime = ts;
                    // With no movements, a non-isento row first fills the space between scheduled
                    // entry and the absences already on file. An isento row puts the whole amount
                    // at the start of the window.
                    if (todayMoviments.Rows.Count == 0)
                    {
                        if (employeeIsento)
                        {
                            startAbsenceFault = startDay;
                            endAbsenceFault = startAbsenceFault.AddMinutes(ts.TotalMinutes);
                        }
                        else
                        {
                            // Absences already stored in the window are read so the owed time can
                            // be laid against them, not on top of them.
                            DataTable dtAbsences = _logic.DbMethods.GetEmployeeDatePeriodAbsences(idEmployee, startDay, endDay);
                            if (dtAbsences != null && dtAbsences.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtAbsences.Rows)
                                {
                                    DateTime absenceStartDate = Convert.ToDateTime(dr["startDate"]);
                                    // Only absences that start after the scheduled entry leave a
                                    // gap. The end is set one minute before the absence and capped
                                    // so the gap never exceeds what is owed. Example: entry 09:00,
                                    // absence at 10:00, 30 minutes owed gives 09:59, then it is
                                    // capped to 09:30.
                                    if (absenceStartDate > todayScheduleEntryHour)
                                    {
                                        absenceStartDate = absenceStartDate.AddMinutes(-1);
                                        if (absenceStartDate - todayScheduleEntryHour > newTotalTime)
                                        {
                                            absenceStartDate = todayScheduleEntryHour.Add(newTotalTime);
                                        }

                                        // The value CheckIfCanAddAbsence returns is subtracted
                                        // from what is still owed. The ref table and total let
                                        // later calls in this method, and the caller, see what
                                        // earlier calls changed.
                                        newTotalTime = newTotalTime.Add(-CheckIfCanAddAbsence(idEmployee, todayScheduleEntryHour, absenceStartDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                        // Once nothing is owed, the remaining absences are skipped
                                        // and the check below returns without a final interval.
                                        if (newTotalTime.TotalMinutes <= 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (newTotalTime.TotalMinutes > 0)
                                {
                                    // The raw exitHour from the row is used here. Only its time of
                                    // day matters, because the non-isento path rebuilds both ends
                                    // on date before the final call. Example: exit 18:00 with 45
                                    // minutes left gives 17:15 to 18:00.
                                    endAbsenceFault = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);
                                    startAbsenceFault = endAbsenceFault.AddMinutes(-newTotalTime.TotalMinutes);
                                }
                                else
                                {
                                    // Everything was already placed against existing absences, so
                                    // nothing more is offered.
                                    return;
                                }
                            }
                            else
                            {
                                // No absences on file: the whole of ts ends at the scheduled exit.
                                // Exit 18:00 and ts of 90 minutes give 16:30 to 18:00.
                                endAbsenceFault = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);
                                startAbsenceFault = endAbsenceFault.AddMinutes(-ts.TotalMinutes);
                            }
                            
                        }
                    }
                    else
                    {
                        // isento rows ignore the movements and place the owed time from the start
                        // of the working-day window.
                        if (employeeIsento)
                        {
                            startAbsenceFault = startDay;
                            endAbsenceFault = startAbsenceFault.AddMinutes(ts.TotalMinutes);
                        }
                        else
                        {
                            // Walks the movements in the order the table holds them. Entries can
                            // expose a late start or an overlong break, and exits can expose an
                            // early leave. Each gap found is offered until nothing is owed.
                            for (int j = 0; j < todayMoviments.Rows.Count; j++)
                            {
                                DateTime mvDate = Convert.ToDateTime(todayMoviments.Rows[j]["date"]);
                                // When the parameter is set, seconds and milliseconds are removed:
                                // 09:12:47.300 becomes 09:12:00. The same truncation is applied to
                                // the previous movement further down so both ends compare alike.
                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                {
                                    mvDate = mvDate.AddSeconds(-mvDate.Second).AddMilliseconds(-mvDate.Millisecond);
                                }
                                string mvType = todayMoviments.Rows[j]["movimentType"].ToString();
                                // An entry movement is handled one way when it is the first row
                                // and another way when it follows earlier movements.
                                if (Utils.IsEntryMovement(mvType, false))
                                {
                                    // A first entry after the scheduled entry hour is a late
                                    // start. Entry 09:00, movement 09:20 and 60 minutes owed offer
                                    // 09:00 to 09:20. If the first row is an exit, it is handled
                                    // in the exit branch instead.
                                    if (j == 0)
                                    {
                                        if (mvDate > todayScheduleEntryHour)
                                        {
                                            if (mvDate - todayScheduleEntryHour > newTotalTime)
                                            {
                                                mvDate = todayScheduleEntryHour.Add(newTotalTime);
                                            }
                                            newTotalTime = newTotalTime.Add(-CheckIfCanAddAbsence(idEmployee, todayScheduleEntryHour, mvDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                            if (newTotalTime.TotalMinutes <= 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Verificar se é um regresso de uma BREAKS IN
                                        for (int k = 0; k < todaySchedule.BreaksList.Count; k++)
                                        {

                                            // Each break's ExitHour is placed on the movement's
                                            // day and shifted into the window. An entry later than
                                            // that time offers the gap from break start to the
                                            // entry. Every break is compared in turn, so one entry
                                            // can be measured against more than one break.
                                            Breaks b = (Breaks)todaySchedule.BreaksList[k];
                                            DateTime startBreak = new DateTime(mvDate.Year, mvDate.Month, mvDate.Day, b.ExitHour.Hour, b.ExitHour.Minute, 0);
                                            if (startBreak < startDay)
                                            {
                                                startBreak = startBreak.AddDays(1);
                                            }
                                            if (startBreak > endDay)
                                            {
                                                startBreak = startBreak.AddDays(-1);
                                            }
                                            if (mvDate > startBreak)
                                            {
                                                // The gap is capped to what is owed. Break at 13:00,
                                                // entry at 13:45 and 30 minutes owed offer 13:00 to
                                                // 13:30.
                                                if (mvDate - startBreak > newTotalTime)
                                                {
                                                    mvDate = startBreak.Add(newTotalTime);
                                                }
                                                newTotalTime = newTotalTime.Add(-CheckIfCanAddAbsence(idEmployee, startBreak, mvDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                                if (newTotalTime.TotalMinutes <= 0)
                                                {
                                                    // This break only ends the loop over breaks; the
                                                    // check after the movement also ends the loop over
                                                    // movements.
                                                    break;
                                                }
                                            }

                                            //Verificar se era um regresso de uma BREAKS IV
                                            if (j > 0 && todayMoviments.Rows[j - 1]["movimentType"].ToString() == "0570cc01-35b1-4060-a64b-dc047fcb5276")
                                            {
                                                // When the previous movement has the fixed type id,
                                                // any time away beyond the break Duration is
                                                // offered, ending at this entry. Previous 12:00,
                                                // entry 13:20 and Duration 01:00 give 20 minutes
                                                // extra, so 13:00 to 13:20 is offered.
                                                DateTime prevDate = Convert.ToDateTime(todayMoviments.Rows[j - 1]["date"]);
                                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                                {
                                                    prevDate = prevDate.AddSeconds(-prevDate.Second).AddMilliseconds(-prevDate.Millisecond);
                                                }
                                                TimeSpan betweenDates = mvDate - prevDate;
                                                // Only the hour, minute and second of the stored
                                                // Duration are used to build the allowed length.
                                                TimeSpan br = new TimeSpan(b.Duration.Hour, b.Duration.Minute, b.Duration.Second);
                                                if (betweenDates > br)
                                                {
                                                    TimeSpan diferenceBetweenDates = betweenDates - br;
                                                    if (diferenceBetweenDates > newTotalTime)
                                                    {
                                                        diferenceBetweenDates = newTotalTime;
                                                    }
                                                    // The start is counted back from the entry by the
                                                    // excess, then clamped again so the interval never
                                                    // holds more than what is owed.
                                                    DateTime minDate = mvDate.AddMinutes(-diferenceBetweenDates.TotalMinutes);
                                                    if (mvDate - minDate > newTotalTime)
                                                    {
                                                        minDate = mvDate.Add(-newTotalTime);
                                                    }
                                                    newTotalTime = newTotalTime.Add(-CheckIfCanAddAbsence(idEmployee, minDate, mvDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                                    if (newTotalTime.TotalMinutes <= 0)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                else if (Utils.IsExitMovement(mvType, false))
                                {
                                    // The last movement being an exit points to an early leave.
                                    // Time up to a coming break return, and then up to the
                                    // scheduled exit, is offered.
                                    if (j == todayMoviments.Rows.Count - 1)
                                    {
                                        //Verificar se saída de BREAKS IN
                                        for (int k = 0; k < todaySchedule.BreaksList.Count; k++)
                                        {

                                            Breaks b = (Breaks)todaySchedule.BreaksList[k];
                                            // The break's EntryHour (its return time) is placed on
                                            // the exit's day and shifted into the window. An exit
                                            // before it offers exit to return, capped to what is
                                            // owed. Exit 11:00, return 13:00 and 60 minutes owed
                                            // offer 11:00 to 12:00.
                                            DateTime regressBreakDate = new DateTime(mvDate.Year, mvDate.Month, mvDate.Day, b.EntryHour.Hour, b.EntryHour.Minute, 0);
                                            if (regressBreakDate < startDay)
                                            {
                                                regressBreakDate = regressBreakDate.AddDays(1);
                                            }
                                            if (regressBreakDate > endDay)
                                            {
                                                regressBreakDate = regressBreakDate.AddDays(-1);
                                            }
                                            if (mvDate < regressBreakDate)
                                            {
                                                if (regressBreakDate - mvDate > newTotalTime)
                                                {
                                                    regressBreakDate = mvDate.Add(newTotalTime);
                                                }
                                                newTotalTime = newTotalTime.Add(-CheckIfCanAddAbsence(idEmployee, mvDate, regressBreakDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                                // The reference point moves past the break by
                                                // TsDuration, so the scheduled-exit check below does
                                                // not count the break time again.
                                                mvDate = regressBreakDate.Add(b.TsDuration);
                                                if (newTotalTime.TotalMinutes <= 0)
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        //Verifica se ainda que vir a tempo para este dia, de acordo com o horário
                                        if (mvDate < todayScheduleExitHour)
                                        {
                                            // Any time left between the exit, or the point after a
                                            // break, and the scheduled exit is offered. Here the
                                            // start moves instead of the end: exit 17:00,
                                            // scheduled exit 18:00 and 30 minutes owed give 17:30
                                            // to 18:00.
                                            if (todayScheduleExitHour - mvDate > newTotalTime)
                                            {
                                                mvDate = todayScheduleExitHour.Add(-newTotalTime);
                                            }
                                            newTotalTime = newTotalTime.Add(-CheckIfCanAddAbsence(idEmployee, mvDate, todayScheduleExitHour, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                            if (newTotalTime.TotalMinutes <= 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Verificar se saída de BREAKS IN
                                        for (int k = 0; k < todaySchedule.BreaksList.Count; k++)
                                        {

                                            // An exit that is not the last movement only offers
                                            // the gap up to a following break return. The
                                            // scheduled-exit check is skipped because later
                                            // movements show the employee came back.
                                            Breaks b = (Breaks)todaySchedule.BreaksList[k];
                                            DateTime regressBreakDate = new DateTime(mvDate.Year, mvDate.Month, mvDate.Day, b.EntryHour.Hour, b.EntryHour.Minute, 0);
                                            if (regressBreakDate < startDay)
                                            {
                                                regressBreakDate = regressBreakDate.AddDays(1);
                                            }
                                            if (regressBreakDate > endDay)
                                            {
                                                regressBreakDate = regressBreakDate.AddDays(-1);
                                            }
                                            if (mvDate < regressBreakDate)
                                            {
                                                if (regressBreakDate - mvDate > newTotalTime)
                                                {
                                                    regressBreakDate = mvDate.Add(newTotalTime);
                                                }
                                                newTotalTime = newTotalTime.Add(-CheckIfCanAddAbsence(idEmployee, mvDate, regressBreakDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                                if (newTotalTime.TotalMinutes <= 0)
                                                {
                                                    break;
                                                }
                                            }

                                        }
                                    }
                                }
                                // Ends the walk over movements as soon as nothing is owed,
                                // including after a break-loop exit.
                                if (newTotalTime.TotalMinutes <= 0)
                                {
                                    break;
                                }
                            }
                            if (newTotalTime.TotalMinutes > 0)
                            {
                                // Whatever was not placed starts one second after the raw,
                                // untruncated date of the last movement: last 17:00:00 with 15
                                // minutes left gives 17:00:01 to 17:15:01.
                                startAbsenceFault = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]).AddSeconds(1);
                                endAbsenceFault = startAbsenceFault.AddMinutes(newTotalTime.TotalMinutes);
                            }
                            else
                            {
                                // All the owed time was placed against movements, so no remaining
                                // interval is offered.
                                return;
                            }
                        }
                    }
                }
            }
            // Both ends are rebuilt on date, keeping hour, minute and second. isento values are
            // kept as computed, because they come from startDay and can fall on the previous
            // calendar day.
            DateTime startAbsenceFaultl = new DateTime(date.Year, date.Month, date.Day, startAbsenceFault.Hour, startAbsenceFault.Minute, startAbsenceFault.Second);
            DateTime endAbsenceFaultl = new DateTime(date.Year, date.Month, date.Day, endAbsenceFault.Hour, endAbsenceFault.Minute, endAbsenceFault.Second);
            if (employeeIsento)
            {
                startAbsenceFaultl = startAbsenceFault;
                endAbsenceFaultl = endAbsenceFault;
            }
            // A start before the window moves forward one day. Rebuilding on date can place a
            // late-night time of an early-starting window on the wrong day.
            if (startAbsenceFaultl < startDay)
            {
                startAbsenceFaultl = startAbsenceFaultl.AddDays(1);
            }
            if (endAbsenceFaultl < startDay)
            {
                endAbsenceFaultl = endAbsenceFaultl.AddDays(1);
            }
            if (endAbsenceFaultl < startAbsenceFaultl)
            {
                endAbsenceFaultl = endAbsenceFaultl.AddDays(1);
            }

            // Returns when the span has no whole minutes, which is also the case with no schedule
            // rows. A span of exactly one day also has zero Hours and Minutes and returns here.
            if (newTotalTime.Hours == 0 && newTotalTime.Minutes == 0)
            {
                return;
            }

            // With a window that begins the day before, a start pushed past endDay by the shift
            // above moves back one day so it lies inside the window again.
            if (isTodayScheduleStartDayBefore)
            {
                if (startAbsenceFaultl > endDay)
                {
                    startAbsenceFaultl = startAbsenceFaultl.AddDays(-1);
                }
            }

            // The final interval runs from the corrected start for exactly newTotalTime, and the
            // return value is not used here.
            CheckIfCanAddAbsence(idEmployee, startAbsenceFaultl, startAbsenceFaultl.Add(newTotalTime), "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, todaySchedule, ref dtAbsencessAdded, ref tsTotalAbsences) ;
        }

        /// <summary>
        /// Adds startOfDay and endOfDay to the given table and fills them for row 0, then returns
        /// the same instance. Adding the columns to a table that already has them throws a
        /// duplicate-name error, so the callers in this file pass a fresh copy or a freshly built
        /// table. A null or empty table is returned unchanged.
        /// </summary>
        public DataTable AddColumnsStartAndEndOfDay(DataTable dtSchedule, DateTime date)
        {
            if (dtSchedule != null && dtSchedule.Rows.Count > 0)
            {
                dtSchedule.Columns.Add("startOfDay", typeof(DateTime));
                dtSchedule.Columns.Add("endOfDay", typeof(DateTime));
                // Default window is midnight to 23:59:59 of date, and it is used as-is for the
                // fixed schedule id checked next.
                DateTime startDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);//Meia noite
                if (dtSchedule.Rows[0]["idSchedules"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                {
                    DateTime hourToChangeDay = Convert.ToDateTime(dtSchedule.Rows[0]["hourToChangeDay"]);
                    bool todayScheduleStartDayBefore = Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);
                    // The window starts at the time of day of hourToChangeDay. With
                    // startPreviousDay it starts a day earlier: 06:00 gives D-1 06:00 to D
                    // 05:59:59.
                    startDay = startDay.AddHours(hourToChangeDay.Hour).AddMinutes(hourToChangeDay.Minute);
                    if (todayScheduleStartDayBefore)
                    {
                        startDay = startDay.AddDays(-1);
                    }
                }
                // The window is one day long and closes one second before the next one opens, so
                // the inclusive >= and <= checks elsewhere never match two windows.
                DateTime endDay = startDay.AddDays(1).AddSeconds(-1);
                dtSchedule.Rows[0]["startOfDay"] = startDay;
                dtSchedule.Rows[0]["endOfDay"] = endDay;
            }

            return dtSchedule;
        }

        /// <summary>
        /// Returns the schedule table whose working-day window contains dateMove, or null when no
        /// candidate does. The lookup day defaults to dateMove. The day's own schedule is tried
        /// first, then a neighbour chosen by where dateMove falls. A match on the day's own
        /// schedule returns that table itself, while neighbour matches return a copy.
        /// </summary>
        public DataTable GetCorrectScheduleDay(string idEmployees, DateTime dateMove, DateTime? date = null)
        {
            DateTime daySchedule = (!date.HasValue ? dateMove : date.Value);
            DataTable dtScheduleFinal = null;
            Boolean foundSchedule = false;
            // Calendar-day bounds used to choose which neighbour to try when the day has no
            // schedule; a found schedule replaces them with its own window.
            DateTime startDay = daySchedule.Date;
            DateTime endDay = startDay.AddDays(1).AddSeconds(-1);
            DataTable dtSchedule;
            bool employeeSchoolSchedule;
            Boolean employeeIsento;
            if (HasEmployeeSchedule(idEmployees, daySchedule, out dtSchedule, out employeeIsento, out employeeSchoolSchedule))
            {
                startDay = Convert.ToDateTime(dtSchedule.Rows[0]["startOfDay"]);
                endDay = Convert.ToDateTime(dtSchedule.Rows[0]["endOfDay"]);
                // A schedule only counts when the movement lies inside its window; a late-night
                // movement can belong to another day's shifted window.
                if (dateMove >= startDay && dateMove <= endDay)
                {
                    foundSchedule = true;
                    dtScheduleFinal = dtSchedule;
                }
            }

            if (!foundSchedule)
            {
                // A movement past the window belongs, if anywhere, to the next day's schedule.
                if (dateMove > endDay)
                {
                    DataTable dtScheduleAux;
                    if (HasEmployeeSchedule(idEmployees, daySchedule.AddDays(1), out dtScheduleAux, out employeeIsento, out employeeSchoolSchedule))
                    {
                        DateTime startDay1 = Convert.ToDateTime(dtScheduleAux.Rows[0]["startOfDay"]);
                        DateTime endDay2 = Convert.ToDateTime(dtScheduleAux.Rows[0]["endOfDay"]);
                        if (dateMove >= startDay1 && dateMove <= endDay2)
                        {
                            dtScheduleFinal = dtScheduleAux.Copy();
                        }
                    }
                }
                else if (dateMove < startDay)
                {
                    // A movement before the window can only fall in the previous day's window, for
                    // instance one ending at D 05:59:59 for a 06:00 change hour.
                    DataTable dtScheduleBeforeAux;
                    if (HasEmployeeSchedule(idEmployees, daySchedule.AddDays(-1), out dtScheduleBeforeAux, out employeeIsento, out employeeSchoolSchedule))
                    {
                        DateTime startDay1 = Convert.ToDateTime(dtScheduleBeforeAux.Rows[0]["startOfDay"]);
                        DateTime endDay2 = Convert.ToDateTime(dtScheduleBeforeAux.Rows[0]["endOfDay"]);
                        if (dateMove >= startDay1 && dateMove <= endDay2)
                        {
                            dtScheduleFinal = dtScheduleBeforeAux.Copy();
                        }
                    }
                }
                else
                {
                    // Reached only when the day has no schedule and the movement lies within its
                    // calendar day. The next day is tried only when the previous day has no
                    // schedule at all, not when its window just misses the movement.
                    DataTable dtScheduleBeforeAux;
                    if (HasEmployeeSchedule(idEmployees, daySchedule.AddDays(-1), out dtScheduleBeforeAux, out employeeIsento, out employeeSchoolSchedule))
                    {
                        DateTime startDay1 = Convert.ToDateTime(dtScheduleBeforeAux.Rows[0]["startOfDay"]);
                        DateTime endDay2 = Convert.ToDateTime(dtScheduleBeforeAux.Rows[0]["endOfDay"]);
                        if (dateMove >= startDay1 && dateMove <= endDay2)
                        {
                            dtScheduleFinal = dtScheduleBeforeAux.Copy();
                        }
                    }
                    else
                    {
                        DataTable dtScheduleAux;
                        if (HasEmployeeSchedule(idEmployees, daySchedule.AddDays(1), out dtScheduleAux, out employeeIsento, out employeeSchoolSchedule))
                        {
                            DateTime startDay1 = Convert.ToDateTime(dtScheduleAux.Rows[0]["startOfDay"]);
                            DateTime endDay2 = Convert.ToDateTime(dtScheduleAux.Rows[0]["endOfDay"]);
                            if (dateMove >= startDay1 && dateMove <= endDay2)
                            {
                                dtScheduleFinal = dtScheduleAux.Copy();
                            }
                        }
                    }
                }
            }
            return dtScheduleFinal;
        }

        /// <summary>
        /// Looks up the schedule for date in priority order: a schedule change whose target
        /// schedule has rows, then a normal schedule that is not the fixed id, then one row built
        /// from school schedule scales. changedSchedule and schoolSchedule report which path
        /// matched. On false, dtSchedule is a table with no rows, not null.
        /// </summary>
        public bool HasEmployeeSchedule(string idEmployee, DateTime date, out DataTable dtSchedule, out bool changedSchedule, out bool schoolSchedule)
        {
            dtSchedule = new DataTable();
            changedSchedule = false;
            schoolSchedule = false;
            // Both queries run before any check, so the normal schedule is fetched even when a
            // change takes priority.
            DataTable dtSchAux = _logic.DbMethods.GetEmployeeScheduleFromDate(idEmployee, date);
            DataTable dtChangeAux = _logic.DbMethods.GetEmployeeScheduleChangeFromDate(idEmployee, date);
            Boolean hasScheduleNormal = GetHasNormalSchedule(dtSchAux);
            if (GetHasSchedulesChanges(dtChangeAux))
            {
                // Only the first change row is read. If its idScheduleAfter loads no rows, the
                // normal schedule is tried next.
                string idScheduleAfter = dtChangeAux.Rows[0]["idScheduleAfter"].ToString();
                DataTable dtScheduleAux = _logic.DbMethods.GetSchedule(idScheduleAfter);
                if (dtScheduleAux != null && dtScheduleAux.Rows.Count > 0)
                {
                    changedSchedule = true;
                    // The loaded table is copied before AddColumnsStartAndEndOfDay adds columns to
                    // it, so the table DbMethods returned gets no new columns.
                    dtSchedule = AddColumnsStartAndEndOfDay(dtScheduleAux.Copy(), date);
                    return true;
                }
            }
            if (hasScheduleNormal)
            {
                dtSchedule = AddColumnsStartAndEndOfDay(dtSchAux.Copy(), date);
                return true;
            }
            else
            {
                // Any exception while building the school row is logged and the method returns
                // false.
                try
                {
                    DataTable dtSchoolSchedulesScales = _logic.DbMethods.GetSchoolSchedulesScalesByEmployeeAndDate(idEmployee, date);
                    if (dtSchoolSchedulesScales != null && dtSchoolSchedulesScales.Rows.Count > 0)
                    {
                        // The columns are named as they are read elsewhere (entryHour, exitHour,
                        // isento, startPreviousDay, hourToChangeDay), so code that uses a normal
                        // schedule row can read this one too. hourToChangeDay is a string column
                        // here.
                        dtSchedule = new DataTable();

                        dtSchedule.Columns.Add("idSchedules", typeof(string));
                        dtSchedule.Columns.Add("name", typeof(string));
                        dtSchedule.Columns.Add("minWorkHours", typeof(DateTime));
                        dtSchedule.Columns.Add("entryHour", typeof(DateTime));
                        dtSchedule.Columns.Add("exitHour", typeof(DateTime));
                        dtSchedule.Columns.Add("startEntryHour", typeof(DateTime));
                        dtSchedule.Columns.Add("stopEntryHour", typeof(DateTime));
                        dtSchedule.Columns.Add("startExitHour", typeof(DateTime));
                        dtSchedule.Columns.Add("stopExitHour", typeof(DateTime));
                        dtSchedule.Columns.Add("isento", typeof(Boolean));
                        dtSchedule.Columns.Add("idProfile", typeof(string));
                        dtSchedule.Columns.Add("ignoreBreakHours", typeof(int));
                        dtSchedule.Columns.Add("weekSchedule", typeof(Boolean));
                        dtSchedule.Columns.Add("minWeekWorkHours", typeof(DateTime));
                        dtSchedule.Columns.Add("hourToChangeDay", typeof(string));
                        dtSchedule.Columns.Add("startPreviousDay", typeof(Boolean));
                        dtSchedule.Columns.Add("minEmpQuant", typeof(int));
                        dtSchedule.Columns.Add("maxEmpQuant", typeof(int));
                        dtSchedule.Columns.Add("abbreviation", typeof(string));
                        dtSchedule.Columns.Add("color", typeof(string));
                        dtSchedule.Columns.Add("textColor", typeof(string));
                        dtSchedule.Columns.Add("isentoBreakTime", typeof(DateTime));
                        dtSchedule.Columns.Add("fixed1", typeof(Boolean));
                        dtSchedule.Columns.Add("fixedStart1", typeof(DateTime));
                        dtSchedule.Columns.Add("fixedStop1", typeof(DateTime));
                        dtSchedule.Columns.Add("fixed2", typeof(Boolean));
                        dtSchedule.Columns.Add("fixedStart2", typeof(DateTime));
                        dtSchedule.Columns.Add("fixedStop2", typeof(DateTime));
                        dtSchedule.Columns.Add("code", typeof(string));
                        dtSchedule.Columns.Add("notDiscountBreakIfWorkLessThan", typeof(DateTime));
                        dtSchedule.Columns.Add("availableToAllDepartments", typeof(Boolean));
                        dtSchedule.Columns.Add("enabled", typeof(Boolean));
                        dtSchedule.Columns.Add("weeklyComplementaryBreak", typeof(Boolean));
                        dtSchedule.Columns.Add("weeklyRequiredBreak", typeof(Boolean));
                        dtSchedule.Columns.Add("toleranceWeekIsento", typeof(DateTime));
                        dtSchedule.Columns.Add("monthIsento", typeof(Boolean));
                        dtSchedule.Columns.Add("minMonthWorkHours", typeof(DateTime));
                        dtSchedule.Columns.Add("toleranceMonthIsento", typeof(DateTime));

                        // All three start at midnight of date. dtTotalWorkTimeAux collects the
                        // total band length as a time past midnight, so 7 hours of bands becomes
                        // 07:00.
                        DateTime dtTotalWorkTimeAux = date.Date;
                        DateTime dtMinEntryHourAux = date.Date;
                        DateTime dtMaxExitHourAux = date.Date;
                        Boolean firstTime = true;
                        DataTable dtSchoolSchedules = _logic.DbMethods.GetAllSchoolSchedules();
                        if (dtSchoolSchedules != null)
                        {
                            string[] scheduleArr = new string[0];
                            string mondaySchoolSchedules = "";
                            string tuesdaySchoolSchedules = "";
                            string wednesdaySchoolSchedules = "";
                            string thursdaySchoolSchedules = "";
                            string fridaySchoolSchedules = "";
                            string saturdaySchoolSchedules = "";
                            string sundaySchoolSchedules = "";
                            // Only the column for date's weekday is read from each scale row, and
                            // the lists from all rows are joined with commas: rows "a,b" and "c"
                            // give "a,b,c".
                            for (int i = 0; i < dtSchoolSchedulesScales.Rows.Count; i++)
                            {
                                switch (date.DayOfWeek)
                                {
                                    case DayOfWeek.Monday:
                                        if (mondaySchoolSchedules != "")
                                        {
                                            mondaySchoolSchedules = mondaySchoolSchedules + ",";
                                        }
                                        mondaySchoolSchedules = mondaySchoolSchedules + dtSchoolSchedulesScales.Rows[i]["mondaySchoolSchedules"];
                                        break;
                                    case DayOfWeek.Tuesday:
                                        if (tuesdaySchoolSchedules != "")
                                        {
                                            tuesdaySchoolSchedules = tuesdaySchoolSchedules + ",";
                                        }
                                        tuesdaySchoolSchedules = tuesdaySchoolSchedules + dtSchoolSchedulesScales.Rows[i]["tuesdaySchoolSchedules"];
                                        break;
                                    case DayOfWeek.Wednesday:
                                        if (wednesdaySchoolSchedules != "")
                                        {
                                            wednesdaySchoolSchedules = wednesdaySchoolSchedules + ",";
                                        }
                                        wednesdaySchoolSchedules = wednesdaySchoolSchedules + dtSchoolSchedulesScales.Rows[i]["wednesdaySchoolSchedules"];
                                        break;
                                    case DayOfWeek.Thursday:
                                        if (thursdaySchoolSchedules != "")
                                        {
                                            thursdaySchoolSchedules = thursdaySchoolSchedules + ",";
                                        }
                                        thursdaySchoolSchedules = thursdaySchoolSchedules + dtSchoolSchedulesScales.Rows[i]["thursdaySchoolSchedules"];
                                        break;
                                    case DayOfWeek.Friday:
                                        if (fridaySchoolSchedules != "")
                                        {
                                            fridaySchoolSchedules = fridaySchoolSchedules + ",";
                                        }
                                        fridaySchoolSchedules = fridaySchoolSchedules + dtSchoolSchedulesScales.Rows[i]["fridaySchoolSchedules"];
                                        break;
                                    case DayOfWeek.Saturday:
                                        if (saturdaySchoolSchedules != "")
                                        {
                                            saturdaySchoolSchedules = saturdaySchoolSchedules + ",";
                                        }
                                        saturdaySchoolSchedules = saturdaySchoolSchedules + dtSchoolSchedulesScales.Rows[i]["saturdaySchoolSchedules"];
                                        break;
                                    case DayOfWeek.Sunday:
                                        if (sundaySchoolSchedules != "")
                                        {
                                            sundaySchoolSchedules = sundaySchoolSchedules + ",";
                                        }
                                        sundaySchoolSchedules = sundaySchoolSchedules + dtSchoolSchedulesScales.Rows[i]["sundaySchoolSchedules"];
                                        break;
                                }
                            }
                            // Splits the joined list for the weekday. An empty list yields one
                            // empty entry; if no entry matches, entry and exit stay at midnight
                            // and the total stays zero.
                            switch (date.DayOfWeek)
                            {
                                case DayOfWeek.Monday:
                                    scheduleArr = mondaySchoolSchedules.Split(',');
                                    break;
                                case DayOfWeek.Tuesday:
                                    scheduleArr = tuesdaySchoolSchedules.Split(',');
                                    break;
                                case DayOfWeek.Wednesday:
                                    scheduleArr = wednesdaySchoolSchedules.Split(',');
                                    break;
                                case DayOfWeek.Thursday:
                                    scheduleArr = thursdaySchoolSchedules.Split(',');
                                    break;
                                case DayOfWeek.Friday:
                                    scheduleArr = fridaySchoolSchedules.Split(',');
                                    break;
                                case DayOfWeek.Saturday:
                                    scheduleArr = saturdaySchoolSchedules.Split(',');
                                    break;
                                case DayOfWeek.Sunday:
                                    scheduleArr = sundaySchoolSchedules.Split(',');
                                    break;
                                default:
                                    break;
                            }
                            for (int i = 0; i < scheduleArr.Length; i++)
                            {
                                // Looks up each trimmed id in the school schedules table by a
                                // filter string; only the first matching row is used.
                                DataRow[] rows = dtSchoolSchedules.Select(" idSchoolSchedules = '" + scheduleArr[i].Trim() + "' ");
                                if (rows.Length > 0)
                                {
                                    // The first matched band sets entry, exit and the first
                                    // length. Later bands widen the span and add their own length.
                                    // Bands 08:00–12:00 and 14:00–17:00 give entry 08:00, exit
                                    // 17:00 and a total of 07:00.
                                    if (firstTime)
                                    {
                                        dtMinEntryHourAux = Convert.ToDateTime(rows[0]["startTime"]);
                                        dtMaxExitHourAux = Convert.ToDateTime(rows[0]["endTime"]);
                                        dtMinEntryHourAux = new DateTime(date.Year, date.Month, date.Day, dtMinEntryHourAux.Hour, dtMinEntryHourAux.Minute, dtMinEntryHourAux.Second);
                                        dtMaxExitHourAux = new DateTime(date.Year, date.Month, date.Day, dtMaxExitHourAux.Hour, dtMaxExitHourAux.Minute, dtMaxExitHourAux.Second);
                                        firstTime = false;
                                        dtTotalWorkTimeAux = dtTotalWorkTimeAux.Add(dtMaxExitHourAux - dtMinEntryHourAux);
                                    }
                                    else
                                    {
                                        DateTime dtMinEntryHourAux1 = Convert.ToDateTime(rows[0]["startTime"]);
                                        DateTime dtMaxExitHourAux1 = Convert.ToDateTime(rows[0]["endTime"]);
                                        dtMinEntryHourAux1 = new DateTime(date.Year, date.Month, date.Day, dtMinEntryHourAux1.Hour, dtMinEntryHourAux1.Minute, dtMinEntryHourAux1.Second);
                                        dtMaxExitHourAux1 = new DateTime(date.Year, date.Month, date.Day, dtMaxExitHourAux1.Hour, dtMaxExitHourAux1.Minute, dtMaxExitHourAux1.Second);
                                        dtTotalWorkTimeAux = dtTotalWorkTimeAux.Add(dtMaxExitHourAux1 - dtMinEntryHourAux1);
                                        if (dtMinEntryHourAux1 < dtMinEntryHourAux)
                                        {
                                            dtMinEntryHourAux = dtMinEntryHourAux1;
                                        }
                                        if (dtMaxExitHourAux1 > dtMaxExitHourAux)
                                        {
                                            dtMaxExitHourAux = dtMaxExitHourAux1;
                                        }
                                    }
                                }
                            }
                            // The id and name come from the first scale row only, and the computed
                            // total, entry and exit fill minWorkHours, entryHour and exitHour. The
                            // other columns get fixed defaults, with isento and startPreviousDay
                            // false.
                            dtSchedule.Rows.Add(dtSchoolSchedulesScales.Rows[0]["idSchoolSchedulesScales"].ToString(),
                                dtSchoolSchedulesScales.Rows[0]["name"].ToString(),
                                dtTotalWorkTimeAux,//time toworlk hours calculados de acordo com o horário da escala
                                dtMinEntryHourAux,//entry hour mínimo das faixas da escala para o dia em causa
                                dtMaxExitHourAux,//exit hour máximo das faixas da escala para o dia em causa
                                date.Date,//startEntryHour
                                date.Date,//stopEntryHour
                                date.Date,//startExitHour
                                date.Date,//stopExitHour
                                false,//isento false por defeito
                                "",//idprofile
                                0,//ignoreBreakHours
                                false,//weekschedule
                                date.Date,//minWeekWorkHours
                                date.Date.ToString("yyyy-MM-dd HH:mm:ss"),//hourtoChangeDay
                                false,//startPreviousDay
                                0,//minEmpQuant
                                0,//maxEmpQuant
                                "",//abbreviation
                                "White",//color
                                "Black",//textColor
                                date.Date,//isentoBreakTime
                                false,//fixed 1
                                date.Date,//fixedStart1
                                date.Date,//fixedStop1
                                false,//fixed2
                                date.Date,//fixedStart2
                                date.Date,//fixedStop2
                                "",//codigo
                                date.Date,//notdiscountbreakHoursWorkless
                                true,//available to all departments
                                true,//enabled
                                false,//weeklycomplementarybreaks
                                false,//weeklyrequiredbreaks
                                date.Date,//toleranceweekisento
                                false,//monthisento
                                date.Date,//minmonthworkhours
                                date.Date//tolerancemonthisento
                                );
                            // hourToChangeDay holds midnight of date as text and startPreviousDay
                            // is false, so the window becomes midnight to 23:59:59 of date.
                            dtSchedule = AddColumnsStartAndEndOfDay(dtSchedule, date);
                            schoolSchedule = true;
                            return true;
                        }

                    }
                }
                catch (Exception e)
                {
                    ILog log = Shared.Log;
                    // With UseCloud set, the account id goes before the log entry so errors from
                    // different accounts can be told apart.
                    string account = _logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "";
                    log.Error(account, e);                    
                }
                
            }

            // Reached with no change, no usable normal schedule and no school scale rows, or after
            // a logged exception.
            return false;
        }

        /// <summary>
        /// A change exists when the lookup returned at least one row.
        /// </summary>
        private bool GetHasSchedulesChanges(DataTable dtChangeAux)
        {
            if (dtChangeAux == null)
                return false;
            if (dtChangeAux.Rows.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Rows whose first id is the fixed schedule id do not count as a normal schedule, so
        /// HasEmployeeSchedule moves on to school scales for them.
        /// </summary>
        private bool GetHasNormalSchedule(DataTable dtSchAux)
        {
            if (dtSchAux == null)
                return false;
            if (dtSchAux.Rows.Count == 0)
                return false;
            if (dtSchAux.Rows[0]["idSchedules"].ToString() == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                return false;
            return true;
        }

        /// <summary>
        /// A missing or empty schedule is treated as isento; otherwise the isento flag of row 0
        /// decides.
        /// </summary>
        public bool IsEmployeeScheduleIsento(DataTable dtSchedule)
        {
            if (dtSchedule == null)
                return true;
            if (dtSchedule.Rows.Count == 0)
                return true;
            return Convert.ToBoolean(dtSchedule.Rows[0]["isento"]);
        }

        /// <summary>
        /// In every branch the status value depends only on AbsenceInNotApprove, giving 2 when it
        /// is set and 0 when it is not; AutomaticApproveSystemFaults never changes the result.
        /// </summary>
        public bool HasEmployeeAbsences(string idEmployee, DateTime start, DateTime stop, DateTime date, bool isento)
        {
            int absencesWithAllStatus = 0;
            if (_logic.Parameters.AbsenceInNotApprove && _logic.Parameters.AutomaticApproveSystemFaults)
            {
                absencesWithAllStatus = 2;
            }
            else if (_logic.Parameters.AbsenceInNotApprove && !_logic.Parameters.AutomaticApproveSystemFaults)
            {
                absencesWithAllStatus = 2;
            }
            else if (!_logic.Parameters.AbsenceInNotApprove && _logic.Parameters.AutomaticApproveSystemFaults)
            {
                absencesWithAllStatus = 0;
            }
            else if (!_logic.Parameters.AbsenceInNotApprove && !_logic.Parameters.AutomaticApproveSystemFaults)
            {
                absencesWithAllStatus = 0;
            }
            // The status value is passed through as-is together with the isento flag, and the
            // query applies both.
            DataTable dtAbsenceUser = _logic.DbMethods.GetEmployeeAbsencesFromDateWithOptions(idEmployee, start, stop, date, isento, absencesWithAllStatus);
            // True only when the query returns a table with at least one row; null and empty both
            // give false.
            if (dtAbsenceUser != null)
            {
                if (dtAbsenceUser.Rows.Count == 0)
                    return false;
                return true;
            }
            return false;
        }
    }
}
