using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Data;
using static time.track.utils.Shared;

namespace DataLayer
{
    public partial class DataLayer
    {
        /// <summary>
        /// The ids of one id or of a quoted list ('a', 'b') as parameters @name0, @name1, ... for an IN (...); "NULL" when there is none.
        /// </summary>
        private static string InParameters(string ids, string name, List<SqlParameter> parameters)
        {
            string[] values = (ids ?? "").Split(',').Select(id => id.Trim().Trim('\'').Trim()).Where(id => id != "").ToArray();
            return values.Length == 0 ? "NULL" : InParameters(values, name, parameters);
        }

        /// <summary>
        /// The values as parameters @name0, @name1, ... for an IN (...).
        /// </summary>
        private static string InParameters(IList<string> values, string name, List<SqlParameter> parameters)
        {
            for (int i = 0; i < values.Count; i++)
                parameters.Add(new SqlParameter("@" + name + i, values[i]));
            return string.Join(", ", values.Select((id, i) => "@" + name + i));
        }

        #region Alerts: employees

        /// <summary>
        /// The employee's fingerprints (empty when none is enrolled).
        /// </summary>
        public DataTable GetEmployeeFingerPrint(string idEmployee)
        {
            string sql = @"SELECT efp.* FROM EmployeesFingerPrint efp WHERE efp.deletedAt IS NULL AND efp.idEmployees = @idEmployees";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployee));
        }

        /// <summary>
        /// The employees to notify of the employee's entries and exits (their Employees rows, contacts encrypted).
        /// </summary>
        public DataTable GetEmployeesDependencies(string idEmployee)
        {
            string sql = @"SELECT e.* FROM EmployeesDependencies ed INNER JOIN Employees e ON e.idEmployees = ed.idEmployeesDependency 
                WHERE ed.deletedAt IS NULL AND e.deletedAt IS NULL AND ed.idEmployees = @idEmployees";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployee));
        }

        /// <summary>
        /// The employee's row when the proof of life is due on the day of date (empty otherwise).
        /// </summary>
        public DataTable GetEmployeesProofOfLifeApprochingDate(DateTime date, string idEmployee)
        {
            string sql = @"SET DATEFORMAT ymd SELECT e.idEmployees, e.number, e.name, e.proofOfLifeDate FROM Employees e 
                WHERE e.deletedAt IS NULL AND e.idEmployees = @idEmployees AND e.proofOfLifeDate BETWEEN @startDate AND @endDate";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(date.Date)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))));
        }

        /// <summary>
        /// The employee's contingent values (balanceDays, balanceHours) of a travel-break contingent whose period holds date.
        /// </summary>
        public DataTable GetEmployeeContingentValuesTravelBreakByDate(string idEmployee, DateTime date)
        {
            string sql = @"SET DATEFORMAT ymd SELECT ecv.*, c.name as contingentName FROM EmployeesContingentValues ecv INNER JOIN Contingent c ON c.idContingent = ecv.idContingent 
                WHERE ecv.deletedAt IS NULL AND c.deletedAt IS NULL AND c.travelBreak = 1 AND ecv.idEmployees = @idEmployees 
                AND ecv.startDate <= @date AND ecv.endDate >= @date";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@date", Parameters.DateTimeToString(date)));
        }

        /// <summary>
        /// The employee's absences on the day of date whose reason counts against a travel-break contingent.
        /// </summary>
        public DataTable GetAbsencesEmployeeContingentValuesTravelBreakByDate(string idEmployee, DateTime date)
        {
            string sql = @"SET DATEFORMAT ymd SELECT DISTINCT a.* FROM EmployeeAbsences ea 
                INNER JOIN Absences a ON a.idAbsences = ea.idAbsences 
                INNER JOIN ReasonsContingent rc ON rc.idReasons = a.reason 
                INNER JOIN Contingent c ON c.idContingent = rc.idContingent 
                WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND rc.deletedAt IS NULL AND c.deletedAt IS NULL AND c.travelBreak = 1 
                AND ea.idEmployee = @idEmployee AND a.startDate <= @endDate AND a.endDate >= @startDate";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(date.Date)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))));
        }

        /// <summary>
        /// The devices (device: the device's name) where the employee's access, own or through a group, ends on the day of date.
        /// </summary>
        public DataTable GetTimeZonesOfEmployeeForDate(string idEmployee, DateTime date)
        {
            string sql = @"SET DATEFORMAT ymd SELECT dev.idDevices, dev.name as device, tz.endDate FROM TimeZonesEmployeesSchedules tz INNER JOIN Devices dev ON dev.idDevices = tz.idDevices 
                WHERE tz.deletedAt IS NULL AND dev.deletedAt IS NULL AND tz.idEmployees = @idEmployees AND tz.endDate BETWEEN @startDate AND @endDate 
                UNION 
                SELECT dev.idDevices, dev.name as device, tz.endDate FROM TimeZonesGroupsSchedules tz INNER JOIN GroupsEmployees ge ON ge.idGroups = tz.idGroups 
                INNER JOIN Devices dev ON dev.idDevices = tz.idDevices 
                WHERE tz.deletedAt IS NULL AND ge.deletedAt IS NULL AND dev.deletedAt IS NULL AND ge.idEmployees = @idEmployees AND tz.endDate BETWEEN @startDate AND @endDate";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(date.Date)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))));
        }

        #endregion

        #region Alerts: movements

        /// <summary>
        /// Movements without work code of the employees (one id or a quoted list 'a', 'b') in the interval, approved or not,
        /// ordered by date; idEmployees is the employee. withAccessMoviments false keeps only the time movements.
        /// </summary>
        public DataTable GetEmployeesMovimentsWithoutWorkCodeFrominterval(string idEmployees, DateTime startDate, DateTime endDate, bool withAccessMoviments)
        {
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)), new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)),
                new SqlParameter("@withAccessMoviments", withAccessMoviments)
            };
            string sql = @"SET DATEFORMAT ymd SELECT m.*, m.idEmployee as idEmployees FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee IN (" + InParameters(idEmployees, "idEmployee", parameters) + @") AND m.date BETWEEN @startDate AND @endDate 
                AND " + SQL_WithoutWorkCode + @" AND (@withAccessMoviments = 1 OR m.isTimeMoviment = 1) ORDER BY m.date";
            return GetFromDBDataTable(sql, 0, parameters.ToArray());
        }

        /// <summary>
        /// Access movements of the employees (one id or a quoted list 'a', 'b') in the interval, ordered by date, with the
        /// employee's number, name and department (depName), the device's name (deviceName) and the door the clock logged (doorID).
        /// </summary>
        public DataTable GetAccessMovimentsFrominterval(string idEmployees, DateTime startDate, DateTime endDate)
        {
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)), new SqlParameter("@endDate", Parameters.DateTimeToString(endDate))
            };
            string sql = @"SET DATEFORMAT ymd SELECT m.idMoviments, m.idEmployee as idEmployees, m.date, m.movimentType, m.device, e.number, e.name, d.name as depName, dev.name as deviceName, 
                (SELECT TOP 1 mfd.doorID FROM MovimentsFromDevice mfd WHERE mfd.deletedAt IS NULL AND mfd.idDevices = m.device AND mfd.dwDate = m.date AND mfd.dwEnrollNumber = e.number) as doorID 
                FROM Moviments m INNER JOIN Employees e ON e.idEmployees = m.idEmployee 
                LEFT JOIN Department d ON d.idDepartment = e.idDepartment 
                LEFT JOIN Devices dev ON dev.idDevices = m.device 
                WHERE m.deletedAt IS NULL AND m.isAccessMoviment = 1 AND m.idEmployee IN (" + InParameters(idEmployees, "idEmployee", parameters) + @") 
                AND m.date BETWEEN @startDate AND @endDate ORDER BY m.date";
            return GetFromDBDataTable(sql, 0, parameters.ToArray());
        }

        /// <summary>
        /// Employees' accesses a clock denied after startDate up to endDate (idEmployee, device, deviceName, doorID, date).
        /// </summary>
        public DataTable GetMovimentsDenied(DateTime startDate, DateTime endDate)
        {
            string sql = @"SET DATEFORMAT ymd SELECT md.idEmployee, md.device, dev.name as deviceName, md.doorID, md.date FROM MovimentsDenied md 
                LEFT JOIN Devices dev ON dev.idDevices = md.device 
                WHERE md.deletedAt IS NULL AND md.idEmployee IS NOT NULL AND md.date > @startDate AND md.date <= @endDate ORDER BY md.date";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)), new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        /// <summary>
        /// Visitors' accesses a clock denied after startDate up to endDate (idVisitors, device, deviceName, doorID, date).
        /// </summary>
        public DataTable GetMovimentsVisitorsDenied(DateTime startDate, DateTime endDate)
        {
            string sql = @"SET DATEFORMAT ymd SELECT md.idVisitors, md.device, dev.name as deviceName, md.doorID, md.date FROM MovimentsDenied md 
                LEFT JOIN Devices dev ON dev.idDevices = md.device 
                WHERE md.deletedAt IS NULL AND md.idVisitors IS NOT NULL AND md.date > @startDate AND md.date <= @endDate ORDER BY md.date";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)), new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        /// <summary>
        /// Temperatures taken after startDate up to endDate with that abnormal state (1: out of range); device is the device's name.
        /// </summary>
        public DataTable GetTemperatureRecord(int abnormal, DateTime startDate, DateTime endDate)
        {
            string sql = @"SET DATEFORMAT ymd SELECT tr.idTemperatureRecord, tr.idEmployees, tr.idDevices, dev.name as device, tr.temperature, tr.date FROM TemperatureRecord tr 
                LEFT JOIN Devices dev ON dev.idDevices = tr.idDevices 
                WHERE tr.deletedAt IS NULL AND tr.abnormal = @abnormal AND tr.date > @startDate AND tr.date <= @endDate ORDER BY tr.date";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@abnormal", abnormal), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        #endregion

        #region Alerts: devices and access zones

        /// <summary>
        /// The name (doorName) of the door of an InBio controller.
        /// </summary>
        public DataTable GetInbioDoorName(string idDevice, int door)
        {
            string sql = @"SELECT ibd.doorName FROM InBioDoors ibd WHERE ibd.deletedAt IS NULL AND ibd.idDevices = @idDevices AND ibd.door = @door";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idDevices", idDevice), new SqlParameter("@door", door));
        }

        /// <summary>
        /// Stamps the device's last "device not communicating" e-mail with now.
        /// </summary>
        public int UpdateLastEmailSend(string idDevice)
        {
            string sql = @"SET DATEFORMAT ymd UPDATE Devices SET lastEmailSend = @now, updatedAt = @now WHERE idDevices = @idDevices";
            return ExecuteScalar(sql, new SqlParameter("@now", Parameters.DateTimeNowToString()), new SqlParameter("@idDevices", idDevice));
        }

        public DataTable GetAllAcessZones()
        {
            return GetFromDBDataTable("SELECT az.* FROM AccessZones az WHERE az.deletedAt IS NULL ORDER BY az.name");
        }

        /// <summary>
        /// The devices (idDevices, name) of the access zone.
        /// </summary>
        public DataTable GetAllAccessZonesDevices(string idAccessZones)
        {
            string sql = @"SELECT azd.idDevices, dev.name FROM AccessZonesDevices azd INNER JOIN Devices dev ON dev.idDevices = azd.idDevices 
                WHERE azd.deletedAt IS NULL AND dev.deletedAt IS NULL AND azd.idAccessZones = @idAccessZones";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idAccessZones", idAccessZones));
        }

        /// <summary>
        /// The last people count (entryValue, exitValue) of each of the devices (a quoted list 'a', 'b').
        /// </summary>
        public DataTable GetLastCountPeopleRegisterByDevices(string idDevices)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string sql = @"SELECT cpr.* FROM CountPeopleRegister cpr 
                WHERE cpr.deletedAt IS NULL AND cpr.idDevices IN (" + InParameters(idDevices, "idDevices", parameters) + @") 
                AND cpr.date = (SELECT MAX(cpr2.date) FROM CountPeopleRegister cpr2 WHERE cpr2.deletedAt IS NULL AND cpr2.idDevices = cpr.idDevices)";
            return GetFromDBDataTable(sql, 0, parameters.ToArray());
        }

        #endregion

        #region Alerts: visitors

        public DataTable getVisitor(string idVisitors)
        {
            string sql = @"SELECT v.* FROM Visitors v WHERE v.deletedAt IS NULL AND v.idVisitors = @idVisitors";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idVisitors", idVisitors));
        }

        /// <summary>
        /// The visitor's movements in the interval, ordered by date.
        /// </summary>
        public DataTable getVisitorMoviments(string idVisitors, DateTime startDate, DateTime endDate)
        {
            string sql = @"SET DATEFORMAT ymd SELECT vm.* FROM VisitorsMoviments vm 
                WHERE vm.deletedAt IS NULL AND vm.idVisitors = @idVisitors AND vm.date BETWEEN @startDate AND @endDate ORDER BY vm.date";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idVisitors", idVisitors), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        #endregion
    }
}
