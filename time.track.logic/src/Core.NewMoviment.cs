using System;
using System.Data;

namespace time.track.logic
{
    public partial class Core
    {
        private DataLayer.DataLayer DbMethods => _logic.DbMethods;

        private Parameters Parameters => _logic.Parameters;

        /// <summary>
        /// Registers one punch. A new punch (recalc false) is dropped when it is a duplicate or
        /// falls within TimeBetweenMovs of another; otherwise it is typed and stored through
        /// addMove. A punch already stored (recalc true) only gets its type worked out again.
        /// An entry follows an exit (or nothing) in the schedule day and an exit follows an
        /// entry; a punch with a task code opens the task, or closes it when the last punch
        /// opened that same task. The employee is found by enrollNumber when idEmployee is
        /// empty. With AutomaticRecalcData the punch's days are recalculated, unless the call
        /// comes from the day recalculation itself (dateDay given).
        /// Returns false when the punch could not be registered.
        /// </summary>
        public bool NewMoviment(string idDevice, int verifyMethod, DateTime date, int enrollNumber, int attState, bool fromDevice, string workCode, bool recalc, int tnaEvent, string idEmployee, string employeeName, DateTime? dateDay = null, DateTime? start = null, DateTime? end = null, string idSchedule = "", DataTable dtSchedule = null)
        {
            try
            {
                Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (NewMoviment) - device: " + idDevice + " date: " + date.ToString("yyyy-MM-dd HH:mm:ss") + " number: " + enrollNumber + " workCode: " + workCode + " recalc: " + recalc);

                if (string.IsNullOrEmpty(idEmployee))
                {
                    DataSet dsEmployee = _logic.DbMethods.GetEmployeeFromNumberIncludeDisabled(enrollNumber);
                    DataRow[] employees = dsEmployee != null ? dsEmployee.Tables[0].Select("deletedAt IS NULL") : new DataRow[0];
                    if (employees.Length == 0)
                    {
                        Shared.Log.Warn((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (NewMoviment) - no employee with number " + enrollNumber);
                        return false;
                    }
                    idEmployee = employees[0]["idEmployees"].ToString();
                    employeeName = employees[0]["name"].ToString();
                }

                if (!recalc)
                {
                    if (IsDuplicatedMoviment(date, idEmployee, true))
                        return true;
                    if (IgnoreMinInterval(idEmployee, date, _logic.DbMethods.GetLastMovimentFromDateTime(1, idEmployee, date)))
                        return true;
                }

                if (dtSchedule == null || dtSchedule.Rows.Count == 0)
                    dtSchedule = GetCorrectScheduleDay(idEmployee, date);
                bool hasSchedule = dtSchedule != null && dtSchedule.Rows.Count > 0;
                if (string.IsNullOrEmpty(idSchedule))
                    idSchedule = hasSchedule ? dtSchedule.Rows[0]["idSchedules"].ToString() : "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af";
                DateTime startOfDay = start ?? (hasSchedule ? Convert.ToDateTime(dtSchedule.Rows[0]["startOfDay"]) : date.Date);

                CheckMovementsParameters(idEmployee, workCode, date, idDevice, "", "", hasSchedule ? dtSchedule : null, true);

                string moveType;
                bool attendanceCode = Array.IndexOf(new[] { "", "-1", "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" }, workCode) >= 0;
                DataTable dtTask = attendanceCode ? null : _logic.DbMethods.getTaskManagementByCode(workCode);
                if (dtTask != null && dtTask.Rows.Count > 0)
                {
                    DataTable lastMov = _logic.DbMethods.GetLastMovimentFromDateTime(1, idEmployee, date.AddSeconds(-1));
                    bool taskOpen = lastMov != null && lastMov.Rows.Count > 0 && lastMov.Rows[0]["workCode"].ToString() == workCode
                        && (lastMov.Rows[0]["movimentType"].ToString() == "9143b070-d77b-4109-9998-0f3fa0d3e3f6" || lastMov.Rows[0]["movimentType"].ToString() == "84d060d0-e5a8-45f9-b867-5f3553d9418c");
                    moveType = taskOpen ? "414bd01e-d4f4-4873-a2f2-30b748b36440" : "9143b070-d77b-4109-9998-0f3fa0d3e3f6";
                }
                else
                {
                    DataTable dayMovs = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, startOfDay, date.AddSeconds(-1), false);
                    bool afterEntry = dayMovs != null && dayMovs.Rows.Count > 0 && Utils.IsEntryMovement(dayMovs.Rows[dayMovs.Rows.Count - 1]["movimentType"].ToString(), false);
                    moveType = afterEntry ? "15fdeb65-f005-4af2-bce3-b65007b2044a" : "47dbbf47-5a16-4c7b-85eb-f85f88e83cce";
                }

                if (recalc)
                {
                    DataTable stored = _logic.DbMethods.GetMoviment(idEmployee, date);
                    if (stored == null || stored.Rows.Count == 0)
                        return false;
                    foreach (DataRow row in stored.Rows)
                        _logic.DbMethods.updateMovimentType(row["idMoviments"].ToString(), moveType);
                }
                else if (addMove(date, idEmployee, employeeName, idSchedule, moveType, idDevice, "", "", workCode, tnaEvent) == "-1")
                {
                    return false;
                }

                if (_logic.Parameters.AutomaticRecalcData && dateDay == null)
                    RecalcData(null, idEmployee, date.Date.AddDays(-1), date.Date, false);

                return true;
            }
            catch (Exception e)
            {
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (NewMoviment)", e);
            }
            return false;
        }

        /// <summary>
        /// The vacation days the employee may still take in the date's year: total plus the
        /// approved days left from earlier years, less the days used.
        /// </summary>
        public int worstCaseScenario(string idEmployee, DateTime date)
        {
            DataTable dtResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, date.Year);
            if (dtResume == null || dtResume.Rows.Count == 0)
                return 0;
            double older = Convert.ToBoolean(dtResume.Rows[0]["olderApproved"]) ? Convert.ToDouble(dtResume.Rows[0]["older"]) : 0;
            double available = Convert.ToDouble(dtResume.Rows[0]["total"]) + older - Convert.ToDouble(dtResume.Rows[0]["used"]);
            return available > 0 ? (int)available : 0;
        }
    }
}
