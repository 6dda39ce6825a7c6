/*
 * Matches an employee's clock movements against the scheduled breaks of one working day, and finds
 * which geographic zone a coordinate lies in. ProccessTimeAndMovsFromBreaks pairs an exit movement
 * with the movement after it. It flags both so later time counting skips them, and it can record
 * break overruns through CheckIfCanAddAbsence. CheckActualEmployeeZone loads the zones the
 * employee may use and groups each zone's polygon rows into shapes. It returns the first shape
 * containing the point, optionally only within that zone's hours. The two remaining methods gate
 * and replay processing: one tests whether a date counts as a scheduled working day, the other
 * re-runs each stored movement of a period through NewMoviment or CheckMovementsParameters.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using time.track.utils;



namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Edits dtMoviments in place and adds to tsTotalAbsences and dtAbsencessAdded by
        /// reference. Each flagged break settles at most one exit/return pair, because every
        /// handled case ends with a break out of the movement loop. Break hours are placed inside
        /// the day window. The tolerance is the duration time of day plus the startEntryHour time
        /// of day. For example, 01:00:00 plus 00:10:00 gives 1h10m.
        /// </summary>
        public void ProccessTimeAndMovsFromBreaks(string idEmployee, DataTable dtScheduleBreaks, DateTime startOfDay, DateTime endOfDay, bool addAbsence, ref DataTable dtMoviments, ref TimeSpan tsTotalAbsences, ref DataTable dtAbsencessAdded)
        {
            // Any exception is logged and swallowed, so rows already flagged and absences already
            // added before the failure stay in place.
            try
            {
                // At least three movements are needed because the first and last movements are
                // never tested as a break exit or return.
                if (dtScheduleBreaks != null && dtScheduleBreaks.Rows.Count > 0 && dtMoviments.Rows.Count > 2)
                {
                    for (int i = 0; i < dtScheduleBreaks.Rows.Count; i++)
                    {
                        // Break rows whose proccessTimeAndMovs flag is false are skipped entirely.
                        if (Convert.ToBoolean(dtScheduleBreaks.Rows[i]["proccessTimeAndMovs"]))
                        {
                            DateTime exitHour = Convert.ToDateTime(dtScheduleBreaks.Rows[i]["exitHour"]);
                            DateTime entryHour = Convert.ToDateTime(dtScheduleBreaks.Rows[i]["entryHour"]);
                            DateTime startEntryHour = Convert.ToDateTime(dtScheduleBreaks.Rows[i]["startEntryHour"]);
                            DateTime duration = Convert.ToDateTime(dtScheduleBreaks.Rows[i]["duration"]);
                            // Only the time of day of exitHour is used. It is moved at most one
                            // day forward or back to fall inside startOfDay..endOfDay. For
                            // example, with a day of 22:00 to 06:00 the next morning, an exit hour
                            // of 02:00 first lands before 22:00 and is moved to the next day.
                            DateTime dateExit = new DateTime(startOfDay.Year, startOfDay.Month, startOfDay.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);
                            if (dateExit < startOfDay)
                                dateExit = dateExit.AddDays(1);
                            if (dateExit > endOfDay)
                                dateExit = dateExit.AddDays(-1);
                            // The entry hour is placed in the same window independently, so for an
                            // overnight day the entry can fall on the calendar day after the exit.
                            DateTime dateEntry = new DateTime(startOfDay.Year, startOfDay.Month, startOfDay.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);
                            if (dateEntry < startOfDay)
                                dateEntry = dateEntry.AddDays(1);
                            if (dateEntry > endOfDay)
                                dateEntry = dateEntry.AddDays(-1);
                            TimeSpan mintsDurationToTolleranceEntry = new TimeSpan(duration.Hour, duration.Minute, duration.Second);
                            // This is the scheduled break length. It is compared with the
                            // tolerance below to choose how an absence is measured.
                            TimeSpan tsBreak = dateEntry - dateExit;
                            mintsDurationToTolleranceEntry = mintsDurationToTolleranceEntry.Add(new TimeSpan(startEntryHour.Hour, startEntryHour.Minute, startEntryHour.Second));
                            // The index w stays between 1 and Count-2, so the first and last
                            // movements are never tested and row w+1 always exists.
                            for (int w = 1; w < dtMoviments.Rows.Count - 1; w++)
                            {
                                DateTime dateMove = Convert.ToDateTime(dtMoviments.Rows[w]["date"]);
                                if (_logic.Parameters.IgnoreSecondsOfMovements)
                                {
                                    // When seconds are ignored, the movement is truncated to the
                                    // whole minute, so 12:05:42 compares as 12:05:00.
                                    dateMove = dateMove.AddSeconds(-dateMove.Second).AddMilliseconds(-dateMove.Millisecond);
                                }
                                if (Utils.IsExitMovement(dtMoviments.Rows[w]["movimentType"].ToString(), false))
                                {
                                    // The exit lies inside the scheduled break window, and the row
                                    // right after it is taken as the return whatever its type.
                                    if (dateMove >= dateExit && dateMove <= dateEntry)
                                    {
                                        // This always holds given the loop bound on w.
                                        if (w + 1 < dtMoviments.Rows.Count)
                                        {
                                            DateTime dateMoveEntry = Convert.ToDateTime(dtMoviments.Rows[w + 1]["date"]);
                                            if (_logic.Parameters.IgnoreSecondsOfMovements)
                                            {
                                                dateMoveEntry = dateMoveEntry.AddSeconds(-dateMoveEntry.Second).AddMilliseconds(-dateMoveEntry.Millisecond);
                                            }
                                            TimeSpan tsMintsFromMovesSinceExitEntry = dateMoveEntry - dateMove;
                                            // The gap is compared with twice the tolerance. With a
                                            // 1h10m tolerance, a return more than 2h20m after the
                                            // exit is suspect and may belong to a later break.
                                            if (tsMintsFromMovesSinceExitEntry > mintsDurationToTolleranceEntry.Add(mintsDurationToTolleranceEntry))
                                            {
                                                // A gap that long is skipped only when a following
                                                // break row exists and the return lands after that
                                                // break's exit time. In that case the loop continues
                                                // with the next movement and nothing is flagged.
                                                if (i + 1 < dtScheduleBreaks.Rows.Count)
                                                {
                                                    DateTime nextExitHour = Convert.ToDateTime(dtScheduleBreaks.Rows[i + 1]["exitHour"]);
                                                    DateTime nextDateExit = new DateTime(startOfDay.Year, startOfDay.Month, startOfDay.Day, nextExitHour.Hour, nextExitHour.Minute, nextExitHour.Second);
                                                    if (nextDateExit < startOfDay)
                                                        nextDateExit = nextDateExit.AddDays(1);
                                                    if (nextDateExit > endOfDay)
                                                        nextDateExit = nextDateExit.AddDays(-1);
                                                    if (dateMoveEntry > nextDateExit)
                                                        continue;
                                                }
                                            }
                                            // Both rows are flagged so break-time and worked-time
                                            // counting leave out the exit and its return.
                                            dtMoviments.Rows[w + 1]["ignoreToBreakTime"] = true;
                                            dtMoviments.Rows[w + 1]["ignoreMove"] = true;
                                            if (addAbsence)
                                            {
                                                // With a scheduled break longer than the tolerance,
                                                // only the time beyond the tolerance is counted,
                                                // placed just before the return. For a break of
                                                // 12:00 to 14:00, a 1h tolerance, an exit at 12:10
                                                // and a return at 13:40, the gap is 1h30, so 13:10
                                                // to 13:40 is passed on.
                                                if (tsBreak > mintsDurationToTolleranceEntry)
                                                {
                                                    if (tsMintsFromMovesSinceExitEntry > mintsDurationToTolleranceEntry)
                                                    {
                                                        TimeSpan mintsToRemove = tsMintsFromMovesSinceExitEntry - mintsDurationToTolleranceEntry;
                                                        CheckIfCanAddAbsence(idEmployee, dateMoveEntry.Add(-mintsToRemove), dateMoveEntry, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences);
                                                    }
                                                }
                                                else
                                                {
                                                    // With a break no longer than the tolerance, only
                                                    // the lateness after the scheduled entry counts. For
                                                    // a break of 12:00 to 13:00 and a return at 13:30,
                                                    // 13:00 to 13:30 is passed on.
                                                    if (dateMoveEntry > dateEntry)
                                                    {
                                                        CheckIfCanAddAbsence(idEmployee, dateEntry, dateMoveEntry, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences);
                                                    }
                                                }
                                            }
                                        }
                                        dtMoviments.Rows[w]["ignoreToBreakTime"] = true;
                                        dtMoviments.Rows[w]["ignoreMove"] = true;
                                        break;
                                    }
                                    else
                                    {
                                        // Here the exit lies outside the window. The pair is
                                        // considered only when row w+1 is not the final movement
                                        // and is an entry.
                                        if (w + 1 < dtMoviments.Rows.Count - 1)
                                        {
                                            DateTime dateMoveEntry = Convert.ToDateTime(dtMoviments.Rows[w + 1]["date"]);
                                            if (_logic.Parameters.IgnoreSecondsOfMovements)
                                            {
                                                dateMoveEntry = dateMoveEntry.AddSeconds(-dateMoveEntry.Second).AddMilliseconds(-dateMoveEntry.Millisecond);
                                            }
                                            if (Utils.IsEntryMovement(dtMoviments.Rows[w + 1]["movimentType"].ToString(), false))
                                            {
                                                // The case of leaving before the break starts and
                                                // returning during it.
                                                if (dateMoveEntry >= dateExit && dateMoveEntry <= dateEntry)
                                                {
                                                    if (addAbsence)
                                                    {
                                                        // With a long break, the excess over the tolerance
                                                        // is measured over the whole exit-to-return gap,
                                                        // just as in the in-window case above.
                                                        if (tsBreak > mintsDurationToTolleranceEntry)
                                                        {
                                                            TimeSpan ts = dateMoveEntry - dateMove;
                                                            if (ts > mintsDurationToTolleranceEntry)
                                                            {
                                                                TimeSpan mintsToRemove = ts - mintsDurationToTolleranceEntry;
                                                                CheckIfCanAddAbsence(idEmployee, dateMoveEntry.Add(-mintsToRemove), dateMoveEntry, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // With a short break, the early departure from the
                                                            // exit time to the scheduled break start is passed
                                                            // on.
                                                            if (dateMove < dateExit)
                                                            {
                                                                CheckIfCanAddAbsence(idEmployee, dateMove, dateExit, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences);
                                                            }
                                                        }
                                                    }
                                                    dtMoviments.Rows[w]["ignoreToBreakTime"] = true;
                                                    dtMoviments.Rows[w + 1]["ignoreToBreakTime"] = true;
                                                    dtMoviments.Rows[w]["ignoreMove"] = true;
                                                    dtMoviments.Rows[w + 1]["ignoreMove"] = true;
                                                    break;
                                                }
                                                else if (dateMove < dateExit && dateMoveEntry > dateEntry)
                                                {
                                                    if (addAbsence)
                                                    {
                                                        if (tsBreak > mintsDurationToTolleranceEntry)
                                                        {
                                                            TimeSpan ts = dateMoveEntry - dateMove;
                                                            if (ts > mintsDurationToTolleranceEntry)
                                                            {
                                                                TimeSpan mintsToRemove = ts - mintsDurationToTolleranceEntry;
                                                                CheckIfCanAddAbsence(idEmployee, dateMoveEntry.Add(-mintsToRemove), dateMoveEntry, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // With a short break, the early departure and the
                                                            // late return are passed on as two separate
                                                            // intervals, one on each side of the scheduled
                                                            // break.
                                                            CheckIfCanAddAbsence(idEmployee, dateMove, dateExit, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences);
                                                            CheckIfCanAddAbsence(idEmployee, dateEntry, dateMoveEntry, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dtAbsencessAdded, ref tsTotalAbsences);
                                                        }
                                                    }
                                                    dtMoviments.Rows[w]["ignoreToBreakTime"] = true;
                                                    dtMoviments.Rows[w + 1]["ignoreToBreakTime"] = true;
                                                    dtMoviments.Rows[w]["ignoreMove"] = true;
                                                    dtMoviments.Rows[w + 1]["ignoreMove"] = true;
                                                    break;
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
            catch (Exception ex)
            {
                // The error is prefixed with the account id only when UseCloud is set.
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " ": "", ex);
            }
        }

        /// <summary>
        /// Returns the idZones of the first shape that contains the point. It returns "" when the
        /// coordinates are missing or "0" or no shape matches. It returns "-1" when a matching
        /// zone's hours are checked and the current time is outside them.
        /// </summary>
        public string CheckActualEmployeeZone(string idEmployee, string latitude, string longitude, bool checkHour = true)
        {
            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Check actual employee zone: " + latitude + " " + longitude);

            List<Polygons> lstPolygons = new List<Polygons>();
            string idZones = "";

            DataTable dt = null;
            DataTable dtEmp = null;
            // With an employee id, only that employee's zones are loaded unless allowAllZones is
            // non-zero. This reads the first employee row without checking that any row came back.
            // With no employee id, all zones are loaded.
            if (!string.IsNullOrEmpty(idEmployee))
            {
                dtEmp = _logic.DbMethods.getEmployee(idEmployee, true);
                if (Convert.ToInt32(dtEmp.Rows[0]["allowAllZones"]) == 0)
                {
                    dt = _logic.DbMethods.GetEmployeesZones(idEmployee);
                }
                else
                {
                    dt = _logic.DbMethods.GetZones("");
                }
            }
            else
            {
                dt = _logic.DbMethods.GetZones("");
            }
            // This check runs after the zone query, so the database is queried even for a missing
            // or "0" coordinate.
            if (string.IsNullOrEmpty(latitude) || string.IsNullOrEmpty(longitude) || latitude == "0" || longitude == "0")
            {
                return "";
            }
            // Each polygon row holds one coordinate. Rows sharing an idPolygons value are merged
            // into one shape, keeping their row order as the vertex order.
            foreach (DataRow item in dt.Rows)
            {
                DataTable dtPoly = _logic.DbMethods.GetPolygons(item["idZones"].ToString());
                dtPoly.Columns.Add("Position", typeof(double));
                foreach (DataRow poly in dtPoly.Rows)
                {
                    // This idPolygons has not been seen yet, so a new shape is created with the
                    // radius and type taken from its first row.
                    if (!lstPolygons.Where(x => x.idPolygons == Guid.Parse(poly["idPolygons"].ToString())).Any())
                    {
                        lstPolygons.Add(new Polygons
                        {
                            idPolygons = Guid.Parse(poly["idPolygons"].ToString()),
                            idZones = poly["idZones"].ToString(),
                            type = poly["type"].ToString(),
                            coordinates = new List<Coordinates>(),
                            radius = poly["radius"].ToString()
                        });
                        lstPolygons.Last().coordinates.Add(new Coordinates { coordinates = poly["coordinates"].ToString() });
                    }
                    else if (lstPolygons.Where(x => x.idPolygons == Guid.Parse(poly["idPolygons"].ToString())).Any())
                    {
                        lstPolygons.Where(x => x.idPolygons == Guid.Parse(poly["idPolygons"].ToString())).FirstOrDefault().coordinates.Add(new Coordinates { coordinates = poly["coordinates"].ToString() });
                    }
                }
            }

            // Shapes are tested in the order zones and rows were loaded, and the first hit wins.
            if (lstPolygons.Count > 0)
            {

                foreach (var item in lstPolygons)
                {
                    // Commas are turned into dots and parsed with the invariant culture, so "38,7"
                    // and "38.7" both give 38.7 whatever the server locale.
                    double latOrigin = Convert.ToDouble(latitude.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    double longOrigin = Convert.ToDouble(longitude.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

                    if (item.type.Equals("circle"))
                    {

                        // A circle uses only its first coordinate, stored as "lat,lng", as the
                        // centre. Since a comma splits the pair, each part must already use a dot
                        // as its decimal point.
                        string[] coordinates = item.coordinates[0].coordinates.Split(',');
                        double latitudeZone = Convert.ToDouble(coordinates[0].Trim().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                        double longitudeZone = Convert.ToDouble(coordinates[1].Trim().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                        double radius = Convert.ToDouble(item.radius.Trim().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                        // The Utils.GetDistance result is multiplied by 1000 and must be strictly
                        // below the radius for the point to count as inside.
                        if (Utils.GetDistance(latOrigin, longOrigin, latitudeZone, longitudeZone) * 1000 < radius)
                        {
                            idZones = item.idZones;
                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "idZones: " + idZones);
                            break;
                        }
                    }
                    else
                    {
                        // Each vertex is stored as a float point with latitude as X and longitude
                        // as Y. The tested location uses the same order so the two stay
                        // comparable.
                        System.Drawing.PointF[] pointFs = new System.Drawing.PointF[item.coordinates.Count];
                        pointFs.Initialize();


                        foreach (var point in item.coordinates)
                        {
                            string[] coordinates = point.coordinates.Split(',');
                            double latitudeZone = Convert.ToDouble(coordinates[0].Trim().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                            double longitudeZone = Convert.ToDouble(coordinates[1].Trim().Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                            pointFs[item.coordinates.IndexOf(point)] = new System.Drawing.PointF((float)latitudeZone, (float)longitudeZone);
                        }

                        if (Utils.IsCurrentLocationInPolygon(pointFs, new System.Drawing.PointF((float)latOrigin, (float)longOrigin)))
                        {
                            idZones = item.idZones;
                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "idZones: " + idZones);
                            break;
                        }
                    }
                }
            }

            // The hour check runs only when a zone was found and checkHour is set. It also needs
            // an employee row, so calls without an employee id skip it.
            if (!string.IsNullOrEmpty(idZones) && dtEmp != null && dtEmp.Rows.Count > 0 && dt != null && dt.Rows.Count > 0 && checkHour)
            {
                // The zone id is placed directly into the DataTable.Select filter text.
                DataRow[] idZoneRow = dt.Select("idZones = '" + idZones + "'");
                if (idZoneRow.Length > 0)
                {
                    DateTime startHour = Convert.ToDateTime(idZoneRow[0]["startHour"].ToString());
                    DateTime endHour = Convert.ToDateTime(idZoneRow[0]["endHour"].ToString());
                    startHour = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, startHour.Hour, startHour.Minute, startHour.Second);
                    endHour = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, endHour.Hour, endHour.Minute, endHour.Second);
                    // An end hour earlier than the start hour marks an overnight zone. For 22:00
                    // to 06:00, at 03:00 the start moves to yesterday 22:00. At 23:00 the end
                    // moves to tomorrow 06:00, which is inside. At 12:00 the end also moves to
                    // tomorrow, but 12:00 is before today 22:00, so "-1" is returned.
                    if (endHour < startHour)
                    {
                        if (DateTime.Now <= endHour)
                            startHour = startHour.AddDays(-1);
                        else
                            endHour = endHour.AddDays(1);
                    }
                    if (DateTime.Now >= startHour && DateTime.Now <= endHour)
                    {
                        return idZones;
                    }
                    else
                    {
                        return "-1";
                    }
                }
            }
            return idZones;
        }

        /// <summary>
        /// Returns true only when a schedule exists for the date, is not the excluded schedule id,
        /// and the employee has no holiday, vacation or absence that day.
        /// </summary>
        public bool EmployeeHasScheduleAndIsNotHolidaysVacationOrAbsence(DateTime date, string idEmployees, ref DataTable dtSchedule)
        {
            // A null dtSchedule is loaded through HasEmployeeSchedule. Because the parameter is
            // passed by ref, the caller receives the loaded table. A table passed in is used as
            // is.
            if(dtSchedule == null && !HasEmployeeSchedule(idEmployees, date, out dtSchedule, out bool isDayOff, out bool missingDayOff))
            {
                return false;
            }
            if(dtSchedule == null || dtSchedule.Rows.Count == 0)
            {
                return false;
            }
            DataRow schedule = dtSchedule.Rows[0];
            // One specific schedule id is treated as no working schedule.
            if (schedule["idSchedules"].ToString() == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            {
                return false;
            }
            // The schedule's day bounds and isento flag are only used to test for an absence on
            // the date.
            DateTime startOfDay = Convert.ToDateTime(schedule["startOfDay"]);
            DateTime endOfDay = Convert.ToDateTime(schedule["endOfDay"]);
            bool isento = Convert.ToBoolean(schedule["isento"]);
            // All three checks always run before the result is combined.
            bool isHolidays = VerifyHolidays(date, idEmployees, null);
            bool isdayVac = IsEmployeeOnVacations(idEmployees, date, out int idvacationtype);
            bool isAbsence = IsEmployeeOnAbsenceForDate(idEmployees, date, out DataTable deleteAbsence, startOfDay, endOfDay, isento);
            return !isHolidays && !isdayVac && !isAbsence;
        }

        /// <summary>
        /// Replays every stored movement of the employee between start and end. The given day,
        /// bounds, schedule id and schedule table are handed to each NewMoviment call.
        /// </summary>
        public void recalcMovs(string idEmployee, DateTime dateDay, DateTime start, DateTime end, string idSchedule, DataTable dtSchedule)
        {
            try
            {
                List<string> employees = new List<string>() { idEmployee };
                DataTable movs = _logic.DbMethods.GetMovimentsFromIntervalByEmp(employees, start, end);
                if (movs != null)
                {
                    foreach (DataRow item in movs.Rows)
                    {
                        string idDevice = item["device"].ToString();
                        int verifyMethod = 0;
                        DateTime date = Convert.ToDateTime(item["date"]);
                        int enrollNumber = Convert.ToInt32(item["number"]);
                        int attState = 0;
                        string workCode = item["workCode"].ToString();

                        // Automatically classified movements are fully reprocessed with
                        // verifyMethod and attState set to 0 and the employee id and name from the
                        // row.
                        if (!Convert.ToBoolean(item["manualyClassified"]))
                        {
                            Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "main.Core.NewMoviment(idDevice, verifyMethod, date, enrollNumber, attState, false, workCode, true);");
                            Shared.Log.Debug(idDevice + " " + verifyMethod + " " + date + " " + enrollNumber + " " + attState + " " + false + " " + workCode + " " + true);
                            NewMoviment(idDevice, verifyMethod, date, enrollNumber, attState, false, workCode, true, -1, item["idEmployees"].ToString(), item["name"].ToString(), dateDay, start, end, idSchedule, dtSchedule);
                        }
                        else
                        {
                            // Manually classified movements keep their classification, and only
                            // CheckMovementsParameters is run again, with the row's location.
                            CheckMovementsParameters(item["idEmployees"].ToString(), workCode, date, idDevice, item["latitude"].ToString(), item["longitude"].ToString(), null, true);

                            Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Moviment manualyClassified");
                            Shared.Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "idDevice: " + idDevice + " verifyMethod: " + verifyMethod + " date: " + date + " enrollNumber: " + enrollNumber + " attState: " + attState);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the remaining movements from being processed, and it is
                // logged without the account prefix.
                Shared.Log.Error("", e);
            }
        }

    }
}
