/*
 * Converts an employee's extra time on a date into booked extra-hour quantities, and measures how
 * much of an absence falls inside a day's schedule. AddExtraHoursWeekSchedule rounds the time and
 * picks the applicable extra-hour types. It then fills capped and tiered types in a fixed order
 * through _logic.DbMethods.AddExtraHours. CalculateAbsenceTime places the schedule and the absence
 * on the same timeline and gets the overlap from GetAbsenceDurationWithSchedule. It then subtracts
 * break time from GetTotalBreaksTimeOnAbsence and caps the result at the schedule's daily maximum.
 */
using DataLayer;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Writes one or more extra-hour rows for the employee on the given date. Returns without
        /// writing when the rounded time is zero or less. Any hours that no configured type absorbs
        /// are only logged.
        /// </summary>
        public void AddExtraHoursWeekSchedule(string idEmployee, DateTime date, TimeSpan extraHours, DataTable dtEmployee, string idCountry)
        {
            // Drops the seconds component so that only whole minutes are rounded, e.g. 1:37:45
            // becomes 1:37:00.
            extraHours = extraHours.Subtract(TimeSpan.FromSeconds(extraHours.Seconds));

            bool differentTypeExtraHours = false;

            double extraHourDouble;

            try
            {
                if (dtEmployee.Rows.Count > 0)
                    differentTypeExtraHours = Convert.ToBoolean(dtEmployee.Rows[0]["differentTypeExtraHours"]);
            }
            catch (Exception ex)
            {
                // If the column is missing or unconvertible, the error is logged and the flag
                // stays false, so the country or global type lists are used instead.
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }

            if (_logic.Parameters.RoundParamExtraHours)
            {
                // MinTimeForExtraHours must divide into 60 and must not be zero, because the
                // integer division below would otherwise throw or leave part of the hour
                // unchecked.
                int _minTimeForExtraHours = Convert.ToInt32(_logic.Parameters.MinTimeForExtraHours);

                int _parts = 60 / _minTimeForExtraHours;

                // Rounds the minutes down to the nearest multiple of the step. With a step of 15,
                // 37 minutes falls in slot i=2 (30–45) and becomes 30, so 1:37 becomes 1.5 h.
                // Minutes below 15 are dropped entirely. Exact multiples such as 30 match no
                // strict comparison and stay unchanged.
                for (int i = 0; i < _parts; i++)
                {
                    if (i == 0  )
                    {
                        if(extraHours.Minutes > 0 && extraHours.Minutes < _minTimeForExtraHours)
                        {
                            extraHours = extraHours.Subtract(TimeSpan.FromMinutes(extraHours.Minutes));                            
                        }
                    }
                    else if (extraHours.Minutes > (_minTimeForExtraHours * i) && extraHours.Minutes < (_minTimeForExtraHours * (i + 1)))
                    {
                        var min = extraHours.Minutes;
                        extraHours = extraHours.Add(TimeSpan.FromMinutes((_minTimeForExtraHours * i) - min));                        
                    }
                }

                extraHourDouble = (double)extraHours.TotalHours;
                                                    
            }                
            else
            {                
                extraHourDouble = (double)extraHours.TotalHours;
            }

            // Two decimals are kept, e.g. 1:20 gives 1.3333 and then 1.33, and that value is what
            // gets booked.
            extraHourDouble = Math.Round(extraHourDouble, 2);

            if (extraHourDouble <= 0.0)
                return;

            // Maps each usable type id to the value passed as the last-but-one argument of
            // AddExtraHours. That value is the by-country row id when the country list was used,
            // otherwise the literal string "NULL".
            Dictionary<string, string> dicTypeExtraHours = new Dictionary<string, string>();

            bool byCountry = false;

            DataTable dtTypeExtraHours;
            // Source priority: the employee's own types when differentTypeExtraHours is set, then
            // every type for that one fixed country id, then the country's types. If the country
            // has none, every type is used and byCountry stays false.
            if (differentTypeExtraHours)
                dtTypeExtraHours = _logic.DbMethods.GetEmployeesTypeExtraHours(idEmployee);
            else if (idCountry == "45eebe60-f844-40e1-92d5-c1cc1527b450")
                dtTypeExtraHours = _logic.DbMethods.GetAllTypeExtraHours();
            else
            {
                dtTypeExtraHours = _logic.DbMethods.GetTypeExtraHoursByCountry(idCountry);

                if (dtTypeExtraHours == null || dtTypeExtraHours.Rows.Count == 0)
                    dtTypeExtraHours = _logic.DbMethods.GetAllTypeExtraHours();
                else
                    byCountry = true;
            }

            if (dtTypeExtraHours != null && dtTypeExtraHours.Rows.Count != 0)
            {
                for (int i = 0; i < dtTypeExtraHours.Rows.Count; i++)
                {
                    string idTypeExtraHours = dtTypeExtraHours.Rows[i]["idTypeExtraHours"].ToString();

                    // Only types with a positive factor are registered, so every ContainsKey check
                    // below skips zero-factor types. Dictionary.Add throws if the same
                    // idTypeExtraHours appears twice in the table.
                    if (Convert.ToDecimal(dtTypeExtraHours.Rows[i]["factor"]) > 0)
                        dicTypeExtraHours.Add(idTypeExtraHours, byCountry ? dtTypeExtraHours.Rows[i]["idTypeExtraHoursByCountry"].ToString() : "NULL");
                }
            }

            // Capped type: fills the monthly allowance held in numberHours before anything else.
            // The month total covers the first of the month up to one second before the start of
            // date.
            if (dicTypeExtraHours.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff211"))
            {
                DataRow[] foundRows = dtTypeExtraHours.Select(string.Format("idTypeExtraHours = '{0}'", "20bc091b-dfce-43d9-b09d-d45a989ff211"));
                if (foundRows.Length > 0)
                {
                    int maxHoursForSaturdayAndSunday = Convert.ToInt32(foundRows[0]["numberHours"]);
                    if (maxHoursForSaturdayAndSunday > 0)
                    {
                        double employeeSaturdayAndSundayHours = 0;

                        DataTable dtEmployeeDatePeriodExHours = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, new DateTime(date.Year, date.Month, 1), date.Date.AddSeconds(-1)).Tables[0];

                        for (int j = 0; j < dtEmployeeDatePeriodExHours.Rows.Count; j++)
                        {
                            employeeSaturdayAndSundayHours = employeeSaturdayAndSundayHours + Convert.ToDouble(dtEmployeeDatePeriodExHours.Rows[j]["quantity"]);
                        }

                        // If the month total has already reached the cap, nothing is booked here
                        // and all the hours fall through. Example: cap 8, already 6, new 3, so 2
                        // are booked here and 1 continues. With already 6 and new 1.5, all 1.5 are
                        // booked and the method returns.
                        if (employeeSaturdayAndSundayHours < maxHoursForSaturdayAndSunday)
                        {
                            if (employeeSaturdayAndSundayHours + extraHourDouble > maxHoursForSaturdayAndSunday)
                            {
                                double aux = (maxHoursForSaturdayAndSunday - employeeSaturdayAndSundayHours);

                                if (aux > 0)
                                    _logic.DbMethods.AddExtraHours(date, aux.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff211", idEmployee, dicTypeExtraHours["20bc091b-dfce-43d9-b09d-d45a989ff211"], date);

                                extraHourDouble -= aux;
                            }
                            else
                            {
                                if (extraHourDouble > 0)
                                    _logic.DbMethods.AddExtraHours(date, extraHourDouble.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff211", idEmployee, dicTypeExtraHours["20bc091b-dfce-43d9-b09d-d45a989ff211"], date);

                                return;
                            }

                        }
                    }
                }
            }

            // Second capped type: unlike the block above, its period ends at date itself. Hours
            // are booked to it only when the month total already meets or exceeds the cap, e.g.
            // cap 10 and total 10 books everything and returns. Below the cap, nothing is booked
            // here and the hours continue down the tiers.
            if (dicTypeExtraHours.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff212"))
            {
                DataRow[] foundRows = dtTypeExtraHours.Select(string.Format("idTypeExtraHours = '{0}'", "20bc091b-dfce-43d9-b09d-d45a989ff212"));
                if (foundRows.Length > 0)
                {
                    int maxHoursForHoliday = Convert.ToInt32(foundRows[0]["numberHours"]);
                    if (maxHoursForHoliday > 0)
                    {
                        double employeeHolidayHours = 0;

                        DataTable dtEmployeeDatePeriodExHours = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, new DateTime(date.Year, date.Month, 1), date).Tables[0];

                        for (int j = 0; j < dtEmployeeDatePeriodExHours.Rows.Count; j++)
                        {
                            employeeHolidayHours = employeeHolidayHours + Convert.ToDouble(dtEmployeeDatePeriodExHours.Rows[j]["quantity"]);
                        }

                        if (employeeHolidayHours >= maxHoursForHoliday)
                        {
                            if (extraHourDouble > 0)
                                _logic.DbMethods.AddExtraHours(date, extraHourDouble.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff212", idEmployee, dicTypeExtraHours["20bc091b-dfce-43d9-b09d-d45a989ff212"], date);

                            return;
                        }
                    }
                }
            }


            // Tier split: everything above 2 hours goes to this type and 2 hours remain. For
            // example 3.5 books 1.5 and leaves 2.
            if (extraHourDouble > 2 && dicTypeExtraHours.ContainsKey("61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d"))
            {
                double aux = extraHourDouble - 2;

                if (aux > 0)
                    _logic.DbMethods.AddExtraHours(date, aux.ToString(), "61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d", idEmployee, dicTypeExtraHours["61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d"], date);

                extraHourDouble -= aux;
            }


            // Same split at 1 hour: from the 2 remaining, 1 is booked here and 1 continues. If the
            // previous type was absent, e.g. 3.5 hours, 2.5 are booked here.
            if (extraHourDouble > 1 && dicTypeExtraHours.ContainsKey("79435897-22bf-496a-a950-08b513743935"))
            {
                double aux = extraHourDouble - 1;

                if (aux > 0)
                    _logic.DbMethods.AddExtraHours(date, aux.ToString(), "79435897-22bf-496a-a950-08b513743935", idEmployee, dicTypeExtraHours["79435897-22bf-496a-a950-08b513743935"], date);

                extraHourDouble -= aux;
            }


            // The remainder goes to the first of these two catch-all types that is registered, and
            // the method ends there. Only that one is used, even if both exist.
            if (dicTypeExtraHours.ContainsKey("053cca18-f573-4429-aef3-dec5258c3a5b"))
            {
                if (extraHourDouble > 0)
                    _logic.DbMethods.AddExtraHours(date, extraHourDouble.ToString(), "053cca18-f573-4429-aef3-dec5258c3a5b", idEmployee, dicTypeExtraHours["053cca18-f573-4429-aef3-dec5258c3a5b"], date);
                
                return;
            }


            if (dicTypeExtraHours.ContainsKey("195c9bcd-dd1d-4396-b276-58519eb3b540"))
            {
                if (extraHourDouble > 0)
                    _logic.DbMethods.AddExtraHours(date, extraHourDouble.ToString(), "195c9bcd-dd1d-4396-b276-58519eb3b540", idEmployee, dicTypeExtraHours["195c9bcd-dd1d-4396-b276-58519eb3b540"], date);
                
                return;
            }

            // Reached only when neither catch-all type exists. Tier bookings made above stay
            // written, but the remaining hours are not stored anywhere.
            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "There are " + extraHourDouble.ToString() + " extraHours that not be contabelized for employee " + idEmployee + " on day " + Utils.DateTimeToString(date) + "!");
        }

        /// <summary>
        /// Returns the part of the absence that counts against the day's schedule, less overlapping
        /// break time, and never more than the schedule's minWorkHours time of day. Returns zero
        /// when the day has no schedule.
        /// </summary>
        public TimeSpan CalculateAbsenceTime(DataTable scheduleOfDay, DateTime day, DateTime absenceStart, DateTime absenceStop, TimeSpan durationOfBreak)
        {
            // Years before 2010 are treated as time-only values and moved onto day, keeping the
            // clock time.
            if (absenceStart.Year < 2010)
                absenceStart = new DateTime(day.Year, day.Month, day.Day, absenceStart.Hour, absenceStart.Minute, absenceStart.Second);

            if (absenceStop.Year < 2010)
                absenceStop = new DateTime(day.Year, day.Month, day.Day, absenceStop.Hour, absenceStop.Minute, absenceStop.Second);

            // An absence whose stop is earlier than its start crosses midnight, e.g. 22:00–06:00
            // becomes 22:00 to 06:00 on the next day.
            if (absenceStop < absenceStart)
                absenceStop = absenceStop.AddDays(1);

            if (scheduleOfDay == null || scheduleOfDay.Rows.Count == 0)
                return new TimeSpan();//maxTimeWorkSchedule sem valor, logo se não tiver horário o campo tempo autorizado ficara a zero, para o funcionário saber que não tem horário                

            // Only the first schedule row is read. Entry and exit are placed on day with seconds
            // dropped.
            string idSchedule = scheduleOfDay.Rows[0]["idSchedules"].ToString();
            DateTime startSchedule = Convert.ToDateTime(scheduleOfDay.Rows[0]["entryHour"]);
            startSchedule = new DateTime(day.Year, day.Month, day.Day, startSchedule.Hour, startSchedule.Minute, 0);
            DateTime endSchedule = Convert.ToDateTime(scheduleOfDay.Rows[0]["exitHour"]);
            endSchedule = new DateTime(day.Year, day.Month, day.Day, endSchedule.Hour, endSchedule.Minute, 0);
            bool isento = Convert.ToBoolean(scheduleOfDay.Rows[0]["isento"]);

            bool weekSchedule = Convert.ToBoolean(scheduleOfDay.Rows[0]["weekSchedule"]);

            DateTime maxTimeWorkSchedule = Convert.ToDateTime(scheduleOfDay.Rows[0]["minWorkHours"]);

            // For a week schedule with no daily minimum set, a weekday gets a fifth of the weekly
            // total. minWeekWorkHours is measured from 2001-01-01, so 2001-01-02 16:00 gives 40 h,
            // then 8 h a day, and maxTimeWorkSchedule becomes 08:00.
            if (weekSchedule && maxTimeWorkSchedule.Hour == 0 && maxTimeWorkSchedule.Minute == 0 && maxTimeWorkSchedule.Second == 0 && day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
            {
                TimeSpan sums = Convert.ToDateTime(scheduleOfDay.Rows[0]["minWeekWorkHours"]) - new DateTime(2001, 1, 1);
                double divisao = sums.TotalHours / 5;
                maxTimeWorkSchedule = maxTimeWorkSchedule.AddHours(divisao);
            }

            // A schedule that ends before it starts runs overnight, so its exit moves to the next
            // day.
            if (startSchedule > endSchedule)
                endSchedule = endSchedule.AddDays(1);

            // hourToChangeDay marks where this working day begins. startPreviousDay moves that
            // boundary to the day before, and ultimaHora is one second before the next boundary.
            DateTime hourToChangeDay = Convert.ToDateTime(scheduleOfDay.Rows[0]["hourToChangeDay"]);
            bool startPreviousDay = false;
            try
            {
                startPreviousDay = Convert.ToBoolean(scheduleOfDay.Rows[0]["startPreviousDay"]);
            }
            catch (Exception ex)
            {
                // If the startPreviousDay column cannot be read, the error is logged and the
                // boundary stays on day.
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }
            DateTime hrChanging = new DateTime(day.Year, day.Month, day.Day, hourToChangeDay.Hour, hourToChangeDay.Minute, hourToChangeDay.Second);
            if (startPreviousDay)
                hrChanging = hrChanging.AddDays(-1);

            var ultimaHora = hrChanging.AddDays(1).AddSeconds(-1);

            // Shifts the whole schedule window by a day so that its start lies between hrChanging
            // and ultimaHora. Example: with a 04:00 boundary, a 02:00–10:00 schedule moves to
            // 02:00–10:00 on the next day. The absence times are not shifted.
            if (startSchedule < hrChanging)
            {
                startSchedule = startSchedule.AddDays(1);
                endSchedule = endSchedule.AddDays(1);
            }

            if (startSchedule>ultimaHora)
            {
                startSchedule = startSchedule.AddDays(-1);
                endSchedule = endSchedule.AddDays(-1);
            }


            TimeSpan absenceDuration = GetAbsenceDurationWithSchedule(startSchedule, endSchedule, absenceStart, absenceStop, isento);

            DataTable dtBreaks = _logic.DbMethods.getSchedulesBreaks(idSchedule);
            // Break time is subtracted only when it is smaller than the overlap, so a short
            // absence that only touches a break is not reduced to zero.
            TimeSpan breakDuration = GetTotalBreaksTimeOnAbsence(absenceStart, absenceStop, dtBreaks, durationOfBreak);//get time from breaks or duration

            if (absenceDuration > breakDuration)
                absenceDuration = absenceDuration.Subtract(breakDuration);//means exit early without interval

            // Only the hour and minute of maxTimeWorkSchedule form the cap, so the returned value
            // is at most the cap.
            TimeSpan maxTimeWorkScheduleTS = new TimeSpan() + new TimeSpan(maxTimeWorkSchedule.Hour, maxTimeWorkSchedule.Minute, 0);

            if (absenceDuration >= maxTimeWorkScheduleTS)
                return maxTimeWorkScheduleTS;
            else
                return absenceDuration;
        }

        /// <summary>
        /// Returns the overlap between the absence and the schedule window, checked case by case in
        /// order. An absence entirely outside the window gives zero. Example: schedule 09:00–18:00
        /// and absence 08:00–12:00 gives 3 h.
        /// </summary>
        public TimeSpan GetAbsenceDurationWithSchedule(DateTime startScheduleAux, DateTime endScheduleAux, DateTime absenceStartAux, DateTime absenceStopAux, bool isento)
        {
            TimeSpan td = new TimeSpan(0, 0, 0);
            // When isento is set the schedule is ignored and the whole absence length counts.
            if (isento)
            {
                return absenceStopAux.Subtract(absenceStartAux);
            }
            else if (absenceStartAux <= startScheduleAux && absenceStopAux >= endScheduleAux)
            {
                TimeSpan durationSchedule = endScheduleAux.Subtract(startScheduleAux);
                return new TimeSpan(1, durationSchedule.Hours, durationSchedule.Minutes, 0);
            }
            else if (absenceStartAux < startScheduleAux && absenceStopAux > startScheduleAux)
            {
                return absenceStopAux.Subtract(startScheduleAux);
            }
            else if (absenceStopAux > endScheduleAux && absenceStartAux < endScheduleAux)
            {
                return endScheduleAux.Subtract(absenceStartAux);
            }
            else if (startScheduleAux <= absenceStartAux && endScheduleAux >= absenceStopAux)
            {
                return absenceStopAux.Subtract(absenceStartAux);
            }
            else if (absenceStopAux > endScheduleAux && absenceStartAux > startScheduleAux && absenceStartAux < endScheduleAux)
            {
                return endScheduleAux.Subtract(absenceStartAux);
            }
            return td;
        }

        /// <summary>
        /// Sums how much break time falls inside the absence by comparing clock times only, since
        /// every value is moved onto 0001-01-01. Rows whose proccessTimeAndMovs is true add
        /// nothing.
        /// </summary>
        private TimeSpan GetTotalBreaksTimeOnAbsence(DateTime absenceStart, DateTime absenceStop, DataTable dtBreaks, TimeSpan durationOfBreak)
        {
            DateTime absenceStartDateless = new DateTime(1, 1, 1, absenceStart.Hour, absenceStart.Minute, 0);
            DateTime absenceStopDateless = new DateTime(1, 1, 1, absenceStop.Hour, absenceStop.Minute, 0);
            TimeSpan totalTimeLoss = new TimeSpan(0, 0, 0);
            foreach (DataRow dr in dtBreaks.Rows)
            {
                bool processTimeAndMovs = Convert.ToBoolean(dr["proccessTimeAndMovs"]);
                if (!processTimeAndMovs)
                {
                    DateTime exitHourBreak = Convert.ToDateTime(dr["exitHour"]);
                    DateTime entryHourBreak = Convert.ToDateTime(dr["entryHour"]);
                    exitHourBreak = new DateTime(1, 1, 1, exitHourBreak.Hour, exitHourBreak.Minute, 0);
                    entryHourBreak = new DateTime(1, 1, 1, entryHourBreak.Hour, entryHourBreak.Minute, 0);

                    DateTime auxDur = Convert.ToDateTime(dr["duration"]);
                    TimeSpan breakDurationTS = new TimeSpan(auxDur.Hour, auxDur.Minute, auxDur.Second);

                    // A break whose entry is earlier than its exit spans midnight, so the entry
                    // moves to the next day before the lengths are compared.
                    if (entryHourBreak < exitHourBreak)
                        entryHourBreak = entryHourBreak.AddDays(1);

                    // The break window is longer than its allowed duration. It is counted only
                    // when durationOfBreak is below that duration, using the duration rather than
                    // the window. Partial overlaps are measured from the window's first or last
                    // duration minutes, e.g. window 12:00–15:00, duration 1 h, absence from 12:30
                    // gives 30 min.
                    if (entryHourBreak.Subtract(exitHourBreak) > breakDurationTS)
                    {
                        if (durationOfBreak < breakDurationTS)
                        {
                            //Pausa esta a cima do intervalo de ausencia
                            if ((absenceStartDateless <= exitHourBreak && absenceStopDateless >= entryHourBreak))
                            {
                                totalTimeLoss = totalTimeLoss.Add(breakDurationTS);
                            }
                            //Pausa esta fora do intervalo de ausencia
                            else if (exitHourBreak < absenceStartDateless && exitHourBreak.AddMinutes(breakDurationTS.TotalMinutes) > absenceStartDateless)
                            {
                                TimeSpan dif = exitHourBreak.AddMinutes(breakDurationTS.TotalMinutes).Subtract(absenceStartDateless);
                                totalTimeLoss = totalTimeLoss.Add(dif);
                            }
                            else if (entryHourBreak > absenceStopDateless && entryHourBreak.AddMinutes(-breakDurationTS.TotalMinutes) < absenceStopDateless)
                            {

                                TimeSpan dif = absenceStopDateless.Subtract(entryHourBreak.AddMinutes(-breakDurationTS.TotalMinutes));
                                totalTimeLoss = totalTimeLoss.Add(dif);
                            }
                        }
                    }
                    //Pausa esta a cima do intervalo de ausencia
                    else if ((absenceStartDateless <= exitHourBreak && absenceStopDateless >= entryHourBreak))
                    {
                        TimeSpan dur = entryHourBreak.Subtract(exitHourBreak);
                        if (dur > breakDurationTS)
                            dur = breakDurationTS;
                        totalTimeLoss = totalTimeLoss.Add(dur);
                    }
                    //Pausa esta fora do intervalo de ausencia
                    else if (exitHourBreak < absenceStartDateless && entryHourBreak > absenceStartDateless)
                    {
                        TimeSpan dif = entryHourBreak.Subtract(absenceStartDateless);
                        totalTimeLoss = totalTimeLoss.Add(dif);
                    }
                    else if (entryHourBreak > absenceStopDateless && exitHourBreak < absenceStopDateless)
                    {
                        TimeSpan dif = absenceStopDateless.Subtract(exitHourBreak);
                        totalTimeLoss = totalTimeLoss.Add(dif);
                    }
                }
            }
            return totalTimeLoss;
        }

    }
}
