/*
 * Scheduling date helpers: GetNextRunDate parses the run time with GetTimeSpanFromString, scans up
 * to eight days for a selected weekday, optionally repeats within that day, and returns a date
 * fifty years ahead when nothing is found.
 */
using System;
using System.Linq;

namespace time.track.utils
{
    public class SharedUtils
    {
        public static DateTime GetEndDay(DateTime date)
        {
            // Any time on a day maps to 23:59:59 of that same day.
            return date.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
        }

        public static TimeSpan GetTimeSpanFromString(string time)
        {
            // Missing or non-numeric parts stay 0, so "8:30" gives 8h30m and "x:15" gives 15
            // minutes; parts after the third are ignored.
            var array = time.Split(':');
            var hours = 0;
            var minutes = 0;
            var seconds = 0;

            if (array.Length > 0 && int.TryParse(array[0], out var hour))
            {
                hours = hour;
            }
            if (array.Length > 1 && int.TryParse(array[1], out var minute))
            {
                minutes = minute;
            }
            if (array.Length > 2 && int.TryParse(array[2], out var second))
            {
                seconds = second;
            }
            return new TimeSpan(hours, minutes, seconds);
        }

        public static DateTime GetNextRunDate(bool repeat, DateTime date, string daysToRepeat, string time, bool repeatTime, string timeToRepeat, string repeatDuration)
        {
            var tsTime = GetTimeSpanFromString(time);

            if (!repeat)
            {
                return date.Date.Add(tsTime);
            }
            if (string.IsNullOrEmpty(daysToRepeat))
            {
                return DateTime.Now.Date.AddYears(50);
            }
            var tsTimeToRepeat = repeatTime ? GetTimeSpanFromString(timeToRepeat) : TimeSpan.Zero;
            var tsRepeatDuration = repeatTime ? GetTimeSpanFromString(repeatDuration) : TimeSpan.Zero;
            var now = DateTime.Now;
            // Today plus seven days covers every weekday even when today's slot has already
            // passed.
            for (int i = 0; i < 8; i++)
            {
                var nextPossibleDate = now.Date.AddDays(i);
                var nextPossibleDateTime = nextPossibleDate.Add(tsTime);
                // Weekdays are coded 1 to 7 with Sunday as 1; Contains matches single characters,
                // so "26" selects Monday and Friday.
                if (daysToRepeat.Contains(((int)nextPossibleDateTime.DayOfWeek + 1).ToString()))
                {
                    if (repeatTime)
                    {
                        var next = nextPossibleDateTime;
                        // The equality test lets the start time be tried even with zero duration;
                        // e.g. start 09:00, interval 00:30, duration 02:00 tries 09:00 through
                        // 10:30.
                        while (next == nextPossibleDateTime || next < nextPossibleDateTime + tsRepeatDuration)
                        {
                            if (next > now)
                            {
                                return next;
                            }
                            // A zero or negative interval would never advance, so only the start
                            // time is tried.
                            if (tsTimeToRepeat <= TimeSpan.Zero)
                            {
                                break;
                            }
                            next = next.Add(tsTimeToRepeat);
                        }
                    }
                    else if (nextPossibleDateTime > now)
                    {
                        return nextPossibleDateTime;
                    }
                }
            }

            return DateTime.Now.Date.AddYears(50);
        }
    }
}
