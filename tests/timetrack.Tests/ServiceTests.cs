/*
 * Runs the service's scheduled jobs against the test database and checks the rows they write and
 * the clocks in the Devices folder next to the test binaries, where an address names a .txt file
 * of punches and a .log file of what was done. Tests build rows through TestDatabase and
 * LogicFixture, create a timetrackService inside WithService so the named Parameters rows exist
 * only for that run, then either call the tick (ProcessService) or reach a private job by name
 * through Call. Tick tests first plant a live worker through reflection, then poll the
 * CloudService row and the shared RunningServices list until each started service thread has
 * finished.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using time.track;
using Xunit;
using static timetrack.Tests.LogicFixture;

namespace timetrack.Tests
{
    // The service's jobs as its tick runs them (ProcessService, ExecuteServiceTask, the worker checks), on MariaDB and the clock stand-in:
    // a clock is a file of punches named by its address in the Devices folder beside the tests, with a log of what was done to it.
    public class ServiceTests
    {
        /// <summary>
        /// Ids written into Devices.type (ZkClock) or CloudService.idCloudServiceType (the rest);
        /// each test's assertions show what a service of that type is expected to do.
        /// </summary>
        private const string ZkClock = "d43e88a2-0717-401e-a640-96aa4d337ab8";
        private const string ImportMovements = "6873f7f2-e8c2-4629-8b64-caa930dbdcb8";
        private const string RecalcData = "7d01f826-bdfd-41da-b566-d086514c4c6c";
        private const string ReplayMovements = "88f5304b-b660-484f-b31b-e81493ccd8cd";
        private const string SyncDevicesTime = "f596eae8-9ebd-40fe-b2e3-6cb2762b0a9a";
        private const string SendTasksToDevices = "23b969b5-500c-4d36-9922-059586f2e2fd";
        private const string DeleteDeviceMovements = "23b969b5-500c-4d36-9922-059586f2e306";
        private const string NoOperation = "23b969b5-500c-4d36-9922-059586f2e2fe";

        /// <summary>
        /// Every clock helper resolves this same folder under the test output directory.
        /// </summary>
        private static readonly string ClockFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices");
        /// <summary>
        /// One instance shared by every helper that draws clock addresses and task codes.
        /// </summary>
        private static readonly Random random = new Random();

        // The service of the test database; the Parameters rows stay while action runs (the jobs read them again).
        private static void WithService(Action<timetrackService> action, params string[] nameValuePairs)
        {
            // Pairs are name, value as in "CloseDays", "True"; the finally removes the rows even
            // when an assertion inside action throws, so no setting leaks into the next test.
            string[] ids = AddParameters(nameValuePairs);
            try
            {
                action(new timetrackService(TestDatabase.ConnectionString, false, ""));
            }
            finally
            {
                RemoveParameters(ids);
            }
        }

        internal static object Call(timetrackService service, string method, params object[] args)
        {
            // Reaches private instance methods by name; a misspelt name makes GetMethod return
            // null and the call throw NullReferenceException, and an exception inside the job
            // comes back wrapped in TargetInvocationException.
            return typeof(timetrackService).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(service, args);
        }

        internal static FieldInfo Field(string name)
        {
            // Gives null for an unknown name, so GetValue or SetValue on it throws; used to read
            // RunningServices and to plant the worker fields.
            return typeof(timetrackService).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        // A worker that has just started: the tick then starts no other (the worker's checks are not part of these tests).
        private static void WorkerRunning(timetrackService service)
        {
            // An unsignalled shutdown event with a start time of now is the worker state the tick
            // is expected to leave alone.
            Field("m_shutdownEvent").SetValue(service, new ManualResetEvent(false));
            Field("threadStarted").SetValue(service, DateTime.Now);
        }

        // A clock at a fresh address; reachable when its file of punches is made.
        private static string AddClock(out string address, bool reachable = true, bool deleteMovimentsAfterImport = false)
        {
            string idDevice = TestDatabase.NewId();
            // A random loopback address whose parts run from 1 to 254, since Next's upper bound is
            // exclusive; it also names the clock's files.
            address = "127." + random.Next(1, 255) + "." + random.Next(1, 255) + "." + random.Next(1, 255);
            // The device is enabled and a time device, not an access device; the import test sets
            // deleteMovimentsAfterImport and expects the clock file emptied.
            TestDatabase.Execute(@"INSERT INTO Devices (idDevices, number, name, type, ipAddress, enable, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport)
                VALUES (@id, 1, @id, @type, @address, 1, 1, 0, @delete)", new SqlParameter("@id", idDevice), new SqlParameter("@type", ZkClock),
                new SqlParameter("@address", address), new SqlParameter("@delete", deleteMovimentsAfterImport));
            Directory.CreateDirectory(ClockFolder);
            // An unreachable clock has no .txt file at all.
            if (reachable)
                File.WriteAllText(ClockFile(address), "");
            return idDevice;
        }

        private static string ClockFile(string address)
        {
            return Path.Combine(ClockFolder, address + ".txt");
        }

        private static string ClockLog(string address)
        {
            string log = Path.Combine(ClockFolder, address + ".log");
            // A missing log reads as empty text, which lets tests assert that an untouched clock
            // got nothing.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        private static string Punch(string idEmployee, DateTime day, string hhmm)
        {
            // The line carries the employee's number read from Employees, not the id; Rows[0]
            // throws when the employee row does not exist.
            object number = TestDatabase.Query("SELECT number FROM Employees WHERE idEmployees = @id", new SqlParameter("@id", idEmployee)).Rows[0]["number"];
            // day.Date drops any time part before the HH:mm is added, so number 123456 and "08:55"
            // give "123456,<day> 08:55:00".
            return number + "," + day.Date.Add(TimeSpan.Parse(hhmm)).ToString("yyyy-MM-dd HH:mm:ss");
        }

        // A scheduled service of the type for the given employees (all when none), due at nextRun (active only when it has one).
        private static string AddService(string type, DateTime? nextRun, int numberDaysBack = 1, params string[] idEmployees)
        {
            string idService = TestDatabase.NewId();
            // Every service repeats on all seven days at 06:00 from today; active follows nextRun,
            // and tests that pass null run the job through ExecuteServiceTask instead of the tick.
            TestDatabase.Execute(@"INSERT INTO CloudService (idCloudService, idCloudServiceType, name, active, repeat, date, daysToRepeat, time, repeatTime, nextRun, numberDaysBack, allEmployees)
                VALUES (@id, @type, @id, @active, 1, @date, '1234567', '06:00', 0, @nextRun, @numberDaysBack, @allEmployees)", new SqlParameter("@id", idService),
                new SqlParameter("@type", type), new SqlParameter("@active", nextRun.HasValue), new SqlParameter("@date", DateTime.Today),
                new SqlParameter("@nextRun", (object)nextRun ?? DBNull.Value), new SqlParameter("@numberDaysBack", numberDaysBack), new SqlParameter("@allEmployees", idEmployees.Length == 0));
            // Employee links are written only when ids are given, matching allEmployees being
            // false.
            foreach (string idEmployee in idEmployees)
                TestDatabase.Execute("INSERT INTO CloudServiceEmployees (idCloudServiceEmployees, idCloudService, idEmployees) VALUES (@id, @idService, @idEmployee)",
                    new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idService", idService), new SqlParameter("@idEmployee", idEmployee));
            return idService;
        }

        private static DataRow Service(string idService)
        {
            // The whole row is what ExecuteServiceTask receives; Rows[0] throws when the id is
            // unknown.
            return TestDatabase.Query("SELECT * FROM CloudService WHERE idCloudService = @id", new SqlParameter("@id", idService)).Rows[0];
        }

        // Waits for the service's own thread to end: its next run saved and its id out of RunningServices.
        private static DataRow WaitForRun(timetrackService service, string idService)
        {
            // The list instance the service itself holds, so membership is read live on every
            // pass.
            var running = (System.Collections.Generic.List<string>)Field("RunningServices").GetValue(service);
            // 600 passes of 100 ms give a run about a minute.
            for (int i = 0; i < 600; i++)
            {
                DataRow row = Service(idService);
                // Services are created due a minute ago, so a nextRun later than now shows the run
                // saved its next date, and the id leaving RunningServices shows its thread is
                // done.
                if (row["nextRun"] != DBNull.Value && Convert.ToDateTime(row["nextRun"]) > DateTime.Now && !running.Contains(idService))
                    return row;
                Thread.Sleep(100);
            }
            throw new TimeoutException("The service " + idService + " did not run");
        }

        private static string[] Types(DataTable punches)
        {
            // Any movimentType other than Entry prints as out; rows keep the order Punches
            // returns.
            return punches.Rows.Cast<DataRow>().Select(row => Convert.ToDateTime(row["date"]).ToString("HH:mm") + " " + (row["movimentType"].ToString() == Entry ? "in" : "out")).ToArray();
        }

        // ---- Jobs ----

        [Fact]
        public void DueImportServiceRunsOnTheTickAndRegistersTheClockPunches()
        {
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            string idDevice = AddClock(out string address, deleteMovimentsAfterImport: true);
            // Four punches of one day go into the clock file in the employee's number format.
            File.WriteAllLines(ClockFile(address), new[] { "08:55", "13:00", "14:00", "18:05" }.Select(hhmm => Punch(idEmployee, Monday, hhmm)));
            // Due a minute ago, so the first tick is expected to start it.
            string idService = AddService(ImportMovements, DateTime.Now.AddMinutes(-1));

            WithService(service =>
            {
                WorkerRunning(service);
                service.ProcessService();
                // The job runs on its own thread, so the test waits until the row shows it
                // finished before reading lastRun.
                DataRow run = WaitForRun(service, idService);
                Assert.NotEqual(DBNull.Value, run["lastRun"]);
            });

            // Checked after WithService has removed its Parameters rows; the import is expected to
            // type the four punches in, out, in, out.
            Assert.Equal(new[] { "08:55 in", "13:00 out", "14:00 in", "18:05 out" }, Types(Punches(idEmployee, Monday)));
            // Each raw line read from the clock is expected as a MovimentsFromDevice row flagged
            // imported.
            DataTable read = TestDatabase.Query("SELECT imported FROM MovimentsFromDevice WHERE idDevices = @id", new SqlParameter("@id", idDevice));
            Assert.Equal(new[] { true, true, true, true }, read.Rows.Cast<DataRow>().Select(row => Convert.ToBoolean(row["imported"])));
            Assert.Equal("", File.ReadAllText(ClockFile(address)).Trim());
        }

        [Fact]
        public void RecalcServiceClosesTheOddDaysOfItsEmployeesAndSavesTheirDays()
        {
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            // Three punches leave Monday with an open entry.
            AddPunches(idEmployee, Monday, "08:55", "13:00", "14:00");
            // numberDaysBack is the days from Monday to today, so the job's range reaches back to
            // Monday; with no nextRun the job is called directly.
            string idService = AddService(RecalcData, null, (DateTime.Today - Monday).Days, idEmployee);

            WithService(service =>
            {
                Call(service, "ExecuteServiceTask", Service(idService));

                // With CloseDays on, the open 14:00 entry is expected closed at 18:00.
                Assert.Equal(new[] { "08:55 in", "13:00 out", "14:00 in", "18:00 out" }, Types(Punches(idEmployee, Monday)));
                // The day's summary is read from Monday 00:00 to 23:59:59.
                DataRow day = service.Logic.DbMethods.GetWorkResume(Monday, Monday.AddDays(1).AddSeconds(-1), idEmployee).Rows[0];
                Assert.Equal("8:00", HoursMinutes(day["efectiveWorkHours"]));
            }, "CloseDays", "True");
        }

        [Fact]
        public void ReplayServiceGivesTheStoredPunchesTheirTypesAgain()
        {
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            // All four punches are stored as entries, so only the replay can produce alternating
            // types.
            AddPunchesOfType(idEmployee, Monday, Entry, "08:55", "13:00", "14:00", "18:00");
            string idService = AddService(ReplayMovements, null, (DateTime.Today - Monday).Days, idEmployee);

            WithService(service => Call(service, "ExecuteServiceTask", Service(idService)));

            Assert.Equal(new[] { "08:55 in", "13:00 out", "14:00 in", "18:00 out" }, Types(Punches(idEmployee, Monday)));
        }

        [Fact]
        public void AlarmDueNowOpensTheRelayOfItsClocksOnly()
        {
            string idDevice = AddClock(out string address);
            AddClock(out string otherAddress);
            // The alarm time holds only HH:mm, so a late second waits for the next minute: at
            // second 55 it sleeps (61 - 55) = 6 s and lands just after the minute turns.
            if (DateTime.Now.Second > 50)
                Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            // allDevices is 0 and devicesIds names only the first clock; relay 2 and 5 seconds are
            // what its log line must echo.
            TestDatabase.Execute(@"INSERT INTO Alarm (idAlarm, name, time, date, active, repeat, daysToRepeat, secondsToPlay, allDevices, devicesIds, relay)
                VALUES (@id, @id, @time, @date, 1, 1, '1234567', 5, 0, @devices, 2)", new SqlParameter("@id", TestDatabase.NewId()),
                new SqlParameter("@time", DateTime.Now.ToString("HH:mm")), new SqlParameter("@date", DateTime.Today), new SqlParameter("@devices", idDevice));

            WithService(service =>
            {
                WorkerRunning(service);
                service.ProcessService();
            }, "NeedToProcessPlayAlarm", "True");

            Assert.Contains("relay 2 opened for 5 s", ClockLog(address));
            // The second clock, not listed in devicesIds, must show no relay line.
            Assert.DoesNotContain("relay", ClockLog(otherAddress));
        }

        [Fact]
        public void DeviceTasksSetTheTimeSendTheTasksAndDeleteOnlyThePunchesAlreadyRead()
        {
            string idDevice = AddClock(out string address);
            // A clock without a file, expected to keep an empty log after all three jobs.
            AddClock(out string unreachable, reachable: false);
            string idEmployee = AddEmployee();
            // Two punches on the clock; only the 08:55 one gets a MovimentsFromDevice row flagged
            // imported below.
            string read = Punch(idEmployee, Monday, "08:55"), notRead = Punch(idEmployee, Monday, "13:00");
            File.WriteAllLines(ClockFile(address), new[] { read, notRead });
            // The row carries the 08:55 punch's date and imported = 1.
            TestDatabase.Execute("INSERT INTO MovimentsFromDevice (idMovimentsFromDevice, idDevices, dwEnrollNumber, dwDate, imported) VALUES (@id, @idDevice, 1, @date, 1)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idDevice", idDevice), new SqlParameter("@date", Monday.AddHours(8).AddMinutes(55)));
            // A random five-digit code, so the log line names this test's task and no other.
            string code = random.Next(10000, 99999).ToString();
            TestDatabase.Execute("INSERT INTO TaskManagement (idTaskManagement, code, name) VALUES (@id, @code, 'Assembly')", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@code", code));

            // Due in the same minute, the tick runs the three at once, each on its own thread over the same clocks.
            string[] idServices = new[] { SyncDevicesTime, SendTasksToDevices, DeleteDeviceMovements }.Select(type => AddService(type, DateTime.Now.AddMinutes(-1))).ToArray();
            WithService(service =>
            {
                WorkerRunning(service);
                service.ProcessService();
                foreach (string idService in idServices)
                    WaitForRun(service, idService);
            });

            string log = ClockLog(address);
            // Only the date part of the time set is compared, since the exact seconds cannot be
            // known.
            Assert.Contains("time set to " + DateTime.Now.ToString("yyyy-MM-dd"), log);
            Assert.Contains("task " + code + " Assembly sent", log);
            // Only the punch without an imported row is expected to stay on the clock.
            Assert.Equal(new[] { notRead }, File.ReadAllLines(ClockFile(address)));
            // The unreachable clock got none of the three jobs' actions.
            Assert.Equal("", ClockLog(unreachable));
        }

        [Fact]
        public void NotTreatedMovementIsAnalysedAndMarkedTreated()
        {
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            AddPunchesOfType(idEmployee, Monday, Entry, "08:55", "13:00");
            // Only the 13:00 punch is marked untreated; both are stored as entries.
            TestDatabase.Execute("UPDATE Moviments SET trated = 0 WHERE idEmployee = @id AND date = @date", new SqlParameter("@id", idEmployee), new SqlParameter("@date", Monday.AddHours(13)));

            WithService(service => Call(service, "CheckNotTratedMovements"), "NeedToProcessNotTratedMoviments", "True", "AutomaticAnalyseMovs", "True");

            // The analysis is expected to turn the 13:00 entry into an exit and leave nothing
            // untreated.
            Assert.Equal(new[] { "08:55 in", "13:00 out" }, Types(Punches(idEmployee, Monday)));
            Assert.Equal(0, TestDatabase.Query("SELECT idMoviments FROM Moviments WHERE idEmployee = @id AND trated = 0", new SqlParameter("@id", idEmployee)).Rows.Count);
        }

        [Fact]
        public void TaskMovementsOlderThanTheDaysSetAreApproved()
        {
            string idEmployee = AddEmployee();
            string code = random.Next(10000, 99999).ToString();
            TestDatabase.Execute("INSERT INTO TaskManagement (idTaskManagement, code, name) VALUES (@id, @code, @code)", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@code", code));
            // One movement on Monday at 10:00 and one an hour before today's midnight, both
            // unapproved task entries with the same code.
            foreach (DateTime date in new[] { Monday.AddHours(10), DateTime.Today.AddHours(-1) })
                TestDatabase.Execute(@"INSERT INTO Moviments (idMoviments, idEmployee, date, movimentType, workCode, approved, isTimeMoviment, isAccessMoviment)
                    VALUES (@id, @idEmployee, @date, @type, @code, 0, 1, 0)", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee),
                    new SqlParameter("@date", date), new SqlParameter("@type", TaskEntry), new SqlParameter("@code", code));

            // With 3 days the Monday movement is expected approved and the late-yesterday one not,
            // read back ordered by date as true, false.
            WithService(service => Call(service, "CheckAutomaticalyAppovedTaskMovements"), "AutomaticallyApproveTaskManagementMovementsAfterXDays", "3");

            DataTable movements = TestDatabase.Query("SELECT approved FROM Moviments WHERE idEmployee = @id ORDER BY date", new SqlParameter("@id", idEmployee));
            Assert.Equal(new[] { true, false }, movements.Rows.Cast<DataRow>().Select(row => Convert.ToBoolean(row["approved"])));
        }

        // ---- Scheduling ----

        [Fact]
        public void TickStartsNeitherARunningServiceNorOneWithoutNextRun()
        {
            // Three services due a minute ago; one is then made running and one loses its nextRun.
            string idRunning = AddService(NoOperation, DateTime.Now.AddMinutes(-1));
            string idWithoutNextRun = AddService(NoOperation, DateTime.Now.AddMinutes(-1));
            // active stays set because the row was inserted with a nextRun.
            TestDatabase.Execute("UPDATE CloudService SET nextRun = NULL WHERE idCloudService = @id", new SqlParameter("@id", idWithoutNextRun));
            string idDue = AddService(NoOperation, DateTime.Now.AddMinutes(-1));

            WithService(service =>
            {
                WorkerRunning(service);
                ((System.Collections.Generic.List<string>)Field("RunningServices").GetValue(service)).Add(idRunning);
                service.ProcessService();
                // Waiting on the due service shows the tick has finished dispatching before the
                // other two are checked.
                WaitForRun(service, idDue);
            });

            Assert.Equal(DBNull.Value, Service(idRunning)["lastRun"]);
            DataRow withoutNextRun = Service(idWithoutNextRun);
            Assert.Equal(DBNull.Value, withoutNextRun["lastRun"]);
            // The service without nextRun is not run but is expected to get a next date in the
            // future.
            Assert.True(Convert.ToDateTime(withoutNextRun["nextRun"]) > DateTime.Now);
        }

        [Fact]
        public void WorkerRunningLongerThanTimeToKillThreadIsGivenUp()
        {
            WithService(service =>
            {
                // A background thread sleeping forever plays the hung worker without keeping the
                // test process alive.
                var stuck = new Thread(() => Thread.Sleep(Timeout.Infinite)) { IsBackground = true };
                stuck.Start();
                var shutdownEvent = new ManualResetEvent(false);
                Field("m_shutdownEvent").SetValue(service, shutdownEvent);
                Field("workerThread").SetValue(service, stuck);
                // Started 31 minutes ago, one minute past the TimeToKillThread of 30.
                Field("threadStarted").SetValue(service, DateTime.Now.AddMinutes(-31));

                service.ProcessService();

                // WaitOne(0) reads the signal without blocking: the tick is expected to have set
                // the shutdown event.
                Assert.True(shutdownEvent.WaitOne(0));
            }, "TimeToKillThread", "30");
        }
    }
}
