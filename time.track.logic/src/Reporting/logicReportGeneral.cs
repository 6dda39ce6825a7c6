using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Data.Filtering;
using time.track.logic;
using time.track.logic.Resources.Localization;

namespace time.track.Reporting
{
    /// <summary>
    /// The data of the employees' day resume reports, shared by the service's report alerts and the
    /// day-faults page: one row for each day resume of each employee with the day's movements in
    /// entry/exit pairs, the expected, effective, extra and late hours and what went wrong that day.
    /// </summary>
    public static class logicReportGeneral
    {
        // Entry/exit pairs a day row holds (movEntry1/movExit1 .. movEntry5/movExit5).
        private const int MovementPairs = 5;

        /// <summary>
        /// The service's report alerts: dtEmpl the employees with day resumes in the period (idEmployee, number,
        /// name, depName), dtEmplDayResumeMovs their day rows, dtMissingPunch the day rows with a movement missing
        /// (odd number of movements) and dtHoras the employees of those rows. The other tables are left empty,
        /// and so are options1 to options4, which only change how a report is shown.
        /// </summary>
        public static void ConsultData(Logic logic, ArrayList idEmployees, DateTime startDate, DateTime endDate, bool showAbsencesColor,
            bool options1, bool options2, bool options3, bool options4, bool showMovementsDetailsInObservations,
            ref DataTable dtEmpl, ref DataTable dtPlan, ref DataTable dtHourBank, ref DataTable dtTimeWorkedAndAbsencesTotals, ref DataTable dtHoras,
            ref DataTable dtEmplDayResumeMovs, ref DataTable dtEmplDayResume, ref DataTable dtMissingPunch, ref DataTable dtTotalDays,
            ref DataTable dtTaskManagement, bool includeLateOnFault)
        {
            ConsultDayResumes(logic, idEmployees.Cast<object>().Select(id => id.ToString()), startDate, endDate, includeLateOnFault,
                out dtEmpl, out dtEmplDayResumeMovs, out dtMissingPunch);

            DataTable missingPunchEmployees = dtEmpl.Clone();
            foreach (DataRow employee in dtEmpl.Rows)
                if (dtMissingPunch.Select(string.Format("idEmployee = '{0}'", employee["idEmployee"])).Length > 0)
                    missingPunchEmployees.ImportRow(employee);
            dtHoras = missingPunchEmployees;

            dtPlan = new DataTable();
            dtHourBank = new DataTable();
            dtTimeWorkedAndAbsencesTotals = new DataTable();
            dtEmplDayResume = new DataTable();
            dtTotalDays = new DataTable();
            dtTaskManagement = new DataTable();
        }

        /// <summary>
        /// The day-faults page: the employees the criteria selects (idEmployee In (...)) that have day resumes in the
        /// period go to dtSelectedEmployees, and their days with something wrong (a movement missing, a fault, and with
        /// includeLateOnFault a late entry) to dtsesswiftresults. The other tables are left empty, and so are the options,
        /// which only change how the report is shown.
        /// </summary>
        public static void ConsultData(CriteriaOperator criteria, DateTime startDate, DateTime endDate, Logic logic, bool showAbsencesColor,
            bool showJustification, bool options2, bool options3, bool options4, bool showMovementsDetailsInObservations,
            out DataTable dtDays, out DataTable dtRadarHours, out DataTable dtsesswiftresults, out DataTable dtJustify, out DataTable dtMoves,
            out DataTable dtDays2, out DataTable dtMoves2, out DataTable dtsesswiftEmpresults, out DataTable dtsesswiftRadarresults,
            out DataTable dtSelectedEmployees, bool options11, bool options12, bool options13, bool options14, bool includeLateOnFault)
        {
            DataTable employees = new DataTable();
            employees.Columns.Add("idEmployee", typeof(string));
            DataTable allEmployees = logic.DbMethods.getAllEmployeesDetails(logic.Parameters.UserAutentication.IdUser, true, false);
            if (allEmployees != null)
                foreach (DataRow employee in allEmployees.Rows)
                    employees.Rows.Add(employee["idEmployees"].ToString());

            DataTable days, missingPunch;
            ConsultDayResumes(logic, employees.Select(criteria.ToString()).Select(row => row["idEmployee"].ToString()), startDate, endDate, includeLateOnFault,
                out dtSelectedEmployees, out days, out missingPunch);

            dtsesswiftresults = days.Clone();
            foreach (DataRow day in days.Select("hasErrors = 'true'"))
                dtsesswiftresults.ImportRow(day);

            dtDays = new DataTable();
            dtRadarHours = new DataTable();
            dtJustify = new DataTable();
            dtMoves = new DataTable();
            dtDays2 = new DataTable();
            dtMoves2 = new DataTable();
            dtsesswiftEmpresults = new DataTable();
            dtsesswiftRadarresults = new DataTable();
        }

        /// <summary>
        /// The employees with day resumes in the period and their day rows; missingPunch the day rows with an odd
        /// number of movements. hasErrors ("true"/"false") marks a movement missing, a fault, or with includeLateOnFault a late entry.
        /// </summary>
        private static void ConsultDayResumes(Logic logic, IEnumerable<string> idEmployees, DateTime startDate, DateTime endDate, bool includeLateOnFault,
            out DataTable employees, out DataTable days, out DataTable missingPunch)
        {
            employees = new DataTable();
            employees.Columns.Add("idEmployee", typeof(string));
            employees.Columns.Add("number", typeof(int));
            employees.Columns.Add("name", typeof(string));
            employees.Columns.Add("depName", typeof(string));

            days = new DataTable();
            days.Columns.Add("idEmployee", typeof(string));
            days.Columns.Add("number", typeof(int));
            days.Columns.Add("name", typeof(string));
            days.Columns.Add("depName", typeof(string));
            days.Columns.Add("date", typeof(string));
            days.Columns.Add("weekDayName", typeof(string));
            days.Columns.Add("weekCalc", typeof(int));
            for (int pair = 1; pair <= MovementPairs; pair++)
            {
                days.Columns.Add("movEntry" + pair, typeof(string));
                days.Columns.Add("movExit" + pair, typeof(string));
            }
            days.Columns.Add("expectedHours", typeof(string));
            days.Columns.Add("efectiveHours", typeof(string));
            days.Columns.Add("extraHours", typeof(string));
            days.Columns.Add("late", typeof(string));
            days.Columns.Add("extraInfo", typeof(string));
            days.Columns.Add("absenceInfo", typeof(string));
            days.Columns.Add("hasErrors", typeof(string));
            days.Columns.Add("HoursExpectedWork", typeof(float));
            days.Columns.Add("HoursEfectiveWork", typeof(float));
            days.Columns.Add("HoursLateTime", typeof(float));
            days.Columns.Add("HoursExtra", typeof(float));
            missingPunch = days.Clone();

            foreach (string idEmployee in idEmployees)
            {
                DataTable workResume = logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee, "", false, false, false, false, false, false);
                if (workResume == null || workResume.Rows.Count == 0)
                    continue;

                DataRow first = workResume.Rows[0];
                employees.Rows.Add(idEmployee, Convert.ToInt32(first["number"]), first["emplName"].ToString(), first["depName"].ToString());

                foreach (DataRow day in workResume.Rows)
                {
                    DateTime date = Convert.ToDateTime(day["date"]);
                    DateTime startOfDay = day["startOfDay"] != DBNull.Value ? Convert.ToDateTime(day["startOfDay"]) : date.Date;
                    DateTime endOfDay = day["endOfDay"] != DBNull.Value ? Convert.ToDateTime(day["endOfDay"]) : date.Date.AddDays(1).AddSeconds(-1);
                    DataTable movements = logic.DbMethods.GetLastEmployeeMovimentsFrominterval(idEmployee, startOfDay, endOfDay, false);
                    int movementsCount = movements != null ? movements.Rows.Count : 0;

                    bool fault = Convert.ToBoolean(day["fault"]);
                    bool late = Convert.ToBoolean(day["late"]);
                    bool movementMissing = movementsCount % 2 != 0;

                    List<string> extraInfo = new List<string>();
                    if (day["workInformationName"].ToString() != "")
                        extraInfo.Add(day["workInformationName"].ToString());
                    if (Convert.ToBoolean(day["isOnVacancies"]))
                        extraInfo.Add(Resx.Vacations ?? "");
                    if (fault)
                        extraInfo.Add(Resx.MissedWork ?? "");

                    string absenceInfo = Convert.ToBoolean(day["isOnAbsences"]) || fault ? day["absenceInfo"].ToString() : "";
                    if (movementMissing && absenceInfo == "")
                        absenceInfo = Resx.MissingMovements ?? "";

                    DataRow row = days.NewRow();
                    row["idEmployee"] = idEmployee;
                    row["number"] = Convert.ToInt32(day["number"]);
                    row["name"] = day["emplName"].ToString();
                    row["depName"] = day["depName"].ToString();
                    row["date"] = date.ToString("yyyy-MM-dd HH:mm:ss");
                    row["weekDayName"] = Utils.GetWeekDayName(date);
                    row["weekCalc"] = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                    for (int i = 0; i < movementsCount && i < MovementPairs * 2; i++)
                        row[(i % 2 == 0 ? "movEntry" : "movExit") + (i / 2 + 1)] = Convert.ToDateTime(movements.Rows[i]["date"]).ToString("HH:mm");
                    row["expectedHours"] = MinutesToString(day["HoursExpectedWork"]);
                    row["efectiveHours"] = MinutesToString(day["HoursEfectiveWork"]);
                    row["extraHours"] = MinutesToString(day["HoursExtra"]);
                    row["late"] = MinutesToString(day["HoursLateTime"]);
                    row["extraInfo"] = string.Join(" | ", extraInfo);
                    row["absenceInfo"] = absenceInfo;
                    row["hasErrors"] = (movementMissing || fault || (includeLateOnFault && late)) ? "true" : "false";
                    row["HoursExpectedWork"] = Minutes(day["HoursExpectedWork"]);
                    row["HoursEfectiveWork"] = Minutes(day["HoursEfectiveWork"]);
                    row["HoursLateTime"] = Minutes(day["HoursLateTime"]);
                    row["HoursExtra"] = Minutes(day["HoursExtra"]);
                    days.Rows.Add(row);

                    if (movementMissing)
                        missingPunch.ImportRow(row);
                }
            }
        }

        private static float Minutes(object minutes)
        {
            return minutes == DBNull.Value ? 0 : Convert.ToSingle(minutes);
        }

        private static string MinutesToString(object minutes)
        {
            int total = (int)Minutes(minutes);
            return string.Format("{0:00}:{1:00}", total / 60, total % 60);
        }
    }
}
