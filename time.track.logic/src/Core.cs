/*
 * Recalculates per-day work data for employees over a date range and decides whether a date is a
 * holiday for an employee. RecalcData hands each employee to RecalcEmployeeData, which walks the
 * range day by day up to today and runs the work-hour, package-hour and contingent steps for each
 * day. The holiday checks take the employee's ignoreHolidays override and work city, then match
 * the Holidays table by day, month, and either the year or the fixed flag.
 * GetHolidayFromWorkResume depends on the four-argument VerifyHolidays setting _holidayCheckFailed
 * just before it is read.
 */
using System;
using System.Data;
using System.Linq;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {
        private int idCoreSchedulesCount = 0;

        /// <summary>
        /// True only when the last run of the four-argument VerifyHolidays threw an exception.
        /// </summary>
        private bool _holidayCheckFailed;

        private readonly Logic _logic;

        public bool IgnoredRecalc { get; set; }

        public Core(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// Returns the isHoliday value already stored on the work-resume row when it parses as a
        /// bool (for example "True"). Otherwise it runs the holiday lookup and writes the result
        /// back to that row.
        /// </summary>
        public bool GetHolidayFromWorkResume(DataRow drWorkResume, DateTime date, string idEmployee)
        {
            bool result = false;
            if (drWorkResume != null && bool.TryParse(drWorkResume["isHoliday"].ToString(), out result))
                return result;

            result = VerifyHolidays(date, idEmployee, out var halfDay, out var name);

            // The result is not saved when the lookup threw, so an error's false is never stored
            // as a real non-holiday.
            if (drWorkResume != null && !_holidayCheckFailed)
                _logic.DbMethods.UpdateWorkResumeIsHoliday(drWorkResume["idWorkResume"].ToString(), result);
            return result;
        }

        /// <summary>
        /// The out values get defaults first, so every return path, including the catch, leaves
        /// them set.
        /// </summary>
        public bool VerifyHolidays(DateTime date, string idEmployee, out bool halfDay, out string name)
        {
            halfDay = false;
            name = "";
            _holidayCheckFailed = false;
            try
            {
                // The global setting applies unless the employee row has a non-empty
                // ignoreHolidays value.
                bool ignoreHolidays = _logic.Parameters.IgnoreHolidays;
                // If the employee is not found, the city stays at this fixed id, so only holidays
                // tied to that id can match.
                string empCity = "34e64f4f-07a3-4723-a660-27a1eef32f0d";
                var tblEmp = _logic.DbMethods.getEmployee(idEmployee, false);
                if (tblEmp != null && tblEmp.Rows.Count > 0)
                {
                    if (tblEmp.Rows[0]["ignoreHolidays"] != null && tblEmp.Rows[0]["ignoreHolidays"].ToString() != "")
                        ignoreHolidays = Convert.ToBoolean(tblEmp.Rows[0]["ignoreHolidays"]);
                    empCity = tblEmp.Rows[0]["workCity"].ToString();
                }
                if (ignoreHolidays == false)
                {
                    // For 25 Dec 2023 the filter becomes day = '25' AND month = '12' AND (year =
                    // '2023' OR fixed = 1). Rows with fixed = 1 therefore match in every year.
                    // Quotes in the city id are doubled to escape them in the DataTable
                    // expression.
                    var rows = _logic.Parameters.AllAuxTab.Holidays.Select(string.Format("day = '{0}' AND month = '{1}' AND (year = '{2}' OR fixed = 1) AND (holidayCity = '{3}' OR holidayCity = '{4}')", date.Day, date.Month, date.Year, empCity.Replace("'", "''"), "34e64f4f-07a3-4723-a660-27a1eef32f0d"));
                    if (rows != null && rows.Length > 0)
                    {
                        // When several holidays match, only the first row supplies halfDay and
                        // name.
                        halfDay = Convert.ToBoolean(rows[0]["halfDay"]);
                        name = rows[0]["name"].ToString();
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure the method returns false, and the flag lets callers tell that
                // false apart from a genuine non-holiday.
                _holidayCheckFailed = true;
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", e);
            }
            return false;
        }

        /// <summary>
        /// Reads the employee from the supplied table, or from the cached Employees table when none
        /// is given, instead of querying the database. Filters the city in a loop rather than in
        /// the select, and returns no halfDay or name.
        /// </summary>
        public bool VerifyHolidays(DateTime date, string idEmployee, DataTable dtEmployees)
        {
            try
            {
                bool ignoreHolidays = _logic.Parameters.IgnoreHolidays;
                string empCity = "34e64f4f-07a3-4723-a660-27a1eef32f0d";
                if (dtEmployees == null)
                    dtEmployees = _logic.Parameters.AllAuxTab.Employees;
                // A null id becomes an empty string, and quotes are doubled for the filter
                // expression.
                var rowsEmp = dtEmployees.Select("idEmployees = '" + (idEmployee ?? "").Replace("'", "''") + "'");
                if (rowsEmp != null && rowsEmp.Length > 0)
                {
                    if (rowsEmp[0]["ignoreHolidays"] != null && rowsEmp[0]["ignoreHolidays"].ToString() != "")
                        ignoreHolidays = Utils.GetBoolFromString(rowsEmp[0]["ignoreHolidays"].ToString(), false);
                    empCity = rowsEmp[0]["workCity"].ToString();
                }
                if (ignoreHolidays == false)
                {
                    var rows = _logic.Parameters.AllAuxTab.Holidays.Select(string.Format("day = '{0}' AND month = '{1}' AND (year = '{2}' OR fixed = 1)", date.Day, date.Month, date.Year));
                    if (rows != null && rows.Length > 0)
                        for(int i = 0; i < rows.Length; i++)
                        {
                            string holCity = rows[i]["holidayCity"].ToString();
                            // Any matching row whose city is the fixed id or the employee's city
                            // makes the date a holiday.
                            if (holCity == "34e64f4f-07a3-4723-a660-27a1eef32f0d" || holCity == empCity)
                                return true;
                        }
                }
            }
            catch (Exception e)
            {
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", e);
            }
            return false;
        }

        /// <summary>
        /// True only when the breaks table exists and has at least one row.
        /// </summary>
        public bool ScheduleHasBreaks(string idSchedule)
        {
            var tbl = _logic.DbMethods.getSchedulesBreaks(idSchedule);

            if (tbl == null)
            {
                return false;
            }
            else if (tbl.Rows.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Processes every row of dtEmployees and then, if idEmployees is not empty, that single
        /// employee as well; both can run in one call.
        /// </summary>
        public void RecalcData(DataTable dtEmployees, string idEmployees, DateTime startDate, DateTime endDate, bool closeDays, bool recalcMovements = false)
        {
            try
            {
                if (dtEmployees != null)
                    for (int x = 0; x < dtEmployees.Rows.Count; x++)
                        RecalcEmployeeData(dtEmployees.Rows[x]["idEmployees"].ToString(), startDate, endDate, closeDays, recalcMovements);
                if (idEmployees != "")
                    RecalcEmployeeData(idEmployees, startDate, endDate, closeDays, recalcMovements);
            }
            catch (Exception e)
            {
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", e);
            }
        }

        private void RecalcEmployeeData(string idEmployees, DateTime startDate, DateTime endDate, bool closeDays, bool recalcMovements)
        {
            try
            {
                // The start is moved to midnight and the end to 23:59:59 of its day. For example,
                // an end of 5 March 14:00 becomes 5 March 23:59:59.
                startDate = startDate.Date;
                endDate = endDate.Date.AddDays(1).AddSeconds(-1);

                // Both tables are fetched once per employee and reused for every day in the loop.
                DataTable tblEmp = _logic.DbMethods.getEmployee(idEmployees, false);
                DataTable tblContingent = _logic.DbMethods.getEmployeeContingent(idEmployees);

                // startDate is always at midnight, so the bound of the end day plus one minute
                // makes the end day the last one processed. For example, 3 to 5 March runs the
                // 3rd, 4th and 5th.
                while (startDate <= endDate.Date.AddMinutes(1))
                {
                    // Today is still processed, but the loop stops at the first future day.
                    if (startDate > DateTime.Now.Date)
                        break;
                    ResumeWorkHours(idEmployees, startDate, closeDays, recalcMovements, tblEmp);
                    resumePackageHours(idEmployees, startDate, tblEmp);
                    // Contingent failures are logged here so the loop still advances to the next
                    // day.
                    try
                    {
                        if (tblContingent != null && tblContingent.Rows.Count > 0)
                        {
                            // The contingent totals for the day are calculated first, then each
                            // reason linked to each of the employee's contingents is recalculated
                            // for that day.
                            CalcEmployeeContingent(idEmployees, tblContingent, startDate);
                            foreach (DataRow emplCon in tblContingent.Rows)
                            {
                                var reasons = _logic.DbMethods.getReasonsContingentByContigent((emplCon["idContingent"].ToString()));
                                if (reasons != null && reasons.Rows.Count > 0)
                                {
                                    foreach (DataRow reason in reasons.Rows)
                                    {
                                        RecalcEmployeeContingentValues(idEmployees, startDate, reason["idReasons"].ToString());
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", e);
                    }
                    startDate = startDate.AddDays(1);
                }
            }
            catch (Exception e)
            {
                // A failure in a fetch or in the work or package steps ends processing of this
                // employee's remaining days.
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", e);
            }
        }
    }
}
