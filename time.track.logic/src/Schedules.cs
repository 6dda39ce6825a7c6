/*
 * Holds one schedule profile, loaded by id in the constructor from the first row that GetSchedule
 * returns, with its breaks built later for a given day. When the lookup returns no row, only the
 * id is set. Every time then stays DateTime.MinValue and every flag stays false.
 */
using System;
using System.Collections;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// A schedule profile read from the database. The hours are times of day (tolerances are
    /// durations stored as times of day); the breaks get real dates from LoadScheduleBreaks.
    /// </summary>
    public class Schedules
    {
        private readonly Logic _logic;

        public string IdSchedules { get; private set; }
        public DateTime EntryHour { get; set; }
        public DateTime ExitHour { get; set; }
        public DateTime StartEntryHour { get; private set; }
        public DateTime StopEntryHour { get; private set; }
        public DateTime StartExitHour { get; private set; }
        public DateTime StopExitHour { get; private set; }
        public DateTime MinWorkHours { get; private set; }
        public DateTime HourToChangeDaySchedule { get; private set; }
        public bool StartPreviousDay { get; private set; }
        public bool IsIsento { get; private set; }
        public bool Fixed1 { get; private set; }
        public DateTime FixedStart1 { get; private set; }
        public DateTime FixedStop1 { get; private set; }
        public bool Fixed2 { get; private set; }
        public DateTime FixedStart2 { get; private set; }
        public DateTime FixedStop2 { get; private set; }

        /// <summary>
        /// Breaks of the schedule (Breaks), filled by LoadScheduleBreaks.
        /// </summary>
        public ArrayList BreaksList { get; private set; } = new ArrayList();

        public Schedules(Logic logic, string idSchedule)
        {
            _logic = logic;
            IdSchedules = idSchedule;

            DataTable dtSchedule = _logic.DbMethods.GetSchedule(idSchedule);
            // A null table or an empty one is tolerated here, so constructing a Schedules never
            // fails on an unknown id. Callers can detect that case only by the default values.
            if (dtSchedule != null && dtSchedule.Rows.Count > 0)
            {
                DataRow row = dtSchedule.Rows[0];
                EntryHour = ToDateTime(row["entryHour"]);
                ExitHour = ToDateTime(row["exitHour"]);
                StartEntryHour = ToDateTime(row["startEntryHour"]);
                StopEntryHour = ToDateTime(row["stopEntryHour"]);
                StartExitHour = ToDateTime(row["startExitHour"]);
                StopExitHour = ToDateTime(row["stopExitHour"]);
                MinWorkHours = ToDateTime(row["minWorkHours"]);
                HourToChangeDaySchedule = ToDateTime(row["hourToChangeDay"]);
                // Flags go through ToBoolean and times through ToDateTime. A NULL column in the
                // row therefore becomes false or DateTime.MinValue instead of raising an
                // exception.
                StartPreviousDay = ToBoolean(row["startPreviousDay"]);
                IsIsento = ToBoolean(row["isento"]);
                Fixed1 = ToBoolean(row["fixed1"]);
                FixedStart1 = ToDateTime(row["fixedStart1"]);
                FixedStop1 = ToDateTime(row["fixedStop1"]);
                Fixed2 = ToBoolean(row["fixed2"]);
                FixedStart2 = ToDateTime(row["fixedStart2"]);
                FixedStop2 = ToDateTime(row["fixedStop2"]);
            }
        }

        /// <summary>
        /// Loads the schedule's breaks with their hours placed inside the schedule day that runs
        /// from startOfDay to endOfDay.
        /// </summary>
        public void LoadScheduleBreaks(DateTime startOfDay, DateTime endOfDay)
        {
            // A new list is made on each call. Loading breaks for another day replaces the
            // previous day's Breaks instead of adding to them.
            BreaksList = new ArrayList();
            DataTable dtBreaks = _logic.DbMethods.getSchedulesBreaks(IdSchedules);
            // A null table leaves BreaksList as an empty list.
            if (dtBreaks != null)
            {
                foreach (DataRow row in dtBreaks.Rows)
                {
                    BreaksList.Add(new Breaks(row, startOfDay, endOfDay));
                }
            }
        }

        /// <summary>
        /// Null and DBNull map to DateTime.MinValue, so an unset time can be tested by comparing
        /// with MinValue. Any other value goes through Convert.ToDateTime, which throws on text it
        /// cannot parse.
        /// </summary>
        internal static DateTime ToDateTime(object value)
        {
            return value == null || value == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        /// <summary>
        /// Null and DBNull read as false. Otherwise Convert.ToBoolean applies, so a numeric 0 gives
        /// false and any other number gives true.
        /// </summary>
        internal static bool ToBoolean(object value)
        {
            return value != null && value != DBNull.Value && Convert.ToBoolean(value);
        }
    }
}
