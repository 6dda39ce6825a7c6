/*
 * Runs the timetrackService's scheduled services and worker checks by calling its methods by name
 * on rows each test inserts. It then checks the files written, the rows recorded in the database,
 * or both. xUnit builds a new instance for every test, so each test gets its own temporary folder,
 * created in the constructor and deleted in Dispose. NewService sets service fields by name, and
 * Setting adds in-memory parameters, before the call. AddService inserts a CloudService row with
 * its employee links and hands back that row for ExecuteServiceTask. Local HTTP servers on a free
 * port, and tables made from schema scripts in the test database, give the service other systems
 * to exchange data with.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using time.track;
using Xunit;
using static timetrack.Tests.LogicFixture;
using static timetrack.Tests.ServiceTests;

namespace timetrack.Tests
{
    // The service's exports and imports (ExecuteServiceTask's scheduled services, ExecuteTasks' checks) through the service's own methods,
    // on rows each test writes, with the stand-ins of the outside systems; then the formats of the files they write.
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Each id is written into CloudService.idCloudServiceType by AddService. ExportFiles is
        /// shared by several tests that differ only in the row's name and fields and in the service
        /// fields set through NewService.
        /// </summary>
        private const string ExportFiles = "98f5304b-b660-484f-b31b-e81493ccd8cc";
        private const string Backup = "5fca278c-2f7c-467c-bc20-094aa4d92826";
        private const string PhcTasks = "23b969b5-500c-4d36-9922-059586f2e301";
        private const string SgmTasks = "23b969b5-500c-4d36-9922-059586f2e302";
        private const string PhcCanteen = "23b969b5-500c-4d36-9922-059586f2e303";
        private const string PhcCanteenExport = "23b969b5-500c-4d36-9922-059586f2e304";
        private const string PhcEmployeesCanteen = "23b969b5-500c-4d36-9922-059586f2e305";
        private const string PhcMachines = "23b969b5-500c-4d36-9922-059586f2e307";
        private const string MovementsCsv = "23b969b5-500c-4d36-9922-059586f2e308";
        private const string TalentiaEmployees = "23b969b5-500c-4d36-9922-059586f2e309";
        private const string TalentiaMovements = "23b969b5-500c-4d36-9922-059586f2e310";

        /// <summary>
        /// Yesterday10 is 10:00 on the day before the run. Being static, it is computed once, so
        /// every test and its expected lines use the same instant.
        /// </summary>
        private static readonly DateTime Yesterday10 = DateTime.Today.AddDays(-1).AddHours(10);

        // Digits only: the InfosMULTI export replaces date tokens (dd, MM...) anywhere in its file name, folders included.
        private readonly string folder = Path.Combine(Path.GetTempPath(), "timetrack-exports-" + new Random().Next(100000000, int.MaxValue));

        /// <summary>
        /// The folder is made before any test code runs, because the exports write into it and
        /// expect it to exist.
        /// </summary>
        public ExportTests()
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The delete is recursive, so it also removes the Processed subfolders that the folder
        /// checks create.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // ---- Fixtures ----

        private static timetrackService NewService(params object[] fieldValuePairs)
        {
            // Every test gets its own service on the test database; the other two constructor
            // arguments are the same for all tests.
            var service = new timetrackService(TestDatabase.ConnectionString, false, "");
            // Arguments come as name, value pairs and the loop steps by two. Names must be
            // strings, and an odd count fails on its last name. For example, ("PrimaveraFilename",
            // "primavera.txt") sets that field to "primavera.txt".
            for (int i = 0; i < fieldValuePairs.Length; i += 2)
                Field((string)fieldValuePairs[i]).SetValue(service, fieldValuePairs[i + 1]);
            return service;
        }

        // A setting the service reads (GetParameter), as a row of its loaded parameters.
        private static void Setting(timetrackService service, string name, string value)
        {
            // The row goes into the parameters the service has already loaded, not into the
            // database, so it affects only this service instance. It must be added after
            // NewService and before the method is called.
            DataTable parameters = service.Logic.Parameters.AllAuxTab.Parameters;
            DataRow row = parameters.NewRow();
            row["name"] = name;
            row["value"] = value;
            parameters.Rows.Add(row);
        }

        // A scheduled service of the type for the employees given, read back as the service reads it (inactive: a tick of another test leaves it).
        private static DataRow AddService(string type, string name, string[] employees, int daysBack = 1, string apiUrl = "", string login = "", string password = "",
            string companyCode = "", bool onlyFromLastExport = false, string fileName = "")
        {
            string id = TestDatabase.NewId();
            // active is 0 and allEmployees is 0, so the service acts only on the employees linked
            // below. numberDaysBack sets how many days back the export looks.
            TestDatabase.Execute(@"INSERT INTO CloudService (idCloudService, idCloudServiceType, name, active, numberDaysBack, allEmployees, apiUrl, sqlLogin, sqlPass, companyCode, onlyFromLastExport, fileName, time)
                VALUES (@id, @type, @name, 0, @daysBack, 0, @apiUrl, @login, @password, @companyCode, @onlyFromLastExport, @fileName, '08:00')", new SqlParameter("@id", id),
                new SqlParameter("@type", type), new SqlParameter("@name", name), new SqlParameter("@daysBack", daysBack), new SqlParameter("@apiUrl", apiUrl),
                new SqlParameter("@login", login), new SqlParameter("@password", password), new SqlParameter("@companyCode", companyCode),
                new SqlParameter("@onlyFromLastExport", onlyFromLastExport), new SqlParameter("@fileName", fileName));
            foreach (string idEmployee in employees)
                TestDatabase.Execute("INSERT INTO CloudServiceEmployees (idCloudServiceEmployees, idCloudService, idEmployees) VALUES (@id, @idService, @idEmployee)",
                    new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idService", id), new SqlParameter("@idEmployee", idEmployee));
            // The row is read back with SELECT *, so it carries every column with its database
            // defaults, in the shape the service reads.
            return TestDatabase.Query("SELECT * FROM CloudService WHERE idCloudService = @id", new SqlParameter("@id", id)).Rows[0];
        }

        private static string AddDevice(string code, int number)
        {
            string idDevice = TestDatabase.NewId();
            // The name reuses the id to stay unique. The exports read code and number: Renova pads
            // the code to four digits (code "7" becomes "0007"), and InfosMULTI takes the first
            // character of the number.
            TestDatabase.Execute("INSERT INTO Devices (idDevices, name, code, number, isTimeDevice, enable) VALUES (@id, @id, @code, @number, 1, 0)",
                new SqlParameter("@id", idDevice), new SqlParameter("@code", code), new SqlParameter("@number", number));
            return idDevice;
        }

        private static void AddMoviment(string idEmployee, DateTime date, string type, string idDevice, DateTime createdAt)
        {
            // Each movement is approved and a time movement. createdAt is set apart from date
            // because the onlyFromLastExport case selects by creation time rather than by the
            // movement's date.
            TestDatabase.Execute(@"INSERT INTO Moviments (idMoviments, idEmployee, date, movimentType, device, approved, isTimeMoviment, createdAt)
                VALUES (@id, @idEmployee, @date, @type, @device, 1, 1, @createdAt)", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@date", date), new SqlParameter("@type", type), new SqlParameter("@device", idDevice), new SqlParameter("@createdAt", createdAt));
        }

        private static string AddEmployeeNumbered(int number)
        {
            string idEmployee = AddEmployee();
            // AddEmployee leaves the number unset for these tests, so it is overwritten here for
            // the exports that print it, such as 42 becoming "00042" in an InfosMULTI line.
            Set("Employees", idEmployee, "number", number);
            return idEmployee;
        }

        private static string NumberOf(string idEmployee)
        {
            // The number comes back as text, ready to be joined into the expected lines.
            return Scalar("SELECT number FROM Employees WHERE idEmployees = @id", new SqlParameter("@id", idEmployee));
        }

        // The tables of an outside database's stand-in, made in the test database (a table already there stays).
        private static void LoadStandIn(string schema)
        {
            // The path climbs five folders from the test binaries to the repository's stubs
            // folder.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", schema);
            // Batches are split at lines starting with GO, and only those holding a CREATE TABLE
            // run, so other statements in the script are skipped.
            foreach (string batch in File.ReadAllText(path).Split(new[] { "\nGO" }, StringSplitOptions.RemoveEmptyEntries).Where(b => b.Contains("CREATE TABLE")))
            {
                // The table name is the text between "CREATE TABLE [" and the next "]",
                // lowercased; for example "CREATE TABLE [u_tasks]" gives u_tasks. A table is
                // created only when information_schema shows it missing, so many tests can call
                // this on one database.
                if (TestDatabase.Query("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = @name",
                    new SqlParameter("@name", batch.Split(new[] { "CREATE TABLE [" }, StringSplitOptions.None)[1].Split(']')[0].ToLowerInvariant())).Rows[0][0].ToString() == "0")
                    TestDatabase.Execute(batch);
            }
        }

        // PHC's stand-in is reached with the service row's apiUrl (the test database) and login.
        private static DataRow AddPhcService(string type)
        {
            LoadStandIn(Path.Combine("Phc", "schema.sql"));
            // The login and password are taken out of the connection string and stored in their
            // own columns, so apiUrl holds only the rest and the service must put the three back
            // together.
            var connection = new SqlConnectionStringBuilder(TestDatabase.ConnectionString);
            string login = connection.UserID, password = connection.Password;
            connection.Remove("User ID");
            connection.Remove("Password");
            return AddService(type, "PHC " + type, new string[0], apiUrl: connection.ConnectionString, login: login, password: password);
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port, which is read back after the
            // listener stops and then used for a local HTTP server.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // ---- Scheduled services ----

        [Fact]
        public void PrimaveraExportWritesTheExtraHoursAndVacationDaysOfTheWindow()
        {
            string idEmployee = AddEmployee();
            // The random employee number keeps this test's lines apart from any other rows in the
            // export.
            string rh = "RH" + new Random().Next(100000, 999999);
            Set("Employees", idEmployee, "rhEmployeeNumber", rh);
            // 2.5 hours of NightExtraHours yesterday should appear as one H line with quantity
            // 2.50.
            TestDatabase.Execute("INSERT INTO ExtraHours (idExtraHours, idEmployees, date, quantity, idTypeExtraHours) VALUES (@id, @idEmployee, @date, 2.5, @idType)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Yesterday10), new SqlParameter("@idType", NightExtraHours));
            // A one-day vacation on a working day of the window, in the employee's schedule of 8 hours.
            DateTime weekday = Enumerable.Range(1, 3).Select(n => DateTime.Today.AddDays(-n)).First(day => day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday);
            string onVacation = AddScheduledEmployee(AddSchedule(), weekday);
            // The V suffix gives the employee on vacation a distinct number, so each expected line
            // names its own employee.
            Set("Employees", onVacation, "rhEmployeeNumber", rh + "V");
            AddVacationDay(onVacation, weekday);
            var service = NewService("PrimaveraFolderLocation", folder, "PrimaveraFilename", "primavera.txt");

            // With numberDaysBack 3, the window reaches both yesterday's extra hours and the
            // picked weekday.
            Call(service, "ExecuteServiceTask", AddService(ExportFiles, "Primavera export", new[] { idEmployee, onVacation }, daysBack: 3));

            // Lines are sorted before comparison because the order of the file is not under test;
            // the F line of the vacation sorts before the H line of the extra hours.
            Assert.Equal(new[] { "F;" + rh + "V;" + weekday.ToString("dd-MM-yyyy") + ";F50;8;1;1;0;0;0", "H;" + rh + ";" + Yesterday10.ToString("dd-MM-yyyy") + ";N;2.50;1;0;0;0;0" },
                File.ReadAllLines(Path.Combine(folder, "primavera.txt")).OrderBy(line => line));
        }

        [Fact]
        public void InfosExportThroughTheNetworkLoginWritesTheFileAndRecordsTheRun()
        {
            string idEmployee = AddEmployeeNumbered(42);
            // The device number 3 becomes the character 'C' ('3' shifted by 16) at the start of
            // the line, and the movement was created five minutes ago.
            AddMoviment(idEmployee, Yesterday10, Entry, AddDevice("1", 3), DateTime.Now.AddMinutes(-5));
            var service = NewService("NeedNetworkCredentials", true);
            // The date tokens in the file name are replaced with today's date, and company code
            // "7" is padded to "07" in the line.
            DataRow row = AddService(ExportFiles, "InfosMULTI " + Guid.NewGuid(), new[] { idEmployee }, companyCode: "7", fileName: folder + "\\infos_yyyyMMdd.txt");

            Call(service, "ExecuteServiceTask", row);

            string file = Path.Combine(folder, "infos_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // The expected line is "@C0B11", then yesterday at 10:00 as yyMMddHHmm, the zero
            // fields, "07" and the number 42 padded to "00042".
            Assert.Equal(new[] { "@C0B11" + Yesterday10.ToString("yyMMddHHmm") + "0000000" + "07" + "00042" }, File.ReadAllLines(file));
            // One CloudServiceTask row for this service shows that the run was recorded once it
            // had written the file.
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM CloudServiceTask WHERE idCloudService = @id", new SqlParameter("@id", row["idCloudService"])));
        }

        [Fact]
        public void InfosExportOfANetworkShareTheServiceCantReachWritesNothing()
        {
            string idEmployee = AddEmployeeNumbered(42);
            AddMoviment(idEmployee, Yesterday10, Entry, AddDevice("1", 3), DateTime.Now.AddMinutes(-5));
            var service = NewService("NeedNetworkCredentials", true);
            // The share path cannot be reached from the test machine, so the export cannot write
            // its file.
            DataRow row = AddService(ExportFiles, "InfosMULTI " + Guid.NewGuid(), new[] { idEmployee }, fileName: @"\\fileserver\share\infos.txt");

            Call(service, "ExecuteServiceTask", row);

            // No CloudServiceTask row means a run that fails to write is not recorded as an
            // export.
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM CloudServiceTask WHERE idCloudService = @id", new SqlParameter("@id", row["idCloudService"])));
        }

        [Fact]
        public void InfosExportFromTheLastExportTakesTheMovementsCreatedBetweenTheLastTwoRuns()
        {
            string idEmployee = AddEmployeeNumbered(42);
            string idDevice = AddDevice("1", 3);
            DataRow row = AddService(ExportFiles, "InfosMULTI " + Guid.NewGuid(), new[] { idEmployee }, daysBack: 5, onlyFromLastExport: true, fileName: folder + "\\infos.txt");
            // Two successful runs recorded two hours ago and one hour ago set the window that
            // onlyFromLastExport uses.
            foreach (int hoursAgo in new[] { 2, 1 })
                TestDatabase.Execute("INSERT INTO CloudServiceTask (idCloudServiceTask, idCloudService, success, createdAt) VALUES (@id, @idService, 1, @createdAt)",
                    new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idService", row["idCloudService"]), new SqlParameter("@createdAt", DateTime.Now.AddHours(-hoursAgo)));
            // The three movements were created 3 hours, 90 minutes and 30 minutes ago. Only the
            // one created 90 minutes ago falls between the two runs, so only yesterday's 18:00
            // exit is expected.
            AddMoviment(idEmployee, Yesterday10, Entry, idDevice, DateTime.Now.AddHours(-3));
            AddMoviment(idEmployee, Yesterday10.AddHours(8), Exit, idDevice, DateTime.Now.AddMinutes(-90));
            AddMoviment(idEmployee, DateTime.Today, Entry, idDevice, DateTime.Now.AddMinutes(-30));

            Call(NewService(), "ExecuteServiceTask", row);

            // Substring(6, 10) skips "@", the device character, "0", "B", the kind digit and "1",
            // leaving the yyMMddHHmm field of each line.
            Assert.Equal(new[] { Yesterday10.AddHours(8).ToString("yyMMddHHmm") }, File.ReadAllLines(Path.Combine(folder, "infos.txt")).Select(l => l.Substring(6, 10)));
        }

        [Fact]
        public void BackupWritesADumpOfTheDatabaseToTheBackupFolder()
        {
            string idEmployee = AddEmployee();
            var service = NewService();
            // BackupFolder is read from the service's parameters, so the dump lands in the test's
            // folder.
            Setting(service, "BackupFolder", folder);

            Call(service, "ExecuteServiceTask", AddService(Backup, "Backup", new string[0]));

            // Single() requires exactly one file matching timetrack_*.bak. Finding CREATE TABLE
            // and the new employee's id in it shows that the dump holds both the schema and the
            // data.
            string dump = File.ReadAllText(Directory.GetFiles(folder, "timetrack_*.bak").Single());
            Assert.Contains("CREATE TABLE", dump);
            Assert.Contains(idEmployee, dump);
        }

        [Fact]
        public void MovementsCsvExportWritesTheEmployeesMovementsOfThePeriod()
        {
            // The large random number keeps this employee's line distinct in a shared database.
            string idEmployee = AddEmployeeNumbered(new Random().Next(100000, int.MaxValue));
            AddMoviment(idEmployee, Yesterday10, Entry, AddDevice("1", 1), DateTime.Now);
            // The second movement falls six days back, outside the two-day window, so only
            // yesterday's movement should be written.
            AddMoviment(idEmployee, Yesterday10.AddDays(-5), Entry, AddDevice("1", 1), DateTime.Now);
            string file = Path.Combine(folder, "movements.csv");

            Call(NewService(), "ExecuteServiceTask", AddService(MovementsCsv, "CSV", new[] { idEmployee }, daysBack: 2, fileName: file));

            // Each line is number;name;date;time, and the name AddEmployee gives is "employee "
            // plus the id.
            Assert.Equal(new[] { NumberOf(idEmployee) + ";employee " + idEmployee + ";" + Yesterday10.ToString("yyyy-MM-dd") + ";10:00:00" }, File.ReadAllLines(file));
        }

        [Fact]
        public void TalentiaImportAddsTheEmployeesItServes()
        {
            string rh = "T" + new Random().Next(100000, 999999);
            // The local server serves this JSON from the folder as the employee list that the
            // service imports.
            File.WriteAllText(Path.Combine(folder, "employees.json"), "[{\"number\":\"" + rh + "\",\"name\":\"Ana Talentia\",\"email\":\"ana@example.com\"}]");
            string url = "http://127.0.0.1:" + FreePort() + "/";
            // The server checks the login "api"/"secret" and is disposed before the assertion, so
            // the import must finish inside the using block.
            using (var talentia = new Talentia.TalentiaServer(url, folder, "api", "secret"))
            {
                talentia.Start();
                Call(NewService(), "ExecuteServiceTask", AddService(TalentiaEmployees, "Talentia", new string[0], apiUrl: url, login: "api", password: "secret"));
            }

            Assert.Equal("Ana Talentia", Scalar("SELECT name FROM Employees WHERE rhEmployeeNumber = @rh", new SqlParameter("@rh", rh)));
        }

        [Fact]
        public void TalentiaExportSendsTheEmployeesMovementsAndAWrongLoginIsRefused()
        {
            string idEmployee = AddEmployee();
            AddMoviment(idEmployee, Yesterday10, Entry, AddDevice("1", 1), DateTime.Now);
            string url = "http://127.0.0.1:" + FreePort() + "/";
            using (var talentia = new Talentia.TalentiaServer(url, folder, "api", "secret"))
            {
                talentia.Start();
                // With the wrong password the server refuses the export, so no movements_*.json
                // appears in the folder.
                Call(NewService(), "ExecuteServiceTask", AddService(TalentiaMovements, "Talentia", new[] { idEmployee }, apiUrl: url, login: "api", password: "wrong"));
                Assert.Empty(Directory.GetFiles(folder, "movements_*.json"));

                // A second service with the right password sends the same movement; the server
                // keeps what it receives as a movements_*.json file.
                Call(NewService(), "ExecuteServiceTask", AddService(TalentiaMovements, "Talentia", new[] { idEmployee }, apiUrl: url, login: "api", password: "secret"));
            }

            // The file holds a JSON array with the employee number and the movement time in ISO
            // form without an offset.
            Assert.Equal("[{\"number\":\"" + NumberOf(idEmployee) + "\",\"date\":\"" + Yesterday10.ToString("yyyy-MM-ddTHH:mm:ss") + "\"}]",
                File.ReadAllText(Directory.GetFiles(folder, "movements_*.json").Single()));
        }

        [Fact]
        public void PhcTasksImportAddsTheTasks()
        {
            DataRow row = AddPhcService(PhcTasks);
            string code = "T" + new Random().Next(100000, 999999);
            // u_tasks is read from the test database through the row's apiUrl and login; the
            // random code identifies the task after the import.
            TestDatabase.Execute("INSERT INTO u_tasks (code, name) VALUES (@code, 'Assembly')", new SqlParameter("@code", code));

            Call(NewService(), "ExecuteServiceTask", row);

            // The imported task must land in TaskManagement as a row that is not deleted, with the
            // name from u_tasks.
            Assert.Equal("Assembly", Scalar("SELECT name FROM TaskManagement WHERE deletedAt IS NULL AND code = @code", new SqlParameter("@code", code)));
        }

        [Fact]
        public void PhcMachinesImportAddsTheMachines()
        {
            DataRow row = AddPhcService(PhcMachines);
            string code = "M" + new Random().Next(100000, 999999);
            TestDatabase.Execute("INSERT INTO u_machines (code, name) VALUES (@code, 'Press')", new SqlParameter("@code", code));

            Call(NewService(), "ExecuteServiceTask", row);

            Assert.Equal("Press", Scalar("SELECT name FROM Machines WHERE deletedAt IS NULL AND code = @code", new SqlParameter("@code", code)));
        }

        [Fact]
        public void PhcEmployeesCanteenImportSetsWhoMayUseTheCanteen()
        {
            DataRow row = AddPhcService(PhcEmployeesCanteen);
            string idEmployee = AddEmployee();
            // lunchAllowed 1 and lunchEntryAllowed 0 are set apart, so a swapped or merged mapping
            // would fail one of the two assertions.
            TestDatabase.Execute("INSERT INTO u_canteenemployees (number, lunchAllowed, lunchEntryAllowed) VALUES (@number, 1, 0)", new SqlParameter("@number", NumberOf(idEmployee)));

            Call(NewService(), "ExecuteServiceTask", row);

            // Scalar returns the bit column as text, hence "True" and "False".
            Assert.Equal("True", Scalar("SELECT lunchAllowed FROM Employees WHERE idEmployees = @id", new SqlParameter("@id", idEmployee)));
            Assert.Equal("False", Scalar("SELECT lunchEntryAllowed FROM Employees WHERE idEmployees = @id", new SqlParameter("@id", idEmployee)));
        }

        [Fact]
        public void PhcCanteenImportSetsThePaymentDate()
        {
            DataRow row = AddPhcService(PhcCanteen);
            string idEmployee = AddEmployee();
            // A payment date far in the future cannot be confused with a date the employee already
            // had.
            TestDatabase.Execute("INSERT INTO u_canteenpayments (number, paymentDate) VALUES (@number, @date)", new SqlParameter("@number", NumberOf(idEmployee)),
                new SqlParameter("@date", new DateTime(2030, 1, 31)));

            Call(NewService(), "ExecuteServiceTask", row);

            Assert.Equal(new DateTime(2030, 1, 31), Convert.ToDateTime(Scalar("SELECT paymentDate FROM Employees WHERE idEmployees = @id", new SqlParameter("@id", idEmployee))));
        }

        [Fact]
        public void PhcCanteenExportSendsTheMealsOnce()
        {
            DataRow row = AddPhcService(PhcCanteenExport);
            string idEmployee = AddEmployee();
            // The meal is inserted with exported = 0, so the first run sends it.
            TestDatabase.Execute("INSERT INTO CanteenMoviments (idCanteenMoviments, idEmployees, date, exported) VALUES (@id, @idEmployee, @date, 0)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Yesterday10.AddHours(2)));

            Call(NewService(), "ExecuteServiceTask", row);
            // The second run on the same row must not send the meal again.
            Call(NewService(), "ExecuteServiceTask", row);

            DataTable meals = TestDatabase.Query("SELECT date FROM u_canteenmeals WHERE number = @number", new SqlParameter("@number", NumberOf(idEmployee)));
            // Exactly one row, at yesterday's 12:00, in u_canteenmeals shows that the meal was
            // sent once.
            Assert.Equal(new[] { Yesterday10.AddHours(2) }, meals.Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r["date"])));
        }

        [Fact]
        public void SgmExportWritesTheTaskPeriodsThatEnded()
        {
            string idEmployee = AddEmployee();
            string code = "S" + new Random().Next(100000, 999999);
            string idTask = TestDatabase.NewId();
            TestDatabase.Execute("INSERT INTO TaskManagement (idTaskManagement, code, name) VALUES (@id, @code, 'Paint')", new SqlParameter("@id", idTask), new SqlParameter("@code", code));
            // The period has both a start and an end (10:00 to 12:00 yesterday); a period with an
            // end is what the test expects to be written.
            TestDatabase.Execute(@"INSERT INTO TaskManagementEmployeesOrMachinesMovements (idTaskManagementEmployeesOrMachinesMovements, idEmployees, idTaskManagement, startDate, endDate)
                VALUES (@id, @idEmployee, @idTask, @start, @end)", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@idTask", idTask), new SqlParameter("@start", Yesterday10), new SqlParameter("@end", Yesterday10.AddHours(2)));
            string file = Path.Combine(folder, "sgm.csv");

            Call(NewService(), "ExecuteServiceTask", AddService(SgmTasks, "SGM", new string[0], fileName: file));

            // The line is code;number;start;end with yyyy-MM-dd HH:mm:ss times.
            Assert.Contains(code + ";" + NumberOf(idEmployee) + ";" + Yesterday10.ToString("yyyy-MM-dd HH:mm:ss") + ";" + Yesterday10.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss"),
                File.ReadAllLines(file));
        }

        // ---- Worker checks ----

        [Fact]
        public void SgmCheckWritesYesterdaysTaskPeriodsOnceADay()
        {
            var service = NewService();
            Setting(service, "SgmFolder", folder);
            // The file name carries yesterday's date as yyyyMMdd.
            string file = Path.Combine(folder, "Tasks_" + DateTime.Today.AddDays(-1).ToString("yyyyMMdd") + ".csv");

            Call(service, "CheckExportTaksSGM");
            Assert.True(File.Exists(file));
            File.Delete(file);
            // The second call runs on the same service instance after the file was deleted; the
            // file staying absent shows the check writes only once a day.
            Call(service, "CheckExportTaksSGM");

            Assert.False(File.Exists(file));
        }

        [Fact]
        public void SapFolderCheckImportsTheDroppedFilesAndPutsThemAside()
        {
            string code = new Random().Next(10000000, 99999999).ToString();
            // The record is fixed width: an eight-digit code, then the name padded to 40
            // characters, ending in CRLF.
            File.WriteAllText(Path.Combine(folder, "Departments_1.txt"), code + "Production".PadRight(40) + "\r\n");
            var service = NewService();
            Setting(service, "SAPFolder", folder);

            Call(service, "CheckFolderSAP");

            Assert.Equal("Production", Scalar("SELECT name FROM Department WHERE deletedAt IS NULL AND code = @code", new SqlParameter("@code", code)));
            // After the import the file is found under Processed and no longer in the dropped
            // folder.
            Assert.True(File.Exists(Path.Combine(folder, "Processed", "Departments_1.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "Departments_1.txt")));
        }

        [Fact]
        public void RensanexCheckImportsTheEmployeesOfTheExcelFile()
        {
            string rh = "R" + new Random().Next(100000, 999999);
            // The sheet has a header row (number, name, email) and one employee below it.
            using (var workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.Worksheets.Add("Employees");
                sheet.Cell(1, 1).Value = "number";
                sheet.Cell(1, 2).Value = "name";
                sheet.Cell(1, 3).Value = "email";
                sheet.Cell(2, 1).Value = rh;
                sheet.Cell(2, 2).Value = "Rui Rensanex";
                sheet.Cell(2, 3).Value = "rui@example.com";
                workbook.SaveAs(Path.Combine(folder, "employees.xlsx"));
            }
            var service = NewService();
            Setting(service, "RensanexFolder", folder);

            Call(service, "CheckRensanexExcel");

            Assert.Equal("Rui Rensanex", Scalar("SELECT name FROM Employees WHERE rhEmployeeNumber = @rh", new SqlParameter("@rh", rh)));
            // Only the copy under Processed is checked here; whether the original is removed from
            // the folder is not asserted.
            Assert.True(File.Exists(Path.Combine(folder, "Processed", "employees.xlsx")));
        }

        [Fact]
        public void SapWebServiceCheckImportsItsEmployees()
        {
            string rh = "W" + new Random().Next(100000, 999999);
            // The local server serves this JSON as the employee list; SapWSUrl points the check at
            // it.
            File.WriteAllText(Path.Combine(folder, "employees.json"), "[{\"number\":\"" + rh + "\",\"name\":\"Sara Sap\",\"email\":\"sara@example.com\"}]");
            string url = "http://127.0.0.1:" + FreePort() + "/";
            var service = NewService();
            Setting(service, "SapWSUrl", url);
            using (var sap = new SapWebService.SapWebServiceServer(url, folder))
            {
                sap.Start();
                Call(service, "CheckSapWS");
            }

            Assert.Equal("Sara Sap", Scalar("SELECT name FROM Employees WHERE rhEmployeeNumber = @rh", new SqlParameter("@rh", rh)));
        }

        [Fact]
        public void EticadataCheckImportsItsEmployees()
        {
            // LoadStandIn makes the Funcionarios table in the test database, which the setting
            // below points the check at.
            LoadStandIn(Path.Combine("Eticadata", "schema.sql"));
            string rh = "E" + new Random().Next(100000, 999999);
            TestDatabase.Execute("INSERT INTO Funcionarios (Codigo, Nome, Email) VALUES (@rh, 'Eva Eticadata', 'eva@example.com')", new SqlParameter("@rh", rh));
            var service = NewService();
            Setting(service, "EticadataConnectionString", TestDatabase.ConnectionString);

            Call(service, "CheckImportEticadata");

            Assert.Equal("Eva Eticadata", Scalar("SELECT name FROM Employees WHERE rhEmployeeNumber = @rh", new SqlParameter("@rh", rh)));
        }

        // ---- File formats ----

        // Renova: device code (4) + card (12, byte order reversed when converted) + E/S + yyMMdd + HHmmss.
        [Theory]
        [InlineData("305419896", true, "002018915346")]   // 0x12345678 -> 0x78563412
        [InlineData("291", true, "000000008961")]         // 0x123: odd length, its last pair gets a leading zero -> 0x2301
        [InlineData("305419896", false, "000305419896")]
        [InlineData(null, true, "000000000000")]          // no card
        public void RenovaLineCarriesTheCardInTwelveDigits(string card, bool convertCard, string expectedCard)
        {
            string idEmployee = AddEmployee();
            // With a null card no RfidCards row is linked, which gives the all-zero card case.
            if (card != null)
            {
                string idCard = TestDatabase.NewId();
                TestDatabase.Execute("INSERT INTO RfidCards (idRfidCards, number) VALUES (@id, @number)", new SqlParameter("@id", idCard), new SqlParameter("@number", card));
                TestDatabase.Execute("INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, idRfidCards, createdAt) VALUES (@id, @idEmployee, @idCard, @now)",
                    new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idCard", idCard), new SqlParameter("@now", DateTime.Now));
            }
            // Device code "7" becomes "0007", and an Exit gives "S".
            AddMoviment(idEmployee, Yesterday10, Exit, AddDevice("7", 1), DateTime.Now);
            // ConvertCardRenova decides whether the card's byte order is reversed, as in the
            // inline cases above.
            var service = NewService("FolderRenovaExport", folder, "NameFileRenova", "renova.txt", "ConvertCardRenova", convertCard);

            Call(service, "ExecuteServiceTask", AddService(ExportFiles, "Renova export", new[] { idEmployee }));

            // The time part is always "100000" because the movement is at 10:00:00 yesterday.
            Assert.Equal(new[] { "0007" + expectedCard + "S" + Yesterday10.ToString("yyMMdd") + "100000" }, File.ReadAllLines(Path.Combine(folder, "renova.txt")));
        }

        // InfosMULTI: "@" + device number's first character shifted by 16 + "0" + B1 (entry kinds) or B2 + "1" + yyMMddHHmm + "0" + "000000"
        // + company code cut or padded to 2 + employee number padded to 5 (not cut).
        [Theory]
        [InlineData(0, Entry, "7", 42, "@@0B11{0}000000007" + "00042")]
        [InlineData(12, Exit, "123", 1234567, "@A0B21{0}0000000121234567")]
        [InlineData(9, "efbee471-0088-4938-b963-2d3ef7b63a55", "", 5, "@I0B11{0}000000000" + "00005")]
        public void InfosLineIsFixedWidth(int deviceNumber, string movimentType, string companyCode, int number, string expected)
        {
            // For example, 1234567 has more than five digits, is kept whole and makes the line
            // longer.
            string idEmployee = AddEmployeeNumbered(number);
            // Device numbers 0, 12 and 9 give '@', 'A' and 'I', the first character shifted by 16.
            // A type that is neither Entry nor Exit still gives B1.
            AddMoviment(idEmployee, Yesterday10, movimentType, AddDevice("1", deviceNumber), DateTime.Now.AddMinutes(-5));
            var service = NewService("InfosMULTIFolderLocation", folder);

            // Company code "123" is cut to "12", and an empty one becomes "00". The bare file name
            // is joined to InfosMULTIFolderLocation.
            Call(service, "ExecuteServiceTask", AddService(ExportFiles, "InfosMULTI " + Guid.NewGuid(), new[] { idEmployee }, companyCode: companyCode, fileName: "infos.txt"));

            Assert.Equal(new[] { string.Format(expected, Yesterday10.ToString("yyMMddHHmm")) }, File.ReadAllLines(Path.Combine(folder, "infos.txt")));
        }
    }
}
