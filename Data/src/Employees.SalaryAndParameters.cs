/*
 * Builds T-SQL text with string.Format, runs it through the inherited helpers GetFromDB,
 * ExecuteScalar and ExecuteNonQuery, and returns a DataTable, DataSet, new id or status code to
 * the caller. The areas covered are training and salary totals, salary records and types, RFID
 * card lookups, blocked vacation periods, per-employee name/value parameters, visitor
 * notifications, telework pictures, single-column updates on Employees and vacation summaries.
 * Single text values are quoted through EscapeSqlString, while id lists are placed into IN (...)
 * exactly as given, so callers pass a comma-separated list of already quoted ids. Deletes stamp
 * deletedAt instead of removing rows, and most reads filter on deletedAt IS NULL. The two binary
 * uploads send their bytes and some text as SqlCommand parameters; failed reads are logged and
 * give null.
 */
using Microsoft.ApplicationBlocks.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static time.track.utils.Shared;

using log4net;
using log4net.Config;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using Newtonsoft.Json.Linq;

namespace Data
{
    public partial class Employees : MainObject
    {
        #region Training

        /// <summary>
        /// Sums numberOfHours per employee over trainings dated in the given year, joined to the
        /// employee and department; employees with no training that year get no row.
        /// listIdEmployees is inserted into IN (...) unchanged, so it must already be a valid list
        /// of quoted ids.
        /// </summary>
        public DataTable GetTrainingAccumulatedByYear(string listIdEmployees, int year)
        {
            string query = string.Format(@"
            SELECT e.idEmployees, e.number, e.name, e.idDepartment, d.name as depName, SUM(t.numberOfHours) as total, e.rhEmployeeNumber
            FROM Training t, Employees e, Department d
            WHERE t.deletedAt IS NULL AND e.deletedAt IS NULL AND d.deletedAt IS NULL
            AND t.idEmployee = e.idEmployees AND e.idDepartment = d.idDepartment
            AND e.idEmployees in ({0}) AND YEAR(t.dateTraining) = {1}

            GROUP BY e.idEmployees, e.number, e.name, e.idDepartment, d.name, e.rhEmployeeNumber
            ORDER BY e.number", listIdEmployees, year);


            // A null DataSet or one without tables is the failure case; a query that matches
            // nothing still returns an empty table, not null.
            DataSet ds = this.GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];

                // The formatted total is added as an extra string column after loading, so each
                // row can be filled in the loop below.
                dt.Columns.Add("totalStr", typeof(String));


                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The summed value is read as a number of minutes; for example 125 becomes a
                    // span of 2 hours 5 minutes.
                    TimeSpan t = TimeSpan.FromMinutes(Convert.ToInt32(dt.Rows[i]["total"]));
                    // Whole hours come from TotalHours truncated to int, so totals above 24 hours
                    // stay in hours (36000 minutes gives "600:00"); "mm" adds the minute part, 125
                    // gives "2:05". For a negative span, -125 first gives "-2:05" and Replace
                    // strips the minus sign, which is added back two lines below.
                    string time = string.Format("{0}:{1:mm}", (int)t.TotalHours, t).Replace("-", "");
                    // Pads a single-digit hour to two digits, so "2:05" becomes "02:05";
                    // three-digit hours are left as they are.
                    if (time.Length < 5) time = "0" + time;
                    // Restores the sign removed above, so -125 minutes ends as "-02:05".
                    if (t.TotalMinutes < 0) time = "-" + time;

                    dt.Rows[i]["totalStr"] = time;
                }

                return dt;
            }
            else
            {
                // The failing SQL text is logged at info level before the error so it can be
                // inspected.
                Log.Info(query);
                Log.Error("Error get GetTrainingAccumulatedByYear");
                return null;
            }
        }

        #endregion

        #region Employees Salary
        /// <summary>
        /// Returns every SalaryType row that has not been soft-deleted, with all its columns.
        /// </summary>
        public DataTable getSalaryType()
        {
            string query = String.Format(@"SELECT * FROM SalaryType WHERE deletedAt IS NULL ");

            DataSet ds = this.GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                Log.Info(query);
                Log.Error("Error getSalaryType !");
                return null;
            }
        }

        /// <summary>
        /// Inserts one salary record under a newly generated GUID and returns that GUID, or "-1" on
        /// failure. A null fileBytes takes the plain-text insert path; any array, even an empty
        /// one, takes the parameterised path with the document name and bytes.
        /// </summary>
        public string AddEmployeesSalary(string idSalaryType, string idEmployees, DateTime date, double value, string fileName, byte[] fileBytes)
        {
            string idEmployeesSalary = Guid.NewGuid().ToString();

            if (fileBytes == null)
            {
                // Every value is written as a literal here. value.ToString() uses the current
                // culture, so a decimal comma is turned into a dot, e.g. "1234,5" becomes
                // "1234.5", which SQL reads as a number.
                string query = String.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeesSalary] (idEmployeesSalary, idSalaryType, idEmployees, date, value, createdAt)
                    VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')", idEmployeesSalary, EscapeSqlString(idSalaryType), EscapeSqlString(idEmployees), Parameters.DateTimeToString(date), value.ToString().Replace(',', '.'), Parameters.DateTimeNowToString());

                // A negative result from ExecuteScalar counts as failure; anything else returns
                // the generated id.
                if (ExecuteScalar(query) >= 0)
                    return idEmployeesSalary;
                else
                    return "-1";
            }
            else
            {
                // The placeholder names such as "@idSalaryType" are formatted into the text
                // unquoted, so the command carries parameter markers for the type, employee, file
                // name and bytes, while the id, dates and value are still literals.
                string query = String.Format(@"SET DATEFORMAT ymd INSERT INTO [EmployeesSalary] (idEmployeesSalary, idSalaryType, idEmployees, date, value, createdAt, documentName, documentBytes)
                                      VALUES('{0}', {1}, {2}, '{3}', '{4}', '{5}', {6}, {7})", idEmployeesSalary, "@idSalaryType", "@idEmployees", Parameters.DateTimeToString(date), value.ToString().Replace(',', '.'), Parameters.DateTimeNowToString(), "@documentName", "@documentBytes");

                try
                {
                    // The VarBinary parameter is sized to the array length so the whole file is
                    // sent; fileBytes is non-null on this branch.
                    SqlParameter documentBytes = new SqlParameter("@documentBytes", SqlDbType.VarBinary, fileBytes.Length) { Value = fileBytes };

                    using (SqlCommand cmd = new SqlCommand(query))
                    {
                        // Null ids and file name are replaced with empty strings, because an
                        // ADO.NET parameter whose Value is null is not sent with the command.
                        cmd.Parameters.AddWithValue("@idSalaryType", idSalaryType ?? "");
                        cmd.Parameters.AddWithValue("@idEmployees", idEmployees ?? "");
                        cmd.Parameters.AddWithValue("@documentName", fileName ?? "");
                        cmd.Parameters.Add(documentBytes);
                        // The row count from ExecuteNonQuery is not checked; only an exception
                        // leads to "-1".
                        ExecuteNonQuery(cmd);
                    }
                }
                catch (Exception ex)
                {
                    Log.Info(query);
                    Log.Error("Error add new document!", ex);

                    return "-1";
                }


                return idEmployeesSalary;
            }
        }

        /// <summary>
        /// Returns the employee's live salary records, each joined to its live salary type so the
        /// type name is appended after the es.* columns. Rows are ordered newest date first.
        /// Records whose type has been soft-deleted do not appear.
        /// </summary>
        public DataTable GetEmployeesSalary(string idEmployee)
        {
            string query = String.Format(@"SET DATEFORMAT ymd SELECT es.*, st.name
                                            FROM EmployeesSalary es, SalaryType st
                                            WHERE es.deletedAt IS NULL AND st.deletedAt IS NULL AND es.idSalaryType = st.idSalaryType
                                            AND es.idEmployees = '{0}' 
                                            ORDER BY es.date DESC", EscapeSqlString(idEmployee));
            DataSet ds = this.GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                Log.Info(query);
                Log.Error("Error getEmployeesSalary (" + idEmployee + ")!");
                return null;
            }
        }

        /// <summary>
        /// Soft-deletes one salary record by stamping deletedAt. The deletedAt IS NULL condition
        /// stops an already deleted record from being stamped again, and the ExecuteScalar result
        /// is passed back unchanged.
        /// </summary>
        public int DeleteEmployeesSalary(string idEmployeesSalary)
        {
            string query = String.Format(@"UPDATE EmployeesSalary SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployeesSalary = '{0}'", EscapeSqlString(idEmployeesSalary), Parameters.DateTimeNowToString());

            return ExecuteScalar(query);
        }

        /// <summary>
        /// Sums salary values per employee for one calendar month; note the format arguments place
        /// year in {1} and month in {2}. listIdEmployees goes into IN (...) unchanged, like in the
        /// training total.
        /// </summary>
        public DataTable GetSalaryAccumulatedByMonth(string listIdEmployees, int month, int year)
        {
            string query = string.Format(@"
            SELECT e.idEmployees, e.number, e.name, e.idDepartment, d.name as depName, SUM(es.value) as total, e.rhEmployeeNumber
            FROM EmployeesSalary es, Employees e, Department d
            WHERE es.deletedAt IS NULL AND e.deletedAt IS NULL AND d.deletedAt IS NULL
            AND es.idEmployees = e.idEmployees AND e.idDepartment = d.idDepartment
            AND e.idEmployees in ({0}) AND YEAR(es.date) = {1} AND MONTH(es.date) = {2}

            GROUP BY e.idEmployees, e.number, e.name, e.idDepartment, d.name, e.rhEmployeeNumber
            ORDER BY e.number", listIdEmployees, year, month);


            DataSet ds = this.GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];

                // Adds a "date" text column so each total carries the period it belongs to.
                dt.Columns.Add("date", typeof(String));
                string m = "";


                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The month is padded to two digits, so month 3 becomes "03" and the column
                    // reads the year, a dash and "03". The value is the same for every row.
                    m = month.ToString();
                    if (m.Length < 2) m = "0" + month;

                    dt.Rows[i]["date"] = year + "-" + m;
                }

                return dt;
            }
            else
            {
                Log.Info(query);
                Log.Error("Error get GetSalaryAccumulatedByMonth");
                return null;
            }
        }
        #endregion

        #region Employee

        /// <summary>
        /// Stores the date's month and day as a four-character "MMdd" string, so 7 March becomes
        /// "0307", and stamps updatedAt. The ExecuteScalar result is discarded and 0 is returned in
        /// every case.
        /// </summary>
        public int UpdateEmployeeAuxiliar(DateTime date, string idEmployee)
        {
            string query = String.Format(@"SET DATEFORMAT ymd UPDATE [Employees] SET auxiliar = '{0}', updatedAt = '{2}' WHERE idEmployees = '{1}'", date.ToString("MMdd"), EscapeSqlString(idEmployee), Parameters.DateTimeNowToString());

            ExecuteScalar(query);

            return 0;
        }


        /// <summary>
        /// Resolves an RFID card number to enabled, live employees that also have a live Users row,
        /// restricted to typeOfApproval 0, 3 or 4. The user flags are returned with the employee.
        /// An unknown card gives an empty table, and a card linked to several matching employees
        /// gives several rows.
        /// </summary>
        public DataTable GetEmployeeFromCardNumber(string cardNumber)
        {
            string query = string.Format(@"SET DATEFORMAT ymd
            SELECT e.idEmployees, e.number, e.name, u.idUsers, u.allSectorsAvailable, u.showAllSectorOnSectorsAddMovements, u.notAppearOnSectorsAddMovements
            FROM Employees e, EmployeesRfidCards erc, RfidCards r, Users u
            WHERE u.deletedAt IS NULL AND e.deletedAt IS NULL AND erc.deletedAt IS NULL AND r.deletedAt IS NULL 
            AND e.idEmployees = erc.idEmployees AND erc.idRfidCards = r.idRfidCards AND e.idEmployees = u.idEmployees
            AND e.enable = 1 AND (typeOfApproval = 0 OR typeOfApproval = 3 OR typeOfApproval = 4) 
            AND r.number = '{0}' ", EscapeSqlString(cardNumber));

            DataSet ds = GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                // Unlike most reads here, only the error is logged; the query text is not.
                Log.Error("Error getting employee from card number(" + cardNumber + ")!");
                return null;
            }
        }

        /// <summary>
        /// Same card lookup and filters as GetEmployeeFromCardNumber but without the Users join, so
        /// employees with no user account are also found, and only id, number and name are
        /// returned.
        /// </summary>
        public DataTable GetEmployeeFromCardNumberWithoutUser(string cardNumber)
        {
            string query = string.Format(@"SET DATEFORMAT ymd
            SELECT e.idEmployees, e.number, e.name
            FROM Employees e, EmployeesRfidCards erc, RfidCards r
            WHERE e.deletedAt IS NULL AND erc.deletedAt IS NULL AND r.deletedAt IS NULL
            AND e.idEmployees = erc.idEmployees AND erc.idRfidCards = r.idRfidCards
            AND e.enable = 1 AND (typeOfApproval = 0 OR typeOfApproval = 3 OR typeOfApproval = 4) 
            AND r.number = '{0}' ", EscapeSqlString(cardNumber));

            DataSet ds = GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                Log.Error("Error getting employee from card number(" + cardNumber + ")!");
                return null;
            }
        }

        #endregion

        #region Empoloyees Not Allowed Vacations
        /// <summary>
        /// Records a period in which the employee may not take vacations, under a new GUID. Returns
        /// that GUID, or "-1" when ExecuteScalar reports a negative result.
        /// </summary>
        public string AddEmployeesNotAllowVacations(string idEmployees, DateTime startDate, DateTime endDate)
        {
            string idEmployeesNotAllowVacations = Guid.NewGuid().ToString();

            string query = String.Format(@"SET DATEFORMAT ymd INSERT INTO EmployeesNotAllowVacations (idEmployeesNotAllowVacations, idEmployees, startDate, endDate, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}') ", idEmployeesNotAllowVacations, EscapeSqlString(idEmployees), Parameters.DateTimeToString(startDate), Parameters.DateTimeToString(endDate), Parameters.DateTimeNowToString());

            if (ExecuteScalar(query) < 0)
                return "-1";
            else
                return idEmployeesNotAllowVacations;
        }
        /// <summary>
        /// Soft-deletes one period; here {0} is the timestamp and {1} the id, the reverse of
        /// DeleteEmployeesSalary.
        /// </summary>
        public int DeleteEmployeesNotAllowVacations(string idEmployeesNotAllowVacations)
        {
            string query = String.Format(@"SET DATEFORMAT ymd UPDATE [EmployeesNotAllowVacations] SET deletedAt = '{0}' WHERE deletedAt IS NULL AND idEmployeesNotAllowVacations = '{1}'", Parameters.DateTimeNowToString(), EscapeSqlString(idEmployeesNotAllowVacations));

            return ExecuteScalar(query);
        }
        /// <summary>
        /// Returns the employee's live blocked periods ordered by startDate, earliest first.
        /// </summary>
        public DataTable GetEmployeesNotAllowVacations(string idEmployees)
        {
            string query = string.Format(@"SET DATEFORMAT ymd SELECT * FROM EmployeesNotAllowVacations WHERE deletedAt IS NULL AND idEmployees = '{0}' ORDER BY startDate ", EscapeSqlString(idEmployees));

            DataSet ds = GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                Log.Error("Error getting GetEmployeesNotAllowVacations");
                return null;
            }
        }
        #endregion

        #region Employees Parameters

        /// <summary>
        /// Returns the employee's live parameter rows, one row per setting with a name and a text
        /// value, as written by AddEmployeesParameters.
        /// </summary>
        public DataTable GetEmployeesParameters(string idEmployee)
        {
            string query = String.Format(@"SELECT *
                                            FROM EmployeesParameters
                                            WHERE deletedAt IS NULL AND idEmployees = '{0}' ", EscapeSqlString(idEmployee));
            DataSet ds = this.GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                Log.Info(query);
                Log.Error("Error get EmployeesParameters (" + idEmployee + ")!");
                return null;
            }
        }

        /// <summary>
        /// Writes each setting as its own row in one batch of 17 INSERT statements. {0} (creation
        /// time) and {1} (employee id) are shared; each setting then uses three placeholders in
        /// turn: a new GUID, the literal setting name and its value, starting at {2}. Adding a
        /// setting means adding one more INSERT line using {53}, {54} and {55} and appending the
        /// matching triple to the arguments. Existing live rows are not touched, so saving again
        /// without DeleteEmployeesParameters first leaves two live rows per name.
        /// </summary>
        public int AddEmployeesParameters(string idEmployees, string initHourNightShift, string endHourNightShift, 
            string minExtraHoursToExport, bool allowMobileMovement, bool allowPortalMovement, bool allowTeleworkMovement, bool allowDrag, 
            bool notAllowRemoveSendPosition, bool needToSendDetails, string gmtTime, bool requiredApprovalMovementsOutsideSchedule,
            bool rejectedMovementsOutsideScheduleCreateMovementOnSchedule, bool allowOfflineMovements, 
            bool mandatoryToMake2Movements, bool mandatoryToMake4Movements, bool sendDriveStatus, bool mandatoryChooseTask)
        {
            // Text settings go through EscapeSqlString and booleans through Parameters.BoolToInt;
            // the setting names are fixed strings, so the names read back by
            // GetEmployeesParameters must match these exactly.
            string query = String.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{2}', '{1}', '{3}', '{4}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{5}', '{1}', '{6}', '{7}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{8}', '{1}', '{9}', '{10}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{11}', '{1}', '{12}', '{13}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{14}', '{1}', '{15}', '{16}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{17}', '{1}', '{18}', '{19}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{20}', '{1}', '{21}', '{22}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{23}', '{1}', '{24}', '{25}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{26}', '{1}', '{27}', '{28}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{29}', '{1}', '{30}', '{31}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{32}', '{1}', '{33}', '{34}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{35}', '{1}', '{36}', '{37}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{38}', '{1}', '{39}', '{40}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{41}', '{1}', '{42}', '{43}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{44}', '{1}', '{45}', '{46}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{47}', '{1}', '{48}', '{49}', '{0}');
                INSERT INTO [EmployeesParameters] (idEmployeesParameters, idEmployees, name, value, createdAt) VALUES ('{50}', '{1}', '{51}', '{52}', '{0}');
            ", Parameters.DateTimeNowToString(), EscapeSqlString(idEmployees), Guid.NewGuid().ToString(), "initHourNightShift", EscapeSqlString(initHourNightShift),
                Guid.NewGuid().ToString(), "endHourNightShift", EscapeSqlString(endHourNightShift),
                Guid.NewGuid().ToString(), "minExtraHoursToExport", EscapeSqlString(minExtraHoursToExport),
                Guid.NewGuid().ToString(), "allowMobileMovement", Parameters.BoolToInt(allowMobileMovement),
                Guid.NewGuid().ToString(), "allowPortalMovement", Parameters.BoolToInt(allowPortalMovement),
                Guid.NewGuid().ToString(), "allowTeleworkMovement", Parameters.BoolToInt(allowTeleworkMovement),
                Guid.NewGuid().ToString(), "allowDrag", Parameters.BoolToInt(allowDrag),
                Guid.NewGuid().ToString(), "notAllowRemoveSendPosition", Parameters.BoolToInt(notAllowRemoveSendPosition),
                Guid.NewGuid().ToString(), "needToSendDetails", Parameters.BoolToInt(needToSendDetails),
                Guid.NewGuid().ToString(), "gmtTime", EscapeSqlString(gmtTime),
                Guid.NewGuid().ToString(), "requiredApprovalMovementsOutsideSchedule", Parameters.BoolToInt(requiredApprovalMovementsOutsideSchedule), 
                Guid.NewGuid().ToString(), "rejectedMovementsOutsideScheduleCreateMovementOnSchedule", Parameters.BoolToInt(rejectedMovementsOutsideScheduleCreateMovementOnSchedule), 
                Guid.NewGuid().ToString(), "allowOfflineMovements", Parameters.BoolToInt(allowOfflineMovements),
                Guid.NewGuid().ToString(), "mandatoryToMake2Movements", Parameters.BoolToInt(mandatoryToMake2Movements),
                Guid.NewGuid().ToString(), "mandatoryToMake4Movements", Parameters.BoolToInt(mandatoryToMake4Movements), 
                Guid.NewGuid().ToString(), "sendDriveStatus", Parameters.BoolToInt(sendDriveStatus),
                Guid.NewGuid().ToString(), "mandatoryChooseTask", Parameters.BoolToInt(mandatoryChooseTask));

            // The whole batch runs in a single ExecuteScalar call, and its result is returned
            // unchanged.
            return ExecuteScalar(query);
        }

        /// <summary>
        /// Soft-deletes every live parameter row of the employee at once, so it can come before a
        /// fresh AddEmployeesParameters. It returns 0 regardless of the ExecuteScalar result.
        /// </summary>
        public int DeleteEmployeesParameters(string idEmployees)
        {
            string query = String.Format(@"SET DATEFORMAT ymd UPDATE EmployeesParameters SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}' ", EscapeSqlString(idEmployees), Parameters.DateTimeNowToString());

            ExecuteScalar(query);

            return 0;
        }

        #endregion

        #region Visitors Schedule

        /// <summary>
        /// Lists pending visitor notifications, meaning notify = '1' with no dateNotify yet,
        /// together with the visitor's contact details and the host employee's e-mail addresses. No
        /// deletedAt filter is applied to any of the three tables.
        /// </summary>
        public DataTable GetVisitorsToNotify()
        {
            string query = string.Format(@" SELECT vn.idVisitorsNotification, v.idVisitors, v.number, v.name, e.number as employeeNumber, e.name as employeeName, e.personalEmail, e.companyEmail, v.email, v.phone, v.cellphone FROM VisitorsNotification vn, Visitors v, Employees e WHERE vn.idVisitors = v.idVisitors AND e.idEmployees = vn.idEmployees AND notify = '1' AND dateNotify IS NULL ");

            DataSet ds = GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                Log.Error("Error getting visitors by createdAt!");
                return null;
            }
        }
        /// <summary>
        /// Marks a notification as sent by setting dateNotify, which drops it from
        /// GetVisitorsToNotify. The same timestamp placeholder {1} fills both dateNotify and
        /// updatedAt. Returns -1 on a negative ExecuteScalar result, otherwise 0.
        /// </summary>
        public int UpdateVisitorsNotification(string idVisitorsNotification)
        {
            string query = String.Format(@"SET DATEFORMAT ymd UPDATE [VisitorsNotification] SET dateNotify = '{1}', updatedAt = '{1}' WHERE idVisitorsNotification = '{0}'",
                EscapeSqlString(idVisitorsNotification), Parameters.DateTimeNowToString());

            if (ExecuteScalar(query) < 0)
            {
                return -1;
            }

            return 0;
        }
        #endregion

        #region Telework pictures
        /// <summary>
        /// Stores one telework picture under a new GUID. The employee id, image name, movement id
        /// and bytes are sent as parameters, while type and the dates are literals. The method
        /// returns the ExecuteNonQuery result, or -1 when any step throws; a null picture fails at
        /// picture.Length inside the try and also ends as -1.
        /// </summary>
        public int SaveTeleworkPictures(string filename, byte[] picture, string idEmployees, DateTime date, int type, string idMoviments)
        {
            int result = 0;

            string idTeleworkPictures = Guid.NewGuid().ToString();

            string query = String.Format(@"SET DATEFORMAT ymd INSERT INTO TeleworkPictures (idTeleworkPictures, [idEmployees], [date], [imageName], [imageBytes], type, idMoviments, createdAt) VALUES ('{0}', {1}, '{2}', {3}, {4}, '{5}', {6}, '{7}')",
                                            idTeleworkPictures, "@idEmployees", Parameters.DateTimeToString(date), "@imageName", "@imageBytes", type, "@idMoviments",
                                            Parameters.DateTimeNowToString());

            try
            {
                SqlParameter imageBytes = new SqlParameter("@imageBytes", SqlDbType.VarBinary, picture.Length) { Value = picture };

                using (SqlCommand cmd = new SqlCommand(query))
                {
                    cmd.Parameters.AddWithValue("@idEmployees", idEmployees ?? "");
                    cmd.Parameters.AddWithValue("@imageName", filename ?? "");
                    cmd.Parameters.AddWithValue("@idMoviments", idMoviments ?? "");
                    cmd.Parameters.Add(imageBytes);
                    result = ExecuteNonQuery(cmd);
                }

            }
            catch (Exception ex)
            {
                Log.Info(query);
                Log.Error("Error SaveTeleworkPictures!", ex);

                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Returns live pictures, including their bytes, for the listed employees with dates
        /// between the two bounds, both bounds included. listEmployees goes into IN (...)
        /// unchanged. Rows are sorted by employee number and then by date, and url is returned as
        /// an empty string column.
        /// </summary>
        public DataTable GetTeleworkPictures(string listEmployees, DateTime startDate, DateTime endDate)
        {
            string query = string.Format(@" SET DATEFORMAT ymd
            SELECT tp.idTeleworkPictures, e.idEmployees, e.number, e.name, d.name as department, tp.date, tp.imageName, tp.imageBytes, tp.type, '' as url 
            FROM TeleworkPictures tp, Employees e, Department d
            WHERE tp.deletedAt IS NULL AND e.deletedAt IS NULL 
            AND tp.idEmployees = e.idEmployees AND e.idDepartment = d.idDepartment 
            AND tp.idEmployees in ({0}) AND tp.date BETWEEN '{1}' AND '{2}' 
            ORDER BY e.number, tp.date", listEmployees, Parameters.DateTimeToString(startDate), Parameters.DateTimeToString(endDate));

            DataSet ds = GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                Log.Error("Error getting visitors by createdAt!");
                return null;
            }
        }

        /// <summary>
        /// option 1 keeps only type 1 pictures, option 2 only type 0, and any other value applies
        /// no type filter.
        /// </summary>
        public DataTable GetTeleworkPicturesByMovement(string idMoviments, int option)
        {
            string typePics = "";

            if(option == 1)
                typePics = " AND type = 1 ";
            else if(option == 2)
                typePics = " AND type = 0 ";

            // Same columns as GetTeleworkPictures plus an empty portalURL, limited to one movement
            // id; typePics is appended as raw SQL after the movement condition.
            string query = string.Format(@" SET DATEFORMAT ymd
            SELECT tp.idTeleworkPictures, e.idEmployees, e.number, e.name, d.name as department, tp.date, tp.imageName, tp.imageBytes, tp.type, '' as url, '' as portalURL
            FROM TeleworkPictures tp, Employees e, Department d
            WHERE tp.deletedAt IS NULL AND e.deletedAt IS NULL 
            AND tp.idEmployees = e.idEmployees AND e.idDepartment = d.idDepartment 
            AND tp.idMoviments = '{0}' {1}
            ORDER BY e.number, tp.date", EscapeSqlString(idMoviments), typePics);
            
            DataSet ds = GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                Log.Error("Error getting visitors by createdAt!");
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Returns the date of the employee's most recent WorkResume row, formatted with
        /// Parameters.DateTimeToString(..., true). When no row exists or the query fails, it
        /// returns an empty string.
        /// </summary>
        public string GetLastDayOfRecalc(string idEmployees)
        {
            string query = String.Format(@"SET DATEFORMAT ymd 
            SELECT TOP(1)* 
            FROM WorkResume 
            WHERE idEmployee = '{0}' 
            ORDER BY date DESC ", EscapeSqlString(idEmployees));

            DataSet ds = GetFromDB(query);

            // Requiring at least one row means an employee with no WorkResume rows also takes the
            // else branch and is logged as an error.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (ds.Tables.Count > 0)
                {
                    return Parameters.DateTimeToString(Convert.ToDateTime(ds.Tables[0].Rows[0]["date"]), true);
                }
            }
            else
            {
                Log.Info(query);
                Log.Error("Error getting employee date period resume.");
                return "";
            }
            return "";
        }

        /// <summary>
        /// Moves the employee to another department and stamps updatedAt; returns -1 when
        /// ExecuteScalar is negative, otherwise 0.
        /// </summary>
        public int UpdateEmployeeDepartment(string idEmployees, string idDepartment)
        {
            string query = String.Format(@"SET DATEFORMAT ymd UPDATE [Employees] SET idDepartment = '{1}', updatedAt = '{2}' WHERE idEmployees = '{0}'", EscapeSqlString(idEmployees), EscapeSqlString(idDepartment), Parameters.DateTimeNowToString());

            if (ExecuteScalar(query) < 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// The integer status is written as a quoted literal, e.g. 2 becomes '2', and SQL Server
        /// converts it to the column type; the return codes match UpdateEmployeeDepartment.
        /// </summary>
        public int UpdateEmployeeMaritalStatus(string idEmployees, int maritalStatus)
        {
            string query = String.Format(@"SET DATEFORMAT ymd UPDATE [Employees] SET maritalStatus = '{1}', updatedAt = '{2}' WHERE idEmployees = '{0}'", EscapeSqlString(idEmployees), maritalStatus, Parameters.DateTimeNowToString());

            if (ExecuteScalar(query) < 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Same pattern as UpdateEmployeeMaritalStatus, applied to the gender column.
        /// </summary>
        public int UpdateEmployeeGender(string idEmployees, int gender)
        {
            string query = String.Format(@"SET DATEFORMAT ymd UPDATE [Employees] SET gender = '{1}', updatedAt = '{2}' WHERE idEmployees = '{0}'", EscapeSqlString(idEmployees), gender, Parameters.DateTimeNowToString());

            if (ExecuteScalar(query) < 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// The two lunch-hour values are written as the integers given, while the four booleans go
        /// through BoolToInt. Note that updatedAt is {6} and hoursPackage is {7} in the format
        /// arguments. Return codes match the other single-row updates.
        /// </summary>
        public int UpdateEmployeeInfo(string idEmployees, int removeLunchHour, int removeLunchHourWithoutMoviments, bool ignoreHolidays, 
            bool ignoreExtraHours, bool differentParameters, bool hoursPackage)
        {
            string query = String.Format(@"SET DATEFORMAT ymd UPDATE [Employees] SET removeLunchHour = '{1}', removeLunchHourWithoutMoviments = '{2}', ignoreHolidays = '{3}', ignoreExtraHours = '{4}', differentParameters = '{5}', updatedAt = '{6}', hoursPackage = '{7}' WHERE idEmployees = '{0}'", EscapeSqlString(idEmployees), removeLunchHour, removeLunchHourWithoutMoviments, Parameters.BoolToInt(ignoreHolidays), Parameters.BoolToInt(ignoreExtraHours), Parameters.BoolToInt(differentParameters), Parameters.DateTimeNowToString(), Parameters.BoolToInt(hoursPackage));

            if (ExecuteScalar(query) < 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Sets the single differentPackageHoursConfigurations flag from a bool via BoolToInt;
        /// returns -1 or 0 as in the other updates.
        /// </summary>
        public int UpdateEmployeePackageHoursDifferentConfigurations(string idEmployees, bool differentPackageHoursConfigurations)
        {
            string query = String.Format(@"SET DATEFORMAT ymd UPDATE [Employees] SET differentPackageHoursConfigurations = '{1}', updatedAt = '{2}' WHERE idEmployees = '{0}'", EscapeSqlString(idEmployees), Parameters.BoolToInt(differentPackageHoursConfigurations), Parameters.DateTimeNowToString());

            if (ExecuteScalar(query) < 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Rewrites the core employee fields. The birth date is formatted, passed through
        /// CryptorEngine.Encrypt and then escaped before being stored. The idEmployees value is the
        /// last placeholder, {7}, and 0 is returned regardless of the ExecuteScalar result.
        /// </summary>
        public int UpdateEmployee(string idEmployees, int number, string name, DateTime dateBirth, bool enable, string rhEmployeeNumber, int gender)
        {
            string text = @"SET DATEFORMAT ymd 
                UPDATE [Employees] SET number = '{0}', name = '{1}', dateBirth = '{2}', enable = '{3}', rhEmployeeNumber = '{4}', gender = '{5}', updatedAt = '{6}'
                WHERE idEmployees = '{7}'";
            
            string query = String.Format(text, number, EscapeSqlString(name), EscapeSqlString(CryptorEngine.Encrypt(Parameters.DateTimeToString(dateBirth))), Parameters.BoolToInt(enable), EscapeSqlString(rhEmployeeNumber), gender, Parameters.DateTimeNowToString(), EscapeSqlString(idEmployees));
            
            ExecuteScalar(query);

            return 0;
        }

        /// <summary>
        /// Lists live vacations of a department's employees whose startDate lies within the range,
        /// both ends included, newest first. A vacation that starts before startDate is left out
        /// even if it runs into the range.
        /// </summary>
        public DataTable GetVacationsByDepartment(string idDepartment, DateTime startDate, DateTime endDate)
        {
            string query = String.Format(@"SET DATEFORMAT ymd 
            SELECT v.idVacations, v.startDate, v.endDate, v.observations, v.approved, v.approvedBySuperior, v.numberDays, e.idEmployees, e.number, e.name, e.idDepartment, d.name AS Department
            FROM Vacations v, EmployeeVacations ev, Employees e, Department d
            
            WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL AND e.deletedAt IS NULL AND d.deletedAt IS NULL 
            AND v.idVacations = ev.idVacations AND ev.idEmployees = e.idEmployees AND e.idDepartment = d.idDepartment
            AND v.startDate BETWEEN '{0}' AND '{1}'  AND d.idDepartment = '{2}'
            ORDER BY v.startDate DESC",
            Parameters.DateTimeToString(startDate), Parameters.DateTimeToString(endDate), EscapeSqlString(idDepartment));

            var ds = GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                Log.Info(query);
                Log.Error("Error select !");
                return null;
            }
        }

        /// <summary>
        /// Returns the whole DataSet, not just a table, holding the employee's VacationsResume rows
        /// for one year with olderApproved = 0, plus the employee and department names.
        /// </summary>
        public DataSet GetOlderVacationsToApprove(string idEmployees, int year)
        {
            string query = String.Format(@"SET DATEFORMAT ymd 
                SELECT vr.idVacationsResume, vr.idEmployee, vr.year, vr.total, vr.used, vr.older, vr.manualyClassified, vr.olderApproved, e.number, e.name, e.idDepartment, d.name as department
                FROM VacationsResume vr, Employees as e, Department d
                WHERE vr.deletedAt IS NULL AND e.deletedAt IS NULL AND d.deletedAt IS NULL 
                AND e.idEmployees = vr.idEmployee AND d.idDepartment = e.idDepartment AND e.idEmployees = '{0}' 
                AND vr.olderApproved = 0 AND vr.year = '{1}'
                ORDER BY vr.year ", EscapeSqlString(idEmployees), year);

            DataSet ds = this.GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds;
            }
            else
            {
                Log.Info(query);
                Log.Error("Error getting GetOlderVacationsToApprove!");
                return null;
            }
        }

        /// <summary>
        /// Sets or clears olderApproved on one VacationsResume row, after which an approved row no
        /// longer appears in GetOlderVacationsToApprove. Returns 0 regardless of the ExecuteScalar
        /// result.
        /// </summary>
        public int UpdateVacationsResumeOlderApproved(string idVacationsResume, bool olderApproved)
        {
            string query = String.Format(@"SET DATEFORMAT ymd UPDATE [VacationsResume] SET [olderApproved] = '{0}', updatedAt = '{1}' WHERE idVacationsResume = '{2}'", Parameters.BoolToInt(olderApproved), Parameters.DateTimeNowToString(), EscapeSqlString(idVacationsResume));

            ExecuteScalar(query);

            return 0;
        }

        /// <summary>
        /// Returns the live vacations of the listed employees that start in the given year,
        /// earliest first. listIdEmployees is inserted into IN (...) unchanged, and the result is a
        /// DataSet like GetOlderVacationsToApprove.
        /// </summary>
        public DataSet GetEmployeesVacationsOverall(string listIdEmployees, int year)
        {
            string query = String.Format(@"SET DATEFORMAT ymd 
            SELECT v.idVacations, v.startDate, v.endDate, v.approved, v.approvedBySuperior, [numberDays], ev.idEmployees
            FROM Vacations as v, EmployeeVacations as ev  
            WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL 
            AND ev.idEmployees in ({0}) AND ev.idVacations = v.idVacations 
            AND DATEPART(year,v.startdate) = '{1}'
            ORDER BY v.startDate ASC", listIdEmployees, year);

            DataSet ds = GetFromDB(query);

            if (ds != null && ds.Tables.Count > 0)
            {
                return ds;
            }
            else
            {
                Log.Info(query);
                Log.Error("Error getting vacation detail!");
                return null;
            }
        }

        /// <summary>
        /// Doubles each apostrophe so the value stays inside a single-quoted SQL literal, e.g.
        /// "it's" becomes "it''s". A null input returns null, which string.Format writes as
        /// nothing, so the literal becomes ''.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
