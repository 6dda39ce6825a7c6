/*
 * Drives the service's alert jobs end to end against the shared test database. Each test writes
 * its alerts, employees, punches and device rows with parameterized SQL, builds a service with
 * NewService and runs one job by name through Call. It then reads what the job left behind:
 * AlertsEmail and AlertsSMS queue rows, the sink's mail files, the SMS gateway's records or the
 * Excel reports. The constructor starts a new sink and points the gateway at a folder of the
 * test's own before any service exists, so NewService can take the sink's port. Every alert made
 * through AddAlert is recorded and switched off in Dispose, so later CheckAlerts runs skip it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using Data;
using time.track;
using Xunit;
using static timetrack.Tests.LogicFixture;
using static timetrack.Tests.ServiceTests;

namespace timetrack.Tests
{
    // The service's alert jobs (CheckAlerts, ProcessPDFs, ProcessAccessReport, CheckEmails, CheckSMS, ProcessAlertsSAP) through
    // the service's own methods on rows each test writes, with the SMTP sink and the SMS gateway stand-ins.
    public class AlertTests : IDisposable
    {
        /// <summary>
        /// Ids of alert types, written by AddAlert into Alerts.idAlertType; the names are the only
        /// hint of what each type checks.
        /// </summary>
        private const string DayExtraHours = "a3c091dd-6fb4-44cd-9ee7-561ff38df8e2";
        private const string MonthFaults = "99212d54-b58a-46dd-9ea5-1459cf96f003";
        private const string MovimentFailure = "27e955cd-6bda-4490-96e9-c1e7c53a4f1e";
        private const string ReportsAvailaible = "cd5df96e-2a65-42b7-9369-7dde78d2419a";
        private const string NoMovementsInWorkDay = "08d8268f-7d1f-4cc5-9380-0238302a9f35";
        private const string NoMovementsWorkingDay = "08d8268f-7d1f-4cc5-9380-0238302a9f22";
        private const string VisitorBirthday = "773eaf06-ac37-4f37-b3e3-e32aef851850";
        private const string DeviceNotSync = "08d8268f-7d1f-4cc5-9380-0238302a9f13";
        private const string MovementOutsideSchedule = "08d8268f-7d1f-4cc5-9380-0238302a9f18";
        private const string ZoneFull = "08d8268f-7d1f-4cc5-9380-0238302a9f33";
        private const string AccessDenied = "08d8268f-7d1f-4cc5-9380-0238302a9f11";
        private const string Temperature = "08d8268f-7d1f-4cc5-9380-0238302a9f16";
        private const string EntryExitDependencies = "08d8268f-7d1f-4cc5-9380-0238302a9f36";

        /// <summary>
        /// Midnight of the day before, taken once when the class is first used and shared by all
        /// its tests. Inserted dates, lastProcess values and expected report dates are all built
        /// from it.
        /// </summary>
        private static readonly DateTime Yesterday = DateTime.Today.AddDays(-1);

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder under the
        /// temp path for mails, SMS files and reports.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "timetrack-alerts-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Started in the constructor on port 0; NewService reads the port back from sink.Port, so
        /// the sink must exist before any service is built.
        /// </summary>
        private readonly SmtpSink.Sink sink;
        /// <summary>
        /// Ids of every alert this test made, in order; Dispose switches each one off.
        /// </summary>
        private readonly System.Collections.Generic.List<string> alerts = new System.Collections.Generic.List<string>();

        public AlertTests()
        {
            sink = new SmtpSink.Sink(0, Path.Combine(folder, "mails"));
            sink.Start();
            // The gateway's folder is static and is set again by each test, so a test only sees
            // the SMS files written under its own folder.
            SmsGateway.Gateway.Folder = Path.Combine(folder, "sms");
        }

        // The alerts the test made are switched off after it: an alert's window of movements is the service's, shared by the alerts of its type.
        public void Dispose()
        {
            // The sink is stopped first; switching off the alerts afterwards needs only the
            // database.
            sink.Stop();
            foreach (string idAlerts in alerts)
                Set("Alerts", idAlerts, "active", false);
        }

        // ---- Fixtures ----

        // The service of the test database, mailing through the sink and saving its reports in the test's folder.
        private timetrackService NewService(bool sendAttachEmails = true)
        {
            // A new service is built for each job call; tests that call a job twice build it
            // twice, so no service state carries over between the calls.
            var service = new timetrackService(TestDatabase.ConnectionString, false, "");
            service.Logic.Parameters.SmtpServer = "127.0.0.1";
            service.Logic.Parameters.SmtpPort = sink.Port;
            service.Logic.Parameters.EmailFrom = "timetrack@example.com";
            Directory.CreateDirectory(Path.Combine(folder, "reports"));
            // These values are set through reflection rather than through service parameters.
            // Field gives the member that SetValue writes on this service instance.
            Field("SaveReportsFiles").SetValue(service, Path.Combine(folder, "reports"));
            Field("SendAttachEmails").SetValue(service, sendAttachEmails);
            // The client name "test" matches the third argument the SMS test passes to
            // SmsGateway.Gateway.Send.
            Field("ProccessReceivedSMS").SetValue(service, true);
            Field("ClientSMS").SetValue(service, "test");
            return service;
        }

        // An employee whose company e-mail (stored encrypted) is email.
        private static string AddEmployeeWithEmail(string email)
        {
            string idEmployee = LogicFixture.AddEmployee();
            // The address is stored through CryptorEngine.Encrypt, so the jobs that decrypt
            // companyEmail get back the plain address.
            Set("Employees", idEmployee, "companyEmail", CryptorEngine.Encrypt(email));
            return idEmployee;
        }

        private static void AddSuperior(string idEmployee, string idSuperior)
        {
            // A level 1 row links the employee to the superior. The superior's address is what the
            // tests later expect, followed by a ';', in the emailsToSend of superior mails.
            TestDatabase.Execute("INSERT INTO EmployeeSuperior (idEmployeeSuperior, idEmployees, idEmployeesSuperior, level) VALUES (@id, @idEmployee, @idSuperior, 1)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idSuperior", idSuperior));
        }

        // An active alert last processed yesterday (a monthly one is due today at the current minute); subject "Alert <its id>", body "[name] limit [alertLimit] total [hoursTotal] [movimentFailure]".
        private string AddAlert(string idAlertType, string properties, bool sendToEmployees = true, bool sendToSuperior = false, string specificEmail = "",
            string specificSMS = "", bool oneTimePerMonthToday = false)
        {
            // The name column also gets the new id, so a rendered [name] of an alert would show
            // its id; the tests' templates use [name] for employees and visitors instead.
            string idAlerts = TestDatabase.NewId();
            // A monthly alert stores the current minute as HH:mm, so the time must not roll over
            // before the job runs. From second 50 on it waits: at 12:34:55 it sleeps until
            // 12:35:00 and writes "12:35", leaving the test at least ten seconds within that
            // minute.
            while (oneTimePerMonthToday && DateTime.Now.Second >= 50)
                System.Threading.Thread.Sleep(1000);
            // The same subject and body templates serve both employees and superiors. Every
            // optional flag past sendToSpecificSMS is 0, and dayOfMonth is today's day, so a
            // monthly alert falls due today.
            TestDatabase.Execute(@"INSERT INTO Alerts (idAlerts, idAlertType, name, time, date, active, repeat, daysToRepeat, sendToEmployees, employeesSubjectTemplate, employeesBodyTemplate,
                sendToSuperior, superiorSubjectTemplate, superiorBodyTemplate, oneTimePerMonth, dayOfMonth, properties, lastProcess, sendToSpecificEmail, sendToSpecificSMS,
                sendToEmployeesSMS, sendToSuperiorSMS, associateWithNewEmployees, onlySendIfEmployeeHasFingerPrint, onlySendOnScheduledTime, mergeEmailsIntoOne)
                VALUES (@id, @type, @id, @time, @yesterday, 1, 0, '', @toEmployees, @subject, @body, @toSuperior, @subject, @body, @oneTimePerMonth, @dayOfMonth, @properties, @yesterday,
                @specificEmail, @specificSMS, 0, 0, 0, 0, 0, 0)",
                new SqlParameter("@id", idAlerts), new SqlParameter("@type", idAlertType), new SqlParameter("@time", oneTimePerMonthToday ? DateTime.Now.ToString("HH:mm") : "00:00"), new SqlParameter("@yesterday", Yesterday), new SqlParameter("@toEmployees", sendToEmployees),
                new SqlParameter("@subject", "Alert " + idAlerts), new SqlParameter("@body", "[name] limit [alertLimit] total [hoursTotal] [movimentFailure]"),
                new SqlParameter("@toSuperior", sendToSuperior), new SqlParameter("@oneTimePerMonth", oneTimePerMonthToday), new SqlParameter("@dayOfMonth", DateTime.Today.Day),
                new SqlParameter("@properties", properties), new SqlParameter("@specificEmail", specificEmail), new SqlParameter("@specificSMS", specificSMS));
            // Recorded before returning, so Dispose also switches off alerts a test goes on to
            // change with Set.
            alerts.Add(idAlerts);
            return idAlerts;
        }

        // The employee's link to the alert, due since yesterday.
        private static string AddEmployeeAlert(string idEmployee, string idAlerts)
        {
            // The link's own lastProcess is yesterday, so the employee is due, as well as the
            // alert.
            string id = TestDatabase.NewId();
            TestDatabase.Execute("INSERT INTO EmployeesAlerts (idEmployeesAlerts, idEmployees, idAlerts, lastProcess) VALUES (@id, @idEmployee, @idAlerts, @yesterday)",
                new SqlParameter("@id", id), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idAlerts", idAlerts), new SqlParameter("@yesterday", Yesterday));
            return id;
        }

        private static string AddEmployeeWithAlert(string email, string idAlerts, out string idEmployeesAlerts)
        {
            string idEmployee = AddEmployeeWithEmail(email);
            idEmployeesAlerts = AddEmployeeAlert(idEmployee, idAlerts);
            return idEmployee;
        }

        // The e-mails queued under the alert link (employee, visitor or immediate alert): address and body.
        private static string[] Queued(string idEmployeesAlerts)
        {
            // Rows with deletedAt set are left out. The ORDER BY puts boss@… before worker@…,
            // which fixes the order of the expected arrays.
            return TestDatabase.Query("SELECT emailsToSend, bodyToSend FROM AlertsEmail WHERE deletedAt IS NULL AND idEmployeesAlerts = @id ORDER BY emailsToSend",
                new SqlParameter("@id", idEmployeesAlerts)).Rows.Cast<DataRow>().Select(row => row[0] + ": " + row[1]).ToArray();
        }

        private static void AddExtraHours(string idEmployee, DateTime date, int minutes)
        {
            // date and refDate both get the same value. The quantity is a count of minutes: 90
            // comes out as "total 90" in the rendered body.
            TestDatabase.Execute("INSERT INTO ExtraHours (idExtraHours, idEmployees, date, refDate, quantity) VALUES (@id, @idEmployee, @date, @date, @quantity)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", date), new SqlParameter("@quantity", minutes));
        }

        // ---- Jobs ----

        [Fact]
        public void CheckAlertsQueuesTheMailsAndSmsOfEmployeeVisitorAndImmediateAlerts()
        {
            // Employee alert: 90 extra minutes yesterday over a limit of 60, to the employee (a name with a quote) and his superior.
            string idAlert = AddAlert(DayExtraHours, "60", sendToSuperior: true);
            // idEmployeesAlerts is the key under which the employee's and the superior's mails are
            // both queued.
            string idEmployee = AddEmployeeWithAlert("worker@example.com", idAlert, out string idEmployeesAlerts);
            // The name carries an apostrophe, which must survive template filling and the queue
            // insert unchanged.
            Set("Employees", idEmployee, "name", "employee's " + idEmployee);
            AddSuperior(idEmployee, AddEmployeeWithEmail("boss@example.com"));
            // 19:00 yesterday gives 90 extra minutes, over the limit of 60.
            AddExtraHours(idEmployee, Yesterday.AddHours(19), 90);
            // Visitor alert: the visitor's birthday is today.
            string idVisitor = TestDatabase.NewId(), idVisitorsAlerts = TestDatabase.NewId();
            // The birth date is written as a yyyy-MM-dd string for today's day and month 30 years
            // ago.
            TestDatabase.Execute("INSERT INTO Visitors (idVisitors, name, email, dateBirth) VALUES (@id, 'visitor', 'visitor@example.com', @birth)",
                new SqlParameter("@id", idVisitor), new SqlParameter("@birth", DateTime.Today.AddYears(-30).ToString("yyyy-MM-dd")));
            TestDatabase.Execute("INSERT INTO VisitorsAlerts (idVisitorsAlerts, idVisitors, idAlerts, lastProcess) VALUES (@id, @idVisitor, @idAlert, @yesterday)",
                new SqlParameter("@id", idVisitorsAlerts), new SqlParameter("@idVisitor", idVisitor), new SqlParameter("@idAlert", AddAlert(VisitorBirthday, "")), new SqlParameter("@yesterday", Yesterday));
            // Immediate alert: a clock silent for two hours (30 minutes allowed), by mail and SMS to fixed recipients.
            string idDevice = AddTimeClock();
            Set("Devices", idDevice, "lastCommunication", DateTime.Now.AddHours(-2));
            // A random nine-digit number starting with 9, so the numberToSend read back can only
            // come from this test's alert.
            string phone = "9" + new Random().Next(10000000, 99999999);
            string idDeviceAlert = AddAlert(DeviceNotSync, "30|" + idDevice + "|30", sendToEmployees: false, specificEmail: "ops@example.com", specificSMS: phone);

            Call(NewService(), "CheckAlerts");

            // The superior's address ends with ';' and the worker's does not. [movimentFailure]
            // renders empty, which leaves the trailing space after "90".
            Assert.Equal(new[] { "boss@example.com;: employee's " + idEmployee + " limit 60 total 90 ", "worker@example.com: employee's " + idEmployee + " limit 60 total 90 " }, Queued(idEmployeesAlerts));
            // The limit and total placeholders have no value for a visitor and render empty, hence
            // the double spaces.
            Assert.Equal(new[] { "visitor@example.com: visitor limit  total  " }, Queued(idVisitorsAlerts));
            // The immediate alert has no employee link; its mail and SMS are keyed by the alert's
            // own id.
            Assert.Single(Queued(idDeviceAlert));
            Assert.Equal(phone, TestDatabase.Query("SELECT numberToSend FROM AlertsSMS WHERE idEmployeesAlerts = @id", new SqlParameter("@id", idDeviceAlert)).Rows[0][0]);
            // Each alert is stamped as processed: the employee's due again tomorrow, the visitor's tomorrow at 04:00; the next tick queues neither again.
            Assert.Equal(DateTime.Today.AddDays(1), Convert.ToDateTime(TestDatabase.Query("SELECT lastProcess FROM EmployeesAlerts WHERE idEmployeesAlerts = @id", new SqlParameter("@id", idEmployeesAlerts)).Rows[0][0]));
            // The visitor's next due time is 04:00 tomorrow, not midnight as for the employee.
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(4), Convert.ToDateTime(TestDatabase.Query("SELECT lastProcess FROM VisitorsAlerts WHERE idVisitorsAlerts = @id", new SqlParameter("@id", idVisitorsAlerts)).Rows[0][0]));
            // The second run uses a new service, so the unchanged counts (2 and 1) come from the
            // stamped lastProcess values.
            Call(NewService(), "CheckAlerts");
            Assert.Equal(2, Queued(idEmployeesAlerts).Length);
            Assert.Single(Queued(idVisitorsAlerts));
        }

        [Fact]
        public void ReportAlertsWriteTheDayResumeAndAccessReportsAndQueueThemAttached()
        {
            // Yesterday's day resume of an employee with a punch missing; the report goes to his superior, the access report to a fixed address.
            string idEmployee = AddScheduledEmployee(AddSchedule(), Yesterday);
            Set("Employees", idEmployee, "companyEmail", CryptorEngine.Encrypt("worker@example.com"));
            AddSuperior(idEmployee, AddEmployeeWithEmail("boss@example.com"));
            AddPunches(idEmployee, Yesterday, "08:58", "13:01", "14:00");
            // Flagging the employee's punches as access movements is what puts them in the access
            // report as well as the day resume.
            TestDatabase.Execute("UPDATE Moviments SET isAccessMoviment = 1 WHERE idEmployee = @id", new SqlParameter("@id", idEmployee));
            // The day resume has to exist before CheckAlerts, because the report is built from it.
            Recalc(NewLogic(), idEmployee, Yesterday);
            string dayReport = AddEmployeeAlert(idEmployee, AddAlert(ReportsAvailaible, "1;", sendToEmployees: false, sendToSuperior: true, oneTimePerMonthToday: true));
            string accessReport = AddEmployeeAlert(idEmployee, AddAlert(ReportsAvailaible, "5", sendToEmployees: false, specificEmail: "security@example.com", oneTimePerMonthToday: true));
            // A monthly report due later today waits for its minute.
            string laterAlert = AddAlert(ReportsAvailaible, "5", sendToEmployees: false, specificEmail: "later@example.com", oneTimePerMonthToday: true);
            // Moves this alert's minute 30 minutes ahead of the one AddAlert wrote.
            Set("Alerts", laterAlert, "time", DateTime.Now.AddMinutes(30).ToString("HH:mm"));
            string laterReport = AddEmployeeAlert(idEmployee, laterAlert);

            Call(NewService(), "CheckAlerts");

            DataRow dayMail = TestDatabase.Query("SELECT emailsToSend, attachPath FROM AlertsEmail WHERE idEmployeesAlerts = @id", new SqlParameter("@id", dayReport)).Rows[0];
            Assert.Equal("boss@example.com;", dayMail["emailsToSend"]);
            using (var workbook = new XLWorkbook(dayMail["attachPath"].ToString()))
            {
                // After the header row the used range must hold exactly one data row, the one for
                // yesterday; Single throws otherwise.
                IXLRangeRow day = workbook.Worksheet(1).RangeUsed().Rows().Skip(1).Single();
                Assert.Equal(Yesterday.ToString("yyyy-MM-dd"), day.Cell(4).GetString());
                // Cells 6 to 9 hold the day's four punch slots; the missing fourth punch is an
                // empty string.
                Assert.Equal(new[] { "08:58", "13:01", "14:00", "" }, Enumerable.Range(6, 4).Select(i => day.Cell(i).GetString()).ToArray());
            }
            DataRow accessMail = TestDatabase.Query("SELECT emailsToSend, attachPath FROM AlertsEmail WHERE idEmployeesAlerts = @id", new SqlParameter("@id", accessReport)).Rows[0];
            Assert.Equal("security@example.com", accessMail["emailsToSend"]);
            using (var workbook = new XLWorkbook(accessMail["attachPath"].ToString()))
                Assert.Equal(new[] { "08:58:00", "13:01:00", "14:00:00" }, workbook.Worksheet(1).RangeUsed().Rows().Skip(1).Select(row => row.Cell(5).GetString()).ToArray());
            // No mail is queued under the later report's link, since its minute has not come.
            Assert.Empty(TestDatabase.Query("SELECT emailsToSend FROM AlertsEmail WHERE idEmployeesAlerts = @id", new SqlParameter("@id", laterReport)).Rows);
        }

        [Fact]
        public void CheckEmailsSendsTheQueuedMailsWithTheirFilesAndStampsThem()
        {
            // The alert is switched off at once; it serves only as the key for the mail queued by
            // hand below.
            string idAlert = AddAlert(DeviceNotSync, "");
            Set("Alerts", idAlert, "active", false);
            string report = Path.Combine(folder, "report.xlsx");
            // The attachment needs only to exist as a file; its content is plain text, not a
            // workbook.
            File.WriteAllText(report, "report");
            var service = NewService();
            service.Logic.DbMethods.AddAlertsEmail(idAlert, "boss@example.com;ops@example.com", "Report " + idAlert, "The report", report, false, false, false);

            Call(service, "CheckEmails");

            // The sink may hold other mails, so the one wanted is picked by its subject, which
            // carries the alert id; Single also fails if it was sent twice.
            string mail = sink.Mails().Select(File.ReadAllText).Single(text => text.Contains("Subject: Report " + idAlert));
            // The recipient string is passed through as one header with both addresses.
            Assert.Contains("X-Sink-To: boss@example.com;ops@example.com", mail);
            Assert.Contains("filename=report.xlsx", mail);
            // dateSend is stamped once the mail goes out.
            Assert.NotEqual(DBNull.Value, TestDatabase.Query("SELECT dateSend FROM AlertsEmail WHERE idEmployeesAlerts = @id", new SqlParameter("@id", idAlert)).Rows[0][0]);
        }

        [Fact]
        public void CheckSmsWithoutLicenceDropsTheQueueButReadsConfirmationsAndReplies()
        {
            string idAlert = AddAlert(DeviceNotSync, "");
            Set("Alerts", idAlert, "active", false);
            var service = NewService();
            // An alert SMS is queued directly, the same way as the mail in the test above.
            service.Logic.DbMethods.AddAlertsSMS(idAlert, "912000001", "Clock silent", false);
            // A manual SMS handed to the gateway before (id 1 of the gateway), waiting for its confirmation, and its reply.
            SmsGateway.Message sent = SmsGateway.Gateway.Send("912000002", "Are you coming?", "test");
            string idManualSMS = TestDatabase.NewId();
            TestDatabase.Execute("INSERT INTO ManualSMS (idManualSMS, id, number, message, dateSend, createdAt) VALUES (@id, @gatewayId, '912000002', 'Are you coming?', @now, @now)",
                new SqlParameter("@id", idManualSMS), new SqlParameter("@gatewayId", sent.Id.ToString()), new SqlParameter("@now", DateTime.Now));
            SmsGateway.Gateway.AddReply("912000002", "Yes, I'm coming");

            Call(service, "CheckSMS");

            // No licence: the alert SMS is deleted, not sent.
            Assert.NotEqual(DBNull.Value, TestDatabase.Query("SELECT deletedAt FROM AlertsSMS WHERE idEmployeesAlerts = @id", new SqlParameter("@id", idAlert)).Rows[0][0]);
            // Still one message: the queued alert SMS never reached the gateway.
            Assert.Single(SmsGateway.Gateway.GetAllSent());
            Assert.NotEqual(DBNull.Value, TestDatabase.Query("SELECT dateConfirmation FROM ManualSMS WHERE idManualSMS = @id", new SqlParameter("@id", idManualSMS)).Rows[0][0]);
            Assert.Equal("Yes, I'm coming", TestDatabase.Query("SELECT message FROM ManualSMSResponses WHERE idManualSMS = @id", new SqlParameter("@id", idManualSMS)).Rows[0][0]);
            // The reply is gone from the gateway's received list after the job stores it under the
            // manual SMS.
            Assert.Empty(SmsGateway.Gateway.GetReceived());
        }

        [Fact]
        public void ProcessAlertsSapMailsTheSuperiorsOfAnEmployeeLateFiveDaysRunning()
        {
            // A unique address, so the Single match below can only be this employee's superior,
            // whatever other late employees the shared database holds.
            string boss = "boss" + Guid.NewGuid().ToString("N") + "@example.com";
            string idEmployee = AddEmployeeWithEmail("late@example.com");
            AddSuperior(idEmployee, AddEmployeeWithEmail(boss));
            // Five WorkResume rows, today−1 to today−5, each marked late and not a fault.
            for (int day = 1; day <= 5; day++)
                TestDatabase.Execute("INSERT INTO WorkResume (idWorkResume, idEmployee, date, late, fault) VALUES (@id, @idEmployee, @date, 1, 0)",
                    new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", DateTime.Today.AddDays(-day)));

            Call(NewService(), "ProcessAlertsSAP");

            // The "\r\n" after the address makes the header match exact, so a longer address with
            // the same start cannot match.
            string mail = sink.Mails().Select(File.ReadAllText).Single(text => text.Contains("X-Sink-To: " + boss + "\r\n"));
            Assert.Contains("Subject: Aviso de atrasos", mail);
        }

        // ---- Rules ----

        [Fact]
        public void AlertsWithThresholdsQueueOnlyOverTheirLimit()
        {
            // Extra hours: 60 minutes is not over a limit of 60.
            string idExtraAlert = AddAlert(DayExtraHours, "60");
            string idUnder = AddEmployeeWithAlert("under@example.com", idExtraAlert, out string underAlert);
            // Exactly 60 minutes: the rule is strictly over the limit, so nothing is queued.
            AddExtraHours(idUnder, Yesterday.AddHours(19), 60);
            // Unjustified absences this month (the recalculation books yesterday's, approved): one is over a limit of none, none is not.
            string idSchedule = AddSchedule();
            string idFaultsAlert = AddAlert(MonthFaults, "0");
            string idMissed = AddScheduledEmployee(idSchedule, Yesterday);
            Set("Employees", idMissed, "companyEmail", CryptorEngine.Encrypt("missed@example.com"));
            string missedAlert = AddEmployeeAlert(idMissed, idFaultsAlert);
            string idWorked = AddScheduledEmployee(idSchedule, Yesterday);
            Set("Employees", idWorked, "companyEmail", CryptorEngine.Encrypt("worked@example.com"));
            // Four punches for the full day, so this employee books no absence.
            AddPunches(idWorked, Yesterday, "08:58", "13:00", "14:02", "18:01");
            string workedAlert = AddEmployeeAlert(idWorked, idFaultsAlert);
            // People in an access zone: 4 are over 3 but not over 10.
            string idZone = TestDatabase.NewId(), idDevice = AddTimeClock();
            TestDatabase.Execute("INSERT INTO AccessZones (idAccessZones, name) VALUES (@id, @id)", new SqlParameter("@id", idZone));
            TestDatabase.Execute("INSERT INTO AccessZonesDevices (idAccessZonesDevices, idAccessZones, idDevices) VALUES (@id, @zone, @device)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@zone", idZone), new SqlParameter("@device", idDevice));
            // Two counts for the zone's only clock. Either the latest row (6 − 2) or the sums of
            // both rows (8 − 4) give the 4 people the assertions rely on.
            TestDatabase.Execute("INSERT INTO CountPeopleRegister (idCountPeopleRegister, idDevices, entryValue, exitValue, date) VALUES (@id, @device, 2, 2, @before), (@id2, @device, 6, 2, @now)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@id2", TestDatabase.NewId()), new SqlParameter("@device", idDevice),
                new SqlParameter("@before", DateTime.Now.AddHours(-1)), new SqlParameter("@now", DateTime.Now));
            string overThree = AddAlert(ZoneFull, "3|0", sendToEmployees: false, specificEmail: "zone3@example.com");
            string overTen = AddAlert(ZoneFull, "10|0", sendToEmployees: false, specificEmail: "zone10@example.com");

            var service = NewService();
            // Set before the call on this service's own parameters.
            service.Logic.Parameters.AutomaticApproveSystemFaults = true;

            Call(service, "CheckAlerts");

            Assert.Empty(Queued(underAlert));
            // The fixture names the employee "employee <id>", and total renders empty for this
            // alert type.
            Assert.Equal(new[] { "missed@example.com: employee " + idMissed + " limit 0 total  " }, Queued(missedAlert));
            Assert.Empty(Queued(workedAlert));
            Assert.Single(Queued(overThree));
            Assert.Empty(Queued(overTen));
        }

        [Fact]
        public void AlertsOnTheScheduleQueueForMissingOrOddPunchesAndPunchesOutsideIt()
        {
            string idSchedule = AddSchedule();
            string noMovementsAlert = AddAlert(NoMovementsInWorkDay, "");
            string failureAlert = AddAlert(MovimentFailure, "");
            // Scheduled yesterday: no punch at all, an odd number of punches, the day punched in full.
            string idAbsent = AddScheduledEmployee(idSchedule, Yesterday);
            Set("Employees", idAbsent, "companyEmail", CryptorEngine.Encrypt("absent@example.com"));
            string absent = AddEmployeeAlert(idAbsent, noMovementsAlert);
            string idOdd = AddScheduledEmployee(idSchedule, Yesterday);
            Set("Employees", idOdd, "companyEmail", CryptorEngine.Encrypt("odd@example.com"));
            AddPunches(idOdd, Yesterday, "08:58", "13:00", "14:02");
            string odd = AddEmployeeAlert(idOdd, failureAlert);
            string idFull = AddScheduledEmployee(idSchedule, Yesterday);
            Set("Employees", idFull, "companyEmail", CryptorEngine.Encrypt("full@example.com"));
            AddPunches(idFull, Yesterday, "08:58", "13:00", "14:02", "18:01");
            // One employee linked to both alerts, to show that neither rule fires on a full day.
            string fullNoMovements = AddEmployeeAlert(idFull, noMovementsAlert), fullFailure = AddEmployeeAlert(idFull, failureAlert);
            // Immediate: a punch now, two hours before the entry window of today's schedule opens (or, past 22:00, after its exit window).
            var service = NewService();
            // The service is built first and the punch more than a second later, so at
            // whole-second precision the punch is strictly after the service was created.
            System.Threading.Thread.Sleep(1100);
            string idEarly = AddScheduledEmployee(AddSchedule(DateTime.Now.AddHours(2).ToString("HH:mm"), DateTime.Now.AddHours(3).ToString("HH:mm"), "01:00", null, null), DateTime.Today);
            Set("Employees", idEarly, "companyEmail", CryptorEngine.Encrypt("early@example.com"));
            string early = AddEmployeeAlert(idEarly, AddAlert(MovementOutsideSchedule, ""));
            // The punch takes the current time with seconds, on today's date.
            AddPunches(idEarly, DateTime.Today, DateTime.Now.ToString("HH:mm:ss"));

            Call(service, "CheckAlerts");

            Assert.Single(Queued(absent));
            // [movimentFailure] is filled with the fixture's Entry value for the odd set of
            // punches.
            Assert.Equal(new[] { "odd@example.com: employee " + idOdd + " limit  total  " + Entry }, Queued(odd));
            Assert.Empty(Queued(fullNoMovements));
            Assert.Empty(Queued(fullFailure));
            Assert.Single(Queued(early));
        }

        [Fact]
        public void AlertsOnWorkingDaysQueueNothingOnHolidaysVacationsAndDaysOff()
        {
            string idSchedule = AddSchedule();
            string noMovementsAlert = AddAlert(NoMovementsInWorkDay, "");
            string workingDayAlert = AddAlert(NoMovementsWorkingDay, "");
            // None of them punched yesterday: one had a holiday, one a vacation, one no schedule; the last one worked.
            string idHoliday = AddScheduledEmployee(idSchedule, Yesterday);
            AddHoliday(idHoliday, Yesterday, false);
            string holiday = AddEmployeeAlert(idHoliday, noMovementsAlert);
            string idVacation = AddScheduledEmployee(idSchedule, Yesterday);
            AddVacationDay(idVacation, Yesterday);
            string vacation = AddEmployeeAlert(idVacation, workingDayAlert);
            // This employee has an address but no schedule and no punches.
            string dayOff = AddEmployeeAlert(AddEmployeeWithEmail("dayoff@example.com"), noMovementsAlert);
            string idWorking = AddScheduledEmployee(idSchedule, Yesterday);
            Set("Employees", idWorking, "companyEmail", CryptorEngine.Encrypt("working@example.com"));
            string working = AddEmployeeAlert(idWorking, workingDayAlert);
            // The holiday and vacation employees also get an address, so their empty queues come
            // from the day and not from a missing recipient.
            foreach (string idEmployee in new[] { idHoliday, idVacation })
                Set("Employees", idEmployee, "companyEmail", CryptorEngine.Encrypt("off@example.com"));

            Call(NewService(), "CheckAlerts");

            Assert.Empty(Queued(holiday));
            Assert.Empty(Queued(vacation));
            Assert.Empty(Queued(dayOff));
            Assert.Single(Queued(working));
        }

        [Fact]
        public void ImmediateAlertsNotifyTheAccessesTemperaturesAndDenialsSinceTheLastCheck()
        {
            var service = NewService();
            System.Threading.Thread.Sleep(1100);
            // Clocks log whole seconds.
            DateTime now = new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
            string idDevice = AddTimeClock();
            // A pupil's access through door 1 (the entry, as the clock logged it) goes to his guardian by mail and SMS.
            string idPupil = AddEmployeeWithEmail("pupil@example.com"), idGuardian = AddEmployeeWithEmail("guardian@example.com");
            string phone = "9" + new Random().Next(10000000, 99999999);
            Set("Employees", idGuardian, "companyMobilePhone", CryptorEngine.Encrypt(phone));
            TestDatabase.Execute("INSERT INTO EmployeesDependencies (idEmployeesDependencies, idEmployees, idEmployeesDependency) VALUES (@id, @pupil, @guardian)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@pupil", idPupil), new SqlParameter("@guardian", idGuardian));
            // An approved access movement only (isTimeMoviment 0) of type Entry, on the test's
            // clock.
            TestDatabase.Execute(@"INSERT INTO Moviments (idMoviments, idEmployee, date, movimentType, device, workCode, approved, isTimeMoviment, isAccessMoviment)
                VALUES (@id, @idEmployee, @now, @type, @device, '0', 1, 0, 1)", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idPupil),
                new SqlParameter("@now", now), new SqlParameter("@type", Entry), new SqlParameter("@device", idDevice));
            // The matching raw clock row takes the pupil's enroll number from Employees and door
            // '1', with imported already set.
            TestDatabase.Execute(@"INSERT INTO MovimentsFromDevice (idMovimentsFromDevice, idDevices, dwEnrollNumber, dwDate, doorID, imported)
                SELECT @id, @device, number, @now, '1', 1 FROM Employees WHERE idEmployees = @idEmployee", new SqlParameter("@id", TestDatabase.NewId()),
                new SqlParameter("@device", idDevice), new SqlParameter("@now", now), new SqlParameter("@idEmployee", idPupil));
            // The guardian receives it as the superior, through the EmployeesDependencies row
            // above, by mail and, with sendToSuperiorSMS, by SMS to the encrypted mobile number.
            string dependencies = AddAlert(EntryExitDependencies, "", sendToEmployees: false, sendToSuperior: true);
            Set("Alerts", dependencies, "sendToSuperiorSMS", true);
            Set("Alerts", dependencies, "superiorBodyTemplate", "[name] [absencesVacationsMovements]");
            AddEmployeeAlert(idPupil, dependencies);
            // A temperature out of range taken at the clock.
            TestDatabase.Execute("INSERT INTO TemperatureRecord (idTemperatureRecord, idDevices, temperature, abnormal, date) VALUES (@id, @device, 38.5, 1, @now)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@device", idDevice), new SqlParameter("@now", now));
            string temperature = AddAlert(Temperature, "", sendToEmployees: false, specificEmail: "nurse@example.com");
            // Only superiorBodyTemplate is set; [deviceName] comes out as the device id in the
            // expected body.
            Set("Alerts", temperature, "superiorBodyTemplate", "[deviceName]");
            // The clock denied the pupil at its door 2, named "Back door"; the alert last looked a second before.
            TestDatabase.Execute("INSERT INTO InBioDoors (idInBioDoors, idDevices, door, doorName) VALUES (@id, @device, 2, 'Back door')",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@device", idDevice));
            TestDatabase.Execute("INSERT INTO MovimentsDenied (idMovimentsDenied, idEmployee, device, doorID, date) VALUES (@id, @idEmployee, @device, 2, @now)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idPupil), new SqlParameter("@device", idDevice), new SqlParameter("@now", now));
            string denied = AddAlert(AccessDenied, "", sendToEmployees: false, specificEmail: "security@example.com");
            Set("Alerts", denied, "superiorBodyTemplate", "[name] [deviceName]");
            // The denial at now falls within the window since lastProcess.
            Set("Alerts", denied, "lastProcess", now.AddSeconds(-1));

            Call(service, "CheckAlerts");

            // The movement placeholder renders the entry as "Entrada", and the guardian's address
            // ends with ';' as superior addresses do.
            Assert.Equal(new[] { "guardian@example.com;: employee " + idPupil + " Entrada" }, Queued(dependencies));
            Assert.Equal(phone, TestDatabase.Query("SELECT numberToSend FROM AlertsSMS WHERE idEmployeesAlerts = @id", new SqlParameter("@id", dependencies)).Rows[0][0]);
            Assert.Equal(new[] { "nurse@example.com: " + idDevice }, Queued(temperature));
            // For a denial, [deviceName] adds the door name after " - ".
            Assert.Equal(new[] { "security@example.com: employee " + idPupil + " " + idDevice + " - Back door" }, Queued(denied));
        }

        [Fact]
        public void CheckEmailsWithoutAttachmentsAllowedStampsTheMailWithAFileUnsent()
        {
            string idAlert = AddAlert(DeviceNotSync, "");
            Set("Alerts", idAlert, "active", false);
            string report = Path.Combine(folder, "report.xlsx");
            File.WriteAllText(report, "report");
            // The same setup as CheckEmailsSendsTheQueuedMailsWithTheirFilesAndStampsThem, but
            // with sendAttachEmails off.
            var service = NewService(sendAttachEmails: false);
            service.Logic.DbMethods.AddAlertsEmail(idAlert, "boss@example.com", "Report " + idAlert, "The report", report, false, false, false);

            Call(service, "CheckEmails");

            // No mail with this subject reaches the sink.
            Assert.DoesNotContain(sink.Mails().Select(File.ReadAllText), text => text.Contains("Subject: Report " + idAlert));
            // dateSend is stamped anyway, so the mail is not retried.
            Assert.NotEqual(DBNull.Value, TestDatabase.Query("SELECT dateSend FROM AlertsEmail WHERE idEmployeesAlerts = @id", new SqlParameter("@id", idAlert)).Rows[0][0]);
        }
    }
}
