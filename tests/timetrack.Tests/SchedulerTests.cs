/*
 * Checks how SharedUtils.GetNextRunDate picks the next run from the repeat flag, base date, listed
 * week days, "HH:mm" time, minute step and duration. Tests that repeat run against the current
 * clock, so they compare with tomorrow or with bounds rather than with fixed dates.
 */
using System;
using time.track.utils;
using Xunit;

namespace timetrack.Tests
{
    // SharedUtils.GetNextRunDate plans each scheduled service of the service's tick.
    public class SchedulerTests
    {
        [Fact]
        public void WithoutRepeatRunsOnTheGivenDateAtTheGivenTime()
        {
            var date = new DateTime(2020, 3, 4, 17, 5, 0);
            // Without repeat the base date keeps its day but takes the given time, even one
            // earlier than its own 17:05, so 2020-03-04 17:05 becomes 2020-03-04 08:30.
            Assert.Equal(new DateTime(2020, 3, 4, 8, 30, 0), SharedUtils.GetNextRunDate(false, date, "1234567", "08:30", false, "", ""));
        }

        [Fact]
        public void RepeatOnListedWeekDaysTakesTheNextListedDayAfterNow()
        {
            var tomorrow = DateTime.Now.Date.AddDays(1);
            // DayOfWeek counts Sunday as 0, so adding one gives the digit the days string uses
            // with Sunday as 1; a Wednesday tomorrow (3) becomes "4".
            var day = ((int)tomorrow.DayOfWeek + 1).ToString();
            // With repeat the base date is MinValue, so only the listed day and the time decide;
            // today is not listed, so the result is tomorrow at 00:00.
            var next = SharedUtils.GetNextRunDate(true, DateTime.MinValue, day, "00:00", false, "", "");
            Assert.Equal(tomorrow, next);
        }

        [Fact]
        public void RepeatEveryMinutesWithinDurationTakesTheNextStepAfterNow()
        {
            var before = DateTime.Now;
            // A 15 minute step over a duration reaching 23:59:59 gives the next quarter hour after
            // now, so 10:07:30 would give 10:15:00.
            var next = SharedUtils.GetNextRunDate(true, DateTime.MinValue, "1234567", "00:00", true, "00:15", "23:59:59");
            Assert.True(next > before);
            Assert.True(next <= before.AddMinutes(15));
            Assert.Equal(0, next.Minute % 15);
            Assert.Equal(0, next.Second);
        }

        [Fact]
        public void RepeatEveryMinutesWithoutDurationStillRunsAtTheBaseTime()
        {
            var tomorrow = DateTime.Now.Date.AddDays(1);
            var day = ((int)tomorrow.DayOfWeek + 1).ToString();
            // An empty duration drops the minute step, so the result is the plain listed day at
            // 00:00.
            Assert.Equal(tomorrow, SharedUtils.GetNextRunDate(true, DateTime.MinValue, day, "00:00", true, "00:15", ""));
        }

        [Fact]
        public void RepeatWithNoDaysListedIsPushedFiftyYearsAway()
        {
            var next = SharedUtils.GetNextRunDate(true, DateTime.Now, "", "10:00", false, "", "");
            Assert.True(next >= DateTime.Now.Date.AddYears(49));
        }
    }
}
