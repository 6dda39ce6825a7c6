/*
 * Data-access layer for an alerting feature: it stores alert definitions, links them to employees
 * and visitors, queues outgoing emails, SMS messages and mailbox notes, and records when each is
 * sent, confirmed or read. Every statement runs through the inherited GetFromDBDataTable,
 * GetFromDB or ExecuteScalar against the connection set in the constructor. Rows are never
 * physically removed; delete methods stamp deletedAt and nearly every read filters on deletedAt IS
 * NULL. A scheduler-style flow is implied by the lastProcess columns: callers fetch alerts or
 * links whose lastProcess is older than a cutoff, queue messages with the Add methods, then
 * advance lastProcess and stamp dateSend.
 */
namespace Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using time.track.utils;

    /// <summary>
    /// Alert storage built on MainObject; each public method issues one self-contained statement,
    /// or two in AddAlertsEmail, AddAlertsSMS and the mail-box duplicate flow, so no state is kept
    /// between calls apart from the connection.
    /// </summary>
    public class Alerts : MainObject
    {

        /// <summary>
        /// The connection string must be set here before any query method runs, because every
        /// method relies on the inherited connection.
        /// </summary>
        public Alerts(string conn)
        {
            SetConnection(conn);
        }

        /// <summary>
        /// Creates a new alert when idAlerts is the literal "-1" and returns its new GUID string;
        /// otherwise updates the row with that id and returns "0". Failures are logged and reported
        /// as "-2" for insert and "-3" for update instead of throwing. Null strings are stored as
        /// empty strings. The last four flags go through Parameters.BoolToInt, while the other
        /// booleans are passed as bool.
        /// </summary>
        public string newOrUpdateAlerts(string idAlerts, string idAlertType, string name, string strTime, DateTime date, int active, int repeat, string daysToRepeat, bool sendToEmployees, string employeesSubjectTemplate, string employeesBodyTemplate, bool sendToSuperior, string superiorSubjectTemplate, string superiorBodyTemplate, bool oneTimePerMonth, int dayOfMonth, string properties, DateTime lastProcess, string sendToSpecificEmail, string sendToSpecificSMS, bool sendToEmployeesSMS, bool sendToSuperiorSMS, bool associateWithNewEmployees, bool onlySendIfEmployeeHasFingerPrint, bool onlySendOnScheduledTime, bool mergeEmailsIntoOne)
        {
            // The values that the insert and the update both write (the update leaves lastProcess as it is).
            var parameters = new List<SqlParameter> {
                new SqlParameter("@idAlertType", idAlertType ?? ""), new SqlParameter("@name", name ?? ""), new SqlParameter("@time", strTime ?? ""), new SqlParameter("@date", Parameters.DateTimeToString(date)),
                new SqlParameter("@active", active), new SqlParameter("@repeat", repeat), new SqlParameter("@daysToRepeat", daysToRepeat ?? ""), new SqlParameter("@sendToEmployees", sendToEmployees),
                new SqlParameter("@employeesSubjectTemplate", employeesSubjectTemplate ?? ""), new SqlParameter("@employeesBodyTemplate", employeesBodyTemplate ?? ""), new SqlParameter("@sendToSuperior", sendToSuperior),
                new SqlParameter("@superiorSubjectTemplate", superiorSubjectTemplate ?? ""), new SqlParameter("@superiorBodyTemplate", superiorBodyTemplate ?? ""), new SqlParameter("@oneTimePerMonth", oneTimePerMonth),
                new SqlParameter("@dayOfMonth", dayOfMonth), new SqlParameter("@properties", properties ?? ""), new SqlParameter("@sendToSpecificEmail", sendToSpecificEmail ?? ""), new SqlParameter("@sendToSpecificSMS", sendToSpecificSMS ?? ""),
                new SqlParameter("@sendToEmployeesSMS", sendToEmployeesSMS), new SqlParameter("@sendToSuperiorSMS", sendToSuperiorSMS), new SqlParameter("@associateWithNewEmployees", Parameters.BoolToInt(associateWithNewEmployees)),
                new SqlParameter("@onlySendIfEmployeeHasFingerPrint", Parameters.BoolToInt(onlySendIfEmployeeHasFingerPrint)), new SqlParameter("@onlySendOnScheduledTime", Parameters.BoolToInt(onlySendOnScheduledTime)),
                new SqlParameter("@mergeEmailsIntoOne", Parameters.BoolToInt(mergeEmailsIntoOne)), new SqlParameter("@lastProcess", Parameters.DateTimeToString(lastProcess)), new SqlParameter("@now", Parameters.DateTimeNowToString()) };

            // Only the exact string "-1" selects the insert; any other value, including null or an
            // empty string, goes to the update branch.
            if (idAlerts == "-1")
            {
                try
                {
                    // The key is generated in code rather than by the database, so the caller gets
                    // it back without a second query.
                    string id = Guid.NewGuid().ToString();
                    // SET DATEFORMAT ymd makes SQL Server read the formatted date strings in
                    // year-month-day order; every statement in this class starts with it for the
                    // same reason.
                    string strStatement = "SET DATEFORMAT ymd " +
                    "INSERT INTO Alerts (" +
                    "idAlerts, idAlertType, name, time, date, active, repeat, daysToRepeat, sendToEmployees, employeesSubjectTemplate, employeesBodyTemplate, sendToSuperior, superiorSubjectTemplate, superiorBodyTemplate, oneTimePerMonth, dayOfMonth, properties, lastProcess, createdAt, sendToSpecificEmail, sendToSpecificSMS, sendToEmployeesSMS, sendToSuperiorSMS, associateWithNewEmployees, onlySendIfEmployeeHasFingerPrint, onlySendOnScheduledTime, mergeEmailsIntoOne" +
                    ") Values(" +
                    "@idAlerts, @idAlertType, @name, @time, @date, @active, @repeat, @daysToRepeat, @sendToEmployees, @employeesSubjectTemplate, @employeesBodyTemplate, @sendToSuperior, @superiorSubjectTemplate, @superiorBodyTemplate, @oneTimePerMonth, @dayOfMonth, @properties, @lastProcess, @now, @sendToSpecificEmail, @sendToSpecificSMS, @sendToEmployeesSMS, @sendToSuperiorSMS, @associateWithNewEmployees, @onlySendIfEmployeeHasFingerPrint, @onlySendOnScheduledTime, @mergeEmailsIntoOne" +
                    ")";
                    // @idAlerts is added per branch because the insert uses a new GUID and the
                    // update uses the caller's id.
                    parameters.Add(new SqlParameter("@idAlerts", id));
                    ExecuteScalar(strStatement, parameters.ToArray());
                    return id;
                }
                catch (Exception e)
                {
                    Shared.Log.Error("Error add new Alerts!", e);
                    return "-2";
                }
            }

            else
            {
                try
                {
                    // The update does not touch createdAt or lastProcess, so editing an alert does
                    // not reset its processing schedule.
                    string strStatement = "SET DATEFORMAT ymd " +
                        "UPDATE Alerts SET name = @name, time = @time, date = @date, active = @active, repeat = @repeat, daysToRepeat = @daysToRepeat, sendToEmployees = @sendToEmployees, employeesSubjectTemplate = @employeesSubjectTemplate, employeesBodyTemplate = @employeesBodyTemplate, sendToSuperior = @sendToSuperior, superiorSubjectTemplate = @superiorSubjectTemplate, superiorBodyTemplate = @superiorBodyTemplate, oneTimePerMonth = @oneTimePerMonth, properties = @properties, updatedAt = @now, idAlertType = @idAlertType, dayOfMonth = @dayOfMonth, sendToSpecificEmail = @sendToSpecificEmail, sendToSpecificSMS = @sendToSpecificSMS, sendToEmployeesSMS = @sendToEmployeesSMS, sendToSuperiorSMS = @sendToSuperiorSMS, associateWithNewEmployees = @associateWithNewEmployees, onlySendIfEmployeeHasFingerPrint = @onlySendIfEmployeeHasFingerPrint, onlySendOnScheduledTime = @onlySendOnScheduledTime, mergeEmailsIntoOne = @mergeEmailsIntoOne WHERE idAlerts = @idAlerts";
                    parameters.Add(new SqlParameter("@idAlerts", idAlerts));
                    // The result of ExecuteScalar is not inspected, so an id that matches no row
                    // still returns "0".
                    ExecuteScalar(strStatement, parameters.ToArray());
                }
                catch (Exception e)
                {
                    Shared.Log.Error("Error change Alerts!", e);
                    return "-3";
                }
                return "0";
            }


        }

        public DataTable getAlertsById(string idAlerts)
        {
            // The id is placed directly into the SQL text, so it must be a plain id string.
            return GetFromDBDataTable(string.Format("SET DATEFORMAT ymd " +
                "SELECT * FROM Alerts WHERE idAlerts = '{0}' AND deletedAt IS NULL", idAlerts));
        }
        /// <summary>
        /// Returns a ready-made parenthesised SQL list of idAlertType values, meant to follow IN or
        /// NOT IN. getAlertsByLastProcess and getEmployeesAlertsByLastProcess use it in opposite
        /// ways, so every alert type belongs to exactly one of the two paths. Adding a type here
        /// moves it from the per-employee path to the processSpecific path.
        /// </summary>
        public string GetListOfImmediateAlerts()
        {
            return "('08d8268f-7d1f-4cc5-9380-0238302a9f10', '08d8268f-7d1f-4cc5-9380-0238302a9f11', '08d8268f-7d1f-4cc5-9380-0238302a9f12', '08d8268f-7d1f-4cc5-9380-0238302a9f13', '08d8268f-7d1f-4cc5-9380-0238302a9f15', '08d8268f-7d1f-4cc5-9380-0238302a9f16', '08d8268f-7d1f-4cc5-9380-0238302a9f18', '08d8268f-7d1f-4cc5-9380-0238302a9f19', '08d8268f-7d1f-4cc5-9380-0238302a9f24', '08d8268f-7d1f-4cc5-9380-0238302a9f32', '08d8268f-7d1f-4cc5-9380-0238302a9f33', '08d8268f-7d1f-4cc5-9380-0238302a9f34', '08d8268f-7d1f-4cc5-9380-0238302a9f36')";
        }



        /// <summary>
        /// Returns non-deleted alerts whose lastProcess is strictly before the cutoff. Rows with a
        /// NULL lastProcess never match "&lt;". Without processSpecific, inactive alerts and every
        /// alert type are included.
        /// </summary>
        public DataTable getAlertsByLastProcess(DateTime lastProcess, bool processSpecific)
        {
            string strStatement = string.Format("SET DATEFORMAT ymd " +
                "SELECT * FROM Alerts WHERE deletedAt IS NULL AND lastProcess < '{0}' ", Parameters.DateTimeToString(lastProcess));

            // The processSpecific query replaces the plain one rather than extending it. It keeps
            // only active alerts whose type is in GetListOfImmediateAlerts.
            if (processSpecific)
            {
                strStatement = "SET DATEFORMAT ymd " +
                "SELECT * FROM Alerts WHERE deletedAt IS NULL AND lastProcess < '" +
                Parameters.DateTimeToString(lastProcess) + "' AND idAlertType IN " + GetListOfImmediateAlerts() + " AND active = '1' ";
            }

            return GetFromDBDataTable(strStatement);
        }

        public DataTable getAlertsByName(string name)
        {
            // The name is sent as a parameter, so any characters in it are matched literally.
            return GetFromDBDataTable("SET DATEFORMAT ymd " +
                "SELECT * FROM Alerts WHERE name = @name AND deletedAt IS NULL", 0, new SqlParameter("@name", name));
        }

        public DataTable getAllAlerts()
        {
            return GetFromDBDataTable("SET DATEFORMAT ymd " +
                "SELECT * FROM Alerts WHERE deletedAt IS NULL ORDER BY name");
        }

        public DataTable getAllAlertsType()
        {
            return GetFromDBDataTable("SET DATEFORMAT ymd " +
                    "SELECT * FROM AlertsType WHERE deletedAt IS NULL ORDER BY name ");
        }

        /// <summary>
        /// Finds the emails queued for one employee under one alert during the calendar day that
        /// contains date. The time part of date is ignored: 14:30 on a given day widens to 00:00:00
        /// through 23:59:59 of that day.
        /// </summary>
        public DataTable getAllAlertsEmailOfEmployeeByDate(DateTime date, string idAlerts, string idEmployees)
        {
            // Both bounds keep the date of the argument and overwrite its time, and BETWEEN
            // includes both ends.
            DateTime startDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            DateTime endDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
            string strStatement = string.Format("SET DATEFORMAT ymd SELECT * " +
                "FROM AlertsEmail ae, EmployeesAlerts ea, Alerts a " +
                "WHERE ae.deletedAt IS NULL AND ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ae.createdAt BETWEEN '{0}' AND '{1}' " +
                "AND ae.idEmployeesAlerts = ea.idEmployeesAlerts AND ea.idAlerts = a.idAlerts AND a.idAlerts = '{2}' AND ea.idEmployees = '{3}' ",
                Parameters.DateTimeToString(startDate), Parameters.DateTimeToString(endDate), idAlerts, idEmployees);

            return GetFromDBDataTable(strStatement);
        }

        public DataTable getAllAlertsEmailTemplates()
        {
            string strStatement = "SET DATEFORMAT ymd SELECT * FROM AlertsEmailTemplates WHERE deletedAt IS NULL ORDER BY name ";
            return GetFromDBDataTable(strStatement);
        }

        /// <summary>
        /// Lists every unsent, non-deleted email together with the scheduling fields of its alert.
        /// The idEmployeesAlerts column of AlertsEmail can hold several kinds of key, so the UNION
        /// has four branches. The first joins through EmployeesAlerts, the second treats the value
        /// as an Alerts id, and the third joins through VisitorsAlerts. The fourth takes rows
        /// carrying one fixed literal id and fills the alert columns with constants, because there
        /// is no alert to join. Only AlertsEmail.deletedAt is checked, so a pending email is
        /// returned even if its alert or link is soft-deleted. UNION also removes identical rows.
        /// </summary>
        public DataTable getEmailsToSend()
        {
            string strStatement = "SET DATEFORMAT ymd " +
            "SELECT ae.idAlertsEmail, ae.idEmployeesAlerts, ae.emailsToSend, ae.subjecToSend, ae.bodyToSend, ae.attachPath, ae.dateSend, a.idAlertType, a.onlySendOnScheduledTime, a.oneTimePerMonth, a.dayOfMonth, a.repeat, a.daysToRepeat, a.date, a.time " +
            "FROM AlertsEmail ae, EmployeesAlerts ea, Alerts a " +
            "WHERE ae.deletedAt IS NULL AND ae.dateSend IS NULL " +
            "AND ae.idEmployeesAlerts = ea.idEmployeesAlerts AND ea.idAlerts = a.idAlerts " +
            "UNION " +
            "SELECT ae.idAlertsEmail, ae.idEmployeesAlerts, ae.emailsToSend, ae.subjecToSend, ae.bodyToSend, ae.attachPath, ae.dateSend, a.idAlertType, a.onlySendOnScheduledTime, a.oneTimePerMonth, a.dayOfMonth, a.repeat, a.daysToRepeat, a.date, a.time " +
            "FROM AlertsEmail ae, Alerts a " +
            "WHERE ae.deletedAt IS NULL AND ae.dateSend IS NULL " +
            "AND ae.idEmployeesAlerts = a.idAlerts " +
            "UNION " +
            "SELECT ae.idAlertsEmail, ae.idEmployeesAlerts, ae.emailsToSend, ae.subjecToSend, ae.bodyToSend, ae.attachPath, ae.dateSend, a.idAlertType, a.onlySendOnScheduledTime, a.oneTimePerMonth, a.dayOfMonth, a.repeat, a.daysToRepeat, a.date, a.time " +
            "FROM AlertsEmail ae, VisitorsAlerts va, Alerts a " +
            "WHERE ae.deletedAt IS NULL AND ae.dateSend IS NULL " +
            "AND ae.idEmployeesAlerts = va.idVisitorsAlerts AND va.idAlerts = a.idAlerts " +
            "UNION " +
            "SELECT ae.idAlertsEmail, ae.idEmployeesAlerts, ae.emailsToSend, ae.subjecToSend, ae.bodyToSend, ae.attachPath, ae.dateSend, '00000000-0000-0000-0000-000000000000' as idAlertType, 0 as onlySendOnScheduledTime, 0 as oneTimePerMonth, 1 as dayOfMonth, 0 as repeat, '' as daysToRepeat, GETDATE() as date, '' as time " +
            "FROM AlertsEmail ae " +
            "WHERE ae.deletedAt IS NULL AND ae.dateSend IS NULL " +
            "AND ae.idEmployeesAlerts = '00000000-0000-0000-0000-000000000000' ";
            return GetFromDBDataTable(strStatement);
        }

        /// <summary>
        /// Each employee-alert link is returned joined with its alert, so SELECT * yields columns
        /// from both tables.
        /// </summary>
        public DataTable getEmployeesAlerts()
        {
            return GetFromDBDataTable("SET DATEFORMAT ymd " +
                "SELECT * FROM EmployeesAlerts ea, Alerts a WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idAlerts = a.idAlerts");
        }

        /// <summary>
        /// Unlike the other link queries, this one also joins Employees, so links of disabled or
        /// deleted employees are left out.
        /// </summary>
        public DataTable getEmployeesAlertsByAlerts(string idAlerts)
        {
            string strStatement = string.Format("SET DATEFORMAT ymd " +
                "SELECT * " +
                "FROM EmployeesAlerts ea, Alerts a, Employees e " +
                "WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND e.deletedAt IS NULL " +
                "AND ea.idAlerts = a.idAlerts AND ea.idEmployees = e.idEmployees " +
                "AND e.enable = 'True' " +
                "AND ea.idAlerts = '{0}' ", idAlerts);
            return GetFromDBDataTable(strStatement);
        }

        public DataTable getEmployeesAlertsByEmployee(string idEmployee)
        {
            string strStatement = string.Format("SET DATEFORMAT ymd " +
                "SELECT * FROM EmployeesAlerts ea, Alerts a WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idAlerts = a.idAlerts " +
                "AND ea.idEmployees = '{0}' ", idEmployee);
            return GetFromDBDataTable(strStatement);
        }

        /// <summary>
        /// Both EmployeesAlerts and Alerts have a lastProcess column, so SELECT * returns two of
        /// them. The extra alias lastProcessEmployee lets callers read the link's value without
        /// ambiguity. Only active alerts of the given type are returned.
        /// </summary>
        public DataTable getEmployeesAlertsByEmployeeAndType(string idEmployee, string idAlertType)
        {
            string strStatement = string.Format("SET DATEFORMAT ymd " +
                "SELECT *, ea.lastProcess as lastProcessEmployee FROM EmployeesAlerts ea, Alerts a WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idAlerts = a.idAlerts " +
                "AND a.active = 1 AND ea.idEmployees = '{0}' AND a.idAlertType = '{1}' ", idEmployee, idAlertType);
            return GetFromDBDataTable(strStatement);
        }

        /// <summary>
        /// A link with NULL lastProcess counts as due, so links that have never been processed are
        /// included.
        /// </summary>
        public DataTable getEmployeesAlertsByEmployeeAndLastProcess(string idEmployee, DateTime lastProcess)
        {
            string strStatement = string.Format("SET DATEFORMAT ymd " +
                "SELECT * FROM EmployeesAlerts ea, Alerts a WHERE a.active = 1 AND ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idAlerts = a.idAlerts " +
                "AND ea.idEmployees = '{0}' AND (ea.lastProcess < '{1}' OR ea.lastProcess IS NULL) ", idEmployee, Parameters.DateTimeToString(lastProcess));
            return GetFromDBDataTable(strStatement);
        }
        /// <summary>
        /// Per-employee counterpart of getAlertsByLastProcess. It returns due links of enabled
        /// employees on active alerts whose type is not in GetListOfImmediateAlerts. A NULL
        /// lastProcess on the link counts as due.
        /// </summary>
        public DataTable getEmployeesAlertsByLastProcess(DateTime lastProcess)
        {
            string strStatement = "SET DATEFORMAT ymd " +
            "SELECT * " +
            "FROM EmployeesAlerts ea, Alerts a, Employees e " +
            "WHERE ea.idEmployees = e.idEmployees AND e.enable = 'True' AND ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idAlerts = a.idAlerts " +
            "AND (ea.lastProcess < '" + Parameters.DateTimeToString(lastProcess) + "' OR ea.lastProcess IS NULL) AND a.active = 1 " +
            "AND a.idAlertType NOT IN " + GetListOfImmediateAlerts() + " ";
            return GetFromDBDataTable(strStatement);
        }

        /// <summary>
        /// Soft delete: the row stays in the table with deletedAt set. The deletedAt IS NULL guard
        /// keeps the first deletion time when the method is called again. The method returns 0
        /// whatever happens.
        /// </summary>
        public int deleteAlerts(string idAlerts)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE Alerts SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idAlerts = '{0}'", idAlerts, Parameters.DateTimeNowToString());
            ExecuteScalar(updateStatement);
            return 0;
        }
        /// <summary>
        /// Despite the method name, this matches on idAlerts, so it soft-deletes every employee
        /// link of one alert.
        /// </summary>
        public int deleteEmployeesAlerts(string idAlerts)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE EmployeesAlerts SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idAlerts = '{0}'", idAlerts, Parameters.DateTimeNowToString());
            ExecuteScalar(updateStatement);
            return 0;
        }

        public int deleteAlertsEmails(string idAlertsEmails)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE AlertsEmail SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idAlertsEmail = '{0}'", idAlertsEmails, Parameters.DateTimeNowToString());
            ExecuteScalar(updateStatement);
            return 0;
        }

        /// <summary>
        /// Links an employee to an alert. The link's lastProcess is set to nextProcess instead of
        /// the current time. Because the due queries test lastProcess &lt; cutoff, a nextProcess
        /// later than the cutoff keeps the link out of the results until the cutoff passes it.
        /// </summary>
        public int AddEmployeesAlerts(string idEmployee, string idAlerts, DateTime nextProcess)
        {
            string id = Guid.NewGuid().ToString();
            string strStatement = string.Format("SET DATEFORMAT ymd " +
                "INSERT INTO EmployeesAlerts (" +
                "idEmployeesAlerts, idEmployees, idAlerts, createdAt, lastProcess" +
                ") Values(" +
                "'{0}', '{1}', '{2}', '{3}', '{4}'" +
                ")", id, idEmployee, idAlerts, Parameters.DateTimeNowToString(), Parameters.DateTimeToString(nextProcess));

            ExecuteScalar(strStatement);
            return 0;
        }

        /// <summary>
        /// Queues one email and returns 0, except in the merge path. With mergeEmailsIntoOne, an
        /// unsent email already queued for the same idEmployeesAlerts receives the new body
        /// appended after a space. For example, "A" plus "B" becomes "A B", and ExecuteScalar's
        /// result is returned. The new subject, recipients and attachment are discarded in that
        /// case, and the duplicate check is skipped. Otherwise CheckDuplicateEmails decides whether
        /// anything is inserted.
        /// </summary>
        public int AddAlertsEmail(string idEmployeesAlerts, string emailsToSend, string subjecToSend, string bodyToSend, string attachPath, bool checkOnlyEmail, bool checkEmailSendOnDate, bool mergeEmailsIntoOne)
        {
            if (mergeEmailsIntoOne)
            {

                DataTable existingResult = GetFromDBDataTable("SET DATEFORMAT ymd " +
                    "SELECT * FROM AlertsEmail WHERE deletedAt IS NULL AND dateSend IS NULL AND idEmployeesAlerts = '" + idEmployeesAlerts + "' ");

                // The query has no ORDER BY, so if several pending emails match, which one
                // receives the text is up to the database.
                if (existingResult != null && existingResult.Rows.Count > 0)
                {
                    string updatedBodyToSend = Convert.ToString(existingResult.Rows[0]["bodyToSend"]) + " " + bodyToSend;
                    return ExecuteScalar("UPDATE AlertsEmail SET bodyToSend = @bodyToSend WHERE idAlertsEmail = @idAlertsEmail ",
                        new SqlParameter("@bodyToSend", updatedBodyToSend), new SqlParameter("@idAlertsEmail", existingResult.Rows[0]["idAlertsEmail"].ToString()));
                }
            }

            DataTable result = CheckDuplicateEmails(emailsToSend, subjecToSend, bodyToSend, checkOnlyEmail, checkEmailSendOnDate);

            // A duplicate returns 0, the same value as a real insert, so callers cannot tell the
            // two outcomes apart.
            if (result != null && result.Rows.Count > 0)
            {
                return 0;
            }

            string id = Guid.NewGuid().ToString();
            string strStatement = "SET DATEFORMAT ymd " +
                "INSERT INTO AlertsEmail (" +
                "idAlertsEmail, idEmployeesAlerts, emailsToSend, subjecToSend, bodyToSend, createdAt, attachPath" +
                ") Values(" +
                "@idAlertsEmail, @idEmployeesAlerts, @emailsToSend, @subjecToSend, @bodyToSend, @createdAt, @attachPath" +
                ")";

            ExecuteScalar(strStatement, new SqlParameter("@idAlertsEmail", id), new SqlParameter("@idEmployeesAlerts", idEmployeesAlerts), new SqlParameter("@emailsToSend", emailsToSend),
                new SqlParameter("@subjecToSend", subjecToSend), new SqlParameter("@bodyToSend", bodyToSend), new SqlParameter("@createdAt", Parameters.DateTimeNowToString()), new SqlParameter("@attachPath", attachPath ?? ""));
            return 0;
        }

        /// <summary>
        /// Setting dateSend removes the email from getEmailsToSend, which only returns rows whose
        /// dateSend is NULL.
        /// </summary>
        public int UpdateAlertsEmail(string idAlertsEmail, DateTime dateSend)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE AlertsEmail SET dateSend = '{0}', updatedAt = '{1}' WHERE idAlertsEmail = '{2}'", Parameters.DateTimeToString(dateSend), Parameters.DateTimeNowToString(), idAlertsEmail);
            ExecuteScalar(updateStatement);
            return 0;
        }

        /// <summary>
        /// Unlike most update methods here, this one returns ExecuteScalar's result instead of a
        /// fixed 0.
        /// </summary>
        public int UpdateAlertsLastProcess(string idAlerts, DateTime lastProcess)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE Alerts SET lastProcess = '{0}', updatedAt = '{1}' WHERE idAlerts = '{2}'", Parameters.DateTimeToString(lastProcess), Parameters.DateTimeNowToString(), idAlerts);
            return ExecuteScalar(updateStatement);
        }
        public int UpdateEmployeesAlertsLastProcess(string idEmployeesAlerts, DateTime lastProcess)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE EmployeesAlerts SET lastProcess = '{0}', updatedAt = '{1}' WHERE idEmployeesAlerts = '{2}'", Parameters.DateTimeToString(lastProcess), Parameters.DateTimeNowToString(), idEmployeesAlerts);
            ExecuteScalar(updateStatement);
            return 0;
        }


        /// <summary>
        /// Returns rows that count as a duplicate of the email about to be queued, using one of
        /// three modes. checkOnlyEmail wins if both flags are set and matches any unsent email to
        /// the same recipients. checkEmailSendOnDate matches recipients, subject and body created
        /// today, whether sent or not. Otherwise it matches recipients, subject and body among
        /// unsent emails.
        /// </summary>
        public DataTable CheckDuplicateEmails(string emailsToSend, string subjecToSend, string bodyToSend, bool checkOnlyEmail, bool checkEmailSendOnDate)
        {
            string statement;
            if (checkOnlyEmail)
            {
                statement = "SET DATEFORMAT ymd " +
                "SELECT * FROM AlertsEmail WHERE deletedAt IS NULL AND emailsToSend = @emailsToSend AND dateSend IS NULL ";
            }
            else if (checkEmailSendOnDate)
            {
                statement = "SET DATEFORMAT ymd " +
                "SELECT * FROM AlertsEmail WHERE deletedAt IS NULL AND emailsToSend = @emailsToSend AND subjecToSend = @subjecToSend AND bodyToSend = @bodyToSend AND CAST(createdAt as DATE) = CAST(@today as DATE) ";
            }
            else
            {
                statement = "SET DATEFORMAT ymd " +
                "SELECT * FROM AlertsEmail WHERE deletedAt IS NULL AND emailsToSend = @emailsToSend AND subjecToSend = @subjecToSend AND bodyToSend = @bodyToSend AND dateSend IS NULL ";
            }

            // All four parameters are always supplied, even those the chosen statement does not
            // use. @today is the local date as yyyy-MM-dd and is compared after casting to DATE on
            // both sides.
            return GetFromDBDataTable(statement, 0, new SqlParameter("@emailsToSend", emailsToSend), new SqlParameter("@subjecToSend", subjecToSend), new SqlParameter("@bodyToSend", bodyToSend),
                new SqlParameter("@today", DateTime.Now.ToString("yyyy-MM-dd")));
        }


        /// <summary>
        /// The alias ea refers to VisitorsAlerts here. There is no active filter, and a NULL
        /// lastProcess counts as due.
        /// </summary>
        public DataTable getVisitorsAlertsByLastProcess(DateTime lastProcess)
        {
            string strStatement = string.Format("SET DATEFORMAT ymd " +
                "SELECT * FROM VisitorsAlerts ea, Alerts a WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idAlerts = a.idAlerts " +
                "AND (ea.lastProcess < '{0}' OR ea.lastProcess IS NULL) ", Parameters.DateTimeToString(lastProcess));
            return GetFromDBDataTable(strStatement);
        }
        public int UpdateVisitorsAlertsLastProcess(string idVisitorsAlerts, DateTime lastProcess)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE VisitorsAlerts SET lastProcess = '{0}', updatedAt = '{1}' WHERE idVisitorsAlerts = '{2}'", Parameters.DateTimeToString(lastProcess), Parameters.DateTimeNowToString(), idVisitorsAlerts);
            ExecuteScalar(updateStatement);
            return 0;
        }


        /// <summary>
        /// Reads the mail box of the employee stored in idEmployeesSuperior, which is the recipient
        /// column, newest occurrence first. With all false, only unread rows are kept. A positive
        /// numberOfRegisters adds TOP n, while zero or a negative value means no limit. For
        /// example, all=false and n=5 gives "SELECT TOP 5 * ... AND readed = 0".
        /// </summary>
        public DataTable GetMailBox(string idEmployees, bool all, int numberOfRegisters)
        {
            string where = "";
            if (!all) where = "AND readed = 0";

            string select = "";
            if (numberOfRegisters > 0) select = string.Format("TOP {0}", numberOfRegisters);

            // The format arguments are out of order on purpose: {2} is the TOP clause placed after
            // SELECT, and {1} is the unread filter.
            string strStatement = string.Format("SET DATEFORMAT ymd " +
                "SELECT {2} * FROM MailBox WHERE deletedAt IS NULL AND idEmployeesSuperior = '{0}' {1} ORDER BY occurrenceDate DESC ", idEmployees, where, select);
            return GetFromDBDataTable(strStatement);
        }

        /// <summary>
        /// Matches any unread note with the same text, whoever it was addressed to.
        /// </summary>
        public DataTable CheckDuplicateMailBox(string message)
        {
            string statement = "SET DATEFORMAT ymd " +
                "SELECT * FROM MailBox WHERE deletedAt IS NULL AND message = @message AND readed = '0' ";

            return GetFromDBDataTable(statement, 0, new SqlParameter("@message", message));
        }

        /// <summary>
        /// With toSuperior, one row is inserted for each superior listed in EmployeeSuperior for
        /// the employee, and each row is addressed to that superior. An employee with no superiors
        /// gets no row. Otherwise a single row is addressed to the employee, by writing the same id
        /// into both columns, so it appears in that employee's own GetMailBox.
        /// </summary>
        public int AddMailBox(string idEmployees, string typeMailBox, DateTime occurrenceDate, string message, bool toSuperior)
        {
            //id not needed, defined in database
            if (toSuperior)
            {
                // INSERT ... SELECT copies the caller's values into each superior row. The
                // superior must also exist in Employees, whose deletedAt is not checked.
                string strStatement = "SET DATEFORMAT ymd " +
                "INSERT INTO MailBox (idEmployees, idEmployeesSuperior, typeMailBox, occurrenceDate, message, readed, createdAt) " +
                "SELECT @idEmployees as idEmployees, idEmployees as idEmployeesSuperior, @typeMailBox as typeMailBox, @occurrenceDate as occurrenceDate, @message as message, 0 as readed, @createdAt as createdAt " +
                "FROM Employees " +
                "WHERE idEmployees in (SELECT idEmployeesSuperior FROM EmployeeSuperior WHERE idEmployees = @idEmployees AND deletedAt IS NULL);";
                return ExecuteScalar(strStatement, new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@typeMailBox", typeMailBox), new SqlParameter("@occurrenceDate", Parameters.DateTimeToString(occurrenceDate)),
                    new SqlParameter("@message", message), new SqlParameter("@createdAt", Parameters.DateTimeNowToString()));
            }
            else
            {
                string id = Guid.NewGuid().ToString();
                string strStatement = "SET DATEFORMAT ymd " +
                    "INSERT INTO MailBox (idMailBox, idEmployees, idEmployeesSuperior, typeMailBox, occurrenceDate, message, readed, createdAt) " +
                    "VALUES (@idMailBox, @idEmployees, @idEmployees, @typeMailBox, @occurrenceDate, @message, 0, @createdAt);";

                return ExecuteScalar(strStatement, new SqlParameter("@idMailBox", id), new SqlParameter("@idEmployees", idEmployees), new SqlParameter("@typeMailBox", typeMailBox),
                    new SqlParameter("@occurrenceDate", Parameters.DateTimeToString(occurrenceDate)), new SqlParameter("@message", message), new SqlParameter("@createdAt", Parameters.DateTimeNowToString()));
            }


        }

        /// <summary>
        /// Marks a note as read, which removes it from GetMailBox when all is false and from
        /// CheckDuplicateMailBox.
        /// </summary>
        public int UpdateMailBoxReaded(string idMailBox)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE MailBox SET readed = '1', updatedAt = '{1}' WHERE idMailBox = '{0}'", idMailBox, Parameters.DateTimeNowToString());
            ExecuteScalar(updateStatement);
            return 0;
        }

        /// <summary>
        /// Returns rows that make a new SMS a duplicate. The default mode matches the same number
        /// and text that is unsent or was sent within the last 30 minutes. For example, at 10:00
        /// the limit is 09:30, so a send at 09:45 blocks the new message and one at 09:15 does not.
        /// With checkSMSSendOnDate, it matches any such SMS created today instead.
        /// </summary>
        public DataTable CheckDuplicateSMS(string numberToSend, string messageToSend, bool checkSMSSendOnDate)
        {

            int minutes = -30;

            string statement = "SET DATEFORMAT ymd " +
            "SELECT * FROM AlertsSMS WHERE deletedAt IS NULL AND numberToSend = @numberToSend AND messageToSend = @messageToSend AND (dateSend IS NULL OR dateSend > @sentAfter) ";

            try
            {
                if (checkSMSSendOnDate)
                {
                    statement = "SET DATEFORMAT ymd " +
                "SELECT * FROM AlertsSMS WHERE deletedAt IS NULL AND numberToSend = @numberToSend AND messageToSend = @messageToSend AND CAST(createdAt as DATE) = CAST(@today as DATE) ";
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error("", ex);
            }

            return GetFromDBDataTable(statement, 0, new SqlParameter("@numberToSend", numberToSend), new SqlParameter("@messageToSend", messageToSend),
                new SqlParameter("@sentAfter", Parameters.DateTimeToString(DateTime.Now.AddMinutes(minutes))), new SqlParameter("@today", DateTime.Now.ToString("yyyy-MM-dd")));
        }

        /// <summary>
        /// Queues an SMS unless CheckDuplicateSMS finds a match. It returns 0 in both cases.
        /// </summary>
        public int AddAlertsSMS(string idEmployeesAlerts, string numberToSend, string messageToSend, bool checkSMSSendOnDate)
        {
            DataTable result = CheckDuplicateSMS(numberToSend, messageToSend, checkSMSSendOnDate);

            if (result != null && result.Rows.Count > 0)
            {
                return 0;
            }

            string id = Guid.NewGuid().ToString();
            string strStatement = "SET DATEFORMAT ymd " +
                "INSERT INTO AlertsSMS (" +
                "idAlertsSMS, idEmployeesAlerts, numberToSend, messageToSend, createdAt" +
                ") Values(" +
                "@idAlertsSMS, @idEmployeesAlerts, @numberToSend, @messageToSend, @createdAt" +
                ")";

            ExecuteScalar(strStatement, new SqlParameter("@idAlertsSMS", id), new SqlParameter("@idEmployeesAlerts", idEmployeesAlerts), new SqlParameter("@numberToSend", numberToSend),
                new SqlParameter("@messageToSend", messageToSend), new SqlParameter("@createdAt", Parameters.DateTimeNowToString()));
            return 0;
        }

        /// <summary>
        /// Stamping dateSend takes the SMS out of GetSMSToSend.
        /// </summary>
        public int UpdateAlertsSMS(string idAlertsSMS, DateTime dateSend)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE AlertsSMS SET dateSend = '{0}', updatedAt = '{1}' WHERE idAlertsSMS = '{2}'", Parameters.DateTimeToString(dateSend), Parameters.DateTimeNowToString(), idAlertsSMS);
            ExecuteScalar(updateStatement);
            return 0;
        }

        public int DeleteAlertsSMS(string idAlertsSMS)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE AlertsSMS SET deletedAt = '{0}' WHERE deletedAt IS NULL AND idAlertsSMS = '{1}'", Parameters.DateTimeNowToString(), idAlertsSMS);
            ExecuteScalar(updateStatement, false);
            return 0;
        }

        /// <summary>
        /// Pending, non-deleted SMS rows with their alert type. As with emails, idEmployeesAlerts
        /// may hold either an EmployeesAlerts id or an Alerts id directly, hence the two UNION
        /// branches.
        /// </summary>
        public DataTable GetSMSToSend()
        {
            string strStatement = "SET DATEFORMAT ymd " +
           "SELECT ae.idAlertsSMS, ae.idEmployeesAlerts, ae.numberToSend, ae.messageToSend, ae.dateSend, a.idAlertType " +
           "FROM AlertsSMS ae, EmployeesAlerts ea, Alerts a " +
           "WHERE ae.deletedAt IS NULL AND ae.dateSend IS NULL " +
           "AND ae.idEmployeesAlerts = ea.idEmployeesAlerts AND ea.idAlerts = a.idAlerts " +
           "UNION " +
           "SELECT ae.idAlertsSMS, ae.idEmployeesAlerts, ae.numberToSend, ae.messageToSend, ae.dateSend, a.idAlertType " +
           "FROM AlertsSMS ae, Alerts a " +
           "WHERE ae.deletedAt IS NULL AND ae.dateSend IS NULL " +
           "AND ae.idEmployeesAlerts = a.idAlerts ";
            return GetFromDBDataTable(strStatement);
        }

        /// <summary>
        /// Total of sent, non-deleted messages across AlertsSMS and ManualSMS, summed in one
        /// statement. If no row comes back, the statement is logged and 0 is returned.
        /// </summary>
        public int GetTotalOfSMSSended()
        {
            string statement = "SELECT (SELECT COUNT(*) FROM AlertsSMS WHERE deletedAt IS NULL AND dateSend IS NOT NULL) + " +
                                "(SELECT COUNT(*) FROM ManualSMS WHERE deletedAt IS NULL AND dateSend IS NOT NULL) as total";
            DataSet result = GetFromDB(statement);

            if (result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
            {
                // The first column of the first row holds the summed total aliased as total.
                return Convert.ToInt32(result.Tables[0].Rows[0][0]);
            }
            else
            {
                Shared.Log.Info(statement);
                return 0;
            }
        }

        /// <summary>
        /// Sent SMS rows that carry an id but have no dateConfirmation yet, newest first.
        /// </summary>
        public DataTable GetAlertsSMSPendingConfirmation()
        {
            string statement = "SET DATEFORMAT ymd " +
                "SELECT *" +
                "FROM AlertsSMS " +
                "WHERE deletedAt IS NULL AND dateConfirmation IS NULL AND id IS NOT NULL " +
                "ORDER BY createdAt DESC";
            return GetFromDBDataTable(statement);
        }

        public int UpdateAlertsSMSConfirmation(string idAlertsSMS, DateTime date)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE AlertsSMS SET dateConfirmation = '{1}', updatedAt = '{2}' WHERE idAlertsSMS = '{0}'", idAlertsSMS, Parameters.DateTimeToString(date), Parameters.DateTimeNowToString());
            ExecuteScalar(updateStatement);
            return 0;
        }

        /// <summary>
        /// Unsent manual SMS rows, newest first.
        /// </summary>
        public DataTable GetManualSMSToSend()
        {
            string statement = "SET DATEFORMAT ymd " +
                "SELECT *" +
                "FROM ManualSMS " +
                "WHERE deletedAt IS NULL AND dateSend IS NULL " +
                "ORDER BY createdAt DESC";
            return GetFromDBDataTable(statement);
        }

        public DataTable GetManualSMSPendingConfirmation()
        {
            string statement = "SET DATEFORMAT ymd " +
                "SELECT *" +
                "FROM ManualSMS " +
                "WHERE deletedAt IS NULL AND dateConfirmation IS NULL AND id IS NOT NULL " +
                "ORDER BY createdAt DESC";
            return GetFromDBDataTable(statement);
        }

        /// <summary>
        /// Setting id together with dateSend is what makes the row eligible for
        /// GetManualSMSPendingConfirmation, which requires id IS NOT NULL. idAlertsSMS is matched
        /// against idManualSMS.
        /// </summary>
        public int UpdateManualSMS(string idAlertsSMS, DateTime dateSend, int id)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE ManualSMS SET dateSend = '{1}', id = '{2}', updatedAt = '{3}' WHERE idManualSMS = '{0}'", idAlertsSMS, Parameters.DateTimeToString(dateSend), id, Parameters.DateTimeNowToString());
            ExecuteScalar(updateStatement);
            return 0;
        }

        public int UpdateManualSMSConfirmation(string idAlertsSMS, DateTime date)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE ManualSMS SET dateConfirmation = '{1}', updatedAt = '{2}' WHERE idManualSMS = '{0}'", idAlertsSMS, Parameters.DateTimeToString(date), Parameters.DateTimeNowToString());
            ExecuteScalar(updateStatement);
            return 0;
        }

        /// <summary>
        /// Finds manual SMS sent to a number since midnight today, local time. The number is
        /// matched both as given and with the literal "+351" removed, so either stored form is
        /// found. A number without that prefix makes both comparisons identical.
        /// </summary>
        public DataTable GetManualSMSByNumber(string number)
        {
            string statement = string.Format("SET DATEFORMAT ymd " +
                "SELECT *" +
                "FROM ManualSMS " +
                "WHERE deletedAt IS NULL AND (number = '{0}' OR number = '{2}') AND dateSend > '{1}'" +
                "ORDER BY createdAt DESC", number, Parameters.DateTimeToString(DateTime.Now.Date), number.Replace("+351", ""));

            return GetFromDBDataTable(statement);
        }

        /// <summary>
        /// Stores a received reply linked to its ManualSMS row and returns ExecuteScalar's result.
        /// </summary>
        public int AddManualSMSResponses(string idManualSMS, string number, string message, DateTime dateReceived)
        {
            string id = Guid.NewGuid().ToString();
            string strStatement = "SET DATEFORMAT ymd " +
                "INSERT INTO ManualSMSResponses (" +
                "idManualSMSResponses, idManualSMS, number, message, dateReceived, createdAt" +
                ") Values(" +
                "@idManualSMSResponses, @idManualSMS, @number, @message, @dateReceived, @createdAt" +
                ")";

            return ExecuteScalar(strStatement, new SqlParameter("@idManualSMSResponses", id), new SqlParameter("@idManualSMS", idManualSMS), new SqlParameter("@number", number),
                new SqlParameter("@message", message), new SqlParameter("@dateReceived", Parameters.DateTimeToString(dateReceived)), new SqlParameter("@createdAt", Parameters.DateTimeNowToString()));
        }

        /// <summary>
        /// Alerts flagged for automatic linking to new employees. The flag is stored as an integer
        /// through Parameters.BoolToInt in newOrUpdateAlerts. Inactive alerts are included.
        /// </summary>
        public DataTable GetAlertsToAssociateWithNewEmployees()
        {
            string statement = "SET DATEFORMAT ymd " +
                "SELECT * " +
                "FROM Alerts " +
                "WHERE deletedAt IS NULL AND associateWithNewEmployees = 1 ";
            return GetFromDBDataTable(statement);
        }

        public int DeleteManualSMS(string idManualSMS)
        {
            string updateStatement = String.Format("SET DATEFORMAT ymd " +
                "UPDATE ManualSMS SET deletedAt = '{0}' WHERE deletedAt IS NULL AND idManualSMS = '{1}'", Parameters.DateTimeNowToString(), idManualSMS);
            ExecuteScalar(updateStatement);
            return 0;
        }

        /// <summary>
        /// Matches idEmployeesAlerts against an alert id, the form that getEmailsToSend's second
        /// branch joins directly to Alerts. SQL Server sorts NULLs lowest, so with DESC the unsent
        /// rows come last.
        /// </summary>
        public DataTable GetAlertsEmailByAlert(string idAlerts)
        {
            string statement = "SET DATEFORMAT ymd " +
                "SELECT * " +
                "FROM AlertsEmail " +
                "WHERE deletedAt IS NULL AND idEmployeesAlerts = '" + idAlerts + "'  " +
                "ORDER BY dateSend DESC ";

            return GetFromDBDataTable(statement);
        }
    }
}
