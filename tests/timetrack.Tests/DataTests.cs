/*
 * Checks the Data classes (Employees, Alarm, Alerts, Skills) against a live database reached
 * through TestDatabase.ConnectionString. Each test seeds the rows it needs either through
 * TestDatabase.Execute or through the Data method under test. It then reads the result back
 * through a second Data method, or through a raw TestDatabase.Query when the stored form matters.
 * Assertions filter by the ids and names the test created, so rows left by other tests or earlier
 * runs don't change the outcome.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Data;
using Xunit;

namespace timetrack.Tests
{
    // The Data classes against the test database: each test writes its own rows with fresh ids.
    public class DataTests
    {
        /// <summary>
        /// Employees is built without a connection, and SetConnection has to run before any of its
        /// queries. The other Data classes used below take the connection string in their
        /// constructors instead.
        /// </summary>
        private static Employees NewEmployees()
        {
            var employees = new Employees();
            employees.SetConnection(TestDatabase.ConnectionString);
            return employees;
        }

        [Fact]
        public void NewAlarmIsListedAndThenUpdatedInPlace()
        {
            var alarm = new Alarm(TestDatabase.ConnectionString);
            // The fresh id makes the name unique, so the alarm can be told apart from any other
            // alarm in the shared table.
            string name = "alarm " + TestDatabase.NewId();

            // Passing "-1" as the id makes newOrUpdateAlarm insert a row and return the new id,
            // which the filter on the next line relies on.
            string idAlarm = alarm.newOrUpdateAlarm("-1", name, "08:30", new DateTime(2024, 1, 2), 1, 1, "12345", 10, true, "", 1);
            // Exactly one matching row shows that the insert added a single alarm and that
            // getAllAlarm(true) includes it.
            Assert.Single(alarm.getAllAlarm(true).Select("idAlarm = '" + idAlarm + "'"));

            // With an existing id the same method updates that row and returns "0" rather than an
            // id.
            Assert.Equal("0", alarm.newOrUpdateAlarm(idAlarm, name + " changed", "09:00", new DateTime(2024, 1, 2), 1, 1, "12345", 10, false, "", 1));
            // Reading back by the original id proves that the name and time changed on the same
            // row rather than on a second alarm.
            DataRow row = alarm.getAlarmById(idAlarm).Rows[0];
            Assert.Equal(name + " changed", row["name"].ToString());
            Assert.Equal("09:00", row["time"].ToString());
        }

        [Fact]
        public void VacationIsReadBackUpdatedAndUnlinkedFromTheEmployee()
        {
            Employees employees = NewEmployees();
            string idEmployee = TestDatabase.AddEmployee(TestDatabase.AddDepartment());
            var start = new DateTime(2024, 8, 5);
            // The end falls on the last second of its day, so the period covers the whole final
            // day.
            var end = new DateTime(2024, 8, 9, 23, 59, 59);

            // AddVacation only creates the vacation row. The employee link is made by the next
            // call, and the period query after it finds the vacation only through that link.
            string idVacations = employees.AddVacation(start, end, 5, "summer", false, "", false);
            employees.AddEmployeeVacations(idEmployee, idVacations);
            Assert.Equal(idVacations, employees.getEmployeeVacationsByPeriodToApprove(idEmployee, start, end).Tables[0].Rows[0]["idVacations"].ToString());

            // The update lowers the days from 5 to 4.5 and marks the vacation approved; the month
            // read on the next line checks both values.
            employees.UpdateVacations(idVacations, start, end, 4.5, "summer", true, "");
            DataTable month = employees.GetEmployeeMonthVacations(idEmployee, 2024, 8).Tables[0];
            // The value is compared as a decimal, so the half day must survive the round trip
            // rather than being rounded to a whole number.
            Assert.Equal(4.5m, Convert.ToDecimal(month.Rows[0]["numberDays"]));
            Assert.True(Convert.ToBoolean(month.Rows[0]["approved"]));

            // Only the employee link is removed here, yet GetEmployeeVacations(idEmployee, true)
            // then returns no rows, because it reaches vacations through that link.
            employees.DelEmployeeVacations(idEmployee, idVacations);
            Assert.Empty(employees.GetEmployeeVacations(idEmployee, true).Tables[0].Rows);
        }

        [Fact]
        public void AbsenceGivenByReasonNameIsStoredWithThatReasonAndSoftDeleted()
        {
            Employees employees = NewEmployees();
            string idEmployee = TestDatabase.AddEmployee(TestDatabase.AddDepartment());
            string idReason = TestDatabase.NewId();
            string reasonName = "reason " + idReason;
            // The reason is inserted directly, so its id is known and can be compared with what
            // AddAbsence stores.
            TestDatabase.Execute("INSERT INTO Reasons (idReasons, name) VALUES (@id, @name)", new SqlParameter("@id", idReason), new SqlParameter("@name", reasonName));
            var start = new DateTime(2024, 3, 4, 9, 0, 0);
            var end = new DateTime(2024, 3, 4, 18, 0, 0);

            // The reason is passed as its name in upper case rather than as its id, and the
            // assertion on idReason below shows AddAbsence resolves it to the matching Reasons
            // row.
            string idAbsences = employees.AddAbsence(start, end, 1, reasonName.ToUpper(), "doctor", true, 0, 0, idEmployee, true);
            // AddAbsence is given idEmployee, but the EmployeeAbsences link is inserted here
            // because the read-back methods below find absences through that link.
            TestDatabase.Execute("INSERT INTO EmployeeAbsences (idEmployeeAbsences, idEmployee, idAbsences) VALUES (@id, @idEmployee, @idAbsences)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idAbsences", idAbsences));

            // The range runs from midnight of the absence's day to midnight of the next day, so
            // the 9:00–18:00 absence lies inside it.
            DataRow row = employees.GetEmployeeDatePeriodAbsences(idEmployee, start.Date, end.Date.AddDays(1)).Tables[0].Rows[0];
            Assert.Equal(idAbsences, row["idAbsences"].ToString());
            Assert.Equal(idReason, row["idReason"].ToString());

            employees.DelAbsences(idAbsences);
            // After DelAbsences the month query returns nothing, even though the EmployeeAbsences
            // link inserted above is still there.
            Assert.Empty(employees.GetEmployeeMonthAbsences(idEmployee, 2024, 3, "").Tables[0].Rows);
        }

        [Fact]
        public void DateOfBirthIsStoredEncryptedAndReadBackDecrypted()
        {
            Employees employees = NewEmployees();
            string idEmployee = TestDatabase.AddEmployee(TestDatabase.AddDepartment());

            // 4711 and "rh1" are arbitrary; the assertions below only look at the date of birth.
            employees.UpdateEmployee(idEmployee, 4711, "Ana", new DateTime(1980, 5, 4), true, "rh1", 2);

            // The column is read raw, bypassing Employees, to see the form in which the value is
            // stored.
            string stored = TestDatabase.Query("SELECT dateBirth FROM Employees WHERE idEmployees = @id", new SqlParameter("@id", idEmployee)).Rows[0][0].ToString();
            // The stored text differing from the plain yyyy-MM-dd HH:mm:ss form, while
            // GetEmployeeFromId returns that plain form, places both the encoding on write and the
            // decoding on read inside Employees.
            Assert.NotEqual("1980-05-04 00:00:00", stored);
            Assert.Equal("1980-05-04 00:00:00", employees.GetEmployeeFromId(idEmployee, true).Rows[0]["dateBirth"].ToString());
        }

        [Fact]
        public void UserWithDepartmentsSeesOnlyAbsencesOfThoseDepartments()
        {
            Employees employees = NewEmployees();
            string idDepartment = TestDatabase.AddDepartment();
            string idOwnEmployee = TestDatabase.AddEmployee(idDepartment);
            // The second employee gets a department of its own, which the user is never linked to.
            string idOtherEmployee = TestDatabase.AddEmployee(TestDatabase.AddDepartment());
            string idRoles = TestDatabase.NewId();
            string idUsers = TestDatabase.NewId();
            // The role is created with onlyIsData = 0 and reuses its id as its name, which keeps
            // it unique.
            TestDatabase.Execute("INSERT INTO Roles (idRoles, name, onlyIsData) VALUES (@id, @id, 0)", new SqlParameter("@id", idRoles));
            TestDatabase.Execute("INSERT INTO Users (idUsers, username, idEmployees, idRoles) VALUES (@id, @id, @idEmployees, @idRoles)",
                new SqlParameter("@id", idUsers), new SqlParameter("@idEmployees", idOwnEmployee), new SqlParameter("@idRoles", idRoles));
            // This UsersDepartments row is what limits the user to the first department.
            TestDatabase.Execute("INSERT INTO UsersDepartments (idUsersDepartments, idUsers, idDepartment) VALUES (@id, @idUsers, @idDepartment)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idUsers", idUsers), new SqlParameter("@idDepartment", idDepartment));
            string idReason = TestDatabase.NewId();
            // The reason's name is its id, which keeps it unique; AddLinkedAbsence passes that
            // value to AddAbsence.
            TestDatabase.Execute("INSERT INTO Reasons (idReasons, name) VALUES (@id, @id)", new SqlParameter("@id", idReason));
            var day = new DateTime(2023, 11, 6, 9, 0, 0);
            string ownAbsence = AddLinkedAbsence(employees, idOwnEmployee, idReason, day);
            string otherAbsence = AddLinkedAbsence(employees, idOtherEmployee, idReason, day);

            // Given idUsers, GetAllAbsencesWDetailsDates narrows the absences of the day to the
            // departments linked to that user.
            DataTable seen = employees.GetAllAbsencesWDetailsDates(day.Date, day.Date.AddDays(1), idUsers, 0).Tables[0];

            Assert.Single(seen.Select("idAbsences = '" + ownAbsence + "'"));
            // The other employee's absence falls on the same day with the same reason, so only the
            // department filter can leave it out.
            Assert.Empty(seen.Select("idAbsences = '" + otherAbsence + "'"));
        }

        /// <summary>
        /// Adds an 8-hour absence starting at day and links it to the employee through
        /// EmployeeAbsences, since the queries under test find absences only through that table;
        /// returns the absence id.
        /// </summary>
        private static string AddLinkedAbsence(Employees employees, string idEmployee, string idReason, DateTime day)
        {
            // Here the reason goes in as the value that is both id and name of the reason inserted
            // by the calling test.
            string idAbsences = employees.AddAbsence(day, day.AddHours(8), 1, idReason, "", true, 0, 0, idEmployee, true);
            TestDatabase.Execute("INSERT INTO EmployeeAbsences (idEmployeeAbsences, idEmployee, idAbsences) VALUES (@id, @idEmployee, @idAbsences)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idAbsences", idAbsences));
            return idAbsences;
        }

        // Text with a quote (an alert's name and template, a mailbox message) is stored and found as typed.
        [Fact]
        public void TextWithAQuoteIsStoredInTheAlertsAndTheMailBox()
        {
            var alerts = new Alerts(TestDatabase.ConnectionString);
            // The apostrophe in the name is the case under test: the name must be stored and later
            // found by exactly this text.
            string name = "Employee's late " + TestDatabase.NewId(), idAlertType = TestDatabase.NewId();
            // As with alarms, "-1" makes newOrUpdateAlerts insert and return the new id; the body
            // template also carries an apostrophe.
            string idAlerts = alerts.newOrUpdateAlerts("-1", idAlertType, name, "08:00", new DateTime(2024, 1, 2), 1, 0, "", true, "Late", "{name} didn't punch", false, "", "", false, 0, "",
                new DateTime(2024, 1, 1), "", "", false, false, false, false, false, false);
            // Looking the alert up by its quoted name, then comparing the template, checks both
            // texts on the way in and on the way out.
            Assert.Equal("{name} didn't punch", alerts.getAlertsByName(name).Rows[0]["employeesBodyTemplate"].ToString());

            // An update by id returns "0". The new name adds parentheses and a second apostrophe,
            // and the template is emptied.
            Assert.Equal("0", alerts.newOrUpdateAlerts(idAlerts, idAlertType, name + " (O'Neill)", "08:00", new DateTime(2024, 1, 2), 1, 0, "", true, "Late", "", false, "", "", false, 0, "",
                new DateTime(2024, 1, 1), "", "", false, false, false, false, false, false));
            // The lookup by the new name returns the same idAlerts, so the update renamed the
            // alert and did not add a second one.
            Assert.Equal(idAlerts, alerts.getAlertsByName(name + " (O'Neill)").Rows[0]["idAlerts"].ToString());

            string message = "Request of O'Neill " + TestDatabase.NewId();
            // AddMailBox returns 1 for this single insert; the message text carries an apostrophe
            // and a fresh id, so it is unique.
            Assert.Equal(1, alerts.AddMailBox(TestDatabase.NewId(), TestDatabase.NewId(), DateTime.Now, message, false));
            // CheckDuplicateMailBox matches on the message text, so exactly one row means the
            // quoted text was stored unchanged.
            Assert.Single(alerts.CheckDuplicateMailBox(message).Rows);
        }

        // Of the employees with a skill, those on the scale of the day are working.
        [Fact]
        public void EmployeesOfASkillNotWorkingLeaveOutThoseOnTheScaleOfTheDay()
        {
            string idSkill = TestDatabase.NewId(), idDepartment = TestDatabase.AddDepartment();
            string free = TestDatabase.AddEmployee(idDepartment), working = TestDatabase.AddEmployee(idDepartment);
            // Both employees get the same fresh skill, so the skill query can return only these
            // two.
            foreach (string idEmployee in new[] { free, working })
                TestDatabase.Execute("INSERT INTO EmployeeSkill (idEmployeeSkill, idEmployee, idSkill) VALUES (@id, @idEmployee, @idSkill)",
                    new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@idSkill", idSkill));
            var day = new DateTime(2024, 3, 4);
            // Only the working employee has a Scale row for the day, which is what removes them
            // from the result.
            TestDatabase.Execute("INSERT INTO Scale (idScale, idEmployees, date) VALUES (@id, @idEmployee, @date)",
                new SqlParameter("@id", TestDatabase.NewId()), new SqlParameter("@idEmployee", working), new SqlParameter("@date", day));

            DataTable notWorking = new Skills(TestDatabase.ConnectionString).GetEmployeeNotWorkingSkill(idSkill, day);

            // Single() fails on zero or on two rows, so this checks both that the free employee is
            // returned and that the working one is not; column 0 holds the employee id.
            Assert.Equal(free, notWorking.Rows.Cast<DataRow>().Single()[0].ToString());
        }

        [Fact]
        public void FailingBatchReturnsMinusOne()
        {
            // Given a batch that fails in the database, ExecuteQueries reports -1 instead of
            // throwing.
            Assert.Equal(-1, new Alarm(TestDatabase.ConnectionString).ExecuteQueries("UPDATE NoSuchTable SET name = 'x'", false));
        }
    }
}
