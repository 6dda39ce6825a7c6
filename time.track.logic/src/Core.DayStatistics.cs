/*
 * Builds a day's attendance picture from schedule profiles, employee movements, absences and
 * vacations. LoadDateSchedulesInfo turns each profile row into a CoreSchedules entry with timed
 * CoreOperations. It drops unavailable employees through RemoveEmployeesOnAbsencesOrOnVacations
 * and isEmployeeOnAbcence, and regroups employees with a schedule change under the schedule id
 * read from the change row. LoadEmployeesInfoBasedOnTheLastMovs then walks such schedules and
 * sorts each employee into the caller's ref lists by their latest movement, and addStatisticsToDB
 * stores those lists as a statistics row for the current date, updating a row already found for
 * it. GetExpectedWorkHours and CalculateScheduleWorkDuration give a schedule's entry-to-exit span
 * minus its breaks, and the shared idCoreSchedulesCount counter numbers every CoreSchedules this
 * instance builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using log4net;
using time.track.utils;
using static time.track.utils.Shared;

namespace time.track.logic {
    public partial class Core {

        /// <summary>
        /// Appends to res.CoreSchedules and returns the same res object. Phase one builds one entry
        /// per profile row that keeps at least one employee. Phase two merges employees whose
        /// schedule changed on res.Date into an existing entry with the target id, or builds a new
        /// entry for them.
        /// </summary>
        public DaysInformation LoadDateSchedulesInfo(DataTable dateSchedulesProfiles, DaysInformation res, DateTime data) {
            // Maps a schedule id (taken from idScheduleBefore of an employee's change row) to an
            // ArrayList of employee ids. It is filled during the profile loop and consumed only
            // after it, so moved employees join that schedule and not their profile's.
            Hashtable employessSchedulesChanged = new Hashtable();

            for (int i = 0; i < dateSchedulesProfiles.Rows.Count; i++) {
                string idSchedule = dateSchedulesProfiles.Rows[i]["idSchedule"].ToString();

                // Rows carrying this exact schedule id are skipped entirely: no employee lookup,
                // no CoreSchedules.
                if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") {
                    bool isento = false;
                    // A null, missing or unconvertible isento value (Convert.ToBoolean throws on
                    // DBNull) is swallowed and leaves isento false. This per-profile flag only
                    // affects the absence query.
                    try {
                        isento = Convert.ToBoolean(dateSchedulesProfiles.Rows[i]["isento"]);
                    }
                    catch {
                    }

                    string idProfile = dateSchedulesProfiles.Rows[i]["idProfile"].ToString();
                    // Profile membership is looked up for the data argument and the logged-in user
                    // id, while absences, vacations and schedule changes below all use res.Date.
                    DataTable employeesOnTheProfile = _logic.DbMethods.GetAllProfileEmployees(idProfile, _logic.Parameters.UserAutentication.IdUser, data);
                    // A null employee table makes the profile contribute nothing, and nothing is
                    // logged.
                    if (employeesOnTheProfile != null) {
                        var ret = RemoveEmployeesOnAbsencesOrOnVacations(employeesOnTheProfile, res.Date, isento);
                        // The loop walks a copy because ret shrinks inside it; removing from the
                        // list being indexed would shift later employees and skip them.
                        ArrayList begin = (ArrayList) ret.Clone();
                        for (int a = 0; a < begin.Count; a++) {
                            // Any row returned for the employee on res.Date counts as a change.
                            // Only the first row's idScheduleBefore is used, and the employee
                            // leaves this profile's list.
                            DataTable scheduleDate = _logic.DbMethods.GetEmployeeScheduleChangeFromDate(begin[a].ToString(), res.Date);
                            if (scheduleDate != null && scheduleDate.Rows.Count > 0) {
                                ret.Remove(begin[a]);
                                string idTemporarySchedule = scheduleDate.Rows[0]["idScheduleBefore"].ToString();
                                // The Hashtable indexer yields null for an absent key, so this
                                // branch creates the list on the first employee moved to a
                                // schedule id and appends on later ones.
                                if (employessSchedulesChanged[idTemporarySchedule] == null) {
                                    var newTemporarySchedulesEmployees = new ArrayList {begin[a].ToString()};
                                    employessSchedulesChanged.Add(idTemporarySchedule, newTemporarySchedulesEmployees);
                                } else {
                                    ArrayList tempEmployees = (ArrayList) employessSchedulesChanged[idTemporarySchedule];
                                    tempEmployees.Add(begin[a].ToString());
                                    employessSchedulesChanged[idTemporarySchedule] = tempEmployees;
                                }
                            }
                        }

                        // When every employee was filtered out or moved, no CoreSchedules is built
                        // and the id counter does not advance.
                        if (ret.Count > 0) {
                            // The counter is an instance field shared with phase two and with
                            // later calls, so each CoreSchedules gets the next number. The same
                            // number tags all of its operations, which links them back to it.
                            this.idCoreSchedulesCount++;

                            CoreSchedules cores = new CoreSchedules(this.idCoreSchedulesCount, res.Date, idSchedule, ret);

                            // If the details come back null or empty, an error is logged but the
                            // entry is still added at the end of this block. Schedule, Breaks and
                            // Operations are then left as the constructor set them.
                            DataTable scheduleDetails = _logic.DbMethods.GetSchedule(idSchedule);
                            if (scheduleDetails != null) {
                                if (scheduleDetails.Rows.Count > 0) {
                                    cores.Schedule = scheduleDetails;
                                    cores.Breaks = _logic.DbMethods.getSchedulesBreaks(idSchedule);
                                    
                                    ArrayList operationsDay = new ArrayList();
                                    // A schedule whose own isento flag is true gets an empty
                                    // operations list. That flag is read without the try/catch
                                    // used for the profile's flag.
                                    if (!Convert.ToBoolean(scheduleDetails.Rows[0]["isento"])) {
                                        
                                        DateTime schedulexEntryHour = Convert.ToDateTime(scheduleDetails.Rows[0]["entryHour"]);
                                        // Only the time of day of entryHour is kept and placed on
                                        // res.Date. Example: entryHour 09:00 gives 09:00 on
                                        // res.Date.
                                        DateTime dattEntry = new DateTime(res.Date.Year, res.Date.Month, res.Date.Day,
                                            schedulexEntryHour.Hour, schedulexEntryHour.Minute, schedulexEntryHour.Second);
                                        CoreOperations operationE = new CoreOperations(dattEntry, 0, this.idCoreSchedulesCount) {Alarm = true};
                                        operationsDay.Add(operationE);

                                        // startEntryHour works as an offset: its hour, minute and
                                        // second are subtracted from the entry time, and its date
                                        // part is ignored. With entry 09:00 and offset 00:30 the
                                        // window opens at 08:30. An offset larger than the entry
                                        // time moves into the previous day (entry 00:10, offset
                                        // 00:30 gives 23:40 the day before).
                                        DateTime startEntryHour = Convert.ToDateTime(scheduleDetails.Rows[0]["startEntryHour"]);
                                        DateTime dattStartEntry = dattEntry;
                                        dattStartEntry = dattStartEntry.AddHours(-startEntryHour.Hour);
                                        dattStartEntry = dattStartEntry.AddMinutes(-startEntryHour.Minute);
                                        dattStartEntry = dattStartEntry.AddSeconds(-startEntryHour.Second);
                                        CoreOperations operationStartE = new CoreOperations(dattStartEntry, 3, this.idCoreSchedulesCount);
                                        operationsDay.Add(operationStartE);

                                        // stopEntryHour is added the same way: entry 09:00 plus
                                        // 00:15 closes the entry window at 09:15. This operation
                                        // is the only one given the employee list.
                                        DateTime endEntryHour = Convert.ToDateTime(scheduleDetails.Rows[0]["stopEntryHour"]);
                                        DateTime dattEndEntry = dattEntry;
                                        dattEndEntry = dattEndEntry.AddHours(endEntryHour.Hour);
                                        dattEndEntry = dattEndEntry.AddMinutes(endEntryHour.Minute);
                                        dattEndEntry = dattEndEntry.AddSeconds(endEntryHour.Second);
                                        CoreOperations operationStopE = new CoreOperations(dattEndEntry, 1, this.idCoreSchedulesCount) {Employees = ret};
                                        operationsDay.Add(operationStopE);

                                        // The exit is placed on res.Date as well, so an exit time
                                        // earlier than the entry time lands before the entry on
                                        // the same day rather than on the next one.
                                        DateTime scheduleExitHour = Convert.ToDateTime(scheduleDetails.Rows[0]["exitHour"]);
                                        DateTime dattExit = new DateTime(res.Date.Year, res.Date.Month, res.Date.Day,
                                            scheduleExitHour.Hour, scheduleExitHour.Minute, scheduleExitHour.Second);
                                        CoreOperations operationEx = new CoreOperations(dattExit, 0, this.idCoreSchedulesCount) {Alarm = true};
                                        operationsDay.Add(operationEx);

                                        // Exit window start is the exit time minus the
                                        // startExitHour offset, for example 18:00 minus 00:30
                                        // gives 17:30.
                                        DateTime startExitHour = Convert.ToDateTime(scheduleDetails.Rows[0]["startExitHour"]);
                                        DateTime dattStartExit = dattExit;
                                        dattStartExit = dattStartExit.AddHours(-startExitHour.Hour);
                                        dattStartExit = dattStartExit.AddMinutes(-startExitHour.Minute);
                                        dattStartExit = dattStartExit.AddSeconds(-startExitHour.Second);
                                        CoreOperations operationStartEx = new CoreOperations(dattStartExit, 0, this.idCoreSchedulesCount);
                                        operationsDay.Add(operationStartEx);

                                        // Exit window end is the exit time plus the stopExitHour
                                        // offset, for example 18:00 plus 00:20 gives 18:20.
                                        DateTime endExitHour = Convert.ToDateTime(scheduleDetails.Rows[0]["stopExitHour"]);
                                        DateTime dattEndExit = dattExit;
                                        dattEndExit = dattEndExit.AddHours(endExitHour.Hour);
                                        dattEndExit = dattEndExit.AddMinutes(endExitHour.Minute);
                                        dattEndExit = dattEndExit.AddSeconds(endExitHour.Second);
                                        CoreOperations operationStopEx = new CoreOperations(dattEndExit, 2, this.idCoreSchedulesCount);
                                        operationsDay.Add(operationStopEx);
                                    }

                                    // Operations are kept in insertion order: entry, entry window
                                    // start, entry window stop, exit, exit window start, exit
                                    // window stop. They are not sorted by time here.
                                    cores.Operations = operationsDay;
                                }
                                else {
                                    Log.Error(
                                        (this._logic.DbMethods.UseCloud
                                            ? this._logic.DbMethods.AccountID
                                            : "") + "ApplicationCore - schedule(" + idSchedule +
                                        ") details are removed.");
                                }
                            }
                            else {
                                Log.Error(
                                    (this._logic.DbMethods.UseCloud
                                        ? this._logic.DbMethods.AccountID
                                        : "") + "ApplicationCore - Error finding schedule(" + idSchedule + ") details.");
                            }


                            // The entry is added even when its schedule details could not be
                            // loaded.
                            res.CoreSchedules.Add(cores);
                        }
                    }
                }
            }

            //acrescentar os colaboradores que têm horário alterado e que têm de ser feitas alterações
            if (employessSchedulesChanged.Keys.Count != 0) {
                // Phase two handles each schedule id that received moved employees during phase
                // one.
                foreach (object idChangedSchedule in employessSchedulesChanged.Keys) {
                    bool done = false;
                    string sIdSchedule = idChangedSchedule.ToString();
                    ArrayList employeesTemporarySchedule = (ArrayList) employessSchedulesChanged[idChangedSchedule];

                    // The first CoreSchedules with a matching id, whether built above or already
                    // in res before the call, takes the moved employees into its Employees. No new
                    // operations are created for them in that case.
                    foreach (CoreSchedules element in res.CoreSchedules) {
                        if (element.IdSchedule == sIdSchedule) {
                            done = true;
                            element.Employees.AddRange(employeesTemporarySchedule);
                            break;
                        }
                    }

                    // With no matching entry, a new CoreSchedules is built the same way as in
                    // phase one, holding only the moved employees. Those employees were already
                    // filtered for absences and vacations using their original profile's isento
                    // flag.
                    if (!done)
                    {
                        this.idCoreSchedulesCount++;
                        // The shared counter advances here too, so ids from both phases never
                        // repeat within this instance.
                        CoreSchedules cores = new CoreSchedules(this.idCoreSchedulesCount, res.Date, sIdSchedule, employeesTemporarySchedule);
                        DataTable scheduleDetails = _logic.DbMethods.GetSchedule(sIdSchedule);
                        if (scheduleDetails != null) {
                            if (scheduleDetails.Rows.Count > 0)
                            {
                                cores.Schedule = scheduleDetails;
                                cores.Breaks = _logic.DbMethods.getSchedulesBreaks(sIdSchedule);

                                var operationsDay = new ArrayList();
                                // Same window derivation as phase one, anchored on res.Date, with
                                // the moved employees attached to the entry-window stop operation.
                                if (!Convert.ToBoolean(scheduleDetails.Rows[0]["isento"]))
                                {

                                    DateTime scheduleEntryHour = Convert.ToDateTime(scheduleDetails.Rows[0]["entryHour"]);
                                    DateTime dattEntry = new DateTime(res.Date.Year, res.Date.Month, res.Date.Day,
                                        scheduleEntryHour.Hour, scheduleEntryHour.Minute, scheduleEntryHour.Second);
                                    CoreOperations operationE = new CoreOperations(dattEntry, 0, this.idCoreSchedulesCount) { Alarm = true };
                                    operationsDay.Add(operationE);

                                    DateTime startEntryHour = Convert.ToDateTime(scheduleDetails.Rows[0]["startEntryHour"]);
                                    DateTime dattStartEntry = dattEntry;
                                    dattStartEntry = dattStartEntry.AddHours(-startEntryHour.Hour);
                                    dattStartEntry = dattStartEntry.AddMinutes(-startEntryHour.Minute);
                                    dattStartEntry = dattStartEntry.AddSeconds(-startEntryHour.Second);
                                    CoreOperations operationStartE = new CoreOperations(dattStartEntry, 0, this.idCoreSchedulesCount);
                                    operationsDay.Add(operationStartE);

                                    DateTime endEntryHour = Convert.ToDateTime(scheduleDetails.Rows[0]["stopEntryHour"]);
                                    DateTime dattEndEntry = dattEntry;
                                    dattEndEntry = dattEndEntry.AddHours(endEntryHour.Hour);
                                    dattEndEntry = dattEndEntry.AddMinutes(endEntryHour.Minute);
                                    dattEndEntry = dattEndEntry.AddSeconds(endEntryHour.Second);
                                    CoreOperations operationStopE = new CoreOperations(dattEndEntry, 1, this.idCoreSchedulesCount) { Employees = employeesTemporarySchedule };
                                    operationsDay.Add(operationStopE);

                                    DateTime scheduleExitHour = Convert.ToDateTime(scheduleDetails.Rows[0]["exitHour"]);
                                    DateTime dattExit = new DateTime(res.Date.Year, res.Date.Month, res.Date.Day,
                                        scheduleExitHour.Hour, scheduleExitHour.Minute, scheduleExitHour.Second);
                                    CoreOperations operationEx = new CoreOperations(dattExit, 0, this.idCoreSchedulesCount) { Alarm = true };
                                    operationsDay.Add(operationEx);

                                    DateTime startExitHour = Convert.ToDateTime(scheduleDetails.Rows[0]["startExitHour"]);
                                    DateTime dattStartExit = dattExit;
                                    dattStartExit = dattStartExit.AddHours(-startExitHour.Hour);
                                    dattStartExit = dattStartExit.AddMinutes(-startExitHour.Minute);
                                    dattStartExit = dattStartExit.AddSeconds(-startExitHour.Second);
                                    CoreOperations operationStartEx = new CoreOperations(dattStartExit, 0, this.idCoreSchedulesCount);
                                    operationsDay.Add(operationStartEx);

                                    DateTime endExitHour = Convert.ToDateTime(scheduleDetails.Rows[0]["stopExitHour"]);
                                    DateTime dattEndExit = dattExit;
                                    dattEndExit = dattEndExit.AddHours(endExitHour.Hour);
                                    dattEndExit = dattEndExit.AddMinutes(endExitHour.Minute);
                                    dattEndExit = dattEndExit.AddSeconds(endExitHour.Second);
                                    CoreOperations operationStopEx = new CoreOperations(dattEndExit, 2, this.idCoreSchedulesCount);
                                    operationsDay.Add(operationStopEx);
                                }

                                cores.Operations = operationsDay;
                            }
                            else
                            {
                                Log.Error((this._logic.DbMethods.UseCloud ? this._logic.DbMethods.AccountID : "") + "ApplicationCore - schedule(" + sIdSchedule + ") details are removed.");
                            }
                        }
                        else
                        {
                            Log.Error((this._logic.DbMethods.UseCloud ? this._logic.DbMethods.AccountID : "") + "ApplicationCore - Error finding schedule(" + sIdSchedule + ") details.");
                        }

                        // Added even when the schedule lookup failed, in which case only the error
                        // above was logged.
                        res.CoreSchedules.Add(cores);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Each list is reduced to a single string by Utils.putIdEmployessOnString. The database
        /// calls receive the on-break string before the faults string, unlike this method's own
        /// parameter order.
        /// </summary>
        public void addStatisticsToDB(ArrayList EmployeesIN, ArrayList EmployeesLATE, ArrayList EmployeesLATEOUT, ArrayList EmployeesFAULTS, ArrayList EmployeesONBREAK, ArrayList EmployeesVACANCIES, ArrayList EmployeesABCENSES, ArrayList EmployeesEXTRAHOURS, string strConnectedDevices, ArrayList EmployeesOthers) {
            string sEmployeesIN = Utils.putIdEmployessOnString(EmployeesIN);
            string sEmployeesLATE = Utils.putIdEmployessOnString(EmployeesLATE);
            string sEmployeesLATEOUT = Utils.putIdEmployessOnString(EmployeesLATEOUT);
            string sEmployeesFAULTS = Utils.putIdEmployessOnString(EmployeesFAULTS);
            string sEmployeesONBREAK = Utils.putIdEmployessOnString(EmployeesONBREAK);
            string sEmployeesVACANCIES = Utils.putIdEmployessOnString(EmployeesVACANCIES);
            string sEmployeesABCENSES = Utils.putIdEmployessOnString(EmployeesABCENSES);
            string sEmployeesEXTRAHOURS = Utils.putIdEmployessOnString(EmployeesEXTRAHOURS);
            string sEmployeesOthers = Utils.putIdEmployessOnString(EmployeesOthers);

            // Statistics are looked up for DateTime.Now. If rows are found, the first row's
            // idStatistics is updated with all strings; otherwise a new statistics row is
            // inserted.
            DataTable previousStatistics = _logic.DbMethods.GetStatisticsFromDate(DateTime.Now);
            if (previousStatistics == null || previousStatistics.Rows.Count == 0) {
                _logic.DbMethods.addStatistic(DateTime.Now, sEmployeesIN, sEmployeesLATE, sEmployeesLATEOUT, sEmployeesONBREAK, sEmployeesFAULTS, sEmployeesVACANCIES, sEmployeesABCENSES, sEmployeesEXTRAHOURS, strConnectedDevices, sEmployeesOthers);
            }
            else {
                _logic.DbMethods.changeStatistics(previousStatistics.Rows[0]["idStatistics"].ToString(), DateTime.Now, sEmployeesIN, sEmployeesLATE, sEmployeesLATEOUT, sEmployeesONBREAK, sEmployeesFAULTS, sEmployeesVACANCIES, sEmployeesABCENSES, sEmployeesEXTRAHOURS, strConnectedDevices, sEmployeesOthers);
            }
        }

        /// <summary>
        /// Only adds to or removes from the ref lists and never reassigns or clears them, so
        /// results accumulate onto whatever the caller passes. employeesVACANCIES,
        /// employeesABCENSES and employeesFAULTS are read as inputs, and employeesFAULTS also loses
        /// employees found working. schedulesUnfinished is modified in place.
        /// </summary>
        public void LoadEmployeesInfoBasedOnTheLastMovs(ArrayList schedulesUnfinished, ArrayList notStartedSchedulesCoreId, DateTime dateToday, ref ArrayList employeesIN, ref ArrayList employeesLATE, ref ArrayList employeesLATEOUT, ref ArrayList employeesONBREAK, ref ArrayList employeesFAULTS, ref ArrayList employeesVACANCIES, ref ArrayList employeesABCENSES, ref ArrayList employeesEXTRAHOURS, ref ArrayList employeesOthers) {
            // The employee table is loaded once and cached on the shared parameters, so later
            // calls reuse it without reloading.
            if (_logic.Parameters.AllAuxTab.Employees == null)
            {
                _logic.Parameters.AllAuxTab.Employees = _logic.DbMethods.getAllEmployeesDetails(_logic.Parameters.UserAutentication.IdUser, false, false);
            }

            // Starts with every cached employee not already in employeesVACANCIES. Each employee
            // is removed the first time a schedule handles them, so one schedule classifies them;
            // whoever is left is classified at the end from today's movements.
            var employeesSchedules = new ArrayList();
            for (int x = 0; x < _logic.Parameters.AllAuxTab.Employees.Rows.Count; x++) {
                string idEmp = _logic.Parameters.AllAuxTab.Employees.Rows[x]["idEmployees"].ToString();
                if (!employeesVACANCIES.Contains(idEmp)) {
                    employeesSchedules.Add(idEmp);
                }
            }

            //Remover os horários que ainda não começaram a trabalhar
            var tempSchedulesUnfinished = new ArrayList();
            // The scan walks a copy because removing from an ArrayList during foreach over it
            // throws InvalidOperationException.
            tempSchedulesUnfinished.AddRange(schedulesUnfinished);

            foreach (CoreSchedules cs in tempSchedulesUnfinished)
            {
                // The foreach casts each entry to int, so notStartedSchedulesCoreId must hold
                // boxed ints matching CoreSchedules.Id values.
                foreach (int result in notStartedSchedulesCoreId)
                {
                    if (cs.Id == result)
                    {
                        schedulesUnfinished.Remove(cs);
                        break;
                    }
                }
            }

            // Employees of schedules removed above stay in employeesSchedules and are classified
            // by the generic pass at the end.
            foreach (CoreSchedules cs in schedulesUnfinished) {
                // Default start of the movement search is midnight of the schedule's date.
                var scheduleDate = new DateTime(cs.Date.Year, cs.Date.Month, cs.Date.Day, 0, 0, 0);
                // A schedule with an empty details table is skipped; its employees fall through to
                // the generic pass.
                if (cs.Schedule.Rows.Count > 0) {
                    try
                    {
                        // Only the time of hourToChangeDay is kept, and it is placed on cs.Date
                        // below. With 04:00, movements are searched from 04:00 of cs.Date up to
                        // now; a missing or invalid value is logged and midnight is kept.
                        scheduleDate = Convert.ToDateTime(cs.Schedule.Rows[0]["hourToChangeDay"]);
                    } catch (Exception ex)
                    {
                        Log.Error((this._logic.DbMethods.UseCloud ? this._logic.DbMethods.AccountID : "") + "Error: hourToChangeDay not defined. Use default (00:00)", ex);
                    }

                    scheduleDate = new DateTime(cs.Date.Year, cs.Date.Month, cs.Date.Day, scheduleDate.Hour, scheduleDate.Minute, scheduleDate.Second);

                    // Schedules flagged isento are classified by their last movement only, with no
                    // entry-window or lateness checks.
                    if (Convert.ToBoolean(cs.Schedule.Rows[0]["isento"])) {
                        foreach (string emp in cs.Employees) {
                            if (employeesSchedules.Contains(emp)) {
                                employeesSchedules.Remove(emp);

                                bool notStarted = true;
                                //verifica se o colaborador esta como entrada
                                DataTable movEmployee = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(emp, scheduleDate, DateTime.Now, false);
                                if (movEmployee != null && movEmployee.Rows.Count != 0)
                                {
                                    string movType = movEmployee.Rows[movEmployee.Rows.Count - 1]["movimentType"].ToString();
                                    DateTime movDate = Convert.ToDateTime(movEmployee.Rows[movEmployee.Rows.Count - 1]["date"]);

                                    // A movement of this type dated on dateToday puts the employee
                                    // in employeesIN and ends their handling.
                                    if (movType == "47dbbf47-5a16-4c7b-85eb-f85f88e83cce" && movDate.Date == dateToday.Date)
                                    {
                                        employeesIN.Add(emp);
                                        notStarted = false;
                                        continue;
                                    }

                                    // The two types checked here are logged as not allowed for
                                    // this schedule, and the employee is placed in no list at all.
                                    if (movType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53")
                                    {
                                        Log.Error((this._logic.DbMethods.UseCloud ? this._logic.DbMethods.AccountID : "") + "ApplicationCore (LoadEmployeesInfoBasedOnTheLastMovs) - the employee can´t have this moviment(type " + 3 + ")...");
                                        continue;
                                    }

                                    if (movType == "0570cc01-35b1-4060-a64b-dc047fcb5276")
                                    {
                                        Log.Error((this._logic.DbMethods.UseCloud ? this._logic.DbMethods.AccountID : "") + "ApplicationCore (LoadEmployeesInfoBasedOnTheLastMovs) - the employee can´t have this moviment(type " + 4 + ")...");
                                        continue;
                                    }
                                }

                                // Reached with no movement, a matching type from another day, or
                                // any other type; all of these land in employeesOthers.
                                if (notStarted)
                                {
                                    employeesOthers.Add(emp);
                                }
                            }
                        }
                        // Skips the window computation, which isento schedules do not need.
                        continue;
                    }

                    // Windows are derived exactly as in LoadDateSchedulesInfo, anchored on
                    // cs.Date; only the entry window start and end decide the classification
                    // below.
                    DateTime scheduleEntryHour = Convert.ToDateTime(cs.Schedule.Rows[0]["entryHour"]);
                    DateTime dattEntry = new DateTime(cs.Date.Year, cs.Date.Month, cs.Date.Day, scheduleEntryHour.Hour, scheduleEntryHour.Minute, scheduleEntryHour.Second);

                    DateTime startEntryHour = Convert.ToDateTime(cs.Schedule.Rows[0]["startEntryHour"]);
                    DateTime dattStartEntry = dattEntry;
                    dattStartEntry = dattStartEntry.AddHours(-startEntryHour.Hour);
                    dattStartEntry = dattStartEntry.AddMinutes(-startEntryHour.Minute);
                    dattStartEntry = dattStartEntry.AddSeconds(-startEntryHour.Second);

                    DateTime endEntryHour = Convert.ToDateTime(cs.Schedule.Rows[0]["stopEntryHour"]);
                    DateTime dattEndEntry = dattEntry;
                    dattEndEntry = dattEndEntry.AddHours(endEntryHour.Hour);
                    dattEndEntry = dattEndEntry.AddMinutes(endEntryHour.Minute);
                    dattEndEntry = dattEndEntry.AddSeconds(endEntryHour.Second);

                    DateTime scheduleExitHour = Convert.ToDateTime(cs.Schedule.Rows[0]["exitHour"]);
                    DateTime dattExit = new DateTime(cs.Date.Year, cs.Date.Month, cs.Date.Day, scheduleExitHour.Hour, scheduleExitHour.Minute, scheduleExitHour.Second);

                    DateTime startExitHour = Convert.ToDateTime(cs.Schedule.Rows[0]["startExitHour"]);
                    DateTime dattStartExit = dattExit;
                    dattStartExit = dattStartExit.AddHours(-startExitHour.Hour);
                    dattStartExit = dattStartExit.AddMinutes(-startExitHour.Minute);
                    dattStartExit = dattStartExit.AddSeconds(-startExitHour.Second);

                    DateTime endExitHour = Convert.ToDateTime(cs.Schedule.Rows[0]["stopExitHour"]);
                    DateTime dattEndExit = dattExit;
                    dattEndExit = dattEndExit.AddHours(endExitHour.Hour);
                    dattEndExit = dattEndExit.AddMinutes(endExitHour.Minute);
                    dattEndExit = dattEndExit.AddSeconds(endExitHour.Second);

                    //data limite entrada já passou
                    if (dattStartEntry < dateToday) {
                        // Employees are classified here only once their entry window has opened
                        // before dateToday. Otherwise they stay in employeesSchedules for the
                        // generic pass.
                        foreach (string emp in cs.Employees) {
                            if (employeesSchedules.Contains(emp)) {
                                employeesSchedules.Remove(emp);

                                // Same search interval as the isento branch: from the day-change
                                // time of cs.Date up to now.
                                DataTable movEmployee = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(emp, scheduleDate, DateTime.Now, false);
                                bool employeeIn = false;
                                bool employeeExtraHour = false;
                                bool employeeBreak = false;
                                bool notStarted = true;

                                if (movEmployee != null && movEmployee.Rows.Count != 0) {
                                    string movType = movEmployee.Rows[movEmployee.Rows.Count - 1]["movimentType"].ToString();
                                    DateTime movDate = Convert.ToDateTime(movEmployee.Rows[movEmployee.Rows.Count - 1]["date"]);
                                    
                                    // A last movement older than the start of yesterday skips
                                    // every type branch. Employees already in absences or faults
                                    // are then left out of all lists; the rest reach the
                                    // entry-deadline check with all flags false.
                                    if (movDate < DateTime.Now.Date.AddDays(-1)) {
                                        if (employeesABCENSES.Contains(emp) || employeesFAULTS.Contains(emp)) {
                                            continue;
                                        }
                                    } else if (movType == "47dbbf47-5a16-4c7b-85eb-f85f88e83cce" || movType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53") {
                                        employeesIN.Add(emp);
                                        employeeIn = true;
                                        notStarted = false;
                                        if (employeesFAULTS.Contains(emp))
                                            employeesFAULTS.Remove(emp);
                                    } else if (movType == "0570cc01-35b1-4060-a64b-dc047fcb5276") {
                                        employeesONBREAK.Add(emp);
                                        employeeIn = true;
                                        notStarted = false;

                                        if (employeesFAULTS.Contains(emp))
                                            employeesFAULTS.Remove(emp);
                                    } else if (movType == "efbee471-0088-4938-b963-2d3ef7b63a55") {
                                        employeeExtraHour = true;
                                        employeesEXTRAHOURS.Add(emp);
                                        notStarted = false;

                                        if (employeesFAULTS.Contains(emp))
                                            employeesFAULTS.Remove(emp);
                                    } else if (movType == "15fdeb65-f005-4af2-bce3-b65007b2044a" || movType == "537680e4-965b-4464-a75d-9571fca36bb5") {
                                        employeeBreak = true;
                                    }
                                }

                                // Applies once the entry window has closed. Example: entry 09:00
                                // with stop offset 00:15 closes at 09:15; at 09:20 an employee
                                // present whose first movement was at 09:18 finds nothing up to
                                // 09:15 and is added to employeesLATE.
                                if (dattEndEntry < dateToday) {
                                    if (employeeIn) {
                                        // The search ends at the window close, so any movement
                                        // before it means the employee was on time. A present
                                        // employee can end up in both employeesIN (or
                                        // employeesONBREAK) and employeesLATE.
                                        DataTable movment = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(emp, scheduleDate, dattEndEntry, false);

                                        if (movment == null || movment.Rows.Count == 0) {
                                            employeesLATE.Add(emp);
                                            notStarted = false;
                                        }
                                    } else if (!employeeExtraHour && !employeeBreak) {
                                        employeesLATEOUT.Add(emp);
                                        notStarted = false;
                                    }
                                }

                                // Still true when no list was reached, for example no movement
                                // before the deadline or a break-type movement; such employees go
                                // to employeesOthers.
                                if (notStarted)
                                {
                                    employeesOthers.Add(emp);
                                }
                            }
                        }
                    }
                }
            }

            // Generic pass for employees no schedule handled: those with no schedule, skipped
            // schedules, or an entry window not yet open. It searches only from today's midnight
            // to now.
            foreach (string emp in employeesSchedules) {
                DataTable movment = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(emp, DateTime.Now.Date, DateTime.Now, false);
                // A null table leaves the employee in no list; an empty table puts them in
                // employeesOthers.
                if (movment != null) {
                    if (movment.Rows.Count != 0) {
                        string movType = movment.Rows[movment.Rows.Count - 1]["movimentType"].ToString();
                        DateTime movDate = Convert.ToDateTime(movment.Rows[movment.Rows.Count - 1]["date"]);

                        // Same type mapping as the schedule pass, but the on-break type here does
                        // not remove the employee from employeesFAULTS.
                        if (movDate < DateTime.Now.Date.AddDays(-1)) {
                            employeesOthers.Add(emp);
                        } else if (movType == "47dbbf47-5a16-4c7b-85eb-f85f88e83cce" || movType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53") {
                            employeesIN.Add(emp);

                            if (employeesFAULTS.Contains(emp))
                                employeesFAULTS.Remove(emp);
                        } else if (movType == "0570cc01-35b1-4060-a64b-dc047fcb5276") {
                            employeesONBREAK.Add(emp);
                        } else if (movType == "efbee471-0088-4938-b963-2d3ef7b63a55") {
                            employeesEXTRAHOURS.Add(emp);

                            if (employeesFAULTS.Contains(emp))
                                employeesFAULTS.Remove(emp);
                        }
                        else {
                            employeesOthers.Add(emp);
                        }                        
                    } else {
                        employeesOthers.Add(emp);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps employees who are neither absent during the whole calendar day of date (00:00:00
        /// to 23:59:59) nor on vacation. The isento flag is only passed through to the absence
        /// query.
        /// </summary>
        private ArrayList RemoveEmployeesOnAbsencesOrOnVacations(DataTable employees, DateTime date, bool isento) {
            var ret = new ArrayList();
            for (int a = 0; a < employees.Rows.Count; a++)
            {
                string idEmployee = employees.Rows[a]["idEmployees"].ToString();
                // The vacation check runs only when the absence check returned false, because of
                // the short-circuit &&. Both out values are discarded.
                if (!isEmployeeOnAbcence(idEmployee, date, out _, new DateTime(date.Year, date.Month, date.Day, 0, 0, 0), new DateTime(date.Year, date.Month, date.Day, 23, 59, 59), isento) && !IsEmployeeOnVacations(idEmployee, date, out _)) {
                    ret.Add(idEmployee);
                }
            }

            return ret;
        }

        /// <summary>
        /// Verificar se o colaborador esta de baixa numa determinada data.
        /// </summary>
        /// <returns>Variavel timeOfAbsenceBlock retorna as horas que o colaborador não vai estar operacional.</returns>
        public bool isEmployeeOnAbcence(string idEmployee, DateTime date, out TimeSpan timeOfAbsenceBlock, DateTime start, DateTime stop, bool isento) {
            // start and stop bound the database query only. Inside the loop these locals are
            // overwritten by each row's own interval.
            var startDate = start;
            var endDate = stop;
            timeOfAbsenceBlock = new TimeSpan(0, 0, 0);
            DataTable absences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, startDate, endDate, date, isento, false, true);

            if (absences != null) {
                // An empty result means no absence: false, with a zero block.
                if (absences.Rows.Count == 0) {
                    return false;
                } 
                
                bool notWorking = false;
                for (int i = 0; i < absences.Rows.Count; i++) {
                    string idReason = absences.Rows[i]["idReason"].ToString();

                    // Rows whose reason is any of these five ids are ignored and never mark the
                    // employee as not working.
                    if (idReason != "64696ecc-4ffd-4e76-b646-67b947444cbb" && idReason != "64696ecc-4ffd-4e76-b646-67b947444cbc" && idReason != "de0032ab-357b-42e9-9188-d61592dbe2c5" && idReason != "64696ecc-4ffd-4e76-b646-67b947444cbd" && idReason != "64696ecc-4ffd-4e76-b646-67b947444cbe") {
                        DataRow row = absences.Rows[i];
                        startDate = Convert.ToDateTime(row["startDate"]);
                        endDate = Convert.ToDateTime(row["endDate"]);

                        // The match is inclusive at both ends. timeOfAbsenceBlock is the span of
                        // the last matching row, not a sum: a row from 09:00 to 13:00 gives 4
                        // hours.
                        if (date >= startDate && date <= endDate) {
                            timeOfAbsenceBlock = endDate.Subtract(startDate);
                            notWorking = true;
                        }
                    }
                }

                return notWorking;
            }

            // A null table is logged and treated as no absence.
            Log.Error((this._logic.DbMethods.UseCloud ? this._logic.DbMethods.AccountID : "") + " Error quering database for the absences of the employee: " + idEmployee + " for " + date + "!");
            return false;
        }

        /// <summary>
        /// Verifica quantas horas efectivas o colaborador tem que trabalhar em determinada data.
        /// </summary>
        public TimeSpan GetExpectedWorkHours(string idEmployee, DateTime date)
        {
            // Any exception, including one from the schedule lookup or the column reads, is logged
            // and yields zero hours.
            try
            {
                string idSchedule = "0";

                // Only the first row of the returned schedule table is used. Without a schedule
                // the expected time is zero.
                if (HasEmployeeSchedule(idEmployee, date, out DataTable dataTable, out _, out _))
                {
                    idSchedule = dataTable.Rows[0]["idSchedules"].ToString();

                    DateTime entryHour = Convert.ToDateTime(dataTable.Rows[0]["entryHour"]);
                    DateTime exitHour = Convert.ToDateTime(dataTable.Rows[0]["exitHour"]);

                    // Arguments go exit first, then entry, matching
                    // CalculateScheduleWorkDuration's signature.
                    return CalculateScheduleWorkDuration(exitHour, entryHour, idSchedule);
                }
                else
                {
                    return new TimeSpan(0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Log.Error((this._logic.DbMethods.UseCloud ? this._logic.DbMethods.AccountID : "") + " Error GetExpectedWorkHours - Application Core!", ex);
                return new TimeSpan(0, 0, 0);
            }
        }

        /// <summary>
        /// Devolve as horas efetivas de um horário, calculado com entrada, saída pausas previstas.
        /// </summary>
        public TimeSpan CalculateScheduleWorkDuration(DateTime exitHour, DateTime entryHour, string idSchedule)
        {
            // TimeSpan.MinValue is what comes back when the break table is null or when the
            // exception occurs before the subtraction, so callers see that value rather than zero.
            TimeSpan dif = TimeSpan.MinValue;
            // Both times are moved onto the same day with seconds dropped. Exit 17:30 minus entry
            // 09:00 is 8:30, and a 01:00 break leaves 7:30. An exit earlier than the entry, as in
            // 02:00 after 22:00, gives a negative span of -20:00.
            DateTime exit = new DateTime(1, 1, 1, exitHour.Hour, exitHour.Minute, 0);
            DateTime entry = new DateTime(1, 1, 1, entryHour.Hour, entryHour.Minute, 0);

            DataTable dtBreaks = _logic.DbMethods.getSchedulesBreaks(idSchedule);
            if (dtBreaks != null)
            {
                try { 
                
                    dif = exit - entry;

                    for (int ii = 0; ii < dtBreaks.Rows.Count; ii++)
                    {
                        // Each duration is read as a DateTime, formatted as HH:mm and parsed back,
                        // so only hours and minutes count. A break that fails to convert or parse
                        // is logged and the span with only the earlier breaks subtracted is
                        // returned.
                        TimeSpan hoursToDiscorce = TimeSpan.Parse(Convert.ToDateTime(dtBreaks.Rows[ii]["duration"]).ToString("HH:mm"));

                        dif = dif - hoursToDiscorce;
                    }

                    return dif;
                }
                catch (Exception ex)
                {
                    Log.Error((this._logic.DbMethods.UseCloud ? this._logic.DbMethods.AccountID : "") + " Error calculating efective work Hours adding Schedule...", ex);
                }

                return dif;
            }

            // A null break table is logged as fatal and returns TimeSpan.MinValue, which
            // GetExpectedWorkHours passes straight back to its caller.
            Log.Fatal("ERROR GETTING SCHEDULE BREAKS!!!");

            return dif;
        }

    }
}
