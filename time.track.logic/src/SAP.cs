using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace time.track.logic
{
    /// <summary>
    /// Exchange with SAP HR through fixed-width text files: ISO-8859-1, one record a line (empty lines are skipped),
    /// fields at fixed character positions counted from 0, dates yyyyMMdd, hours HHmm. A line shorter than its
    /// fields makes the whole file fail to read.
    /// - schedules: code [0,8) name [8,48) beginDate [48,56) endDate [56,64) workHours [64,68) entryHour [68,72) exitHour [72,76)
    ///   breakCode [76,84) breakEntry [84,88) breakExit [88,92) breakDuration [92,96) (break fields blank: no break);
    /// - scales: code [0,8) name [8,48) and the code of the schedule of each day from Monday to Sunday,
    ///   [48,56) [56,64) [64,72) [72,80) [80,88) [88,96) [96,104) (blank: day off);
    /// - employees' scales (also the change-scale export): number [0,8) scale code [8,16) beginDate [16,24) endDate [24,32);
    /// - departments: code [0,8) name [8,48) father's code [48,56) (may be left out);
    /// - employees' departments: number [0,8) department code [8,16).
    /// The number is the employee's SAP personnel number (rhEmployeeNumber); schedules, scales and departments are known by their SAP code.
    /// </summary>
    public class SAP
    {
        private readonly Logic _logic;

        // Days of an open-ended scale (SAP ends them on 99991231) are written up to a year from today.
        private const int ScaleDaysYearsAhead = 1;

        public SAP(Logic logic)
        {
            _logic = logic;
        }

        #region Reading the files

        private static DataTable ReadFixedWidthFile(string path, string[] columns, int[] starts, int[] lengths, int optionalFrom)
        {
            DataTable dt = new DataTable();
            foreach (string column in columns)
            {
                dt.Columns.Add(column, typeof(string));
            }

            using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding("iso-8859-1")))
            {
                string fileLine;
                while ((fileLine = sr.ReadLine()) != null)
                {
                    if (fileLine.Length > 0)
                    {
                        DataRow row = dt.NewRow();
                        for (int i = 0; i < columns.Length; i++)
                        {
                            if (i >= optionalFrom && fileLine.Length < starts[i] + lengths[i])
                                row[i] = fileLine.Length > starts[i] ? fileLine.Substring(starts[i]).Trim() : "";
                            else
                                row[i] = fileLine.Substring(starts[i], lengths[i]).Trim();
                        }
                        dt.Rows.Add(row);
                    }
                }
            }

            return dt;
        }

        public DataTable importFileSchedules(string path)
        {
            return ReadFixedWidthFile(path,
                new[] { "code", "name", "beginDate", "endDate", "workHours", "entryHour", "exitHour", "breakCode", "breakEntry", "breakExit", "breakDuration" },
                new[] { 0, 8, 48, 56, 64, 68, 72, 76, 84, 88, 92 },
                new[] { 8, 40, 8, 8, 4, 4, 4, 8, 4, 4, 4 }, int.MaxValue);
        }

        public DataTable importFileScales(string path)
        {
            return ReadFixedWidthFile(path,
                new[] { "code", "name", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday", "sunday" },
                new[] { 0, 8, 48, 56, 64, 72, 80, 88, 96 },
                new[] { 8, 40, 8, 8, 8, 8, 8, 8, 8 }, int.MaxValue);
        }

        public DataTable importFileEmployeesScales(string path)
        {
            return ReadFixedWidthFile(path, new[] { "number", "code", "beginDate", "endDate" }, new[] { 0, 8, 16, 24 }, new[] { 8, 8, 8, 8 }, int.MaxValue);
        }

        public DataTable importFileDepartments(string path)
        {
            return ReadFixedWidthFile(path, new[] { "code", "name", "codeFather" }, new[] { 0, 8, 48 }, new[] { 8, 40, 8 }, 2);
        }

        public DataTable importFileEmployeesDepartment(string path)
        {
            return ReadFixedWidthFile(path, new[] { "number", "code" }, new[] { 0, 8 }, new[] { 8, 8 }, int.MaxValue);
        }

        #endregion

        #region Importing the rows

        private static DateTime ParseDate(string text)
        {
            return DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        // HHmm as a time of day on 1800-01-01 (how the schedules keep their hours).
        private static DateTime ParseHour(string text)
        {
            return new DateTime(1800, 1, 1).Add(DateTime.ParseExact(text, "HHmm", CultureInfo.InvariantCulture).TimeOfDay);
        }

        /// <summary>
        /// Adds or updates the schedules still in force (endDate today or later); returns how many were written.
        /// </summary>
        public int importDataTableSchedules(DataTable dt)
        {
            int count = 0;
            foreach (DataRow row in dt.Rows)
            {
                if (ParseDate(row["endDate"].ToString()) < DateTime.Today)
                    continue;

                bool hasBreak = row["breakEntry"].ToString() != "";
                string idSchedule = _logic.DbMethods.ImportScheduleSAP(row["code"].ToString(), row["name"].ToString(), ParseHour(row["workHours"].ToString()),
                    ParseHour(row["entryHour"].ToString()), ParseHour(row["exitHour"].ToString()),
                    hasBreak ? ParseHour(row["breakEntry"].ToString()) : (DateTime?)null,
                    hasBreak ? ParseHour(row["breakExit"].ToString()) : (DateTime?)null,
                    hasBreak ? ParseHour(row["breakDuration"].ToString()) : (DateTime?)null);
                if (idSchedule != "-1")
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Adds or updates the scales and their weeks; a scale naming a schedule that is not known is left out. Returns how many were written.
        /// </summary>
        public int importDataTableScales(DataTable dt)
        {
            string[] weekDays = { "monday", "tuesday", "wednesday", "thursday", "friday", "saturday", "sunday" };
            int count = 0;
            foreach (DataRow row in dt.Rows)
            {
                string[] idSchedules = new string[7];
                bool known = true;
                for (int day = 0; day < 7; day++)
                {
                    string code = row[weekDays[day]].ToString();
                    idSchedules[day] = "";
                    if (code == "")
                        continue;

                    DataTable dtSchedule = _logic.DbMethods.GetScheduleByCodeSAP(code);
                    if (dtSchedule == null || dtSchedule.Rows.Count == 0)
                    {
                        Shared.Log.Error("SAP scale " + row["code"] + ": schedule " + code + " not found!");
                        known = false;
                        break;
                    }
                    idSchedules[day] = dtSchedule.Rows[0]["idSchedules"].ToString();
                }

                if (known && _logic.DbMethods.ImportScaleSAP(row["code"].ToString(), row["name"].ToString(), idSchedules) != "-1")
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Gives each employee his scale for the period and writes his schedule of each day of it from the scale's week.
        /// Rows of an unknown employee or scale are left out. Returns how many were written.
        /// </summary>
        public int importDataTableEmployeesScales(DataTable dt)
        {
            int count = 0;
            foreach (DataRow row in dt.Rows)
            {
                DataTable dtEmployee = _logic.DbMethods.GetEmployeeFromRHNumber(row["number"].ToString());
                DataTable dtScale = _logic.DbMethods.GetScaleByCodeSAP(row["code"].ToString());
                if (dtEmployee == null || dtEmployee.Rows.Count == 0 || dtScale == null || dtScale.Rows.Count == 0)
                    continue;

                string idScale = dtScale.Rows[0]["id_ScalesServices"].ToString();
                DateTime beginDate = ParseDate(row["beginDate"].ToString());
                DateTime endDate = ParseDate(row["endDate"].ToString());
                DateTime lastDay = endDate < DateTime.Today.AddYears(ScaleDaysYearsAhead) ? endDate : DateTime.Today.AddYears(ScaleDaysYearsAhead);

                DataTable week = _logic.DbMethods.GetScaleWeekSchedulesSAP(idScale);
                string[] weekDays = { "dom", "seg", "ter", "qua", "qui", "sex", "sab" }; // by DayOfWeek
                DataTable days = new DataTable();
                days.Columns.Add("date", typeof(DateTime));
                days.Columns.Add("idSchedules", typeof(string));
                for (DateTime day = beginDate; day <= lastDay; day = day.AddDays(1))
                {
                    string idSchedule = "";
                    foreach (DataRow weekRow in week.Rows)
                    {
                        if (Convert.ToBoolean(weekRow[weekDays[(int)day.DayOfWeek]]))
                            idSchedule = weekRow["idSchedules"].ToString();
                    }
                    days.Rows.Add(day, idSchedule);
                }

                if (_logic.DbMethods.SetEmployeeScaleSAP(dtEmployee.Rows[0]["idEmployees"].ToString(), idScale, beginDate, endDate, days) == 0)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Adds or updates the departments under their fathers (a father may come later in the file). Returns how many were written.
        /// </summary>
        public int importDataTableDepartments(DataTable dt)
        {
            int count = 0;
            foreach (DataRow row in dt.Rows)
            {
                if (_logic.DbMethods.ImportDepartmentSAP(row["code"].ToString(), row["name"].ToString(), GetIdDepartment(row["codeFather"].ToString())) != "-1")
                    count++;
            }

            // the fathers that were not there yet
            foreach (DataRow row in dt.Rows)
            {
                DataTable dtDepartment = _logic.DbMethods.GetDepartmentByCodeSAP(row["code"].ToString());
                string idFather = GetIdDepartment(row["codeFather"].ToString());
                if (dtDepartment != null && dtDepartment.Rows.Count > 0 && dtDepartment.Rows[0]["idFather"].ToString() != idFather)
                    _logic.DbMethods.ImportDepartmentSAP(row["code"].ToString(), row["name"].ToString(), idFather);
            }
            return count;
        }

        private string GetIdDepartment(string code)
        {
            if (code == "")
                return "";

            DataTable dt = _logic.DbMethods.GetDepartmentByCodeSAP(code);
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0]["idDepartment"].ToString() : "";
        }

        /// <summary>
        /// Moves each employee to his department; rows of an unknown employee or department are left out. Returns how many were written.
        /// </summary>
        public int importDataTableEmployeesDepartment(DataTable dt)
        {
            int count = 0;
            foreach (DataRow row in dt.Rows)
            {
                DataTable dtEmployee = _logic.DbMethods.GetEmployeeFromRHNumber(row["number"].ToString());
                string idDepartment = GetIdDepartment(row["code"].ToString());
                if (dtEmployee == null || dtEmployee.Rows.Count == 0 || idDepartment == "")
                    continue;

                if (_logic.DbMethods.UpdateEmployeeDepartment(dtEmployee.Rows[0]["idEmployees"].ToString(), idDepartment) == 0)
                    count++;
            }
            return count;
        }

        #endregion

        #region Exports

        private static string Fixed(string value, int length)
        {
            return (value ?? "").PadRight(length).Substring(0, length);
        }

        /// <summary>
        /// Writes the employees' scale periods (rows of GetEmployeeAllProfilesSAP) in the employees' scales layout; an open period ends on 99991231.
        /// </summary>
        public void generateFileChangeScale(string path, DataTable dt)
        {
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding("iso-8859-1")))
            {
                foreach (DataRow row in dt.Rows)
                {
                    string endDate = row["endDate"] == DBNull.Value ? "99991231" : Convert.ToDateTime(row["endDate"]).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    sw.WriteLine(Fixed(row["number"].ToString(), 8) + Fixed(row["code"].ToString(), 8) +
                        Convert.ToDateTime(row["startDate"]).ToString("yyyyMMdd", CultureInfo.InvariantCulture) + endDate);
                }
            }
        }

        /// <summary>
        /// The employee's schedule changes between the dates: number, name, date (yyyyMMdd), codeBefore, scheduleBefore, codeAfter, scheduleAfter.
        /// </summary>
        public DataTable getChangeSchedule(string idEmployee, DateTime startDate, DateTime endDate)
        {
            DataTable dtChanges = _logic.DbMethods.GetEmployeeSchedulesChangesSAP(idEmployee, startDate, endDate);
            if (dtChanges == null)
                return null;

            DataTable dt = new DataTable();
            foreach (string column in new[] { "number", "name", "date", "codeBefore", "scheduleBefore", "codeAfter", "scheduleAfter" })
            {
                dt.Columns.Add(column, typeof(string));
            }
            foreach (DataRow row in dtChanges.Rows)
            {
                DateTime date = new DateTime(Convert.ToInt32(row["year"]), Convert.ToInt32(row["month"]), Convert.ToInt32(row["day"]));
                dt.Rows.Add(row["number"].ToString(), row["name"].ToString(), date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                    row["codeBefore"].ToString(), row["scheduleBefore"].ToString(), row["codeAfter"].ToString(), row["scheduleAfter"].ToString());
            }
            return dt;
        }

        /// <summary>
        /// The extra hours booked for the employee between the dates (date, quantity in hours, the type's code).
        /// </summary>
        public DataTable getExtraHours(string idEmployee, DateTime startDate, DateTime endDate)
        {
            DataSet ds = _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, startDate, endDate);
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        #endregion
    }
}
