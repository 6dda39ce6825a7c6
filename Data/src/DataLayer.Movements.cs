/*
 * Builds parameterized SQL Server reads and updates for movements, exceptions, devices and zones,
 * task management, tracking requests and employees, and runs them through GetFromDBDataTable and
 * ExecuteScalar. Every read except GetMovimentInDB leaves out soft-deleted rows of its main table.
 * Dates go over as strings from Parameters.DateTimeToString, so the statements that use them start
 * with SET DATEFORMAT ymd to have SQL Server read them in year-month-day order. Inserts make their
 * own Guid ids, and the methods that return an id give "-1" when ExecuteScalar returns a negative
 * value. SQL_WithoutWorkCode is the shared test that splits attendance movements from work-code
 * movements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Data;
using static time.track.utils.Shared;

namespace DataLayer
{
    public partial class DataLayer
    {
        // Work codes that mean "no work code" (the same list the logic tests before taking a code as a reason or a task).
        private const string SQL_WithoutWorkCode = "ISNULL(m.workCode, '') IN ('', '-1', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '10')";

        #region Moviments

        /// <summary>
        /// Adds a movement and returns its id ("-1" on error). The defaults are the values of an automatic movement.
        /// </summary>
        public string addMoviment(DateTime date, string idEmployee, string movimentType, string idDevice, string photo, string idUser, string comments, string workCode,
            string latitude, string longitude, bool approved = true, bool isTimeMoviment = true, bool isAccessMoviment = false, bool trated = true, int insertType = 0,
            bool manualyClassified = true, string justification = "")
        {
            // The id is made here rather than by the database, so it can be returned to the caller
            // once the insert succeeds.
            string idMoviments = Guid.NewGuid().ToString();
            // aprovmentLevel is always written as 0. Together with approved = 0, that is what
            // GetLastEmployeeMovimentsFromintervalToApproveAdmin selects, so a movement inserted
            // with approved false lands in that waiting list.
            string sql = @"SET DATEFORMAT ymd INSERT INTO Moviments (idMoviments, idEmployee, date, movimentType, device, photo, idUser, comments, workCode, latitude, longitude, 
                approved, isTimeMoviment, isAccessMoviment, trated, insertType, manualyClassified, justification, aprovmentLevel, createdAt) 
                VALUES (@idMoviments, @idEmployee, @date, @movimentType, @device, @photo, @idUser, @comments, @workCode, @latitude, @longitude, 
                @approved, @isTimeMoviment, @isAccessMoviment, @trated, @insertType, @manualyClassified, @justification, 0, @createdAt)";

            // Optional text arguments that are null are sent as empty strings, because a
            // SqlParameter whose value is null is not sent and the insert would fail. idEmployee,
            // movimentType and idDevice get no such replacement. A result below zero counts as
            // failure.
            if (ExecuteScalar(sql, new SqlParameter("@idMoviments", idMoviments), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Parameters.DateTimeToString(date)),
                new SqlParameter("@movimentType", movimentType), new SqlParameter("@device", idDevice), new SqlParameter("@photo", photo ?? ""), new SqlParameter("@idUser", idUser ?? ""),
                new SqlParameter("@comments", comments ?? ""), new SqlParameter("@workCode", workCode ?? ""), new SqlParameter("@latitude", latitude ?? ""), new SqlParameter("@longitude", longitude ?? ""),
                new SqlParameter("@approved", approved), new SqlParameter("@isTimeMoviment", isTimeMoviment), new SqlParameter("@isAccessMoviment", isAccessMoviment),
                new SqlParameter("@trated", trated), new SqlParameter("@insertType", insertType), new SqlParameter("@manualyClassified", manualyClassified),
                new SqlParameter("@justification", justification ?? ""), new SqlParameter("@createdAt", Parameters.DateTimeNowToString())) < 0)
            {
                Log.Error("Error adding moviment of employee (" + idEmployee + ")!");
                return "-1";
            }

            return idMoviments;
        }

        /// <summary>
        /// Approved movements of the employee in the interval, ordered by date. withAccessMoviments false keeps only the time (attendance) movements.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsFrominterval(string idEmployee, DateTime startDate, DateTime endDate, bool withAccessMoviments)
        {
            // When withAccessMoviments is true, the last test holds for every row. When it is
            // false, only rows with isTimeMoviment = 1 pass, so access-only movements are dropped.
            // BETWEEN includes both ends of the interval.
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date BETWEEN @startDate AND @endDate AND m.approved = 1 
                AND (@withAccessMoviments = 1 OR m.isTimeMoviment = 1) ORDER BY m.date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)), new SqlParameter("@withAccessMoviments", withAccessMoviments));
        }

        /// <summary>
        /// Movements of the employee in the interval, approved or not, other than the one at date, ordered by date.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsFromintervalAll(string idEmployee, DateTime startDate, DateTime endDate, bool withAccessMoviments, DateTime date)
        {
            // There is no approved filter here. m.date <> @date leaves out any row at exactly that
            // moment, so passing a movement's own date returns only the employee's other movements
            // in the interval.
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date BETWEEN @startDate AND @endDate AND m.date <> @date 
                AND (@withAccessMoviments = 1 OR m.isTimeMoviment = 1) ORDER BY m.date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)), new SqlParameter("@date", Parameters.DateTimeToString(date)),
                new SqlParameter("@withAccessMoviments", withAccessMoviments));
        }

        /// <summary>
        /// Movements of the employee in the interval still waiting for an approval (not approved, no approval level yet).
        /// filter: the only caller passes an empty string, it is not used.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsFromintervalToApproveAdmin(string idEmployee, DateTime startDate, DateTime endDate, string filter)
        {
            // approved = 0 together with aprovmentLevel = 0 picks movements no approval step has
            // acted on. withAccessMoviments is not a parameter here, so access and time movements
            // are both returned.
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date BETWEEN @startDate AND @endDate AND m.approved = 0 AND m.aprovmentLevel = 0 
                ORDER BY m.date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        /// <summary>
        /// Approved movements without work code (attendance movements) of the employee in the interval, ordered by date.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(string idEmployee, DateTime startDate, DateTime endDate, bool withAccessMoviments)
        {
            // SQL_WithoutWorkCode turns a null workCode into '' and compares it as text against
            // the listed codes. A null, empty, '-1' or '0' to '10' code counts as no work code,
            // while '01' or ' 5' counts as a work code.
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date BETWEEN @startDate AND @endDate AND m.approved = 1 AND " + SQL_WithoutWorkCode + @" 
                AND (@withAccessMoviments = 1 OR m.isTimeMoviment = 1) ORDER BY m.date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)), new SqlParameter("@withAccessMoviments", withAccessMoviments));
        }

        /// <summary>
        /// Movements without work code of the employee in the interval, approved or not, ordered by date.
        /// </summary>
        public DataTable GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(string idEmployee, DateTime startDate, DateTime endDate, bool withAccessMoviments)
        {
            // These are the same filters as GetLastEmployeeMovimentsWithoutWorkCodeFrominterval
            // without m.approved = 1, so movements with approved = 0 are returned too.
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date BETWEEN @startDate AND @endDate AND " + SQL_WithoutWorkCode + @" 
                AND (@withAccessMoviments = 1 OR m.isTimeMoviment = 1) ORDER BY m.date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)), new SqlParameter("@withAccessMoviments", withAccessMoviments));
        }

        /// <summary>
        /// Movements with a work code (tasks, reasons) of the employee in the interval, ordered by date.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsWorkCodeFrominterval(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // NOT (...) selects the complement of SQL_WithoutWorkCode. Because the constant wraps
            // workCode in ISNULL, a null code never makes the test unknown, so each row matches
            // exactly one of the two filters. Approval and isTimeMoviment are not checked here.
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date BETWEEN @startDate AND @endDate AND NOT (" + SQL_WithoutWorkCode + @") 
                ORDER BY m.date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        /// <summary>
        /// Movements of the employee on the day of date, last first.
        /// </summary>
        public DataTable GetLastMovimentFromDate(string idEmployee, DateTime date)
        {
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date BETWEEN @startDate AND @endDate ORDER BY m.date DESC";

            // The day runs from date.Date to one second before the next midnight. For a date at
            // 14:30 the bounds are 00:00:00 and 23:59:59 of that day, and BETWEEN includes both.
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(date.Date)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))));
        }

        /// <summary>
        /// Movements of one type of the employee on the day of date, last first.
        /// </summary>
        public DataTable GetLastMovimentFromDateFiltredByMovimentType(string idEmployee, DateTime date, string movimentType)
        {
            // This uses the same day bounds as GetLastMovimentFromDate, and movimentType must
            // match as an exact string.
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.movimentType = @movimentType AND m.date BETWEEN @startDate AND @endDate ORDER BY m.date DESC";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@movimentType", movimentType),
                new SqlParameter("@startDate", Parameters.DateTimeToString(date.Date)), new SqlParameter("@endDate", Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))));
        }

        /// <summary>
        /// The last number movements of the employee up to date, last first.
        /// </summary>
        public DataTable GetLastMovimentFromDateTime(int number, string idEmployee, DateTime date)
        {
            // number is formatted into the text as TOP {0}. Being an int, it adds only digits and
            // a sign. 0 gives an empty table, and m.date <= @date includes a movement at exactly
            // date.
            string sql = string.Format(@"SET DATEFORMAT ymd SELECT TOP {0} m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date <= @date ORDER BY m.date DESC", number);

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Parameters.DateTimeToString(date)));
        }

        /// <summary>
        /// The last number movements with a work code (exterior work / tasks) of the employee up to date, last first.
        /// </summary>
        public DataTable GetLastMovimentFromDateTimeExteriorWork(int number, string idEmployee, DateTime date)
        {
            // The constant is concatenated before string.Format runs. This works because
            // SQL_WithoutWorkCode contains no braces; any { or } added to it would be read as a
            // format item.
            string sql = string.Format(@"SET DATEFORMAT ymd SELECT TOP {0} m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date <= @date AND NOT (" + SQL_WithoutWorkCode + ") ORDER BY m.date DESC", number);

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Parameters.DateTimeToString(date)));
        }

        /// <summary>
        /// The next number movements of the employee after date, first first.
        /// </summary>
        public DataTable GetNextMovimentFromDateTime(int number, string idEmployee, DateTime date)
        {
            // m.date > @date is strict, while GetLastMovimentFromDateTime uses <=, so calling both
            // with the same date puts no row in both results. Ascending order makes row 0 the
            // nearest movement after date.
            string sql = string.Format(@"SET DATEFORMAT ymd SELECT TOP {0} m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date > @date ORDER BY m.date", number);

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Parameters.DateTimeToString(date)));
        }

        /// <summary>
        /// The employee's movement at date.
        /// </summary>
        public DataTable GetMoviment(string idEmployee, DateTime date)
        {
            // Matching is by equality on date, so a DateTime that differs in any stored part finds
            // nothing. Nothing in the query limits the result to one row.
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m WHERE m.deletedAt IS NULL AND m.idEmployee = @idEmployee AND m.date = @date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Parameters.DateTimeToString(date)));
        }

        /// <summary>
        /// The employee's movement at date, deleted ones included.
        /// </summary>
        public DataTable GetMovimentInDB(string idEmployee, DateTime date)
        {
            // Without the deletedAt filter, a row soft-deleted earlier at the same moment is
            // returned too; its deletedAt column tells the two apart.
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m WHERE m.idEmployee = @idEmployee AND m.date = @date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Parameters.DateTimeToString(date)));
        }

        /// <summary>
        /// The employee's movement log at date.
        /// </summary>
        public DataTable GetMovimentLog(string idEmployee, DateTime date)
        {
            // This reads MovimentsLogs, not Moviments, with the same exact-date match as
            // GetMoviment.
            string sql = @"SET DATEFORMAT ymd SELECT ml.* FROM MovimentsLogs ml WHERE ml.deletedAt IS NULL AND ml.idEmployee = @idEmployee AND ml.date = @date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Parameters.DateTimeToString(date)));
        }

        /// <summary>
        /// Movements of the employees in the interval, with the employee's number and name, ordered by date.
        /// </summary>
        public DataTable GetMovimentsFromIntervalByEmp(List<string> employees, DateTime startDate, DateTime endDate)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The text InParameters returns goes inside IN (...). The same list, with the two
            // dates appended after it, is sent with the query, so the names it produces must not
            // clash with @startDate or @endDate.
            string names = InParameters(employees, "idEmployees", parameters);
            parameters.Add(new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)));
            parameters.Add(new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));

            // The comma join acts as an inner join, so a movement with no matching employee row is
            // dropped. Employees is not tested for deletedAt, so movements of a soft-deleted
            // employee still come with that employee's number and name.
            string sql = @"SET DATEFORMAT ymd SELECT m.*, e.idEmployees, e.number, e.name FROM Moviments m, Employees e 
                WHERE m.deletedAt IS NULL AND m.idEmployee = e.idEmployees AND m.idEmployee IN (" + names + @") 
                AND m.date BETWEEN @startDate AND @endDate ORDER BY m.date";

            return GetFromDBDataTable(sql, 0, parameters.ToArray());
        }

        /// <summary>
        /// Only approved and updatedAt change, and aprovmentLevel stays as it was. The WHERE tests
        /// only the id, so a soft-deleted row is updated as well.
        /// </summary>
        public void updateMovimentApproved(string idMoviments, bool approved)
        {
            string sql = @"SET DATEFORMAT ymd UPDATE [Moviments] SET approved = @approved, updatedAt = @updatedAt WHERE idMoviments = @idMoviments";
            ExecuteScalar(sql, new SqlParameter("@approved", approved), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()), new SqlParameter("@idMoviments", idMoviments));
        }

        /// <summary>
        /// The three classification fields and the type are written in one statement, so this call
        /// never leaves them partly updated.
        /// </summary>
        public void updateMovimentInsertType(string idMoviments, int insertType, bool isTimeMoviment, bool isAccessMoviment, string movimentType)
        {
            string sql = @"SET DATEFORMAT ymd UPDATE [Moviments] SET insertType = @insertType, isTimeMoviment = @isTimeMoviment, isAccessMoviment = @isAccessMoviment, 
                movimentType = @movimentType, updatedAt = @updatedAt WHERE idMoviments = @idMoviments";
            ExecuteScalar(sql, new SqlParameter("@insertType", insertType), new SqlParameter("@isTimeMoviment", isTimeMoviment), new SqlParameter("@isAccessMoviment", isAccessMoviment),
                new SqlParameter("@movimentType", movimentType), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()), new SqlParameter("@idMoviments", idMoviments));
        }

        /// <summary>
        /// Only the type changes. isTimeMoviment and isAccessMoviment stay as they were, unlike in
        /// updateMovimentInsertType.
        /// </summary>
        public void updateMovimentType(string idMoviments, string movimentType)
        {
            string sql = @"SET DATEFORMAT ymd UPDATE [Moviments] SET movimentType = @movimentType, updatedAt = @updatedAt WHERE idMoviments = @idMoviments";
            ExecuteScalar(sql, new SqlParameter("@movimentType", movimentType), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()), new SqlParameter("@idMoviments", idMoviments));
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// New exceptions start with ignored = 0, the state setExceptionsIgnored looks for. Only
        /// description is replaced by an empty string when null.
        /// </summary>
        public void addException(DateTime date, string idEmployee, string idMoviments, string idExceptionsType, int state, string description)
        {
            string sql = @"SET DATEFORMAT ymd INSERT INTO Exceptions (idExceptions, idEmployee, date, idMoviments, idExceptionsType, state, description, ignored, createdAt) 
                VALUES (@idExceptions, @idEmployee, @date, @idMoviments, @idExceptionsType, @state, @description, 0, @createdAt)";
            ExecuteScalar(sql, new SqlParameter("@idExceptions", Guid.NewGuid().ToString()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Parameters.DateTimeToString(date)),
                new SqlParameter("@idMoviments", idMoviments), new SqlParameter("@idExceptionsType", idExceptionsType), new SqlParameter("@state", state),
                new SqlParameter("@description", description ?? ""), new SqlParameter("@createdAt", Parameters.DateTimeNowToString()));
        }

        /// <summary>
        /// Marks the employee's exceptions of the day of date as ignored (the recalculation adds again the ones that remain).
        /// </summary>
        public void setExceptionsIgnored(string idEmployee, DateTime date)
        {
            // Only rows still at ignored = 0 are touched, so exceptions ignored earlier keep their
            // updatedAt. The bounds are the same 00:00:00 to 23:59:59 day range used by
            // GetLastMovimentFromDate.
            string sql = @"SET DATEFORMAT ymd UPDATE [Exceptions] SET ignored = 1, updatedAt = @updatedAt 
                WHERE deletedAt IS NULL AND ignored = 0 AND idEmployee = @idEmployee AND date BETWEEN @startDate AND @endDate";
            ExecuteScalar(sql, new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@startDate", Parameters.DateTimeToString(date.Date)), new SqlParameter("@endDate", Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))));
        }

        #endregion

        #region Devices and zones

        /// <summary>
        /// ipAddress is compared as an exact string. Several non-deleted devices with the same
        /// address would all be returned.
        /// </summary>
        public DataTable GetDeviceByIp(string ip)
        {
            string sql = @"SELECT d.* FROM Devices d WHERE d.deletedAt IS NULL AND d.ipAddress = @ipAddress";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@ipAddress", ip));
        }

        public DataTable getDevicesById(string idDevices)
        {
            string sql = @"SELECT d.* FROM Devices d WHERE d.deletedAt IS NULL AND d.idDevices = @idDevices";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idDevices", idDevices));
        }

        /// <summary>
        /// Date and device location of the employee's movements in the interval, ordered by date.
        /// </summary>
        public DataTable GetDeviceMovementsLocation(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // The comma join keeps only movements whose device column matches a Devices row, so
            // movements with no device are left out. Devices is not tested for deletedAt, so a
            // removed device's location still appears.
            string sql = @"SET DATEFORMAT ymd SELECT m.idMoviments, m.date, d.idDevices, d.location FROM Moviments m, Devices d 
                WHERE m.deletedAt IS NULL AND m.device = d.idDevices AND m.idEmployee = @idEmployee AND m.date BETWEEN @startDate AND @endDate ORDER BY m.date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        /// <summary>
        /// The zone's polygons, one row per coordinate in point order.
        /// </summary>
        public DataTable GetPolygons(string idZones)
        {
            // The inner join drops polygons that have no coordinate rows. Ordering by idPolygons
            // and then pointOrder keeps each polygon's points together and in sequence, so a
            // reader can start a new polygon whenever idPolygons changes.
            string sql = @"SELECT p.idPolygons, p.idZones, p.type, p.radius, pc.coordinates FROM Polygons p, PolygonsCoordinates pc 
                WHERE p.deletedAt IS NULL AND pc.deletedAt IS NULL AND pc.idPolygons = p.idPolygons AND p.idZones = @idZones ORDER BY p.idPolygons, pc.pointOrder";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idZones", idZones));
        }

        /// <summary>
        /// All zones, or only the one with idZones when it is not empty.
        /// </summary>
        public DataTable GetZones(string idZones)
        {
            // A null idZones is sent as '', and '' makes the first test true for every zone. Any
            // other value matches only its own zone.
            string sql = @"SELECT z.* FROM Zones z WHERE z.deletedAt IS NULL AND (@idZones = '' OR z.idZones = @idZones) ORDER BY z.name";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idZones", idZones ?? ""));
        }

        #endregion

        #region Task management

        /// <summary>
        /// Adds the task when idTaskManagement is "-1", else updates it; returns the task's id ("-1" on error).
        /// Of the arguments only code, name, barcodeNumber, idCostCenter and the production index are stored.
        /// </summary>
        public string AddOrUpdateTaskManagement(string idTaskManagement, string code, string name, string idTaskManagementType, int state, string barcodeNumber,
            string description, string notes, string idFather, int quantity, int quantityDone, int taskManagementIndexType, double taskManagementIndexValue,
            string idCostCenter, string externalCode, string client, DateTime date, string address, string contact, object extraData, string field1, string field2,
            string field3, string field4, string field5, string field6, string field7, string field8, string field9, string field10, bool closed)
        {
            string sql;
            // The sentinel "-1" picks the insert. Any other id picks the update, which changes no
            // row if no task has that id.
            if (idTaskManagement == "-1")
            {
                // The new id replaces the argument, so the one parameter list below serves both
                // statements and the new id is the value returned.
                idTaskManagement = Guid.NewGuid().ToString();
                sql = @"SET DATEFORMAT ymd INSERT INTO TaskManagement (idTaskManagement, code, name, barcodeNumber, idCostCenter, taskManagementIndexType, taskManagementIndexValue, createdAt) 
                    VALUES (@idTaskManagement, @code, @name, @barcodeNumber, @idCostCenter, @taskManagementIndexType, @taskManagementIndexValue, @now)";
            }
            else
            {
                // The update does not test deletedAt, so a soft-deleted task with this id is
                // updated too.
                sql = @"SET DATEFORMAT ymd UPDATE [TaskManagement] SET code = @code, name = @name, barcodeNumber = @barcodeNumber, idCostCenter = @idCostCenter, 
                    taskManagementIndexType = @taskManagementIndexType, taskManagementIndexValue = @taskManagementIndexValue, updatedAt = @now WHERE idTaskManagement = @idTaskManagement";
            }

            // barcodeNumber and idCostCenter are sent as '' when null, while code and name are
            // sent as given. A result below zero is logged and reported as "-1".
            if (ExecuteScalar(sql, new SqlParameter("@idTaskManagement", idTaskManagement), new SqlParameter("@code", code), new SqlParameter("@name", name),
                new SqlParameter("@barcodeNumber", barcodeNumber ?? ""), new SqlParameter("@idCostCenter", idCostCenter ?? ""), new SqlParameter("@taskManagementIndexType", taskManagementIndexType),
                new SqlParameter("@taskManagementIndexValue", taskManagementIndexValue), new SqlParameter("@now", Parameters.DateTimeNowToString())) < 0)
            {
                Log.Error("Error adding or updating task management (" + code + ")!");
                return "-1";
            }

            return idTaskManagement;
        }

        /// <summary>
        /// Task movements read from the devices (card and task numbers), ordered by date; onlyNotTrated 1 keeps the ones not processed yet (status 0),
        /// a cardNumber that is not empty keeps that card's.
        /// </summary>
        public DataTable GetTaskMoviments(int onlyNotTrated, string cardNumber)
        {
            // When onlyNotTrated is anything but 1, the status test is skipped and every status
            // comes back; 1 keeps only status 0. A null cardNumber is sent as '' and then matches
            // every card.
            string sql = @"SET DATEFORMAT ymd SELECT tmm.* FROM TaskManagementMoviments tmm 
                WHERE tmm.deletedAt IS NULL AND (@onlyNotTrated <> 1 OR tmm.status = 0) AND (@cardNumber = '' OR tmm.cardNumber = @cardNumber) ORDER BY tmm.date";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@onlyNotTrated", onlyNotTrated), new SqlParameter("@cardNumber", cardNumber ?? ""));
        }

        /// <summary>
        /// The barcode must match exactly, and nothing in the query limits the result to one task.
        /// </summary>
        public DataTable getTaskManagementByBarcodeNumber(string barcodeNumber)
        {
            string sql = @"SELECT tm.* FROM TaskManagement tm WHERE tm.deletedAt IS NULL AND tm.barcodeNumber = @barcodeNumber";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@barcodeNumber", barcodeNumber));
        }

        public DataTable getTaskManagementByCode(string code)
        {
            string sql = @"SELECT tm.* FROM TaskManagement tm WHERE tm.deletedAt IS NULL AND tm.code = @code";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@code", code));
        }

        public DataTable getTaskManagementById(string idTaskManagement)
        {
            string sql = @"SELECT tm.* FROM TaskManagement tm WHERE tm.deletedAt IS NULL AND tm.idTaskManagement = @idTaskManagement";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idTaskManagement", idTaskManagement));
        }

        /// <summary>
        /// The employee's production rows (date, average) in the interval, ordered by date.
        /// </summary>
        public DataTable getTaskManagementProductionByDateAndIdEmployees(DateTime startDate, DateTime endDate, string idEmployees)
        {
            // Only date and average are selected, and both ends of the interval are included.
            string sql = @"SET DATEFORMAT ymd SELECT tmp.date, tmp.average FROM TaskManagementProduction tmp 
                WHERE tmp.deletedAt IS NULL AND tmp.idEmployees = @idEmployees AND tmp.date BETWEEN @startDate AND @endDate ORDER BY tmp.date";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        /// <summary>
        /// Ends at endDate the employee's running employee/machine task entry.
        /// </summary>
        public void UpdateTaskManagementEmployeesOrMachinesMovementsDone(string idTaskManagementEmployeesOrMachinesMovements, string idEmployees, DateTime endDate)
        {
            // The row must match both the entry id and idEmployees, so a pair that does not match
            // changes nothing. Soft-deleted entries are not excluded.
            string sql = @"SET DATEFORMAT ymd UPDATE [TaskManagementEmployeesOrMachinesMovements] SET endDate = @endDate, updatedAt = @updatedAt 
                WHERE idTaskManagementEmployeesOrMachinesMovements = @idTaskManagementEmployeesOrMachinesMovements AND idEmployees = @idEmployees";
            ExecuteScalar(sql, new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()),
                new SqlParameter("@idTaskManagementEmployeesOrMachinesMovements", idTaskManagementEmployeesOrMachinesMovements), new SqlParameter("@idEmployees", idEmployees));
        }

        /// <summary>
        /// Sets the status of a task movement (1 processed, 2 card of no employee).
        /// </summary>
        public void UpdateTaskManagementMoviments(string idTaskManagementMoviments, int status)
        {
            // Once status is set to anything but 0, GetTaskMoviments with onlyNotTrated 1 no
            // longer returns the movement.
            string sql = @"SET DATEFORMAT ymd UPDATE [TaskManagementMoviments] SET status = @status, updatedAt = @updatedAt WHERE idTaskManagementMoviments = @idTaskManagementMoviments";
            ExecuteScalar(sql, new SqlParameter("@status", status), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()),
                new SqlParameter("@idTaskManagementMoviments", idTaskManagementMoviments));
        }

        /// <summary>
        /// The employee's employee/machine task entries still running (no end date).
        /// </summary>
        public DataTable GetEmployeesOrMachinesRunningByEmployeeToClose(string idEmployees)
        {
            // A null endDate marks an entry as running.
            // UpdateTaskManagementEmployeesOrMachinesMovementsDone fills endDate, which takes the
            // entry out of this result.
            string sql = @"SELECT t.* FROM TaskManagementEmployeesOrMachinesMovements t WHERE t.deletedAt IS NULL AND t.endDate IS NULL AND t.idEmployees = @idEmployees";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployees));
        }

        #endregion

        #region Tracking requests

        /// <summary>
        /// Adds the tracking of a request (type, idGeneral) made by idEmployeesWhoMadeTheRequest for idEmployee; returns its id ("-1" on error).
        /// </summary>
        public string addTrackingRequests(string type, string idGeneral, string idEmployee, DateTime date, string idEmployeesWhoMadeTheRequest)
        {
            // The id is created before the insert so it can be returned on success.
            string idTrackingRequests = Guid.NewGuid().ToString();
            string sql = @"SET DATEFORMAT ymd INSERT INTO TrackingRequests (idTrackingRequests, type, idGeneral, idEmployeesRequest, date, idEmployeesWhoMadeTheRequest, createdAt) 
                VALUES (@idTrackingRequests, @type, @idGeneral, @idEmployeesRequest, @date, @idEmployeesWhoMadeTheRequest, @createdAt)";

            // idEmployee is stored in the idEmployeesRequest column, and
            // idEmployeesWhoMadeTheRequest in its own column, so the two can hold different
            // employees.
            if (ExecuteScalar(sql, new SqlParameter("@idTrackingRequests", idTrackingRequests), new SqlParameter("@type", type), new SqlParameter("@idGeneral", idGeneral),
                new SqlParameter("@idEmployeesRequest", idEmployee), new SqlParameter("@date", Parameters.DateTimeToString(date)),
                new SqlParameter("@idEmployeesWhoMadeTheRequest", idEmployeesWhoMadeTheRequest), new SqlParameter("@createdAt", Parameters.DateTimeNowToString())) < 0)
            {
                Log.Error("Error adding tracking request (" + idGeneral + ")!");
                return "-1";
            }

            return idTrackingRequests;
        }

        public DataTable getTrackingRequestsByIdGeneral(string idGeneral)
        {
            // Several tracking rows can share one idGeneral; all non-deleted ones are returned, in
            // no set order.
            string sql = @"SELECT tr.* FROM TrackingRequests tr WHERE tr.deletedAt IS NULL AND tr.idGeneral = @idGeneral";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idGeneral", idGeneral));
        }

        /// <summary>
        /// approved is "true"/"false"; idEmployeesApprovedRejected is the ';' list of the employees who approved.
        /// </summary>
        public void updateTrackingRequestsApproved(string idTrackingRequests, string approved, string idEmployeesApprovedRejected, DateTime date)
        {
            // dateApprovedRejected takes the date argument while updatedAt takes the current time,
            // so the two can differ.
            string sql = @"SET DATEFORMAT ymd UPDATE [TrackingRequests] SET approved = @approved, idEmployeesApprovedRejected = @idEmployeesApprovedRejected, 
                dateApprovedRejected = @date, updatedAt = @updatedAt WHERE idTrackingRequests = @idTrackingRequests";
            // Convert.ToBoolean accepts "true" or "false" in any letter case, with surrounding
            // spaces allowed, and returns false for null. Any other text throws FormatException
            // before the statement runs.
            ExecuteScalar(sql, new SqlParameter("@approved", Convert.ToBoolean(approved)), new SqlParameter("@idEmployeesApprovedRejected", idEmployeesApprovedRejected),
                new SqlParameter("@date", Parameters.DateTimeToString(date)), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()),
                new SqlParameter("@idTrackingRequests", idTrackingRequests));
        }

        /// <summary>
        /// deleted is "true"/"false"; idEmployeesDeleted is the ';' list of the employees who deleted.
        /// </summary>
        public void updateTrackingRequestsDeleted(string idTrackingRequests, string deleted, string idEmployeesDeleted, DateTime date)
        {
            // This sets the deleted column only and leaves deletedAt untouched, so the row still
            // appears in reads such as getTrackingRequestsByIdGeneral. deleted is parsed the same
            // way as approved above.
            string sql = @"SET DATEFORMAT ymd UPDATE [TrackingRequests] SET deleted = @deleted, idEmployeesDeleted = @idEmployeesDeleted, 
                dateDeleted = @date, updatedAt = @updatedAt WHERE idTrackingRequests = @idTrackingRequests";
            ExecuteScalar(sql, new SqlParameter("@deleted", Convert.ToBoolean(deleted)), new SqlParameter("@idEmployeesDeleted", idEmployeesDeleted),
                new SqlParameter("@date", Parameters.DateTimeToString(date)), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()),
                new SqlParameter("@idTrackingRequests", idTrackingRequests));
        }

        #endregion

        #region Employees

        /// <summary>
        /// The employee's row; decrypt decrypts the encrypted columns.
        /// </summary>
        public DataTable getEmployee(string idEmployee, bool decrypt = false)
        {
            // SELECT * returns every column, including the ones decryptEmployees works on when
            // decrypt is set.
            string sql = @"SELECT * FROM [Employees] WHERE deletedAt IS NULL AND idEmployees = @idEmployees";

            DataTable dt = GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployee));
            // When the read returned null, decryption is skipped and the null is passed back
            // unchanged.
            if (dt != null && decrypt)
                return decryptEmployees(dt);

            return dt;
        }

        /// <summary>
        /// All employees (enabled ones unless disable), ordered by number; decrypt decrypts the encrypted columns.
        /// idUser: the callers pass the system user or the service's user, every employee is returned.
        /// </summary>
        public DataTable getAllEmployeesDetails(string idUser, bool disable, bool decrypt)
        {
            // One fixed employee id is always excluded, and only typeOfApproval 0, 3 and 4 are
            // kept. The @disable test lets disabled employees through when disable is true.
            string sql = @"SELECT emp.* FROM Employees as emp 
                WHERE emp.deletedAt IS NULL AND emp.idEmployees <> '2f890c23-f934-4b95-ad6d-8a7cbda52b22' AND (emp.typeOfApproval = 0 OR emp.typeOfApproval = 3 OR emp.typeOfApproval = 4) 
                AND (@disable = 1 OR emp.enable = 1) ORDER BY emp.number";

            DataTable dt = GetFromDBDataTable(sql, 0, new SqlParameter("@disable", disable));
            if (dt != null && decrypt)
                return decryptEmployees(dt);

            return dt;
        }

        /// <summary>
        /// The enabled employees of the profile. idUser and date are not used.
        /// </summary>
        public DataTable GetAllProfileEmployees(string idProfile, string idUser, DateTime date)
        {
            // Only idEmployees, number and name are selected, so callers cannot read other
            // employee columns from this result.
            string sql = @"SELECT emp.idEmployees, emp.number, emp.name FROM Employees as emp 
                WHERE emp.deletedAt IS NULL AND emp.enable = 1 AND emp.idProfile = @idProfile ORDER BY emp.number";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idProfile", idProfile));
        }

        /// <summary>
        /// The employee's superiors (idEmployeesSuperior, level), lowest level first.
        /// </summary>
        public DataTable GetEmployeeSuperior(string idEmployee)
        {
            // Ordering by level puts the lowest level in row 0.
            string sql = @"SELECT es.* FROM EmployeeSuperior es WHERE es.deletedAt IS NULL AND es.idEmployees = @idEmployees ORDER BY es.level";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployee));
        }

        /// <summary>
        /// The employee's own hour package configuration (name, value rows).
        /// </summary>
        public DataTable getEmployeesPackageHours(string idEmployee)
        {
            // Every non-deleted row for the employee is returned, in no set order.
            string sql = @"SELECT eph.* FROM EmployeesPackageHours eph WHERE eph.deletedAt IS NULL AND eph.idEmployees = @idEmployees";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployee));
        }

        #endregion
    }
}
