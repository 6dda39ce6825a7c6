/*
 * Splits one employee's overtime for one day across overtime types and stores each share through
 * DbMethods.AddExtraHours, after first deleting the rows already stored for that employee and
 * date. The amount has its seconds dropped and may be rounded to steps of MinTimeForExtraHours. It
 * then becomes decimal hours with two places in totalExtraHours, which every later step reduces as
 * it books. The usable types come from the per-employee list, the country list or the full list,
 * keyed by fixed ids in typeAvailable. The cascade then tries, in order: hours moved to a
 * neighbouring day that has no schedule, holiday and weekend types, two monthly quotas, a night
 * split that walks the day's movements, two hour tiers, a split around the night start and two
 * catch-all types. The movement table is read as sorted by date ascending, and the day's schedule,
 * startDay and endDay place the schedule hours on real dates.
 */
using DataLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {   public void AddExtraHours(string idEmployee, DateTime date, TimeSpan extraHours, bool haveSchedule, DataTable todayMoviments,
            DataTable dtEmployee, Schedules todaySchedule, DateTime startDay, DateTime endDay, bool removeBreakHour, string idCountry, bool isHoliday)
        {

            // Every overtime row for this employee and date is removed first, so a recalculation
            // replaces the earlier split instead of adding to it. This must stay ahead of every
            // early return, so that a day whose overtime dropped to zero loses its old rows. The
            // categories below are tried in a fixed order, and each booking is subtracted from
            // totalExtraHours. Most categories that take the whole remainder return at once, so
            // moving a block changes which category gets the hours.
            DbMethods.DelExtraHoursFromEmployeeOnDate(idEmployee, date);

            //Remover os segundos que possam ter
            extraHours = extraHours.Subtract(TimeSpan.FromSeconds(extraHours.Seconds));

            // These are the global night-shift bounds. They may be replaced per employee below,
            // and only their time of day is used when the night window is built.
            DateTime extraHourNightShift = Parameters.ExtraHourNightShift;
            // The end bound is copied apart from the start, so an employee row may override either
            // one alone. Whatever date these values carry is dropped later. The night window puts
            // the start on date and the end on the day after, using hour, minute and second only,
            // so a bound of 07:00 on any date gives date+1 07:00.
            DateTime extraHourNightShiftEnd = Parameters.ExtraHourNightShiftEnd;

            // This stays false when the employee row is missing or fails to read, which sends the
            // type lookup to the country or full list.
            bool differentTypeExtraHours = false;

            // A failure while reading employee settings is only logged. Processing carries on with
            // whatever was read before the failure and the global defaults for the rest.
            try
            {
                // Only the first employee row is read. With an empty table differentTypeExtraHours
                // stays false and both night bounds keep their global values. A null dtEmployee
                // makes Rows throw a NullReferenceException, which the catch below logs in the
                // same way, so the call still goes on with the defaults.
                if (dtEmployee.Rows.Count > 0)
                {
                    // Convert.ToBoolean throws on a DBNull column, which lands in the catch below.
                    differentTypeExtraHours = Convert.ToBoolean(dtEmployee.Rows[0]["differentTypeExtraHours"]);

                    //Se tem regras diferentes para a extra
                    if (Convert.ToBoolean(dtEmployee.Rows[0]["differentParameters"]))
                    {
                        // The parameter table is fetched only when the differentParameters column
                        // of the first employee row converts to true. Each of its rows is read
                        // through a name column and a value column, and no other column is looked
                        // at here.
                        DataTable employeeParameters = DbMethods.GetEmployeesParameters(idEmployee);
                        // A null result or a table with no rows leaves both night bounds at the
                        // global values read above, while the employee's type flag, already set,
                        // is kept.
                        if (employeeParameters != null && employeeParameters.Rows.Count > 0)
                        {
                            // Rows are applied in table order, one assignment per matching row, so
                            // the loop does not stop at the first match and reads every row.
                            for (int w = 0; w < employeeParameters.Rows.Count; w++)
                            {
                                // Parameter rows are matched by name. Unknown names are ignored,
                                // and a repeated name leaves the value of the last row.
                                switch (employeeParameters.Rows[w]["name"].ToString())
                                {
                                    case "initHourNightShift":
                                        // The stored value must parse with Convert.ToDateTime;
                                        // only its hour, minute and second are used later.
                                        extraHourNightShift = Convert.ToDateTime(employeeParameters.Rows[w]["value"]);
                                        break;
                                    // If Convert.ToDateTime throws for one row, control jumps
                                    // straight to the catch, so rows after it are never applied,
                                    // while a bound already set by an earlier row stays in place.
                                    // For example, a readable start followed by an unreadable end
                                    // keeps the employee start together with the global end.
                                    case "endHourNightShift":
                                        extraHourNightShiftEnd = Convert.ToDateTime(employeeParameters.Rows[w]["value"]);
                                        break;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // On the cloud the account id prefixes the log entry, so entries can be told apart
                // per account.
                Shared.Log.Error((DbMethods.UseCloud ? DbMethods.AccountID + " " : ""), e);
            }

            //Arredondar para os parametros de arredondamento
            if (Parameters.RoundParamExtraHours)
            {
                // Rounding snaps the minute part of the overtime to a multiple of
                // MinTimeForExtraHours. With 15 the loop checks the bands 0-15, 15-30, 30-45 and
                // 45-60. Both bounds are strict, so a minute value already on a multiple (0, 15,
                // 30, 45) is never touched.
                int minTimeToConsiderExtraHour = Convert.ToInt32(Parameters.MinTimeForExtraHours);
                // division is the number of bands in an hour, e.g. 60 / 15 = 4.
                int division = 60 / minTimeToConsiderExtraHour;

                // Any change leaves the minutes on a band boundary or at zero, which no later band
                // matches, so at most one adjustment happens per call.
                for (int i = 0; i < division; i++)
                {
                    // MinTimeForExtraHours must be a positive number of minutes: zero makes the
                    // integer division above throw, and this part of the method has no try around
                    // it. A value above 60 gives zero bands, so the loop never runs and nothing is
                    // rounded. A value that does not divide 60, such as 25, gives two bands, 1-24
                    // and 26-49, so minutes 50 to 59 lie in no band and stay as they are.
                    if (i == 0)
                    {
                        // First band: anything from 1 to min-1 minutes either rises to a full band
                        // or drops back to the whole hour.
                        if ((extraHours.Minutes > 0) && (extraHours.Minutes < minTimeToConsiderExtraHour))
                        {
                            // RoundExtraHoursUp turns the plain truncation into rounding to the
                            // nearest band edge, with an offset equal to half going up. The switch
                            // is read again in every later band, so one setting governs the whole
                            // loop.
                            if (Parameters.RoundExtraHoursUp)
                            {
                                // The cut-off is half of the raw parameter, worked out with the
                                // parameter's own arithmetic.
                                double half = Parameters.MinTimeForExtraHours / 2;

                                // The comparison is done in double. If MinTimeForExtraHours has a
                                // whole-number type, 15 / 2 gives 7 and 7 minutes rises to 15. If
                                // it has a floating type, half is 7.5 and 7 minutes falls to zero.
                                // Minutes equal to half always round up.
                                if (extraHours.Minutes >= half)
                                {
                                    // Example with 15: 1h10 becomes 1h15, while 1h05 falls to 1h00
                                    // in the else branch.
                                    extraHours = extraHours.Add(TimeSpan.FromMinutes(minTimeToConsiderExtraHour - extraHours.Minutes));
                                }
                                else
                                {
                                    // With 15 and 0h07 in the falling case the value becomes zero,
                                    // so the check on totalExtraHours further down ends the call
                                    // right after the delete and nothing is booked for the day.
                                    extraHours = extraHours.Subtract(TimeSpan.FromMinutes(extraHours.Minutes));
                                } 
                            }
                            else
                            {
                                // Without RoundExtraHoursUp the minutes are always truncated down
                                // to the band start.
                                extraHours = extraHours.Subtract(TimeSpan.FromMinutes(extraHours.Minutes));
                            }
                        }
                    }
                    else
                    {
                        // Later bands work on the offset inside the band. With 15, 2h38 is in band
                        // 2 (30-45) with offset 8 and rises to 2h45; 2h33 has offset 3 and falls
                        // back to 2h30.
                        if ((extraHours.Minutes > (minTimeToConsiderExtraHour * i)) && (extraHours.Minutes < (minTimeToConsiderExtraHour * (i + 1))))
                        {
                            // Same switch and same half cut-off as in the first band, but measured
                            // from the start of band i rather than from the whole hour.
                            if (Parameters.RoundExtraHoursUp)
                            {
                                double half = Parameters.MinTimeForExtraHours / 2;
                                // result is the offset inside band i. Both band bounds are strict,
                                // so it runs from 1 to min-1 and is never zero here.
                                int result = (extraHours.Minutes - (minTimeToConsiderExtraHour * i));
                                // Rounding up in the last band carries into the hour: with 15,
                                // 1h55 has offset 10 and becomes 2h00.
                                if (result >= half)
                                    extraHours = extraHours.Add(TimeSpan.FromMinutes(minTimeToConsiderExtraHour - result));
                                else
                                {
                                    int minutes = extraHours.Minutes;
                                    // Adding a negative amount moves the value back to the start
                                    // of the band.
                                    extraHours = extraHours.Add(TimeSpan.FromMinutes((minTimeToConsiderExtraHour * i) - minutes));
                                }

                            }
                            else
                            {
                                int minutes = extraHours.Minutes;
                                // Without round-up every value inside band i falls to the band
                                // start: with 15, 2h44 becomes 2h30 and 0h59 becomes 0h45.
                                extraHours = extraHours.Add(TimeSpan.FromMinutes((minTimeToConsiderExtraHour * i) - minutes));
                            }
                        }
                    }
                }
            }

            // From here on all amounts are decimal hours rounded to two places, e.g. 1h20 is
            // 1.3333 and is kept as 1.33. Every later category splits this rounded figure, not the
            // raw TimeSpan.
            Double totalExtraHours = extraHours.TotalHours;
            // Two decimals can move the stored amount up to 18 seconds away from the whole-minute
            // value. For example, 10 minutes is 0.1666 hours and is kept as 0.17, which reads back
            // as 10 minutes 12 seconds.
            totalExtraHours = Math.Round(totalExtraHours, 2);

            // Zero or less after rounding ends the call. The delete at the top has already run, so
            // the day is left with no overtime rows.
            if (totalExtraHours <= 0.0)
                return;

            // Maps each usable type id to the value passed as the next-to-last argument of every
            // AddExtraHours call. That value is the per-country id when the types came from the
            // country table, and the literal text "NULL" otherwise. Every branch below tests this
            // map, so a type absent from it is skipped.
            Dictionary<string, string> typeAvailable = new Dictionary<string, string>();

            // Stays false for the per-employee list, for the country id that goes straight to the
            // full list and for the fallback. Only rows from a non-empty country query therefore
            // store their idTypeExtraHoursByCountry in the map.
            bool isACountryExtraHourType = false;

            // The type table is kept whole after the map is built, because the two quota blocks
            // below read numberHours from it with Select. The map itself holds only ids and the
            // value passed on to each booking.
            DataTable dtTpyeExtraHours;

            //Verificar se é para atribuir o tipo por funcionário
            if (differentTypeExtraHours)
            {
                // Per-employee types replace the country and full lists entirely.
                dtTpyeExtraHours = DbMethods.GetEmployeesTypeExtraHours(idEmployee);

            }
            else if (idCountry == "45eebe60-f844-40e1-92d5-c1cc1527b450")
            {
                // This one idCountry value skips the country query and takes the full list
                // directly, with isACountryExtraHourType left false.
                dtTpyeExtraHours = DbMethods.GetAllTypeExtraHours();
            }
            else
            {
                // Every other idCountry value goes to the country query first, and its result
                // decides both the list used and the value stored in the map.
                dtTpyeExtraHours = DbMethods.GetTypeExtraHoursByCountry(idCountry);

                // A country with no configured types falls back to the full list.
                // isACountryExtraHourType stays false there, so "NULL" is stored.
                if ((dtTpyeExtraHours == null) || (dtTpyeExtraHours.Rows.Count == 0))
                {
                    dtTpyeExtraHours = DbMethods.GetAllTypeExtraHours();
                }
                else
                {
                    // From here on the map stores each row's idTypeExtraHoursByCountry, so a
                    // country result must carry that column. The other two lists are never asked
                    // for it.
                    isACountryExtraHourType = true;
                }
            }


            // With no types at all the map stays empty and every category is skipped, leaving only
            // the closing log entry.
            if ((dtTpyeExtraHours != null) && (dtTpyeExtraHours.Rows.Count != 0))
            {
                // The cascade never walks the map; it only asks for fixed ids. The order of rows
                // here therefore has no effect on which type receives hours.
                for (int i = 0; i < dtTpyeExtraHours.Rows.Count; i++)
                {
                    // The factor column must hold a value that Convert.ToDecimal accepts. A DBNull
                    // factor throws InvalidCastException, and nothing in this method catches it,
                    // so the call ends after the delete with no rows stored.
                    string idTypeExtraHour = dtTpyeExtraHours.Rows[i]["idTypeExtraHours"].ToString();

                    // Types with factor 0 or less are left out, which disables every branch keyed
                    // on them.
                    if (Convert.ToDecimal(dtTpyeExtraHours.Rows[i]["factor"]) > 0)
                    {
                        // Dictionary.Add throws on a repeated type id, and that exception is not
                        // caught in this method.
                        typeAvailable.Add(idTypeExtraHour, (isACountryExtraHourType) ? dtTpyeExtraHours.Rows[i]["idTypeExtraHoursByCountry"].ToString() : "NULL");
                    }
                }
            }



            //HORAS EXTRA LIVRE E FERIADOS 
            bool haveSixthExtraTypeAndAfterEightHoursWork = false;
            // Both flags stay false when there are no movements, which also keeps the blocks below
            // from reading Rows[0] on an empty table.
            bool haveSeventhExtraTypeWork = false;
            // todayMoviments must not be null from here on, because its Rows are read without a
            // null test. Only the night and pre-night blocks further down test it for null
            // themselves.
            if (todayMoviments.Rows.Count > 0)
            {
                // A schedule is required here. Without one, the else-if branch below books the
                // whole amount to this type instead.
                haveSixthExtraTypeAndAfterEightHoursWork = typeAvailable.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff213")
                                                           && Parameters.TimeBeforeOrAfterScheduleAsDayOff && haveSchedule;
                // TimeBeforeOrAfterScheduleAsDayOff gates both flags. With it off, this second
                // type can still be booked by the holiday rule further down, while the first type
                // is then booked only by the no-schedule branch.
                haveSeventhExtraTypeWork = typeAvailable.ContainsKey("ba0153ee-e7a4-462d-85c2-6fc198109114")
                                          && Parameters.TimeBeforeOrAfterScheduleAsDayOff && haveSchedule;
            }

            //Horas antes e depois do horario em dia de folga
            if (haveSixthExtraTypeAndAfterEightHoursWork)
            {
                // A schedule stores times of day only. Each time is placed on date, then moved by
                // one day so that it falls inside startDay..endDay. For example, an exit at 06:00
                // with startDay at 20:00 on date ends up at 06:00 the next day.
                DateTime entryDate = new DateTime(date.Year, date.Month, date.Day, todaySchedule.EntryHour.Hour, todaySchedule.EntryHour.Minute, todaySchedule.EntryHour.Second);
                // The two checks run in turn. A time placed before startDay moves one day forward,
                // and is moved back only if that puts it past endDay. With startDay at 20:00 on
                // date, an entry at 22:00 stays on date.
                if (entryDate < startDay)
                    entryDate = entryDate.AddDays(1);
                if (entryDate > endDay)
                    entryDate = entryDate.AddDays(-1);
                DateTime exitDate = new DateTime(date.Year, date.Month, date.Day, todaySchedule.ExitHour.Hour, todaySchedule.ExitHour.Minute, todaySchedule.ExitHour.Second);
                if (exitDate < startDay)
                    exitDate = exitDate.AddDays(1);
                if (exitDate > endDay)
                    exitDate = exitDate.AddDays(-1);
                // StartEntryHour and StopExitHour are read as durations that widen the window. An
                // entry at 09:00 with StartEntryHour 01:30 gives 07:30.
                DateTime entryDateToleranceSchedule = entryDate.AddHours(-todaySchedule.StartEntryHour.Hour).AddMinutes(-todaySchedule.StartEntryHour.Minute).AddSeconds(-todaySchedule.StartEntryHour.Second);
                // StopExitHour widens the exit side the same way. An exit at 18:00 with
                // StopExitHour 00:30 gives 18:30, and only movements after that can be booked on
                // the next day.
                DateTime exitDateToleranceSchedule = exitDate.AddHours(todaySchedule.StopExitHour.Hour).AddMinutes(todaySchedule.StopExitHour.Minute).AddSeconds(todaySchedule.StopExitHour.Second);

                // Movements must be sorted by date ascending: row 0 is taken as the earliest and
                // the last row as the latest.
                DateTime firstMoviment = Convert.ToDateTime(todayMoviments.Rows[0]["date"]);
                // Both ends are read before either test. The flag above is true only when there is
                // at least one row, so Rows[0] and the last row exist here; with a single row they
                // are the same movement.
                DateTime lastMoviment = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]);

                //Horas antes da dia==no dia anterior
                if (firstMoviment < date.Date && firstMoviment < entryDateToleranceSchedule)
                {
                    // dayBefore keeps the time part of date. The cap below uses date itself, not
                    // date.Date, so a date with a time of day moves the split point to that time
                    // rather than to midnight.
                    DateTime dayBefore = date.AddDays(-1);

                    // Hours are moved to the previous day only when HasEmployeeSchedule returns
                    // false for it. With a schedule there, this part books nothing and the
                    // remainder stays for the categories below.
                    if (HasEmployeeSchedule(idEmployee, dayBefore, out DataTable dtDayBeforeSchedule, out bool dayBeforeTolerance, out bool haveDayBeforeSchedule) == false)
                    {
                        // The loop scans every movement of the day, not only those before date.
                        // The tests inside pick the entries that start before the widened entry
                        // window.
                        for (int i = 0; i < todayMoviments.Rows.Count; i++)
                        {
                            DataRow dr = todayMoviments.Rows[i];
                            DateTime dateMoviment = Convert.ToDateTime(dr["date"]);
                            string type = dr["movimentType"].ToString();

                            // An entry that is before the window but already past date gives a
                            // negative quantity after the cap below, so it books nothing. For
                            // example, an entry at 06:00 on date, with a window opening at 07:30,
                            // ends up compared against midnight.
                            if (dateMoviment < entryDateToleranceSchedule)
                            {
                                // Each entry before the window pairs with the following movement.
                                // An entry in the last row has no pair and is skipped.
                                if (Utils.IsEntryMovement(type, false))
                                {
                                    if ((i + 1) < todayMoviments.Rows.Count)
                                    {
                                        // The next row is read whatever its type, so any movement
                                        // after the entry closes the pair.
                                        DateTime dateNextMoviment = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);
                                        // The end of the pair is capped at date, so only the part
                                        // before it is booked to dayBefore. With date at midnight,
                                        // an entry at 22:00 and a next movement at 01:00 give 2
                                        // hours.
                                        if (dateNextMoviment > date)
                                            dateNextMoviment = date;

                                        // TotalHours keeps the fraction and is not rounded here,
                                        // so a stay from 22:15 to midnight books 1.75.
                                        double quantity = (dateNextMoviment - dateMoviment).TotalHours;

                                        if (quantity > 0)
                                        {
                                            // Every booking is capped at what is left, so
                                            // totalExtraHours never goes below zero in these
                                            // loops.
                                            if (quantity > totalExtraHours)
                                                quantity = totalExtraHours;

                                            // The hours are booked on dayBefore, while date is
                                            // still passed as the last argument.
                                            DbMethods.AddExtraHours(dayBefore, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff213", idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff213"], date);
                                            // The total is reduced only after
                                            // DbMethods.AddExtraHours returns. If that call
                                            // throws, the exception leaves the method, since this
                                            // block has no try, and rows already stored stay.
                                            totalExtraHours -= quantity;

                                            // Once everything is placed the call ends, and none of
                                            // the later categories run.
                                            if (totalExtraHours <= 0)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Mirror of the block above. The last movement must be past 23:59:59 of date and
                // past the widened exit window, and the next day must have no schedule.
                if (lastMoviment > (date.Date.AddDays(1).AddSeconds(-1)) && lastMoviment > exitDateToleranceSchedule)
                {
                    // dayAfter keeps the time part of date. It serves both as the booking date and
                    // as the lower bound of each booked span.
                    DateTime dayAfter = date.AddDays(1);

                    // As for the day before, a scheduled next day keeps these hours in today's
                    // cascade, and this part books nothing.
                    if (HasEmployeeSchedule(idEmployee, dayAfter, out DataTable dtDayAfterSchedule, out bool dayAfterTolerance, out bool haveDayAfterSchedule) == false)
                    {
                        // The loop walks backwards, so the latest exits are taken first.
                        for (int i = todayMoviments.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow dr = todayMoviments.Rows[i];
                            DateTime dateMoviment = Convert.ToDateTime(dr["date"]);
                            string type = dr["movimentType"].ToString();

                            // Only exits after the widened exit window are candidates. Their
                            // previous movement may still lie inside today's schedule, and raising
                            // it to dayAfter below cuts that part off.
                            if (dateMoviment > exitDateToleranceSchedule)
                            {
                                //Verificar se é saida e não é da jornada de trabalho:
                                if (Utils.IsExitMovement(type, false))
                                {
                                    // An exit in the first row has no earlier movement to pair
                                    // with and is skipped.
                                    if ((i - 1) >= 0)
                                    {
                                        // As in the forward loop, the neighbouring row is read
                                        // whatever its type.
                                        DateTime datePastMoviment = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);
                                        // The start of the pair is raised to dayAfter, so only
                                        // time after that point is booked on the next day. With
                                        // date at midnight, a previous movement at 23:00 and an
                                        // exit at 02:00 give 2 hours.
                                        if (datePastMoviment < dayAfter)
                                            datePastMoviment = dayAfter;

                                        // A previous movement already after dayAfter is used as it
                                        // is, so each exit books only its own stay after that
                                        // point. With date at midnight, an entry at 00:30 and an
                                        // exit at 02:00 on the next day book 1.5 hours.
                                        double quantity = (dateMoviment - datePastMoviment).TotalHours;

                                        if (quantity > 0)
                                        {
                                            // Same cap as in the day-before loop, so the last
                                            // booking of the remainder may be shorter than the
                                            // stay it comes from.
                                            if (quantity > totalExtraHours)
                                                quantity = totalExtraHours;

                                            DbMethods.AddExtraHours(dayAfter, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff213", idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff213"], date);
                                            // Because the walk runs backwards, the latest stays
                                            // are booked first, and an earlier stay gets only what
                                            // the cap leaves.
                                            totalExtraHours -= quantity;

                                            if (totalExtraHours <= 0)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            else if (typeAvailable.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff213") && !haveSchedule)
            {
                // totalExtraHours is above zero here, because the earlier check returned on zero
                // and nothing has been booked yet on this path.
                if (totalExtraHours > 0)
                {
                    // The whole rounded total goes to this type on date. No movement is looked at,
                    // since there is no schedule to compare it with.
                    DbMethods.AddExtraHours(date, totalExtraHours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff213", idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff213"], date);
                }
                // The call returns even when nothing was booked, so later categories never run in
                // this case.
                return;
            }


            // Same split as the block above, using the type in haveSeventhExtraTypeWork. Each side
            // is handled only when the neighbouring day is a holiday according to VerifyHolidays.
            if (haveSeventhExtraTypeWork)
            {
                // Both neighbour days are checked up front, even when neither block below ends up
                // using the result.
                bool haveBeforeHoliday = VerifyHolidays(date.AddDays(-1), idEmployee, out bool haveHolidaytolerance, out string idCountryBeforeHoliday);
                bool haveAfterHoliday = VerifyHolidays(date.AddDays(1), idEmployee, out bool haveHolidayToleranceAfterDay, out string idCountryAfterHoliday);

                // This block rebuilds its own local copies of the schedule times, placed on
                // startDay..endDay exactly as in the block above, so both blocks compare movements
                // with the same entry and exit.
                DateTime entryDate = new DateTime(date.Year, date.Month, date.Day, todaySchedule.EntryHour.Hour, todaySchedule.EntryHour.Minute, todaySchedule.EntryHour.Second);
                if (entryDate < startDay)
                    entryDate = entryDate.AddDays(1);
                if (entryDate > endDay)
                    entryDate = entryDate.AddDays(-1);
                DateTime exitDate = new DateTime(date.Year, date.Month, date.Day, todaySchedule.ExitHour.Hour, todaySchedule.ExitHour.Minute, todaySchedule.ExitHour.Second);
                if (exitDate < startDay)
                    exitDate = exitDate.AddDays(1);
                if (exitDate > endDay)
                    exitDate = exitDate.AddDays(-1);
                DateTime entryDateToleranceSchedule = entryDate.AddHours(-todaySchedule.StartEntryHour.Hour).AddMinutes(-todaySchedule.StartEntryHour.Minute).AddSeconds(-todaySchedule.StartEntryHour.Second);
                DateTime exitDateToleranceSchedule = exitDate.AddHours(todaySchedule.StopExitHour.Hour).AddMinutes(todaySchedule.StopExitHour.Minute).AddSeconds(todaySchedule.StopExitHour.Second);


                // haveSeventhExtraTypeWork is true only when the table has rows, so Rows[0] and
                // the last row exist here.
                DateTime firstMoviment = Convert.ToDateTime(todayMoviments.Rows[0]["date"]);
                DateTime lastMoviment = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]);

                // The holiday test comes first, so HasEmployeeSchedule is only called for a day
                // that is a holiday.
                if (haveBeforeHoliday && firstMoviment < date.Date && firstMoviment < entryDateToleranceSchedule)
                {
                    DateTime dayBefore = date.AddDays(-1);

                    // The no-schedule test for dayBefore runs only after both the holiday test and
                    // the movement tests have passed.
                    if (HasEmployeeSchedule(idEmployee, dayBefore, out DataTable dtDayBeforeSchedule, out bool holidayBeforeTolerance, out bool haveDayBeforeSchedule) == false)
                    {
                        for (int i = 0; i < todayMoviments.Rows.Count; i++)
                        {
                            DataRow dr = todayMoviments.Rows[i];
                            DateTime dateMoviment = Convert.ToDateTime(dr["date"]);
                            string type = dr["movimentType"].ToString();

                            if (dateMoviment < entryDateToleranceSchedule)
                            {
                                if (Utils.IsEntryMovement(type, false))
                                {
                                    if ((i + 1) < todayMoviments.Rows.Count)
                                    {
                                        // As in the day-off block, the following row closes the
                                        // pair and is capped at date.
                                        DateTime dateNextMoviment = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);
                                        if (dateNextMoviment > date)
                                            dateNextMoviment = date;

                                        double quantity = (dateNextMoviment - dateMoviment).TotalHours;

                                        if (quantity > 0)
                                        {
                                            if (quantity > totalExtraHours)
                                                quantity = totalExtraHours;

                                            // The holiday rule below uses this same type for a
                                            // whole day. Here a holiday neighbour receives the
                                            // hours before date, while today's remainder keeps
                                            // going down the cascade.
                                            DbMethods.AddExtraHours(dayBefore, quantity.ToString(), "ba0153ee-e7a4-462d-85c2-6fc198109114", idEmployee, typeAvailable["ba0153ee-e7a4-462d-85c2-6fc198109114"], date);
                                            totalExtraHours -= quantity;

                                            if (totalExtraHours <= 0)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Mirror of the block above for the next day.
                if (haveAfterHoliday && lastMoviment > (date.Date.AddDays(1).AddSeconds(-1)) && lastMoviment > exitDateToleranceSchedule)
                {
                    DateTime dayAfter = date.AddDays(1);

                    if (HasEmployeeSchedule(idEmployee, dayAfter, out DataTable dtDayAfterSchedule, out bool dayAfterTolerance, out bool haveDayAfterSchedule) == false)
                    {
                        // Walked backwards as in the day-off block, so the latest exits after
                        // midnight are taken first.
                        for (int i = todayMoviments.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow dr = todayMoviments.Rows[i];
                            DateTime dateMoviment = Convert.ToDateTime(dr["date"]);
                            string type = dr["movimentType"].ToString();

                            if (dateMoviment > exitDateToleranceSchedule)
                            {
                                if (Utils.IsExitMovement(type, false))
                                {
                                    if ((i - 1) >= 0)
                                    {
                                        DateTime dateBeforeMoviment = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);
                                        if (dateBeforeMoviment < dayAfter)
                                            dateBeforeMoviment = dayAfter;

                                        double quantity = (dateMoviment - dateBeforeMoviment).TotalHours;

                                        if (quantity > 0)
                                        {
                                            if (quantity > totalExtraHours)
                                                quantity = totalExtraHours;

                                            // When both neighbours are holidays, the day-before
                                            // side has already run and taken its share. This side
                                            // gets only what is left, capped again at
                                            // totalExtraHours.
                                            DbMethods.AddExtraHours(dayAfter, quantity.ToString(), "ba0153ee-e7a4-462d-85c2-6fc198109114", idEmployee, typeAvailable["ba0153ee-e7a4-462d-85c2-6fc198109114"], date);
                                            totalExtraHours -= quantity;

                                            if (totalExtraHours <= 0)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The flag is set and tested inside each weekend case, and each case returns as soon
            // as it is true.
            bool isFreeHourADay = false;

            // On a holiday the weekend rules below are never checked, even when the holiday type
            // is unavailable. The hours then go on to the quota and later categories.
            if(isHoliday) 
            {
                // Read as: the holiday type is available, and either holiday hours never go normal
                // or there is no schedule. With ExtraHoursOnHolidaysGoesNormal set and a schedule
                // present, the day is treated like any working day.
                if (typeAvailable.ContainsKey("ba0153ee-e7a4-462d-85c2-6fc198109114") && (Parameters.ExtraHoursOnHolidaysGoesNormal == false || (Parameters.ExtraHoursOnHolidaysGoesNormal && haveSchedule == false)))
                {
                    // totalExtraHours is still above zero here, because every earlier booking that
                    // could bring it to zero returned at once.
                    if (totalExtraHours > 0)
                    {
                        // The whole remainder is stored on date, after any hours the boundary
                        // blocks above moved to neighbouring days.
                        DbMethods.AddExtraHours(date, totalExtraHours.ToString(), "ba0153ee-e7a4-462d-85c2-6fc198109114", idEmployee, typeAvailable["ba0153ee-e7a4-462d-85c2-6fc198109114"], date);
                    }
                    // This return skips the quotas, the night split, the tiers and the catch-all
                    // types, so holiday hours taken here are never split by time of day.
                    return;
                }
            }
            else
            { 
                // Only Saturday and Sunday have rules here; other days fall straight through.
                switch (date.DayOfWeek)
                {
                    // The weekday comes from date, so a shift that runs past midnight into Sunday
                    // is still handled by the Saturday case.
                    case DayOfWeek.Saturday:
                        // Same rule as the holiday: with ExtraHoursOnSaturdayGoesNormal set and a
                        // schedule present, Saturday hours go through the normal categories.
                        isFreeHourADay = typeAvailable.ContainsKey("b529c03c-e0a1-4eac-923b-180d5942bc6b")
                                         && (Parameters.ExtraHoursOnSaturdayGoesNormal == false
                                         || (Parameters.ExtraHoursOnSaturdayGoesNormal && haveSchedule == false));

                        //Verificar se recebe horas extra no Sabado
                        if (isFreeHourADay)
                        {
                            if (totalExtraHours > 0)
                            {
                                // The amount is what the boundary blocks above left, not
                                // necessarily the full rounded day total.
                                DbMethods.AddExtraHours(date, totalExtraHours.ToString(), "b529c03c-e0a1-4eac-923b-180d5942bc6b", idEmployee, typeAvailable["b529c03c-e0a1-4eac-923b-180d5942bc6b"], date);
                            }
                            // The call returns even when nothing was booked.
                            return;
                        }
                        // Without the Saturday type, or with normal handling set and a schedule
                        // present, the switch breaks and the hours go on to the quotas.
                        break;
                    case DayOfWeek.Sunday:
                        // Same rule as Saturday, driven by ExtraHoursOnSundayGoesNormal.
                        isFreeHourADay = typeAvailable.ContainsKey("7e730a39-1a9b-45c7-bc05-a38dab4ccaad")
                                         && (Parameters.ExtraHoursOnSundayGoesNormal == false
                                         || (Parameters.ExtraHoursOnSundayGoesNormal && haveSchedule == false));

                        //Verificar se recebe horas extra no Domngo
                        if (isFreeHourADay)
                        {
                            if (totalExtraHours > 0)
                            {
                                DbMethods.AddExtraHours(date, totalExtraHours.ToString(), "7e730a39-1a9b-45c7-bc05-a38dab4ccaad", idEmployee, typeAvailable["7e730a39-1a9b-45c7-bc05-a38dab4ccaad"], date);
                            }
                            return;
                        }
                        // Monday to Friday have no case. Like a weekend day that did not return
                        // above, they go on to the quota checks with the whole remainder.
                        break;
                }
            }

            #region ************** Para Horas até 15 Minutos em Cota ********************

            // First quota: a monthly cap in hours, read from numberHours on the same type row.
            if (typeAvailable.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff211"))
            {
                // The row is looked up in the type table rather than in typeAvailable, because
                // only the table holds numberHours.
                DataRow[] tempRowPermission = dtTpyeExtraHours.Select(String.Format("idTypeExtraHours = '{0}'", "20bc091b-dfce-43d9-b09d-d45a989ff211"));

                // The map was built from this table, so the row is found whenever the id is in the
                // map; this test only guards the indexer below.
                if (tempRowPermission.Length > 0)
                {
                    // A cap of zero or less disables this quota.
                    int numberHoursPermission = Convert.ToInt32(tempRowPermission[0]["numberHours"]);

                    if (numberHoursPermission > 0)
                    {
                        double hoursPermission = 0;

                        // Usage is the sum of quantity over the rows returned from the first of
                        // the month up to one second before date's midnight, so today never counts
                        // toward it.
                        DataTable dtTemp = DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, new DateTime(date.Year, date.Month, 1), date.Date.AddSeconds(-1)).Tables[0];

                        for (int i = 0; i < dtTemp.Rows.Count; i++)
                        {
                            hoursPermission += Convert.ToDouble(dtTemp.Rows[i]["quantity"]);
                        }

                        // Example: cap 10, 8 used and 3 today gives 2 hours booked here and 1
                        // passed on to the next categories. With 8 used and 1.5 today, the whole
                        // 1.5 is booked and the call ends. Once usage reaches the cap this block
                        // books nothing.
                        if (hoursPermission < numberHoursPermission)
                        {
                            // The test is strict. With cap 10, 8 used and exactly 2 today, the
                            // else branch books all 2 and the call ends.
                            if ((hoursPermission + totalExtraHours) > numberHoursPermission)
                            {
                                double left = numberHoursPermission - hoursPermission;

                                // left is above zero here, since usage was below the cap, so this
                                // test passes whenever the branch is reached.
                                if (left > 0)
                                {
                                    DbMethods.AddExtraHours(date, left.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff211", idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff211"], date);
                                }

                                // Only the part that fitted under the cap is removed; the rest
                                // continues down the chain.
                                totalExtraHours -= left;
                            }
                            else
                            {
                                if (totalExtraHours > 0)
                                {
                                    DbMethods.AddExtraHours(date, totalExtraHours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff211", idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff211"], date);
                                }
                                // This return stops the night split, the tiers and the catch-all
                                // types, so hours that fit under this quota are never split by
                                // time of day.
                                return;
                            }
                        }
                    }
                }
            }

            #endregion

            #region Para Horas até 21 horas Em Cota

            // The second quota works the other way round: nothing is booked here until usage has
            // reached the cap.
            if (typeAvailable.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff212"))
            {
                DataRow[] tempRowPermission = dtTpyeExtraHours.Select(String.Format("idTypeExtraHours = '{0}'", "20bc091b-dfce-43d9-b09d-d45a989ff212"));

                if (tempRowPermission.Length > 0)
                {
                    // numberHours is read from the first matching row and must convert with
                    // Convert.ToInt32. A cap of zero or less turns this quota off.
                    int numberHoursPermission = Convert.ToInt32(tempRowPermission[0]["numberHours"]);

                    if (numberHoursPermission > 0)
                    {
                        double hoursPermission = 0;

                        // Unlike the first quota, the period ends at date itself rather than a
                        // second before its midnight.
                        DataTable dtTemp = DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, new DateTime(date.Year, date.Month, 1), date).Tables[0];

                        for (int i = 0; i < dtTemp.Rows.Count; i++)
                        {
                            // Usage is summed over every returned row, as in the first quota.
                            hoursPermission += Convert.ToDouble(dtTemp.Rows[i]["quantity"]);
                        }

                        // Example: with cap 20 and 21 used, all remaining hours go to this type
                        // and the call ends. Under the cap the hours pass on untouched.
                        if (hoursPermission >= numberHoursPermission)
                        {
                            // The remainder is above zero here. After the first quota it passes on
                            // only when today's hours exceeded what fitted under that cap, or when
                            // that quota did not apply at all.
                            if (totalExtraHours > 0)
                            {
                                DbMethods.AddExtraHours(date, totalExtraHours.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff212", idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff212"], date);
                            }
                            // As with the first quota, this return skips the night split, the
                            // tiers and the catch-all types.
                            return;
                        }
                    }
                }
            }

            #endregion

            #region *************** Para Horas Noturnas *******************

            // Night-shift split. The remaining hours are placed on the clock by walking the
            // movements, and only the parts that fall inside the night window are booked to this
            // type.
            if (typeAvailable.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff29f"))
            {
                // Anything thrown during the walk, such as an unreadable movement date, lands in
                // the catch below, and the cascade goes on to the tiers with whatever remains.
                try
                {
                    // This return ends the whole call, not just this block, so the tiers and
                    // catch-all types never run for a day without movements.
                    if (todayMoviments == null)
                        return;

                    // An empty table ends the call just like a null one. The delete at the top has
                    // already run, and bookings made by earlier categories stay.
                    if (todayMoviments.Rows.Count == 0)
                        return;

                    // The window always starts on date and ends on the following day, e.g. 22:00
                    // and 07:00 give date 22:00 to date+1 07:00.
                    DateTime initNight = new DateTime(date.Year, date.Month, date.Day, extraHourNightShift.Hour, extraHourNightShift.Minute, extraHourNightShift.Second);
                    DateTime endNight = new DateTime(date.Year, date.Month, date.Day, extraHourNightShiftEnd.Hour, extraHourNightShiftEnd.Minute, extraHourNightShiftEnd.Second);
                    endNight = endNight.AddDays(1);

                    // This schedule id takes the simplified path in the else branch, which only
                    // looks at the last movement of the day.
                    if (todaySchedule.IdSchedules != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                    {
                        // extraHoursMinute is a budget in whole minutes used to find where the
                        // overtime lies on the clock. 2.33 hours is 2h19m48s, so the budget is 139
                        // minutes.
                        TimeSpan tempTimeExtraHours = TimeSpan.FromHours(totalExtraHours);
                        // The budget and totalExtraHours move separately: the budget drops by the
                        // full length of each overtime segment found, while totalExtraHours drops
                        // only by the night part that was booked.
                        int extraHoursMinute = (tempTimeExtraHours.Hours * 60) + tempTimeExtraHours.Minutes;

                        // Same placement of the schedule times on the startDay..endDay range as in
                        // the day-off block above.
                        DateTime todayStartEntry = new DateTime(date.Year, date.Month, date.Day, todaySchedule.EntryHour.Hour, todaySchedule.EntryHour.Minute, todaySchedule.EntryHour.Second);
                        // todayStartEntry and todayEnd2 are the scheduled entry and exit on real
                        // dates. They are rebuilt here because this block keeps its own locals,
                        // apart from those of the day-off blocks.
                        if (todayStartEntry < startDay)
                            todayStartEntry = todayStartEntry.AddDays(1);
                        if (todayStartEntry > endDay)
                            todayStartEntry = todayStartEntry.AddDays(-1);

                        DateTime todayEnd2 = new DateTime(date.Year, date.Month, date.Day, todaySchedule.ExitHour.Hour, todaySchedule.ExitHour.Minute, todaySchedule.ExitHour.Second);
                        if (todayEnd2 < startDay)
                            todayEnd2 = todayEnd2.AddDays(1);
                        if (todayEnd2 > endDay)
                            todayEnd2 = todayEnd2.AddDays(-1);

                        // The widened bounds decide which movements count as overtime, and the
                        // scheduled times decide where each overtime segment is cut. With the
                        // discount flag on, an early entry inside the tolerance is therefore not
                        // overtime at all.
                        DateTime todayStartEntryTolerance = todayStartEntry.AddHours(-todaySchedule.StartEntryHour.Hour).AddMinutes(-todaySchedule.StartEntryHour.Minute).AddSeconds(-todaySchedule.StartEntryHour.Second);
                        DateTime todayEndExitTolerance = todayEnd2.AddHours(todaySchedule.StopExitHour.Hour).AddMinutes(todaySchedule.StopExitHour.Minute).AddSeconds(todaySchedule.StopExitHour.Second);

                        if (todayMoviments != null)
                        {
                            // Each overtime segment is cut against the window the same way. If the
                            // segment starts inside the window it runs to its own end or to
                            // endNight, whichever comes first. If it only ends inside, it counts
                            // from initNight. The comparisons are strict, so a segment starting
                            // exactly at initNight takes the second path.
                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                // The walk moves one row per pass, or past one more row when a
                                // branch ends with its own i++.
                                DateTime dateMoviment = Convert.ToDateTime(todayMoviments.Rows[i]["date"]);

                                // Seconds and milliseconds are dropped from each movement when
                                // IgnoreSecondsOfMovements is on, so segment lengths come out in
                                // whole minutes.
                                if (Parameters.IgnoreSecondsOfMovements)
                                {
                                    // Second is taken off first, then Millisecond, which leaves
                                    // the start of the minute: 21:03:47.250 becomes 21:03:00.000.
                                    // Ticks below a millisecond are not removed.
                                    dateMoviment = dateMoviment.AddSeconds(-dateMoviment.Second);
                                    dateMoviment = dateMoviment.AddMilliseconds(-dateMoviment.Millisecond);
                                }

                                // Entries are recognised through Utils.IsEntryMovement with false
                                // as its second argument. Exits in the next branch are matched
                                // against two fixed type ids, and a third fixed id takes the
                                // branch that works with the schedule breaks. Rows of any other
                                // type only advance the loop.
                                string type = todayMoviments.Rows[i]["movimentType"].ToString();
                                // Only the exit branch reads this flag. There the last row is
                                // handled by counting back from the exit by the remaining budget.
                                bool isLastRecord = (i == todayMoviments.Rows.Count - 1);

                                if (Utils.IsEntryMovement(type, false))
                                {
                                    // An entry counts only when a row follows it and it lies
                                    // before the widened entry window. When
                                    // ExtraHoursDiscountTolerancePeriod is off, being before the
                                    // scheduled entry is enough, even inside the tolerance.
                                    if (((i + 1) < todayMoviments.Rows.Count) // Está entre os registos
                                        && ((dateMoviment < todayStartEntryTolerance) || ((dateMoviment < todayStartEntry) && (!Parameters.ExtraHoursDiscountTolerancePeriod)))) //Antes da Entrada
                                    {
                                        // The following row is read whatever its type; its time
                                        // ends the overtime segment that starts at this entry.
                                        DateTime dateNextMoviment = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);

                                        if (Parameters.IgnoreSecondsOfMovements)
                                        {
                                            dateNextMoviment = dateNextMoviment.AddSeconds(-dateNextMoviment.Second);
                                            dateNextMoviment = dateNextMoviment.AddMilliseconds(-dateNextMoviment.Millisecond);
                                        }

                                        // typeNextMove matters only when the next row is not past
                                        // the scheduled entry. Then it must be an exit for the
                                        // stay to count; with any other type nothing is booked and
                                        // the walk goes on to that row.
                                        string typeNextMove = todayMoviments.Rows[i + 1]["movimentType"].ToString();

                                        // Time after the scheduled entry is normal work, so the
                                        // segment is cut at todayStartEntry.
                                        if (dateNextMoviment > todayStartEntry)//Se for depois da Entrada cortar o que exceder do Inicio da jornada de trabalho
                                        {
                                            // The cast truncates the segment to whole minutes.
                                            int minutesBeforeEntry = (int)((todayStartEntry - dateMoviment).TotalMinutes);

                                            // Example with a 22:00 to 07:00 window and a schedule
                                            // starting at 23:00: arriving at 21:00 gives a
                                            // 120-minute segment. With a budget of 180, the
                                            // 22:00-23:00 part, 1 hour, is booked and 60 minutes
                                            // of budget remain.
                                            if (extraHoursMinute >= minutesBeforeEntry)
                                            {
                                                // Three placements follow for the segment from the
                                                // entry to todayStartEntry: it starts inside the
                                                // window and ends before endNight, starts inside and
                                                // runs past endNight, or starts before the window
                                                // and ends inside it. A segment wholly outside the
                                                // window books nothing but still uses its budget.
                                                if (dateMoviment > initNight && dateMoviment < endNight) //Dentro do Horario de Horas Noturnas
                                                {
                                                    if (todayStartEntry < endNight)
                                                    {
                                                        // The whole segment from the entry up to the
                                                        // scheduled entry is night time here, so all of it
                                                        // is booked.
                                                        TimeSpan differenceTime = todayStartEntry - dateMoviment;
                                                        double quantity = differenceTime.TotalHours;

                                                        if (quantity > 0)
                                                        { 
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;
                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                // The night type is booked on date for every
                                                                // segment, including segments after midnight, with
                                                                // date again as the last argument.
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    { 
                                                        // The scheduled entry is at or after endNight, so
                                                        // only the part up to endNight is night time. With a
                                                        // window ending at 07:00, an entry at 05:00 and a
                                                        // schedule starting at 08:00, 2 hours are booked.
                                                        TimeSpan differenceTime = endNight - dateMoviment;
                                                        double quantity = differenceTime.TotalHours;

                                                        if (quantity > 0)
                                                        { 
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;
                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (todayStartEntry > initNight && todayStartEntry < endNight) //Se pegar na primeira parte das horas noturnas
                                                {
                                                    // The entry was at or before initNight, so only the
                                                    // stretch from initNight to the scheduled entry is
                                                    // night time. An entry exactly at initNight fails
                                                    // the strict test above and lands here, with the
                                                    // same result.
                                                    TimeSpan differenceTime = todayStartEntry - initNight;
                                                    double quantity;
                                                    quantity = differenceTime.TotalHours;

                                                    if (quantity > 0)
                                                    {
                                                        if (quantity > totalExtraHours)
                                                            quantity = totalExtraHours;
                                                          
                                                        totalExtraHours -= quantity;
                                                        if (totalExtraHours < 0)
                                                            totalExtraHours = 0;

                                                        if (quantity > 0)
                                                        {
                                                            DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }

                                                // The whole segment is taken from the budget, even
                                                // when only part of it was night time.
                                                extraHoursMinute -= minutesBeforeEntry;
                                            }
                                            else
                                            {
                                                // The budget is smaller than the segment, so only
                                                // the first extraHoursMinute minutes after the entry
                                                // count as overtime.
                                                DateTime entrada = dateMoviment.AddMinutes(extraHoursMinute);

                                                // Same three placements as above, with entrada,
                                                // where the budget runs out, in place of the
                                                // scheduled entry.
                                                if (dateMoviment > initNight && dateMoviment < endNight) //Dentro do Horario de Horas Noturnas
                                                {
                                                    if (entrada < endNight) //Entrada Ainda a entrar no horario de horas noturnas
                                                    {
                                                        TimeSpan differenceTime = entrada - dateMoviment;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else //Entrada chegada maior que a final do horario de horas noturnos
                                                    {
                                                        // entrada lies past endNight, so the night part
                                                        // stops at endNight.
                                                        TimeSpan differenceTime = endNight - dateMoviment;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (entrada > initNight && entrada < endNight)
                                                {
                                                    // The entry was before the window and entrada inside
                                                    // it, so the part from initNight to entrada counts.
                                                    // An entry at 21:30 with 45 minutes left and a
                                                    // window from 22:00 books 15 minutes.
                                                    TimeSpan differenceTime = entrada - initNight;

                                                    double quantity = differenceTime.TotalHours;

                                                    if (quantity > 0)
                                                    {
                                                        if (quantity > totalExtraHours)
                                                            quantity = totalExtraHours;

                                                        totalExtraHours -= quantity;

                                                        if (totalExtraHours < 0)
                                                            totalExtraHours = 0;

                                                        if (quantity > 0)
                                                        {
                                                            DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }

                                                // The budget is spent, so the walk stops and no
                                                // later movement is examined.
                                                extraHoursMinute = 0;
                                                break; //QUEBRADO
                                            }
                                        }
                                        else if (Utils.IsExitMovement(typeNextMove, false))
                                        {
                                            // Truncated to whole minutes like the pre-entry
                                            // segment.
                                            int minutesInside = (int)((dateNextMoviment - dateMoviment).TotalMinutes);

                                            // Here the whole stay from this entry to the following
                                            // exit lies before the scheduled entry, so all of it
                                            // is overtime when the budget allows. A stay from
                                            // 18:00 to 19:30 is 90 minutes.
                                            if (extraHoursMinute >= minutesInside)
                                            {
                                                if (dateMoviment > initNight && dateMoviment < endNight) //Dentro do Horario de Horas Noturnas
                                                {
                                                    if (dateNextMoviment < endNight)
                                                    {
                                                        // The stay is wholly inside the window, so all of it
                                                        // is booked.
                                                        TimeSpan differenceTime = dateNextMoviment - dateMoviment;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The stay runs past endNight and is cut there.
                                                        TimeSpan differenceTime = endNight - dateMoviment;

                                                        double quantity = differenceTime.TotalHours;

                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (dateNextMoviment > initNight && dateNextMoviment < endNight) //Mesmo Limite de extra
                                                {
                                                    // The entry was before the window and the exit
                                                    // inside it. With a window from 22:00, a stay from
                                                    // 21:00 to 23:00 books 1 hour, while the budget
                                                    // still drops by 120 minutes.
                                                    TimeSpan differenceTime = dateNextMoviment - initNight;
                                                    double quantity = differenceTime.TotalHours;

                                                    if (quantity > 0)
                                                    {
                                                        if (quantity > totalExtraHours)
                                                            quantity = totalExtraHours;

                                                        totalExtraHours -= quantity;

                                                        if (totalExtraHours < 0)
                                                            totalExtraHours = 0;

                                                        if (quantity > 0)
                                                        {
                                                            DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }

                                                // The budget drops by the whole stay, including any
                                                // part outside the window.
                                                extraHoursMinute -= minutesInside;
                                            }
                                            else
                                            {
                                                // Same cut as above: only the first extraHoursMinute
                                                // minutes of the stay count.
                                                DateTime entrada = dateMoviment.AddMinutes(extraHoursMinute);

                                                if (dateMoviment > initNight && dateMoviment < endNight) //Dentro do Horario de Horas Noturnas
                                                {
                                                    if (entrada < endNight)
                                                    {
                                                        TimeSpan differenceTime = entrada - dateMoviment;
                                                        double quantity = differenceTime.TotalHours;

                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        TimeSpan differenceTime = endNight - dateMoviment;
                                                        double quantity = differenceTime.TotalHours;

                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (entrada > initNight && entrada < endNight)
                                                {
                                                    // As before, counting starts at initNight when the
                                                    // entry was before the window.
                                                    TimeSpan differenceTime = entrada - initNight;
                                                    double quantity = differenceTime.TotalHours;
                                                    if (quantity > 0)
                                                    {
                                                        if (quantity > totalExtraHours)
                                                            quantity = totalExtraHours;

                                                        totalExtraHours -= quantity;

                                                        if (totalExtraHours < 0)
                                                            totalExtraHours = 0;

                                                        if (quantity > 0)
                                                        {
                                                            DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }

                                                extraHoursMinute = 0;
                                                break; //QUEBRADO
                                            }

                                            // The paired exit has been used, so the loop skips
                                            // over it.
                                            i++; //PASSAR O CLOCK EXIT
                                        }
                                    }
                                }
                                else if (type == "15fdeb65-f005-4af2-bce3-b65007b2044a" || type == "537680e4-965b-4464-a75d-9571fca36bb5")
                                {
                                    // Mirror of the entry test. The exit must lie past the widened
                                    // exit window, or past the scheduled exit when the tolerance
                                    // is not discounted. It must also not be the first row, since
                                    // the previous row is read.
                                    if ((i > 0) && ((dateMoviment > todayEndExitTolerance) || ((dateMoviment > todayEnd2) && !Parameters.ExtraHoursDiscountTolerancePeriod)))
                                    {
                                        // The previous row is read whatever its type; it decides
                                        // where the overtime segment ending at this exit starts.
                                        DateTime dateLastMoviment = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);

                                        if (Parameters.IgnoreSecondsOfMovements)
                                        {
                                            dateLastMoviment = dateLastMoviment.AddSeconds(-dateLastMoviment.Second);
                                            dateLastMoviment = dateLastMoviment.AddMilliseconds(-dateLastMoviment.Millisecond);
                                        }

                                        string typeLastMove = todayMoviments.Rows[i - 1]["movimentType"].ToString();

                                        // The previous movement lies before the scheduled exit, so
                                        // the overtime segment starts at the scheduled exit.
                                        if (dateLastMoviment < todayEnd2)
                                        {
                                            // For the last row the segment is counted backwards
                                            // from this exit by the whole budget. Example: an exit
                                            // at 23:30 with 60 minutes left gives 22:30-23:30,
                                            // which is booked as 1 hour inside a window starting
                                            // at 22:00.
                                            if (isLastRecord) //Se o seguinte movimento for o ultimo do dia
                                            {
                                                // entrada is this exit taken back by the whole
                                                // budget, so minutesBeforeEnd below equals the
                                                // remaining budget.
                                                DateTime entrada = dateMoviment.AddMinutes(-extraHoursMinute);

                                                int minutesBeforeEnd = (int)((dateMoviment - entrada).TotalMinutes);
                                                if (extraHoursMinute >= minutesBeforeEnd)
                                                {
                                                    // The segment from entrada to this exit is placed
                                                    // against the window the same way as the pre-entry
                                                    // segments: wholly inside, cut at endNight, or
                                                    // counted from initNight.
                                                    if (entrada > initNight && entrada < endNight) //Dentro do Horario de Horas Noturnas
                                                    {
                                                        if (dateMoviment < endNight)
                                                        {
                                                            TimeSpan differenceTime = dateMoviment - entrada;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            TimeSpan differenceTime = endNight - entrada;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (dateMoviment > initNight && dateMoviment < endNight)
                                                    {
                                                        // entrada was before the window, so only initNight
                                                        // to this exit counts. An exit at 23:30 with 120
                                                        // minutes left and a window from 22:00 books 1.5
                                                        // hours.
                                                        TimeSpan differenceTime = dateMoviment - initNight;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }

                                                    extraHoursMinute -= minutesBeforeEnd;
                                                }
                                                else
                                                {
                                                    // With less budget than the segment, only the last
                                                    // extraHoursMinute minutes before this exit count.
                                                    DateTime entradaMaior = dateMoviment.AddMinutes(-extraHoursMinute);
                                                    if (entradaMaior > initNight && entradaMaior < endNight) //Dentro do Horario de Horas Noturnas
                                                    {
                                                        if (dateMoviment < endNight)
                                                        {
                                                            TimeSpan differenceTime = dateMoviment - entradaMaior;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            TimeSpan differenceTime = endNight - entradaMaior;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (dateMoviment > initNight && dateMoviment < endNight)
                                                    {
                                                        TimeSpan differenceTime = dateMoviment - initNight;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }

                                                    extraHoursMinute = 0;
                                                    break; //QUEBRADO
                                                }
                                            }
                                            else
                                            {
                                                // The segment runs from the scheduled exit to this
                                                // exit, truncated to whole minutes.
                                                int minutesAfterEnd = (int)((dateMoviment - todayEnd2).TotalMinutes);

                                                // For an exit that is not the last row, the segment
                                                // starts at todayEnd2. With todayEnd2 at 18:00, this
                                                // exit at 20:00 and a budget of 180 minutes, 120
                                                // minutes are used and 60 remain.
                                                if (extraHoursMinute >= minutesAfterEnd)
                                                {
                                                    // todayEnd2 is inside the window, so the part up to
                                                    // this exit is booked, or up to endNight when the
                                                    // exit is later.
                                                    if (todayEnd2 > initNight && todayEnd2 < endNight) //Dentro do Horario de Horas Noturnas
                                                    {
                                                        if (dateMoviment < endNight)
                                                        {
                                                            TimeSpan differenceTime = dateMoviment - todayEnd2;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            TimeSpan differenceTime = endNight - todayEnd2;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (dateMoviment > initNight && dateMoviment < endNight)
                                                    {
                                                        // The scheduled exit was before the window, so
                                                        // counting starts at initNight. With todayEnd2 at
                                                        // 18:00, an exit at 23:00, a window from 22:00 and
                                                        // at least 300 minutes of budget, 1 hour is booked.
                                                        TimeSpan differenceTime = dateMoviment - initNight;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }

                                                    extraHoursMinute -= minutesAfterEnd;
                                                }
                                                else
                                                {
                                                    // With less budget than the segment, only the last
                                                    // extraHoursMinute minutes before this exit count.
                                                    DateTime entradaMaior = dateMoviment.AddMinutes(-extraHoursMinute);

                                                    // Same placements with entradaMaior, the point the
                                                    // budget reaches back to from this exit.
                                                    if (entradaMaior > initNight && entradaMaior < endNight) //Dentro do Horario de Horas Noturnas
                                                    {
                                                        if (dateMoviment < endNight)
                                                        {
                                                            TimeSpan differenceTime = dateMoviment - entradaMaior;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            TimeSpan differenceTime = endNight - entradaMaior;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (dateMoviment > initNight && dateMoviment < endNight)
                                                    {
                                                        TimeSpan differenceTime = dateMoviment - initNight;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }

                                                    extraHoursMinute = 0;
                                                    break; //QUEBRADO
                                                }
                                            }
                                        }
                                        else if (Utils.IsEntryMovement(typeLastMove, false))
                                        {
                                            // Here the previous row is an entry made at or after
                                            // the scheduled exit, so the whole stay from that
                                            // entry to this exit is overtime.
                                            int minutesInside = (int)((dateMoviment - dateLastMoviment).TotalMinutes);

                                            if (extraHoursMinute >= minutesInside)
                                            {
                                                if (dateLastMoviment > initNight && dateLastMoviment < endNight) //Dentro do Horario de Horas Noturnas
                                                {
                                                    if (dateMoviment < endNight)
                                                    {
                                                        TimeSpan differenceTime = dateMoviment - dateLastMoviment;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        TimeSpan differenceTime = endNight - dateLastMoviment;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (dateMoviment > initNight && dateMoviment < endNight)
                                                {
                                                    // The entry was before the window, so the night part
                                                    // runs from initNight to this exit.
                                                    TimeSpan differenceTime = dateMoviment - initNight;
                                                    double quantity = differenceTime.TotalHours;
                                                    if (quantity > 0)
                                                    {
                                                        if (quantity > totalExtraHours)
                                                            quantity = totalExtraHours;

                                                        totalExtraHours -= quantity;

                                                        if (totalExtraHours < 0)
                                                            totalExtraHours = 0;

                                                        if (quantity > 0)
                                                        {
                                                            DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }

                                                extraHoursMinute -= minutesInside;
                                            }
                                            else
                                            {
                                                // Only the last extraHoursMinute minutes of that
                                                // stay count.
                                                DateTime entradaMaior = dateMoviment.AddMinutes(-extraHoursMinute);

                                                if (entradaMaior > initNight && entradaMaior < endNight) //Dentro do Horario de Horas Noturnas
                                                {
                                                    if (dateMoviment < endNight)
                                                    {
                                                        TimeSpan differenceTime = dateMoviment - entradaMaior;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        TimeSpan differenceTime = endNight - entradaMaior;
                                                        double quantity = differenceTime.TotalHours;
                                                        if (quantity > 0)
                                                        {
                                                            if (quantity > totalExtraHours)
                                                                quantity = totalExtraHours;

                                                            totalExtraHours -= quantity;

                                                            if (totalExtraHours < 0)
                                                                totalExtraHours = 0;

                                                            if (quantity > 0)
                                                            {
                                                                DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (dateMoviment > initNight && dateMoviment < endNight)
                                                {
                                                    TimeSpan differenceTime = dateMoviment - initNight;
                                                    double quantity = differenceTime.TotalHours;
                                                    if (quantity > 0)
                                                    {
                                                        if (quantity > totalExtraHours)
                                                            quantity = totalExtraHours;

                                                        totalExtraHours -= quantity;

                                                        if (totalExtraHours < 0)
                                                            totalExtraHours = 0;

                                                        if (quantity > 0)
                                                        {
                                                            DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                        }
                                                    }
                                                }

                                                extraHoursMinute = 0;
                                                break; //QUEBRADO
                                            }

                                            i++;
                                        }
                                    }
                                }
                                else if (type == "0570cc01-35b1-4060-a64b-dc047fcb5276")
                                {
                                    // This branch runs only when removeBreakHour is false and a
                                    // row follows, since the following row is taken as the return
                                    // from the break.
                                    if (!removeBreakHour && ((i + 1) < todayMoviments.Rows.Count))
                                    {
                                        Breaks schedulebreak = null;
                                        // Starting at int.MaxValue lets the first break within 60
                                        // minutes win the first comparison.
                                        int diff = int.MaxValue;

                                        // A single break is used whatever its distance from the
                                        // movement.
                                        if (todaySchedule.BreaksList.Count == 1)
                                            schedulebreak = (Breaks)todaySchedule.BreaksList[0];
                                        else
                                        {
                                            // With several breaks, the one that contains the
                                            // movement wins. Otherwise the one whose start is
                                            // nearest wins, as long as it is under 60 minutes
                                            // away.
                                            for (int x = 0; x < todaySchedule.BreaksList.Count; x++)
                                            {
                                                Breaks tempSchedule = (Breaks)todaySchedule.BreaksList[x];
                                                // Break times are placed on date only, without the
                                                // day shift applied to the schedule times.
                                                DateTime breakStart = new DateTime(date.Year, date.Month, date.Day, tempSchedule.EntryHour.Hour, tempSchedule.EntryHour.Minute, tempSchedule.EntryHour.Second);
                                                DateTime breakEnd = new DateTime(date.Year, date.Month, date.Day, tempSchedule.ExitHour.Hour, tempSchedule.ExitHour.Minute, tempSchedule.ExitHour.Second);

                                                // A movement inside a break ends the search at once,
                                                // even when an earlier break was already picked as
                                                // the nearest by its start.
                                                if (dateMoviment >= breakStart && dateMoviment <= breakEnd)
                                                {
                                                    schedulebreak = tempSchedule;
                                                    break;
                                                }
                                                else
                                                {
                                                    // Absolute distance in whole minutes, so a break
                                                    // starting before or after the movement is treated
                                                    // alike.
                                                    int tempDif = (int)((breakStart - dateMoviment).TotalMinutes);

                                                    if (tempDif < 0)
                                                        tempDif *= -1;

                                                    // The test is strict, so ties keep the earlier
                                                    // break. With breaks starting 30 minutes before and
                                                    // 30 minutes after the movement, the first one is
                                                    // used.
                                                    if ((tempDif < diff) && (tempDif < 60)) //Não pode ser sincronizado com um intervalo de mais de uma hora
                                                    {
                                                        diff = tempDif;
                                                        schedulebreak = tempSchedule;
                                                    }
                                                }
                                            }
                                        }

                                        // With no matching break or an empty break list nothing is
                                        // booked, but the return row is still skipped below.
                                        if (schedulebreak != null)
                                        {
                                            // The return time is read only once a break has been
                                            // chosen, and it is trimmed the same way as the other
                                            // movements.
                                            DateTime dateNextMoviment = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);

                                            if (Parameters.IgnoreSecondsOfMovements)
                                            {
                                                dateNextMoviment = dateNextMoviment.AddSeconds(-dateNextMoviment.Second);
                                                dateNextMoviment = dateNextMoviment.AddMilliseconds(-dateNextMoviment.Millisecond);
                                            }

                                            // Only a break shorter than the scheduled TsDuration is
                                            // examined.
                                            if ((dateNextMoviment - dateMoviment) < schedulebreak.TsDuration)
                                            {
                                                // For the chosen break the times are placed on
                                                // startDay..endDay, unlike in the search above, so a
                                                // break after midnight lands on the next day.
                                                DateTime breakStart = new DateTime(date.Year, date.Month, date.Day, schedulebreak.EntryHour.Hour, schedulebreak.EntryHour.Minute, schedulebreak.EntryHour.Second);
                                                if (breakStart < startDay)
                                                    breakStart = breakStart.AddDays(1);
                                                if (breakStart > endDay)
                                                    breakStart = breakStart.AddDays(-1);
                                                DateTime breakEnd = new DateTime(date.Year, date.Month, date.Day, schedulebreak.ExitHour.Hour, schedulebreak.ExitHour.Minute, schedulebreak.ExitHour.Second);
                                                if (breakEnd < startDay)
                                                    breakEnd = breakEnd.AddDays(1);
                                                if (breakEnd > endDay)
                                                    breakEnd = breakEnd.AddDays(-1);

                                                // Leaving for the break after its scheduled start:
                                                // the minutes worked from breakStart up to the
                                                // movement are overtime.
                                                if (dateMoviment > breakStart)
                                                { 
                                                    // Truncated to whole minutes: a break starting at
                                                    // 12:30 and a movement at 12:47 give 17.
                                                    int minutesBeforeBreakEnd = (int)((dateMoviment - breakStart).TotalMinutes) ;

                                                    if (extraHoursMinute >= minutesBeforeBreakEnd)
                                                    {
                                                        // breakStart is inside the window, so the part up to
                                                        // the movement is booked, or up to endNight when the
                                                        // movement is later.
                                                        if (breakStart > initNight && breakStart < endNight) //Dentro do Horario de Horas Noturnas
                                                        {
                                                            if (dateMoviment < endNight)
                                                            {
                                                                TimeSpan differenceTime = dateMoviment - breakStart;
                                                                double quantity = differenceTime.TotalHours;
                                                                if (quantity > 0)
                                                                {
                                                                    if (quantity > totalExtraHours)
                                                                        quantity = totalExtraHours;

                                                                    totalExtraHours -= quantity;

                                                                    if (totalExtraHours < 0)
                                                                        totalExtraHours = 0;

                                                                    if (quantity > 0)
                                                                    {
                                                                        DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                TimeSpan differenceTime = endNight - breakStart;
                                                                double quantity = differenceTime.TotalHours;
                                                                if (quantity > 0)
                                                                {
                                                                    if (quantity > totalExtraHours)
                                                                        quantity = totalExtraHours;

                                                                    totalExtraHours -= quantity;

                                                                    if (totalExtraHours < 0)
                                                                        totalExtraHours = 0;

                                                                    if (quantity > 0)
                                                                    {
                                                                        DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else if (dateMoviment > initNight && dateMoviment < endNight)
                                                        {
                                                            // breakStart was before the window, so only
                                                            // initNight to the movement counts.
                                                            TimeSpan differenceTime = dateMoviment - initNight;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }

                                                        }

                                                        extraHoursMinute -= minutesBeforeBreakEnd;
                                                    }
                                                    else
                                                    {
                                                        // With less budget than that gap, only the last
                                                        // extraHoursMinute minutes before the break movement
                                                        // count.
                                                        DateTime dateMoviment2 = dateMoviment.AddMinutes(-extraHoursMinute);

                                                        if (dateMoviment2 > initNight && dateMoviment2 < endNight) //Dentro do Horario de Horas Noturnas
                                                        {
                                                            if (dateMoviment < endNight)
                                                            {
                                                                TimeSpan differenceTime = dateMoviment - dateMoviment2;
                                                                double quantity = differenceTime.TotalHours;
                                                                if (quantity > 0)
                                                                {
                                                                    if (quantity > totalExtraHours)
                                                                        quantity = totalExtraHours;

                                                                    totalExtraHours -= quantity;

                                                                    if (totalExtraHours < 0)
                                                                        totalExtraHours = 0;

                                                                    if (quantity > 0)
                                                                    {
                                                                        DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                TimeSpan differenceTime = endNight - dateMoviment2;
                                                                double quantity = differenceTime.TotalHours;
                                                                if (quantity > 0)
                                                                {
                                                                    if (quantity > totalExtraHours)
                                                                        quantity = totalExtraHours;

                                                                    totalExtraHours -= quantity;

                                                                    if (totalExtraHours < 0)
                                                                        totalExtraHours = 0;

                                                                    if (quantity > 0)
                                                                    {
                                                                        DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else if (dateMoviment > initNight && dateMoviment < endNight)
                                                        {
                                                            TimeSpan differenceTime = dateMoviment - initNight;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }

                                                         }

                                                        extraHoursMinute = 0;
                                                        break; //QUEBRADO
                                                    }

                                                }

                                                // Returning before the scheduled break end: the
                                                // minutes from the return up to breakEnd are
                                                // overtime.
                                                if (dateNextMoviment < breakEnd)
                                                {
                                                    // This check also runs after a late leave, so one
                                                    // short break can give two segments. If the late
                                                    // leave used up the budget, the loop has already
                                                    // stopped.
                                                    int minutesAfterBreak = (int)((breakEnd - dateNextMoviment).TotalMinutes) ;

                                                    if (extraHoursMinute >= minutesAfterBreak)
                                                    {
                                                        // The return is inside the window, so the part up to
                                                        // breakEnd is booked, or up to endNight when
                                                        // breakEnd is later.
                                                        if (dateNextMoviment > initNight && dateNextMoviment < endNight) //Dentro do Horario de Horas Noturnas
                                                        {
                                                            if (breakEnd < endNight)
                                                            {
                                                                TimeSpan differenceTime = breakEnd - dateNextMoviment;
                                                                double quantity = differenceTime.TotalHours;
                                                                if (quantity > 0)
                                                                {
                                                                    if (quantity > totalExtraHours)
                                                                        quantity = totalExtraHours;

                                                                    totalExtraHours -= quantity;

                                                                    if (totalExtraHours < 0)
                                                                        totalExtraHours = 0;

                                                                    if (quantity > 0)
                                                                    {
                                                                        DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                TimeSpan differenceTime = endNight - dateNextMoviment;
                                                                double quantity = differenceTime.TotalHours;
                                                                if (quantity > 0)
                                                                {
                                                                    if (quantity > totalExtraHours)
                                                                        quantity = totalExtraHours;

                                                                    totalExtraHours -= quantity;

                                                                    if (totalExtraHours < 0)
                                                                        totalExtraHours = 0;

                                                                    if (quantity > 0)
                                                                    {
                                                                        DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else if (breakEnd > initNight && breakEnd < endNight)
                                                        {
                                                            // The return was before the window, so the part from
                                                            // initNight to breakEnd counts. A return at 21:30, a
                                                            // breakEnd at 22:30 and a window from 22:00 book 30
                                                            // minutes.
                                                            TimeSpan differenceTime = breakEnd - initNight;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }
                                                        }

                                                        // The budget drops by the whole gap, even when less
                                                        // of it was night time.
                                                        extraHoursMinute -= minutesAfterBreak;
                                                    }
                                                    else
                                                    {
                                                        // With less budget than that gap, only the first
                                                        // extraHoursMinute minutes after the return count.
                                                        DateTime breakEnd2 = dateNextMoviment.AddMinutes(extraHoursMinute);

                                                        if (dateNextMoviment > initNight && dateNextMoviment < endNight) //Dentro do Horario de Horas Noturnas
                                                        {
                                                            if (breakEnd2 < endNight)
                                                            {
                                                                TimeSpan differenceTime = breakEnd2 - dateNextMoviment;
                                                                double quantity = differenceTime.TotalHours;
                                                                if (quantity > 0)
                                                                {
                                                                    if (quantity > totalExtraHours)
                                                                        quantity = totalExtraHours;

                                                                    totalExtraHours -= quantity;

                                                                    if (totalExtraHours < 0)
                                                                        totalExtraHours = 0;

                                                                    if (quantity > 0)
                                                                    {
                                                                        DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                TimeSpan differenceTime = endNight - dateNextMoviment;
                                                                double quantity = differenceTime.TotalHours;
                                                                if (quantity > 0)
                                                                {
                                                                    if (quantity > totalExtraHours)
                                                                        quantity = totalExtraHours;

                                                                    totalExtraHours -= quantity;

                                                                    if (totalExtraHours < 0)
                                                                        totalExtraHours = 0;

                                                                    if (quantity > 0)
                                                                    {
                                                                        DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else if (breakEnd2 > initNight && breakEnd2 < endNight)
                                                        {
                                                            TimeSpan differenceTime = breakEnd2 - initNight;
                                                            double quantity = differenceTime.TotalHours;
                                                            if (quantity > 0)
                                                            {
                                                                if (quantity > totalExtraHours)
                                                                    quantity = totalExtraHours;

                                                                totalExtraHours -= quantity;

                                                                if (totalExtraHours < 0)
                                                                    totalExtraHours = 0;

                                                                if (quantity > 0)
                                                                {
                                                                    DbMethods.AddExtraHours(date, quantity.ToString(), "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                                                }
                                                            }
                                                        }

                                                        extraHoursMinute = 0;
                                                        break;//QUEBRADO
                                                    }
                                                }
                                            }
                                        }

                                        // The return movement has been used, so it is skipped.
                                        i++;
                                    }
                                }

                                // The walk stops as soon as the budget is used up.
                                if (extraHoursMinute <= 0)
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Simplified path: the night hours are the time from initNight to the last
                        // movement, minus whatever lies after endNight.
                        DateTime lastTime = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]);

                        if (Parameters.IgnoreSecondsOfMovements)
                        {
                            lastTime = lastTime.AddSeconds(-lastTime.Second);
                            lastTime = lastTime.AddMilliseconds(-lastTime.Millisecond);
                        }

                        // A last movement at or before initNight leaves this path with nothing
                        // booked.
                        if (lastTime > initNight)
                        {
                            TimeSpan differentTime = lastTime - initNight;
                            // quantity starts as the whole span from initNight to the last
                            // movement. No earlier movement and no schedule time is looked at on
                            // this path.
                            double quantity = differentTime.TotalHours;

                            if (quantity > 0)
                            {
                                if (quantity > totalExtraHours)
                                    quantity = totalExtraHours;

                                totalExtraHours -= quantity;

                                if (totalExtraHours < 0)
                                    totalExtraHours = 0;

                                // Example with a 22:00 to 07:00 window, 12 hours left and a last
                                // movement at 08:00 the next day: 10 hours are taken, then the 1
                                // hour after 07:00 is handed back. That books 9 hours and leaves
                                // 3.
                                if (lastTime > endNight)
                                {
                                    TimeSpan differenceTime = lastTime - endNight;

                                    double quantityToRemove = differenceTime.TotalHours;
                                    if (quantityToRemove > quantity)
                                        quantityToRemove = quantity;

                                    quantity -= quantityToRemove;
                                    // The part after endNight goes back into totalExtraHours, so
                                    // the tiers below still see it.
                                    totalExtraHours += quantityToRemove;
                                }

                                if (quantity > 0)
                                {
                                    DbMethods.AddExtraHours(date, quantity.ToString(),
                                "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee, typeAvailable["20bc091b-dfce-43d9-b09d-d45a989ff29f"], date);
                                }
                            }
                        }
                    }
                }
                catch (Exception cae)
                {
                    // An error here is only logged at debug level. Bookings already made stay, and
                    // totalExtraHours keeps the value it had when the error occurred.
                    Shared.Log.Debug((DbMethods.UseCloud ? DbMethods.AccountID + " " : "") + "Error process night extra hours: " + cae.Message,cae);
                }
            }

            // Tier: everything above 2 hours goes to this type, leaving exactly 2; e.g. 3.5 books
            // 1.5.
            if ((totalExtraHours > 2) && (typeAvailable.ContainsKey("61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d")))
            {
                // The tiers work on what the night split left. For example, 4 hours with 1.5
                // booked as night leave 2.5, and 0.5 is booked here.
                double diffHoras = totalExtraHours - 2;

                if (diffHoras > 0)
                {
                    DbMethods.AddExtraHours(date, diffHoras.ToString(),
                        "61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d", idEmployee, typeAvailable["61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d"], date);
                }

                totalExtraHours -= diffHoras;
            }

            // Next tier: everything above 1 hour, leaving exactly 1. After the previous tier, the
            // 2 left become 1 booked and 1 remaining. Neither tier ends the call.
            if ((totalExtraHours > 1) && (typeAvailable.ContainsKey("79435897-22bf-496a-a950-08b513743935")))
            {
                // With 1.5 left this books 0.5. With 1 or less the block is skipped and the
                // remainder goes on unchanged.
                double diffHoras = totalExtraHours - 1;

                if (diffHoras > 0)
                {
                    DbMethods.AddExtraHours(date, diffHoras.ToString(),
                        "79435897-22bf-496a-a950-08b513743935", idEmployee, typeAvailable["79435897-22bf-496a-a950-08b513743935"], date);
                }

                totalExtraHours -= diffHoras;
            }
            #endregion

            #region ************** Para Horas de Folga do Dia Seguinte ********************

            // Hours worked before the night window start go to this type.
            if (typeAvailable.ContainsKey("a0e732e9-5ee6-47bf-92a3-b7db1920acea"))
            {
                // An error inside is logged by the catch below, and the catch-all types still run
                // with what remains.
                try
                {
                    // This return ends the whole call, so the catch-all types never run for a day
                    // without movements.
                    if (todayMoviments == null)
                        return;

                    if (todayMoviments.Rows.Count == 0)
                        return;

                    // Only the last movement of the day is looked at, so earlier stays play no
                    // part in this split.
                    DateTime lastMoviment = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]);
                    if (Parameters.IgnoreSecondsOfMovements)
                    {
                        lastMoviment = lastMoviment.AddSeconds(-lastMoviment.Second);
                        lastMoviment = lastMoviment.AddMilliseconds(-lastMoviment.Millisecond);
                    }

                    // Only the window start matters here: date at the configured start time.
                    DateTime initNight = new DateTime(date.Year, date.Month, date.Day, extraHourNightShift.Hour, extraHourNightShift.Minute, extraHourNightShift.Second);

                    // When the last movement is at or before initNight, the whole remainder goes
                    // here and the call ends, even when nothing was booked.
                    if (lastMoviment <= initNight)
                    {
                        if (totalExtraHours > 0)
                        {
                            DbMethods.AddExtraHours(date, totalExtraHours.ToString(), "a0e732e9-5ee6-47bf-92a3-b7db1920acea", idEmployee, typeAvailable["a0e732e9-5ee6-47bf-92a3-b7db1920acea"], date);
                        }
                        return;
                    }

                    //Horas Antes das Horas Noturnas:
                    TimeSpan differentTime = lastMoviment - initNight;

                    // The hours between initNight and the last movement are kept for later
                    // categories. Example: 3 hours left, initNight 22:00 and a last movement at
                    // 23:00 book 2 and keep 1. When the night part is at least the remainder,
                    // nothing is booked here.
                    double quantity = totalExtraHours - differentTime.TotalHours;

                    if (quantity > 0)
                    {
                        DbMethods.AddExtraHours(date, quantity.ToString(), "a0e732e9-5ee6-47bf-92a3-b7db1920acea", idEmployee, typeAvailable["a0e732e9-5ee6-47bf-92a3-b7db1920acea"], date);
                        totalExtraHours -= quantity;
                    }
                }
                catch (Exception cae)
                {
                    // Same handling as the night block: logged at debug level, and bookings
                    // already made stay.
                    Shared.Log.Debug((DbMethods.UseCloud ? DbMethods.AccountID + " " : "") + "Error process daily extra hours: " + cae.Message, cae);
                }
            }
            #endregion

            #region  *************** Para  Horas Fora do Período ******************

            // Catch-all types: the first one present takes the whole remainder and the call ends.
            // The second is used only when the first is absent.
            if (typeAvailable.ContainsKey("053cca18-f573-4429-aef3-dec5258c3a5b"))
            {
                // The remainder can be zero here, because the night split does not return. This
                // test keeps a zero row from being stored.
                if (totalExtraHours > 0)
                {
                    DbMethods.AddExtraHours(date, totalExtraHours.ToString(), "053cca18-f573-4429-aef3-dec5258c3a5b", idEmployee, typeAvailable["053cca18-f573-4429-aef3-dec5258c3a5b"], date);
                }
                // This return also skips the closing log line, so nothing is logged even when the
                // remainder was zero.
                return;
            }
            else if (typeAvailable.ContainsKey("195c9bcd-dd1d-4396-b276-58519eb3b540"))
            {
                if (totalExtraHours > 0)
                {
                    DbMethods.AddExtraHours(date, totalExtraHours.ToString(), "195c9bcd-dd1d-4396-b276-58519eb3b540", idEmployee, typeAvailable["195c9bcd-dd1d-4396-b276-58519eb3b540"], date);
                }
                return;
            }
            #endregion

            // Reaching this line means no category took what is left. The amount is only logged,
            // never stored.
            Shared.Log.Debug((DbMethods.UseCloud ? DbMethods.AccountID + " " : "") + "There are " + totalExtraHours.ToString() + " extraHours that not be contabelized for employee "
                                                + idEmployee + " on day " + Utils.DateTimeToString(date) + "!");


        }
   }
}
