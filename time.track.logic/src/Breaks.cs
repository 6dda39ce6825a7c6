using System;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// One break of a schedule. EntryHour is the start of the break, ExitHour its end, both real
    /// dates inside the schedule day; the Start/Stop hours are the tolerance windows around them.
    /// </summary>
    public class Breaks
    {
        public DateTime EntryHour { get; private set; }
        public DateTime ExitHour { get; private set; }
        public DateTime StartEntryHour { get; private set; }
        public DateTime StopEntryHour { get; private set; }
        public DateTime StartExitHour { get; private set; }
        public DateTime StopExitHour { get; private set; }

        /// <summary>
        /// Length of the break as a time of day (1800-01-01 plus the duration).
        /// </summary>
        public DateTime Duration { get; private set; }
        public TimeSpan TsDuration { get; private set; }

        public DateTime EntryHourDate { get; private set; }
        public DateTime ExitHourDate { get; private set; }

        internal Breaks(DataRow row, DateTime startOfDay, DateTime endOfDay)
        {
            EntryHour = PlaceInDay(Schedules.ToDateTime(row["entryHour"]), startOfDay, endOfDay);
            ExitHour = PlaceInDay(Schedules.ToDateTime(row["exitHour"]), startOfDay, endOfDay);
            StartEntryHour = EntryHour - Schedules.ToDateTime(row["startEntryHour"]).TimeOfDay;
            StopEntryHour = EntryHour + Schedules.ToDateTime(row["stopEntryHour"]).TimeOfDay;
            StartExitHour = ExitHour - Schedules.ToDateTime(row["startExitHour"]).TimeOfDay;
            StopExitHour = ExitHour + Schedules.ToDateTime(row["stopExitHour"]).TimeOfDay;
            Duration = Schedules.ToDateTime(row["duration"]);
            TsDuration = Duration.TimeOfDay;
        }

        /// <summary>
        /// Puts the break's hours on the given day; the end goes to the next day when the break
        /// crosses midnight.
        /// </summary>
        public void LoadEntryAndOutDates(DateTime date)
        {
            EntryHourDate = date.Date + EntryHour.TimeOfDay;
            ExitHourDate = date.Date + ExitHour.TimeOfDay;
            if (ExitHourDate < EntryHourDate)
                ExitHourDate = ExitHourDate.AddDays(1);
        }

        private static DateTime PlaceInDay(DateTime hour, DateTime startOfDay, DateTime endOfDay)
        {
            DateTime date = startOfDay.Date + hour.TimeOfDay;
            if (date < startOfDay)
                date = date.AddDays(1);
            if (date > endOfDay)
                date = date.AddDays(-1);
            return date;
        }
    }
}
