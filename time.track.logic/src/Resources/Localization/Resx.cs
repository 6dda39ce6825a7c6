/*
 * Exposes the localized texts of the time-tracking logic as static string properties. Each
 * property reads one entry, by a fixed key, through a single ResourceManager that is created
 * lazily. The first property read builds the manager, and every later read reuses it. Each lookup
 * follows the current thread's UI culture and falls back to the neutral resources when a culture
 * has no entry for the key.
 */
namespace time.track.logic.Resources.Localization
{
    /// <summary>
    /// Strongly typed access to the strings in Resx.resx.
    /// </summary>
    public class Resx
    {
        /// <summary>
        /// Cached manager shared by every property of the class. It stays null until the
        /// ResourceManager getter first runs, then is kept for the life of the process.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Single path through which all the string properties below resolve their text. The
        /// manager loads culture-specific resource sets on demand and caches them per culture, so
        /// only the first read in each culture pays the loading cost.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Built only on first use. Later reads skip construction and reuse the same
                // manager with its per-culture cache.
                if (resourceMan == null)
                {
                    // Manifest name of Resources/Localization/Resx.resx (the project links it without src/) under the project's root namespace.
                    resourceMan = new global::System.Resources.ResourceManager("time.track.logic.Resources.Localization.Resx", typeof(Resx).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The lookup runs again on every read, with no per-property cache. If CurrentUICulture
        /// changes between two reads of the same property, the second read returns the other
        /// culture's text.
        /// </summary>
        public static string AllF
        {
            // The key is a separate string literal, not derived from the property name. Renaming
            // the property does not change which resource entry is read, and the literal must
            // match the entry in Resx.resx exactly, since keys are compared case-sensitively by
            // default.
            get { return ResourceManager.GetString("AllF"); }
        }

        public static string CannotSelectMoreDaysThanTheDaysYouHaveAvailable
        {
            get { return ResourceManager.GetString("CannotSelectMoreDaysThanTheDaysYouHaveAvailable"); }
        }

        public static string Code
        {
            get { return ResourceManager.GetString("Code"); }
        }

        public static string DoesNotHaveNecessaryQuotaToUseAbsence
        {
            get { return ResourceManager.GetString("DoesNotHaveNecessaryQuotaToUseAbsence"); }
        }

        public static string DurationOfTheInterval
        {
            get { return ResourceManager.GetString("DurationOfTheInterval"); }
        }

        public static string Employees
        {
            get { return ResourceManager.GetString("Employees"); }
        }

        public static string EndDate
        {
            get { return ResourceManager.GetString("EndDate"); }
        }

        public static string EndOfInterval
        {
            get { return ResourceManager.GetString("EndOfInterval"); }
        }

        public static string EndTime
        {
            get { return ResourceManager.GetString("EndTime"); }
        }

        public static string ErrorCreatingFile
        {
            get { return ResourceManager.GetString("ErrorCreatingFile"); }
        }

        public static string ErrorImportingFile
        {
            get { return ResourceManager.GetString("ErrorImportingFile"); }
        }

        public static string ExtraHours
        {
            get { return ResourceManager.GetString("ExtraHours"); }
        }

        public static string FileCreatedSuccess
        {
            get { return ResourceManager.GetString("FileCreatedSuccess"); }
        }

        public static string GroupColumns
        {
            get { return ResourceManager.GetString("GroupColumns"); }
        }

        /// <summary>
        /// Long keys like this one are read the same way as short ones; the key length has no
        /// effect on the lookup.
        /// </summary>
        public static string HaveSelectedMoreDaysThanAllowedToBeAbleToUseThisAbsenceReason
        {
            get { return ResourceManager.GetString("HaveSelectedMoreDaysThanAllowedToBeAbleToUseThisAbsenceReason"); }
        }

        public static string Import
        {
            get { return ResourceManager.GetString("Import"); }
        }

        public static string IntervalCode
        {
            get { return ResourceManager.GetString("IntervalCode"); }
        }

        public static string JustifyAbsences
        {
            get { return ResourceManager.GetString("JustifyAbsences"); }
        }

        public static string Load
        {
            get { return ResourceManager.GetString("Load"); }
        }

        public static string MissedWork
        {
            get { return ResourceManager.GetString("MissedWork"); }
        }

        public static string MissingMovements
        {
            get { return ResourceManager.GetString("MissingMovements"); }
        }

        public static string ModuleNotPurchased
        {
            get { return ResourceManager.GetString("ModuleNotPurchased"); }
        }

        /// <summary>
        /// The key "Name" resolves against Resx.resx only. It is unrelated to any member or type
        /// named Name elsewhere, because the string literal alone selects the entry.
        /// </summary>
        public static string Name
        {
            get { return ResourceManager.GetString("Name"); }
        }

        public static string Next
        {
            get { return ResourceManager.GetString("Next"); }
        }

        public static string NoData
        {
            get { return ResourceManager.GetString("NoData"); }
        }

        public static string NoDataForPages
        {
            get { return ResourceManager.GetString("NoDataForPages"); }
        }

        public static string NotHaveTheMinimumNumberOfDaysSelectedToUseThisAbsence
        {
            get { return ResourceManager.GetString("NotHaveTheMinimumNumberOfDaysSelectedToUseThisAbsence"); }
        }

        public static string Number
        {
            get { return ResourceManager.GetString("Number"); }
        }

        /// <summary>
        /// The value is returned exactly as stored. Any placeholders it may contain are not filled
        /// in here, so callers that format it must supply their own arguments.
        /// </summary>
        public static string Page02Records
        {
            get { return ResourceManager.GetString("Page02Records"); }
        }

        public static string PortalInDemoModeTheDataPresentedMayNotComplyWithTheFiltersApplied
        {
            get { return ResourceManager.GetString("PortalInDemoModeTheDataPresentedMayNotComplyWithTheFiltersApplied"); }
        }

        public static string Previous
        {
            get { return ResourceManager.GetString("Previous"); }
        }

        public static string Refresh
        {
            get { return ResourceManager.GetString("Refresh"); }
        }

        public static string ReportFaultsAndExceptions
        {
            get { return ResourceManager.GetString("ReportFaultsAndExceptions"); }
        }

        public static string SAPImportSchedules
        {
            get { return ResourceManager.GetString("SAPImportSchedules"); }
        }

        public static string SAPImportVacations
        {
            get { return ResourceManager.GetString("SAPImportVacations"); }
        }

        public static string SeeReport
        {
            get { return ResourceManager.GetString("SeeReport"); }
        }

        public static string StartDate
        {
            get { return ResourceManager.GetString("StartDate"); }
        }

        public static string StartOfInterval
        {
            get { return ResourceManager.GetString("StartOfInterval"); }
        }

        public static string StartTime
        {
            get { return ResourceManager.GetString("StartTime"); }
        }

        public static string Synchronized
        {
            get { return ResourceManager.GetString("Synchronized"); }
        }

        public static string TheEmployeeHasNoBalanceToUseThisAbsence
        {
            get { return ResourceManager.GetString("TheEmployeeHasNoBalanceToUseThisAbsence"); }
        }

        public static string TheStartDateMayNotExceedTheEndDate
        {
            get { return ResourceManager.GetString("TheStartDateMayNotExceedTheEndDate"); }
        }

        public static string TheTableHasNoData
        {
            get { return ResourceManager.GetString("TheTableHasNoData"); }
        }

        public static string TheoreticalHours
        {
            get { return ResourceManager.GetString("TheoreticalHours"); }
        }

        /// <summary>
        /// This key and the next few differ only in a word or two. Each getter reads solely its own
        /// literal, so each message needs its own entry under its exact spelling.
        /// </summary>
        public static string ThereAreNoEmployeeScalesToSynchronizeUseTheRefreshButton
        {
            get { return ResourceManager.GetString("ThereAreNoEmployeeScalesToSynchronizeUseTheRefreshButton"); }
        }

        public static string ThereAreNoSyncDepartmentsUseTheUpdateButton
        {
            get { return ResourceManager.GetString("ThereAreNoSyncDepartmentsUseTheUpdateButton"); }
        }

        public static string ThereAreNoSyncSchedulesUseTheUpdateButton
        {
            get { return ResourceManager.GetString("ThereAreNoSyncSchedulesUseTheUpdateButton"); }
        }

        public static string ThereAreNoVacationsToSynchronizeUseTheRefreshButton
        {
            get { return ResourceManager.GetString("ThereAreNoVacationsToSynchronizeUseTheRefreshButton"); }
        }

        public static string ThereArentDataToGenerateTheReport
        {
            get { return ResourceManager.GetString("ThereArentDataToGenerateTheReport"); }
        }

        public static string ThereArentEmployeesToSynchronizeUseTheRefreshButton
        {
            get { return ResourceManager.GetString("ThereArentEmployeesToSynchronizeUseTheRefreshButton"); }
        }

        public static string Vacations
        {
            get { return ResourceManager.GetString("Vacations"); }
        }

        public static string WereImported
        {
            get { return ResourceManager.GetString("WereImported"); }
        }

        public static string YouAreNotAllowedToAccessThisPage
        {
            get { return ResourceManager.GetString("YouAreNotAllowedToAccessThisPage"); }
        }

        /// <summary>
        /// GetString returns null when neither the current UI culture nor the neutral resources
        /// hold the key. In that case this getter yields null instead of throwing, and a caller
        /// that passes the value to string.Format would then fail there.
        /// </summary>
        public static string YouMustSelectAtLeastOneEmployee
        {
            get { return ResourceManager.GetString("YouMustSelectAtLeastOneEmployee"); }
        }
    }
}
