/*
 * Integration tests that run the web pages through an in-process ASP.NET host, and call the SAP
 * import classes directly, then check the returned HTML and the test database. The Site fixture
 * builds a temporary copy of the web folder whose Web.config points at the test database, and
 * creates a PageHost proxy in a separate application domain. Browser turns each call into a GET or
 * a multipart postback, replays the previous page's hidden fields, and carries the ASP.NET session
 * cookie from request to request. PageHost pushes one PageRequest through HttpRuntime and waits
 * for it to end. A test must sign in before it uses a page, and each postback must be given the
 * previous response so its hidden fields come back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Xunit;
using time.track.logic;
using time.track_portal.ImportExport;
using SAP = time.track.logic.SAP;
using SapConsole = time.track_portal.ImportExport.SAP;

namespace timetrack.Tests
{
    // The pages (ImportExport) as ASP.NET runs them: a copy of the web folder on the test database, served in-process by
    // System.Web's hosting (the markup compiled, the page life cycle, postbacks); and the import code behind the SAP pages'
    // licence check, through the page classes and time.track.logic.SAP.
    public class PageTests : IClassFixture<PageTests.Site>
    {
        /// <summary>
        /// Role id written into Users.idRoles for every test user by AddUser; a role row with
        /// exactly this id is expected in the test database.
        /// </summary>
        private const string AdministratorRole = "d6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d";
        /// <summary>
        /// The SAP files are built and uploaded in ISO-8859-1, so accented names such as "João" are
        /// one byte per character in the file contents.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// One Site per test class, through IClassFixture, so every test here shares the same
        /// temporary folder and application domain.
        /// </summary>
        private readonly Site site;

        public PageTests(Site site)
        {
            this.site = site;
        }

        // ---- Jobs ----

        [Fact]
        public void DayFaultsReportShowsTheDaysWithSomethingWrongOrSaysThereIsNoData()
        {
            string idEmployee = TestDatabase.AddEmployee(TestDatabase.AddDepartment());
            var monday = new DateTime(2024, 3, 4);
            // A single punch leaves the day incomplete, and AddDayResume records zero effective
            // hours for it. The next day gets two punches and eight effective hours.
            AddDayResume(idEmployee, monday, "09:05");
            AddDayResume(idEmployee, monday.AddDays(1), "09:00", "18:00");
            Browser browser = site.SignIn(AddUser());

            string page = browser.Get("EmployeeDayResumeFaults.aspx");
            // The selected employee id goes in the department tree field, and the two date edits
            // bound the report to Monday and Tuesday.
            string report = browser.Post("EmployeeDayResumeFaults.aspx", page, "ASPxButtonReport", "See report",
                "ddNodes$TreeDeps", idEmployee, "ASPxDateEdit1", "2024-03-04", "ASPxDateEdit2", "2024-03-05");

            Assert.Contains("<td>2024-03-04</td>", report);
            Assert.Contains("<td>09:05</td>", report);
            Assert.Contains("Missing movements", report);
            // Tuesday has both punches, so it must not be listed among the faulty days.
            Assert.DoesNotContain("<td>2024-03-05</td>", report);

            // Posting back on the report response keeps that page's hidden state. The April range
            // holds no day resume, so the empty-report message is expected.
            string empty = browser.Post("EmployeeDayResumeFaults.aspx", report, "ASPxButtonReport", "See report",
                "ddNodes$TreeDeps", idEmployee, "ASPxDateEdit1", "2024-04-01", "ASPxDateEdit2", "2024-04-05");
            Assert.Contains("There is no data to generate the report.", empty);
        }

        [Fact]
        public void SapConsoleShowsTheUploadedEmployeesAndImportsThem()
        {
            string number = NewSapNumber(), superior = NewSapNumber();
            Browser browser = site.SignIn(AddUser());
            // Two fixed-width employee records ending in CRLF; the first names the second as
            // superior, and both are in the same file.
            string file = EmployeesLine(number, "João Gonçalves", "joao@example.com", superior) + "\r\n" + EmployeesLine(superior, "Maria Sousa", "maria@example.com", "") + "\r\n";

            string page = browser.Get("ImportExport/ConfigSAP.aspx");
            string preview = browser.Post("ImportExport/ConfigSAP.aspx", page, "ButtonUpload2", "Load", "FileUpload1", new UploadedFile("employees.txt", Latin1.GetBytes(file)));
            // The preview HTML-encodes non-ASCII letters as numeric entities: ã becomes &#227; and
            // ç becomes &#231;.
            Assert.Contains("<td>Jo&#227;o Gon&#231;alves</td>", preview);
            Assert.Contains("<td>maria@example.com</td>", preview);

            // Import is a postback on the preview page, so the rows read from the uploaded file
            // are imported from that page's state.
            string imported = browser.Post("ImportExport/ConfigSAP.aspx", preview, "ASPxButton1", "Import");
            Assert.Contains("Imported 2 Employees!", imported);
            DataTable employee = TestDatabase.Query(@"SELECT e.name, e.number, s.rhEmployeeNumber as superior FROM Employees e 
                INNER JOIN EmployeeSuperior es ON es.idEmployees = e.idEmployees AND es.deletedAt IS NULL INNER JOIN Employees s ON s.idEmployees = es.idEmployeesSuperior 
                WHERE e.rhEmployeeNumber = @number", new SqlParameter("@number", number));
            Assert.Equal("João Gonçalves", employee.Rows[0]["name"]);
            // The 8-digit SAP number is also stored as the integer number column, so "01234567"
            // would compare as 1234567.
            Assert.Equal(int.Parse(number), Convert.ToInt32(employee.Rows[0]["number"]));
            // The superior link is checked by the superior's SAP number, which shows it was
            // resolved between the two imported rows.
            Assert.Equal(superior, employee.Rows[0]["superior"]);
        }

        [Fact]
        public void SapConsoleConsultsTheEmployeesScalesAndWritesTheChangeScaleFile()
        {
            string number = NewSapNumber();
            string idEmployee = TestDatabase.AddEmployee(TestDatabase.AddDepartment());
            TestDatabase.Execute("UPDATE Employees SET rhEmployeeNumber = @number WHERE idEmployees = @id", new SqlParameter("@number", number), new SqlParameter("@id", idEmployee));
            // An 8-character scale code, "S" followed by the last seven digits of the employee
            // number.
            string scale = "S" + number.Substring(1);
            TestDatabase.Execute("INSERT INTO ScalesServices (id_ScalesServices, name, code) VALUES (@id, 'week', @code)", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@code", scale));
            // The scale assignment is written through the logic SAP class directly, not through
            // the page, using the string table that the file reader would return.
            new SAP(new Logic(TestDatabase.ConnectionString)).importDataTableEmployeesScales(Table(new[] { "number", "code", "beginDate", "endDate" }, new[] { number, scale, "20240101", "99991231" }));
            Browser browser = site.SignIn(AddUser());

            string page = browser.Get("ImportExport/ConfigSAP.aspx");
            // Consult, with the employee selected in the tree, lists his scales.
            string consulted = browser.Post("ImportExport/ConfigSAP.aspx", page, "ASPxButtonConsult8", "Consult", "ddNodes$TreeDeps", idEmployee);
            Assert.Contains("<td>" + scale + "</td>", consulted);

            // Create file writes Downloads/2_AltHorario.txt under the site root, and the response
            // carries a script that opens it in a new window.
            string created = browser.Post("ImportExport/ConfigSAP.aspx", consulted, "ASPxButtonCreate", "Create file", "ddNodes$TreeDeps", idEmployee);
            Assert.Contains("File created successfully!", created);
            Assert.Contains("2_AltHorario.txt','_blank')", created);
            // The expected line is the number (8), the scale padded to 8, then begin and end
            // dates, e.g. "12345678" + "S2345678" + "20240101" + "99991231", 40 characters.
            Assert.Equal(number + scale.PadRight(8) + "2024010199991231", File.ReadAllLines(Path.Combine(site.Root, "Downloads", "2_AltHorario.txt")).Single());
        }

        [Fact]
        public void SapSchedulesImportWritesTheSchedulesInForceWithTheirBreak()
        {
            // Both codes are 8 characters: a letter plus seven random digits.
            string code = "H" + NewSapNumber().Substring(1), old = "O" + NewSapNumber().Substring(1);
            // The first schedule runs to 9999 and has a PAUSA break from 13:00 to 14:00 lasting
            // 01:00. The second ended in 2020. The blank line between them must be skipped by the
            // reader.
            string path = WriteFile(ScheduleLine(code, "Manhã e tarde", "20240101", "99991231", "0800", "0900", "1800", "PAUSA", "1300", "1400", "0100") + "\n\n" +
                ScheduleLine(old, "Antigo", "20200101", "20201231", "0800", "0800", "1700", "", "", "", "") + "\n");
            SAP sap = new SAP(new Logic(TestDatabase.ConnectionString));

            DataTable read = sap.importFileSchedules(path);
            // Two rows are read because the empty line is dropped, but only the schedule still in
            // force is written, so the import returns 1.
            Assert.Equal(2, read.Rows.Count);
            Assert.Equal(1, sap.importDataTableSchedules(read));

            DataTable schedule = TestDatabase.Query("SELECT s.idSchedules, s.name, s.entryHour, s.exitHour, s.minWorkHours FROM Schedules s WHERE s.code = @code", new SqlParameter("@code", code));
            Assert.Equal("Manhã e tarde", schedule.Rows[0]["name"]);
            // The work field "0800" becomes minWorkHours, and the entry and exit fields "0900" and
            // "1800" become entryHour and exitHour.
            Assert.Equal("09:00 18:00 08:00", string.Join(" ", new[] { "entryHour", "exitHour", "minWorkHours" }.Select(column => Convert.ToDateTime(schedule.Rows[0][column]).ToString("HH:mm"))));
            DataTable breaks = TestDatabase.Query("SELECT entryHour, exitHour FROM SchedulesBreaks WHERE deletedAt IS NULL AND idSchedules = @id", new SqlParameter("@id", schedule.Rows[0]["idSchedules"].ToString()));
            Assert.Equal("13:00", Convert.ToDateTime(breaks.Rows[0]["entryHour"]).ToString("HH:mm"));
            // The schedule that ended in 2020 must not be in Schedules at all.
            Assert.Empty(TestDatabase.Query("SELECT idSchedules FROM Schedules WHERE code = @code", new SqlParameter("@code", old)).Rows);
        }

        [Fact]
        public void SapImportPagesAreRefusedWithoutTheExportationModuleInTheLicence()
        {
            Browser browser = site.SignIn(AddUser());

            // Both SAP import pages must show the refusal message and must not render their import
            // button under the test database's licence.
            foreach (string page in new[] { "ImportExport/SAPImportSchedules.aspx", "ImportExport/SAPImportVacations.aspx" })
            {
                string html = browser.Get(page);
                Assert.Contains("This module was not purchased.", html);
                Assert.DoesNotContain("ButtonImport", html);
            }
        }

        // ---- Rules ----

        // The SAP files: fixed positions, ISO-8859-1, empty lines skipped, trailing optional fields; a line too short refuses the file.
        [Fact]
        public void SapFilesAreReadByTheirFixedPositions()
        {
            // SapConsole is the alias for the portal's ImportExport.SAP page class, which is not
            // the logic SAP class.
            var console = new SapConsole();
            // The second record is cut to 300 characters, which keeps its number, name and email
            // (up to 260) but not its superior (at 492), so the superior reads as "".
            DataTable employees = console.importFile(WriteFile(EmployeesLine("00000007", "Zé Conceição", "ze@example.com", "00000001") + "\n\n" +
                EmployeesLine("00000008", "Ana", "ana@example.com", "").Substring(0, 300) + "\n"));
            Assert.Equal(new[] { "00000007", "Zé Conceição", "ze@example.com", "00000001" }, employees.Rows[0].ItemArray);
            Assert.Equal(new[] { "00000008", "Ana", "ana@example.com", "" }, employees.Rows[1].ItemArray);
            // 259 characters stop one character short of the end of the email field, so the reader
            // refuses the file with an ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => console.importFile(WriteFile(EmployeesLine("00000009", "Rui", "rui@example.com", "").Substring(0, 259) + "\n")));

            // A vacations record is 24 characters: number, start date and end date, 8 characters
            // each. The 16-character line below lacks the end date.
            DataTable vacations = new SAPImportVacations().importFile(WriteFile("00000007" + "20240805" + "20240809" + "\n"));
            Assert.Equal(new[] { "00000007", "20240805", "20240809" }, vacations.Rows[0].ItemArray);
            Assert.ThrowsAny<ArgumentException>(() => new SAPImportVacations().importFile(WriteFile("0000000720240805\n")));

            // The file readers are called here without a Logic.
            SAP sap = new SAP(null);
            // Departments are code (8), name (40) and an optional parent code (8). Trailing spaces
            // are trimmed, so "FIN     " reads as "FIN", and the missing parent of ADM reads as
            // "".
            DataTable departments = sap.importFileDepartments(WriteFile("FIN     " + "Finanças".PadRight(40) + "ADM\n" + "ADM     " + "Administração".PadRight(40) + "\n"));
            Assert.Equal(new[] { "FIN", "Finanças", "ADM" }, departments.Rows[0].ItemArray);
            Assert.Equal(new[] { "ADM", "Administração", "" }, departments.Rows[1].ItemArray);
            // Scales are code (8), name (40) and seven 8-character schedule codes. Five are given,
            // and the 16 blanks fill the last two, which read as "".
            DataTable scales = sap.importFileScales(WriteFile("WEEK5   " + "Semana".PadRight(40) + string.Concat(Enumerable.Repeat("NORM    ", 5)) + new string(' ', 16) + "\n"));
            Assert.Equal(new[] { "WEEK5", "Semana", "NORM", "NORM", "NORM", "NORM", "NORM", "", "" }, scales.Rows[0].ItemArray);
            // A 24-character vacations line cannot hold the schedule fields, so the schedules
            // reader throws.
            Assert.ThrowsAny<ArgumentException>(() => sap.importFileSchedules(WriteFile("00000007" + "20240805" + "20240809" + "\n")));
        }

        // The vacations import (the SAP console's; the vacations page's, behind the licence check, is the same): a day is booked when the
        // employee has no vacation that day and his balance of the year (total + older when approved - used) is at least one day; each day booked is used.
        [Fact]
        public void VacationsImportBooksTheFreeDaysOfTheEmployeesWithBalance()
        {
            // The file asks for 5 to 7 June 2023 for all four employees.
            var monday = new DateTime(2023, 6, 5);
            string withBalance = AddSapEmployee(), olderNotApproved = AddSapEmployee(), olderApproved = AddSapEmployee(), usedUp = AddSapEmployee();
            // Balance 2 − 0 = 2. The employee already has 6 June, so 5 June is booked (used 1), 6
            // June is skipped, and 7 June is booked (used 2).
            AddVacationsResume(withBalance, 2023, total: 2, older: 0, olderApproved: false, used: 0);
            // Older days that are not approved do not count, so the balance is 0 and nothing is
            // booked.
            AddVacationsResume(olderNotApproved, 2023, total: 0, older: 5, olderApproved: false, used: 0);
            // Approved older days count: 0 + 1 − 0 = 1 books 5 June, then the balance is 0 for the
            // 6th and the 7th.
            AddVacationsResume(olderApproved, 2023, total: 0, older: 1, olderApproved: true, used: 0);
            // 22 − 21.5 = 0.5, which is below one day, so nothing is booked and used stays 21.5.
            AddVacationsResume(usedUp, 2023, total: 22, older: 0, olderApproved: false, used: 21.5);
            LogicFixture.AddVacationDay(withBalance, monday.AddDays(1));
            string file = string.Concat(new[] { withBalance, olderNotApproved, olderApproved, usedUp }.Select(id => Number(id) + "20230605" + "20230607\r\n"));

            Browser browser = site.SignIn(AddUser());

            string page = browser.Get("ImportExport/ConfigSAP.aspx");
            string read = browser.Post("ImportExport/ConfigSAP.aspx", page, "ButtonUpload7", "Load", "FileUpload6", new UploadedFile("vacations.txt", Latin1.GetBytes(file)));
            string imported = browser.Post("ImportExport/ConfigSAP.aspx", read, "ASPxButton6", "Import");

            // 2 + 1 days booked gives "Imported 3!". The day that already existed is not counted.
            Assert.Contains("Imported 3!", imported);
            Assert.Equal(new[] { "2023-06-05", "2023-06-06", "2023-06-07" }, VacationDays(withBalance));
            Assert.Empty(VacationDays(olderNotApproved));
            Assert.Equal(new[] { "2023-06-05" }, VacationDays(olderApproved));
            Assert.Empty(VacationDays(usedUp));
            Assert.Equal(new[] { 2.0, 1.0, 21.5 }, new[] { withBalance, olderApproved, usedUp }.Select(id => Convert.ToDouble(LogicFixture.Scalar(
                "SELECT used FROM VacationsResume WHERE idEmployee = @id AND year = 2023", new SqlParameter("@id", id)))));
        }

        // ---- Rows the tests write ----

        private static string NewSapNumber()
        {
            // An 8-digit number from 10000000 to 99999998, since the upper bound of Next is
            // exclusive. Each call seeds its own Random from a new Guid's hash.
            return new Random(Guid.NewGuid().GetHashCode()).Next(10000000, 99999999).ToString();
        }

        /// <summary>
        /// Record layout: number 0–7, name 8–87, spaces to 209, email 210–259, spaces to 491,
        /// superior 492–499, for 500 characters in all. The second PadRight pads the email itself
        /// to 282 characters.
        /// </summary>
        private static string EmployeesLine(string number, string name, string email, string superior)
        {
            return (number.PadRight(8) + name.PadRight(80)).PadRight(210) + email.PadRight(50).PadRight(282) + superior.PadRight(8);
        }

        private static string ScheduleLine(string code, string name, string begin, string end, string work, string entry, string exit, string breakCode, string breakEntry, string breakExit, string breakDuration)
        {
            // Layout: code 8, name 40, begin 8, end 8, then work, entry and exit at 4 each, break
            // code 8, then break entry, exit and duration at 4 each, 96 characters. Dates and
            // hours are not padded, so callers must pass 8 and 4 digits.
            return code.PadRight(8) + name.PadRight(40) + begin + end + work + entry + exit + breakCode.PadRight(8) + breakEntry.PadRight(4) + breakExit.PadRight(4) + breakDuration.PadRight(4);
        }

        private static string WriteFile(string text)
        {
            // A new Guid in the name gives each call its own file in the temp folder. It is
            // written in Latin-1, like the uploads.
            string path = Path.Combine(Path.GetTempPath(), "sap-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text, Latin1);
            return path;
        }

        /// <summary>
        /// Builds an all-string DataTable shaped like the file readers' output, so the import
        /// methods can be fed without a file.
        /// </summary>
        private static DataTable Table(string[] columns, params string[][] rows)
        {
            var table = new DataTable();
            foreach (string column in columns)
                table.Columns.Add(column, typeof(string));
            foreach (string[] row in rows)
                table.Rows.Add(row);
            return table;
        }

        // An administrator (the schema gives the role its functions), the user of his own employee.
        private static string AddUser()
        {
            // The new id also serves as the user's name and username, which are what the sign-in
            // page's user list posts back.
            string idUser = TestDatabase.NewId();
            TestDatabase.Execute("INSERT INTO Users (idUsers, idEmployees, name, username, idRoles) VALUES (@id, @idEmployee, @id, @id, @idRoles)", new SqlParameter("@id", idUser),
                new SqlParameter("@idEmployee", TestDatabase.AddEmployee(TestDatabase.AddDepartment())), new SqlParameter("@idRoles", AdministratorRole));
            return idUser;
        }

        // A day resume of the employee (8 h expected, no fault, not late) and his punches of the day.
        private static void AddDayResume(string idEmployee, DateTime day, params string[] punches)
        {
            // Expected hours are 08:00. Effective hours are 08:00 with two or more punches and
            // 00:00 otherwise. Extra, late, fault and absence values are all zero or false.
            TestDatabase.Execute(@"INSERT INTO WorkResume (idWorkResume, idEmployee, date, expectedWorkHours, efectiveWorkHours, extraHours, lateTime, late, fault, isOnAbsences, isOnVacancies, absenceInfo) 
                VALUES (@id, @idEmployee, @date, @expected, @effective, @zero, @zero, 0, 0, 0, 0, '')", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@date", day), new SqlParameter("@expected", LogicFixture.Time("08:00")), new SqlParameter("@effective", LogicFixture.Time(punches.Length > 1 ? "08:00" : "00:00")),
                new SqlParameter("@zero", LogicFixture.Time("00:00")));
            LogicFixture.AddPunches(idEmployee, day, punches);
        }

        private static string AddSapEmployee()
        {
            string idEmployee = TestDatabase.AddEmployee(TestDatabase.AddDepartment());
            TestDatabase.Execute("UPDATE Employees SET rhEmployeeNumber = @number WHERE idEmployees = @id", new SqlParameter("@number", NewSapNumber()), new SqlParameter("@id", idEmployee));
            return idEmployee;
        }

        private static string Number(string idEmployee)
        {
            // The SAP number the vacations file must carry for this employee.
            return LogicFixture.Scalar("SELECT rhEmployeeNumber FROM Employees WHERE idEmployees = @id", new SqlParameter("@id", idEmployee));
        }

        private static void AddVacationsResume(string idEmployee, int year, double total, double older, bool olderApproved, double used)
        {
            TestDatabase.Execute("INSERT INTO VacationsResume (idVacationsResume, idEmployee, year, total, used, older, manualyClassified, olderApproved) VALUES (@id, @idEmployee, @year, @total, @used, @older, 1, @olderApproved)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@year", year), new SqlParameter("@total", total),
                new SqlParameter("@used", used), new SqlParameter("@older", older), new SqlParameter("@olderApproved", olderApproved));
        }

        // The starts of the employee's vacations.
        private static string[] VacationDays(string idEmployee)
        {
            // Only links not marked deleted count, ordered by start date so the arrays compare in
            // order.
            DataTable days = TestDatabase.Query(@"SELECT v.startDate FROM Vacations v INNER JOIN EmployeeVacations ev ON ev.idVacations = v.idVacations 
                WHERE ev.deletedAt IS NULL AND ev.idEmployees = @id ORDER BY v.startDate", new SqlParameter("@id", idEmployee));
            return days.Rows.Cast<DataRow>().Select(row => Convert.ToDateTime(row["startDate"]).ToString("yyyy-MM-dd")).ToArray();
        }

        // ---- The pages served in-process ----

        public class UploadedFile
        {
            public UploadedFile(string name, byte[] content)
            {
                Name = name;
                Content = content;
            }

            public string Name { get; private set; }

            public byte[] Content { get; private set; }
        }

        // A copy of ImportExport (markup, Web.config on the test database, bin) served by System.Web's hosting in its own application domain.
        public class Site : IDisposable
        {
            public Site()
            {
                // Walks up from the test output folder to the first ancestor that holds an
                // ImportExport folder, which is taken as the repository root.
                string repository = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(repository, "ImportExport")))
                    repository = Path.GetDirectoryName(repository.TrimEnd(Path.DirectorySeparatorChar));
                string web = Path.Combine(repository, "ImportExport");

                // A fresh folder for each fixture, so runs do not share files such as
                // Downloads/2_AltHorario.txt.
                Root = Path.Combine(Path.GetTempPath(), "timetrack-pages-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(Root, "bin"));
                Directory.CreateDirectory(Path.Combine(Root, "ImportExport"));
                // Copies the root's and the ImportExport subfolder's .aspx files, keeping their
                // relative path: "<web>\ImportExport\ConfigSAP.aspx" loses "<web>\" and lands as
                // "ImportExport\ConfigSAP.aspx".
                foreach (string file in Directory.GetFiles(web, "*.aspx").Concat(Directory.GetFiles(Path.Combine(web, "ImportExport"), "*.aspx")))
                    File.Copy(file, Path.Combine(Root, file.Substring(web.Length + 1)));
                foreach (string file in Directory.GetFiles(Path.Combine(web, "bin"), "*.dll"))
                    File.Copy(file, Path.Combine(Root, "bin", Path.GetFileName(file)));
                // The test assembly goes into bin so that the new application domain can load
                // PageHost and PageRequest.
                File.Copy(typeof(PageHost).Assembly.Location, Path.Combine(Root, "bin", Path.GetFileName(typeof(PageHost).Assembly.Location)));
                // The connection string is swapped only where Web.config contains exactly this
                // text. Otherwise Replace changes nothing.
                File.WriteAllText(Path.Combine(Root, "Web.config"), File.ReadAllText(Path.Combine(web, "Web.config"))
                    .Replace("Data Source=127.0.0.1;Initial Catalog=timetrack;User ID=timetrack;Password=timetrack", TestDatabase.ConnectionString));

                // Creates an application domain rooted at Root with virtual path "/" and returns a
                // proxy, so every Send runs inside that domain.
                Host = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", Root);
            }

            public string Root { get; private set; }

            public PageHost Host { get; private set; }

            // Signs the user in through the sign-in stand-in; the browser keeps the session.
            public Browser SignIn(string idUser)
            {
                // The first GET gives the sign-in form. The post chooses the user and the en-GB
                // language, and the answer's session cookie stays in the browser.
                var browser = new Browser(Host);
                string signIn = browser.Get("Login.aspx");
                browser.Post("Login.aspx", signIn, "ButtonSignIn", "Sign in", "ddUsers", idUser, "ddLanguage", "en-GB");
                return browser;
            }

            public void Dispose()
            {
                // Files still locked by the hosting domain leave the folder behind instead of
                // failing the test run.
                try
                {
                    Directory.Delete(Root, true);
                }
                catch (IOException)
                {
                }
            }
        }

        // Requests to the pages with the session cookie; a postback sends back the page's hidden fields with the fields given.
        public class Browser
        {
            private readonly PageHost host;
            /// <summary>
            /// Empty until the first response that sets the ASP.NET session cookie.
            /// </summary>
            private string cookie = "";

            public Browser(PageHost host)
            {
                this.host = host;
            }

            public string Get(string page)
            {
                return Send("GET", page, null, null);
            }

            // fields: name, value pairs; a value may be an UploadedFile.
            public string Post(string page, string previous, params object[] fields)
            {
                // A random boundary, so it cannot clash with the field contents.
                string boundary = "----pages" + Guid.NewGuid().ToString("N");
                var body = new MemoryStream();
                var values = new List<KeyValuePair<string, object>>();
                // Matches only hidden inputs written with type, name, id and value in that order.
                // The values are HTML-decoded because the markup encodes them.
                foreach (Match hidden in Regex.Matches(previous, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\""))
                    values.Add(new KeyValuePair<string, object>(hidden.Groups[1].Value, HttpUtility.HtmlDecode(hidden.Groups[2].Value)));
                // The fields come in name and value pairs, so their count must be even. They are
                // sent after the hidden fields.
                for (int i = 0; i < fields.Length; i += 2)
                    values.Add(new KeyValuePair<string, object>((string)fields[i], fields[i + 1]));

                foreach (KeyValuePair<string, object> value in values)
                {
                    UploadedFile file = value.Value as UploadedFile;
                    // File parts add a filename and a text/plain content type. Plain values get
                    // only their name.
                    string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + value.Key + "\"" +
                        (file != null ? "; filename=\"" + file.Name + "\"\r\nContent-Type: text/plain" : "") + "\r\n\r\n";
                    byte[] bytes = Encoding.UTF8.GetBytes(head);
                    body.Write(bytes, 0, bytes.Length);
                    // File content goes out as its raw bytes, such as the Latin-1 uploads. String
                    // values are encoded as UTF-8.
                    byte[] content = file != null ? file.Content : Encoding.UTF8.GetBytes((string)value.Value);
                    body.Write(content, 0, content.Length);
                    // CRLF ends each part before the next boundary line. The closing boundary
                    // below adds "--" after it.
                    body.Write(new byte[] { 13, 10 }, 0, 2);
                }
                byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                body.Write(end, 0, end.Length);

                return Send("POST", page, body.ToArray(), "multipart/form-data; boundary=" + boundary);
            }

            private string Send(string verb, string page, byte[] body, string contentType)
            {
                string[] answer = host.Send(verb, page, body, contentType, cookie);
                // An empty cookie means the response set no session cookie, so the earlier session
                // is kept for later requests.
                if (answer[1] != "")
                    cookie = answer[1];
                return answer[2];
            }
        }
    }

    // Runs in the site's application domain (outside the test classes, whose types need the test framework): one request through
    // HttpRuntime; answers the status, the session cookie and the page.
    public class PageHost : MarshalByRefObject
    {
        /// <summary>
        /// A null lease keeps the remote proxy alive for the life of its application domain, so it
        /// is not disconnected between tests.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Returns the status code, the session cookie (or "") and the response body, at indexes 0,
        /// 1 and 2.
        /// </summary>
        public string[] Send(string verb, string page, byte[] body, string contentType, string cookie)
        {
            var output = new StringWriter();
            var request = new PageRequest(page, output, verb, body, contentType, cookie);
            HttpRuntime.ProcessRequest(request);
            // ProcessRequest can return before the page finishes. EndOfRequest sets Done, and
            // after two minutes the output written so far is returned.
            request.Done.WaitOne(TimeSpan.FromMinutes(2));
            return new[] { request.Status.ToString(), request.SessionCookie, output.ToString() };
        }
    }

    public class PageRequest : SimpleWorkerRequest
    {
        private readonly string page;
        private readonly string verb;
        private readonly byte[] body;
        private readonly string contentType;
        private readonly string cookie;

        /// <summary>
        /// The base gets the page and an empty query string. Output goes to the writer that
        /// PageHost reads back.
        /// </summary>
        public PageRequest(string page, TextWriter output, string verb, byte[] body, string contentType, string cookie) : base(page, "", output)
        {
            this.page = page;
            this.verb = verb;
            // A GET passes no body, so an empty array keeps the length headers and preload methods
            // at zero.
            this.body = body ?? new byte[0];
            this.contentType = contentType;
            this.cookie = cookie;
        }

        public ManualResetEvent Done { get; } = new ManualResetEvent(false);

        public int Status { get; private set; }

        public string SessionCookie { get; private set; } = "";

        // The page's path: a page in a folder is not a folder with path info.
        public override string GetUriPath()
        {
            return "/" + page;
        }

        public override string GetFilePath()
        {
            return "/" + page;
        }

        public override string GetPathInfo()
        {
            return "";
        }

        public override string GetFilePathTranslated()
        {
            // The physical file under the application root of the hosting domain.
            return Path.Combine(HttpRuntime.AppDomainAppPath, page);
        }

        public override string GetHttpVerbName()
        {
            return verb;
        }

        /// <summary>
        /// Supplies the body's content type and length, the session cookie and a local host name.
        /// Other headers come from the base.
        /// </summary>
        public override string GetKnownRequestHeader(int index)
        {
            switch (index)
            {
                case HeaderContentType:
                    return contentType;
                case HeaderContentLength:
                    return body.Length.ToString();
                case HeaderCookie:
                    return cookie;
                case HeaderHost:
                    return "127.0.0.1";
            }
            return base.GetKnownRequestHeader(index);
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return body;
        }

        public override int GetPreloadedEntityBodyLength()
        {
            return body.Length;
        }

        public override int GetTotalEntityBodyLength()
        {
            return body.Length;
        }

        /// <summary>
        /// The whole body is preloaded, so ReadEntityBody never has more bytes to give.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return true;
        }

        public override int ReadEntityBody(byte[] buffer, int size)
        {
            return 0;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            // Kept so PageHost can return it.
            Status = statusCode;
            base.SendStatus(statusCode, statusDescription);
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // Session cookies can arrive as a known or an unknown header, so both paths feed
            // KeepSessionCookie.
            if (index == HeaderSetCookie)
                KeepSessionCookie(value);
            base.SendKnownResponseHeader(index, value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (string.Equals(name, "Set-Cookie", StringComparison.OrdinalIgnoreCase))
                KeepSessionCookie(value);
            base.SendUnknownResponseHeader(name, value);
        }

        private void KeepSessionCookie(string value)
        {
            // Only the session cookie is kept, without its attributes: "ASP.NET_SessionId=abc;
            // path=/; HttpOnly" becomes "ASP.NET_SessionId=abc". Other cookies are ignored.
            if (value.StartsWith("ASP.NET_SessionId="))
                SessionCookie = value.Split(';')[0];
        }

        public override void EndOfRequest()
        {
            base.EndOfRequest();
            // Set after the base completes, which releases the wait in PageHost.Send.
            Done.Set();
        }
    }
}
