/*
 * Holds parts of Core that reclassify and re-approve stored movements, fetch a schedule-defined
 * day of movements, add automatic start and task-closing movements, and gather per-date holiday,
 * vacation, absence and schedule data. updateMove reads one movement row, rewrites its type,
 * re-evaluates approval against the schedule window and breaks, may record an absence for a
 * movement with a non-standard work code, and finally decides whether it counts as a time or
 * access movement. GetMovimentsFromDate and the approval logic build the same working-day window:
 * midnight plus the schedule's day-change hour and minute, optionally moved back a day, ending one
 * second before the next start. All methods reach the database and settings through the shared
 * _logic object's DbMethods and Parameters. Several methods catch their own exceptions and only
 * log them, so callers see a null result or a silent skip rather than an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {
        #region Assiduidade - Update Move

        /// <summary>
        /// Returns "-1" when no movement row is found, otherwise the movement id. The steps run in
        /// a fixed order: type update, approval, absence creation, then time/access classification.
        /// Only the last step is wrapped in a try/catch; exceptions from the earlier steps reach
        /// the caller after the type may already have been written.
        /// </summary>
        public string updateMove(string idSchedule, DateTime date, string idEmployee, string moveType)
        {
            // Only the first returned row is used, for the id, workCode and aprovmentLevel here
            // and for the flag columns read during classification.
            DataTable dt = _logic.DbMethods.GetMoviment(idEmployee, date);
            string idmoviment;
            string aprovmentLevel;
            string movWorkCode;

            if (dt != null && dt.Rows.Count > 0)
            {
                idmoviment = dt.Rows[0]["idMoviments"].ToString();
                movWorkCode = dt.Rows[0]["workCode"].ToString();
                aprovmentLevel = dt.Rows[0]["aprovmentLevel"].ToString();
            }
            else
            {
                // The early return happens before any write, so a missing movement leaves the
                // database untouched.
                return "-1";
            }

            // The new type is stored first and is kept even if a later step throws.
            _logic.DbMethods.updateMovimentType(idmoviment, moveType);

            // Approval is recomputed only when the stored level is exactly the string "0" and the
            // schedule is not the one excluded id. Any other level keeps its stored approval.
            if (aprovmentLevel == "0" && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            {
                bool approved = true;
                // The global setting is the default. The per-employee lookup below can override it
                // only when the employee row has differentParameters set to true.
                bool requiredApprovalMovementsOutsideSchedule = _logic.Parameters.RequiredApprovalMovementsOutsideSchedule;
                //Parameters by employee (may be different from default)
                DataTable employeeData = _logic.DbMethods.getEmployee(idEmployee, false);
                if (employeeData != null && employeeData.Rows.Count > 0 && Convert.ToBoolean(employeeData.Rows[0]["differentParameters"]) == true)
                {
                    DataTable dtEmpParameters = _logic.DbMethods.GetEmployeesParameters(idEmployee);
                    if (dtEmpParameters != null && dtEmpParameters.Rows.Count > 0)
                    {
                        // The loop does not break, so if several parameter rows share the name,
                        // the last one read wins.
                        for (int y = 0; y < dtEmpParameters.Rows.Count; y++)
                        {
                            if (dtEmpParameters.Rows[y]["name"].ToString() == "requiredApprovalMovementsOutsideSchedule")
                            {
                                requiredApprovalMovementsOutsideSchedule = _logic.Parameters.ConvertToBolean(dtEmpParameters.Rows[y]);
                            }
                        }
                    }
                }

                if (requiredApprovalMovementsOutsideSchedule)
                {
                    // When the schedule is exempt (IsIsento), no approval value is written at all,
                    // neither true nor false.
                    Schedules s = new Schedules(_logic, idSchedule);
                    if (s.IsIsento == false)
                    {
                        //datetoday hour to change day
                        DateTime dateToday;
                        DateTime entryHourDay;
                        DateTime exitHourDay;

                        // The day-change time uses hour and minute only; seconds are dropped.
                        // Example: with a change hour of 05:30 the window starts at 05:30 on the
                        // movement's calendar day, or at 05:30 the day before when
                        // StartPreviousDay is set.
                        dateToday = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                        dateToday = dateToday.AddHours(s.HourToChangeDaySchedule.Hour).AddMinutes(s.HourToChangeDaySchedule.Minute);

                        if (s.StartPreviousDay)
                        {
                            dateToday = dateToday.AddDays(-1);
                        }

                        // Last second of the 24-hour working-day window. Example: start 05:30
                        // gives an end of 05:29:59 the next day.
                        DateTime dateNextday = dateToday.AddDays(1).AddSeconds(-1);

                        // Entry is first placed on the movement's calendar day, then moved one day
                        // forward or back so it lies inside the window. Example: with change hour
                        // 05:00, an entry of 02:00 falls before 05:00 and is moved to 02:00 the
                        // next day.
                        entryHourDay = new DateTime(date.Year, date.Month, date.Day, s.EntryHour.Hour, s.EntryHour.Minute, s.EntryHour.Second);

                        if (entryHourDay < dateToday)
                            entryHourDay = entryHourDay.AddDays(1);

                        if (entryHourDay > dateNextday)
                            entryHourDay = entryHourDay.AddDays(-1);

                        // StartEntryHour is used as a duration subtracted from the entry time.
                        // Example: entry 09:00 with 01:30 gives an earliest accepted movement at
                        // 07:30.
                        DateTime startLimit = entryHourDay.AddHours(-s.StartEntryHour.Hour).AddMinutes(-s.StartEntryHour.Minute).AddSeconds(-s.StartEntryHour.Second);

                        // Exit is placed the same way as entry, shifted by a day only when it
                        // falls outside the window.
                        exitHourDay = new DateTime(date.Year, date.Month, date.Day, s.ExitHour.Hour, s.ExitHour.Minute, s.ExitHour.Second);

                        if (exitHourDay < dateToday)
                            exitHourDay = exitHourDay.AddDays(1);

                        if (exitHourDay > dateNextday)
                            exitHourDay = exitHourDay.AddDays(-1);

                        // StopExitHour is added as a duration. Example: exit 18:00 with 02:00
                        // gives a latest accepted movement at 20:00.
                        DateTime endLimit = exitHourDay.AddHours(s.StopExitHour.Hour).AddMinutes(s.StopExitHour.Minute).AddSeconds(s.StopExitHour.Second);


                        // Both bounds are inclusive. A movement exactly at startLimit or endLimit
                        // stays approved.
                        if (date < startLimit || date > endLimit)
                        {
                            approved = false;
                        }
                        else if (moveType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53" || moveType == "0570cc01-35b1-4060-a64b-dc047fcb5276") //Se este movimento foi verificado dentro do horário
                        {
                            //Verificar se é um movimento das pausas e se sim, se está fora do horário não é aprovado.
                            //Se não for movimento de pausas e estiver fora de horário, este fica aprovado na mesma
                            bool breakFound = false;

                            // Only the two listed movement types reach the break check, and only
                            // when they are already inside the entry/exit limits. Breaks are
                            // loaded for the same working-day window.
                            s.LoadScheduleBreaks(dateToday, dateNextday);

                            // Every break that does not contain the movement clears approval, and
                            // any break that does contain it sets breakFound. With no breaks the
                            // movement stays approved.
                            foreach (Breaks b in s.BreaksList)
                            {
                                if (date < b.StartEntryHour || date > b.StopExitHour)
                                {
                                    approved = false;
                                }
                                else
                                {
                                    breakFound = true;
                                }
                            }

                            // The net result is approval when the movement lies inside at least
                            // one break. Example: breaks 12:00–13:00 and 16:00–16:15 with a
                            // movement at 12:30 leave approved true after the loop.
                            if (breakFound && !approved)
                            {
                                approved = true;
                            }
                        }

                        // Reached only for schedules that are not exempt and when approval is
                        // required, so both approving and rejecting results are written here.
                        _logic.DbMethods.updateMovimentApproved(idmoviment, approved);
                    }
                }
            }
            
            //se incluir motivo de falta
            if (movWorkCode != "0" && movWorkCode != "1" && movWorkCode != "" && movWorkCode != "-1" && movWorkCode != "2" && movWorkCode != "3" && movWorkCode != "4" && movWorkCode != "5" && movWorkCode != "6" && movWorkCode != "7" && movWorkCode != "8" && movWorkCode != "9" && movWorkCode != "10")
            {
                // Reached only when the work code is not "", "-1" or "0" through "10". An absence
                // is considered only if the code matches a reason row and HasEmployeeSchedule
                // returns true.
                DataTable dtReason = _logic.DbMethods.getReasonsByCode(movWorkCode);
                
                // HasEmployeeSchedule also supplies the schedule row through dtSchedule; its two
                // boolean outputs are discarded.
                if (dtReason != null && dtReason.Rows.Count > 0 && HasEmployeeSchedule(idEmployee, date, out DataTable dtSchedule, out bool _, out bool _))
                {
                    // Defaults are a midnight day change and no previous-day start. These values
                    // stay in effect when the schedule columns are missing or cannot be converted.
                    DateTime hourToChangeDaySchedule = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    bool startPreviousDay = false;

                    if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                    {
                        DateTime entryHourSchedule = Convert.ToDateTime(dtSchedule.Rows[0]["entryHour"]);
                        DateTime exitHourSchedule = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);
                        // The empty catch keeps the midnight default when hourToChangeDay cannot
                        // be converted.
                        try
                        {
                            var hourToChange = Convert.ToDateTime(dtSchedule.Rows[0]["hourToChangeDay"]);
                            hourToChangeDaySchedule = new DateTime(date.Year, date.Month, date.Day, hourToChange.Hour, hourToChange.Minute, hourToChange.Second);
                        }
                        catch
                        { }

                        try
                        {
                            startPreviousDay = Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);
                        }
                        catch (Exception ex)
                        {
                            Shared.Log.Error("Error: startPreviousDay not defined. Use default (false)", ex);
                        }

                        try
                        {
                            // The converted value is not kept. The block only writes a log entry
                            // when the isento column cannot be converted to a boolean.
                            Convert.ToBoolean(dtSchedule.Rows[0]["isento"]);
                        }
                        catch (Exception ex)
                        {
                            Shared.Log.Error("Error: startPreviousDay not defined. Use default (false)", ex);
                        }

                        // Builds the same working-day window as the approval step, from hour and
                        // minute only.
                        DateTime dateToday = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                        dateToday = dateToday.AddHours(hourToChangeDaySchedule.Hour);
                        dateToday = dateToday.AddMinutes(hourToChangeDaySchedule.Minute);
                        if (startPreviousDay)
                        {
                            dateToday = dateToday.AddDays(-1);
                        }

                        DateTime dateNextday = dateToday.AddDays(1).AddSeconds(-1);
                        // Entry and exit stay on the movement's calendar day here; unlike the
                        // approval step, they are not shifted into the window.
                        DateTime entryHourDay = new DateTime(date.Year, date.Month, date.Day, entryHourSchedule.Hour, entryHourSchedule.Minute, entryHourSchedule.Second);
                        DateTime exitHourDay = new DateTime(date.Year, date.Month, date.Day, exitHourSchedule.Hour, exitHourSchedule.Minute, exitHourSchedule.Second);

                        DataTable dtMovimentsByPeriod;
                        // For an entry movement, the absence runs from the scheduled entry to the
                        // movement. It is recorded only if no movement without a work code exists
                        // earlier in the day and the movement is later than the scheduled entry.
                        if (Utils.IsEntryMovement(moveType, false))
                        {
                            dtMovimentsByPeriod = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, dateToday, date.AddSeconds(-1), false);
                            if (dtMovimentsByPeriod != null && dtMovimentsByPeriod.Rows.Count == 0 && date > entryHourDay)
                            {
                                // A ten-minute margin on both sides is used when looking for
                                // absences that already exist. Example: entry 09:00 and movement
                                // 10:15 give a search from 08:50 to 10:25.
                                DateTime start = entryHourDay.AddMinutes(-10);
                                DateTime end = date.AddMinutes(10);
                                DataTable dtAbsencesPeriod = _logic.DbMethods.GetEmployeeDatePeriodAbsencesWithInclude(idEmployee, start, end);
                                // An empty string from CheckReasonsContingent counts as a pass.
                                // Only then is the absence from entryHourDay to the movement
                                // stored, using the reason's id.
                                if ((dtAbsencesPeriod == null || dtAbsencesPeriod.Rows.Count == 0) && CheckReasonsContingent(idEmployee, "", dtReason.Rows[0]["idReasons"].ToString(), entryHourDay, date, false, true) == "")
                                {
                                    ProcessAbsencesToDB(idEmployee, entryHourDay, date, dtReason.Rows[0]["idReasons"].ToString(), "", true, true, "-1", false, "", true, true, out _);
                                }
                            }
                        }
                        else if (Utils.IsExitMovement(moveType, false))
                        {
                            // For an exit movement, the search runs from one second after the
                            // movement to the end of the window. An absence from the movement to
                            // the scheduled exit is considered only if no later movement exists
                            // and the movement is before the exit.
                            dtMovimentsByPeriod = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, date.AddSeconds(1), dateNextday, false);
                            if (dtMovimentsByPeriod != null && dtMovimentsByPeriod.Rows.Count == 0 && date < exitHourDay)
                            {
                                DateTime start = date.AddMinutes(-10);
                                // Example: a movement at 16:30 with exit 18:00 searches for
                                // existing absences from 16:20 to 18:10.
                                DateTime end = exitHourDay.AddMinutes(10);
                                DataTable dtAbsencesPeriod = _logic.DbMethods.GetEmployeeDatePeriodAbsencesWithInclude(idEmployee, start, end);
                                if (dtAbsencesPeriod == null || dtAbsencesPeriod.Rows.Count == 0)
                                {
                                    // As with entries, an empty result from CheckReasonsContingent
                                    // allows the absence to be stored.
                                    if (CheckReasonsContingent(idEmployee, "", dtReason.Rows[0]["idReasons"].ToString(), date, exitHourDay, false, true) == "")
                                    {
                                        ProcessAbsencesToDB(idEmployee, date, exitHourDay, dtReason.Rows[0]["idReasons"].ToString(), "", true, true, "-1", false, "", true, true, out _);
                                    }
                                }
                            }

                        }
                    }

                }
            }

            // Any error during classification is logged, and the method still returns the movement
            // id.
            try
            {
                // Processar os atributos de acesso e assiduidade
                int insertType = 0;

                // These flags come from the row read at the start, so they reflect the movement as
                // it was before this method made its updates.
                bool isTimeMoviment = Convert.ToBoolean(dt.Rows[0]["isTimeMoviment"]);
                bool isAccessMoviment = Convert.ToBoolean(dt.Rows[0]["isAccessMoviment"]);

                // Regra de acesso com código de trabalho
                if (!Convert.ToBoolean(dt.Rows[0]["manualyClassified"]) && isTimeMoviment && isAccessMoviment && _logic.Parameters.AccessTimeMovimentWithWorkCode)
                {
                    // First rule, applied to movements that are not manually classified and are
                    // flagged as both time and access, when AccessTimeMovimentWithWorkCode is on.
                    // Any work code other than "", "-1", "0" or "1" makes the movement
                    // access-only. Because the rules form an else-if chain, turning this parameter
                    // on skips the later rules even when the work code is one of those four.
                    if (movWorkCode != "0" && movWorkCode != "1" && movWorkCode != "" && movWorkCode != "-1")
                    {
                        isTimeMoviment = false;
                        _logic.DbMethods.updateMovimentInsertType(idmoviment, 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                    }
                }

                // Regra de movimentos antes de N segundos ser de acesso e nao de assiduidade
                else if (!Convert.ToBoolean(dt.Rows[0]["manualyClassified"]) && isTimeMoviment && isAccessMoviment && _logic.Parameters.TimeBetweenAccessMovs > 0)
                {
                    // Second rule, used when TimeBetweenAccessMovs is a positive number of seconds
                    // and the first rule's parameter is off.
                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "TimeBetweenAccessMovs has value:" + _logic.Parameters.TimeBetweenAccessMovs);
                    // Only these three movement types are checked against the interval. Other
                    // types keep their classification, and a debug line is logged for them.
                    if (moveType == "537680e4-965b-4464-a75d-9571fca36bb5" || moveType == "0570cc01-35b1-4060-a64b-dc047fcb5276" || moveType == "15fdeb65-f005-4af2-bce3-b65007b2044a")
                    {
                        // Looks ahead from one second after the movement to N seconds after it.
                        // Example: N = 60 and a movement at 12:00:00 searches 12:00:01 to
                        // 12:01:00.
                        DataTable dtMovBeforeTimeAccess = _logic.DbMethods.GetLastEmployeeMovimentsFromintervalAll(idEmployee, date.AddSeconds(1), date.AddSeconds(_logic.Parameters.TimeBetweenAccessMovs), true, date);
                        if (dtMovBeforeTimeAccess != null && dtMovBeforeTimeAccess.Rows.Count > 0)
                        {
                            bool existsMovsNotManualyClass = false;
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "Employee has moviments in period of time access. Update moviments to access only");
                            // Only the first later movement that is not manually classified is
                            // changed to access (the loop breaks). The current movement is then
                            // changed as well.
                            foreach (DataRow row in dtMovBeforeTimeAccess.Rows)
                            {
                                if (!Convert.ToBoolean(row["manualyClassified"]))
                                {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "Movs are not manualyClassified");
                                    existsMovsNotManualyClass = true;
                                    _logic.DbMethods.updateMovimentInsertType(row["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                    break;
                                }
                            }
                            if (existsMovsNotManualyClass)
                            {
                                _logic.DbMethods.updateMovimentInsertType(idmoviment, 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                            }
                            else
                            {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "There are no movs not manualy classified in DataTable interval");
                            }
                        }
                        else
                        {
                            Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "Employee does not have moviments in the selected time, moviment will be time moviment");
                        }
                    }
                    else
                    {
                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "Moviment is entry, don't check if is access mov");
                    }
                }

                else if ((dt.Rows[0]["insertType"].ToString() == "1" || dt.Rows[0]["aprovmentLevel"].ToString() == "0") && !Convert.ToBoolean(dt.Rows[0]["manualyClassified"]) && isTimeMoviment && isAccessMoviment)
                {
                    // Third rule, applied when insertType is "1" or the approval level is "0". The
                    // movement loses its time status unless it is the first or last movement of
                    // the working day.
                    try
                    {
                        // Se ja foi classificado como ponto não validar
                        if (isTimeMoviment && isAccessMoviment)
                        {
                            // Verificar hora de inicio do dia
                            isTimeMoviment = false;
                            // A midnight-based day is used when the schedule id is the excluded id
                            // or "-1"; otherwise the schedule's day-change settings apply.
                            DateTime startOfDayDateTime = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);

                            if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && idSchedule != "-1")
                            {
                                Schedules s = new Schedules(_logic, idSchedule);
                                startOfDayDateTime = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                                startOfDayDateTime = startOfDayDateTime.AddHours(s.HourToChangeDaySchedule.Hour).AddMinutes(s.HourToChangeDaySchedule.Minute);
                                if (s.StartPreviousDay)
                                {
                                    startOfDayDateTime = startOfDayDateTime.AddDays(-1);
                                }
                            }
                            var endOfDayDateTime = startOfDayDateTime.AddDays(1).AddSeconds(-1);

                            DataTable dtMovFirstOrLastByPeriod = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, startOfDayDateTime, endOfDayDateTime, false);
                            if (dtMovFirstOrLastByPeriod.Rows.Count > 0)
                            {
                                // selectedDate comes from the first row and moveDate from the last
                                // row of the day's movements without a work code.
                                var selectedDate = Convert.ToDateTime(dtMovFirstOrLastByPeriod.Rows[0]["date"]);
                                var moveDate = Convert.ToDateTime(dtMovFirstOrLastByPeriod.Rows[dtMovFirstOrLastByPeriod.Rows.Count - 1]["date"]);
                                // A movement at or before the first one becomes a time movement
                                // with insertType 1. The previous first movement is demoted to
                                // access if its insertType was "1", the day's first and last
                                // differ, and it is not at the same instant. Example: a day with
                                // 08:00 and 17:00 and a new movement at 07:50 keeps 07:50 and
                                // demotes 08:00.
                                if (date <= selectedDate)
                                {
                                    isTimeMoviment = true;
                                    insertType = 1;
                                    if (dtMovFirstOrLastByPeriod.Rows[0]["insertType"].ToString() == "1" && selectedDate != moveDate && date != selectedDate)
                                    {
                                        _logic.DbMethods.updateMovimentInsertType(dtMovFirstOrLastByPeriod.Rows[0]["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                    }
                                }
                                else if (date >= moveDate)
                                {
                                    isTimeMoviment = true;
                                    insertType = 1;
                                    if (dtMovFirstOrLastByPeriod.Rows[dtMovFirstOrLastByPeriod.Rows.Count - 1]["insertType"].ToString() == "1" && selectedDate != moveDate && date != moveDate)
                                    {
                                        _logic.DbMethods.updateMovimentInsertType(dtMovFirstOrLastByPeriod.Rows[dtMovFirstOrLastByPeriod.Rows.Count - 1]["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                    }
                                }
                            }
                            else
                            {
                                // With no movements in the window, the movement is treated as the
                                // day's boundary and stays a time movement.
                                isTimeMoviment = true;
                                insertType = 1;
                            }
                            
                            // A movement that is neither first nor last gets the fixed access type
                            // id before the write.
                            if (!isTimeMoviment)
                            {
                                moveType = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
                            }
                            // Writes insertType, both flags and the possibly replaced type in one
                            // call.
                            _logic.DbMethods.updateMovimentInsertType(idmoviment, insertType, isTimeMoviment, isAccessMoviment, moveType);
                        }
                    }
                    catch (Exception ex)
                    {
                        Shared.Log.Error("", ex);
                    }
                }

            }
            catch (Exception e)
            {
                Shared.Log.Error("", e);
            }

            return idmoviment;
        }

        #endregion

        #region Task Management

        /// <summary>
        /// start and stop are always recomputed, so the values passed in for them are ignored.
        /// hourToChangeDaySchedule and startPreviousDay are used as given only when
        /// needCheckSchedule is false. Returns null if an exception is caught.
        /// </summary>
        public DataTable GetMovimentsFromDate(DateTime date, string idEmployees, bool needCheckSchedule, DateTime hourToChangeDaySchedule, DateTime start, DateTime stop, bool startPreviousDay, ref DataTable dtSchedule)
        {
            DataTable dtMovsGetFromDate = null;
            try
            {
                // dtSchedule is reassigned by the first HasEmployeeSchedule call whenever the
                // schedule is checked. The fallback lookups use dtScheduleBefore, so they do not
                // change what the caller receives.
                if (needCheckSchedule == true)
                {
                    // These defaults (midnight change, no previous-day start) remain if no
                    // schedule is found.
                    hourToChangeDaySchedule = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    start = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    stop = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
                    startPreviousDay = false;

                    DataTable dtScheduleBefore;
                    if (HasEmployeeSchedule(idEmployees, date, out dtSchedule, out bool _, out bool _))
                    {
                        if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                        {
                            try
                            {
                                var hourToChangeDay = Convert.ToDateTime(dtSchedule.Rows[0]["hourToChangeDay"]);
                                hourToChangeDaySchedule = new DateTime(date.Year, date.Month, date.Day, hourToChangeDay.Hour, hourToChangeDay.Minute, hourToChangeDay.Second);
                            }
                            catch
                            { }

                            try
                            {
                                startPreviousDay = Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error("Error: startPreviousDay not defined. Use default (false)", ex);
                            }
                        }
                    }
                    else if (HasEmployeeSchedule(idEmployees, date.AddDays(-1), out dtScheduleBefore, out bool _, out bool _))
                    {
                        if (dtScheduleBefore != null && dtScheduleBefore.Rows.Count > 0)
                        {
                            try
                            {
                                var hourToChangeDay = Convert.ToDateTime(dtScheduleBefore.Rows[0]["hourToChangeDay"]);
                                hourToChangeDaySchedule = new DateTime(date.Year, date.Month, date.Day, hourToChangeDay.Hour, hourToChangeDay.Minute, hourToChangeDay.Second);
                            }
                            catch
                            { }
                            try
                            {
                                startPreviousDay = Convert.ToBoolean(dtScheduleBefore.Rows[0]["startPreviousDay"]);
                            }
                            catch (Exception ex)
                            {
                                Shared.Log.Error("Error: startPreviousDay not defined. Use default (false)", ex);
                            }
                        }
                    }
                    else if (date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        if (HasEmployeeSchedule(idEmployees, date.AddDays(-2), out dtScheduleBefore, out bool _, out bool _))
                        {
                            if (dtScheduleBefore != null && dtScheduleBefore.Rows.Count > 0)
                            {
                                try
                                {
                                    var hourToChangeDay = Convert.ToDateTime(dtScheduleBefore.Rows[0]["hourToChangeDay"]);
                                    hourToChangeDaySchedule = new DateTime(date.Year, date.Month, date.Day, hourToChangeDay.Hour, hourToChangeDay.Minute, hourToChangeDay.Second);
                                }
                                catch
                                { }

                                try
                                {
                                    startPreviousDay = Convert.ToBoolean(dtScheduleBefore.Rows[0]["startPreviousDay"]);
                                }
                                catch (Exception ex)
                                {
                                    Shared.Log.Error("Error: startPreviousDay not defined. Use default (false)", ex);
                                }
                            }
                        }

                    }
                }

                // Example: change hour 06:00 with no previous-day start gives a window from 06:00
                // to 05:59:59 the next day. With a previous-day start, the window begins at 06:00
                // the day before.
                start = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                start = start.AddHours(hourToChangeDaySchedule.Hour).AddMinutes(hourToChangeDaySchedule.Minute);
                if (startPreviousDay)
                {
                    start = start.AddDays(-1);
                }
                stop = start.AddDays(1).AddSeconds(-1);
                dtMovsGetFromDate = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, start, stop, false);
            }
            catch (Exception e)
            {
                Shared.Log.Error("", e);
            }
            return dtMovsGetFromDate;
        }

        /// <summary>
        /// Does nothing for unapproved movements. Two independent parts follow: automatic start of
        /// attendance for non-standard work codes, and automatic task closing for standard ones. If
        /// dtSchedule is loaded here, the caller does not see it, because the parameter is passed
        /// by value. Errors are logged and swallowed.
        /// </summary>
        public void CheckMovementsParameters(string idEmployees, string workCode, DateTime date, string idDevices, string latitude, string longitude, DataTable dtSchedule, bool approved)
        {
            try
            {
                if (!approved)
                    return;

                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "CheckMovementsParameters");

                //Automatic start assiduidade
                if (_logic.Parameters.AutomaticStartAssiduity && workCode != "0" && workCode != "1" && workCode != "" && workCode != "-1" && workCode != "2" && workCode != "3" && workCode != "4" && workCode != "5" && workCode != "6" && workCode != "7" && workCode != "8" && workCode != "9" && workCode != "10")
                {
                    // Runs when AutomaticStartAssiduity is on and the work code is outside "",
                    // "-1" and "0" through "10". The start of day is midnight unless the schedule
                    // row supplies startOfDay.
                    DateTime startOfDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    if (dtSchedule == null)
                    {
                        dtSchedule = GetCorrectScheduleDay(idEmployees, date);

                    }

                    if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                    {
                        startOfDay = Convert.ToDateTime(dtSchedule.Rows[0]["startOfDay"]);
                    }


                    DataTable dtMovFromStartOfDay = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, startOfDay, date, false);
                    // No plain movements since the start of day and no work-code movements up to
                    // one second before mean the employee never started the day. A start movement
                    // is then inserted one second before this one. Example: a movement at 09:00:00
                    // inserts a start at 08:59:59.
                    if (dtMovFromStartOfDay != null && dtMovFromStartOfDay.Rows.Count == 0)
                    {
                        DataTable dtLastMovForToday = _logic.DbMethods.GetLastEmployeeMovimentsWorkCodeFrominterval(idEmployees, startOfDay, date.AddSeconds(-1));
                        if (dtLastMovForToday != null && dtLastMovForToday.Rows.Count == 0)
                        {
                            DateTime dateBefore = date.AddSeconds(-1);
                            // IsDuplicatedMoviment stops the insert when that second is already
                            // taken. The id returned by addMoviment is only logged.
                            if (_logic.Core.IsDuplicatedMoviment(dateBefore, idEmployees, false) == false)
                            {
                                Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "CheckMovementsParameters result addMov: " + _logic.DbMethods.addMoviment(dateBefore, idEmployees, "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", "1b427d1e-48e0-43b4-b960-30020af78eaa", "", "4a4ba34f-3395-4544-843c-db227dd9c1fb", "Inicio de assiduidade automático", "0", latitude, longitude));
                            }
                        }
                    }
                    else if (dtMovFromStartOfDay != null)
                    {
                        // Otherwise the last plain movement of the period decides. If it is one of
                        // the same three types tested in updateMove's interval rule, a start is
                        // inserted, provided no work-code movement has occurred between it and
                        // this movement.
                        var movementType = dtMovFromStartOfDay.Rows[dtMovFromStartOfDay.Rows.Count - 1]["movimentType"].ToString();

                        if (movementType == "537680e4-965b-4464-a75d-9571fca36bb5" || movementType == "0570cc01-35b1-4060-a64b-dc047fcb5276" || movementType == "15fdeb65-f005-4af2-bce3-b65007b2044a")
                        {
                            DateTime lastMov = Convert.ToDateTime(dtMovFromStartOfDay.Rows[dtMovFromStartOfDay.Rows.Count - 1]["date"]);
                            DataTable dtLastMovForToday = _logic.DbMethods.GetLastEmployeeMovimentsWorkCodeFrominterval(idEmployees, lastMov.AddSeconds(1), date.AddSeconds(-1));
                            if (dtLastMovForToday != null && dtLastMovForToday.Rows.Count == 0)
                            {
                                DateTime dateBefore = date.AddSeconds(-1);
                                if (_logic.Core.IsDuplicatedMoviment(dateBefore, idEmployees, false) == false)
                                {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "CheckMovementsParameters result addMov: " + _logic.DbMethods.addMoviment(dateBefore, idEmployees, "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", "1b427d1e-48e0-43b4-b960-30020af78eaa", "", "4a4ba34f-3395-4544-843c-db227dd9c1fb", "Inicio de assiduidade automático", "0", latitude, longitude));
                                }
                            }
                        }
                    }

                }

                //Automatic Close task
                if (_logic.Parameters.AutomaticCloseTask)
                {
                    // Closing applies only to the standard work codes "", "-1" and "0" through
                    // "10", the complement of the automatic start condition. It also requires the
                    // device row to be a time device.
                    if (workCode == "0" || workCode == "1" || workCode == "" || workCode == "-1" || workCode == "2" || workCode == "3" || workCode == "4" || workCode == "5" || workCode == "6" || workCode == "7" || workCode == "8" || workCode == "9" || workCode == "10")
                    {
                        DataTable dtDevice = _logic.DbMethods.getDevicesById(idDevices);
                        if (dtDevice != null && dtDevice.Rows.Count > 0 && Convert.ToBoolean(dtDevice.Rows[0]["isTimeDevice"]) == true)
                        {

                            DateTime startOfDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                            if (dtSchedule == null)
                            {
                                dtSchedule = GetCorrectScheduleDay(idEmployees, date);

                            }
                            if (dtSchedule != null && dtSchedule.Rows.Count > 0)
                            {
                                startOfDay = Convert.ToDateTime(dtSchedule.Rows[0]["startOfDay"]);
                            }

                            // The latest movement of category 1 before this one counts only if it
                            // is later than the start of day.
                            DataTable dtEmployeeTask = _logic.DbMethods.GetLastMovimentFromDateTime(1, idEmployees, date);
                            if (dtEmployeeTask != null && dtEmployeeTask.Rows.Count > 0 && Convert.ToDateTime(dtEmployeeTask.Rows[0]["date"]) > startOfDay)
                            {
                                string movimentType = dtEmployeeTask.Rows[0]["movimentType"].ToString();
                                // If that last movement is one of these two types, a closing
                                // movement carrying its work code is inserted one second before
                                // the current movement, unless that second is already used.
                                if (movimentType == "9143b070-d77b-4109-9998-0f3fa0d3e3f6" || movimentType == "84d060d0-e5a8-45f9-b867-5f3553d9418c")
                                {
                                    Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "Last employee moviment is entry task, forgot to close task. Automatic close");

                                    string workCodeLastTask = dtEmployeeTask.Rows[0]["workCode"].ToString();
                                    DateTime dateBefore = date.AddSeconds(-1);
                                    if (IsDuplicatedMoviment(dateBefore, idEmployees, false) == false)
                                    {
                                        Shared.Log.Debug(((_logic.DbMethods.AccountID != "") ? _logic.DbMethods.AccountID + " " : "") + "CheckMovementsParameters result addMov: " + _logic.DbMethods.addMoviment(dateBefore, idEmployees, "414bd01e-d4f4-4873-a2f2-30b748b36440", "1b427d1e-48e0-43b4-b960-30020af78eaa", "", "4a4ba34f-3395-4544-843c-db227dd9c1fb", "Fecho de tarefa automático com movimento de assiduidade", workCodeLastTask, latitude, longitude));
                                    }
                                }
                            }

                            //Close running employees tasks
                            DataTable dtRunningEmployeesMachines = _logic.DbMethods.GetEmployeesOrMachinesRunningByEmployeeToClose(idEmployees);
                            if (dtRunningEmployeesMachines != null && dtRunningEmployeesMachines.Rows.Count > 0)
                            {
                                // Each running entry is marked done at one second before this
                                // movement. This runs whether or not a closing movement was
                                // inserted above.
                                foreach (DataRow dr in dtRunningEmployeesMachines.Rows)
                                {
                                    _logic.DbMethods.UpdateTaskManagementEmployeesOrMachinesMovementsDone(dr["idTaskManagementEmployeesOrMachinesMovements"].ToString(), idEmployees, date.AddSeconds(-1));
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Shared.Log.Error("", e);
            }
        }

        #endregion

        #region Opérations

        /// <summary>
        /// Untyped ArrayList properties; callers must cast the elements they read.
        /// </summary>
        public ArrayList Operations
        {
            get;
            set;
        }
        /// <summary>
        /// Contains the current Date and Time
        /// </summary>
        public DateTime DateToday
        {
            get;
            set;
        }

        public ArrayList EmployeesIN
        {
            get;
            set;
        }

        public ArrayList EmployeesLATE
        {
            get;
            set;
        }

        public ArrayList EmployeesLATEOUT
        {
            get;
            set;
        }

        public ArrayList EmployeesFAULTS
        {
            get;
            set;
        }

        public ArrayList EmployeesONBREAK
        {
            get;
            set;
        }

        public ArrayList EmployeesEXTRAHOURS
        {
            get;
            set;
        }

        public ArrayList EmployeesOthers
        {
            get;
            set;
        }

        public ArrayList EmployeesVACANCIES
        {
            get;
            set;
        }

        public ArrayList EmployeesABCENSES
        {
            get;
            set;
        }

        /// <summary>
        /// When the date matches a holiday and IgnoreHolidays is off, the returned object carries
        /// only the date and the matching holiday rows. Otherwise it is filled with vacations,
        /// absences, schedules and employees.
        /// </summary>
        public DaysInformation LoadDayInformation(DateTime date)
        {
            DaysInformation dayInformation = new DaysInformation(date);

            DataTable dtHolidaysNow = _logic.Parameters.AllAuxTab.Holidays.Copy();
            // A holiday matches on day and month plus either the same year or fixed = 1. Example:
            // a row with day 25, month 12 and fixed 1 matches that date in every year.
            dayInformation.Holidays = dtHolidaysNow.Select("day = " + date.Day + " AND month = " + date.Month + " AND (year = " + date.Year + " OR fixed = 1)");

            if (dayInformation.Holidays.Length == 0 || _logic.Parameters.IgnoreHolidays)
            {
                // The first column of each row is collected as the employee identifier. The query
                // is filtered by the authenticated user's id.
                DataTable dt = _logic.DbMethods.GetEmployeesOnVacationsFromDate(date, _logic.Parameters.UserAutentication.IdUser);
                if (dt != null)
                {
                    ArrayList aL = new ArrayList();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        aL.Add(dt.Rows[i][0].ToString());
                    }

                    dayInformation.EmployeesOnVacations = aL;
                }

                DataTable dtAbsences = _logic.DbMethods.GetEmployeesOnAbsencesFromDate(date, _logic.Parameters.UserAutentication.IdUser);
                if (dtAbsences != null)
                {
                    ArrayList aL = new ArrayList();
                    ArrayList aLFault = new ArrayList();
                    for (int i = 0; i < dtAbsences.Rows.Count; i++)
                    {
                        string reason = dtAbsences.Rows[i]["reason"].ToString();

                        // Rows with one of the five listed reason ids go to EmployeesFault, and
                        // all others go to EmployeesOnAbsences. Contains keeps each identifier
                        // once per list, but an employee with both kinds of rows appears in both
                        // lists.
                        if (reason != "64696ecc-4ffd-4e76-b646-67b947444cbb" && reason != "64696ecc-4ffd-4e76-b646-67b947444cbc" && reason != "de0032ab-357b-42e9-9188-d61592dbe2c5" && reason != "64696ecc-4ffd-4e76-b646-67b947444cbd" && reason != "64696ecc-4ffd-4e76-b646-67b947444cbe")
                        {
                            if (!aL.Contains(dtAbsences.Rows[i][0].ToString()))
                            {
                                aL.Add(dtAbsences.Rows[i][0].ToString());
                            }
                        }
                        else if (!aLFault.Contains(dtAbsences.Rows[i][0].ToString()))
                        {
                            aLFault.Add(dtAbsences.Rows[i][0].ToString());
                        }
                    }

                    dayInformation.EmployeesOnAbsences = aL;
                    dayInformation.EmployeesFault = aLFault;
                }

                //Horarios
                DataTable dtDateIdSchedules = _logic.DbMethods.GetDateIdSchedules(date);
                if (dtDateIdSchedules != null)
                {
                    // LoadDateSchedulesInfo returns the updated object, which replaces the local
                    // reference.
                    dayInformation = LoadDateSchedulesInfo(dtDateIdSchedules, dayInformation, date);
                }

                //Verificar quais os funcionários que teem horarios nestes horários
                dayInformation.Employees = LoadAllEmployeesOnSchedules(dayInformation.CoreSchedules);
            }
            return dayInformation;
        }

        /// <summary>
        /// Concatenates the Employees list of each CoreSchedules element in order. An employee on
        /// several schedules appears once per schedule, and any element that is not a CoreSchedules
        /// throws an InvalidCastException.
        /// </summary>
        private ArrayList LoadAllEmployeesOnSchedules(ArrayList coreSchedules)
        {
            ArrayList allEmployeesOnSchedules = new ArrayList();
            for (int i = 0; i < coreSchedules.Count; i++)
            {
                CoreSchedules coreSchedule = (CoreSchedules)coreSchedules[i];
                allEmployeesOnSchedules.AddRange(coreSchedule.Employees);
            }
            return allEmployeesOnSchedules;
        }

        #endregion

    }
}
