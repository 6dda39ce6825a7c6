using System;
using System.Data;
using System.Data.SqlClient;
using time.track.logic;

namespace timetrack.Tests
{
    // Rows the logic tests write (parameters, schedules, scales, punches, holidays, absences), each with fresh ids.
    public static class LogicFixture
    {
        public const string Entry = "47dbbf47-5a16-4c7b-85eb-f85f88e83cce";
        public const string Exit = "15fdeb65-f005-4af2-bce3-b65007b2044a";
        public const string TaskEntry = "9143b070-d77b-4109-9998-0f3fa0d3e3f6";
        public const string LateReason = "de0032ab-357b-42e9-9188-d61592dbe2c5";
        public const string EarlyExitReason = "64696ecc-4ffd-4e76-b646-67b947444cbe";
        public const string MissingTimeReason = "64696ecc-4ffd-4e76-b646-67b947444cbb";
        public const string NightExtraHours = "20bc091b-dfce-43d9-b09d-d45a989ff210";
        public const string HolidayExtraHours = "20bc091b-dfce-43d9-b09d-d45a989ff214";
        public const string Device = "1b427d1e-48e0-43b4-b960-30020af78eaa";

        // The first Monday of last month: a past week (RecalcData skips future days) whose days are all in one month.
        private static readonly DateTime FirstOfLastMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
        public static readonly DateTime Monday = FirstOfLastMonth.AddDays((8 - (int)FirstOfLastMonth.DayOfWeek) % 7);

        // The Parameters rows are read when the Logic is built; they are removed again so the next Logic has the defaults.
        public static Logic NewLogic(params string[] nameValuePairs)
        {
            string[] ids = AddParameters(nameValuePairs);
            try
            {
                return new Logic(TestDatabase.ConnectionString);
            }
            finally
            {
                RemoveParameters(ids);
            }
        }

        // Rows of the Parameters table (name, value pairs); returns their ids.
        public static string[] AddParameters(params string[] nameValuePairs)
        {
            var ids = new string[nameValuePairs.Length / 2];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = TestDatabase.NewId();
                TestDatabase.Execute("INSERT INTO Parameters (idParameters, name, value) VALUES (@id, @name, @value)", new SqlParameter("@id", ids[i]),
                    new SqlParameter("@name", nameValuePairs[2 * i]), new SqlParameter("@value", nameValuePairs[2 * i + 1]));
            }
            return ids;
        }

        public static void RemoveParameters(string[] ids)
        {
            foreach (string id in ids)
                TestDatabase.Execute("DELETE FROM Parameters WHERE idParameters = @id", new SqlParameter("@id", id));
        }

        // Times of day and durations are stored on 1800-01-01.
        public static DateTime Time(string hhmm)
        {
            return new DateTime(1800, 1, 1).Add(TimeSpan.Parse(hhmm));
        }

        public static string HoursMinutes(object value)
        {
            return Convert.ToDateTime(value).ToString("H:mm");
        }

        public static string Scalar(string sql, params SqlParameter[] parameters)
        {
            DataTable table = TestDatabase.Query(sql, parameters);
            return table.Rows.Count > 0 ? table.Rows[0][0].ToString() : null;
        }

        public static void Set(string table, string id, string column, object value)
        {
            TestDatabase.Execute(string.Format("UPDATE {0} SET {1} = @value WHERE id{0} = @id", table, column), new SqlParameter("@value", value), new SqlParameter("@id", id));
        }

        // An employee of his own department and work city (holidays of that city touch only him).
        public static string AddEmployee()
        {
            string idEmployee = TestDatabase.AddEmployee(TestDatabase.AddDepartment());
            Set("Employees", idEmployee, "workCity", TestDatabase.NewId());
            return idEmployee;
        }

        // A schedule entry-exit of minWork hours: punches from 1 h before the entry to 4 h after the exit, 10 min tolerance after the entry
        // and before the exit, a break breakStart-breakEnd (none when null); the day changes at dayChange (of the day before when startPreviousDay).
        public static string AddSchedule(string entry = "09:00", string exit = "18:00", string minWork = "08:00", string breakStart = "13:00", string breakEnd = "14:00", string dayChange = "00:00", bool startPreviousDay = false)
        {
            string idSchedule = TestDatabase.NewId();
            TestDatabase.Execute(@"INSERT INTO Schedules (idSchedules, name, entryHour, exitHour, startEntryHour, stopEntryHour, startExitHour, stopExitHour, minWorkHours,
                hourToChangeDay, startPreviousDay, notDiscountBreakIfWorkLessThan, isento, weekSchedule, monthIsento, enabled)
                VALUES (@id, @id, @entry, @exit, @before, @tolerance, @tolerance, @after, @minWork, @dayChange, @startPreviousDay, @midnight, 0, 0, 0, 1)",
                new SqlParameter("@id", idSchedule), new SqlParameter("@entry", Time(entry)), new SqlParameter("@exit", Time(exit)), new SqlParameter("@before", Time("01:00")),
                new SqlParameter("@tolerance", Time("00:10")), new SqlParameter("@after", Time("04:00")), new SqlParameter("@minWork", Time(minWork)), new SqlParameter("@midnight", Time("00:00")),
                new SqlParameter("@dayChange", Time(dayChange)), new SqlParameter("@startPreviousDay", startPreviousDay));
            if (breakStart != null)
                TestDatabase.Execute(@"INSERT INTO SchedulesBreaks (idSchedulesBreaks, idSchedules, entryHour, exitHour, duration, startEntryHour, stopEntryHour, startExitHour, stopExitHour, countToRemoveLunchHour)
                    VALUES (@id, @idSchedules, @entry, @exit, @duration, @tolerance, @tolerance, @tolerance, @tolerance, 1)",
                    new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idSchedules", idSchedule), new SqlParameter("@entry", Time(breakStart)), new SqlParameter("@exit", Time(breakEnd)),
                    new SqlParameter("@duration", Time(breakEnd).Add(-TimeSpan.Parse(breakStart))), new SqlParameter("@tolerance", Time("00:30")));
            return idSchedule;
        }

        // A time clock (not an access device): every punch it reads is an attendance punch.
        public static string AddTimeClock()
        {
            string idDevice = TestDatabase.NewId();
            TestDatabase.Execute("INSERT INTO Devices (idDevices, name, isTimeDevice, isAccessDevice, allMovsTimeAndAccess, enable) VALUES (@id, @id, 1, 0, 0, 1)", new SqlParameter("@id", idDevice));
            return idDevice;
        }

        // An employee who works the schedule on each of the days.
        public static string AddScheduledEmployee(string idSchedule, params DateTime[] days)
        {
            string idEmployee = AddEmployee();
            foreach (DateTime day in days)
                TestDatabase.Execute("INSERT INTO Scale (idScale, idEmployees, idSchedules, date) VALUES (@id, @idEmployee, @idSchedule, @date)", new SqlParameter("@id", TestDatabase.NewId()),
                    new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idSchedule", idSchedule), new SqlParameter("@date", day.Date));
            return idEmployee;
        }

        // Punches as a device stores them: entries and exits alternating, the first an entry ("type" all of one type when given).
        public static void AddPunches(string idEmployee, DateTime day, params string[] hhmm)
        {
            AddPunchesOfType(idEmployee, day, null, hhmm);
        }

        public static void AddPunchesOfType(string idEmployee, DateTime day, string type, params string[] hhmm)
        {
            for (int i = 0; i < hhmm.Length; i++)
                TestDatabase.Execute(@"INSERT INTO Moviments (idMoviments, idEmployee, date, movimentType, device, workCode, approved, isTimeMoviment, isAccessMoviment, ignoreToBreakTime, ignoreMove, manualyClassified)
                    VALUES (@id, @idEmployee, @date, @type, @device, '0', 1, 1, 0, 0, 0, 0)", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee),
                    new SqlParameter("@date", day.Date.Add(TimeSpan.Parse(hhmm[i]))), new SqlParameter("@type", type ?? (i % 2 == 0 ? Entry : Exit)), new SqlParameter("@device", Device));
        }

        // The employee's movements of the day, in order.
        public static DataTable Punches(string idEmployee, DateTime day)
        {
            return TestDatabase.Query("SELECT date, movimentType, workCode FROM Moviments WHERE deletedAt IS NULL AND idEmployee = @id AND date BETWEEN @start AND @end ORDER BY date",
                new SqlParameter("@id", idEmployee), new SqlParameter("@start", day.Date), new SqlParameter("@end", day.Date.AddDays(1).AddSeconds(-1)));
        }

        public static string[] Times(DataTable punches)
        {
            return Column(punches, row => Convert.ToDateTime(row["date"]).ToString("HH:mm"));
        }

        public static string[] Types(DataTable punches)
        {
            return Column(punches, row => row["movimentType"].ToString());
        }

        public static string[] Column(DataTable table, Func<DataRow, string> value)
        {
            var values = new string[table.Rows.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = value(table.Rows[i]);
            return values;
        }

        // An RFID card of the employee; returns its number.
        public static string AddCard(string idEmployee)
        {
            string card = new Random().Next(100000, int.MaxValue).ToString();
            string idCard = TestDatabase.NewId();
            TestDatabase.Execute("INSERT INTO RfidCards (idRfidCards, number) VALUES (@id, @number)", new SqlParameter("@id", idCard), new SqlParameter("@number", card));
            TestDatabase.Execute("INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, idRfidCards) VALUES (@id, @idEmployee, @idCard)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idCard", idCard));
            return card;
        }

        // A monthly quota (in hours) of the employee made of the extra hours he works (calcValues 4), from start for a month.
        public static void AddExtraHoursQuota(string idEmployee, DateTime start)
        {
            AddQuota(idEmployee, start, 4, 0);
        }

        // A monthly quota of the employee, of the kind calcValues (fixedValue for kinds 1 and 6), from start for a month; returns its id.
        public static string AddQuota(string idEmployee, DateTime start, int calcValues, int fixedValue)
        {
            string idContingent = TestDatabase.NewId(), idEmployeesContingent = TestDatabase.NewId();
            TestDatabase.Execute("INSERT INTO Contingent (idContingent, name) VALUES (@id, @id)", new SqlParameter("@id", idContingent));
            TestDatabase.Execute(@"INSERT INTO EmployeesContingent (idEmployeesContingent, idEmployees, idContingent, startDate, endDate, calcValues, fixedValue, period, daysOrHours)
                VALUES (@id, @idEmployee, @idContingent, @start, @end, @calcValues, @fixedValue, 1, 2)", new SqlParameter("@id", idEmployeesContingent), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@idContingent", idContingent), new SqlParameter("@start", start), new SqlParameter("@end", start.AddMonths(1)),
                new SqlParameter("@calcValues", calcValues), new SqlParameter("@fixedValue", fixedValue));
            return idEmployeesContingent;
        }

        public static void AddHoliday(string idEmployee, DateTime day, bool halfDay)
        {
            TestDatabase.Execute(@"INSERT INTO Holidays (idHolidays, name, day, month, year, fixed, halfDay, holidayCity)
                SELECT @id, @id, @day, @month, @year, 0, @halfDay, workCity FROM Employees WHERE idEmployees = @idEmployee", new SqlParameter("@id", TestDatabase.NewId()),
                new SqlParameter("@day", day.Day), new SqlParameter("@month", day.Month), new SqlParameter("@year", day.Year), new SqlParameter("@halfDay", halfDay), new SqlParameter("@idEmployee", idEmployee));
        }

        // An approved vacation of the whole day (of the days from day on).
        public static void AddVacationDay(string idEmployee, DateTime day, int days = 1)
        {
            string idVacations = TestDatabase.NewId();
            TestDatabase.Execute("INSERT INTO Vacations (idVacations, startDate, endDate, approved, approvedBySuperior, numberDays) VALUES (@id, @start, @end, 1, 1, @days)",
                new SqlParameter("@id", idVacations), new SqlParameter("@start", day.Date), new SqlParameter("@end", day.Date.AddDays(days).AddSeconds(-1)), new SqlParameter("@days", days));
            TestDatabase.Execute("INSERT INTO EmployeeVacations (idEmployeeVacations, idEmployees, idVacations) VALUES (@id, @idEmployee, @idVacations)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idVacations", idVacations));
        }

        // The day resume saved after recalculating the days from..to (null when there is not exactly one).
        public static DataRow Recalc(Logic logic, string idEmployee, DateTime from, DateTime to, DateTime day, bool recalcMovements = false)
        {
            logic.Core.RecalcData(null, idEmployee, from, to, false, recalcMovements);
            DataTable resume = logic.DbMethods.GetWorkResume(day.Date, day.Date.AddDays(1).AddSeconds(-1), idEmployee);
            return resume.Rows.Count == 1 ? resume.Rows[0] : null;
        }

        public static DataRow Recalc(Logic logic, string idEmployee, DateTime day)
        {
            return Recalc(logic, idEmployee, day, day, day);
        }
    }
}
