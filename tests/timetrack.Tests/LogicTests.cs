/*
 * Each test builds a Logic with NewLogic, so the parameters it passes hold only for that instance,
 * then writes its rows through LogicFixture, runs one job of logic.Core and reads the outcome back
 * from the tables or through logic.DbMethods. The jobs section calls whole entry points such as
 * RecalcData, NewMoviment, calcStatistics and addSystemAudit, and the rules section checks single
 * outcomes of a recalculation. Day-based tests work on LogicFixture.Monday, a past week inside one
 * month, while the statistics tests use today. No test removes its rows, so most start from a new
 * employee and look only at that employee's rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;
using time.track.logic;
using static timetrack.Tests.LogicFixture;

namespace timetrack.Tests
{
    // The jobs of the logic part through new Logic(connectionString), as the service and pages create it, on rows each test writes.
    // The schedule of AddSchedule is 09:00-18:00, 8 h, break 13:00-14:00, 10 min tolerance; the figures are worked out by hand.
    public class LogicTests
    {
        // ---- Jobs ----

        [Fact]
        public void RecalcDataSavesTheWorkedDayAndTheHourBankAndQuotaFollow()
        {
            // The hour bank is switched on here for the whole Logic and, through hoursPackage
            // below, for this employee.
            Logic logic = NewLogic("UseHourPackage", "True", "HourPackageDayToUse", "23456");
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            Set("Employees", idEmployee, "hoursPackage", true);
            // Starting the quota on the Sunday before puts Monday inside its one-month period.
            AddExtraHoursQuota(idEmployee, Monday.AddDays(-1));
            // 08:55-13:00 is 4:05 and 14:00-18:30 is 4:30, 8:35 worked in all; with 8 h expected
            // the test expects 0:35 of extra time and the 13:00-14:00 gap as the 1:00 break.
            AddPunches(idEmployee, Monday, "08:55", "13:00", "14:00", "18:30");

            DataRow day = Recalc(logic, idEmployee, Monday);

            Assert.Equal("8:00", HoursMinutes(day["expectedWorkHours"]));
            Assert.Equal("8:00", HoursMinutes(day["efectiveWorkHours"]));
            Assert.Equal("0:35", HoursMinutes(day["extraHours"]));
            Assert.Equal("1:00", HoursMinutes(day["breakHours"]));
            Assert.False(Convert.ToBoolean(day["late"]));
            Assert.False(Convert.ToBoolean(day["fault"]));
            // The bank total is kept in minutes (35), the quota balance in hours: 35 / 60 = 0.583,
            // stored as 0.58.
            Assert.Equal("35", Scalar("SELECT total FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployee = @id", new SqlParameter("@id", idEmployee)));
            Assert.Equal("0.58", Scalar("SELECT balanceHours FROM EmployeesContingentValues WHERE idEmployees = @id", new SqlParameter("@id", idEmployee)));
        }

        /// <summary>
        /// NewMoviment gets raw reads with no type: the test expects every call to return true,
        /// even for a read that leaves no row, and the kept reads to alternate from an entry.
        /// </summary>
        [Fact]
        public void NewMovimentStoresPunchesAsEntryAndExitAndDropsRepeats()
        {
            Logic logic = NewLogic("TimeBetweenMovs", "60");
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            string idDevice = AddTimeClock();
            // 13:00:30 comes 30 s after the 13:00 read and is expected to be dropped under
            // TimeBetweenMovs 60; the last 13:00, read after 18:05, repeats a stored time and is
            // dropped as well.
            foreach (string hhmm in new[] { "08:55", "13:00", "13:00:30", "14:00", "18:05", "13:00" })
                Assert.True(logic.Core.NewMoviment(idDevice, 1, Monday.Add(TimeSpan.Parse(hhmm)), 0, 0, true, "0", false, -1, idEmployee, "employee"));

            Assert.Equal(new[] { "08:55", "13:00", "14:00", "18:05" }, Times(Punches(idEmployee, Monday)));
            Assert.Equal(new[] { Entry, Exit, Entry, Exit }, Types(Punches(idEmployee, Monday)));
        }

        /// <summary>
        /// All four punches are stored as entries; with recalcMovements set the recalculation is
        /// expected to retype them as entry, exit, entry, exit, which then yields 4 h + 4 h of
        /// work.
        /// </summary>
        [Fact]
        public void RecalcWithMovementsGivesStoredPunchesTheirTypesAgain()
        {
            Logic logic = NewLogic();
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            // AddPunchesOfType gives every punch the type passed, here Entry, instead of
            // alternating.
            AddPunchesOfType(idEmployee, Monday, Entry, "09:00", "13:00", "14:00", "18:00");

            DataRow day = Recalc(logic, idEmployee, Monday, Monday, Monday, recalcMovements: true);

            Assert.Equal(new[] { Entry, Exit, Entry, Exit }, Types(Punches(idEmployee, Monday)));
            Assert.Equal("8:00", HoursMinutes(day["efectiveWorkHours"]));
        }

        [Fact]
        public void TaskPunchOfTheDayFirstStartsTheAttendanceAutomatically()
        {
            Logic logic = NewLogic("AutomaticStartAssiduity", "True");
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            // The task punch falls on 09:00 of a day with no punch yet, so it is the first one of
            // the day.
            DateTime taskPunch = Monday.AddHours(9);

            // With AutomaticStartAssiduity on, the test expects an attendance entry one second
            // before the task punch, 08:59:59, which sorts as row 0 of the day.
            logic.Core.CheckMovementsParameters(idEmployee, "T42", taskPunch, Device, "", "", null, true);

            DataRow start = Punches(idEmployee, Monday).Rows[0];
            Assert.Equal(taskPunch.AddSeconds(-1), Convert.ToDateTime(start["date"]));
            Assert.Equal(Entry, start["movimentType"].ToString());
        }

        [Fact]
        public void AutomaticInsOutsPunchTheScheduleOnTheDaysToRepeat()
        {
            Logic logic = NewLogic();
            // Both Monday and Tuesday are scheduled and inside the rule's dates, so only
            // daysToRepeat tells them apart.
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday, Monday.AddDays(1));
            // Mondays only (day 2), from Monday to Tuesday, not run yet.
            TestDatabase.Execute(@"INSERT INTO EmployeesAutomaticInsOuts (idEmployeesAutomaticInsOuts, idEmployee, accordingToSchedule, movimentType, time, beginDate, endDate, active, repeat, daysToRepeat, lastRun, onlyAddIfHaveMovements)
                VALUES (@id, @idEmployee, 1, '', '', @begin, @end, 1, 1, '2', @lastRun, 0)", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@begin", Monday), new SqlParameter("@end", Monday.AddDays(1)), new SqlParameter("@lastRun", Monday.AddDays(-1)));

            // The rule follows the schedule (accordingToSchedule 1), so the punches expected are
            // its 09:00 entry and 18:00 exit, without the break.
            logic.Core.verifyAutomaticInsOuts(idEmployee);

            Assert.Equal(new[] { "09:00", "18:00" }, Times(Punches(idEmployee, Monday)));
            Assert.Equal(new[] { Entry, Exit }, Types(Punches(idEmployee, Monday)));
            // Tuesday, though scheduled and within endDate, is expected to get nothing.
            Assert.Empty(Punches(idEmployee, Monday.AddDays(1)).Rows);
        }

        [Fact]
        public void TaskMovementReadByCardBecomesATaskPunchOfItsEmployee()
        {
            Logic logic = NewLogic();
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            // AddCard draws a number from 100000 up, so it has at least six digits and the
            // five-digit prefix below always exists.
            string card = AddCard(idEmployee);
            // The task code is the card's first five digits and is registered in TaskManagement
            // before the movement refers to it.
            string task = card.Substring(0, 5);
            TestDatabase.Execute("INSERT INTO TaskManagement (idTaskManagement, code, name) VALUES (@id, @code, @code)", new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@code", task));
            string idTaskMovement = TestDatabase.NewId();
            TestDatabase.Execute("INSERT INTO TaskManagementMoviments (idTaskManagementMoviments, cardNumber, taskNumber, date, ip, status) VALUES (@id, @card, @task, @date, '', 0)",
                new SqlParameter("@id", idTaskMovement), new SqlParameter("@card", card), new SqlParameter("@task", task), new SqlParameter("@date", Monday.AddHours(10)));

            // The movement is stored with status 0; after processing it is expected to be status 1
            // and to have become a task punch of the card's owner at 10:00.
            logic.Core.processTaskMoviments();

            DataRow punch = Punches(idEmployee, Monday).Rows[0];
            Assert.Equal(TaskEntry, punch["movimentType"].ToString());
            Assert.Equal(task, punch["workCode"].ToString());
            Assert.Equal("1", Scalar("SELECT status FROM TaskManagementMoviments WHERE idTaskManagementMoviments = @id", new SqlParameter("@id", idTaskMovement)));
        }

        // A vacation of today alone and one of three days around today.
        [Fact]
        public void StatisticsOfTodayListTheEmployeesOnVacation()
        {
            string idEmployee = AddEmployee(), idEmployeeOnLongerVacation = AddEmployee();
            AddVacationDay(idEmployee, DateTime.Today);
            // AddVacationDay ends one second before the day after its last day, so this vacation
            // runs from yesterday 00:00 to the end of tomorrow, with today in the middle.
            AddVacationDay(idEmployeeOnLongerVacation, DateTime.Today.AddDays(-1), 3);

            NewLogic().Core.calcStatistics();

            // Scalar reads the first row, and ORDER BY date DESC makes it the latest statistics
            // row of today, the one calcStatistics just wrote.
            string onVacation = Scalar("SELECT employeesVACANCIES FROM [Statistics] WHERE deletedAt IS NULL AND date >= @today ORDER BY date DESC", new SqlParameter("@today", DateTime.Today));
            Assert.Contains(idEmployee, onVacation);
            Assert.Contains(idEmployeeOnLongerVacation, onVacation);
        }

        [Fact]
        public void StatisticsOfTodayJudgeTheEmployeesWithoutAScheduleByTheirLastPunch()
        {
            string wentOut = AddEmployee(), stillIn = AddEmployee();
            // third is one third of the time elapsed today, so third and twice third are both
            // already past: at 12:00 they are 04:00 and 08:00; the hh:mm:ss form is what
            // AddPunches parses.
            TimeSpan third = new TimeSpan((DateTime.Now - DateTime.Today).Ticks / 3);
            // Two punches make an entry and an exit, so wentOut is expected among the others, not
            // among those in.
            AddPunches(wentOut, DateTime.Today, third.ToString(@"hh\:mm\:ss"), (third + third).ToString(@"hh\:mm\:ss"));
            // A lone punch is an entry, so stillIn is expected among those in.
            AddPunches(stillIn, DateTime.Today, third.ToString(@"hh\:mm\:ss"));

            NewLogic().Core.calcStatistics();

            DataRow statistics = TestDatabase.Query("SELECT employeesIN, employeesOthers FROM [Statistics] WHERE deletedAt IS NULL AND date >= @today ORDER BY date DESC", new SqlParameter("@today", DateTime.Today)).Rows[0];
            Assert.Contains(stillIn, statistics["employeesIN"].ToString());
            Assert.DoesNotContain(wentOut, statistics["employeesIN"].ToString());
            Assert.Contains(wentOut, statistics["employeesOthers"].ToString());
        }

        [Fact]
        public void VacationsResumeOfTheYearTakesTheDaysLeftFromLastYear()
        {
            Logic logic = NewLogic("VacationsDays", "25");
            string idEmployee = AddEmployee();
            int year = DateTime.Today.Year;
            // Last year's row: 22 days in total, 20 used and 1 older day carried into it.
            TestDatabase.Execute("INSERT INTO VacationsResume (idVacationsResume, idEmployee, year, total, used, older, manualyClassified, olderApproved) VALUES (@id, @idEmployee, @year, 22, 20, 1, 0, 1)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@year", year - 1));

            logic.Core.CalcVacationsResume(idEmployee, year);

            DataRow resume = logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year).Rows[0];
            Assert.Equal(25m, Convert.ToDecimal(resume["total"]));
            Assert.Equal(0m, Convert.ToDecimal(resume["used"]));
            // The expected 3 older days are last year's 22 - 20 unused plus its 1 older day, while
            // total takes this year's VacationsDays of 25.
            Assert.Equal(3m, Convert.ToDecimal(resume["older"]));
        }

        [Fact]
        public void SystemAuditWritesTheDescriptionThroughTheTypeResource()
        {
            string idType = TestDatabase.NewId();
            // The audit type only names the resource ViewPage; the text is expected to come from
            // it.
            TestDatabase.Execute("INSERT INTO SystemAuditType (idSystemAuditType, resources) VALUES (@id, 'ViewPage')", new SqlParameter("@id", idType));
            string idUser = TestDatabase.NewId();

            // The four descriptions are passed one per language, and the English one, Movements,
            // is the one checked below.
            NewLogic().Core.addSystemAudit(idType, "Movimentos", "Movements", "Mouvements", "Movimientos", idUser, "Web");

            DataRow audit = TestDatabase.Query("SELECT descriptionEN, app, idUsers FROM SystemAudit WHERE idSystemAuditType = @id", new SqlParameter("@id", idType)).Rows[0];
            Assert.Equal("Viewed page Movements", audit["descriptionEN"].ToString());
            Assert.Equal("Web", audit["app"].ToString());
            Assert.Equal(idUser, audit["idUsers"].ToString());
        }

        // ---- Rules ----

        // Late beyond the 10 min tolerance counts from its end, or from the entry hour when the tolerance counts to the late time.
        [Theory]
        [InlineData("09:05", false, false, "0:00")]
        [InlineData("09:25", false, true, "0:15")]
        [InlineData("09:25", true, true, "0:25")]
        public void LateEntryBeyondTheToleranceIsLateTime(string entry, bool toleranceCounts, bool late, string lateTime)
        {
            // bool.ToString writes True or False, the same form the other parameters in these
            // tests use.
            Logic logic = NewLogic("ToleranceCountToLateEntry", toleranceCounts.ToString());
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            // 09:05 is inside the 10 min tolerance and gives 0:00; 09:25 gives 0:15 counted from
            // 09:10, or 0:25 counted from 09:00 when the tolerance counts.
            AddPunches(idEmployee, Monday, entry, "13:00", "14:00", "18:00");

            DataRow day = Recalc(logic, idEmployee, Monday);

            Assert.Equal(late, Convert.ToBoolean(day["late"]));
            Assert.Equal(lateTime, HoursMinutes(day["lateTime"]));
        }

        [Fact]
        public void LateEntryAndEarlyExitBecomeAbsencesWhenTheyCountAsFaults()
        {
            Logic logic = NewLogic("FaultInCaseOfLateEntryOrEarlyExit", "True", "AutomaticApproveSystemFaults", "True");
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            // A 09:25 entry is 15 min past the tolerance, and a 17:30 exit leaves 30 min before
            // the 18:00 exit.
            AddPunches(idEmployee, Monday, "09:25", "13:00", "14:00", "17:30");

            Recalc(logic, idEmployee, Monday);

            DataTable absences = logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, Monday);
            // The late absence starts at 09:10, where the tolerance ends, while the early exit one
            // covers the whole 17:30-18:00 despite the 10 min tolerance before the exit.
            Assert.Equal(new[] { LateReason + " 09:10-09:25", EarlyExitReason + " 17:30-18:00" },
                Column(absences, row => row["idReason"] + " " + Convert.ToDateTime(row["startDate"]).ToString("HH:mm") + "-" + Convert.ToDateTime(row["endDate"]).ToString("HH:mm")));
        }

        // Work short of the expected time becomes a fault for what no absence covers. An absence that discounts its time from the expected
        // hours (16:00-17:00) has already lowered them to 7 h, so only 17:00-18:00 is missing.
        [Fact]
        public void ShortWorkBecomesAFaultForTheTimeNoAbsenceCovers()
        {
            Logic logic = NewLogic("AbsenceInNotFullWork", "True", "AutomaticApproveSystemFaults", "True");
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            // 09:00-13:00 and 14:00-16:00 make 6 h worked against 8 h expected.
            AddPunches(idEmployee, Monday, "09:00", "13:00", "14:00", "16:00");
            string idReason = AddReasonDiscountingTheExpectedHours();
            // The absence is stored before the recalculation so the day is worked out with it in
            // place.
            logic.Core.ProcessAbsencesToDB(idEmployee, Monday.AddHours(16), Monday.AddHours(17), idReason, "", true, true, "-1", false, "", true, false, out string idAbsences);

            DataRow day = Recalc(logic, idEmployee, Monday);

            // 8 h minus the 1 h absence leaves 7 h expected; 6 h worked leaves 17:00-18:00
            // missing.
            Assert.Equal("7:00", HoursMinutes(day["expectedWorkHours"]));
            DataTable absences = logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, Monday);
            Assert.Equal(new[] { idReason + " 16:00-17:00", MissingTimeReason + " 17:00-18:00" },
                Column(absences, row => row["idReason"] + " " + Convert.ToDateTime(row["startDate"]).ToString("HH:mm") + "-" + Convert.ToDateTime(row["endDate"]).ToString("HH:mm")));
        }

        // A half-day holiday halves the expected time, a holiday or a vacation day clears it: the rest of 5 h of work is extra time.
        [Theory]
        [InlineData("half-day holiday", "4:00", "4:00", "1:00")]
        [InlineData("holiday", "0:00", "0:00", "5:00")]
        [InlineData("vacation", "0:00", "0:00", "5:00")]
        public void HolidayOrVacationHalvesOrClearsTheExpectedTime(string dayOff, string expected, string effective, string extra)
        {
            // The holiday goes to the employee's own work city, so no other test's employee is
            // affected.
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            if (dayOff == "vacation")
                AddVacationDay(idEmployee, Monday);
            else
                AddHoliday(idEmployee, Monday, dayOff == "half-day holiday");
            // 4 h + 1 h gives the 5 h of work the theory rows split into effective and extra time.
            AddPunches(idEmployee, Monday, "09:00", "13:00", "14:00", "15:00");

            // Half-day holiday: 4 h expected, 4 h effective, the fifth hour extra; whole holiday
            // or vacation: nothing expected, all 5 h extra, and only the vacation flags
            // isOnVacancies.
            DataRow day = Recalc(NewLogic(), idEmployee, Monday);

            Assert.Equal(expected, HoursMinutes(day["expectedWorkHours"]));
            Assert.Equal(effective, HoursMinutes(day["efectiveWorkHours"]));
            Assert.Equal(extra, HoursMinutes(day["extraHours"]));
            Assert.Equal(dayOff == "vacation", Convert.ToBoolean(day["isOnVacancies"]));
            Assert.False(Convert.ToBoolean(day["fault"]));
        }

        [Fact]
        public void AbsenceOverThreeDaysCoversEachScheduledDay()
        {
            Logic logic = NewLogic();
            DateTime[] days = { Monday, Monday.AddDays(1), Monday.AddDays(2) };
            string idEmployee = AddScheduledEmployee(AddSchedule(), days);
            string idReason = AddReasonDiscountingTheExpectedHours();

            // One absence from Monday 09:00 to Wednesday 18:00; idAbsences returns the ids of the
            // rows it stored.
            logic.Core.ProcessAbsencesToDB(idEmployee, Monday.AddHours(9), days[2].AddHours(18), idReason, "", true, true, "-1", false, "", true, false, out string idAbsences);
            // The three days are recalculated together and Tuesday's resume is read, a day fully
            // inside the absence.
            DataRow tuesday = Recalc(logic, idEmployee, Monday, days[2], days[1]);

            // The ids are separated by semicolons; three ids are expected, one per scheduled day.
            Assert.Equal(3, idAbsences.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.True(Convert.ToBoolean(tuesday["isOnAbsences"]));
            Assert.Equal("0:00", HoursMinutes(tuesday["expectedWorkHours"]));
            Assert.False(Convert.ToBoolean(tuesday["fault"]));
        }

        // Work in the night window (22:00-07:00) and work on a holiday are booked as their own types of extra hours.
        [Theory]
        [InlineData(false, "23:00", NightExtraHours, 1.0)]
        [InlineData(true, "15:00", HolidayExtraHours, 5.0)]
        public void NightAndHolidayWorkIsBookedAsItsTypeOfExtraHours(bool holiday, string exit, string type, double hours)
        {
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday);
            if (holiday)
                AddHoliday(idEmployee, Monday, false);
            // With exit 23:00 the day is 13 h, of which only 22:00-23:00 lies in the night window,
            // so 1.00; with exit 15:00 on a holiday all 5 h are holiday extra hours.
            AddPunches(idEmployee, Monday, "09:00", "13:00", "14:00", exit);

            Recalc(NewLogic(), idEmployee, Monday);

            Assert.Equal(hours.ToString("0.00"), Scalar("SELECT quantity FROM ExtraHours WHERE deletedAt IS NULL AND idEmployees = @id AND idTypeExtraHours = @type",
                new SqlParameter("@id", idEmployee), new SqlParameter("@type", type)));
        }

        // A night shift 22:00-06:00 belongs to the day it ends, which runs from 12:00 of the day before: its hours fall in the schedule.
        [Fact]
        public void NightShiftStartedTheDayBeforeCountsWhenOnlyTheScheduleTimeCounts()
        {
            // 22:00-06:00 of 8 h with no break, the day changing at 12:00 of the day before, so
            // Sunday 22:00 belongs to Monday.
            string idEmployee = AddScheduledEmployee(AddSchedule("22:00", "06:00", "08:00", null, null, "12:00", true), Monday);
            // Types are given explicitly because each day holds a single punch, and AddPunches
            // would make Monday's 06:00 an entry.
            AddPunchesOfType(idEmployee, Monday.AddDays(-1), Entry, "22:00");
            AddPunchesOfType(idEmployee, Monday, Exit, "06:00");

            // With WorkHoursOnlyInScheduleTime on, the test expects the full 22:00-06:00 to count
            // as 8 h.
            DataRow day = Recalc(NewLogic("WorkHoursOnlyInScheduleTime", "True"), idEmployee, Monday);

            Assert.Equal("8:00", HoursMinutes(day["efectiveWorkHours"]));
        }

        // A locked day of an absence is left out, and the day after it still gets its part.
        [Fact]
        public void AbsenceOverALockedDayStillCoversTheDayAfter()
        {
            Logic logic = NewLogic();
            DateTime[] days = { Monday, Monday.AddDays(1), Monday.AddDays(2) };
            string idEmployee = AddScheduledEmployee(AddSchedule(), days);
            // A WorkResume row with closed 1 locks Monday before the absence is posted.
            TestDatabase.Execute("INSERT INTO WorkResume (idWorkResume, idEmployee, date, closed) VALUES (@id, @idEmployee, @date, 1)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@date", Monday));

            var result = logic.Core.ProcessAbsencesToDB(idEmployee, Monday.AddHours(9), days[2].AddHours(18), AddReasonDiscountingTheExpectedHours(), "", true, true, "-1", false, "", true, false, out string idAbsences);

            // The returned values are expected to include -6, and only Tuesday and Wednesday to
            // get an absence id.
            Assert.Contains(-6, result.ToArray());
            Assert.Equal(2, idAbsences.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Length);
            // Tuesday, the day after the locked one, is expected to hold exactly one absence.
            Assert.Single(logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, days[1]).Rows);
        }

        // A past week of a week schedule short of its 40 h books the missing time as faults, 8 h a day from its last scheduled day back.
        [Fact]
        public void PastWeekShortOfItsHoursBooksTheMissingTimeAsFaults()
        {
            Logic logic = NewLogic("AutomaticApproveSystemFaults", "True");
            string idSchedule = AddSchedule();
            // Adding 40 h to 2001-01-01 rolls over into 16:00 of 2001-01-02, since the total
            // cannot fit in one time of day.
            Set("Schedules", idSchedule, "minWeekWorkHours", new DateTime(2001, 1, 1).AddHours(40));
            // Monday to Friday are scheduled and no punch is written, so the whole week is short
            // of its hours.
            string idEmployee = AddScheduledEmployee(idSchedule, Monday, Monday.AddDays(1), Monday.AddDays(2), Monday.AddDays(3), Monday.AddDays(4));
            // HasEmployeeSchedule supplies the schedule table that the week check takes; its other
            // outputs are not needed here.
            logic.Core.HasEmployeeSchedule(idEmployee, Monday, out DataTable dtSchedule, out _, out _);

            logic.Core.CheckAbsencesAndExtraHoursOnWeekSchedule(idEmployee, Monday, dtSchedule, logic.DbMethods.getEmployee(idEmployee));

            // Friday, the last scheduled day, is expected to hold exactly one absence, of the
            // missing-time reason.
            Assert.Equal(new[] { MissingTimeReason }, Column(logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, Monday.AddDays(4)), row => row["idReason"].ToString()));
        }

        // A quota of kind 6 given in the last 90 days is left as it is, and the quotas after it are still worked out.
        [Fact]
        public void QuotaGivenInTheLastNinetyDaysLeavesTheNextQuotasWorkedOut()
        {
            string idEmployee = AddEmployee();
            Set("Employees", idEmployee, "humanResourcesArea", "HR");
            // A kind 6 quota with value 2, starting three weeks before Monday.
            string given = AddQuota(idEmployee, Monday.AddDays(-21), 6, 2);
            // A values row dated 10 days before Monday marks the kind 6 quota as already given
            // within the last 90 days.
            TestDatabase.Execute(@"INSERT INTO EmployeesContingentValues (idEmployeesContingentValues, idEmployeesContingent, idEmployees, idContingent, startDate, endDate)
                SELECT @id, idEmployeesContingent, idEmployees, idContingent, @start, @start FROM EmployeesContingent WHERE idEmployeesContingent = @given",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@given", given), new SqlParameter("@start", Monday.AddDays(-10)));
            // The kind 1 quota, fixed at 3, starts after the given one.
            string fixedQuota = AddQuota(idEmployee, Monday.AddDays(-20), 1, 3);

            NewLogic().Core.CalcEmployeeContingent(idEmployee, null, Monday);

            // The fixed quota is expected to get its 3 h balance even though the given quota is
            // left as it is.
            Assert.Equal("3.00", Scalar("SELECT balanceHours FROM EmployeesContingentValues WHERE deletedAt IS NULL AND idEmployeesContingent = @id", new SqlParameter("@id", fixedQuota)));
        }

        // Extra hours over the week's cap are cut to nothing once the days before have used it up.
        [Fact]
        public void WeekCapOfExtraHoursLeavesNoneOnceTheEarlierDaysUsedItUp()
        {
            string idEmployee = AddScheduledEmployee(AddSchedule(), Monday, Monday.AddDays(1));
            // 09:00-13:00 and 14:00-19:30 make 9:30 worked, 1:30 over the 8 h, on each day.
            AddPunches(idEmployee, Monday, "09:00", "13:00", "14:00", "19:30");
            AddPunches(idEmployee, Monday.AddDays(1), "09:00", "13:00", "14:00", "19:30");
            // Monday is recalculated first with no cap, so its 1:30 is already saved when Tuesday
            // is worked out.
            Recalc(NewLogic(), idEmployee, Monday);

            // A new Logic is needed for the 1 h weekly cap because parameters are read only when
            // it is built; Monday's 1:30 has used it up.
            DataRow tuesday = Recalc(NewLogic("MaxExtraHoursWeek", "1"), idEmployee, Monday.AddDays(1));

            Assert.Equal("0:00", HoursMinutes(tuesday["extraHours"]));
        }

        // A week (40 h) or month (16 h) schedule puts the time worked over its total into the hour bank at the end of the period:
        // two days of 8 h + 1 h extra each give 2 h over the month; five such days give 5 h over the week.
        [Theory]
        [InlineData(true, 5, 300)]
        [InlineData(false, 2, 120)]
        public void WeekOrMonthScheduleBanksTheTimeOverItsTotal(bool week, int daysWorked, int bankedMinutes)
        {
            Logic logic = NewLogic("UseHourPackage", "True", "HourPackageDayToUse", "23456");
            string idSchedule = AddSchedule();
            // weekSchedule makes the total weekly, monthIsento monthly.
            Set("Schedules", idSchedule, week ? "weekSchedule" : "monthIsento", true);
            // 40 h rolls into the next day of 2001 as a DateTime; 16 h fits within 2001-01-01.
            Set("Schedules", idSchedule, week ? "minWeekWorkHours" : "minMonthWorkHours", new DateTime(2001, 1, 1).AddHours(week ? 40 : 16));
            var days = new DateTime[daysWorked];
            for (int i = 0; i < daysWorked; i++)
                days[i] = Monday.AddDays(i);
            string idEmployee = AddScheduledEmployee(idSchedule, days);
            Set("Employees", idEmployee, "hoursPackage", true);
            foreach (DateTime day in days)
                AddPunches(idEmployee, day, "09:00", "13:00", "14:00", "19:00");
            // Monday is at most the 7th, so Friday stays in the month; the week ends on Sunday,
            // the month on its last day.
            DateTime periodEnd = week ? Monday.AddDays(6) : new DateTime(Monday.Year, Monday.Month, 1).AddMonths(1).AddDays(-1);

            // Only the worked days are recalculated; the bank entry is expected on the period's
            // last day, looked up by its day and month.
            logic.Core.RecalcData(null, idEmployee, Monday, days[daysWorked - 1], false);

            Assert.Equal(bankedMinutes.ToString(), Scalar("SELECT total FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployee = @id AND day = @day AND month = @month",
                new SqlParameter("@id", idEmployee), new SqlParameter("@day", periodEnd.Day), new SqlParameter("@month", periodEnd.Month)));
        }

        /// <summary>
        /// A reason with discountFromExpectedHours set, named by its id and coded with the first
        /// eight characters of it, used by the absence tests above.
        /// </summary>
        private static string AddReasonDiscountingTheExpectedHours()
        {
            string idReason = TestDatabase.NewId();
            TestDatabase.Execute("INSERT INTO Reasons (idReasons, code, name, discountFromExpectedHours) VALUES (@id, @code, @id, 1)", new SqlParameter("@id", idReason), new SqlParameter("@code", idReason.Substring(0, 8)));
            return idReason;
        }
    }
}
