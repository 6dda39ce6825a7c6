/*
 * Gives one account's callers a single DataLayer object with three kinds of member. Some are
 * inherited from Data.Employees. Some are forwarded unchanged to Alerts, HoursPackageRealTime and
 * Alarm helpers, which the constructor builds from the same connection string. The rest run SQL
 * directly. Employees methods that return a DataSet are hidden with `new` versions that keep only
 * the first table. The work resume and statistics inserts and updates share one column list each,
 * and a helper binds the values to those columns by position, so the SQL text and the argument
 * order must stay in step. Most writes go through ExecuteScalar and treat a negative result as
 * failure. Most date arguments are sent as strings from Parameters.DateTimeToString under SET
 * DATEFORMAT ymd. Single-day lookups span 00:00:00 to 23:59:59 of the given date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Data;
using Newtonsoft.Json.Linq;
using static time.track.utils.Shared;

namespace DataLayer
{
    /// <summary>
    /// The database methods of one account (Logic.DbMethods): the Employees methods by inheritance,
    /// the Alerts, HoursPackageRealTime and Alarm methods forwarded, and the members written in the
    /// DataLayer partial files.
    /// </summary>
    public partial class DataLayer : Data.Employees
    {
        /// <summary>
        /// Built once in the constructor and never replaced; every forwarding member below calls
        /// through one of these three fields.
        /// </summary>
        private readonly Alerts alerts;
        private readonly HoursPackageRealTime hoursPackageRealTime;
        private readonly Alarm alarm;

        /// <summary>
        /// conn goes to the inherited SetConnection and to each helper's constructor, so the
        /// inherited queries and the forwarded ones all use the same connection string.
        /// </summary>
        public DataLayer(string conn)
        {
            SetConnection(conn);
            alerts = new Alerts(conn);
            hoursPackageRealTime = new HoursPackageRealTime(conn);
            alarm = new Alarm(conn);
        }

        /// <summary>
        /// Turns a DataSet from an Employees method into the DataTable the callers read. A null
        /// DataSet or one with no tables gives null. Any table after the first is dropped.
        /// </summary>
        private static DataTable FirstTable(DataSet ds)
        {
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        #region Joins of the Data classes

        /// <summary>
        /// The alerts members down to getVisitorsAlertsByLastProcess pass their arguments through
        /// in the same order and return the helper's result as it is, so their meaning and error
        /// values are those of Alerts.
        /// </summary>
        public int AddAlertsEmail(string idEmployeesAlerts, string emailsToSend, string subjecToSend, string bodyToSend, string attachPath, bool checkOnlyEmail, bool checkEmailSendOnDate, bool mergeEmailsIntoOne) => alerts.AddAlertsEmail(idEmployeesAlerts, emailsToSend, subjecToSend, bodyToSend, attachPath, checkOnlyEmail, checkEmailSendOnDate, mergeEmailsIntoOne);
        public int AddAlertsSMS(string idEmployeesAlerts, string numberToSend, string messageToSend, bool checkSMSSendOnDate) => alerts.AddAlertsSMS(idEmployeesAlerts, numberToSend, messageToSend, checkSMSSendOnDate);
        public int AddMailBox(string idEmployees, string typeMailBox, DateTime occurrenceDate, string message, bool toSuperior) => alerts.AddMailBox(idEmployees, typeMailBox, occurrenceDate, message, toSuperior);
        public int AddManualSMSResponses(string idManualSMS, string number, string message, DateTime dateReceived) => alerts.AddManualSMSResponses(idManualSMS, number, message, dateReceived);
        public int DeleteAlertsSMS(string idAlertsSMS) => alerts.DeleteAlertsSMS(idAlertsSMS);
        public int DeleteManualSMS(string idManualSMS) => alerts.DeleteManualSMS(idManualSMS);
        public DataTable GetAlertsEmailByAlert(string idAlerts) => alerts.GetAlertsEmailByAlert(idAlerts);
        public DataTable GetAlertsSMSPendingConfirmation() => alerts.GetAlertsSMSPendingConfirmation();
        public DataTable GetManualSMSByNumber(string number) => alerts.GetManualSMSByNumber(number);
        public DataTable GetManualSMSPendingConfirmation() => alerts.GetManualSMSPendingConfirmation();
        public DataTable GetManualSMSToSend() => alerts.GetManualSMSToSend();
        public DataTable GetSMSToSend() => alerts.GetSMSToSend();
        public int GetTotalOfSMSSended() => alerts.GetTotalOfSMSSended();
        public int UpdateAlertsEmail(string idAlertsEmail, DateTime dateSend) => alerts.UpdateAlertsEmail(idAlertsEmail, dateSend);
        public int UpdateAlertsLastProcess(string idAlerts, DateTime lastProcess) => alerts.UpdateAlertsLastProcess(idAlerts, lastProcess);
        public int UpdateAlertsSMS(string idAlertsSMS, DateTime dateSend) => alerts.UpdateAlertsSMS(idAlertsSMS, dateSend);
        public int UpdateAlertsSMSConfirmation(string idAlertsSMS, DateTime date) => alerts.UpdateAlertsSMSConfirmation(idAlertsSMS, date);
        public int UpdateEmployeesAlertsLastProcess(string idEmployeesAlerts, DateTime lastProcess) => alerts.UpdateEmployeesAlertsLastProcess(idEmployeesAlerts, lastProcess);
        public int UpdateManualSMS(string idAlertsSMS, DateTime dateSend, int id) => alerts.UpdateManualSMS(idAlertsSMS, dateSend, id);
        public int UpdateManualSMSConfirmation(string idAlertsSMS, DateTime date) => alerts.UpdateManualSMSConfirmation(idAlertsSMS, date);
        public int UpdateVisitorsAlertsLastProcess(string idVisitorsAlerts, DateTime lastProcess) => alerts.UpdateVisitorsAlertsLastProcess(idVisitorsAlerts, lastProcess);
        public DataTable getAlertsByLastProcess(DateTime lastProcess, bool processSpecific) => alerts.getAlertsByLastProcess(lastProcess, processSpecific);
        public DataTable getEmailsToSend() => alerts.getEmailsToSend();
        public DataTable getEmployeesAlertsByAlerts(string idAlerts) => alerts.getEmployeesAlertsByAlerts(idAlerts);
        public DataTable getEmployeesAlertsByEmployeeAndType(string idEmployee, string idAlertType) => alerts.getEmployeesAlertsByEmployeeAndType(idEmployee, idAlertType);
        public DataTable getEmployeesAlertsByLastProcess(DateTime lastProcess) => alerts.getEmployeesAlertsByLastProcess(lastProcess);
        public DataTable getVisitorsAlertsByLastProcess(DateTime lastProcess) => alerts.getVisitorsAlertsByLastProcess(lastProcess);

        /// <summary>
        /// Forwarders to HoursPackageRealTime. InsertHoursPackageResume with six arguments and
        /// UpdateHoursPackageResume with two go to the helper. Their longer overloads near the end
        /// of this class write the HoursPackageResume table directly.
        /// </summary>
        public int DeleteHoursPackageResumeById(string idHoursPackageResume) => hoursPackageRealTime.DeleteHoursPackageResumeById(idHoursPackageResume);
        public DataTable GetAllHoursPackageFiltrerByIdEmployeeAndBeforeDate(string idEmployee, DateTime date) => hoursPackageRealTime.GetAllHoursPackageFiltrerByIdEmployeeAndBeforeDate(idEmployee, date);
        public DataTable GetAllHoursPackageFiltrerByIdEmployeeAndDate(string idEmployee, int month, int year) => hoursPackageRealTime.GetAllHoursPackageFiltrerByIdEmployeeAndDate(idEmployee, month, year);
        public DataTable GetHoursPackageManualAdjustmentsByDate(string idEmployee, int month, int year) => hoursPackageRealTime.GetHoursPackageManualAdjustmentsByDate(idEmployee, month, year);
        public DataTable GetHoursPackageManualFromMonthOfEmployee(string idEmployee, int month, int year) => hoursPackageRealTime.GetHoursPackageManualFromMonthOfEmployee(idEmployee, month, year);
        public DataTable GetHoursPackageResumeDay(string idEmployee, DateTime date) => hoursPackageRealTime.GetHoursPackageResumeDay(idEmployee, date);
        public DataTable GetHoursPackageToApprove(string idEmployee, DateTime startDate, DateTime endDate) => hoursPackageRealTime.GetHoursPackageToApprove(idEmployee, startDate, endDate);
        public DataTable GetTotalHoursPackageFromMonthOfEmployee(string idEmployee, int month, int year, int day = -1) => hoursPackageRealTime.GetTotalHoursPackageFromMonthOfEmployee(idEmployee, month, year, day);
        public int InsertHoursPackage(string idEmployee, DateTime date, int balance) => hoursPackageRealTime.InsertHoursPackage(idEmployee, date, balance);
        public string InsertHoursPackageResume(string idEmployee, int total, DateTime date, bool approved, string idTypeHourPackageReal, bool justificationByEmployee) => hoursPackageRealTime.InsertHoursPackageResume(idEmployee, total, date, approved, idTypeHourPackageReal, justificationByEmployee);
        public int UpdateHoursPackage(string idEmployee, DateTime date, int balance) => hoursPackageRealTime.UpdateHoursPackage(idEmployee, date, balance);
        public int UpdateHoursPackageResume(string idHoursPackageResume, int total) => hoursPackageRealTime.UpdateHoursPackageResume(idHoursPackageResume, total);

        /// <summary>
        /// The public name differs from the helper's getAllAlarm; includeDisable is handed on
        /// unchanged.
        /// </summary>
        public DataTable getAllAlarms(bool includeDisable) => alarm.getAllAlarm(includeDisable);

        // Employees methods that return a DataSet where the callers read a DataTable.
        public new DataTable GetEmployeeAbsencesFromDate(string idEmployee, DateTime startDate, DateTime endDate, DateTime date, bool isento, bool all = false, bool approved = true) => FirstTable(base.GetEmployeeAbsencesFromDate(idEmployee, startDate, endDate, date, isento, all, approved));
        /// <summary>
        /// Single-day convenience for the DataTable version. The range runs from date.Date at
        /// 00:00:00 to one second before the next midnight, date itself is passed as the reference
        /// date, isento is false, and all and approved keep their defaults of false and true.
        /// </summary>
        public DataTable GetEmployeeAbsencesFromDate(string idEmployee, DateTime date) => GetEmployeeAbsencesFromDate(idEmployee, date.Date, date.Date.AddDays(1).AddSeconds(-1), date, false);
        /// <summary>
        /// Like the members around it, this hides the base method with `new`. A caller holding a
        /// DataLayer gets the first table or null. A caller holding the object as Data.Employees
        /// still reaches the base method and gets the DataSet.
        /// </summary>
        public new DataTable GetEmployeeAbsencesFromDateWithOptions(string idEmployee, DateTime startDate, DateTime endDate, DateTime date, bool isento, int option) => FirstTable(base.GetEmployeeAbsencesFromDateWithOptions(idEmployee, startDate, endDate, date, isento, option));
        public new DataTable GetEmployeeAbsencesToRemove(string idEmployee, DateTime startDate, DateTime endDate, DateTime date, bool isento, bool all, bool approved) => FirstTable(base.GetEmployeeAbsencesToRemove(idEmployee, startDate, endDate, date, isento, all, approved));
        public new DataTable GetEmployeeAbsencesDiscountVacations(string idEmployee, int year, int month) => FirstTable(base.GetEmployeeAbsencesDiscountVacations(idEmployee, year, month));
        public new DataTable GetEmployeeAbsencesDiscountVacationsNextYear(string idEmployee, int year, int month) => FirstTable(base.GetEmployeeAbsencesDiscountVacationsNextYear(idEmployee, year, month));
        public new DataTable GetEmployeeDatePeriodAbsences(string idEmployee, DateTime startDate, DateTime endDate) => FirstTable(base.GetEmployeeDatePeriodAbsences(idEmployee, startDate, endDate));
        public new DataTable GetEmployeeDatePeriodAbsencesAll(string idEmployee, DateTime startDate, DateTime endDate, bool onlyToExport) => FirstTable(base.GetEmployeeDatePeriodAbsencesAll(idEmployee, startDate, endDate, onlyToExport));
        public new DataTable GetEmployeeDatePeriodAbsencesByReason(string idEmployee, DateTime startDate, DateTime endDate, string idReason) => FirstTable(base.GetEmployeeDatePeriodAbsencesByReason(idEmployee, startDate, endDate, idReason));
        public new DataTable GetEmployeeDatePeriodAbsencesWithInclude(string idEmployee, DateTime startDate, DateTime endDate) => FirstTable(base.GetEmployeeDatePeriodAbsencesWithInclude(idEmployee, startDate, endDate));
        public new DataTable GetEmployeeDatePeriodAbsencesWithIncludeAndNotApprove(string idEmployee, DateTime startDate, DateTime endDate) => FirstTable(base.GetEmployeeDatePeriodAbsencesWithIncludeAndNotApprove(idEmployee, startDate, endDate));
        public new DataTable GetEmployeesOnVacationsFromDate(DateTime date, string idUser) => FirstTable(base.GetEmployeesOnVacationsFromDate(date, idUser));
        public new DataTable GetVacationsToApproveAdminByDate(string idEmployees, DateTime date) => FirstTable(base.GetVacationsToApproveAdminByDate(idEmployees, date));
        public new DataTable getEmployeeVacationsByPeriod(string idEmployee, DateTime start, DateTime stop) => FirstTable(base.getEmployeeVacationsByPeriod(idEmployee, start, stop));
        public new DataTable getEmployeeVacationsByPeriodToPrimavera(string idEmployee, DateTime start, DateTime stop) => FirstTable(base.getEmployeeVacationsByPeriodToPrimavera(idEmployee, start, stop));

        // Names the callers spell otherwise.
        public int delEmployeeVacations(string idEmployee, string idVacations) => DelEmployeeVacations(idEmployee, idVacations);
        /// <summary>
        /// Lowercase name kept for callers; the remaining arguments are handed to the inherited
        /// UpdateAbsences.
        /// </summary>
        public int updateAbsences(string idAbsences, DateTime startDate, DateTime endDate, int numberDays, string reason, string comments, bool approved, int hours, int minutes, string idEmployee, string absenceJustificationPath, bool approvedBySuperior) => UpdateAbsences(idAbsences, startDate, endDate, numberDays, reason, comments, approved, hours, minutes, approvedBySuperior);
        /// <summary>
        /// Lowercase name kept for callers; forwards to the inherited
        /// deleteEmployeesContingentValues.
        /// </summary>
        public int deleteEmployeeContingentValues(string idEmployeesContingentValues) => deleteEmployeesContingentValues(idEmployeesContingentValues);

        /// <summary>
        /// Adds an approved vacation (Vacations), links it to the employee (EmployeeVacations) and adds its days to the year's used days
        /// (VacationsResume, when the year has its row); 0 when written.
        /// </summary>
        public int addEmployeeVacations(string idEmployee, DateTime startDate, DateTime endDate, double numberDays, string comments, bool approved, string idUser, ref string message, bool approvedBySuperior)
        {
            // message is a ref parameter; it is cleared here and nothing later in this method sets
            // it again.
            message = "";
            // The Vacations row is added first, and AddVacation's result is given to
            // AddEmployeeVacations to link it to the employee. The value this method returns is
            // the result of that link call.
            int result = AddEmployeeVacations(idEmployee, AddVacation(startDate, endDate, numberDays, comments, approved, "", approvedBySuperior));
            // The whole numberDays is counted against startDate's year, even when endDate falls in
            // the following year.
            DataTable resume = GetEmployeeYearVacationsResume(idEmployee, startDate.Year);
            // When the employee has no resume row for that year, nothing is created and the used
            // days stay as they were. Otherwise the row is rewritten with every value read back
            // and only used increased; for example, used 5 plus numberDays 2.5 gives 7.5.
            if (resume != null && resume.Rows.Count > 0)
                UpdateVacationsResume(resume.Rows[0]["idVacationsResume"].ToString(), idEmployee, startDate.Year, Convert.ToDouble(resume.Rows[0]["total"]), Convert.ToDouble(resume.Rows[0]["used"]) + numberDays,
                    Convert.ToDouble(resume.Rows[0]["older"]), resume.Rows[0]["code"].ToString(), resume.Rows[0]["notes"].ToString());
            // The resume update does not change the result; a failed resume update still returns
            // the link's result.
            return result;
        }

        /// <summary>
        /// Overload with an out message. approved is passed again as approvedBySuperior, so a
        /// vacation added here counts as approved by the superior exactly when it is approved.
        /// </summary>
        public int addEmployeeVacations(string idEmployee, DateTime startDate, DateTime endDate, double numberDays, string comments, bool approved, string idUser, out string message)
        {
            message = "";
            return addEmployeeVacations(idEmployee, startDate, endDate, numberDays, comments, approved, idUser, ref message, approved);
        }

        #endregion

        #region Work resume

        /// <summary>
        /// WorkResume columns written by addWorkResume and changeWorkResume, in the order of their arguments.
        /// </summary>
        private static readonly string[] WorkResumeColumns = { "idEmployee", "date", "idSchedule", "isOnAbsences", "isOnVacancies", "changedSchedule", "isento", "expectedWorkHours", "efectiveWorkHours",
            "extraHours", "comments", "idWorkInformation", "late", "fault", "lateTime", "existExceptions", "expectedBreakHours", "breakHours", "absenceHours",
            "absenceMinutes", "removeBreakHour", "totalEfectiveWorkHours", "dinner", "morningEntry", "breakStart", "breakEnd", "eveningExit", "fixedMovStart1",
            "fixedMovStop1", "fixedMovStart2", "fixedMovStop2", "freeMovStart2", "freeMovStop2", "afterStart", "afterRestStart", "afterEnd", "freeWorkTime",
            "beforeStart", "beforeEnd", "calculateCompensatoryEnd", "compensatoryRestStart", "holidayRestEnd", "holidayRestStart", "compensatoryRestEndTmp",
            "compensatoryRestEnd", "compensatoryRestEndToShow", "mealCorrect", "compensatoryBreakSeconds", "showExtraHoursHourPackage", "exceptions",
            "extraHoursStr", "textColor", "backColor", "absenceInfo", "absenceCompleteInfo", "absenceInfoAbbreviation", "absenceInfoWithHours", "startOfDay",
            "endOfDay", "extraNight", "extraHoursManual", "extraHoursManualValue", "movimentsToAprove", "absencesToAprove", "vacationsToAprove",
            "hourspackagesToAprove", "isHoliday" };

        /// <summary>
        /// Binds the WorkResume values to the parameters named in WorkResumeColumns, position by
        /// position. values must follow that column order and must hold at least as many entries as
        /// there are columns, or indexing throws. Null entries are sent as DBNull.
        /// </summary>
        private static SqlParameter[] WorkResumeParameters(string idWorkResume, object[] values)
        {
            // values[1] must be a boxed DateTime, the date column; any other type makes this cast
            // throw InvalidCastException.
            DateTime date = (DateTime)values[1];
            // day, month and year are stored in their own columns as well as in date. For a date
            // on the 15th of month 3, @day is 15 and @month is 3. @now supplies createdAt on
            // insert and updatedAt on update.
            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@idWorkResume", idWorkResume), new SqlParameter("@day", date.Day),
                new SqlParameter("@month", date.Month), new SqlParameter("@year", date.Year), new SqlParameter("@now", Parameters.DateTimeNowToString()) };
            // Each parameter is named "@" plus its column, the same text the INSERT and UPDATE
            // statements build from the same array, so placeholders and parameters always match by
            // name.
            for (int i = 0; i < WorkResumeColumns.Length; i++)
                parameters.Add(new SqlParameter("@" + WorkResumeColumns[i], values[i] ?? DBNull.Value));
            return parameters.ToArray();
        }

        /// <summary>
        /// The employee's day resumes of the period, ordered by date, with the employee, department, work information and
        /// schedule columns and the expected, effective, extra and late hours in minutes (every caller passes the optional arguments' defaults).
        /// </summary>
        public DataTable GetWorkResume(DateTime startDate, DateTime endDate, string idEmployee, string idWorkInformation = "", bool onlyLate = false, bool onlyFaults = false,
            bool onlyAbsences = false, bool onlyVacations = false, bool onlyExceptions = false, bool onlyExtraHours = false)
        {
            // The four computed columns turn a time-of-day value into whole minutes. An
            // expectedWorkHours of 08:30 gives 8 * 60 + 30 = 510, and any seconds are dropped. The
            // LEFT JOINs keep resumes that have no department, schedule or work information, with
            // nulls in those columns. The INNER JOIN keeps only resumes whose employee row exists.
            string sql = @"SET DATEFORMAT ymd SELECT wr.*, e.name as emplName, e.number, dep.name as depName, wi.name as workInformationName, 
                s.idSchedules, s.minWorkHours, s.weekSchedule, s.monthIsento, s.minWeekWorkHours, s.toleranceWeekIsento, s.minMonthWorkHours, s.toleranceMonthIsento, 
                DATEPART(hour, wr.expectedWorkHours) * 60 + DATEPART(minute, wr.expectedWorkHours) as HoursExpectedWork, 
                DATEPART(hour, wr.efectiveWorkHours) * 60 + DATEPART(minute, wr.efectiveWorkHours) as HoursEfectiveWork, 
                DATEPART(hour, wr.extraHours) * 60 + DATEPART(minute, wr.extraHours) as HoursExtra, 
                DATEPART(hour, wr.lateTime) * 60 + DATEPART(minute, wr.lateTime) as HoursLateTime 
                FROM WorkResume as wr INNER JOIN Employees as e ON e.idEmployees = wr.idEmployee 
                LEFT JOIN Department as dep ON dep.idDepartment = e.idDepartment 
                LEFT JOIN Schedules as s ON s.idSchedules = wr.idSchedule 
                LEFT JOIN WorkInformation as wi ON wi.idWorkInformation = wr.idWorkInformation 
                WHERE wr.deletedAt IS NULL AND wr.idEmployee = @idEmployee AND wr.date BETWEEN @startDate AND @endDate 
                ORDER BY wr.date";
            // Both bounds are inclusive, because BETWEEN is inclusive, and are sent as strings
            // read under DATEFORMAT ymd.
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        /// <summary>
        /// Adds the employee's day resume; returns its id, or "-1" when it was not written.
        /// </summary>
        public string addWorkResume(string idEmployee, DateTime date, string idSchedule, bool isOnAbsences, bool isOnVacancies, bool changedSchedule, bool isento,
            DateTime expectedWorkHours, DateTime efectiveWorkHours, DateTime extraHours, string comments, string idWorkInformation, bool late, bool fault,
            DateTime lateTime, bool existExceptions, DateTime expectedBreakHours, DateTime breakHours, int absenceHours, int absenceMinutes, bool removeBreakHour,
            bool extraHoursAproved, string fundament, string validationObs, DateTime totalEfectiveWorkHours, DateTime dinner, DateTime morningEntry,
            DateTime breakStart, DateTime breakEnd, DateTime eveningExit, DateTime fixedMovStart1, DateTime fixedMovStop1, DateTime fixedMovStart2,
            DateTime fixedMovStop2, DateTime freeMovStart2, DateTime freeMovStop2, DateTime afterStart, DateTime afterRestStart, DateTime afterEnd,
            DateTime freeWorkTime, DateTime beforeStart, DateTime beforeEnd, DateTime calculateCompensatoryEnd, DateTime compensatoryRestStart,
            DateTime holidayRestEnd, DateTime holidayRestStart, DateTime compensatoryRestEndTmp, DateTime compensatoryRestEnd, DateTime compensatoryRestEndToShow,
            int mealCorrect, int compensatoryBreakSeconds, bool showExtraHoursHourPackage, bool exceptions, string extraHoursStr, string textColor,
            string backColor, string absenceInfo, string absenceCompleteInfo, string absenceInfoAbbreviation, string absenceInfoWithHours, DateTime startOfDay,
            DateTime endOfDay, DateTime extraNight, bool extraHoursManual, DateTime extraHoursManualValue, bool movimentsToAprove, bool absencesToAprove,
            bool vacationsToAprove, bool hourspackagesToAprove, bool isHoliday)
        {
            // The id is made on the client so it can be returned without reading the row back.
            string idWorkResume = Guid.NewGuid().ToString();
            // The brackets wrap every column name: joining with "], [" inside "[{0}]" gives
            // [idEmployee], [date], and so on. Joining with ", @" after "@" gives @idEmployee,
            // @date, and so on. extraHoursAproved, fundament and validationObs are listed
            // separately because they are not in WorkResumeColumns.
            string sql = string.Format(@"SET DATEFORMAT ymd INSERT INTO WorkResume (idWorkResume, [day], [month], [year], createdAt, extraHoursAproved, fundament, validationObs, [{0}]) 
                VALUES (@idWorkResume, @day, @month, @year, @now, @extraHoursAproved, @fundament, @validationObs, @{1})", string.Join("], [", WorkResumeColumns), string.Join(", @", WorkResumeColumns));
            // This array must list the values in exactly the order of WorkResumeColumns. A column
            // added to that list needs its value here and in changeWorkResume's array, at the same
            // position.
            List<SqlParameter> parameters = new List<SqlParameter>(WorkResumeParameters(idWorkResume, new object[] { idEmployee, date, idSchedule, isOnAbsences, isOnVacancies, changedSchedule, isento, expectedWorkHours, efectiveWorkHours, extraHours, comments,
                idWorkInformation, late, fault, lateTime, existExceptions, expectedBreakHours, breakHours, absenceHours, absenceMinutes, removeBreakHour,
                totalEfectiveWorkHours, dinner, morningEntry, breakStart, breakEnd, eveningExit, fixedMovStart1, fixedMovStop1, fixedMovStart2, fixedMovStop2,
                freeMovStart2, freeMovStop2, afterStart, afterRestStart, afterEnd, freeWorkTime, beforeStart, beforeEnd, calculateCompensatoryEnd,
                compensatoryRestStart, holidayRestEnd, holidayRestStart, compensatoryRestEndTmp, compensatoryRestEnd, compensatoryRestEndToShow, mealCorrect,
                compensatoryBreakSeconds, showExtraHoursHourPackage, exceptions, extraHoursStr, textColor, backColor, absenceInfo, absenceCompleteInfo,
                absenceInfoAbbreviation, absenceInfoWithHours, startOfDay, endOfDay, extraNight, extraHoursManual, extraHoursManualValue, movimentsToAprove,
                absencesToAprove, vacationsToAprove, hourspackagesToAprove, isHoliday }));
            // These three parameters exist only on insert. changeWorkResume never sets them, so
            // the extra hours approval and its notes are written once, here.
            parameters.Add(new SqlParameter("@extraHoursAproved", extraHoursAproved));
            parameters.Add(new SqlParameter("@fundament", fundament));
            parameters.Add(new SqlParameter("@validationObs", validationObs));
            // Any result of zero or more counts as written and returns the new id; a negative
            // result returns the string "-1".
            return ExecuteScalar(sql, parameters.ToArray()) >= 0 ? idWorkResume : "-1";
        }

        /// <summary>
        /// Rewrites the day resume with the recalculated values (the extra hours approval and its notes stay); 0 when written.
        /// </summary>
        public int changeWorkResume(string idWorkResume, string idEmployee, DateTime date, string idSchedule, bool isOnAbsences, bool isOnVacancies, bool changedSchedule, bool isento,
            DateTime expectedWorkHours, DateTime efectiveWorkHours, DateTime extraHours, string comments, string idWorkInformation, bool late, bool fault,
            DateTime lateTime, bool existExceptions, DateTime expectedBreakHours, DateTime breakHours, int absenceHours, int absenceMinutes, bool removeBreakHour,
            DateTime totalEfectiveWorkHours, DateTime dinner, DateTime morningEntry, DateTime breakStart, DateTime breakEnd, DateTime eveningExit,
            DateTime fixedMovStart1, DateTime fixedMovStop1, DateTime fixedMovStart2, DateTime fixedMovStop2, DateTime freeMovStart2, DateTime freeMovStop2,
            DateTime afterStart, DateTime afterRestStart, DateTime afterEnd, DateTime freeWorkTime, DateTime beforeStart, DateTime beforeEnd,
            DateTime calculateCompensatoryEnd, DateTime compensatoryRestStart, DateTime holidayRestEnd, DateTime holidayRestStart, DateTime compensatoryRestEndTmp,
            DateTime compensatoryRestEnd, DateTime compensatoryRestEndToShow, int mealCorrect, int compensatoryBreakSeconds, bool showExtraHoursHourPackage,
            bool exceptions, string extraHoursStr, string textColor, string backColor, string absenceInfo, string absenceCompleteInfo,
            string absenceInfoAbbreviation, string absenceInfoWithHours, DateTime startOfDay, DateTime endOfDay, DateTime extraNight, bool extraHoursManual,
            DateTime extraHoursManualValue, bool movimentsToAprove, bool absencesToAprove, bool vacationsToAprove, bool hourspackagesToAprove, bool isHoliday)
        {
            // The SET list is built from the same WorkResumeColumns array, so every listed column
            // is overwritten with the value given. createdAt and the three insert-only columns are
            // left as they are. day, month and year are recomputed from date.
            string sql = @"SET DATEFORMAT ymd UPDATE WorkResume SET [day] = @day, [month] = @month, [year] = @year, updatedAt = @now, "
                + string.Join(", ", WorkResumeColumns.Select(column => "[" + column + "] = @" + column)) + " WHERE idWorkResume = @idWorkResume";
            // ExecuteScalar's result is reduced to 0 when it is zero or more and -1 otherwise.
            return ExecuteScalar(sql, WorkResumeParameters(idWorkResume, new object[] { idEmployee, date, idSchedule, isOnAbsences, isOnVacancies, changedSchedule, isento, expectedWorkHours, efectiveWorkHours, extraHours, comments,
                idWorkInformation, late, fault, lateTime, existExceptions, expectedBreakHours, breakHours, absenceHours, absenceMinutes, removeBreakHour,
                totalEfectiveWorkHours, dinner, morningEntry, breakStart, breakEnd, eveningExit, fixedMovStart1, fixedMovStop1, fixedMovStart2, fixedMovStop2,
                freeMovStart2, freeMovStop2, afterStart, afterRestStart, afterEnd, freeWorkTime, beforeStart, beforeEnd, calculateCompensatoryEnd,
                compensatoryRestStart, holidayRestEnd, holidayRestStart, compensatoryRestEndTmp, compensatoryRestEnd, compensatoryRestEndToShow, mealCorrect,
                compensatoryBreakSeconds, showExtraHoursHourPackage, exceptions, extraHoursStr, textColor, backColor, absenceInfo, absenceCompleteInfo,
                absenceInfoAbbreviation, absenceInfoWithHours, startOfDay, endOfDay, extraNight, extraHoursManual, extraHoursManualValue, movimentsToAprove,
                absencesToAprove, vacationsToAprove, hourspackagesToAprove, isHoliday })) >= 0 ? 0 : -1;
        }

        /// <summary>
        /// Soft delete. A row already deleted does not match, so its first deletedAt is kept. The
        /// result is 0, or -1 on a negative ExecuteScalar result.
        /// </summary>
        public int delWorkResume(string idWorkResume)
        {
            return ExecuteScalar("UPDATE WorkResume SET deletedAt = @now WHERE deletedAt IS NULL AND idWorkResume = @idWorkResume",
                new SqlParameter("@idWorkResume", idWorkResume), new SqlParameter("@now", Parameters.DateTimeNowToString())) >= 0 ? 0 : -1;
        }

        /// <summary>
        /// Returns ExecuteScalar's result unmapped. The WHERE has no deletedAt test, so a
        /// soft-deleted resume can be changed too.
        /// </summary>
        public int UpdateWorkResumeIsHoliday(string idWorkResume, bool isHoliday)
        {
            return ExecuteScalar("UPDATE WorkResume SET isHoliday = @isHoliday, updatedAt = @now WHERE idWorkResume = @idWorkResume",
                new SqlParameter("@idWorkResume", idWorkResume), new SqlParameter("@isHoliday", isHoliday), new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        /// <summary>
        /// Stores the day's absence texts (plain, Portuguese, French and Spanish builds) and its colours.
        /// </summary>
        public int changeWorkResumeAbsenceInfo(string idWorkResume, string absenceInfo, string absenceCompleteInfo, string absenceInfoAbbreviation, string absenceInfoWithHours, string textColor, string backColor)
        {
            // Only the texts, the two colours and updatedAt change. The result is ExecuteScalar's
            // own value, not mapped to 0 or -1.
            return ExecuteScalar(@"UPDATE WorkResume SET absenceInfo = @absenceInfo, absenceCompleteInfo = @absenceCompleteInfo, absenceInfoAbbreviation = @absenceInfoAbbreviation, 
                absenceInfoWithHours = @absenceInfoWithHours, textColor = @textColor, backColor = @backColor, updatedAt = @now WHERE idWorkResume = @idWorkResume",
                new SqlParameter("@idWorkResume", idWorkResume), new SqlParameter("@absenceInfo", absenceInfo), new SqlParameter("@absenceCompleteInfo", absenceCompleteInfo),
                new SqlParameter("@absenceInfoAbbreviation", absenceInfoAbbreviation), new SqlParameter("@absenceInfoWithHours", absenceInfoWithHours),
                new SqlParameter("@textColor", textColor), new SqlParameter("@backColor", backColor), new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        /// <summary>
        /// Stores the extra hours shown for the day once the hour package has taken its part ("hh:mm" in extraHoursStr).
        /// </summary>
        public int changeWorkResumeExtraHoursToDisplay(string idWorkResume, DateTime extraHoursToDisplay, string extraHoursStr)
        {
            // extraHoursToDisplay is not in WorkResumeColumns, so this is the only member here
            // that writes it. It is sent as a DateTime rather than a formatted string.
            return ExecuteScalar("UPDATE WorkResume SET extraHoursToDisplay = @extraHoursToDisplay, extraHoursStr = @extraHoursStr, updatedAt = @now WHERE idWorkResume = @idWorkResume",
                new SqlParameter("@idWorkResume", idWorkResume), new SqlParameter("@extraHoursToDisplay", extraHoursToDisplay), new SqlParameter("@extraHoursStr", extraHoursStr),
                new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        /// <summary>
        /// True when the employee's day is closed (closed, or closedToEmployees for the employees' own requests).
        /// </summary>
        public bool CheckIfDayIsLocked(string idEmployee, DateTime date)
        {
            // Checks the closed flag of the day's resume rows.
            return IsDayClosed("closed", idEmployee, date);
        }

        public bool CheckIfDayIsLockedToEmployees(string idEmployee, DateTime date)
        {
            // Same check against the closedToEmployees flag, which is kept separately from closed.
            return IsDayClosed("closedToEmployees", idEmployee, date);
        }

        /// <summary>
        /// column is pasted into the SQL text rather than bound. The two callers pass only the
        /// fixed names closed and closedToEmployees.
        /// </summary>
        private bool IsDayClosed(string column, string idEmployee, DateTime date)
        {
            // Covers the whole day, 00:00:00 to 23:59:59 of date. One non-deleted resume row of
            // the employee with the flag set to 1 is enough.
            DataTable dt = GetFromDBDataTable("SET DATEFORMAT ymd SELECT idWorkResume FROM WorkResume WHERE deletedAt IS NULL AND " + column + " = 1 AND idEmployee = @idEmployee AND date BETWEEN @startDate AND @endDate", 0,
                new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(date.Date)), new SqlParameter("@endDate", Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))));
            // A null table is read as not locked, the same as no matching row.
            return dt != null && dt.Rows.Count > 0;
        }

        #endregion

        #region Work resume extra hours

        /// <summary>
        /// The extra hours periods of the day resume, each with a writable toDelete column set to 1.
        /// </summary>
        public DataTable GetWorkResumeExtraHoursDetails(string idWorkResume)
        {
            // Only non-deleted periods of the resume, earliest extraStart first.
            DataTable dt = GetFromDBDataTable(@"SET DATEFORMAT ymd SELECT idWorkResumeExtraHours, idWorkResume, extraHours, extraStart, extraEnd, extraHoursApproved, compensation, fundament, validationObs 
                FROM WorkResumeExtraHours WHERE deletedAt IS NULL AND idWorkResume = @idWorkResume ORDER BY extraStart", 0, new SqlParameter("@idWorkResume", idWorkResume));
            // The column exists only in the returned table, not in the database. Its default of 1
            // applies to the rows already loaded and to any row added to the table later. A null
            // table is returned as null without adding it.
            dt?.Columns.Add(new DataColumn("toDelete", typeof(int)) { DefaultValue = 1 });
            return dt;
        }

        public int AddWorkResumeExtraHours(string idWorkResume, DateTime extraStart, DateTime extraEnd, DateTime extraHours, bool extraHoursApproved)
        {
            // The id is generated here and not returned. extraStart, extraEnd and extraHours go as
            // DateTime parameters, so DATEFORMAT does not affect how they are read.
            return ExecuteScalar(@"SET DATEFORMAT ymd INSERT INTO WorkResumeExtraHours (idWorkResumeExtraHours, idWorkResume, extraStart, extraEnd, extraHours, extraHoursApproved, createdAt) 
                VALUES (@idWorkResumeExtraHours, @idWorkResume, @extraStart, @extraEnd, @extraHours, @extraHoursApproved, @now)",
                new SqlParameter("@idWorkResumeExtraHours", Guid.NewGuid().ToString()), new SqlParameter("@idWorkResume", idWorkResume), new SqlParameter("@extraStart", extraStart),
                new SqlParameter("@extraEnd", extraEnd), new SqlParameter("@extraHours", extraHours), new SqlParameter("@extraHoursApproved", extraHoursApproved), new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        /// <summary>
        /// Soft-deletes every live extra hours period of the resume at once, with the same
        /// timestamp.
        /// </summary>
        public int DeleteWorkResumeExtraHours(string idWorkResume)
        {
            return ExecuteScalar("UPDATE WorkResumeExtraHours SET deletedAt = @now WHERE deletedAt IS NULL AND idWorkResume = @idWorkResume",
                new SqlParameter("@idWorkResume", idWorkResume), new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        /// <summary>
        /// Soft-deletes a single period by its own id; rows already deleted are left as they are.
        /// </summary>
        public int DeleteWorkResumeExtraHoursById(string idWorkResumeExtraHours)
        {
            return ExecuteScalar("UPDATE WorkResumeExtraHours SET deletedAt = @now WHERE deletedAt IS NULL AND idWorkResumeExtraHours = @idWorkResumeExtraHours",
                new SqlParameter("@idWorkResumeExtraHours", idWorkResumeExtraHours), new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        #endregion

        #region Extra hours by type

        /// <summary>
        /// Books a quantity (decimal hours) of a type of extra hours on date, for the work day refDate;
        /// idTypeExtraHoursByCountry is "NULL" when the type does not come from the country's list.
        /// </summary>
        public int AddExtraHours(DateTime date, string quantity, string idTypeExtraHours, string idEmployee, string idTypeExtraHoursByCountry, DateTime refDate)
        {
            // quantity is parsed with invariant culture after commas become dots, so "1,5" and
            // "1.5" both give 1.5. A text with both separators, such as "1.234,5", becomes
            // "1.234.5" and makes decimal.Parse throw FormatException, as does a null quantity.
            // The literal text "NULL" for idTypeExtraHoursByCountry is stored as a database null.
            return ExecuteScalar(@"SET DATEFORMAT ymd INSERT INTO ExtraHours (idExtraHours, idEmployees, date, refDate, quantity, idTypeExtraHours, idTypeExtraHoursByCountry, createdAt) 
                VALUES (@idExtraHours, @idEmployees, @date, @refDate, @quantity, @idTypeExtraHours, @idTypeExtraHoursByCountry, @now)",
                new SqlParameter("@idExtraHours", Guid.NewGuid().ToString()), new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@date", date), new SqlParameter("@refDate", refDate),
                new SqlParameter("@quantity", decimal.Parse(quantity.Replace(',', '.'), CultureInfo.InvariantCulture)), new SqlParameter("@idTypeExtraHours", idTypeExtraHours),
                new SqlParameter("@idTypeExtraHoursByCountry", idTypeExtraHoursByCountry == "NULL" ? (object)DBNull.Value : idTypeExtraHoursByCountry), new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        /// <summary>
        /// Deletes the extra hours booked for the employee's work day (refDate) date.
        /// </summary>
        public int DelExtraHoursFromEmployeeOnDate(string idEmployee, DateTime date)
        {
            // The day runs from date.Date to 23:59:59 and is matched against refDate, the work
            // day, not against the booking date.
            return DeleteExtraHoursFromEmployeeOnPeriod(idEmployee, date.Date, date.Date.AddDays(1).AddSeconds(-1));
        }

        public int DeleteExtraHoursFromEmployeeOnPeriod(string idEmployees, DateTime startDate, DateTime endDate)
        {
            // Soft delete over an inclusive refDate range; rows already deleted keep their first
            // deletedAt.
            return ExecuteScalar("SET DATEFORMAT ymd UPDATE ExtraHours SET deletedAt = @now WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND refDate BETWEEN @startDate AND @endDate",
                new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)), new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)),
                new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        /// <summary>
        /// The extra hours booked between startDate and endDate: date, quantity, the type's code and the employee's rhEmployeeNumber.
        /// </summary>
        public DataSet GetEmployeeDatePeriodExtraHours(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // This filters on eh.date, the booking date, while the delete methods above filter on
            // refDate. It returns the DataSet from GetFromDB. A type missing from TypeExtraHours
            // still keeps its row, with code and name null.
            return GetFromDB(@"SET DATEFORMAT ymd SELECT eh.idExtraHours, eh.idEmployees, eh.date, eh.refDate, eh.quantity, eh.idTypeExtraHours, t.code, t.name, e.rhEmployeeNumber 
                FROM ExtraHours as eh INNER JOIN Employees as e ON e.idEmployees = eh.idEmployees LEFT JOIN TypeExtraHours as t ON t.idTypeExtraHours = eh.idTypeExtraHours 
                WHERE eh.deletedAt IS NULL AND eh.idEmployees = @idEmployees AND eh.date BETWEEN @startDate AND @endDate ORDER BY eh.date",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)), new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        public DataTable GetAllTypeExtraHours()
        {
            // Includes the type's own factor and numberHours; the two queries below replace them
            // with per-employee or per-country values.
            return GetFromDBDataTable("SELECT idTypeExtraHours, code, name, factor, numberHours FROM TypeExtraHours WHERE deletedAt IS NULL ORDER BY code");
        }

        /// <summary>
        /// The types of extra hours given to the employee, with the employee's factor and number of hours.
        /// </summary>
        public DataTable GetEmployeesTypeExtraHours(string idEmployee)
        {
            // factor and numberHours here come from the employee's link row, not from
            // TypeExtraHours.
            return GetFromDBDataTable(@"SELECT t.idTypeExtraHours, t.code, t.name, et.factor, et.numberHours FROM EmployeesTypeExtraHours as et 
                INNER JOIN TypeExtraHours as t ON t.idTypeExtraHours = et.idTypeExtraHours WHERE et.deletedAt IS NULL AND et.idEmployees = @idEmployees ORDER BY t.code", 0,
                new SqlParameter("@idEmployees", idEmployee));
        }

        public DataTable GetTypeExtraHoursByCountry(string idCountry)
        {
            // factor and numberHours come from the country's link row; idTypeExtraHoursByCountry
            // is the value that AddExtraHours stores.
            return GetFromDBDataTable(@"SELECT tc.idTypeExtraHoursByCountry, t.idTypeExtraHours, t.code, t.name, tc.factor, tc.numberHours FROM TypeExtraHoursByCountry as tc 
                INNER JOIN TypeExtraHours as t ON t.idTypeExtraHours = tc.idTypeExtraHours WHERE tc.deletedAt IS NULL AND tc.idCountry = @idCountry ORDER BY t.code", 0,
                new SqlParameter("@idCountry", idCountry));
        }

        #endregion

        #region Schedules

        public DataTable GetSchedule(string idSchedule)
        {
            // No deletedAt test, so a soft-deleted schedule is still found by its id.
            return GetFromDBDataTable("SELECT * FROM Schedules WHERE idSchedules = @idSchedules", 0, new SqlParameter("@idSchedules", idSchedule));
        }

        public DataTable getSchedulesBreaks(string idSchedule)
        {
            // Only the schedule's live breaks, earliest entryHour first.
            return GetFromDBDataTable("SELECT * FROM SchedulesBreaks WHERE deletedAt IS NULL AND idSchedules = @idSchedules ORDER BY entryHour", 0, new SqlParameter("@idSchedules", idSchedule));
        }

        /// <summary>
        /// The schedule the employee's scale gives him on the date (the Schedules row).
        /// </summary>
        public DataTable GetEmployeeScheduleFromDate(string idEmployee, DateTime date)
        {
            // Returns one row for each of the employee's live Scale rows on that day.
            return GetFromDBDataTable(@"SET DATEFORMAT ymd SELECT s.* FROM Scale as sc INNER JOIN Schedules as s ON s.idSchedules = sc.idSchedules 
                WHERE sc.deletedAt IS NULL AND sc.idEmployees = @idEmployees AND sc.date BETWEEN @startDate AND @endDate", 0, DayParameters(idEmployee, date));
        }

        /// <summary>
        /// The employee's schedule change of the date (idScheduleBefore, idScheduleAfter).
        /// </summary>
        public DataTable GetEmployeeScheduleChangeFromDate(string idEmployee, DateTime date)
        {
            // Matched on the day, month and year columns rather than on a date range.
            return GetFromDBDataTable("SELECT * FROM SchedulesChanges WHERE deletedAt IS NULL AND idEmployee = @idEmployee AND [day] = @day AND [month] = @month AND [year] = @year", 0,
                new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@day", date.Day), new SqlParameter("@month", date.Month), new SqlParameter("@year", date.Year));
        }

        /// <summary>
        /// One row: day1 holds the id of the employee's schedule on date, day2 the day before, ... day7 six days before.
        /// </summary>
        public DataTable GetEmployeeScheduleFromLastSevenDays(string idEmployee, DateTime date)
        {
            // Every subquery shares @idEmployees; each day adds its own pair of range parameters.
            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@idEmployees", idEmployee) };
            string days = "";
            // Day k covers date minus (k - 1) days. For k = 3 the start is date.Date minus 2 days
            // at 00:00:00, and the end is date.Date minus 1 day less one second, that is 23:59:59
            // of the same day.
            for (int day = 1; day <= 7; day++)
            {
                // Only the first subquery has no leading comma. MAX picks one id when the day has
                // several scales and gives null when it has none.
                days += string.Format("{0}(SELECT MAX(idSchedules) FROM Scale WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND date BETWEEN @startDate{1} AND @endDate{1}) as day{1}", day == 1 ? "" : ", ", day);
                parameters.Add(new SqlParameter("@startDate" + day, Parameters.DateTimeToString(date.Date.AddDays(1 - day))));
                parameters.Add(new SqlParameter("@endDate" + day, Parameters.DateTimeToString(date.Date.AddDays(2 - day).AddSeconds(-1))));
            }
            // The SELECT has no FROM, so the result is always exactly one row with columns day1 to
            // day7.
            return GetFromDBDataTable("SET DATEFORMAT ymd SELECT " + days, 0, parameters.ToArray());
        }

        /// <summary>
        /// The schedules of the date's scales, one row per schedule and employee profile (idSchedule, isento, idProfile).
        /// </summary>
        public DataTable GetDateIdSchedules(DateTime date)
        {
            // DISTINCT leaves one row per combination of schedule, isento and profile among the
            // live scales and employees of that day.
            return GetFromDBDataTable(@"SET DATEFORMAT ymd SELECT DISTINCT sc.idSchedules as idSchedule, s.isento, e.idProfile FROM Scale as sc 
                INNER JOIN Schedules as s ON s.idSchedules = sc.idSchedules INNER JOIN Employees as e ON e.idEmployees = sc.idEmployees 
                WHERE sc.deletedAt IS NULL AND e.deletedAt IS NULL AND sc.date BETWEEN @startDate AND @endDate", 0, DayParameters(null, date));
        }

        /// <summary>
        /// The employee's school schedule scales in force on the date (comma lists of SchoolSchedules ids per weekday).
        /// </summary>
        public DataTable GetSchoolSchedulesScalesByEmployeeAndDate(string idEmployee, DateTime date)
        {
            // Overlap test: the scale starts by the end of the day, and either has no end date or
            // ends at or after the start of the day.
            return GetFromDBDataTable(@"SET DATEFORMAT ymd SELECT * FROM SchoolSchedulesScales WHERE deletedAt IS NULL AND idEmployees = @idEmployees 
                AND startDate <= @endDate AND (endDate IS NULL OR endDate >= @startDate)", 0, DayParameters(idEmployee, date));
        }

        public DataTable GetAllSchoolSchedules()
        {
            // Every live school schedule, earliest startTime first.
            return GetFromDBDataTable("SELECT idSchoolSchedules, name, startTime, endTime FROM SchoolSchedules WHERE deletedAt IS NULL ORDER BY startTime");
        }

        /// <summary>
        /// Shared day parameters: the employee id, or DBNull when null is given, and the 00:00:00
        /// and 23:59:59 bounds of date.
        /// </summary>
        private static SqlParameter[] DayParameters(string idEmployees, DateTime date)
        {
            return new SqlParameter[] { new SqlParameter("@idEmployees", (object)idEmployees ?? DBNull.Value), new SqlParameter("@startDate", Parameters.DateTimeToString(date.Date)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))) };
        }

        #endregion

        #region Statistics and audit

        /// <summary>
        /// The order here is the order of the value arguments of addStatistic and changeStatistics,
        /// which StatisticsParameters relies on.
        /// </summary>
        private static readonly string[] StatisticsColumns = { "employeesIN", "employeesLATE", "employeesLATEOUT", "employeesONBREAK", "employeesFAULTS", "employeesVACANCIES",
            "employeesABCENSES", "employeesEXTRAHOURS", "connectedDevices", "employeesOthers" };

        /// <summary>
        /// values is bound by position to StatisticsColumns and needs at least as many entries.
        /// Nulls become DBNull. date goes as a DateTime, not a formatted string.
        /// </summary>
        private static SqlParameter[] StatisticsParameters(string idStatistics, DateTime date, params string[] values)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@idStatistics", idStatistics), new SqlParameter("@date", date), new SqlParameter("@now", Parameters.DateTimeNowToString()) };
            for (int i = 0; i < StatisticsColumns.Length; i++)
                parameters.Add(new SqlParameter("@" + StatisticsColumns[i], (object)values[i] ?? DBNull.Value));
            return parameters.ToArray();
        }

        /// <summary>
        /// The statistics row of the date's day (idStatistics and the lists of employees by state).
        /// </summary>
        public DataTable GetStatisticsFromDate(DateTime date)
        {
            // Every live row of that day, newest first; callers that need a single row take the
            // first.
            return GetFromDBDataTable("SET DATEFORMAT ymd SELECT * FROM [Statistics] WHERE deletedAt IS NULL AND date BETWEEN @startDate AND @endDate ORDER BY date DESC", 0, DayParameters(null, date));
        }

        public int addStatistic(DateTime date, string employeesIN, string employeesLATE, string employeesLATEOUT, string employeesONBREAK, string employeesFAULTS, string employeesVACANCIES,
            string employeesABCENSES, string employeesEXTRAHOURS, string connectedDevices, string employeesOthers)
        {
            // Builds the column list and the matching "@" placeholders from StatisticsColumns, in
            // the same way as addWorkResume, but without brackets.
            string sql = string.Format("SET DATEFORMAT ymd INSERT INTO [Statistics] (idStatistics, date, createdAt, {0}) VALUES (@idStatistics, @date, @now, @{1})",
                string.Join(", ", StatisticsColumns), string.Join(", @", StatisticsColumns));
            return ExecuteScalar(sql, StatisticsParameters(Guid.NewGuid().ToString(), date, employeesIN, employeesLATE, employeesLATEOUT, employeesONBREAK, employeesFAULTS,
                employeesVACANCIES, employeesABCENSES, employeesEXTRAHOURS, connectedDevices, employeesOthers));
        }

        public int changeStatistics(string idStatistics, DateTime date, string employeesIN, string employeesLATE, string employeesLATEOUT, string employeesONBREAK, string employeesFAULTS,
            string employeesVACANCIES, string employeesABCENSES, string employeesEXTRAHOURS, string connectedDevices, string employeesOthers)
        {
            // Every statistics column is rewritten, along with date and updatedAt; createdAt
            // stays. The result is ExecuteScalar's own value.
            string sql = "SET DATEFORMAT ymd UPDATE [Statistics] SET date = @date, updatedAt = @now, " + string.Join(", ", StatisticsColumns.Select(column => column + " = @" + column))
                + " WHERE idStatistics = @idStatistics";
            return ExecuteScalar(sql, StatisticsParameters(idStatistics, date, employeesIN, employeesLATE, employeesLATEOUT, employeesONBREAK, employeesFAULTS,
                employeesVACANCIES, employeesABCENSES, employeesEXTRAHOURS, connectedDevices, employeesOthers));
        }

        /// <summary>
        /// Writes an audit row: who (idUsers), what (idSystemAuditType), when, the description in four languages and the application.
        /// </summary>
        public int insertSystemAudit(string idUsers, string idSystemAuditType, DateTime date, string descriptionPT, string descriptionEN, string descriptionFR, string descriptionES, string app)
        {
            // The audit id is generated here and not returned. date is bound as a DateTime;
            // createdAt is the moment of writing.
            return ExecuteScalar(@"SET DATEFORMAT ymd INSERT INTO SystemAudit (idSystemAudit, idUsers, idSystemAuditType, date, descriptionPT, descriptionEN, descriptionFR, descriptionES, app, createdAt) 
                VALUES (@idSystemAudit, @idUsers, @idSystemAuditType, @date, @descriptionPT, @descriptionEN, @descriptionFR, @descriptionES, @app, @now)",
                new SqlParameter("@idSystemAudit", Guid.NewGuid().ToString()), new SqlParameter("@idUsers", idUsers), new SqlParameter("@idSystemAuditType", idSystemAuditType),
                new SqlParameter("@date", date), new SqlParameter("@descriptionPT", descriptionPT), new SqlParameter("@descriptionEN", descriptionEN),
                new SqlParameter("@descriptionFR", descriptionFR), new SqlParameter("@descriptionES", descriptionES), new SqlParameter("@app", app), new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        #endregion

        #region Hour package

        /// <summary>
        /// The value at key of the rule's entry in the JSON held by the Parameters row named section,
        /// e.g. {"packageHour": {"idRule": "..."}}; null when the parameter is missing.
        /// </summary>
        public string jsonGetAs(string section, string key, Enum rule)
        {
            // Only the first row named section is read; no row, or a null table, gives null.
            DataTable dt = GetFromDBDataTable("SELECT value FROM Parameters WHERE deletedAt IS NULL AND name = @name", 0, new SqlParameter("@name", section));
            if (dt == null || dt.Rows.Count == 0)
                return null;
            // The top-level member is looked up by the enum member's name, then key inside it. A
            // missing rule member gives null through ?.; text that is not valid JSON makes
            // JObject.Parse throw.
            return (string)JObject.Parse(dt.Rows[0]["value"].ToString())[rule.ToString()]?[key];
        }

        /// <summary>
        /// Adds the day's hour package row with its manual total, locks, notes and the vacation days counted in it.
        /// </summary>
        public string InsertHoursPackageResume(string idEmployee, int total, DateTime date, bool approved, string idTypeHourPackageReal, bool justificationByEmployee,
            int? totalManual, bool locked, bool manual, string notesByEmployee, int worstScenarioVacDays)
        {
            // The id is made before the insert so that it can be returned.
            string idHoursPackageResume = Guid.NewGuid().ToString();
            // Unlike the six-argument overload forwarded to HoursPackageRealTime, this one writes
            // the row directly, with the manual total, lock, manual flag, notes and vacation days.
            // date is stored both as a formatted string and split into day, month and year. A null
            // idTypeHourPackageReal or totalManual is stored as a database null.
            int result = ExecuteScalar(@"SET DATEFORMAT ymd INSERT INTO HoursPackageResume (idHoursPackageResume, idEmployee, total, date, [day], [month], [year], createdAt, approved, 
                idTypeHourPackageReal, justificationByEmployee, totalManual, locked, manual, notesByEmployee, worstScenarioVacDays) 
                VALUES (@idHoursPackageResume, @idEmployee, @total, @date, @day, @month, @year, @now, @approved, @idTypeHourPackageReal, @justificationByEmployee, 
                @totalManual, @locked, @manual, @notesByEmployee, @worstScenarioVacDays)",
                new SqlParameter("@idHoursPackageResume", idHoursPackageResume), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@total", total),
                new SqlParameter("@date", Parameters.DateTimeToString(date)), new SqlParameter("@day", date.Day), new SqlParameter("@month", date.Month), new SqlParameter("@year", date.Year),
                new SqlParameter("@now", Parameters.DateTimeNowToString()), new SqlParameter("@approved", approved), new SqlParameter("@idTypeHourPackageReal", (object)idTypeHourPackageReal ?? DBNull.Value),
                new SqlParameter("@justificationByEmployee", justificationByEmployee), new SqlParameter("@totalManual", (object)totalManual ?? DBNull.Value), new SqlParameter("@locked", locked),
                new SqlParameter("@manual", manual), new SqlParameter("@notesByEmployee", notesByEmployee), new SqlParameter("@worstScenarioVacDays", worstScenarioVacDays));
            // Returns the new id, or "-1" when ExecuteScalar's result is negative.
            return result >= 0 ? idHoursPackageResume : "-1";
        }

        /// <summary>
        /// Changes only total, worstScenarioVacDays and updatedAt. The result is 0 whatever
        /// ExecuteScalar returns.
        /// </summary>
        public int UpdateHoursPackageResume(string idHoursPackageResume, int total, int worstScenarioVacDays)
        {
            ExecuteScalar("UPDATE HoursPackageResume SET total = @total, worstScenarioVacDays = @worstScenarioVacDays, updatedAt = @now WHERE idHoursPackageResume = @idHoursPackageResume",
                new SqlParameter("@idHoursPackageResume", idHoursPackageResume), new SqlParameter("@total", total), new SqlParameter("@worstScenarioVacDays", worstScenarioVacDays),
                new SqlParameter("@now", Parameters.DateTimeNowToString()));
            return 0;
        }

        #endregion
    }
}
