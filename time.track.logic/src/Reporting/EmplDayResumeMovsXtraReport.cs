using System;
using System.Data;
using DevExpress.XtraReports.UI;
using time.track.logic;

namespace time.track
{
    /// <summary>
    /// The employees' day resume report with the day's movements (logicReportGeneral's rows): the
    /// days of each employee, employees in the order given, under the title.
    /// </summary>
    public class EmplDayResumeMovsXtraReport : XtraReport
    {
        private readonly Logic _logic;

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public EmplDayResumeMovsXtraReport(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// employees: idEmployee, number, name, depName; days: logicReportGeneral's day rows (idEmployee, date, movEntry1..movExit5, hours, infos).
        /// brandConfig: the product's name in the title is replaced by the brand name.
        /// </summary>
        public void addData(DataTable employees, DataTable days, DateTime startDate, DateTime endDate, string title, bool brandConfig)
        {
            StartDate = startDate;
            EndDate = endDate;
            DisplayName = brandConfig ? Globals.ReplaceStrings(title) : title;

            DataTable rows = new DataTable();
            string[] columns = { "number", "name", "depName", "date", "weekDayName", "movEntry1", "movExit1", "movEntry2", "movExit2", "movEntry3", "movExit3",
                "movEntry4", "movExit4", "movEntry5", "movExit5", "expectedHours", "efectiveHours", "extraHours", "late", "extraInfo", "absenceInfo" };
            foreach (string column in columns)
                rows.Columns.Add(column, typeof(string));

            foreach (DataRow employee in employees.Rows)
            {
                foreach (DataRow day in days.Select(string.Format("idEmployee = '{0}'", employee["idEmployee"].ToString().Replace("'", "''")), "date"))
                {
                    DataRow row = rows.NewRow();
                    foreach (string column in columns)
                        row[column] = column == "date" ? Convert.ToDateTime(day["date"]).ToString("yyyy-MM-dd") : day[column].ToString();
                    rows.Rows.Add(row);
                }
            }

            DataSource = rows;
        }
    }
}
