/*
 * Time arithmetic for one employee on one day: absence and vacation lookups, whether a
 * neighbouring day's schedule reaches into the selected day, worked and break time from movement
 * rows, absence totals, and automatic closing of days left open. CalculateWorkHours and
 * CalculateBreakHours walk the movement rows in table order and pair each entry with the following
 * exit, so the rows must be sorted by time. CalculateWorkHours calls GetCorrectBreak to credit
 * part of overlong breaks, and AutomaticCloseDays calls CalculateWorkHours to decide how late an
 * automatic exit for an exempt schedule must be.
 */
using System;
using System.Data;
using System.Collections;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Function that verify if employee has absences for the day of the date
        /// </summary>
        /// <param name="idEmployee">id Employee</param>
        /// <param name="date">Selected date to verify</param>
        /// <param name="employeeAbsences">out value the employee absences row</param>
        /// <param name="start">Start date to determine the day</param>
        /// <param name="stop">Stop date to determine the day</param>
        /// <returns>True or False if the employee is on Absences</returns>
        public bool IsEmployeeOnAbsenceForDate(string idEmployee, DateTime date, out DataTable employeeAbsences, DateTime start, DateTime stop, bool isento)
        {
            // The out table is always assigned, even when the result is false; it may then be null
            // or empty.
            employeeAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, start, stop, date, isento, false, true);
            if(employeeAbsences != null && employeeAbsences.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Function that verify if employee has vacations for the day of the date
        /// </summary>
        /// <param name="idEmployee">id Employee</param>
        /// <param name="date">Selected date</param>
        /// <param name="numberOfDays">number of vacation days</param>
        /// <returns>True or False if the employee is on vacations</returns>
        public bool IsEmployeeOnVacations(string idEmployee, DateTime date, out int numberOfDays)
        {
            numberOfDays = 0;

            DataTable employeeVacations = _logic.DbMethods.GetEmployeeVacationFromDate(idEmployee, date);
            if (employeeVacations != null && employeeVacations.Rows.Count > 0)
            {
                // Only the first matching row supplies the day count; numberOfDays stays 0
                // whenever false is returned.
                numberOfDays = Convert.ToInt32(employeeVacations.Rows[0]["numberDays"]);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Function that verify if the day has the day before schedule change
        /// </summary>
        /// <param name="idEmployee">employee id</param>
        /// <param name="selectedDate">day selected</param>
        /// <param name="dayBeforeSchedulePassToThisDay">out readonly bool if has passed schedule</param>
        /// <param name="startExitHourBeforeSchedule">out the entry or exit of day before schedule</param>
        public void VerifyDayBeforeSchedule(string idEmployee, DateTime selectedDate, out bool dayBeforeSchedulePassToThisDay, out DateTime startExitHourBeforeSchedule)
        {
            // Defaults returned when the previous day has no schedule: flag false and
            // DateTime.MinValue.
            dayBeforeSchedulePassToThisDay = false;
            startExitHourBeforeSchedule = new DateTime();
                    
            DataTable dtScheduleBeforeDay;
            bool hasFlexibleDayBefore, hourInGraceTimeBefore;
            if (HasEmployeeSchedule(idEmployee, selectedDate.AddDays(-1), out dtScheduleBeforeDay, out hasFlexibleDayBefore, out hourInGraceTimeBefore))
            {
                // Only the time of day of hourToChangeDay is used; the next step moves it onto
                // selectedDate.
                startExitHourBeforeSchedule = Convert.ToDateTime(dtScheduleBeforeDay.Rows[0]["hourToChangeDay"]);

                // Normalmente passa o dia para frente
                bool startPreviousDay = false;
                // An empty startPreviousDay column counts as false.
                if (dtScheduleBeforeDay.Rows[0]["startPreviousDay"].ToString() != "")
                {
                    startPreviousDay = Convert.ToBoolean(dtScheduleBeforeDay.Rows[0]["startPreviousDay"]);
                }

                startExitHourBeforeSchedule = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day, startExitHourBeforeSchedule.Hour, startExitHourBeforeSchedule.Minute, startExitHourBeforeSchedule.Second);
                // Example: previous day's hourToChangeDay 06:00 with startPreviousDay false gives
                // 06:00 on selectedDate and true. A change hour between 00:00 and 00:59 has Hour 0
                // and always gives false.
                if (startExitHourBeforeSchedule.Hour > 0 && !startPreviousDay)
                {
                    dayBeforeSchedulePassToThisDay = true;
                }
            }
        }


        /// <summary>
        /// Function that verify if the next day has the day starting
        /// </summary>
        /// <param name="idEmployee">employee id</param>
        /// <param name="selectedDate">day selected</param>
        /// <param name="dayAfterSchedulePassToThisDay">out readonly bool if has passed schedule</param>
        /// <param name="startEntryHour">out the entry or exit of day before schedule</param>
        public void VerifyDayAfterSchedule(string idEmployee, DateTime selectedDate, out bool dayAfterSchedulePassToThisDay, out DateTime startEntryHour)
        {
            // Mirror of VerifyDayBeforeSchedule for the following day, returning DateTime.MinValue
            // and false when that day has no schedule.
            dayAfterSchedulePassToThisDay = false;
            startEntryHour = new DateTime();

            DataTable dtScheduleNextDay;
            bool hasFlexibleDayAfter, hourInGraceTimeAfter;
            if (HasEmployeeSchedule(idEmployee, selectedDate.AddDays(1), out dtScheduleNextDay, out hasFlexibleDayAfter, out hourInGraceTimeAfter))
            {
                startEntryHour = Convert.ToDateTime(dtScheduleNextDay.Rows[0]["hourToChangeDay"]);

                // Normalmente passa o dia para frente
                bool startPreviousDay = false;
                if (dtScheduleNextDay.Rows[0]["startPreviousDay"].ToString() != "")
                {
                    startPreviousDay = Convert.ToBoolean(dtScheduleNextDay.Rows[0]["startPreviousDay"]);
                }

                startEntryHour = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day, startEntryHour.Hour, startEntryHour.Minute, startEntryHour.Second);
                // The condition is the reverse of the day-before case: true only when the next
                // day's schedule starts on the previous day and its change hour is 01:00 or later.
                // The single & evaluates both sides, which gives the same result for two booleans.
                if (startEntryHour.Hour > 0 & startPreviousDay)
                {
                    dayAfterSchedulePassToThisDay = true;
                }
            }
        }


        /// <summary>
        /// Important to do not put Greatestwork hours control because it's over the maximum!
        /// </summary>
        public TimeSpan CalculateWorkHours(DataTable moviments, DateTime date, DateTime exitHourScheduleNextDay, DataTable dtSchedule, DateTime startDay, DateTime endDay, Schedules todaySchedule, bool driveHour)
        {
            // Last second of the calendar date; movements after it are only counted while they
            // also stay within exitHourScheduleNextDay.
            DateTime tempDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

            TimeSpan workHours = new TimeSpan(0, 0, 0);
            DateTime enter = new DateTime();
            bool firstMovimentType = true;
            bool isEnter = true;

            DateTime startTimeSchedule = startDay; 
            DateTime endTimeSchedule = endDay;

            DateTime startTimeScheduleNormal = startDay;
            DateTime endTimeScheduleNormal = endDay;
            
            // The tolerance and exit-window bounds start inverted (start at endDay, stop at
            // startDay), so the range checks below match nothing unless the schedule row replaces
            // them.
            DateTime startTolerance = endDay;
            DateTime stopTolerance = startDay;

            DateTime startBreakTimeSchedule = endDay;
            DateTime endBreakTimeSchedule = startDay;
            bool isento = false;
            // This sentinel id is kept when there is no schedule row, and every schedule-based
            // adjustment in the loop below is skipped for it.
            string idSchedules = "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af";

            try
            {
                if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                {
                    idSchedules = dtSchedule.Rows[0]["idSchedules"].ToString();

                    DateTime entryHour = Convert.ToDateTime(dtSchedule.Rows[0]["entryHour"]);
                    DateTime exitHour = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);

                    DateTime startEntryHour = Convert.ToDateTime(dtSchedule.Rows[0]["startEntryHour"]);
                    DateTime stopEntryHour = Convert.ToDateTime(dtSchedule.Rows[0]["stopEntryHour"]);
                    DateTime startExitHour = Convert.ToDateTime(dtSchedule.Rows[0]["startExitHour"]);
                    DateTime stopExitHour = Convert.ToDateTime(dtSchedule.Rows[0]["stopExitHour"]);
                    isento = Convert.ToBoolean(dtSchedule.Rows[0]["isento"]);

                    // Example: entry 22:00 and exit 06:00 on the 10th give 22:00 on the 10th and,
                    // after the next step, 06:00 on the 11th.
                    startTimeScheduleNormal = new DateTime(date.Year, date.Month, date.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);
                    endTimeScheduleNormal = new DateTime(date.Year, date.Month, date.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);
                    if (endTimeScheduleNormal <= startTimeScheduleNormal)
                    {
                        endTimeScheduleNormal = endTimeScheduleNormal.AddDays(1);
                    }

                    // Shifts the whole window one day so its start falls within the startDay to
                    // endDay range.
                    if (startTimeScheduleNormal > endDay)
                    {
                        startTimeScheduleNormal = startTimeScheduleNormal.AddDays(-1);
                        endTimeScheduleNormal = endTimeScheduleNormal.AddDays(-1);
                    }
                    if (startTimeScheduleNormal < startDay)
                    {
                        startTimeScheduleNormal = startTimeScheduleNormal.AddDays(1);
                        endTimeScheduleNormal = endTimeScheduleNormal.AddDays(1);
                    }



                    // Entry tolerance: stopTolerance is the entry hour plus the time of day in
                    // stopEntryHour, and startTolerance is the entry hour minus startEntryHour.
                    // Example: entry 09:00, startEntryHour 00:10, stopEntryHour 00:15 give 08:50
                    // and 09:15.
                    DateTime entryHourWithTolerenceAdd = new DateTime(date.Year, date.Month, date.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);
                    entryHourWithTolerenceAdd = entryHourWithTolerenceAdd.AddHours(stopEntryHour.Hour);
                    entryHourWithTolerenceAdd = entryHourWithTolerenceAdd.AddMinutes(stopEntryHour.Minute);
                    stopTolerance = entryHourWithTolerenceAdd.AddSeconds(stopEntryHour.Second);

                    entryHourWithTolerenceAdd = new DateTime(date.Year, date.Month, date.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);
                    entryHourWithTolerenceAdd = entryHourWithTolerenceAdd.AddHours(-startEntryHour.Hour);
                    entryHourWithTolerenceAdd = entryHourWithTolerenceAdd.AddMinutes(-startEntryHour.Minute);
                    startTolerance = entryHourWithTolerenceAdd.AddSeconds(-startEntryHour.Second);



                    // The same construction around the exit hour: startBreakTimeSchedule is exit
                    // minus startExitHour and endBreakTimeSchedule is exit plus stopExitHour, e.g.
                    // exit 18:00 with 00:10 and 00:15 gives 17:50 to 18:15.
                    DateTime exitHourWithTolerenceAdd = new DateTime(date.Year, date.Month, date.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);
                    exitHourWithTolerenceAdd = exitHourWithTolerenceAdd.AddHours(stopExitHour.Hour);
                    exitHourWithTolerenceAdd = exitHourWithTolerenceAdd.AddMinutes(stopExitHour.Minute);
                    endBreakTimeSchedule = exitHourWithTolerenceAdd.AddSeconds(stopExitHour.Second);

                    exitHourWithTolerenceAdd = new DateTime(date.Year, date.Month, date.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);
                    exitHourWithTolerenceAdd = exitHourWithTolerenceAdd.AddHours(-startExitHour.Hour);
                    exitHourWithTolerenceAdd = exitHourWithTolerenceAdd.AddMinutes(-startExitHour.Minute);
                    startBreakTimeSchedule = exitHourWithTolerenceAdd.AddSeconds(-startExitHour.Second);

                    // An exit window that begins before the entry tolerance ends means a shift
                    // over midnight. Example: entry 22:00 +00:15 ends at 22:15, exit 06:00 -00:10
                    // gives 05:50 on the same date, so the exit window moves to the next day.
                    if (startBreakTimeSchedule <= stopTolerance)
                    {
                        startBreakTimeSchedule = startBreakTimeSchedule.AddDays(1);
                        endBreakTimeSchedule = endBreakTimeSchedule.AddDays(1);
                    }

                    // The four tolerance bounds shift together, keyed on stopTolerance alone, so
                    // they keep their distances while the entry tolerance is brought inside the
                    // day range.
                    if (stopTolerance > endDay)
                    {
                        stopTolerance = stopTolerance.AddDays(-1);
                        startTolerance = startTolerance.AddDays(-1);
                        startBreakTimeSchedule = startBreakTimeSchedule.AddDays(-1);
                        endBreakTimeSchedule = endBreakTimeSchedule.AddDays(-1);
                    }
                    if (stopTolerance < startDay)
                    {
                        stopTolerance = stopTolerance.AddDays(1);
                        startTolerance = startTolerance.AddDays(1);
                        startBreakTimeSchedule = startBreakTimeSchedule.AddDays(1);
                        endBreakTimeSchedule = endBreakTimeSchedule.AddDays(1);
                    }


                    // With this parameter, movements are later clamped to entry minus
                    // startEntryHour through exit plus stopExitHour, e.g. 08:50 to 18:15 in the
                    // example above, using the same over-midnight and day-range shifts.
                    if (_logic.Parameters.WorkHoursOnlyInScheduleTime)
                    {
                        DateTime entryHourWithStartTolerance = new DateTime(date.Year, date.Month, date.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);
                        entryHourWithStartTolerance = entryHourWithStartTolerance.AddHours(-startEntryHour.Hour);
                        entryHourWithStartTolerance = entryHourWithStartTolerance.AddMinutes(-startEntryHour.Minute);
                        startTimeSchedule = entryHourWithStartTolerance.AddSeconds(-startEntryHour.Second);

                        DateTime exitHourWithTolerenceEndAdd = new DateTime(date.Year, date.Month, date.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);
                        exitHourWithTolerenceEndAdd = exitHourWithTolerenceEndAdd.AddHours(stopExitHour.Hour);
                        exitHourWithTolerenceEndAdd = exitHourWithTolerenceEndAdd.AddMinutes(stopExitHour.Minute);
                        endTimeSchedule = exitHourWithTolerenceEndAdd.AddSeconds(stopExitHour.Second);

                        if (endTimeSchedule <= startTimeSchedule)
                        {
                            endTimeSchedule = endTimeSchedule.AddDays(1);
                        }

                        if (startTimeSchedule > endDay)
                        {
                            startTimeSchedule = startTimeSchedule.AddDays(-1);
                            endTimeSchedule = endTimeSchedule.AddDays(-1);
                        }
                        if (startTimeSchedule < startDay)
                        {
                            startTimeSchedule = startTimeSchedule.AddDays(1);
                            endTimeSchedule = endTimeSchedule.AddDays(1);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }

            //'0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af' => Não tem horário / Horário por omissão

            for (int i = 0; i < moviments.Rows.Count; i++)
            {
                // Rows flagged ignoreMove are skipped entirely and do not affect the pairing
                // state; the column is optional.
                if (moviments.Columns.Contains("ignoreMove") && moviments.Rows[i]["ignoreMove"].ToString() != "" && Convert.ToBoolean(moviments.Rows[i]["ignoreMove"]))
                {
                }
                else
                {
                    //Contabiliza os movimentos de almoço para o colaborador que executa a operação
                    //O problema residia no calculo da diferença de Entrada para Saída que se tratava de movimentos de Almoço
                    string movimentType = moviments.Rows[i]["movimentType"].ToString();
                    DateTime date1 = Convert.ToDateTime(moviments.Rows[i]["date"]);

                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                    {
                        // Example: 09:14:37.500 becomes 09:14:00.000.
                        date1 = date1.AddSeconds(-date1.Second).AddMilliseconds(-date1.Millisecond);
                    }

                    try
                    {
                        // Clamping applies to every movement type and only for non-exempt
                        // schedules with a real id; e.g. an entry at 08:30 with a window from
                        // 08:50 is counted from 08:50.
                        if (idSchedules != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && _logic.Parameters.WorkHoursOnlyInScheduleTime && !isento)
                        {
                            if (date1 < startTimeSchedule)
                            {
                                date1 = startTimeSchedule;
                            }

                            if (date1 > endTimeSchedule)
                            {
                                date1 = endTimeSchedule;
                            }
                            
                        }
                    }
                    catch(Exception ex)
                    {
                        Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
                    }

                    //Por causa de variar as entradas/saidas do colaborador, só as altero caso ele tenha horário
                    if (idSchedules != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && _logic.Parameters.MovementsInToleranceCountToWork && !isento)
                    {
                        // Snaps a movement between the scheduled entry and the end of entry
                        // tolerance back to the entry hour, and one between the exit-window start
                        // and the scheduled exit forward to the exit hour. Example: entry 09:00,
                        // tolerance to 09:15, movement 09:10 counts as 09:00.
                        if (date1 >= startTimeScheduleNormal && date1 <= stopTolerance)
                        {
                            date1 = startTimeScheduleNormal;
                        }

                        if (date1 <= endTimeScheduleNormal && date1 >= startBreakTimeSchedule)
                        {
                            date1 = endTimeScheduleNormal;
                        }
                    }

                    //Por causa de variar as entradas/saidas do colaborador, só as altero caso ele tenha horário
                    if (idSchedules != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && _logic.Parameters.UseScheduleTimeIfMovementsInTolerancePeriod && !isento)
                    {
                        // Wider than the previous rule: anywhere inside the whole entry tolerance
                        // (before or after the entry hour) snaps to the entry hour, and anywhere
                        // in the exit window snaps to the exit hour, so an early 08:55 entry also
                        // counts as 09:00.
                        if (date1 >= startTolerance && date1 <= stopTolerance)
                        {
                            date1 = startTimeScheduleNormal;
                        }

                        if (date1 <= endBreakTimeSchedule && date1 >= startBreakTimeSchedule)
                        {
                            date1 = endTimeScheduleNormal;
                        }
                    }

                    // Leading exit rows are skipped until the first entry, so an exit carried over
                    // from the previous day is never paired.
                    if (firstMovimentType)
                    {
                        if (!Utils.IsEntryMovement(movimentType, false))
                        {
                            continue;
                        }
                        else
                        {
                            firstMovimentType = false;
                        }
                    }

                    // With this all hours > entry time and exit hour passed for the next day are not calculated
                    if (isEnter)
                    {
                        if (tempDate < date1 && exitHourScheduleNextDay < date1)
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (tempDate < date1 && Utils.IsEntryMovement(movimentType, false) && exitHourScheduleNextDay < date1)
                        {
                            break;
                        }
                    }

					// A second entry without an exit in between replaces the open entry time, and
					// an exit with no open entry adds nothing. Example: 09:00 in, 13:00 out, 14:00
					// in, 18:00 out gives 4h + 4h = 8h.
					if (Utils.IsEntryMovement(movimentType, false))
					{
						isEnter = false;
						enter = date1;
					}
					else if (Utils.IsExitMovement(movimentType, false))
					{
						//request 8629165 - Aqui é quando entra num turno normal, estava perdendo o enter pois o isEnter estava sendo sempre true para turno que alternavam um a semana e então ele contabiliza as horas dos dois dias
						if (!isEnter)
						{
							isEnter = true;
							workHours = workHours.Add(date1 - enter);
						}
					}
				}
            }

            //Temos de remover os tempos de pausa "obrigatórios" do calculo das horas de trabalho para o colaborador
            //Somente caso ele tenha executado um mau intervalo (do comprimento mínimo, maior que o permitido de pausa)
            if (todaySchedule != null && _logic.Parameters.MovementsInBreakToleranceCountToWork && moviments.Rows.Count > 2)
            {
                //Então avalia todos os movimentos, excluindo o primeiro (entrada) e o último (saida), para verificar se entre movimentos de saída / entrada se está dentro de um intervalo, caso esteja interceta, caso não tenha entre saída e entrada obviamente é lançado 
                //para total de horas de trabalhos
                for (int i = 1; i < moviments.Rows.Count - 1; i++)
                {
                    // Row i is compared with row i + 1, so the last examined pair is the
                    // second-last and last rows while row 0 is never the exit side.
                    string currentMovimentType = moviments.Rows[i]["movimentType"].ToString();
                    string nextMovimentType = moviments.Rows[i + 1]["movimentType"].ToString();

                    if (Utils.IsExitMovement(currentMovimentType, false) && Utils.IsEntryMovement(nextMovimentType, false))
                    {
                        DateTime movimentDate1 = Convert.ToDateTime(moviments.Rows[i]["date"]);
                        DateTime movimentDate2 = Convert.ToDateTime(moviments.Rows[i + 1]["date"]);

                        if (_logic.Parameters.IgnoreSecondsOfMovements)
                        {
                            movimentDate1 = movimentDate1.AddSeconds(-movimentDate1.Second).AddMilliseconds(-movimentDate1.Millisecond);
                            movimentDate2 = movimentDate2.AddSeconds(-movimentDate2.Second).AddMilliseconds(-movimentDate2.Millisecond);
                        }

                        // A gap only earns credit when GetCorrectBreak finds a matching break; a
                        // schedule with no breaks gives null and no credit.
                        Breaks auxBreak = GetCorrectBreak(todaySchedule, movimentDate1, date, startDay, endDay);
                        if (auxBreak != null)
                        {
                            TimeSpan diffTimeMovements = movimentDate2.Subtract(movimentDate1);

                            //request 5242390 - "Implementar a opção “Contar movimentos intervalos como horas de trabalho”, apenas até à duração do intervalo!"
                            // comparei com o intervalo, só desconto as horas de tolerencia!
                            if (diffTimeMovements > auxBreak.TsDuration)
                            {
                                TimeSpan diffTimeBreak = diffTimeMovements.Subtract(auxBreak.TsDuration);
                                double min = diffTimeBreak.TotalMinutes;
                                
                                if (min < auxBreak.StartEntryHour.TimeOfDay.TotalMinutes)
                                {
                                    workHours = workHours.Add(diffTimeBreak);
                                }
                            }
                        }
                    }
                }
            }

            if (driveHour)
            {
                // Adds exactly one hour, before rounding.
                workHours = workHours.Add(TimeSpan.FromHours(1));
            }
           
            // Rounding follows the logic's settings and is applied once to the total, after break
            // credits and the drive hour.
            return Utils.RoundEffectiveHours(_logic, workHours) ;
        }


        /// <summary>
        /// Function that returns the total time that employee was away for that day.
        /// </summary>
        /// <param name="idEmployee">Employee id</param>
        /// <param name="date">Day we want to verify</param>
        /// <returns>The total time of absences of the day</returns>
        public TimeSpan GetAbsencesTotalTimeForDay(string idEmployee, DateTime date, out TimeSpan discountHours, out TimeSpan discountFromCompensatoryBreak)
        {
            // The out totals are zeroed first so they are assigned even on the early returns.
            discountHours = new TimeSpan(0, 0, 0);
            discountFromCompensatoryBreak = new TimeSpan(0, 0, 0);

            // The day is taken as 00:00:00 through 23:59:59 of the given date, regardless of any
            // schedule that crosses midnight.
            DateTime startTimeOfDay = date.Date;
            DateTime endTimeOfDay = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

            Absences absencesFrameWork = new Absences(_logic);
            
            //Request 8168061
            ArrayList absences = absencesFrameWork.GetAbsencesArrayList(startTimeOfDay, endTimeOfDay, idEmployee, false);

            TimeSpan totalWorkHoursThatCountToEffectiveHours = new TimeSpan(0, 0, 0);
            
            if (absences == null)
                return new TimeSpan(0, 0, 0);

            if (absences.Count == 0)
                return new TimeSpan(0, 0, 0);

            for (int i = 0; i < absences.Count; i++)
            {
                Absences absence = (Absences)absences[i];

                // Only absences flagged CountToEffectiveHours count towards the returned total,
                // and one reason id is always left out of it.
                if (absence.IdReason != "ecc9338f-64ed-4ce0-84df-4be195cd4757" && absence.CountToEffectiveHours)
                {
                    // Only the Hours and Minutes components are used, so seconds and whole days
                    // are dropped: 1.02:30:45 counts as 02:30.
                    totalWorkHoursThatCountToEffectiveHours = totalWorkHoursThatCountToEffectiveHours.Add(new TimeSpan(absence.TimeAbsence.Hours, absence.TimeAbsence.Minutes, 0));
                }

                // The two out totals are independent of the returned one and of each other, so one
                // absence can add to all three.
                if (absence.DiscountFromExpectedHours)
                {
                    discountHours = discountHours.Add(new TimeSpan(absence.TimeAbsence.Hours, absence.TimeAbsence.Minutes, 0));
                }

                if (absence.DiscountFromCompensatoryBreak)
                {
                    discountFromCompensatoryBreak = discountFromCompensatoryBreak.Add(new TimeSpan(absence.TimeAbsence.Hours, absence.TimeAbsence.Minutes, 0));
                }
            }

            return totalWorkHoursThatCountToEffectiveHours;
        }


        /// <summary>
        /// Function that returns the total time that employee was away for that day. ---> ONLY IN DESCONTAR DE HORAS ESPERADAS
        /// Acrescentado por causa do request 5789980 - "Desconto das ausências/pausas nas horas esperadas!"
        /// </summary>
        /// <param name="idEmployee">Employee id</param>
        /// <param name="startDate">Start of the period we want to verify</param>
        /// <param name="endDate">End of the period we want to verify</param>
        /// <returns>The total time of absences of the day</returns>
        public TimeSpan GetTotalAbsencesForDay(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // Unlike GetAbsencesTotalTimeForDay, the period comes from the caller and is not
            // limited to one calendar day.
            Absences absencesFrameWork = new Absences(_logic);

            //Request 8168061
            ArrayList absences = absencesFrameWork.GetAbsencesArrayList(startDate, endDate, idEmployee, false);

            TimeSpan totalWorkHoursThatCountToEffectiveHours = new TimeSpan(0, 0, 0);

            if (absences == null)
                return new TimeSpan(0, 0, 0);

            if (absences.Count == 0)
                return new TimeSpan(0, 0, 0);

            for (int i = 0; i < absences.Count; i++)
            {
                Absences absence = (Absences)absences[i];
                // Sums the absences that are not flagged DiscountFromExpectedHours, again keeping
                // only their Hours and Minutes components.
                if (!absence.DiscountFromExpectedHours)
                {
                    totalWorkHoursThatCountToEffectiveHours = totalWorkHoursThatCountToEffectiveHours.Add(new TimeSpan(absence.TimeAbsence.Hours, absence.TimeAbsence.Minutes, 0));
                }
            }

            return totalWorkHoursThatCountToEffectiveHours;
        }


        /// <summary>
        /// Function to close days for employees in automatic
        /// </summary>
        /// <param name="idEmployee">Employee to close</param>
        /// <param name="date">Date to close</param>
        /// <param name="dtMoviments">Moviments of the day</param>
        /// <param name="dtSchedule">Schedule of the day</param>
        /// <param name="startOfDay">start of the day</param>
        /// <param name="endOfDay">end of the day</param>
        /// <param name="driveHour">if drive hour</param>
        public bool AutomaticCloseDays(string idEmployee, DateTime date, DataTable dtMoviments, DataTable dtSchedule, DateTime startOfDay, DateTime endOfDay, bool driveHour = false)
        {
            // Expects at least one movement and one schedule row; it only acts when the day's last
            // movement is an entry, that is, the employee never left.
            if (Utils.IsEntryMovement(dtMoviments.Rows[dtMoviments.Rows.Count - 1]["movimentType"].ToString(), false))
            {
                if ("0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" != dtSchedule.Rows[0]["idSchedules"].ToString())
                {
                    // Exempt schedules get an exit timed to reach minWorkHours; other schedules
                    // get an exit at the scheduled exit hour.
                    if (Convert.ToBoolean(dtSchedule.Rows[0]["isento"]))
                    {
                        DateTime minWorkHours = Convert.ToDateTime(dtSchedule.Rows[0]["minWorkHours"]);
                        TimeSpan minWorkHoursTS = TimeSpan.Parse(minWorkHours.ToString("HH:mm:ss"));
                        // The open last entry has no exit yet, so it adds nothing here; passing
                        // null for todaySchedule skips the break credit step.
                        TimeSpan workedHours = CalculateWorkHours(dtMoviments, date, endOfDay, dtSchedule, startOfDay, endOfDay, null, driveHour);

                        if (minWorkHoursTS > workedHours)
                        {
                            TimeSpan difference = minWorkHoursTS - workedHours;

                            DateTime lastMovimentDate = Convert.ToDateTime(dtMoviments.Rows[dtMoviments.Rows.Count - 1]["date"]);

                            // Example: minWorkHours 08:00, worked 06:30, last entry at 14:00 gives
                            // an automatic exit at 15:30.
                            DateTime datetimeCorrect = lastMovimentDate.AddHours(difference.Hours);
                            datetimeCorrect = datetimeCorrect.AddMinutes(difference.Minutes);
                            lastMovimentDate = datetimeCorrect.AddSeconds(difference.Seconds);
                            
                            // The duplicate check uses the computed exit time, so a rerun for the
                            // same day adds nothing.
                            if (!IsDuplicatedMoviment(lastMovimentDate, idEmployee, false))
                            {
                                _logic.DbMethods.addMoviment(lastMovimentDate, idEmployee, "15fdeb65-f005-4af2-bce3-b65007b2044a", "1b427d1e-48e0-43b4-b960-30020af78eaa", string.Empty, _logic.Parameters.UserAutentication.IdUser, "Saída automática de horário", "0", "", "", true, true, false, true, 0, true, "");
                                Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (automaticOutEmployee) - automatic schedule out moviment added for employee (" + idEmployee + ")!");
                            }
                        }
                    }
                    else
                    {
                        DateTime exitHour = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);
                        // The exit time is the schedule's exit hour placed on the given date,
                        // without any over-midnight shift.
                        DateTime currentTime = new DateTime(date.Year, date.Month, date.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);

                        DateTime lastmovimentDate = Convert.ToDateTime(dtMoviments.Rows[dtMoviments.Rows.Count - 1]["date"]);

                        DateTime timeToSubtractHour = currentTime.AddHours(-1);

                        // Example: scheduled exit 18:00; a last movement at 16:59 leads to an
                        // automatic exit, while one at 17:30 leaves the day open.
                        if (lastmovimentDate < timeToSubtractHour && !IsDuplicatedMoviment(currentTime, idEmployee, false))
                        {
                            // Request - "Opção: “Não fecha tarefas”, nunca fechar tarefas automaticamente ao fechar os dias!"
                            if (_logic.Parameters.AutomaticCloseTask)
                            {
                                DataTable moviment = _logic.DbMethods.GetLastMovimentFromDateTime(1, idEmployee, currentTime.AddSeconds(-1));
                                if (moviment != null && moviment.Rows.Count > 0)
                                {
                                    string movimentTypeLast = moviment.Rows[0]["movimentType"].ToString();
                                    if (movimentTypeLast == "9143b070-d77b-4109-9998-0f3fa0d3e3f6" || movimentTypeLast == "84d060d0-e5a8-45f9-b867-5f3553d9418c")
                                    {
                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Last employee moviment is entry task, forgot to close task. Automatic close");

                                        //Só um fechamento automatico com a mesma task que se cancelou
                                        DataTable lastMovimentExteriorWork = _logic.DbMethods.GetLastMovimentFromDateTimeExteriorWork(1, idEmployee, currentTime);
                                        if (lastMovimentExteriorWork != null && lastMovimentExteriorWork.Rows.Count > 0)
                                        {
                                            String lastMovimentCodigo = lastMovimentExteriorWork.Rows[0]["workCode"].ToString();
                                            DateTime dateTimeBeforeNow = currentTime.AddSeconds(-1);

                                            if (!IsDuplicatedMoviment(dateTimeBeforeNow, idEmployee, false))
                                            {
                                                _logic.DbMethods.addMoviment(dateTimeBeforeNow, idEmployee, "414bd01e-d4f4-4873-a2f2-30b748b36440", "1b427d1e-48e0-43b4-b960-30020af78eaa", "", "4a4ba34f-3395-4544-843c-db227dd9c1fb", "Fecho de tarefa automático com movimento de assiduidade", lastMovimentCodigo, "", "", true, true, false, true, 0, true, "");
                                            }
                                        }
                                    }
                                }
                            }

                            // Added after the optional task close so the task movement (exit minus
                            // one second) sorts before the attendance exit.
                            _logic.DbMethods.addMoviment(currentTime, idEmployee, "15fdeb65-f005-4af2-bce3-b65007b2044a", "1b427d1e-48e0-43b4-b960-30020af78eaa", string.Empty, _logic.Parameters.UserAutentication.IdUser, "Saída automática de horário", "0", "", "", true, true, false, true, 0, true, "");
                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (automaticOutEmployee) - automatic schedule out moviment added for employee (" + idEmployee + ")!");
                        }
                    }
                }
            }

            // Always returns true, whether or not a movement was added.
            return true;
        }



        /// <summary>
        /// Calculates the break time between exit and entry movements of the day
        /// </summary>
        public TimeSpan CalculateBreakHours(DataTable moviments, DateTime date, DateTime exitHourScheduleNextDay)
        {
            // Same scan and cut-off rules as CalculateWorkHours, but it sums the gaps from each
            // exit to the next entry. Example: 09:00 in, 13:00 out, 14:00 in, 18:00 out gives 1h.
            DateTime tempDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

            TimeSpan breakHours = new TimeSpan(0, 0, 0);
            DateTime enter = new DateTime();
            bool firstMovimentType = true;
            bool isEnter = true;

            for (int i = 0; i < moviments.Rows.Count; i++)
            {
                // Rows flagged ignoreToBreakTime are skipped; the column is optional.
                if (moviments.Columns.Contains("ignoreToBreakTime") && moviments.Rows[i]["ignoreToBreakTime"].ToString() != "" && Convert.ToBoolean(moviments.Rows[i]["ignoreToBreakTime"]))
                {
                }
                else
                {
                    string movimentType = moviments.Rows[i]["movimentType"].ToString();
                    DateTime date1 = Convert.ToDateTime(moviments.Rows[i]["date"]);

                    if (_logic.Parameters.IgnoreSecondsOfMovements)
                    {
                        date1 = date1.AddSeconds(-date1.Second).AddMilliseconds(-date1.Millisecond);
                    }

                    if (firstMovimentType)
                    {
                        if (!Utils.IsEntryMovement(movimentType, false))
                        {
                            continue;
                        }
                        else
                        {
                            firstMovimentType = false;
                        }
                    }

                    // With this all hours > entry time and exit hour passed for the next day are not calculated
                    if (isEnter)
                    {
                        if (tempDate < date1 && exitHourScheduleNextDay < date1)
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (tempDate < date1 && Utils.IsEntryMovement(movimentType, false) && exitHourScheduleNextDay < date1)
                        {
                            break;
                        }
                    }

                    if (Utils.IsEntryMovement(movimentType, false))
                    {
                        isEnter = false;
                        // The first entry has no earlier exit, so enter is still DateTime.MinValue
                        // and nothing is added. enter is not reset after an entry, so a second
                        // consecutive entry again measures from the same exit.
                        if (enter != new DateTime())
                        {
                            breakHours += date1 - enter;
                        }                      
                    }
                    else if (Utils.IsExitMovement(movimentType, false))
                    {
                        // Consecutive exits keep only the latest exit time as the start of the
                        // gap.
                        isEnter = true;
                        enter = date1;
                    }
                }
            }

            return breakHours;
        }


        /// <summary>
        /// Update to correct schedule break from movimentTimes
        /// </summary>
        /// <param name="todaySchedule">Today schedule of user</param>
        /// <param name="dateMoviment">Date movement exit</param>
        /// <param name="date">time work date</param>
        /// <param name="startOfDay">starting of day</param>
        /// <param name="endOfDay">ending of day</param>
        /// <returns>Break from day</returns>
        public Breaks GetCorrectBreak(Schedules todaySchedule, DateTime dateMoviment, DateTime date, DateTime startOfDay, DateTime endOfDay)
        {
            // int.MaxValue lets the first candidate within 60 minutes win the nearest-break
            // comparison.
            Breaks todayBreak = null;
            int minutesDifferenceBreak = int.MaxValue;

            // A single break is returned without checking the movement time against it.
            if (todaySchedule.BreaksList.Count == 1)
            {
                todayBreak = (Breaks)todaySchedule.BreaksList[0];
            }
            else
            {
                for (int i = 0; i < todaySchedule.BreaksList.Count; i++)
                {
                    Breaks auxBreak = (Breaks)todaySchedule.BreaksList[i];
                    // The first break whose window from StartEntryHour to StopEntryHour contains
                    // the movement wins at once.
                    if (dateMoviment >= auxBreak.StartEntryHour && dateMoviment <= auxBreak.StopEntryHour)
                    {
                        todayBreak = auxBreak;
                        break;
                    }
                    else
                    {
                        // Otherwise the break whose EntryHour is nearest wins, if under 60 minutes
                        // away; minutes are truncated (59.9 becomes 59) and ties keep the earlier
                        // break.
                        int diff = (int)(auxBreak.EntryHour - dateMoviment).TotalMinutes;
                        if(diff < 0)
                        {
                            diff *= -1;
                        }

                        if (diff < minutesDifferenceBreak && diff < 60)
                        {
                            minutesDifferenceBreak = diff;
                            todayBreak = auxBreak;
                        }
                    }
                }
            }

            // Null when there are no breaks or no break lies in range or within 60 minutes.
            return todayBreak;
        }
    }
}
