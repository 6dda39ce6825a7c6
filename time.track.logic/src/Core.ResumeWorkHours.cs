/*
 * Recalculates one employee's daily work summary for a given date and writes it through
 * SaveWorkResume. It starts from the stored summary rows for the day and keeps only the first one.
 * A closed day returns early without changes. On the first day of a month it can book an automatic
 * absence that covers the previous month's shortfall. It then works out the day's time window from
 * the current schedule, the previous and next days' schedules and the previous day's stored end of
 * day. Next it loads the movements in that window, optionally closing an open entry automatically.
 * Finally it derives expected, effective, break and extra time in one of several branches
 * (flexible schedule, fixed schedule, no schedule, or vacation/holiday) and passes all of it to
 * the save step.
 */
using System;
using System.Data;
using System.Linq;
using DataLayer;
using log4net;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Gets its result from SaveWorkResume when the employee exists and the day is open. It
        /// returns true early for a closed day and false when the employee or the schedule details
        /// are missing or an exception occurs. Only the date part of date defines the calendar day.
        /// closeDays allows AutomaticCloseDays to run when the movement count is odd.
        /// recalcMovements makes recalcMovs run before the movements are read. dtEmployee may be
        /// null, in which case it is loaded here.
        /// </summary>
        public bool ResumeWorkHours(string idEmployee, DateTime date, bool closeDays, bool recalcMovements,
            DataTable dtEmployee)
        {
            // Any exception escaping the calculation is logged in the catch at the end, and the
            // method then falls through to return false.
            try
            {
                // The lookup range runs from midnight to 23:59:59 of the same day, so only
                // summaries stored for this calendar day are returned.
                DataTable dtResumeWork = _logic.DbMethods.GetWorkResume(date.Date, date.Date.AddDays(1).AddSeconds(-1), idEmployee, "", false, false, false,
                    false, false, false);

                // When more than one summary exists for the day, row 0 is kept as the one to
                // update and every later row is deleted in the database. For example, with 3 rows,
                // rows 1 and 2 are deleted. The in-memory table still holds all of them and is
                // later passed to SaveWorkResume.
                if (dtResumeWork.Rows.Count > 1)
                {
                    for (int i = 1; i < dtResumeWork.Rows.Count; i++)
                    {
                        // The row id is read as a string because the delete method takes the id in
                        // that form.
                        var idResumeWork=dtResumeWork.Rows[i]["idWorkResume"].ToString();
                        _logic.DbMethods.delWorkResume(idResumeWork);
                    }
                }
                
                // "0" is the id handed to SaveWorkResume when no stored summary exists for the
                // day.
                string idWorkResume = "0";
                string commentsWorkResume = string.Empty;
                bool isClosedWork = false;
                bool isHoursManual = false;
                // This fallback is passed to SaveWorkResume unchanged when there is no stored row
                // or when the column cannot be converted.
                DateTime hoursManualValue = new DateTime(1800, 1, 1, 0, 0, 0);
                // Set to true only when a missing break is deducted from effective time in one of
                // the scheduled branches below.
                var diretFirstEntryLunch = false;
                // Read from the stored summary and passed on to CalculateWorkHours and
                // AutomaticCloseDays.
                bool isDriveHour = false;
                
                if (dtResumeWork != null && dtResumeWork.Rows.Count != 0)
                {
                    // All carried-over values come from row 0, the row kept by the deletion loop
                    // above.
                    idWorkResume = dtResumeWork.Rows[0]["idWorkResume"].ToString();
                    commentsWorkResume = dtResumeWork.Rows[0]["comments"].ToString();
                    // The stored comments are replaced by a fixed marker, and the calculation
                    // branches below append further markers to it.
                    commentsWorkResume = "|| RECALCULATED ||";
                    // Each column is converted in its own try block, so a DBNull or unconvertible
                    // value resets only that one field to its default and leaves the rest of the
                    // row usable.
                    try
                    {
                        isClosedWork = Convert.ToBoolean(dtResumeWork.Rows[0]["closed"]);
                    }
                    catch
                    {
                        isClosedWork = false;
                    }
                    try
                    {
                        isHoursManual = Convert.ToBoolean(dtResumeWork.Rows[0]["extraHoursManual"]);
                    }
                    catch
                    {
                        isHoursManual = false;
                    }
                    try
                    {
                        hoursManualValue = Convert.ToDateTime(dtResumeWork.Rows[0]["extraHoursManualValue"]);
                    }
                    catch
                    {
                        hoursManualValue = new DateTime(1800, 1, 1, 0, 0, 0);
                    }
                    // driveHour is parsed from its string form with Utils.GetBoolFromString rather
                    // than Convert.ToBoolean.
                    isDriveHour = Utils.GetBoolFromString(dtResumeWork.Rows[0]["driveHour"].ToString());
                }
                
                // A closed day is not recalculated or saved. The method sets the shared
                // IgnoredRecalc flag on Core and reports success, so callers can tell this case
                // from a normal save.
                if (isClosedWork) //dias fechados n percisam de ser recalculados
                {
                    IgnoredRecalc = true;
                    return true;
                }


                #region absences
                // The monthly absence adjustment runs in its own try block, so a failure there is
                // logged and the daily calculation still continues.
                try
                {
                    // The adjustment runs only when AddMonthlyAbsence is enabled and only when the
                    // date being processed is the first day of a month.
                    if (_logic.Parameters.AddMonthlyAbsence)
                    {
                        //verificar se tem ajuste nas ultimas horas do dia anterior
                        if (date.Day == 1)
                        {
                            //estamos a tratar do primeiro dia do mes 
                            //obter horas esperadas e feitas no mes anterior
                            var prevMonth = date.AddMonths(-1);
                            // initDate is midnight on the first day of the previous month, and
                            // endDate is one second before the first of the current month, i.e.
                            // 23:59:59 on the previous month's last day.
                            var initDate = new DateTime(prevMonth.Year, prevMonth.Month, 1);
                            var endDate=initDate.AddMonths(1).AddSeconds(-1);
                            // Every daily summary of the previous month is loaded so its expected
                            // and worked minutes can be totalled below.
                            DataTable dtPrevResumes =_logic.DbMethods.GetWorkResume(initDate,endDate,idEmployee,"",false,false,false,false,false,false);
                            int timeAllowed = 0;
                            int timeGiven = 0;

                            // Absences on the previous month's last day are checked first. Those
                            // with the same reason id and empty comments that this block writes
                            // below are deleted, so rerunning the recalculation replaces the
                            // automatic absence instead of stacking a second one.
                            var dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, endDate.AddDays(-1),endDate, date, false, true,false);
                            if (dtAbsences != null && dtAbsences.Rows.Count > 0)
                            {
                                //remover ausencias automaticas
                                for (int i = 0; i < dtAbsences.Rows.Count; i++)
                                {
                                    // Errors on a single absence row are swallowed, so one bad row
                                    // does not stop the others from being checked.
                                    try
                                    {
                                        var idReason = dtAbsences.Rows[i]["idReason"].ToString();
                                        var comments = dtAbsences.Rows[i]["comments"].ToString();
                                        if (idReason == "64696ecc-4ffd-4e76-b646-67b947444cbd" && comments.Trim() == string.Empty)
                                        {
                                            _logic.DbMethods.delEmployeeAbsences(idEmployee,dtAbsences.Rows[i]["idAbsences"].ToString());
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        
                                    }
                                }
                            }
                            
                            // The expected, effective and extra columns are parsed as integers and
                            // compared further down with absence hours*60+minutes, so they are
                            // summed here in the same minute units.
                            if (dtPrevResumes!=null)
                            {
                                foreach (DataRow workResume in dtPrevResumes.Rows)
                                {
                                    timeAllowed += int.Parse(workResume["HoursExpectedWork"].ToString());
                                    timeGiven += int.Parse(workResume["HoursEfectiveWork"].ToString());
                                    // When FullEffectiveHours is off, the extra minutes of each
                                    // day also count as time given.
                                    if (!_logic.Parameters.FullEffectiveHours)
                                    {
                                        timeGiven += int.Parse(workResume["HoursExtra"].ToString());    
                                    }
                                }
                            }

                            // The absence list is reloaded for the whole previous month. Only
                            // absences flagged countToEffectiveHours add their hours*60+minutes to
                            // the time given.
                            dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, initDate,endDate, date, false, true,false);
                            if (dtAbsences != null && dtAbsences.Rows.Count > 0)
                            {
                                for (int i = 0; i < dtAbsences.Rows.Count; i++)
                                {
                                    try
                                    {
                                        if (Convert.ToBoolean(dtAbsences.Rows[i]["countToEffectiveHours"]))
                                        {
                                              timeGiven+=Convert.ToInt32(dtAbsences.Rows[i]["hours"])*60+Convert.ToInt32(dtAbsences.Rows[i]["minutes"]);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        
                                    }
                                }
                            }
                            
                            
                            //calcular se tem em falta horas para fazer a hora que falta
                            var missingforcorrect=timeGiven-timeAllowed;
                            // A negative difference is a shortfall. For example, 9600 minutes
                            // allowed and 9570 given gives -30: ts becomes 30 minutes, and an
                            // absence is written from 30 minutes before endDate up to endDate,
                            // with 0 hours and 30 minutes. A shortfall of one full day or more
                            // (ts.Days of 1 or higher) writes nothing.
                            if (missingforcorrect<0)  //se tem hora a menos, realiza no ultimo dia do periodo anterior
                            {
                                var ts = TimeSpan.FromMinutes(missingforcorrect*-1);
                                if (ts.Days<1) //save absence
                                {
                                    // The absence uses the fixed reason id with empty comments,
                                    // which is exactly what the cleanup above deletes.
                                    // AutomaticApproveSystemFaults is passed as both approval
                                    // arguments.
                                    _logic.DbMethods.addEmployeeAbsences(idEmployee,endDate.AddMinutes(missingforcorrect),endDate,1,"64696ecc-4ffd-4e76-b646-67b947444cbd"
                                        ,string.Empty,_logic.Parameters.AutomaticApproveSystemFaults,ts.Hours,ts.Minutes,"",out var idNew,_logic.Parameters.AutomaticApproveSystemFaults);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    
                    // Log lines are prefixed with the account id only when the data layer runs in
                    // cloud mode, a pattern repeated in every log call in this method.
                    Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "",e);
                }
#endregion
                
                // This initial schedule id stays in place when HasEmployeeSchedule finds nothing.
                // The branches below compare against it to choose the path for a day without a
                // schedule.
                string idScheduleDetail = "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af";
                bool isencao = false;
                bool vacationsIsento = false;
                bool absenceIsento = false;
                bool isLate = false;
                bool isFault = false;

                // This default is what SaveWorkResume receives when the fixed-schedule branch does
                // not compute a lateness value.
                DateTime hourLate = new DateTime(1900,1,1,0,0,0);
                // The initial reason id is kept when no branch assigns another one, for example on
                // a flexible day with no movements.
                string resumeReason = "787b6557-0ebc-4309-9545-93c15d26323a";
                // expectedWorkTime starts from the schedule minimum and is reduced by absences,
                // vacations and holidays. effectiveWorkTime is the worked time, capped at the
                // expected time. totalWorkTime holds the part counted beyond the expected time.
                TimeSpan expectedWorkTime = default(TimeSpan);
                TimeSpan effectiveWorkTime = default(TimeSpan);
                TimeSpan totalWorkTime = default(TimeSpan);
                // workDuration keeps the worked time after any break deduction but before it is
                // split into effective and extra time.
                TimeSpan workDuration = default(TimeSpan);
                // expectedBreakTime and missingBreakTime come from the schedule breaks, while
                // breakTime is the break measured from movements.
                TimeSpan expectedBreakTime = default(TimeSpan);
                TimeSpan missingBreakTime = default(TimeSpan);
                TimeSpan breakTime = default(TimeSpan);
                // Sums only the absences that are not excluded by reason id, and is used to decide
                // whether a day without movements is a fault.
                TimeSpan totalAbsenceHours = default(TimeSpan);

                // Callers that already hold the employee row can pass it in to avoid this extra
                // database query.
                if (dtEmployee == null)
                {
                    dtEmployee = _logic.DbMethods.getEmployee(idEmployee);
                }

                // An empty or missing employee table skips the whole calculation; the else at the
                // end logs it and the method returns false.
                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                {
                    Shared.Log.Info((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") +
                                       string.Format("CALCULATE WORK HOURS - employee ({0}, {1}, {2}) on date {3}",
                                     idEmployee, dtEmployee.Rows[0]["number"], dtEmployee.Rows[0]["name"],
                                           Utils.DateTimeToStringOnlyDate(date)));

                    // Exceptions for the day are marked as ignored before recalculation, and
                    // CheckExceptions runs again once the movements are loaded.
                    _logic.DbMethods.setExceptionsIgnored(idEmployee, date);

                    // These defaults give a window from midnight to 23:59:59 of the date. Both
                    // branches below overwrite the window.
                    DateTime hourToChangeDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    var minutesToAvoidBreak= 0;
                    DateTime startWorkDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    DateTime stopWorkDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
                    bool scheduleStartDayYesterday = false;
                    bool removeLunchHour = false;
                    TimeSpan hoursAbsences = new TimeSpan(0, 0, 0);
                    DateTime minWorkTime = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    DateTime isentoBreakTime = DateTime.Now.Date;
                    bool weekSchedule = false;
                    TimeSpan minWorkTimeSpan = new TimeSpan(0, 0, 0);
                    bool countAbsenceHours = false;
                    DataTable dtSchedule = null;
                    var dtBreakTime=new DataTable();
                    // HasEmployeeSchedule returns the schedule row plus two exemption flags.
                    // isencao clears fault and absence at the end, and isencao1 is only forwarded
                    // to SaveWorkResume.
                    if (HasEmployeeSchedule(idEmployee, date,out dtSchedule,out isencao,out var isencao1))
                    {
                        idScheduleDetail = dtSchedule.Rows[0]["idSchedules"].ToString();
                        absenceIsento = Convert.ToBoolean(dtSchedule.Rows[0]["isento"]);
                        // hourToChangeDay is the time of day at which this schedule's working day
                        // begins; only its hour and minute are used below.
                        hourToChangeDay = Convert.ToDateTime(dtSchedule.Rows[0]["hourToChangeDay"]);
                        scheduleStartDayYesterday = dtSchedule.Rows[0]["startPreviousDay"] != null && dtSchedule.Rows[0]["startPreviousDay"] != DBNull.Value && Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);
                        minWorkTime = Convert.ToDateTime(dtSchedule.Rows[0]["minWorkHours"]);
                        
                        // The threshold is turned into minutes; for example 06:00 gives 360. When
                        // exactly two counted movements produce less than that, the missing break
                        // is not deducted.
                        DateTime notDiscountBreakIfWorkLessThan = Convert.ToDateTime(dtSchedule.Rows[0]["notDiscountBreakIfWorkLessThan"]);
                        minutesToAvoidBreak = notDiscountBreakIfWorkLessThan.Hour * 60 + notDiscountBreakIfWorkLessThan.Minute;
                        
                        // Only the time of day of minWorkHours is used; for example 08:00:00 gives
                        // an expected time of 8 hours.
                        minWorkTimeSpan = TimeSpan.Parse(minWorkTime.ToString("HH:mm:ss"));
                        expectedWorkTime = minWorkTimeSpan;
                        // With ExtraHoursSundayFullTime, a Sunday expects no work, so all time
                        // worked on it lands in the extra branches.
                        if (_logic.Parameters.ExtraHoursSundayFullTime && date.DayOfWeek==DayOfWeek.Sunday)
                        {
                            expectedWorkTime = new TimeSpan(0,0,0);
                        }
                        // weekSchedule and monthIsento both suppress the fault flag on a
                        // flexible-schedule day without movements.
                        weekSchedule = Convert.ToBoolean(dtSchedule.Rows[0]["weekSchedule"]);
                        countAbsenceHours = Convert.ToBoolean(dtSchedule.Rows[0]["monthIsento"]);

                        dtBreakTime = _logic.DbMethods.getSchedulesBreaks(idScheduleDetail);
                        // GetExpectedBreakTimeFromSchedule returns the expected break and sets
                        // missingBreakTime, which is the amount deducted when the employee records
                        // less break than that.
                        expectedBreakTime =  GetExpectedBreakTimeFromSchedule(dtBreakTime,out missingBreakTime);

                        // When the column is empty, isentoBreakTime stays at today's midnight, so
                        // the time of day used below is 00:00:00.
                        if (dtSchedule.Rows[0]["isentoBreakTime"].ToString() != "")
                        {
                            isentoBreakTime = Convert.ToDateTime(dtSchedule.Rows[0]["isentoBreakTime"]);
                        }

                        // On a flexible schedule, the expected and the missing break both become
                        // the time of day of isentoBreakTime, replacing the values from the break
                        // rows.
                        if (absenceIsento)
                        {
                            expectedBreakTime = TimeSpan.Parse(isentoBreakTime.ToString("HH:mm:ss"));
                            missingBreakTime = expectedBreakTime;
                        }

                        // The window starts at the date plus hourToChangeDay, moves back one day
                        // when startPreviousDay is set, and ends 24 hours minus one second later.
                        // For example, 06:00 gives date 06:00:00 to the next day 05:59:59; with
                        // startPreviousDay it becomes the previous day 06:00:00 to date 05:59:59.
                        startWorkDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                        startWorkDate = startWorkDate.AddHours(hourToChangeDay.Hour).AddMinutes(hourToChangeDay.Minute); 
                        if (scheduleStartDayYesterday==true)
                        {
                            startWorkDate = startWorkDate.AddDays(-1);
                        }

                        stopWorkDate = startWorkDate.AddDays(1).AddSeconds(-1);

                    }
                    else
                    {
                        // Without a schedule, VerifyHourToChangeDayWithoutSchedule supplies the
                        // start hour and the previous-day flag, and the window is then built the
                        // same way.
                        hourToChangeDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                        var defaultStartWorkHour =
                            VerifyHourToChangeDayWithoutSchedule(idEmployee, date, hourToChangeDay,out scheduleStartDayYesterday);
                        startWorkDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                        startWorkDate = startWorkDate.AddHours(defaultStartWorkHour.Hour).AddMinutes(defaultStartWorkHour.Minute); 
                        if (scheduleStartDayYesterday==true)
                        {
                            startWorkDate = startWorkDate.AddDays(-1);
                        }

                        stopWorkDate = startWorkDate.AddDays(1).AddSeconds(-1);
                    }

                    // The Schedules object loads its breaks for the final-looking window now.
                    // Later adjustments to the window do not reload it, and it is passed to
                    // CalculateWorkHours, verifyLate and SaveWorkResume.
                    Schedules sch=new Schedules(_logic,idScheduleDetail);
                    sch.LoadScheduleBreaks(startWorkDate,stopWorkDate);
                    
                    //check the previous day schedule, to validate start date for today schedule
                    var prevDate = date.AddDays(-1);
                    // If yesterday had a real schedule, yesterday's window is rebuilt. When that
                    // window ends after today's start, today's start moves to one second after it,
                    // so no movement falls in both days. For example, if yesterday ends today at
                    // 07:59:59 and today starts at 06:00, today's start becomes 08:00:00.
                    if (HasEmployeeSchedule(idEmployee, prevDate,out var dtScheduleAux,out var noIsencao,out var noisencao1)
                        && dtScheduleAux.Rows[0]["idSchedules"].ToString()!="0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        DateTime minHourToChange =
                            Convert.ToDateTime(dtScheduleAux.Rows[0]["hourToChangeDay"]);
                        bool minstartPreviousDay = Convert.ToBoolean(dtScheduleAux.Rows[0]["startPreviousDay"]);

                        DateTime wDate = new DateTime(prevDate.Year, prevDate.Month, prevDate.Day, 0, 0, 0);
                        wDate = wDate.AddHours(minHourToChange.Hour).AddMinutes(minHourToChange.Minute); 
                        if (minstartPreviousDay==true)
                        {
                            wDate = wDate.AddDays(-1);
                        }

                        var endtime = wDate.AddDays(1).AddSeconds(-1);
                        if (startWorkDate < endtime)
                        {
                            startWorkDate = endtime.AddSeconds(1);  
                        }

                        // Only a day without a schedule has its stop recomputed to 24 hours after
                        // the shifted start; a scheduled day keeps its own stop.
                        if (idScheduleDetail=="0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                        {
                            stopWorkDate = startWorkDate.AddDays(1).AddSeconds(-1);
                        }
                        
                    }

                    // For a day without a schedule, the next day's scheduled start clamps the
                    // stop: if the stop lies after it, the stop becomes one second before the next
                    // day starts.
                    if (idScheduleDetail == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        var nextDate = date.AddDays(1);
                        if (HasEmployeeSchedule(idEmployee, nextDate,out var dtScheduleNext,out noIsencao,out noisencao1))
                        {
                            DateTime nextDayHourToChange =Convert.ToDateTime(dtScheduleNext.Rows[0]["hourToChangeDay"]);
                            bool nextStartPreviousDay = Convert.ToBoolean(dtScheduleNext.Rows[0]["startPreviousDay"]);
                            DateTime wDateNext = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, 0, 0, 0);
                            wDateNext = wDateNext.AddHours(nextDayHourToChange.Hour).AddMinutes(nextDayHourToChange.Minute); 
                            if (nextStartPreviousDay==true)
                            {
                                wDateNext = wDateNext.AddDays(-1);
                            }

                            var endtime = wDateNext.AddDays(1).AddSeconds(-1);
                            if (stopWorkDate > wDateNext)
                            {
                                stopWorkDate = wDateNext.AddSeconds(-1);
                            }

                        }
                    }

                    //verificar se o dia anterior é frol fecha dia
                    var dtPrevResume=_logic.DbMethods.GetWorkResume(date.AddDays(-1),date.AddDays(-1),idEmployee,"",false,false,false,false,false,false);
                    // The previous day's stored endOfDay overrides the window. The start moves to
                    // one second after it, and if it also lies past the stop, start and stop both
                    // become that same instant.
                    if (dtPrevResume != null && dtPrevResume.Rows.Count > 0)
                    {
                        DateTime prevStartDate =
                            Convert.ToDateTime(dtPrevResume.Rows[0]["startOfDay"]);
                        DateTime prevEndDate = Convert.ToDateTime(dtPrevResume.Rows[0]["endOfDay"]);

                        if (prevEndDate > startWorkDate)
                        {
                            startWorkDate = prevEndDate.AddSeconds(1);
                        }

                        if (prevEndDate > stopWorkDate)
                        {
                            stopWorkDate = prevEndDate.AddSeconds(1);
                        }
                    }

                    // recalcMovs runs with the final window and before the movements are read, so
                    // its results are included in the query below.
                    if (recalcMovements)
                    {
                        recalcMovs(idEmployee,date,startWorkDate,stopWorkDate,idScheduleDetail,dtSchedule);    
                    }

                    // Only movements without a work code inside the window are used for every time
                    // calculation that follows.
                    DataTable dtMoviments =
                        _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee,
                            startWorkDate, stopWorkDate,false);

                    bool existsMoviments = false;
                    if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                    {
                        existsMoviments = true;
                        // An odd count means an entry without a matching exit. When
                        // AutomaticOutOnDayEnd and closeDays both hold, AutomaticCloseDays runs,
                        // and the movements are read again so that whatever it wrote is counted.
                        if(_logic.Parameters.AutomaticOutOnDayEnd && (dtMoviments.Rows.Count % 2 != 0) & closeDays)
                        {
                            AutomaticCloseDays(idEmployee, date, dtMoviments, dtSchedule, startWorkDate, stopWorkDate, isDriveHour);
                            dtMoviments = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee,
                                startWorkDate, stopWorkDate, false);
                        }
                    }

                    // CheckExceptions receives the final movement list after any automatic
                    // closing.
                    CheckExceptions(idEmployee,date,dtMoviments);

                    bool existExceptionsNotTrated = false;
                    // A count that is still odd is only flagged for SaveWorkResume; the
                    // calculation continues with the unpaired movements.
                    if (dtMoviments.Rows.Count % 2 != 0)
                    {
                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (resumeWorkHours) - unable" +
                                           " to calculate work hours because exist exceptions not trated.");
                        existExceptionsNotTrated = true;
                    }

                    // A missing or unconvertible removeLunchHour column on the employee row is
                    // treated as false and logged instead of failing the day.
                    try
                    {
                        removeLunchHour =
                               Convert.ToBoolean(dtEmployee.Rows[0]["removeLunchHour"]);
                    }
                    catch (Exception e)
                    {
                        removeLunchHour = false;
                        Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") +
                                           "removeLunchHour not defined for employee (id):  " +
                                           idEmployee, e);
                    }

                    // This second flag deducts the missing break only when no break was measured
                    // and exactly two counted movements exist; a bad value falls back to false.
                    bool removeLunchHourWithoutMoviments = false;
                    try { removeLunchHourWithoutMoviments =
                            Convert.ToBoolean(dtEmployee.Rows[0]["removeLunchHourWithoutMoviments"]); }
                    catch (Exception e)
                    {
                        removeLunchHourWithoutMoviments = false;
                        Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "removeLunchHourWithoutMoviments not defined for employee (id):  " + idEmployee, e);
                    }

                    bool isHoliday = false;
                    bool isHolidayAsHalfDay = false;
                    string descriptionHoliday = string.Empty;
                    
                    // VerifyHolidays also reports whether the holiday counts as a half day, which
                    // halves the expected time in the holiday branch.
                    isHoliday = VerifyHolidays(date, idEmployee, out isHolidayAsHalfDay, out descriptionHoliday);

                    #region get expected that absences
                    DataTable dtAbsences = new DataTable();
                    // The absence lookup uses the computed window rather than the calendar day,
                    // and also receives the flexible-schedule flag.
                    bool isAbsence = IsEmployeeOnAbsenceForDate(idEmployee, date,out dtAbsences, startWorkDate, stopWorkDate, absenceIsento);
                    if (isAbsence)
                    {
                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + 
                                         idEmployee + " is on absences on date:" + Utils.DateTimeToString(date));

                        for (int i = 0; i < dtAbsences.Rows.Count; i++)
                        {
                            // Absences with any of the six listed reason ids are skipped. Every
                            // other absence flagged discountFromExpectedHours lowers the expected
                            // time; for example, 8h expected with a 2h30 absence leaves 5h30.
                            if (dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbb"
                                && dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbc"
                                && dtAbsences.Rows[i]["idReason"].ToString() != "de0032ab-357b-42e9-9188-d61592dbe2c5"
                                && dtAbsences.Rows[i]["idReason"].ToString() != "ecc9338f-64ed-4ce0-84df-4be195cd4757"
                                && dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbd"
                                 && dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbe"
                                )
                            {
                                if (Convert.ToBoolean(dtAbsences.Rows[i]["discountFromExpectedHours"]))
                                {
                                    expectedWorkTime = expectedWorkTime.Subtract(new TimeSpan(
                               Convert.ToInt32(dtAbsences.Rows[i]["hours"])
                               , Convert.ToInt32(dtAbsences.Rows[i]["minutes"]), 0));
                                }
                            }

                            // The same six reason ids are excluded here, but the remaining
                            // absences add to totalAbsenceHours whether or not they discount the
                            // expected time.
                            if (dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbb"
                                && dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbc"
                                && dtAbsences.Rows[i]["idReason"].ToString() != "de0032ab-357b-42e9-9188-d61592dbe2c5"
                                && dtAbsences.Rows[i]["idReason"].ToString() != "ecc9338f-64ed-4ce0-84df-4be195cd4757"
                                && dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbe"
                                && dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbd")
                            {
                                totalAbsenceHours = totalAbsenceHours.Add(new TimeSpan(
                               Convert.ToInt32(dtAbsences.Rows[i]["hours"])
                               , Convert.ToInt32(dtAbsences.Rows[i]["minutes"]), 0));
                            }
                        }                        

                        // Absences longer than the expected time are clamped; for example, 8h
                        // minus two 5h absences gives -2h, which becomes zero.
                        if (expectedWorkTime.TotalMinutes < 0)
                        {
                            expectedWorkTime = new TimeSpan(0, 0, 0);
                        }
                    }
                    else
                    {
                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + 
                                         idEmployee + " isnt on absences on date:" + Utils.DateTimeToString(date));
                    }
#endregion

                    #region get expected vacations time
                    // vacationTotalTime is returned by IsEmployeeOnVacations but the logic below
                    // relies only on the flag.
                    bool isVacation = IsEmployeeOnVacations(idEmployee, date,out var vacationTotalTime);
                    if (isVacation)
                    {
                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + 
                                         idEmployee + " is on vacations on date:" + Utils.DateTimeToString(date));
                    }
                    else
                    {
                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + 
                                         idEmployee + " isnt on vacations on date:" + Utils.DateTimeToString(date));
                    }

                    // When DiscountVacationsIfWork is set and the employee recorded movements on a
                    // vacation day, a vacation of one day or more is deleted. The year's used days
                    // drop by numberDays (10 used and 1 day gives 9), and the day is then
                    // calculated as a normal working day.
                    if (isVacation && _logic.Parameters.DiscountVacationsIfWork && existsMoviments)
                    {
                        DateTime dtVacationsBegin = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                        DateTime dtVacationsEnd = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

                        DataTable dtVacations =
                            _logic.DbMethods.getEmployeeVacationsByPeriod(idEmployee, dtVacationsBegin,
                                dtVacationsEnd);

                        if (dtVacations != null && dtVacations.Rows.Count > 0)
                        {
                            var idVac = dtVacations.Rows[0]["idVacations"].ToString();
                            var nDays = Convert.ToDouble(dtVacations.Rows[0]["numberDays"]);

                            // A vacation record of less than one day is left in place, so
                            // isVacation stays true and the day goes to the vacation/holiday
                            // branch.
                            if (nDays >= 1)
                            {
                                _logic.DbMethods.delEmployeeVacations(idEmployee, idVac);

                                var dtVacationsResume =
                                    _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, date.Year);
                                if (dtVacationsResume != null && dtVacationsResume.Rows.Count > 0)
                                {
                                    _logic.DbMethods.UpdateVacationsResume(dtVacationsResume.Rows[0]["idVacationsResume"].ToString(),
                                        idEmployee, date.Year, Convert.ToDouble(dtVacationsResume.Rows[0]["total"])
                                        , Convert.ToDouble(dtVacationsResume.Rows[0]["used"]) - nDays, Convert.ToDouble(dtVacationsResume.Rows[0]["older"]), dtVacationsResume.Rows[0]["code"].ToString()
                                        , dtVacationsResume.Rows[0]["notes"].ToString());
                                }

                                isVacation = false;
                            }
                        } 
                    }
#endregion

                    // Because && binds tighter than ||, this branch runs when there is no vacation
                    // and either there is no holiday or HolidayAsNormalDayIfEmployeeHasSchedule is
                    // on with a real schedule. Every other case goes to the vacation/holiday
                    // branch.
                    if (!isVacation && (!isHoliday || _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule
                                                   && idScheduleDetail != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af"))
                    {
                        if (idScheduleDetail != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                        {
                            // A schedule id without schedule rows aborts the day with false, and
                            // nothing is saved.
                            if (dtSchedule == null || dtSchedule.Rows.Count == 0)
                            {
                                if (dtSchedule != null)
                                {
                                    Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" +
                                                     idEmployee + " error finding schedule details from scheduleID:" + idScheduleDetail);
                                }
                                else
                                {
                                    Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - Employee:" +
                                                     idEmployee + " error finding schedule details from scheduleID:" + idScheduleDetail);
                                }

                                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - Employee:" + idEmployee +
                                                 " not found!");
                                return false;
                            }

                            // On a fixed schedule, ProccessTimeAndMovsFromBreaks can replace
                            // dtMoviments through ref before the movements are counted. Its break
                            // outputs stay local to this block.
                            if (!absenceIsento)
                            {
                                var breakTimeFromMovs = default(TimeSpan);
                                var dtBreakMovs = new DataTable();
                                ProccessTimeAndMovsFromBreaks(idEmployee, dtBreakTime, startWorkDate, stopWorkDate, false,
                                    ref dtMoviments, ref breakTimeFromMovs, ref dtBreakMovs);
                            }

                            // hourCounts counts the movements whose ignoreToBreakTime column
                            // equals 'False'. If the column is missing, Select throws and all rows
                            // are counted instead.
                            int hourCounts = 0;
                            if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                            {
                                try
                                {
                                    hourCounts = dtMoviments.Select("ignoreToBreakTime = 'False'").Length;
                                }
                                catch (Exception e)
                                {
                                    Shared.Log.Error("Error getting number os break movs, assume all", e);
                                    hourCounts = dtMoviments.Rows.Count;
                                }
                            }

                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" +
                                             idEmployee + " success selecting schedule details from scheduleID:" + idScheduleDetail);

                            // The flexible-schedule branch compares worked time only against the
                            // minimum hours, with no entry or exit limits.
                            if (absenceIsento)
                            {
                                if (existsMoviments)
                                {
                                    // CalculateWorkHours gives the worked time inside the window,
                                    // and CalculateBreakHours measures the break from the same
                                    // movements.
                                    effectiveWorkTime = CalculateWorkHours(dtMoviments, date, stopWorkDate, dtSchedule, startWorkDate, stopWorkDate, sch, isDriveHour);
                                    breakTime = CalculateBreakHours(dtMoviments, date, stopWorkDate);

                                    // handle break time
                                    if (missingBreakTime.TotalMinutes > 0)
                                    {
                                        // removeLunchHour alone enables the deduction; otherwise
                                        // it needs the second flag, no measured break and exactly
                                        // two counted movements.
                                        if (removeLunchHour || removeLunchHourWithoutMoviments && breakTime.TotalMinutes == 0 && hourCounts == 2)
                                        {
                                            bool applyMissingTime = true;

                                            // For example, with a 360-minute threshold and two
                                            // movements covering 5 hours, no break is deducted.
                                            if (minutesToAvoidBreak > 0 && hourCounts == 2 && effectiveWorkTime.TotalMinutes < minutesToAvoidBreak)
                                            {
                                                applyMissingTime = false;
                                            }

                                            // Only the untaken part of the break is removed, with
                                            // a floor of zero. For example, a 1h missing break,
                                            // 20min taken and 8h worked gives 7h20.
                                            if (applyMissingTime && breakTime < missingBreakTime)
                                            {
                                                diretFirstEntryLunch = true;
                                                if ((effectiveWorkTime - (missingBreakTime - breakTime)) <=
                                                    new TimeSpan(0, 0, 0))
                                                {
                                                    effectiveWorkTime = new TimeSpan(0, 0, 0);
                                                }
                                                else
                                                {
                                                    effectiveWorkTime -= (missingBreakTime - breakTime);
                                                }
                                            }
                                        }
                                    }

                                    // workDuration keeps the post-deduction time before it is
                                    // split into effective and extra below.
                                    workDuration = effectiveWorkTime;

                                    // A zero minimum means there is no expected time to compare
                                    // against, so only a marker is appended and the reason stays
                                    // at its initial value.
                                    if (minWorkTimeSpan == new TimeSpan(0, 0, 0))
                                    {
                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + 
                                                     idEmployee + " is isento from schedule(" + idScheduleDetail + ") on date:" + Utils.DateTimeToString(date) + "!");
                                        commentsWorkResume += "|| doesnt have a espected work hours";
                                    }
                                    else
                                    {
                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + 
                                                         idEmployee + " is isento but need to work " + minWorkTimeSpan.ToString() + "hours - from schedule(" + idScheduleDetail + ") on date:" + Utils.DateTimeToString(date) + "!");

                                        // GetAbsencesTotalTimeForDay returns the absence total,
                                        // the time for other reasons and hoursAbsences, which goes
                                        // to the save step. The target is the expected time plus
                                        // the other-reason time, and absences are capped at that
                                        // target.
                                        if (effectiveWorkTime < expectedWorkTime)
                                        {
                                            TimeSpan absenceHoursTotal = GetAbsencesTotalTimeForDay(idEmployee, date,
                                                out var otherReasonTotalTime,out hoursAbsences);
                                            
                                            TimeSpan workMinimumExpectedPeriod = expectedWorkTime;
                                            workMinimumExpectedPeriod = workMinimumExpectedPeriod.Add(otherReasonTotalTime);

                                            if (absenceHoursTotal > workMinimumExpectedPeriod)
                                            {
                                                absenceHoursTotal = workMinimumExpectedPeriod;
                                            }

                                            // If work plus absences reaches the target, the
                                            // surplus becomes extra time and is taken off
                                            // effective time. For example, 8h expected, 6h worked
                                            // and 3h absent gives 9h total, 1h extra and 5h
                                            // effective. Otherwise the day is marked as short.
                                            if ((effectiveWorkTime.Add(absenceHoursTotal) >= workMinimumExpectedPeriod))
                                            {
                                                var totalWork = effectiveWorkTime.Add(absenceHoursTotal);
                                                totalWorkTime = totalWork.Subtract(workMinimumExpectedPeriod);

                                                if (effectiveWorkTime > totalWorkTime)
                                                {
                                                    effectiveWorkTime = effectiveWorkTime - totalWorkTime;
                                                }

                                                commentsWorkResume += "|| Work Extra Hours";
                                                resumeReason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                                            }
                                            else
                                            {
                                                commentsWorkResume += "|| not Work Expected Hours";
                                                resumeReason = "cf4d81d2-7c9f-46bb-86ac-6b89ff6b267a";
                                            }
                                        }                            
                                        else if (effectiveWorkTime > expectedWorkTime)
                                        {
                                            TimeSpan absenceHoursTotal = GetAbsencesTotalTimeForDay(idEmployee, date,
                                                out var otherReasonTotalTime,out hoursAbsences);
                                            TimeSpan workMinimumExpectedPeriod = expectedWorkTime;
                                            workMinimumExpectedPeriod = workMinimumExpectedPeriod.Add(otherReasonTotalTime);

                                            if (absenceHoursTotal.TotalMinutes > 0 && (effectiveWorkTime.Add(absenceHoursTotal) >= workMinimumExpectedPeriod))
                                            {
                                                var totalWork = effectiveWorkTime.Add(absenceHoursTotal);
                                                totalWorkTime = totalWork.Subtract(workMinimumExpectedPeriod);

                                                if (effectiveWorkTime > totalWorkTime)
                                                {
                                                    effectiveWorkTime = effectiveWorkTime - totalWorkTime;
                                                }

                                                commentsWorkResume += "|| Work Extra Hours";
                                                resumeReason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                                            }
                                            else
                                            {
                                                commentsWorkResume += "|| Work Extra Hours";
                                                totalWorkTime = effectiveWorkTime - expectedWorkTime;
                                                effectiveWorkTime = effectiveWorkTime - totalWorkTime;
                                                resumeReason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                                            }
                                        }
                                        else
                                        {
                                            // Worked time that equals the expected time exactly
                                            // gets this reason with no extra time.
                                            resumeReason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40";
                                        }
                                    }
                                }
                                else if (!(weekSchedule | countAbsenceHours) && totalAbsenceHours.TotalMinutes == 0)
                                {
                                    isFault = true;
                                }
                            }
                            else
                            {
                                // entryLimit is the entry hour minus the start tolerance, and
                                // exitLimit is the exit hour plus the stop tolerance. For example,
                                // 09:00 minus 01:00 gives 08:00, and 18:00 plus 02:00 gives 20:00.
                                DateTime scheduleEntryHour = Convert.ToDateTime(dtSchedule.Rows[0]["entryHour"]);
                                DateTime scheduleStartEntryHour = Convert.ToDateTime(dtSchedule.Rows[0]["startEntryHour"]);
                                DateTime entryLimit = scheduleEntryHour.AddHours(-scheduleStartEntryHour.Hour)
                                    .AddMinutes(-scheduleStartEntryHour.Minute).AddSeconds(-scheduleStartEntryHour.Second);

                                DateTime scheduleExitHour = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);
                                DateTime scheduleStopExitHour = Convert.ToDateTime(dtSchedule.Rows[0]["stopExitHour"]);
                                DateTime exitLimit = scheduleExitHour.AddHours(scheduleStopExitHour.Hour)
                                    .AddMinutes(scheduleStopExitHour.Minute).AddSeconds(scheduleStopExitHour.Second);

                                // True when the widened exit falls earlier than the entry limit or
                                // moves to a later day, for example 23:00 plus 02:00 ending at
                                // 01:00. It selects how hourLate is built below.
                                bool exitBeforeEntryLimit = exitLimit < entryLimit || exitLimit.Day > entryLimit.Day;

                                if (existsMoviments)
                                {
                                    effectiveWorkTime = CalculateWorkHours(dtMoviments, date, stopWorkDate, dtSchedule, startWorkDate, stopWorkDate, sch, isDriveHour);
                                    breakTime = CalculateBreakHours(dtMoviments, date, stopWorkDate);

                                    bool lastMovAfterBreakEntry = false;
                                    bool firstMovBeforeBreakExit = false;
                                    // The first and last rows of the movement table stand for the
                                    // start and end of the worked span.
                                    DateTime firstMovDate = Convert.ToDateTime(dtMoviments.Rows[0]["date"]);
                                    DateTime lastMovDate = Convert.ToDateTime(dtMoviments.Rows[dtMoviments.Rows.Count - 1]["date"]);

                                    // Each break's entry is placed on the last movement's day and
                                    // its exit on the first movement's day, then shifted by a day
                                    // if needed to fall inside the window. Either flag becomes
                                    // true if any break qualifies, meaning the worked span crosses
                                    // that break.
                                    if (dtBreakTime != null && dtBreakTime.Rows.Count > 0)
                                    {
                                        for (int i = 0; i < dtBreakTime.Rows.Count; i++)
                                        {
                                            DateTime breakEntry = Convert.ToDateTime(dtBreakTime.Rows[i]["entryHour"]);
                                            DateTime breakExit = Convert.ToDateTime(dtBreakTime.Rows[i]["exitHour"]);

                                            breakEntry = new DateTime(lastMovDate.Year, lastMovDate.Month, lastMovDate.Day,
                                                breakEntry.Hour, breakEntry.Minute, breakEntry.Second);
                                            if (breakEntry < startWorkDate)
                                            {
                                                breakEntry = breakEntry.AddDays(1);
                                            }
                                            if (breakEntry > stopWorkDate)
                                            {
                                                breakEntry = breakEntry.AddDays(-1);
                                            }
                                            if (lastMovDate > breakEntry)
                                            {
                                                lastMovAfterBreakEntry = true;
                                            }

                                            breakExit = new DateTime(firstMovDate.Year, firstMovDate.Month, firstMovDate.Day,
                                                breakExit.Hour, breakExit.Minute, breakExit.Second);
                                            if (breakExit < startWorkDate)
                                            {
                                                breakExit = breakExit.AddDays(1);
                                            }
                                            if (breakExit > stopWorkDate)
                                            {
                                                breakExit = breakExit.AddDays(-1);
                                            }
                                            if (firstMovDate < breakExit)
                                            {
                                                firstMovBeforeBreakExit = true;
                                            }
                                        }
                                    }

                                    // handle break time
                                    if (removeLunchHour || removeLunchHourWithoutMoviments && breakTime.TotalMinutes == 0 && hourCounts == 2
                                        && lastMovAfterBreakEntry && firstMovBeforeBreakExit)
                                    {
                                        bool applyMissingTime = true;

                                        if (minutesToAvoidBreak > 0 && hourCounts == 2 && effectiveWorkTime.TotalMinutes < minutesToAvoidBreak)
                                        {
                                            applyMissingTime = false;
                                        }

                                        // With removeLunchHour and exactly one break, the
                                        // deduction is cancelled when the last movement comes
                                        // before exitHour + stopExitHour + duration. For example,
                                        // 12:00 + 00:30 + 01:00 gives 13:30, so a last movement at
                                        // 13:00 keeps the full time.
                                        if (applyMissingTime && removeLunchHour && dtBreakTime.Rows.Count == 1)
                                        {
                                            DateTime breakDuration = Convert.ToDateTime(dtBreakTime.Rows[0]["duration"]);
                                            DateTime breakExitHour = Convert.ToDateTime(dtBreakTime.Rows[0]["exitHour"]);
                                            DateTime breakStopExitHour = Convert.ToDateTime(dtBreakTime.Rows[0]["stopExitHour"]);
                                            DateTime breakEndLimit = breakExitHour.AddHours(breakStopExitHour.Hour).AddHours(breakDuration.Hour)
                                                .AddMinutes(breakStopExitHour.Minute).AddMinutes(breakDuration.Minute);
                                            breakEndLimit = new DateTime(lastMovDate.Year, lastMovDate.Month, lastMovDate.Day,
                                                breakEndLimit.Hour, breakEndLimit.Minute, breakEndLimit.Second);
                                            if (breakEndLimit < startWorkDate)
                                            {
                                                breakEndLimit = breakEndLimit.AddDays(1);
                                            }
                                            if (breakEndLimit > stopWorkDate)
                                            {
                                                breakEndLimit = breakEndLimit.AddDays(-1);
                                            }
                                            if (lastMovDate < breakEndLimit)
                                            {
                                                applyMissingTime = false;
                                            }

                                            // The deduction is also cancelled when the first
                                            // movement comes after the break entry hour minus its
                                            // start tolerance, placed on the first movement's day.
                                            DateTime breakEntryHour = Convert.ToDateTime(dtBreakTime.Rows[0]["entryHour"]);
                                            DateTime breakStartEntryHour = Convert.ToDateTime(dtBreakTime.Rows[0]["startEntryHour"]);
                                            DateTime breakStartLimit = breakEntryHour.AddHours(-breakStartEntryHour.Hour)
                                                .AddMinutes(-breakStartEntryHour.Minute);
                                            breakStartLimit = new DateTime(firstMovDate.Year, firstMovDate.Month, firstMovDate.Day,
                                                breakStartLimit.Hour, breakStartLimit.Minute, breakStartLimit.Second);
                                            if (breakStartLimit < startWorkDate)
                                            {
                                                breakStartLimit = breakStartLimit.AddDays(1);
                                            }
                                            if (breakStartLimit > stopWorkDate)
                                            {
                                                breakStartLimit = breakStartLimit.AddDays(-1);
                                            }
                                            if (firstMovDate > breakStartLimit)
                                            {
                                                applyMissingTime = false;
                                            }
                                        }

                                        // The same partial, zero-floored deduction as in the
                                        // flexible branch.
                                        if (applyMissingTime && breakTime < missingBreakTime)
                                        {
                                            diretFirstEntryLunch = true;
                                            if ((effectiveWorkTime - (missingBreakTime - breakTime)) <=
                                                new TimeSpan(0, 0, 0))
                                            {
                                                effectiveWorkTime = new TimeSpan(0, 0, 0);
                                            }
                                            else
                                            {
                                                effectiveWorkTime -= (missingBreakTime - breakTime);
                                            }
                                        }
                                    }

                                    workDuration = effectiveWorkTime;

                                    // With no minimum hours, the reason is fixed and no extra time
                                    // is computed, so totalWorkTime stays zero.
                                    if (minWorkTimeSpan == new TimeSpan(0, 0, 0))
                                    {
                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" +
                                                         idEmployee + " doesnt have min work hours from schedule(" + idScheduleDetail + ") on date:" + Utils.DateTimeToString(date) + "!");
                                        commentsWorkResume += " || doesnt have min work hours";
                                        resumeReason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40";
                                    }
                                    else
                                    {
                                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" +
                                                         idEmployee + " have min work hours (" + minWorkTimeSpan.ToString() + ") from schedule(" + idScheduleDetail + ") on date:" + Utils.DateTimeToString(date) + "!");
                                        // This reason is the default that the comparisons below
                                        // may overwrite; the arithmetic mirrors the flexible
                                        // branch.
                                        resumeReason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40";

                                        if (effectiveWorkTime < expectedWorkTime)
                                        {
                                            TimeSpan absenceHoursTotal = GetAbsencesTotalTimeForDay(idEmployee, date,
                                                out var otherReasonTotalTime,out hoursAbsences);
                                            
                                            TimeSpan workMinimumExpectedPeriod = expectedWorkTime;
                                            workMinimumExpectedPeriod = workMinimumExpectedPeriod.Add(otherReasonTotalTime);

                                            // As in the flexible branch, absences count at most up
                                            // to the target, so a long absence cannot create more
                                            // extra time than the target allows.
                                            if (absenceHoursTotal > workMinimumExpectedPeriod)
                                            {
                                                absenceHoursTotal = workMinimumExpectedPeriod;
                                            }

                                            if ((effectiveWorkTime.Add(absenceHoursTotal) >= workMinimumExpectedPeriod))
                                            {
                                                var totalWork = effectiveWorkTime.Add(absenceHoursTotal);
                                                totalWorkTime = totalWork.Subtract(workMinimumExpectedPeriod);

                                                if (effectiveWorkTime > totalWorkTime)
                                                {
                                                    effectiveWorkTime = effectiveWorkTime - totalWorkTime;
                                                }

                                                commentsWorkResume += "|| Work Extra Hours";
                                                resumeReason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                                            }
                                            else
                                            {
                                                commentsWorkResume += "|| not Work Expected Hours";
                                                resumeReason = "cf4d81d2-7c9f-46bb-86ac-6b89ff6b267a";
                                            }
                                        }                            
                                        else if (effectiveWorkTime > expectedWorkTime)
                                        {
                                            TimeSpan absenceHoursTotal = GetAbsencesTotalTimeForDay(idEmployee, date,
                                                out var otherReasonTotalTime,out hoursAbsences);
                                            TimeSpan workMinimumExpectedPeriod = expectedWorkTime;
                                            workMinimumExpectedPeriod = workMinimumExpectedPeriod.Add(otherReasonTotalTime);

                                            // Without absences, the excess over the expected time
                                            // goes straight to extra time and effective time is
                                            // capped at the expected time.
                                            if (absenceHoursTotal.TotalMinutes > 0 && (effectiveWorkTime.Add(absenceHoursTotal) >= workMinimumExpectedPeriod))
                                            {
                                                var totalWork = effectiveWorkTime.Add(absenceHoursTotal);
                                                totalWorkTime = totalWork.Subtract(workMinimumExpectedPeriod);

                                                if (effectiveWorkTime > totalWorkTime)
                                                {
                                                    effectiveWorkTime = effectiveWorkTime - totalWorkTime;
                                                }

                                                commentsWorkResume += "|| Work Extra Hours";
                                                resumeReason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                                            }
                                            else
                                            {
                                                commentsWorkResume += "|| Work Extra Hours";
                                                totalWorkTime = effectiveWorkTime - expectedWorkTime;
                                                effectiveWorkTime = effectiveWorkTime - totalWorkTime;
                                                resumeReason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                                            }
                                        }
                                        else
                                        {
                                            resumeReason = "01f7bd9e-0211-4f53-bfb3-66cd91691d40";
                                        }
                                    }

                                    // verifyFault and verifyLate run only when movements exist;
                                    // the lateness TimeSpan keeps only its hours, minutes and
                                    // seconds below.
                                    isFault = verifyFault(dtSchedule, dtMoviments, date);
                                    TimeSpan t = verifyLate(dtSchedule, dtMoviments, date, idEmployee, sch);
                                    if (exitBeforeEntryLimit)
                                    {
                                        // The year part differs between the two cases, and the
                                        // time part carries t. Here, a t that is a whole number of
                                        // days counts as not late, because only its time part is
                                        // compared.
                                        hourLate = new DateTime(1900, 1, 1, t.Hours, t.Minutes, t.Seconds);

                                        if (new TimeSpan(0, 0, 0) != new TimeSpan(hourLate.Hour, hourLate.Minute, hourLate.Second))
                                        {
                                            isLate = true;
                                        }
                                    }
                                    else
                                    {
                                        // In this case, lateness is tested on t itself, so any
                                        // nonzero duration, including whole days, sets isLate.
                                        hourLate = new DateTime(1999, 1, 1, t.Hours, t.Minutes, t.Seconds);

                                        if (new TimeSpan(0, 0, 0) != t)
                                        {
                                            isLate = true;
                                        }
                                    }
                                }
                                else if (totalAbsenceHours.TotalMinutes == 0)
                                {
                                    isFault = true;
                                }
                            }
                        }
                        else
                        {
                            // With no schedule, the expected time stays zero and all worked time
                            // is reported as extra.
                            Shared.Log.Info((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") +
                                            "CALCULATE WORK HOURS - Employee dont have any schedule selected");

                            if (existsMoviments)
                            {
                                workDuration = CalculateWorkHours(dtMoviments, date, stopWorkDate, dtSchedule,startWorkDate,stopWorkDate,sch,isDriveHour);
                                totalWorkTime = workDuration;
                                breakTime = CalculateBreakHours(dtMoviments, date, stopWorkDate);

                                //resultados da analise de horario 
                                if (totalWorkTime.TotalMinutes > 0)
                                {
                                    resumeReason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                                }

                                commentsWorkResume += "|| employee work and dont have expected schedule";

                                // With TimeToRemoveOnDayWithoutSchedule set, that many minutes are
                                // removed once the worked minutes exceed
                                // MinWorkTimeOnDayWithoutScheduleToRemoveTime. For example, 30 and
                                // 360 with 7h worked give 6h30.
                                if (_logic.Parameters.TimeToRemoveOnDayWithoutSchedule>0 &&
                                     workDuration.TotalMinutes>_logic.Parameters.MinWorkTimeOnDayWithoutScheduleToRemoveTime)
                                {
                                    workDuration=workDuration.Add(-TimeSpan.FromMinutes(_logic.Parameters.TimeToRemoveOnDayWithoutSchedule));
                                    totalWorkTime = workDuration;
                                }
                            }
                        }
                    }
                    else
                    {
                        // In the vacation/holiday branch, the vacation row decides how much
                        // expected time remains. A value under 1 after conversion is treated as a
                        // partial vacation day.
                        var dtEmployeeVacations = _logic.DbMethods.GetEmployeeVacationFromDate(idEmployee, date);
                        if (dtEmployeeVacations != null && dtEmployeeVacations.Rows.Count > 0)
                        {
                            if (Convert.ToInt32(dtEmployeeVacations.Rows[0]["numberDays"]) < 1)
                            {
                                vacationsIsento = true;
                                var startDate = Convert.ToDateTime(dtEmployeeVacations.Rows[0]["startDate"]);
                                var endDate = Convert.ToDateTime(dtEmployeeVacations.Rows[0]["endDate"]);
                                var diff = endDate - startDate;

                                // A vacation of zero length, or one whose hour component is 23,
                                // counts as half the expected time; for example, 8h gives 4h. With
                                // several breaks, each break whose entry lies before the vacation
                                // end changes diff by its entry minus exit.
                                if (diff.TotalMinutes == 0 || diff.Hours == 23)
                                {
                                    diff = new TimeSpan(expectedWorkTime.Ticks / 2);
                                }
                                else if (dtBreakTime != null && dtBreakTime.Rows.Count > 1)
                                {
                                    for (int i = 0; i < dtBreakTime.Rows.Count; i++)
                                    {
                                        DateTime entryHour = Convert.ToDateTime(dtBreakTime.Rows[i]["entryHour"]);
                                        entryHour = new DateTime(startDate.Year, startDate.Month, startDate.Day,
                                            entryHour.Hour, entryHour.Minute, entryHour.Second);
                                        DateTime exitHour = Convert.ToDateTime(dtBreakTime.Rows[i]["exitHour"]);
                                        exitHour = new DateTime(startDate.Year, startDate.Month, startDate.Day,
                                            exitHour.Hour, exitHour.Minute, exitHour.Second);

                                        if (entryHour < endDate)
                                        {
                                            diff -= entryHour - exitHour;
                                        }
                                    }
                                }

                                // The vacation length is subtracted from the expected time and
                                // clamped at zero; for example, 09:00-13:00 against 8h leaves 4h.
                                expectedWorkTime = expectedWorkTime.Add(-diff);
                                if (expectedWorkTime < new TimeSpan(0, 0, 0))
                                {
                                    expectedWorkTime = new TimeSpan(0, 0, 0);
                                }
                            }
                            else
                            {
                                // A vacation of one day or more removes all expected time.
                                expectedWorkTime = new TimeSpan(0, 0, 0);
                            }
                        }

                        // The holiday rule runs after the vacation rule, so a half-day holiday on
                        // a half vacation day halves again: for example, 8h becomes 4h and then
                        // 2h.
                        if (isHoliday)
                        {
                            if (isHolidayAsHalfDay)
                            {
                                expectedWorkTime = new TimeSpan(expectedWorkTime.Ticks / 2);
                            }
                            else
                            {
                                expectedWorkTime = new TimeSpan(0, 0, 0);
                            }
                        }
                        
                        if (existsMoviments)
                        {
                            workDuration = CalculateWorkHours(dtMoviments, date, stopWorkDate, dtSchedule,startWorkDate,stopWorkDate,sch,isDriveHour);
                            
                            // On a partial vacation or a half-day holiday, worked time counts as
                            // effective up to the expected time and the rest becomes extra. For
                            // example, 5h worked against 4h expected gives 4h effective and 1h
                            // extra.
                            if (vacationsIsento | isHolidayAsHalfDay)
                            {
                                effectiveWorkTime = workDuration;
                                if (effectiveWorkTime > expectedWorkTime)
                                {
                                    totalWorkTime = effectiveWorkTime - expectedWorkTime;
                                    effectiveWorkTime = effectiveWorkTime - totalWorkTime;
                                }
                            }
                            else
                            {
                                // On a full vacation or a full holiday, all worked time becomes
                                // extra, after the same optional removal used for days without a
                                // schedule.
                                if (_logic.Parameters.TimeToRemoveOnDayWithoutSchedule>0 &&
                                     workDuration.TotalMinutes>_logic.Parameters.MinWorkTimeOnDayWithoutScheduleToRemoveTime)
                                {
                                    workDuration=workDuration.Add(-TimeSpan.FromMinutes(_logic.Parameters.TimeToRemoveOnDayWithoutSchedule));
                                }
                                totalWorkTime = workDuration;
                            }
                            
                            breakTime = CalculateBreakHours(dtMoviments, date, stopWorkDate);

                            // The reason is set only from the hours, minutes and seconds of
                            // totalWorkTime; a days component alone would not trigger it.
                            if (new TimeSpan(totalWorkTime.Hours, totalWorkTime.Minutes, totalWorkTime.Seconds) > new TimeSpan(0, 0, 0))
                            {
                                resumeReason = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                            }

                            commentsWorkResume += "|| employee work and is on vacations or in absences";
                        }
                    }

                    // An exemption reported by HasEmployeeSchedule clears the fault and absence
                    // flags only on a day without a schedule, just before saving.
                    if (isencao && idScheduleDetail == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        isFault = false;
                        isAbsence = false;
                    }

                    // Every computed value and flag goes to SaveWorkResume, whose result becomes
                    // this method's return value.
                    return SaveWorkResume(idWorkResume, dtResumeWork, idEmployee, date, idScheduleDetail, isAbsence, isVacation, isencao,
                        absenceIsento, expectedWorkTime, effectiveWorkTime, expectedBreakTime, breakTime, totalWorkTime,
                        commentsWorkResume, resumeReason, isLate, isFault, hourLate, existExceptionsNotTrated, dtMoviments,
                        diretFirstEntryLunch, weekSchedule, startWorkDate, stopWorkDate, dtSchedule, isencao1, workDuration,
                        dtEmployee, hoursAbsences, isHoursManual, hoursManualValue, isHoliday, isHolidayAsHalfDay, dtBreakTime, sch);
                }
                else
                {
                    // Reached when the employee row could not be found, even after loading it
                    // here; nothing is saved and the method returns false.
                    Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - Employee:" + idEmployee +
                                       " not found!");
                }
            }
            catch (Exception ex)
            {
                // The message is logged together with the exception, and control falls through to
                // return false.
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error getting resumeWorkHours from employee with ID: " + idEmployee +
                                   "  message error: " + ex.Message, ex);
            }

            // Reached only when the employee is missing or an exception was caught; every
            // successful path returns earlier.
            return false;
        }
    }
}
