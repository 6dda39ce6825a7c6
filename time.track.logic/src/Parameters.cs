/*
 * Loads an account's settings from the database and exposes them as typed properties. The
 * constructor first fills AllAuxTab with the parameter, holiday, reason, audit-type, device,
 * department and employee tables. It then maps each parameter row onto the public property whose
 * name matches it without regard to case, converting the text by the property's type, and last
 * builds the department lookup. This order is needed because LoadConfigurationParametro and
 * LoadListDepartments only read tables that are already in AllAuxTab. A property with no usable
 * row keeps its initializer or type default, and LoadConfigurationParametro can be called again
 * later with a name to reload one setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace time.track.logic
{
    /// <summary>
    /// The account's settings. Each property is read from the Parameters table row whose name is
    /// the property's name (compared without case); a missing row keeps the default below.
    /// </summary>
    public class Parameters
    {
        // System user: the one the service acts as when no user is logged in.
        public UserAutentication UserAutentication { get; set; } = new UserAutentication { IdUser = "4a4ba34f-3395-4544-843c-db227dd9c1fb", IdEmployee = "" };

        /// <summary>
        /// Created by its initializer so the constructor can assign its tables right away.
        /// </summary>
        public AuxTab AllAuxTab { get; set; } = new AuxTab();

        /// <summary>
        /// The constructor does not set this, so it stays null unless a caller assigns it.
        /// ArrayList is not a type LoadConfigurationParametro converts, so a parameter row with
        /// this name changes nothing.
        /// </summary>
        public ArrayList AllDevices { get; set; }

        /// <summary>
        /// Left null by the constructor. A dictionary type is not among those
        /// LoadConfigurationParametro converts, so no parameter row can fill it.
        /// </summary>
        public Dictionary<string, string> AnvizSerialRelations { get; set; }

        /// <summary>
        /// Maps idDepartment to the department name. It starts empty, and LoadListDepartments
        /// replaces it with a new dictionary.
        /// </summary>
        public Dictionary<string, string> ListDepartments { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Each bool below starts as false and changes only when a parameter row of the same name
        /// has a non-empty value, which ConvertStringToBoolean reads.
        /// </summary>
        public bool AbsenceInNotApprove { get; set; }
        public bool AbsenceInNotFullWork { get; set; }
        public bool AccessTimeMovimentWithWorkCode { get; set; }
        public bool AddAbsenceIfBreakLongerThanDuration { get; set; }
        public bool AddAbsenceIfNoBreakMovements { get; set; }
        public bool AddAbsencesAndExtraHoursInExemptSchedules { get; set; }
        public bool AddMonthlyAbsence { get; set; }
        public bool AllDaysInReports { get; set; }
        public bool AllWorkingTimeOutsideTheSchedulePeriodIsConsideredExtraHours { get; set; }
        public bool AlwaysDiscountLateTime { get; set; }
        public bool ApprovalAbsencesRequired { get; set; }
        public bool ApprovalByLevels { get; set; }
        public bool ApprovalByLevelsAbsences { get; set; }
        public bool ApprovalByLevelsExtraHours { get; set; }
        public bool ApprovalByLevelsMoviments { get; set; }
        public bool ApprovalByLevelsVacations { get; set; }
        public bool ApprovalDeleteEmployeesRequired { get; set; }
        public bool ApprovalEditEmployeesRequired { get; set; }
        public bool ApprovalExtraHoursRequired { get; set; }
        public bool ApprovalLevelUp { get; set; }
        public bool ApprovalMovimentsRequired { get; set; }
        public bool ApprovalNewEmployeesRequired { get; set; }
        public bool ApprovalOlderVacationsRequired { get; set; }
        public bool ApprovalVacationsRequired { get; set; }
        public bool AutomaticAnalyseMovs { get; set; }
        public bool AutomaticApproveSystemFaults { get; set; }
        public bool AutomaticCloseTask { get; set; }
        public bool AutomaticOutOnDayEnd { get; set; }
        public bool AutomaticRecalcData { get; set; }
        public bool AutomaticStartAssiduity { get; set; }
        public bool BreakCountToLateTime { get; set; }
        public bool CompensatoryBreakCalculatedThroughRestHoursBetweenShifts { get; set; }
        public bool DiscountOneHourDinnerAfter20h { get; set; }
        public bool DiscountVacationsIfWork { get; set; }
        public bool ExtraHoursDiscountTolerancePeriod { get; set; }
        public bool ExtraHoursOnHolidaysGoesNormal { get; set; }
        public bool ExtraHoursOnSaturdayGoesNormal { get; set; }
        public bool ExtraHoursOnSundayGoesNormal { get; set; }
        public bool ExtraHoursSundayFullTime { get; set; }
        public bool FaultInCaseOfLateEntryOrEarlyExit { get; set; }
        public bool FaultInCaseOfLateEntryOrEarlyExitBreaks { get; set; }
        public bool FaultInCaseOfMissingFixedSchedule { get; set; }
        public bool FullEffectiveHours { get; set; }
        public bool HiddeExtraHours { get; set; }
        public bool HolidayAsNormalDayIfEmployeeHasSchedule { get; set; }
        public bool HourPackageDifferentValueSunday { get; set; }
        public bool HourPackageFixedValueSunday { get; set; }
        public bool HourPackageFullDayHoliday { get; set; }
        public bool HourPackageFullDaySunday { get; set; }
        public bool HourPackageHalfDaySunday { get; set; }
        public bool HourPackageNeedEmployeeJustification { get; set; }
        public bool HourPackageNotCountNightWork { get; set; }
        public bool HourPackageOnlyUnroundedTimeOfExtraHoursCounts { get; set; }
        public bool HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork { get; set; }
        public bool HourPackagePermitDiscountFullDayOfAbsence { get; set; }
        public bool HourPackageRoundHigher { get; set; }
        public bool HourPackageRoundLower { get; set; }
        public bool HourPackageRoundValues { get; set; }
        public bool HourPackageShowExtraHours { get; set; }
        public bool HourPackageUseAutomaticallyAbsences { get; set; }
        public bool HourPackageUseAutomaticallyDelays { get; set; }
        public bool HoursPackageAutomaticallyApproved { get; set; }
        public bool HoursPackageNegativeValues { get; set; }
        public bool IgnoreExtraHours { get; set; }
        public bool IgnoreHolidays { get; set; }
        public bool IgnoreSecondsOfMovements { get; set; }
        public bool MovementsInBreakToleranceCountToWork { get; set; }
        public bool MovementsInToleranceCountToWork { get; set; }
        public bool PortalUseDemo { get; set; }
        public bool ReduzirBancoHorasFerias { get; set; }
        public bool RejectedMovementsOutsideScheduleCreateMovementOnSchedule { get; set; }
        public bool RemoveToleranceTimeFromExtraHours { get; set; }
        public bool RequiredApprovalMovementsOutsideSchedule { get; set; }
        public bool RequiredNumberOfApprovals { get; set; }
        public bool RoundExtraHours { get; set; }
        public bool RoundExtraHoursUp { get; set; }
        public bool RoundParamExtraHours { get; set; }
        public bool ShowAbsencesColor { get; set; }
        public bool TimeBeforeOrAfterScheduleAsDayOff { get; set; }
        public bool ToleranceCountToLateEntry { get; set; }
        public bool ToleranceTimeDoesNotCountToEffectiveHours { get; set; }
        public bool UseHourPackage { get; set; }
        public bool UseMonitor { get; set; }
        public bool UseScheduleTimeIfMovementsInTolerancePeriod { get; set; }
        public bool VacationsAlertsWhenMovements { get; set; }
        public bool VacationsDifferentColorsWhenMovements { get; set; }
        public bool WorkHoursOnlyInScheduleTime { get; set; }

        // Days
        public int AutomaticallyApproveTaskManagementMovementsAfterXDays { get; set; }
        /// <summary>
        /// Like the other int settings, this is 0 unless a row sets it. Row values with a fraction
        /// are truncated, so "2,7" gives 2.
        /// </summary>
        public int TimeToCheckOnStart { get; set; }
        /// <summary>
        /// The only double setting, so it keeps its fraction: "22,5" becomes 22.5 because the comma
        /// is turned into a point before parsing.
        /// </summary>
        public double VacationsDays { get; set; }

        // Hours
        public int MaxExtraHoursMonth { get; set; }
        /// <summary>
        /// These limits are whole numbers. "-3.8" truncates toward zero to -3, and a value beyond
        /// the int range makes Convert.ToInt32 throw, which is logged and leaves the default.
        /// </summary>
        public int MaxExtraHoursNotWorkDays { get; set; }
        public int MaxExtraHoursWeek { get; set; }
        public int MaxExtraHoursWorkDays { get; set; }
        public int MaxExtraHoursYear { get; set; }

        // Minutes
        public int MaxAbsencesWorkDays { get; set; }
        public int MaxLateMonth { get; set; }
        public int MinExtraHoursWorkDays { get; set; }
        public int MinTimeForExtraHours { get; set; }
        public int MinWorkTimeOnDayWithoutScheduleToRemoveTime { get; set; }
        public int MinimumWokTimeOnDayOffToCountMeal { get; set; }
        public int MinimumWokTimeToCountMeal { get; set; }
        public int TimeToRemoveOnDayWithoutSchedule { get; set; }
        public int ToleranceNightWork { get; set; }
        public int ValueToDiscountFromExtraHours { get; set; }
        public int HourPackageFixedValueSundayMinutes { get; set; }
        public int HourPackageHolidayFixedValue { get; set; }
        public int HourPackageHolidayMinTimeToUseFixedValue { get; set; }
        public int HourPackageMaxDayMinutes { get; set; }
        public int HourPackageMaxDayMinutesNegative { get; set; }
        public int HourPackageMaxMonthMinutes { get; set; }
        public int HourPackageMaxMonthMinutesNegative { get; set; }
        public int HourPackageMaxMonthPass { get; set; }
        public int HourPackageMaxQuarterPass { get; set; }
        public int HourPackageMinDayMinutes { get; set; }
        public int HourPackageNumberOfMinutesToAccumulateForEachExtraHours { get; set; }
        public int HourPackageRoundValuesBlock { get; set; }
        public int HourPackageFirstToExtraHours { get; set; }
        public int HourPackageFirstToPackageHours { get; set; }

        // Seconds
        public int TimeBetweenAccessMovs { get; set; }
        public int TimeBetweenMovs { get; set; }

        // Percentages and counts
        public int HoursPackagePercent { get; set; }
        public int HourPackageFirstHourPercentage { get; set; }
        public int HourPackageSecondHourPercentage { get; set; }
        public int HourPackageThirdHourPercentage { get; set; }
        public int HourPackageSaturdayPercentage { get; set; }
        public int HourPackageSundayPercentage { get; set; }
        public int HourPackageHolidayPercentage { get; set; }
        public int NumberOfApprovals { get; set; }

        // Only the time of day is used: the night window runs from the start to the end on the next day.
        public DateTime ExtraHourNightShift { get; set; } = new DateTime(1800, 1, 1, 22, 0, 0);
        /// <summary>
        /// A row for either night-shift bound is parsed with Convert.ToDateTime in the invariant
        /// culture. A bare time such as "23:30" parses with the current date attached, which does
        /// not matter here because only the time is used.
        /// </summary>
        public DateTime ExtraHourNightShiftEnd { get; set; } = new DateTime(1800, 1, 1, 7, 0, 0);

        // Day codes "1".."7" (Sunday..Saturday), "8" holiday
        public string HourPackageDayToUse { get; set; } = "";
        /// <summary>
        /// Both day lists default to empty. A row can't clear them back to "", because empty values
        /// are skipped.
        /// </summary>
        public string HourPackageDayToUseNegative { get; set; } = "";
        public string HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours { get; set; } = "";

        // HTML colours
        public string ApprovalsBackColor { get; set; } = "";
        public string ApprovalsTextColor { get; set; } = "";
        public string ExceptionsBackColor { get; set; } = "";
        public string ExceptionsTextColor { get; set; } = "";
        public string HolidaysBackColor { get; set; } = "";
        public string HolidaysTextColor { get; set; } = "";
        public string VacationsBackColor { get; set; } = "";
        public string VacationsBackColorWhenMovements { get; set; } = "";
        public string VacationsTextColor { get; set; } = "";
        public string VacationsTextColorWhenMovements { get; set; } = "";
        public string WeekendsBackColor { get; set; } = "";
        public string WeekendsTextColor { get; set; } = "";

        /// <summary>
        /// Defaults to empty. Like every string setting, it takes the row's value trimmed of
        /// surrounding spaces.
        /// </summary>
        public string IpServer { get; set; } = "";

        // E-mail server (SMTP) the alert e-mails are sent through
        public string SmtpServer { get; set; } = "127.0.0.1";
        /// <summary>
        /// Port 25 is used when no row sets it. A row value such as "587" replaces it through the
        /// int conversion.
        /// </summary>
        public int SmtpPort { get; set; } = 25;
        /// <summary>
        /// False unless a parameter row turns it on.
        /// </summary>
        public bool SmtpEnableSsl { get; set; }
        public string SmtpUser { get; set; } = "";
        public string SmtpPassword { get; set; } = "";
        public string EmailFrom { get; set; } = "timetrack@localhost";

        /// <summary>
        /// Reads the auxiliary tables and the parameters of the account.
        /// </summary>
        public Parameters(DataLayer.DataLayer dbMethods)
        {
            // The parameters table has to be in AllAuxTab before LoadConfigurationParametro runs
            // below. If it comes back null, every setting keeps its default.
            AllAuxTab.Parameters = dbMethods.getAllParameters();
            AllAuxTab.Holidays = dbMethods.getAllHolidays();
            AllAuxTab.Reasons = dbMethods.getAllReasons();
            AllAuxTab.SystemAuditType = dbMethods.getAllSystemAuditType();
            AllAuxTab.Devices = dbMethods.getAllDevices();
            // These lookups use the system user's IdUser. The UserAutentication initializer runs
            // before the constructor body, so the id is already set here.
            AllAuxTab.Departments = dbMethods.getAllDepartments(UserAutentication.IdUser);
            AllAuxTab.Employees = dbMethods.getAllEmployeesDetails(UserAutentication.IdUser, false, false);

            // The empty name asks for all rows to be applied.
            LoadConfigurationParametro("");
            // This runs after Departments is loaded, because it reads only that table.
            LoadListDepartments();
        }

        /// <summary>
        /// Sets the properties from AllAuxTab.Parameters: every row when name is "", else only
        /// the row of that name.
        /// </summary>
        public void LoadConfigurationParametro(string name)
        {
            // With no parameters table there is nothing to apply, and all current values stay.
            if (AllAuxTab.Parameters == null)
                return;

            foreach (DataRow row in AllAuxTab.Parameters.Rows)
            {
                string parameterName = row["name"].ToString();
                // A non-empty name skips every other row. For example, "usemonitor" still matches
                // a row named "UseMonitor".
                if (name != "" && !parameterName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    continue;

                // The lookup covers public instance properties and ignores case. A row whose name
                // matches no property is skipped without a log entry.
                PropertyInfo property = GetType().GetProperty(parameterName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                string value = row["value"].ToString().Trim();
                // An empty or all-space value leaves the property as it was, so a row can't set a
                // setting to "".
                if (property == null || value == "")
                    continue;

                // A failed conversion affects only this row. The loop goes on, and properties
                // already set in it keep their new values.
                try
                {
                    // The property type picks the conversion. An int parses the number with ','
                    // read as '.', then truncates it, so "7,9" gives 7 and "1,234.5" fails to
                    // parse. A double keeps its fraction, a DateTime is read in the invariant
                    // culture, and a string takes the trimmed text. Other types are left
                    // untouched.
                    if (property.PropertyType == typeof(bool))
                        property.SetValue(this, ConvertStringToBoolean(value));
                    else if (property.PropertyType == typeof(int))
                        property.SetValue(this, Convert.ToInt32(Math.Truncate(double.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture))));
                    else if (property.PropertyType == typeof(double))
                        property.SetValue(this, double.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture));
                    else if (property.PropertyType == typeof(DateTime))
                        property.SetValue(this, Convert.ToDateTime(value, CultureInfo.InvariantCulture));
                    else if (property.PropertyType == typeof(string))
                        property.SetValue(this, value);
                }
                catch (Exception e)
                {
                    // The name and the raw value are both logged, and the property keeps the value
                    // it had before this row.
                    utils.Shared.Log.Error("Error loading parameter " + parameterName + " with value '" + value + "'", e);
                }
            }
        }

        /// <summary>
        /// Rebuilds ListDepartments (idDepartment, name) from AllAuxTab.Departments.
        /// </summary>
        public void LoadListDepartments()
        {
            // A new dictionary drops entries from an earlier load. If Departments is null, the
            // result is an empty map rather than a stale one.
            ListDepartments = new Dictionary<string, string>();
            if (AllAuxTab.Departments == null)
                return;

            // When two rows share an idDepartment, the indexer keeps the later row's name.
            foreach (DataRow row in AllAuxTab.Departments.Rows)
                ListDepartments[row["idDepartment"].ToString()] = row["name"].ToString();
        }

        /// <summary>
        /// False is passed as the second argument. Which strings count as true is decided by
        /// Utils.GetBoolFromString.
        /// </summary>
        public bool ConvertStringToBoolean(string value)
        {
            return Utils.GetBoolFromString(value, false);
        }

        /// <summary>
        /// The value of a name/value parameter row as a bool.
        /// </summary>
        public bool ConvertToBolean(DataRow row)
        {
            // The row must have a "value" column. A DBNull value turns into "" through ToString
            // before conversion.
            return ConvertStringToBoolean(row["value"].ToString());
        }
    }

    /// <summary>
    /// Tables read once and kept for the lookups of Core.
    /// </summary>
    public class AuxTab
    {
        /// <summary>
        /// The name/value rows that LoadConfigurationParametro maps onto the Parameters properties.
        /// </summary>
        public DataTable Parameters { get; set; }
        public DataTable Employees { get; set; }
        public DataTable Holidays { get; set; }
        public DataTable Devices { get; set; }
        /// <summary>
        /// The idDepartment and name columns of these rows are what LoadListDepartments copies into
        /// ListDepartments.
        /// </summary>
        public DataTable Departments { get; set; }
        public DataTable Reasons { get; set; }
        public DataTable SystemAuditType { get; set; }
    }

    /// <summary>
    /// Pairs a user id with an employee id. The default instance in Parameters has an empty
    /// IdEmployee.
    /// </summary>
    public class UserAutentication
    {
        public string IdUser { get; set; }
        public string IdEmployee { get; set; }
    }
}
