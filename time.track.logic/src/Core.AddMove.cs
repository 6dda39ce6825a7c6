/*
 * Records a clocking move for an employee, along with the checks that surround it. addMove first
 * rejects an exact duplicate through IsDuplicatedMoviment. For a work code outside a fixed set, it
 * may then create an absence covering the gap between the schedule's entry or exit time and the
 * move. Next it classifies the move as access and/or time from the device row and parameters,
 * possibly retagging neighbouring moves, and decides whether the move falls within the schedule's
 * flexible margins. It finally inserts the move through DbMethods.addMoviment and returns the new
 * id or "-1". IgnoreMinInterval and IsDuplicatedMovimentLog are separate checks for callers, and
 * most log lines carry the account id as a prefix when one is set.
 */
using System;
using System.Data;
using static time.track.utils.Shared;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Maps type to a log level: 0 is debug, 1 warn, 2 fatal, and 3 or any other value info.
        /// The message is prefixed with AccountID and a space only when AccountID is not empty, so
        /// a blank account id leaves the text unchanged.
        /// </summary>
        public void AddLogInformation(string text, int type)
        {
            switch (type)
            { 
                case 0:
                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + text);
                    break;
                case 1:
                    Log.Warn((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + text);
                    break;
                case 2:
                    Log.Fatal((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + text);
                    break; 
                case 3:
                    Log.Info((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + text);
                    break;
                default:
                    Log.Info((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + text);
                    break;
            }            
        }
 
        /// <summary>
        /// Returns true when date falls within TimeBetweenMovs seconds of the supplied previous
        /// move or of the next stored move after date. Example: with TimeBetweenMovs 60 and a last
        /// move at 08:00:00, a move at 08:00:45 is ignored, while 08:01:01 passes this test and is
        /// then checked against the next move.
        /// </summary>
        public bool IgnoreMinInterval(string idEmployee, DateTime date, DataTable lastMov)
        { 
            // The first argument 1 is passed as is to GetNextMovimentFromDateTime; only the first
            // row's "date" column is read from the result.
            DataTable movNext = _logic.DbMethods.GetNextMovimentFromDateTime(1, idEmployee, date);
            
            // If either table is null the whole check is skipped and the move is not ignored, so a
            // null result for the next move also disables the comparison with lastMov.
            if (lastMov != null && movNext != null)
            { 
                if (lastMov.Rows.Count > 0)
                {
                    DateTime lastDate = Convert.ToDateTime(lastMov.Rows[0]["date"]);
                    DateTime lastDateMore = lastDate.AddSeconds(_logic.Parameters.TimeBetweenMovs);
                    // The bound is inclusive: a move exactly TimeBetweenMovs seconds after the
                    // last one is still ignored.
                    if (date <= lastDateMore)
                    {
                        Log.Debug("ApplicationCore (NewMoviment) - Ignored Moviment - time bettween movs(" + _logic.Parameters.TimeBetweenMovs + ") DateMOV ->" + date + " || lastMovDate ->" + lastDate); 
                        return true;
                    }
                }
                if (movNext.Rows.Count > 0)
                {
                    DateTime nextDate = Convert.ToDateTime(movNext.Rows[0]["date"]);
                    // Subtracting the interval gives the last moment that is far enough before the
                    // next move; with the next move at 09:00:00 and 60 seconds, any date from
                    // 08:59:00 on is ignored, inclusive.
                    DateTime nextDateMore = nextDate.AddSeconds(-_logic.Parameters.TimeBetweenMovs);
                    if (date >= nextDateMore)
                    {
                        Log.Debug("ApplicationCore (NewMoviment) - Ignored Moviment Next - time bettween movs(" + _logic.Parameters.TimeBetweenMovs + ") DateMOV ->" + date + " || nextMovDate ->" + nextDate);
                        return true;
                    }
                }
            }
       
            return false;
        }
     
        /// <summary>
        /// Returns true when the query for this employee and date yields at least one row. checkAll
        /// selects GetMovimentInDB, otherwise GetMoviment is used. A null table counts as no
        /// duplicate.
        /// </summary>
        public bool IsDuplicatedMoviment(DateTime date, string idEmployee, bool checkAll)
        { 
            // Employee id "0" is never reported as duplicated, so every move for that id passes
            // this check.
            if (idEmployee == "0")
                return false;
            DataTable movs;
            if (checkAll)
            {
                movs = _logic.DbMethods.GetMovimentInDB(idEmployee, date);
            }
            else {
                movs = _logic.DbMethods.GetMoviment(idEmployee, date);
            }

           
            if (movs != null && movs.Rows.Count > 0)
            {
                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "IsDuplicatedMoviment has return true");
                return true;
            }

            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "IsDuplicatedMoviment has return false");
            return false;

        } 
        /// <summary>
        /// Same rule as IsDuplicatedMoviment, applied to the rows returned by GetMovimentLog; a
        /// null or empty table means not duplicated.
        /// </summary>
        public bool IsDuplicatedMovimentLog(DateTime date, string idEmployee) //Ver duplicados en el log tambien
        {
            DataTable movs = _logic.DbMethods.GetMovimentLog(idEmployee, date);

            if (movs != null && movs.Rows.Count > 0)
            {
                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "IsDuplicatedMovimentLog has return true");
                return true;
            } 
            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "IsDuplicatedMovimentLog has return false");
            return false;

        }

        /// <summary>
        /// Returns the id produced by addMoviment, or "-1" when the move is a duplicate or an
        /// exception escapes. The steps run in order: an absence created in the contingent branch
        /// and the retagging of other moves take effect before the new move is inserted.
        /// </summary>
        public string addMove(DateTime date, string idEmployee, string employeeName, string idSchedule, string moveType, string idDevice, string photo, string infoString, string workCode, int tnaEvent, string justification = "")
        { 
            try 
            {
                // Every argument, including photo and justification, is logged before any check
                // runs.
                Log.Debug($"addMove, date: {date}, idEmployee: {idEmployee}, employeeName: {employeeName}, idSchedule: {idSchedule}, moveType: {moveType}, idDevice: {idDevice}, photo: {photo}, infoString: {infoString}, workCode: {workCode}, tnaEvent: {tnaEvent}, justification: {justification}");
                // The duplicate check uses checkAll true. On a duplicate nothing below runs, and
                // execution falls through to return "-1".
                if (!IsDuplicatedMoviment(date, idEmployee, true))
                {
                    //contingent moviment
                    if (workCode!= "0" && workCode!= "1" && workCode!= "" && workCode!= "-1" && workCode != "2" && workCode != "3" && workCode != "4" && workCode != "5" && workCode != "6" && workCode != "7" && workCode != "8" && workCode != "9" && workCode != "10" && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && idSchedule!="-1" )
                    {
                        // This branch runs only for work codes other than "", "-1" and "0" to
                        // "10", and only for schedules other than "-1" and the fixed schedule id
                        // above. getReasonsByCode must return a row, and its idReasons column is
                        // the reason used for the absence.
                        DataTable dt = _logic.DbMethods.getReasonsByCode(workCode);
                        if (dt!=null && dt.Rows.Count>0)
                        {

                            // HourToChangeDaySchedule marks where the schedule's working day
                            // begins.
                            Schedules schedule = new Schedules(_logic, idSchedule);

                            // The working day starts at the move's date plus
                            // HourToChangeDaySchedule, moved one day back when StartPreviousDay is
                            // set. It ends one second before the next day's start. Example: with
                            // change hour 06:00 and a move on the 10th at 14:00, the window is the
                            // 10th 06:00:00 to the 11th 05:59:59; with StartPreviousDay it becomes
                            // the 9th 06:00:00 to the 10th 05:59:59.
                            DateTime dataSchedule = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                            dataSchedule = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                            dataSchedule = dataSchedule.AddHours(schedule.HourToChangeDaySchedule.Hour);
                            dataSchedule = dataSchedule.AddMinutes(schedule.HourToChangeDaySchedule.Minute);

                            if (schedule.StartPreviousDay == true)
                            {
                                dataSchedule = dataSchedule.AddDays(-1);
                            }

                            DateTime dataScheduleEnd = dataSchedule.AddDays(1);
                            dataScheduleEnd = dataScheduleEnd.AddSeconds(-1);

                            // Entry and exit times are built on the move's calendar date with no
                            // day correction, unlike the margin check further down.
                            DateTime scheduleEntryTime = new DateTime(date.Year, date.Month, date.Day, schedule.EntryHour.Hour, schedule.EntryHour.Minute, schedule.EntryHour.Second);
                            
                            DateTime scheduleExitTime = new DateTime(date.Year, date.Month, date.Day, schedule.ExitHour.Hour, schedule.ExitHour.Minute, schedule.ExitHour.Second);  
                            
                            // For an entry move, an absence is created only when two conditions
                            // hold. No earlier move without work code may exist in the working day
                            // up to one second before date, and the move must be later than the
                            // scheduled entry time.
                            if (Utils.IsEntryMovement(moveType, false)==true)
                            {
                                DataTable movs = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, dataSchedule, date.AddSeconds(-1), false);

                                if (movs != null && movs.Rows.Count==0 && date> scheduleEntryTime)
                                {
                                    // The absence lookup window is widened by ten minutes on each
                                    // side, and any absence found there prevents a new one.
                                    // Example: with entry at 09:00 and a move at 10:30, the window
                                    // searched is 08:50 to 10:40, and the absence is created from
                                    // 09:00 to 10:30.
                                    DateTime scheduleMovtStart = scheduleEntryTime.AddMinutes(-10);
                                    DateTime scheduleMovtStop = date.AddMinutes(10);

                                    DataTable movsWithWorkCode = _logic.DbMethods.GetEmployeeDatePeriodAbsencesWithInclude(idEmployee, scheduleMovtStart, scheduleMovtStop);

                                    if (movsWithWorkCode == null || movsWithWorkCode.Rows.Count == 0)
                                    {
                                        // ProcessAbsencesToDB is called only when
                                        // CheckReasonsContingent returns an empty string for the
                                        // reason and period. Its error output is not read here.
                                        if (CheckReasonsContingent(idEmployee, "", dt.Rows[0]["idReasons"].ToString(), scheduleEntryTime, date, false, true, false) == "")
                                        {
                                            ProcessAbsencesToDB(idEmployee, scheduleEntryTime, date, dt.Rows[0]["idReasons"].ToString(), "", true, true, "-1", false, "", true, true, out string error, "", "");
                                        }
                                    }
                                }
                            }
                            else if (Utils.IsExitMovement(moveType, false) == true)
                            {
                                // Mirror of the entry case for an exit move. No move without work
                                // code may follow in the rest of the working day, and the move
                                // must come before the scheduled exit; the absence then covers
                                // date to the scheduled exit.
                                DataTable movs = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, date.AddSeconds(1), dataScheduleEnd , false);

                                if (movs != null && movs.Rows.Count == 0 && date < scheduleExitTime)
                                {
                                    // Example: a move at 16:00 with exit at 18:00 searches for
                                    // existing absences from 15:50 to 18:10.
                                    DateTime scheduleMovtStart = date.AddMinutes(-10);
                                    DateTime scheduleMovtStop = scheduleExitTime.AddMinutes(10);

                                    DataTable movsWithWorkCode = _logic.DbMethods.GetEmployeeDatePeriodAbsencesWithInclude(idEmployee, scheduleMovtStart, scheduleMovtStop);

                                    if (movsWithWorkCode == null || movsWithWorkCode.Rows.Count == 0)
                                    {
                                        if (CheckReasonsContingent(idEmployee, "", dt.Rows[0]["idReasons"].ToString(), date, scheduleExitTime, false, true, false) == "")
                                        {
                                            ProcessAbsencesToDB(idEmployee, date, scheduleExitTime, dt.Rows[0]["idReasons"].ToString(), "", true, true, "-1", false, "", true, true, out string error, "", "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // These are the defaults when no device row is found: an access-only move, a
                    // device assumed to be both access and time, and a fixed fallback type id.
                    bool accessMovement = true;
                    bool timeMovement = false;
                    bool mergenTimeAccess = false;
                    bool accessDevice = true;
                    bool TimeDevice = true;
                    DataTable dtDevs = _logic.DbMethods.getDevicesById(idDevice);
                    String deviceClockingId = "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2"; 
                    if (dtDevs != null && dtDevs.Rows.Count > 0)
                    {
                        // isAccessDevice and isTimeDevice are read inside empty catches, so a
                        // missing or unconvertible value keeps the default true.
                        // allMovsTimeAndAccess has no such catch, and a failure there reaches the
                        // outer catch and returns "-1".
                        deviceClockingId = dtDevs.Rows[0]["type"].ToString();
                        try
                        {
                            accessDevice = Convert.ToBoolean(dtDevs.Rows[0]["isAccessDevice"]);
                        }
                        catch { }
                        try
                        {
                            TimeDevice = Convert.ToBoolean(dtDevs.Rows[0]["isTimeDevice"]);
                        }
                        catch{}
                        mergenTimeAccess = Convert.ToBoolean(dtDevs.Rows[0]["allMovsTimeAndAccess"]);
                    }

                    // insertType stays 0 unless the unmerged time-and-access branch below
                    // classifies the move as a time move, where it becomes 1.
                    int insertType = 0;

                    // For device types in this fixed list, the classification comes from tnaEvent.
                    // A negative value means both access and time; 0 or 1, or a device flagged as
                    // time but not access, means access only; any other value means time only.
                    // Example: tnaEvent 5 on a device that is both gives accessMovement false and
                    // timeMovement true.
                    if (deviceClockingId == "784a4bb1-4c4b-43e6-8207-e575c8643e46" || deviceClockingId == "f34daccb-5441-495d-a9e5-67ad7234d0d5" || deviceClockingId == "c0598826-2bcd-49a3-84e3-e143a55d1c3b" || deviceClockingId == "4691422f-76b5-423b-a221-bfbc28aa8830" || deviceClockingId == "0e0d5693-15e4-41fe-8d58-5fce70077ef5" 
                        || deviceClockingId == "8ee29a9c-3c15-434b-a35b-41405b338530" || deviceClockingId == "fd056a54-eed3-4ea0-97b9-da7e9734b6c9" || deviceClockingId == "8413ca58-45f0-411b-b85b-19c57ab09faf" || deviceClockingId == "ea4d23bd-b9a6-46c1-ad5e-083a0860bb6a" || deviceClockingId == "4ce6cb71-bf6e-4301-b08b-95d424592084" || deviceClockingId == "6e18502a-e9b0-4f3d-b271-7c69b9cac668")
                    {
                        if (tnaEvent<0)
                        {
                            accessMovement = true;
                            timeMovement = true;
                        }
                        else  if (tnaEvent == 0 || tnaEvent == 1 || (TimeDevice==true && accessDevice == false) )
                        {
                            accessMovement = true;
                            timeMovement = false;
                        }
                        else
                        {
                            accessMovement = false;
                            timeMovement = true;
                        }
                    }
                    else
                    {
                        accessMovement = TimeDevice;
                        timeMovement = accessDevice;
                        // Errors during this classification are logged and swallowed, so the move
                        // is still inserted with whatever flags were set before the failure.
                        try
                        {
                            // The further rules apply only when both flags are true.
                            // AccessTimeMovimentWithWorkCode takes precedence over the merge
                            // setting.
                            if (accessMovement == true && timeMovement == true)
                            {
                                //access time with workCode
                                if (_logic.Parameters.AccessTimeMovimentWithWorkCode)
                                {
                                    // With that parameter set, a work code other than "", "-1",
                                    // "0" or "1" turns accessMovement off and replaces the move
                                    // type with the fixed id. Any other code keeps accessMovement
                                    // true.
                                    if (workCode != "0" && workCode != "1" && workCode != "" && workCode != "-1")
                                    {
                                        accessMovement = false;
                                        moveType = "36fed3ea-aede-4fa4-b826-b2e647d372b4"; //Without State
                                    }
                                    else
                                    {
                                        accessMovement = true;
                                    }
                                }
                                else if (mergenTimeAccess == false) //Timeand Aacces not merge
                                {
                                    // When the device does not merge time and access, the move
                                    // starts with accessMovement false. Only the rules below set
                                    // it back to true.
                                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "moviment classified with time and access");
                                    accessMovement = false;
                                    // Without a usable schedule (the fixed id or "-1"), the day
                                    // runs from midnight to 23:59:59 of the move's date. Otherwise
                                    // the same change-hour and StartPreviousDay rule as in the
                                    // contingent branch applies.
                                    DateTime dataSchedule = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                                    DateTime dataScheduleEnd;
                                    if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && idSchedule != "-1") 
                                    {
                                        Schedules schedule = new Schedules(_logic, idSchedule);
                                        dataSchedule = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                                        dataSchedule = dataSchedule.AddHours(schedule.HourToChangeDaySchedule.Hour);
                                        dataSchedule = dataSchedule.AddMinutes(schedule.HourToChangeDaySchedule.Minute);

                                        if (schedule.StartPreviousDay == true)
                                        {
                                            dataSchedule = dataSchedule.AddDays(-1);
                                        }
                                    }
                                    DateTime dataScheduleNext = dataSchedule.AddDays(1);
                                    dataScheduleEnd = dataScheduleNext.AddSeconds(-1);

                                    //Timer between movs
                                    if (_logic.Parameters.TimeBetweenAccessMovs > 0)
                                    {
                                        Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "TimeBetweenAccessMovs has value:" + _logic.Parameters.TimeBetweenAccessMovs);
                                        // The search covers TimeBetweenAccessMovs seconds on each
                                        // side of date. If any move is found, each one is retagged
                                        // through updateMovimentInsertType with insertType 0 and
                                        // the fixed move type, and the new move keeps
                                        // accessMovement false. If none is found, accessMovement
                                        // becomes true. Example: 30 seconds around 08:00:00
                                        // searches 07:59:30 to 08:00:30.
                                        DataTable movs = _logic.DbMethods.GetLastEmployeeMovimentsFromintervalAll(idEmployee, date.AddSeconds(-_logic.Parameters.TimeBetweenAccessMovs), date.AddSeconds(_logic.Parameters.TimeBetweenAccessMovs), true, date);
                                        {
                                            if (movs != null && movs.Rows.Count > 0)
                                            {
                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Employee has moviments in period of time access. Update moviments to access only");
                                                foreach (DataRow rowMovs in movs.Rows)
                                                {
                                                    _logic.DbMethods.updateMovimentInsertType(rowMovs["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                                }
                                            }
                                            else
                                            {
                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Employee does not have moviments in the selected time, moviment will be time moviment");
                                                accessMovement = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Rows[0] and the last row of this result are read as the
                                        // day's first and last moves, and their dates bound the
                                        // comparison below.
                                        DataTable movs = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, dataSchedule, dataScheduleEnd, false);
                                        if (movs.Rows.Count > 0)
                                        {
                                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Employee has moviments in the schedule"); //first & last moviment full day schedule
                                            DateTime dateFirstMoviment = Convert.ToDateTime(movs.Rows[0]["date"]);
                                            DateTime dateLastMoviment = Convert.ToDateTime(movs.Rows[movs.Rows.Count - 1]["date"]);
                                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "dateFirstMoviment:" + dateFirstMoviment.ToString("yyyy-MM-dd HH:mm:ss"));
                                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "dateLastMoviment:" + dateLastMoviment.ToString("yyyy-MM-dd HH:mm:ss"));
                                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "date:" + date.ToString("yyyy-MM-dd HH:mm:ss"));
                                            // A move before the first or after the last becomes a
                                            // time move with insertType 1, while one in between
                                            // keeps accessMovement false and insertType 0. The old
                                            // boundary move loses its time tag only if its
                                            // insertType is "1" and the first and last dates
                                            // differ. Example: with moves at 08:00 and 17:00, a
                                            // new move at 18:00 gets insertType 1 and the 17:00
                                            // move is retagged to 0.
                                            if (date < dateFirstMoviment)
                                            {
                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Moviment before first moviment, this will be time moviment");
                                                accessMovement = true;
                                                insertType = 1;

                                                //Remove markation
                                                if (movs.Rows[0]["insertType"].ToString() == "1" && dateFirstMoviment != dateLastMoviment) //only remove time if exist more than one moviment
                                                {
                                                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Update first moviment, remove time moviment");
                                                    _logic.DbMethods.updateMovimentInsertType(movs.Rows[0]["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                                }

                                            }
                                            else if (date > dateLastMoviment)
                                            {
                                                Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Moviment after last moviment, this will be time moviment");
                                                accessMovement = true;
                                                insertType = 1;

                                                //Remove markation
                                                if (movs.Rows[movs.Rows.Count - 1]["insertType"].ToString() == "1" && dateFirstMoviment != dateLastMoviment) //only remove time if exist more than one moviment)
                                                {
                                                    Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Update last moviment, remove time moviment");
                                                    _logic.DbMethods.updateMovimentInsertType(movs.Rows[movs.Rows.Count - 1]["idMoviments"].ToString(), 0, false, true, "36fed3ea-aede-4fa4-b826-b2e647d372b4");
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // When the working day has no moves yet, the new move
                                            // is the time move for the day.
                                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Does not exist moviments, this will be time moviment");
                                            accessMovement = true;
                                            insertType = 1;
                                        }
                                    }
                                }
                            } 

                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.Message ?? "", ex);
                        }
                        
                    }
                    
                    // isConsideredMoviment starts true and is cleared only by the margin check
                    // below, which is skipped for the fixed schedule id.
                    bool isConsideredMoviment = true;
                    if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        //Consider movement made in margin
                        bool requiredApprovalMovementsOutsideSchedule = _logic.Parameters.RequiredApprovalMovementsOutsideSchedule;
                        // The global RequiredApprovalMovementsOutsideSchedule can be overridden
                        // per employee when differentParameters is set. If several rows carry that
                        // name, the last one read wins.
                        DataTable dtEmp = _logic.DbMethods.getEmployee(idEmployee, false);
                        if (dtEmp != null && dtEmp.Rows.Count > 0)
                        {
                            if(Convert.ToBoolean(dtEmp.Rows[0]["differentParameters"]))
                            { 
                                var dtParameters = _logic.DbMethods.GetEmployeesParameters(idEmployee);
                                if(dtParameters != null && dtParameters.Rows.Count > 0)
                                {
                                    for (int i = 0; i < dtParameters.Rows.Count; i++)
                                    {
                                        if(dtParameters.Rows[i]["name"].ToString()== "requiredApprovalMovementsOutsideSchedule")
                                        {
                                           requiredApprovalMovementsOutsideSchedule= _logic.Parameters.ConvertToBolean(dtParameters.Rows[i]);
                                        }
                                    }
                                }

                            }
                        }

                        if (requiredApprovalMovementsOutsideSchedule == true)
                        {
                            Schedules s = new Schedules(_logic, idSchedule);
                            // Schedules flagged IsIsento skip the margin check, so their moves
                            // stay considered.
                            if (s.IsIsento == false)
                            {

                                DateTime dataSchedule = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                                dataSchedule = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                                dataSchedule = dataSchedule.AddHours(s.HourToChangeDaySchedule.Hour);
                                dataSchedule = dataSchedule.AddMinutes(s.HourToChangeDaySchedule.Minute);

                                if (s.StartPreviousDay == true)
                                {
                                    dataSchedule = dataSchedule.AddDays(-1);
                                }

                                DateTime dataScheduleEnd = dataSchedule.AddDays(1);
                                dataScheduleEnd = dataScheduleEnd.AddSeconds(-1);
                                // Entry and exit times are placed inside the working day by
                                // shifting one day forward if they fall before its start, or one
                                // day back if after its end. Example: for a day of 06:00 to
                                // 05:59:59 next day, an exit at 02:00 on the move's date lies
                                // before 06:00 and moves to 02:00 the next day.
                                DateTime entryHourWithFlexible = new DateTime(date.Year, date.Month, date.Day, s.EntryHour.Hour, s.EntryHour.Minute, s.EntryHour.Second);

                                 
                                if (entryHourWithFlexible < dataSchedule)
                                {
                                    entryHourWithFlexible = entryHourWithFlexible.AddDays(1);
                                }

                                if (entryHourWithFlexible > dataScheduleEnd)
                                {
                                    entryHourWithFlexible = entryHourWithFlexible.AddDays(-1);
                                }


                                //Here we will consider flexibility
                                entryHourWithFlexible = entryHourWithFlexible.AddHours(-s.StartEntryHour.Hour);
                                // StartEntryHour is used as a duration subtracted from the entry
                                // time to give the earliest accepted moment. StopExitHour is added
                                // to the exit time to give the latest. Example: entry 09:00 with
                                // StartEntryHour 01:30 gives 07:30.
                                entryHourWithFlexible = entryHourWithFlexible.AddMinutes(-s.StartEntryHour.Minute);
                                entryHourWithFlexible = entryHourWithFlexible.AddSeconds(-s.StartEntryHour.Second);

                                //exit schedule
                                DateTime exitHourWithFlexible = new DateTime(date.Year, date.Month, date.Day, s.ExitHour.Hour, s.ExitHour.Minute, s.ExitHour.Second);

                                if (exitHourWithFlexible < dataSchedule)
                                {
                                    exitHourWithFlexible = exitHourWithFlexible.AddDays(1);
                                }

                                if (exitHourWithFlexible > dataScheduleEnd)
                                {
                                    exitHourWithFlexible = exitHourWithFlexible.AddDays(-1);
                                }


                                //Here we will consider flexibility

                                exitHourWithFlexible = exitHourWithFlexible.AddHours(s.StopExitHour.Hour);
                                exitHourWithFlexible = exitHourWithFlexible.AddMinutes(s.StopExitHour.Minute);
                                exitHourWithFlexible = exitHourWithFlexible.AddSeconds(s.StopExitHour.Second);


                                // A move outside these bounds is not considered. Inside them,
                                // moves of the two fixed move types are also checked against the
                                // schedule's breaks.
                                if (date < entryHourWithFlexible || date > exitHourWithFlexible)
                                {
                                    isConsideredMoviment = false;
                                }
                                else if ((moveType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53" || moveType == "0570cc01-35b1-4060-a64b-dc047fcb5276"))
                                {
                                    bool checkBreak = false;
                                    // Breaks are loaded for the working-day window. The move
                                    // counts if it lies between StartEntryHour and StopExitHour of
                                    // at least one break; with no breaks at all, the flag stays
                                    // true.
                                    s.LoadScheduleBreaks(dataSchedule, dataScheduleEnd);

                                    foreach (Breaks b in s.BreaksList)
                                    {
                                        if(date < b.StartEntryHour || date > b.StopExitHour)
                                        {
                                            isConsideredMoviment = false;
                                        }
                                        else
                                        {
                                            checkBreak = true;
                                        }
                                    } 
                                    //se estiver dentro das margens entao considera o movimento
                                    if (checkBreak == true && isConsideredMoviment == false)
                                    {
                                        isConsideredMoviment = true;
                                    }
                                }

                            }
                        }
                    }

                    // The insert records the logged-in user's IdUser along with
                    // isConsideredMoviment, both classification flags and insertType. The returned
                    // string is handed straight back as the result.
                    string idMoviment = _logic.DbMethods.addMoviment(date, idEmployee, moveType, idDevice, photo, _logic.Parameters.UserAutentication.IdUser, "", workCode, "", "", isConsideredMoviment, accessMovement, timeMovement, true, insertType, false, "");
                  
                    return idMoviment;
                }
                
            }
            catch (Exception ex)
            {
                // Any exception, including one from the absence or device lookups, is logged here
                // and results in "-1".
                Log.Error("Error add moviment: " + ex.Message, ex);
            }
            return "-1";
        }
    }
}
