/*
 * Data-access methods on the Employees partial class that build SQL text, send it to GetFromDB for
 * reads or ExecuteScalar for writes, and turn the outcome into a DataSet, DataTable, new GUID
 * string or integer status. They cover vacations awaiting approval, a log of employee field
 * changes that wait for approval, moving the rows of one employee number onto another,
 * single-field employee updates, visitor updates with most fields passed through
 * CryptorEngine.Encrypt, deactivation and anonymising deletion, and per-employee contingents with
 * their period value rows. Deletes are soft: they stamp deletedAt and the reads filter on
 * deletedAt IS NULL, so a deleted contingent also hides its value rows from the joined value
 * queries. Most statements start with SET DATEFORMAT ymd so the date strings from Parameters are
 * read year-month-day, and every read logs an error and returns null when no table comes back.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

using static time.track.utils.Shared;
using System.Linq;

namespace Data {
    public partial class Employees : MainObject {

        /// <summary>
        /// Lists one employee's vacations that still lack full approval, meaning approved or
        /// approvedBySuperior is False, and that start on the calendar day of date, with the
        /// department name joined in. A query that finds nothing still returns a DataSet with an
        /// empty table; null comes back only when GetFromDB returns null or no tables.
        /// </summary>
        public DataSet GetVacationsToApproveAdminByDate(string idEmployees, DateTime date) {
            // The window runs from midnight to one second before the next midnight, so a date at
            // 14:30 gives 00:00:00 to 23:59:59 of that day and the time part of the argument is
            // ignored.
            string sql = $@"SET DATEFORMAT ymd SELECT Vacations.idVacations, startDate, endDate, observations, approved, e.number, e.name, e.idEmployees, [numberDays], 
                old, approvedByAdmin, approvedBySuperior, d.name as depName
                FROM Vacations, EmployeeVacations as ev, Employees as e, Department d
                WHERE Vacations.deletedAt IS NULL AND ev.idEmployees = '{EscapeSql(idEmployees)}' AND ev.idVacations = Vacations.idVacations AND e.idEmployees = '{EscapeSql(idEmployees)}' AND d.idDepartment = e.idDepartment
                AND (approved = 'False' OR approvedBySuperior = 'False') AND startDate BETWEEN '{Parameters.DateTimeToString(date.Date)}' AND '{Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1))}'
                ORDER BY startDate ";
            
            string selectStatement = sql;

            // An empty result table counts as success here; only a null DataSet or one without
            // tables falls through to the logging below.
            DataSet objds = GetFromDB(selectStatement); if (objds != null) { if (objds.Tables.Count > 0) { return objds; } }


            // The full statement is logged at info level before the error line, so the failing SQL
            // can be read back from the log.
            Log.Info(selectStatement);
            Log.Error("Error getting GetVacationsToApproveAdmin!");

            return null;
        }

        /// <summary>
        /// One flag drives both approved and approvedBySuperior, so this call can never leave them
        /// with different values. The method returns 0 whatever ExecuteScalar yields, so callers
        /// cannot see a failed update.
        /// </summary>
        public int updateVacationsApprovedAdmin(string idVacations, string observations, bool approvedBySuperior) {
            // observations replaces the stored text rather than appending to it, and updatedAt is
            // set to the current time.
            string sql = $"SET DATEFORMAT ymd UPDATE [Vacations] SET approved = '{Parameters.BoolToInt(approvedBySuperior)}', approvedBySuperior = '{Parameters.BoolToInt(approvedBySuperior)}', updatedAt = '{Parameters.DateTimeNowToString()}', observations = '{EscapeSql(observations)}' WHERE idVacations = '{EscapeSql(idVacations)}'";
            ExecuteScalar(sql, false, false);

            return 0;
        }
        /// <summary>
        /// Touches only the updatedAt stamp of one vacation, leaving its approval fields alone;
        /// like the method above it returns 0 regardless of the ExecuteScalar result.
        /// </summary>
        public int updateVacationsUpdatedAt(string idVacations) {
            string sql = $"SET DATEFORMAT ymd UPDATE [Vacations] SET updatedAt = '{Parameters.DateTimeNowToString()}' WHERE idVacations = '{EscapeSql(idVacations)}' ";
            ExecuteScalar(sql, false, false);

            return 0;
        }

        //EmployeesDataChanged
        public string addEmployeesDataChanged(string idEmployees, string name, string value, bool approved, string oldValue, string idUsers) {
            // Records a proposed change to one employee field: name holds the field, value the new
            // content and oldValue the previous one. The key is a GUID made here rather than by
            // the database, so the caller receives it at once; "-1" is returned instead when
            // ExecuteScalar reports a negative result.
            string idEmployeesDataChanged = Guid.NewGuid().ToString();

            string sql = $"SET DATEFORMAT ymd INSERT INTO EmployeesDataChanged (idEmployeesDataChanged, idEmployees, name, value, approved, createdAt, oldValue, idUsers) VALUES " +
                        $"('{idEmployeesDataChanged}', '{EscapeSql(idEmployees)}', '{EscapeSql(name)}', '{EscapeSql(value)}', '{Parameters.BoolToInt(approved)}', '{Parameters.DateTimeNowToString()}', '{EscapeSql(oldValue)}', '{EscapeSql(idUsers)}') ";

            if (ExecuteScalar(sql, false, false) < 0) {
                return "-1";
            }
            return idEmployeesDataChanged;

        }
        /// <summary>
        /// Sets the approval flag of one change row and stamps updatedAt, which
        /// getEmployeesDataChanged then shows as the row's date. Returns -1 when ExecuteScalar is
        /// negative and 0 otherwise, including when no row matched the id.
        /// </summary>
        public int updateEmployeesDataChanged(string idEmployeesDataChanged, bool approved) {

            string sql = $"SET DATEFORMAT ymd UPDATE [EmployeesDataChanged] SET approved = '{Parameters.BoolToInt(approved)}', updatedAt = '{Parameters.DateTimeNowToString()}' WHERE idEmployeesDataChanged = '{EscapeSql(idEmployeesDataChanged)}'";

            if (ExecuteScalar(sql, false, false) < 0) {
                return -1;
            }
            return 0;

        }
        /// <summary>
        /// Soft delete: only a row whose deletedAt is still null is stamped, so calling it twice
        /// keeps the first deletion time.
        /// </summary>
        public int deleteEmployeesDataChanged(string idEmployeesDataChanged) {

            string sql = $"SET DATEFORMAT ymd UPDATE [EmployeesDataChanged] SET deletedAt = '{Parameters.DateTimeNowToString()}' WHERE deletedAt IS NULL AND idEmployeesDataChanged = '{EscapeSql(idEmployeesDataChanged)}'";

            if (ExecuteScalar(sql, false, false) < 0) {
                return -1;
            }
            return 0;

        }
        /// <summary>
        /// Soft-deletes every live change row for that field name and employee at once, approved or
        /// not, for example all pending entries for one field before a new one is added.
        /// </summary>
        public int deleteEmployeesDataChangedByName(string name, string idEmployees) {

            string sql = $"SET DATEFORMAT ymd UPDATE [EmployeesDataChanged] SET deletedAt = '{Parameters.DateTimeNowToString()}' WHERE deletedAt IS NULL AND name = '{EscapeSql(name)}' AND idEmployees = '{EscapeSql(idEmployees)}' ";

            if (ExecuteScalar(sql, false, false) < 0) {
                return -1;
            }
            return 0;

        }
        /// <summary>
        /// Reads change rows with a given approval state joined to employee, department and user,
        /// along with a set of the employee's personal columns. deleted = true drops the filter on
        /// edc.deletedAt, so soft-deleted change rows are included as well.
        /// </summary>
        public DataSet getEmployeesDataChanged(bool approved, bool deleted, string order) {
            string where = "";
            // The condition ends in AND because it is placed directly before the e.deletedAt test
            // in the WHERE clause; an empty string leaves that clause valid.
            if (!deleted) {
                where = "edc.deletedAt IS NULL AND";
            }

            // order is spliced into ORDER BY, so only blank, ASC or DESC in any case with
            // surrounding spaces passes; anything else, such as "name", becomes empty and the
            // database's default ascending order applies. A null order passes the test and
            // interpolates as nothing.
            if (order != null && !Regex.IsMatch(order, @"^\s*(ASC|DESC)?\s*$", RegexOptions.IgnoreCase)) {
                order = "";
            }

            // The comma joins behave as inner joins, so a change row whose employee or department
            // is soft-deleted, or whose idUsers has no Users row, is left out. The date column
            // shows updatedAt when set and createdAt otherwise, and userName falls back to
            // username when the user's name is null or empty.
            string sql = $@"SET DATEFORMAT ymd SELECT edc.idEmployeesDataChanged, edc.name, edc.value, edc.oldValue, edc.approved, e.number, e.name as employeeName, e.idEmployees, d.name as depName, e.postalCode, e.identityTicketDate, e.identityTicket, e.personalEmail, e.maritalStatus, e.vigilantNumber, e.dependenceNumber, e.nib, e.address, e.personalHousePhone, e.personalMobilePhone, e.identityTicketCity, e.city, ISNULL(edc.updatedAt, edc.createdAt) as date, ISNULL(NULLIF(u.name, ''), u.username) as userName
                FROM EmployeesDataChanged edc, Employees as e, Department d, Users u
                WHERE {where} e.deletedAt IS NULL AND d.deletedAt IS NULL 
                AND edc.idEmployees = e.idEmployees AND d.idDepartment = e.idDepartment AND u.idUsers = edc.idUsers
                AND edc.approved = '{Parameters.BoolToInt(approved)}' 
                ORDER BY edc.createdAt {order}";

            string selectStatement = sql;

            // As in the vacation query, an empty table is returned as a result and only a missing
            // DataSet or table leads to null.
            DataSet objds = GetFromDB(selectStatement); if (objds != null) { if (objds.Tables.Count > 0) { return objds; } }


            Log.Error("Error getting getEmployeesDataChangedToApprove");

            return null;
        }
        /// <summary>
        /// Returns the live change history of one field for one employee, oldest first, with the
        /// same joins as getEmployeesDataChanged but without the personal columns and without any
        /// approval filter.
        /// </summary>
        public DataSet getEmployeesDataChangedByName(string name, string idEmployees) {

            string sql = $"SET DATEFORMAT ymd SELECT edc.idEmployeesDataChanged, edc.name, edc.value, edc.oldValue, edc.approved, e.number, e.name as employeeName, e.idEmployees, d.name as depName, ISNULL(NULLIF(u.name, ''), u.username) as userName " +
                $"FROM EmployeesDataChanged edc, Employees as e, Department d, Users u " +
                $"WHERE edc.deletedAt IS NULL AND e.deletedAt IS NULL AND d.deletedAt IS NULL " +
                $"AND edc.idEmployees = e.idEmployees AND d.idDepartment = e.idDepartment AND u.idUsers = edc.idUsers " +
                $"AND edc.name = '{EscapeSql(name)}' AND e.idEmployees = '{EscapeSql(idEmployees)}' " +
                $"ORDER BY edc.createdAt ";

            string selectStatement = sql;

            DataSet objds = GetFromDB(selectStatement); if (objds != null) { if (objds.Tables.Count > 0) { return objds; } }

            Log.Error("Error getting getEmployeesDataChangedToApprove");

            return null;
        }


        // Employee
        public DataSet GetEmployeeFromNumberIncludeDisabled(int number) {

            // No filter on deletedAt, enable or deleted is applied, so disabled and soft-deleted
            // employees are found too. The integer is quoted, relying on the database to convert
            // the text when comparing with number.
            string sql = $"SELECT * FROM Employees WHERE number = '{number}' " ;

            string selectStatement = sql;

            DataSet objds = GetFromDB(selectStatement); if (objds != null) { if (objds.Tables.Count > 0) { return objds; } }

            Log.Error($"Error getting employee from number({number})!");
            return null;
        }

        /// <summary>
        /// Moves the rows of one employee onto another by rewriting the employee id in the tables
        /// listed below. Result codes: 0 done, -2 old number not found, -3 new number not found,
        /// -10 exception, -11 ExecuteScalar negative. When both numbers are missing, -2 wins
        /// because the old employee is checked first.
        /// </summary>
        public int employeesTransitData(int oldNumber, int newNumber) {
            try {
                Log.Debug($"oldNumber: {oldNumber}, newNumber: {newNumber}");
                // Both lookups include disabled and deleted employees, so a number can be moved
                // from or onto an inactive record.
                DataSet oldEmployee = GetEmployeeFromNumberIncludeDisabled(oldNumber);
                DataSet newEmployee = GetEmployeeFromNumberIncludeDisabled(newNumber);

                if (oldEmployee != null && oldEmployee.Tables.Count > 0 && oldEmployee.Tables[0].Rows.Count > 0 && 
                    newEmployee != null && newEmployee.Tables.Count > 0 && newEmployee.Tables[0].Rows.Count > 0 ) {

                    // When several employees share a number, only the first returned row is used
                    // for each side.
                    string oldId = oldEmployee.Tables[0].Rows[0]["idEmployees"].ToString();
                    string newId = newEmployee.Tables[0].Rows[0]["idEmployees"].ToString();

                    // The Employees rows themselves are untouched; only referencing rows change
                    // owner. TrackingRequests carries four separate employee columns and each gets
                    // its own UPDATE, so a request made, approved, rejected or deleted by the old
                    // employee moves in every role.
                    string sql = $@"
                    UPDATE Moviments SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE MovimentsLogs SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE EmployeeVacations SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE EmployeeAbsences SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE EmployeeProfile SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE Users SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE EmployeesFingerPrint SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE VacationsResume SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE WorkResume SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE EmployeesAlerts SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE EmployeesAutomaticInsOuts SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE EmployeesFace SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE EmployeesPicture SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE EmployeesRfidCards SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE EmployeeSuperior SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE Exceptions SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE ExtraHours SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE GroupsEmployees SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE HoursPackage SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE HoursPackageManualAdjustments SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE HoursPackageRealTime SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE HoursPackageRealTimeResume SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE HoursPackageResume SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE MovimentSuggested SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE RH_EmployeeMonthSalary SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE RH_EmployeePayroll SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE RH_EmployeeSalary SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE RH_EmployeeTemplate SET idEmployee = '{newId}' WHERE idEmployee = '{oldId}';
                    UPDATE TimeZonesEmployeesSchedules SET idEmployees = '{newId}' WHERE idEmployees = '{oldId}';
                    UPDATE TrackingRequests SET idEmployeesRequest = '{newId}' WHERE idEmployeesRequest = '{oldId}';
                    UPDATE TrackingRequests SET idEmployeesApprovedRejected = '{newId}' WHERE idEmployeesApprovedRejected = '{oldId}';
                    UPDATE TrackingRequests SET idEmployeesDeleted = '{newId}' WHERE idEmployeesDeleted = '{oldId}';
                    UPDATE TrackingRequests SET idEmployeesWhoMadeTheRequest = '{newId}' WHERE idEmployeesWhoMadeTheRequest = '{oldId}';
                    UPDATE UsersInDevice SET Id_Employees = '{newId}' WHERE Id_Employees = '{oldId}';
                    ";

                    // All statements go out as one batch in a single call, so a negative result
                    // gives -11 without saying which UPDATE failed.
                    if (ExecuteScalar(sql, false, false) < 0) {
                        return -11;
                    }
                    
                } else if(oldEmployee == null || oldEmployee.Tables.Count == 0 || oldEmployee.Tables[0].Rows.Count == 0) {
                    Log.Debug("Employee with old number not found");
                    return -2;
                }  else if(newEmployee == null || newEmployee.Tables.Count == 0 || newEmployee.Tables[0].Rows.Count == 0) {
                    Log.Debug("Employee with new number not found");
                    return -3;
                }
            }
            catch (Exception ex) {
                // Any exception from the lookups or the batch, for example a missing idEmployees
                // column in a returned row, is logged and turned into -10 instead of being
                // rethrown.
                Log.Error("Error employeesTransitData: " + ex.Message, ex);
                return -10;
            }

            return 0;
        }

        /// <summary>
        /// Writes one arbitrary Employees column chosen by name and stamps updatedAt. Because
        /// fieldName is spliced in unquoted, it must be a single word, optionally in brackets:
        /// "address" and "[address]" pass, while "address, name" or null return -1 before any SQL
        /// is built. The same -1 is returned when ExecuteScalar is negative, so the two failures
        /// look alike to callers.
        /// </summary>
        public int updateEmployeesField(string idEmployees, string fieldName, string value) {
            if (fieldName == null || !Regex.IsMatch(fieldName, @"^\[?\w+\]?$")) {
                return -1;
            }

            string sql = $"SET DATEFORMAT ymd UPDATE [Employees] SET {fieldName} = '{EscapeSql(value)}', updatedAt = '{Parameters.DateTimeNowToString()}' WHERE idEmployees = '{EscapeSql(idEmployees)}'";

            if (ExecuteScalar(sql, false, false) < 0) {
                return -1;
            }

            return 0;

        }

        /// <summary>
        /// Returns the whole Employees table with no filter, including deleted and disabled rows,
        /// as the first DataTable of the result.
        /// </summary>
        public DataTable GetEmployeesToEncrypt() {
            string sql = $"SELECT * FROM Employees ";

            string selectStatement = sql;

            DataSet objds = GetFromDB(selectStatement); if (objds != null) { if (objds.Tables.Count > 0) { return objds.Tables[0]; } }

            Log.Error("Error getting employee to encrypt!");

            return null;
        }

        /// <summary>
        /// Same as the employee read above but over the whole Visitors table.
        /// </summary>
        public DataTable GetVisitorsToEncrypt() {
            string sql = $"SELECT * FROM Visitors ";

            string selectStatement = sql;

            DataSet objds = GetFromDB(selectStatement); if (objds != null) { if (objds.Tables.Count > 0) { return objds.Tables[0]; } }

            Log.Error("Error getting visitors to encrypt!");

            return null;
        }


        /// <summary>
        /// Uses a strict greater-than, so a visitor created exactly at date is not returned.
        /// </summary>
        public DataTable GetVisitorsByCreatedAt(DateTime date) {
            string sql = $"SELECT * FROM Visitors WHERE createdAt > '{Parameters.DateTimeToString(date)}' ";

            string selectStatement = sql;

            DataSet objds = GetFromDB(selectStatement); if (objds != null) { if (objds.Tables.Count > 0) { return objds.Tables[0]; } }

            Log.Error("Error getting visitors by createdAt!");

            return null;
        }

        /// <summary>
        /// Overwrites every column of one visitor row. Most personal fields, dates included, are
        /// formatted by Parameters.DateTimeToString and then passed to CryptorEngine.Encrypt before
        /// being stored, while name, password, template and the id fields pass through EscapeSql
        /// without encryption. Returns the ExecuteScalar result as a string.
        /// </summary>
        public string UpdateVisitor(int number, string name, string company, string observations, 
            string idDocuments, string docNumber, string password, string template, bool allowAcess,
            bool insert, string idUsers, bool active, int gender, string idVisitors, string idCardProfile, 
            int master,
            DateTime dateBirth, string profession, string address, string fiscalNumber, string maritalStatus, 
            string phone, string cellphone, string email, string protocol, string package, string family, 
            DateTime dateRegistration, string healthObservations, string emergencyName, string emergencyPhone, 
            string weight, string goals, string preferences, 
            string personalTrainerName, string personalTrainerSchedule, 
            DateTime lastPayment, DateTime annuity, DateTime monthlyPayment, bool allowNegativeBalance) {

            // Placeholder {34} is the idVisitors used in WHERE, and it sits between {33} and {35}
            // in both the text and the argument list; adding a column means keeping every index
            // aligned with its argument position.
            string sql = @"SET DATEFORMAT ymd UPDATE Visitors SET number = '{0}', name = '{1}', company = '{2}', observations = '{3}', idDocuments = '{4}', docNumber = '{5}', password = '{6}', 
                    template = '{7}', allowAcess = '{8}', idUsers = '{9}', active = '{10}', gender = '{11}', idCardProfile = '{12}', master = '{13}', dateBirth = '{14}', profession = '{15}', 
                    address = '{16}', fiscalNumber = '{17}', maritalStatus = '{18}', phone = '{19}', cellphone = '{20}', email = '{21}', protocol = '{22}', package = '{23}', family = '{24}', 
                    dateRegistration = '{25}', healthObservations = '{26}', emergencyName = '{27}', emergencyPhone = '{28}', weight = '{29}', goals = '{30}', preferences = '{31}', personalTrainerName = '{32}', 
                    personalTrainerSchedule = '{33}', lastPayment = '{35}', annuity = '{36}', monthlyPayment = '{37}', allowNegativeBalance = '{38}' WHERE idVisitors = '{34}' ";

            // allowAcess, active and allowNegativeBalance are formatted directly, so they appear
            // as the text True or False rather than the 0 or 1 that Parameters.BoolToInt gives
            // elsewhere in this file.
            sql = string.Format(sql, number, EscapeSql(name), CryptorEngine.Encrypt(company), CryptorEngine.Encrypt(observations), EscapeSql(idDocuments), CryptorEngine.Encrypt(docNumber),
                    EscapeSql(password), EscapeSql(template), allowAcess, EscapeSql(idUsers), active, gender, EscapeSql(idCardProfile), master, CryptorEngine.Encrypt(Parameters.DateTimeToString(dateBirth)),
                    CryptorEngine.Encrypt(profession), CryptorEngine.Encrypt(address), CryptorEngine.Encrypt(fiscalNumber), CryptorEngine.Encrypt(maritalStatus),
                    CryptorEngine.Encrypt(phone), CryptorEngine.Encrypt(cellphone), CryptorEngine.Encrypt(email), CryptorEngine.Encrypt(protocol),
                    CryptorEngine.Encrypt(package), CryptorEngine.Encrypt(family), CryptorEngine.Encrypt(Parameters.DateTimeToString(dateRegistration)),
                    CryptorEngine.Encrypt(healthObservations), CryptorEngine.Encrypt(emergencyName), CryptorEngine.Encrypt(emergencyPhone), CryptorEngine.Encrypt(weight),
                    CryptorEngine.Encrypt(goals), CryptorEngine.Encrypt(preferences), CryptorEngine.Encrypt(personalTrainerName), CryptorEngine.Encrypt(personalTrainerSchedule),
                    EscapeSql(idVisitors), CryptorEngine.Encrypt(Parameters.DateTimeToString(lastPayment)), CryptorEngine.Encrypt(Parameters.DateTimeToString(annuity)),
                    CryptorEngine.Encrypt(Parameters.DateTimeToString(monthlyPayment)), allowNegativeBalance);

            return ExecuteScalar(sql, false, false).ToString();
        }

        /// <summary>
        /// Deactivates an employee by clearing enable and hasAccess and setting oldEmployee and
        /// deleted, but leaves deletedAt null and keeps number and name, so the row still matches
        /// queries that only test deletedAt.
        /// </summary>
        public int inactiveEmployee(string idEmployees) {
            string sql = $"SET DATEFORMAT ymd UPDATE [Employees] \r\n            SET enable = 0, oldEmployee = 1, deleted = 1, hasAccess = 0, updatedAt = '{Parameters.DateTimeNowToString()}'            \r\n            WHERE idEmployees = '{EscapeSql(idEmployees)}'";

            if (ExecuteScalar(sql, false, false) < 0) {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Soft-deletes and anonymises one employee: it sets deletedAt and the deactivation flags,
        /// replaces number with 999999999 and name with DELETED, resets gender and typeOfApproval,
        /// and overwrites dateBirth, idDepartment and idProfile with fixed values. Only a row not
        /// yet deleted is touched, so a second call changes nothing and still returns 0 unless
        /// ExecuteScalar is negative.
        /// </summary>
        public int deleteEmployee(string idEmployees) {
            string sql = $"SET DATEFORMAT ymd UPDATE [Employees] \r\n            SET deletedAt = '{Parameters.DateTimeNowToString()}', number = 999999999, name = 'DELETED', enable = 0, oldEmployee = 1, deleted = 1, hasAccess = 0, gender = 0, typeOfApproval = 0, \r\n            dateBirth = 'kZpg+vsbnytz4aVahpE89IfYnvSUzFoJurs81fQuaBI=', idDepartment = '623e6c22-5f51-469d-851e-818b95d5bf33', idProfile = '88ef540a-3a00-4187-9cd8-89bd5877e692'\r\n            \r\n            WHERE deletedAt IS NULL AND idEmployees = '{EscapeSql(idEmployees)}'";

            if (ExecuteScalar(sql, false, false) < 0) {
                return -1;
            }

            return 0;
        }

        #region Contigent
        /// <summary>
        /// Lists every live contingent assignment of one employee joined to its live Contingent
        /// definition, earliest start first; the SELECT * over both tables returns the columns of
        /// both.
        /// </summary>
        public DataTable getEmployeeContingent(string idEmployee) {
            string sql = string.Format(@"SELECT *
                                            FROM EmployeesContingent ec, Contingent c
                                            WHERE ec.deletedAt IS NULL AND c.deletedAt IS NULL AND (ec.idEmployees = '{0}') AND ec.idContingent = c.idContingent ORDER BY ec.startDate", EscapeSql(idEmployee));

            DataSet objds = GetFromDB(sql);
            if (objds != null) {
                if (objds.Tables.Count > 0) {
                    return objds.Tables[0];
                }
            }

            // The statement and the employee id are both logged, although the message speaks of
            // contracts.
            Log.Info(sql);
            Log.Error("Error get Employee Contracts (" + idEmployee + ")!");

            return null;
        }
        /// <summary>
        /// Adds one contingent assignment with its own client-made GUID, returned on success or
        /// "-1" when ExecuteScalar is negative.
        /// </summary>
        public string addEmployeeContingent(string idEmployees, string idContingent, DateTime startDate, DateTime endDate, int calcValues, double fixedValue, int period, int daysOrHours) {
            string idEmployeesContingent = Guid.NewGuid().ToString();
			// fixedValue is written through ToString with commas turned into dots, so under a
			// culture with a decimal comma 2.5 becomes the text "2,5" and then "2.5", which SQL
			// can read as a number.
			string sql = string.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeesContingent] (idEmployeesContingent, idEmployees, idContingent, startDate, endDate, calcValues, fixedValue, period, daysOrHours, createdAt)
                    VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}')", idEmployeesContingent, EscapeSql(idEmployees), EscapeSql(idContingent), Parameters.DateTimeToString(startDate), Parameters.DateTimeToString(endDate), calcValues, fixedValue.ToString().Replace(',', '.'), period, daysOrHours, Parameters.DateTimeNowToString());

			if (ExecuteScalar(sql, false, false) < 0) {
                return "-1";
            }

            return idEmployeesContingent;
        }
        /// <summary>
        /// Rewrites all fields of one assignment, matched by the {0} id in WHERE, and returns the
        /// raw ExecuteScalar result rather than a mapped status.
        /// </summary>
        public int updateEmployeeContingent(string idEmployeesContingent, string idEmployees, string idContingent, DateTime startDate, DateTime endDate, int calcValues, double fixedValue, int period, int daysOrHours) {
            string sql = string.Format(@"SET DATEFORMAT ymd
                                            UPDATE [EmployeesContingent]
                                               SET [idEmployees] = '{1}', [idContingent] = '{2}', [startDate] = '{3}', [endDate] = '{4}', calcValues = '{5}', fixedValue = '{6}', period = '{7}', daysOrHours = '{8}', updatedAt = '{9}'
                                             WHERE idEmployeesContingent = '{0}'", EscapeSql(idEmployeesContingent), EscapeSql(idEmployees), EscapeSql(idContingent), Parameters.DateTimeToString(startDate), Parameters.DateTimeToString(endDate), calcValues, fixedValue.ToString().Replace(',', '.'), period, daysOrHours, Parameters.DateTimeNowToString());
			return ExecuteScalar(sql, false, false);
        }
        /// <summary>
        /// Soft-deletes the assignment only; its value rows stay live but drop out of the value
        /// queries below, because those join EmployeesContingent with deletedAt IS NULL.
        /// </summary>
        public int deleteEmployeeContingent(string idEmployeesContingent) {
            string sql = string.Format(@"UPDATE EmployeesContingent SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployeesContingent = '{0}'", EscapeSql(idEmployeesContingent), Parameters.DateTimeNowToString());
            return ExecuteScalar(sql, false, false);
        }

        /// <summary>
        /// Adds one period row for an assignment, with day and hour balances and usage; manual is
        /// stored as given, and getEmployeeContingentValuesByIdEmployeesContingent only returns
        /// rows where it is 0. Returns the new GUID or "-1".
        /// </summary>
        public string addEmployeeContingentValues(string idEmployeesContingent, string idEmployees, string idContingent, DateTime startDate, DateTime endDate, int balanceDays, double balanceHours, int usedDays, double usedHours, int manual) {
            string idEmployeesContingentValues = Guid.NewGuid().ToString();
            string sql = string.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeesContingentValues] (idEmployeesContingentValues, idEmployeesContingent, idEmployees, idContingent, startDate, endDate, balanceDays, balanceHours, usedDays, usedHours, manual, createdAt)
                    VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}')", idEmployeesContingentValues, EscapeSql(idEmployeesContingent), EscapeSql(idEmployees), EscapeSql(idContingent), Parameters.DateTimeToString(startDate), Parameters.DateTimeToString(endDate), balanceDays, balanceHours.ToString().Replace(',', '.'), usedDays, usedHours.ToString().Replace(',', '.'), manual, Parameters.DateTimeNowToString());

            if (ExecuteScalar(sql, false, false) < 0) {
                return "-1";
            }

            return idEmployeesContingentValues;
        }
        /// <summary>
        /// The single value goes into both usedDays and usedHours, so a value of 3.5 writes "3.5"
        /// to each column.
        /// </summary>
        public int updateEmployeeContingentValues(string idEmployeesContingentValues, double value) {
            string sql = string.Format(@"SET DATEFORMAT ymd
                                            UPDATE [EmployeesContingentValues]
                                               SET [usedDays] = '{1}', [usedHours] = '{1}', updatedAt = '{2}'
                                             WHERE idEmployeesContingentValues = '{0}'", EscapeSql(idEmployeesContingentValues), value.ToString().Replace(",", "."), Parameters.DateTimeNowToString());
			return ExecuteScalar(sql, false, false);
        }
        /// <summary>
        /// Like the update above, one balance number is written to both balanceDays and
        /// balanceHours.
        /// </summary>
        public int updateEmployeeContingentValuesBalance(string idEmployeesContingentValues, double balance) {
            string sql = string.Format(@"SET DATEFORMAT ymd
                                            UPDATE [EmployeesContingentValues]
                                               SET [balanceDays] = '{1}', [balanceHours] = '{1}', updatedAt = '{2}'
                                             WHERE idEmployeesContingentValues = '{0}'", EscapeSql(idEmployeesContingentValues), balance.ToString().Replace(",", "."), Parameters.DateTimeNowToString());
			return ExecuteScalar(sql, false, false);
        }
        /// <summary>
        /// Soft-deletes one value row; an already deleted row keeps its first deletion time.
        /// </summary>
        public int deleteEmployeesContingentValues(string idEmployeesContingentValues) {
            string sql = string.Format(@"UPDATE EmployeesContingentValues SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployeesContingentValues = '{0}'", EscapeSql(idEmployeesContingentValues), Parameters.DateTimeNowToString());
            return ExecuteScalar(sql, false, false);
        }

        /// <summary>
        /// Soft-deletes every live value row of one assignment, and also requires idEmployees to
        /// match, so a wrong employee id deletes nothing.
        /// </summary>
        public int deleteEmployeesContingentValuesByIdEmployeesContingent(string idEmployeesContingent, string idEmployees) {
            string sql = $"UPDATE EmployeesContingentValues SET deletedAt = '{Parameters.DateTimeNowToString()}' WHERE deletedAt IS NULL AND idEmployeesContingent = '{EscapeSql(idEmployeesContingent)}' AND idEmployees = '{EscapeSql(idEmployees)}' ";
            return ExecuteScalar(sql, false, false);
        }

        /// <summary>
        /// Returns all live value rows of one employee whose contingent and assignment are both
        /// live, newest period first, with the assignment's daysOrHours.
        /// </summary>
        public DataTable getEmployeeContingentValues(string idEmployee) {
            // balance and balanceUsed are empty-string columns that this query never fills.
            string sql = $@"SET DATEFORMAT ymd SELECT ecv.*, c.*, ec.daysOrHours, '' as balance, '' as balanceUsed
                                            FROM EmployeesContingentValues ecv, Contingent c, EmployeesContingent ec
                                            WHERE ecv.deletedAt IS NULL AND c.deletedAt IS NULL AND ec.deletedAt IS NULL
                                            AND ecv.idEmployees = '{EscapeSql(idEmployee)}' AND ecv.idContingent = c.idContingent  AND ecv.idEmployeesContingent = ec.idEmployeesContingent
                                            ORDER BY ecv.startDate DESC";
 
            DataSet objds = GetFromDB(sql);
            if (objds != null) {
                if (objds.Tables.Count > 0) {
                    return objds.Tables[0];
                }
            }

            Log.Info(sql);
            Log.Error("Error get Employee Contracts (" + idEmployee + ")!");

            return null;
        }

        /// <summary>
        /// Same join as getEmployeeContingent, limited to assignments whose inclusive range holds
        /// date. The time part counts: with endDate stored at 00:00 of a day, a date at 10:00 on
        /// that day is outside the range.
        /// </summary>
        public DataTable getEmployeeContingentByDate(string idEmployee, DateTime date) {
            string sql = string.Format(@"SELECT *
                                            FROM EmployeesContingent ec, Contingent c
                                            WHERE ec.deletedAt IS NULL AND c.deletedAt IS NULL AND (ec.idEmployees = '{0}') AND ec.idContingent = c.idContingent 
                                            AND '{1}' BETWEEN ec.startDate AND ec.endDate
                                            ORDER BY ec.startDate", EscapeSql(idEmployee), Parameters.DateTimeToString(date));

            DataSet objds = GetFromDB(sql);
            if (objds != null) {
                if (objds.Tables.Count > 0) {
                    return objds.Tables[0];
                }
            }

            Log.Info(sql);
            Log.Error("Error get Employee Contracts (" + idEmployee + ")!");

            return null;
        }

        /// <summary>
        /// Value rows whose own period holds date, oldest start first, with the same joins and
        /// empty balance columns as getEmployeeContingentValues; BETWEEN is inclusive at both ends
        /// and the time of date is compared as well.
        /// </summary>
        public DataTable getEmployeeContingentValuesByDate(string idEmployee, DateTime date) {
            string sql = string.Format(@"SELECT ecv.*, c.*, ec.daysOrHours, '' as balance, '' as balanceUsed
                                            FROM EmployeesContingentValues ecv, Contingent c, EmployeesContingent ec
                                            WHERE ecv.deletedAt IS NULL AND c.deletedAt IS NULL AND ec.deletedAt IS NULL
                                            AND ecv.idEmployees = '{0}' AND ecv.idContingent = c.idContingent  AND ecv.idEmployeesContingent = ec.idEmployeesContingent 
                                            AND '{1}' BETWEEN ecv.startDate AND ecv.endDate
                                            ORDER BY ecv.startDate", EscapeSql(idEmployee), Parameters.DateTimeToString(date));

            DataSet objds = GetFromDB(sql);
            if (objds != null) {
                if (objds.Tables.Count > 0) {
                    return objds.Tables[0];
                }
            }

            Log.Info(sql);
            Log.Error("Error get Employee Contracts (" + idEmployee + ")!");

            return null;
        }

        /// <summary>
        /// Returns the automatically created value rows of one assignment only, because rows stored
        /// with manual other than 0 are excluded, ordered by period start.
        /// </summary>
        public DataTable getEmployeeContingentValuesByIdEmployeesContingent(string idEmployeesContingent) {
            string sql = string.Format(@"SELECT ecv.*, c.*, ec.daysOrHours, '' as balance, '' as balanceUsed
                                            FROM EmployeesContingentValues ecv, Contingent c, EmployeesContingent ec
                                            WHERE ecv.deletedAt IS NULL AND c.deletedAt IS NULL AND ec.deletedAt IS NULL
                                            AND ecv.idEmployeesContingent = '{0}' AND ecv.idContingent = c.idContingent  AND ecv.idEmployeesContingent = ec.idEmployeesContingent 
                                            AND ecv.manual = 0
                                            ORDER BY ecv.startDate", EscapeSql(idEmployeesContingent));

            DataSet objds = GetFromDB(sql);
            if (objds != null) {
                if (objds.Tables.Count > 0) {
                    return objds.Tables[0];
                }
            }

            Log.Info(sql);
            Log.Error("Error getEmployeeContingentValuesByIdEmployeesContingent (" + idEmployeesContingent + ")!");

            return null;
        }
        #endregion
    }
}
