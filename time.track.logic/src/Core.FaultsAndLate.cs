/*
 * Computes attendance results for employees on schedules: weekly hour balances, missing-entry
 * faults and late time. CheckAbsencesAndExtraHoursOnWeekSchedule widens a date to its
 * Monday–Sunday week. It clears earlier automatic faults and extra hours, lowers the expected
 * hours for off-schedule days, absences, vacations and holidays, and compares the worked minutes
 * with what remains. A shortfall becomes unjustified absences written backwards through
 * CheckIfCanAddAbsence; a surplus becomes extra hours on the latest scheduled day. verifyLate
 * checks a day's movements against the entry window and passes the late amount to GetAbsenceTime,
 * which uses GetCurrentAbsence, GetLateAfterAbsence and the first break to leave out time already
 * covered.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using log4net;
using utils = time.track.utils.Shared;
using DataLayer;

namespace time.track.logic;

public partial class Core {
    /// <summary>
    /// Reads row 0 of dtSchedule for the schedule id, weekly hours and tolerance, and row 0 of
    /// dtEmployee for the country, so both tables need at least one row. Each run recomputes the
    /// whole week: it deletes the period's automatic faults and extra hours before writing new
    /// ones.
    /// </summary>
    public void CheckAbsencesAndExtraHoursOnWeekSchedule(string idEmployees, DateTime date, DataTable dtSchedule, DataTable dtEmployee) {
        // The period starts as midnight to 23:59:59 of the given day; the switch below stretches
        // it to the Monday and Sunday of that week.
        var startDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
        var endDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

        #region inicializar os dados do periodo
        // Example: a Wednesday becomes the preceding Monday 00:00 through the following Sunday
        // 23:59:59; a Monday keeps its start and a Sunday keeps its end.
        switch (date.DayOfWeek) {
            case DayOfWeek.Monday:
                startDate = startDate.AddDays(0);
                endDate = endDate.AddDays(6);
                break;
            case DayOfWeek.Tuesday:
                startDate = startDate.AddDays(-1);
                endDate = endDate.AddDays(5);
                break;
            case DayOfWeek.Wednesday:
                startDate = startDate.AddDays(-2);
                endDate = endDate.AddDays(4);
                break;
            case DayOfWeek.Thursday:
                startDate = startDate.AddDays(-3);
                endDate = endDate.AddDays(3);
                break;
            case DayOfWeek.Friday:
                startDate = startDate.AddDays(-4);
                endDate = endDate.AddDays(2);
                break;
            case DayOfWeek.Saturday:
                startDate = startDate.AddDays(-5);
                endDate = endDate.AddDays(1);
                break;
            case DayOfWeek.Sunday:
                startDate = startDate.AddDays(-6);
                endDate = endDate.AddDays(0);
                break;
        }
        #endregion

        #region inicalizar as variaveis de semana
        // Row 0 is read without a check, so an empty schedule table throws here.
        var idSchedule = dtSchedule.Rows[0]["idSchedules"].ToString();
        // The weekly hours are stored as a datetime; subtracting the fixed base date turns them
        // into a TimeSpan that is reduced step by step below.
        var tsWorkHours = Convert.ToDateTime(dtSchedule.Rows[0]["minWeekWorkHours"]) - new DateTime(2001, 1, 1);
        var tsTolerance = new TimeSpan();
        // If the tolerance column cannot be converted, the error is logged and the tolerance stays
        // zero, which switches off the tolerance check further down.
        try {
            var dtTolerance = Convert.ToDateTime(dtSchedule.Rows[0]["toleranceWeekIsento"]);
            tsTolerance = new TimeSpan(dtTolerance.Hour, dtTolerance.Minute, dtTolerance.Second);
        } catch (Exception ex) {
            utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Logic", ex);
        }
        // The weekly hours are spread over five working days, so 40 hours gives 8 per day. That
        // daily share is what each excluded day removes below.
        var dailyHours = tsWorkHours.TotalHours / 5;
        #endregion

        #region contar quantos dias ausente tem no mes anterior, caso o mes tenha iniciado em dias de trabalho
        // When the week began in the previous month, the days before the first scheduled day are
        // walked one by one. startDate moves forward past them, so the deletions, queries and
        // fault placement that follow begin at the first scheduled day. The loop also stops on
        // reaching date.
        if (startDate.Month != date.Month) {
            while (!HasEmployeeSchedule(idEmployees, startDate, out var dt, out var hasSplit, out var hasIsento)) {
                //verificar dias de trabalho antes de inicializar a semana
                if (startDate >= date) {
                    break;
                }
                // Only Monday to Friday cost a daily share, matching the five-day split above.
                if (startDate.DayOfWeek == DayOfWeek.Monday || startDate.DayOfWeek == DayOfWeek.Tuesday || startDate.DayOfWeek == DayOfWeek.Wednesday || startDate.DayOfWeek == DayOfWeek.Thursday || startDate.DayOfWeek == DayOfWeek.Friday) {
                    tsWorkHours = tsWorkHours.Subtract(TimeSpan.FromHours(dailyHours));
                }
                //proximo dia
                startDate = startDate.AddDays(1);
            }
        }
        #endregion

        #region apagar as Faltas "Irregularidades ao Horario de Trabalho" no periodo todo, caso existam
        // Passes the adjusted startDate as both period start and reference date, with isento
        // false, no employee row and fullDay false. Because dtEmployee is null, the hour-package
        // branch in removeFaultToAbsences never applies here.
        removeFaultToAbsences(idEmployees, startDate, endDate, startDate, false, null, false);
        #endregion

        #region limpar todas as horas extras registadas na ferramenta
        // Existing extra hours are cleared first so that running the method again on the same week
        // does not stack results.
        _logic.DbMethods.DeleteExtraHoursFromEmployeeOnPeriod(idEmployees, startDate, endDate);
        #endregion

        #region percorrer os dias da semana e verificar se o colaborador esteve ausente nos dias (caso o horario seja o mesmo que esta a ser verificado); caso seja diferente ou nao exista horario, retira as horas diarias a carga horaria.
        // Each day of the period lowers the target. A day on a different schedule loses a full
        // daily share. A day on this schedule, or with none, loses its absence hours, a vacation
        // share and, on weekdays, a holiday share.
        var dateTemp1 = startDate;
        // endDate is 23:59:59, so the loop runs once for each day, Sunday included.
        while (dateTemp1 < endDate) {
            // Days with no schedule at all skip this branch and still go through the absence,
            // vacation and holiday checks.
            if (HasEmployeeSchedule(idEmployees, dateTemp1, out var dt, out var hasSplit, out var hasIsento) && dt.Rows[0]["idSchedules"].ToString() != idSchedule) {
                tsWorkHours = tsWorkHours.Subtract(TimeSpan.FromHours(dailyHours));
                dateTemp1 = dateTemp1.AddDays(1);
                continue;
            }

            //Verifica se o colaborador esteve ausente
            var dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployees, dateTemp1, dateTemp1.AddDays(1).AddSeconds(-1), dateTemp1, true, false, true);
            // Absences with any of the six reasons listed in the comment below are skipped. Every
            // other absence subtracts its stored hours and then its minutes from the target.
            for (var i = 0; i < dtAbsences.Rows.Count; i++) {
                if (dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbb"
                     && dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbc"
                     && dtAbsences.Rows[i]["idReason"].ToString() != "de0032ab-357b-42e9-9188-d61592dbe2c5"
                     && dtAbsences.Rows[i]["idReason"].ToString() != "ecc9338f-64ed-4ce0-84df-4be195cd4757"
                     && dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbd"
                     && dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbe") { //64696ecc-4ffd-4e76-b646-67b947444cbb- Falta Injustificada
                    //64696ecc-4ffd-4e76-b646-67b947444cbc- Falta Justificada
                    //de0032ab-357b-42e9-9188-d61592dbe2c5- Irregularidades ao Horario de Trabalho
                    //ecc9338f-64ed-4ce0-84df-4be195cd4757 - Saida Privada
                    //64696ecc-4ffd-4e76-b646-67b947444cbd - Ajuste Falta Injustificada
                    //64696ecc-4ffd-4e76-b646-67b947444cbe - Ajuste Falta Justificada
                    var hours = Convert.ToInt32(dtAbsences.Rows[i]["hours"]);
                    var minutes = Convert.ToInt32(dtAbsences.Rows[i]["minutes"]);
                    tsWorkHours = tsWorkHours.Subtract(TimeSpan.FromHours(hours));
                    tsWorkHours = tsWorkHours.Subtract(TimeSpan.FromMinutes(minutes));
                }
            }

            //verificar se o dia tem ferias
            var employeeVacationDays = 0;
            // A vacation day removes one daily share on any weekday, while holidays below count
            // only from Monday to Friday.
            if (IsEmployeeOnVacations(idEmployees, dateTemp1, out employeeVacationDays)) {
                tsWorkHours = tsWorkHours.Subtract(TimeSpan.FromHours(dailyHours));
            }

            //Verificar se o dia é feriado
            if (dateTemp1.DayOfWeek != DayOfWeek.Sunday && dateTemp1.DayOfWeek != DayOfWeek.Saturday && VerifyHolidays(dateTemp1, idEmployees, out var temp, out var holidayName)) {
                tsWorkHours = tsWorkHours.Subtract(TimeSpan.FromHours(dailyHours));
            }
            dateTemp1 = dateTemp1.AddDays(1);
        }

        #endregion

        #region calcular as horas efetivas/extras realizadas para comprar com as horas semanais
        // Sums the worked minutes over the period from the work summary rows.
        var totalMinutesEffectiveHours = 0;
        var dtEffHours = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployees, "", false, false, false, false, false, false);
        for (var i = 0; i < dtEffHours.Rows.Count; i++) {
            // Both columns are datetimes whose time of day holds the amount; only hours and
            // minutes are summed and seconds are dropped.
            var dtEfectiveHours = Convert.ToDateTime(dtEffHours.Rows[i]["efectiveWorkHours"]);
            var dtExtraHours = Convert.ToDateTime(dtEffHours.Rows[i]["extraHours"]);
            // With FullEffectiveHours, the extra-hours value is replaced by today's midnight,
            // whose hour and minute are zero, so only effective hours count.
            if (_logic.Parameters.FullEffectiveHours) {
                dtExtraHours = DateTime.Now.Date;
            }
            totalMinutesEffectiveHours += dtEfectiveHours.Hour * 60 + dtEfectiveHours.Minute + dtExtraHours.Hour * 60 + dtExtraHours.Minute;
        }
        #endregion

        #region fazer a diferenca e verificar se excedeu ou nao os limites da rotina.
        // A positive value means more worked than the reduced target, a negative value means
        // fewer. Example: a target of 40h (2400 min) and 2370 min worked gives -30.
        var tsDiff = (int)(totalMinutesEffectiveHours - tsWorkHours.TotalMinutes);

        // With a 60-minute tolerance, a difference of -30 or +45 is set to zero and nothing is
        // recorded. A difference of exactly 60 is kept because the test is strict.
        if (tsTolerance.TotalMinutes > 0) {
            if (((tsDiff < 0) ? (tsDiff * -1) : tsDiff) < tsTolerance.TotalMinutes)
                tsDiff = 0;
        }
        #endregion

        // Shortfalls are written only once the whole week is in the past.
        if (tsDiff < 0) {
            //retirar do ultimo dia e se necessario, dos anteriores, as horas em falta - falta injustificada - quando negativo
            if (endDate < DateTime.Now) {
                tsDiff = tsDiff * -1;
                // Missing minutes are placed backwards from the end of the week, at most one daily
                // share per scheduled day. Example: with 8 daily hours (480 min) and 600 missing,
                // the last scheduled day gets 480 and the scheduled day before it gets 120.
                var minPerDay = (int)(dailyHours * 60);

                dateTemp1 = endDate.Date;
                while (dateTemp1 >= startDate) {
                    if (!HasEmployeeSchedule(idEmployees, dateTemp1, out var dt, out var hasSplit, out var hasIsento)) {
                        dateTemp1 = dateTemp1.AddDays(-1);
                        continue;
                    }
                    // Each fault ends at the schedule's endOfDay value and begins temp minutes
                    // before it.
                    var stopDate = Convert.ToDateTime(dt.Rows[0]["endOfDay"]);

                    var temp = minPerDay;
                    // When the remainder equals exactly one daily share, the else branch takes all
                    // of it and sets tsDiff to zero.
                    if (tsDiff > minPerDay) {
                        temp = minPerDay;
                        tsDiff -= minPerDay;
                    } else {
                        temp = tsDiff;
                        tsDiff = 0;
                    }

                    //registar as faltas nos dias necessarios para descontar as horas negativas.
                    var message = new DataTable();
                    message.Columns.Add("start", typeof(DateTime));
                    message.Columns.Add("stop", typeof(DateTime));
                    var tsTotalAbsences = new TimeSpan();
                    CheckIfCanAddAbsence(idEmployees, stopDate.AddMinutes(-temp), stopDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref message, ref tsTotalAbsences);

                    dateTemp1 = dateTemp1.AddDays(-1);
                    //ir para o dia anterior ate tsDiff <= 0, caso não tem tsDiff>0, sai do ciclo.
                    if (dateTemp1 < startDate || tsDiff <= 0) {
                        break;
                    }
                }
            }
        } else if (tsDiff > 0) {
            //verificar se o dia tem horario e inserir as horas extras
            dateTemp1 = endDate.Date;
            while (dateTemp1 >= startDate && tsDiff > 0) {
                if (HasEmployeeSchedule(idEmployees, dateTemp1, out var dt, out var hasIsento, out var hasSplit)) {
                    // Expects a country column in row 0 of dtEmployee.
                    AddExtraHoursWeekSchedule(idEmployees, dateTemp1, TimeSpan.FromMinutes(tsDiff), dtEmployee, dtEmployee.Rows[0]["country"].ToString());
                    break;
                }
                dateTemp1 = dateTemp1.AddDays(-1);
            }
        }
    }

    /// <summary>
    /// Returns true only when movs is not null and has no rows, for both exempt and regular
    /// schedules. With one or more rows the loops only decide when to stop scanning and leave the
    /// result false, and a null movs also gives false. The fixed schedule id checked first always
    /// returns false.
    /// </summary>
    public bool verifyFault(DataTable scheduleDet, DataTable movs, DateTime date) {
        var addFalta = false;

        if (scheduleDet.Rows[0]["idSchedules"].ToString() == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            return false;

        // The isento column must convert to a bool; if it is true, the branch takes the exempt
        // path, where only the number of movements decides the result.
        if (Convert.ToBoolean(scheduleDet.Rows[0]["isento"])) {
            //se estiver isento de horario e não existir nenhum mov, logo esta falta
            if (movs != null) {
                if (movs.Rows.Count > 0) {
                    for (var j = 0; j < movs.Rows.Count; j++) {
                        try {
                            if (Utils.IsEntryMovement(movs.Rows[j]["movimentType"].ToString(), false)) {
                                break;
                            }
                        } catch (Exception exc1) {
                            utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (verifyFault) - Verifing mov type.", exc1);
                        }
                    }
                } else {
                    addFalta = true;
                }
            }
        } else {
            // VER SE EXISTEM MOVIMENTOS, CASO NÃO EXISTAM MARCAR COMO FALTA.
            var entryHoursHour = Convert.ToDateTime(scheduleDet.Rows[0]["entryHour"]);
            var startEntryHourHour = Convert.ToDateTime(scheduleDet.Rows[0]["startEntryHour"]);

            // The accepted window opens startEntryHour before entryHour and is then placed on
            // date's calendar day. Example: entry 09:00 with 00:30 gives 08:30. Only the time of
            // day is kept, so a result before midnight wraps to a late hour on date itself.
            var minAcceptedHour = entryHoursHour;
            minAcceptedHour = minAcceptedHour.AddHours(-startEntryHourHour.Hour);
            minAcceptedHour = minAcceptedHour.AddMinutes(-startEntryHourHour.Minute);
            minAcceptedHour = minAcceptedHour.AddSeconds(-startEntryHourHour.Second);
            minAcceptedHour = new DateTime(date.Year, date.Month, date.Day, minAcceptedHour.Hour, minAcceptedHour.Minute, minAcceptedHour.Second);

            var exitHoursHour = Convert.ToDateTime(scheduleDet.Rows[0]["exitHour"]);
            var stopExitHourHour = Convert.ToDateTime(scheduleDet.Rows[0]["stopExitHour"]);

            // The window closes stopExitHour after exitHour. Example: exit 18:00 plus 01:00 gives
            // 19:00 on date.
            var maxAcceptedHour = exitHoursHour;
            maxAcceptedHour = maxAcceptedHour.AddHours(stopExitHourHour.Hour);
            maxAcceptedHour = maxAcceptedHour.AddMinutes(stopExitHourHour.Minute);
            maxAcceptedHour = maxAcceptedHour.AddSeconds(stopExitHourHour.Second);
            maxAcceptedHour = new DateTime(date.Year, date.Month, date.Day, maxAcceptedHour.Hour, maxAcceptedHour.Minute, maxAcceptedHour.Second);

            if (movs != null) {
                if (movs.Rows.Count > 0) {
                    for (var j = 0; j < movs.Rows.Count; j++) {
                        try {
                            var dt1 = Convert.ToDateTime(movs.Rows[j]["date"]);
                            if (minAcceptedHour <= dt1 && maxAcceptedHour >= dt1) {
                                break;
                            }
                        } catch (Exception exc1) {
                            utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (verifyFault) - Verifing mov type.", exc1);
                        }
                    }
                } else {
                    addFalta = true;
                }
            }
        }

        return addFalta;
    }

    /// <summary>
    /// Returns how late the day's arrival was, or zero. Zero comes back for the fixed schedule id
    /// or an exempt schedule, and when the first entry is inside or before the entry window. A late
    /// amount is produced only from row 0 of movs, when that row is an entry later than the window;
    /// a late entry in any later row leaves the result at zero.
    /// </summary>
    public TimeSpan verifyLate(DataTable scheduleDet, DataTable movs, DateTime date, string idEmployee, Schedules todaySchedule) {
        var timeAbsence = new TimeSpan();

        if (scheduleDet.Rows[0]["idSchedules"].ToString() == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" || Convert.ToBoolean(scheduleDet.Rows[0]["isento"])) {
            return timeAbsence;
        }
        var entryHoursHour = Convert.ToDateTime(scheduleDet.Rows[0]["entryHour"]);
        // entryHourDate is the nominal entry time on date. It becomes the reference when
        // ToleranceCountToLateEntry is set.
        var entryHourDate = new DateTime(date.Year, date.Month, date.Day, entryHoursHour.Hour, entryHoursHour.Minute, entryHoursHour.Second);
        var startEntryHourHour = Convert.ToDateTime(scheduleDet.Rows[0]["startEntryHour"]);

        var minAcceptedHour = entryHoursHour;
        minAcceptedHour = minAcceptedHour.AddHours(-startEntryHourHour.Hour);
        minAcceptedHour = minAcceptedHour.AddMinutes(-startEntryHourHour.Minute);
        minAcceptedHour = minAcceptedHour.AddSeconds(-startEntryHourHour.Second);
        minAcceptedHour = new DateTime(date.Year, date.Month, date.Day, minAcceptedHour.Hour, minAcceptedHour.Minute, minAcceptedHour.Second);

        var stopEntryHourHour = Convert.ToDateTime(scheduleDet.Rows[0]["stopEntryHour"]);

        // The late window closes stopEntryHour after entryHour. Example: 09:00 plus 00:15 gives
        // 09:15.
        var maxAcceptedHour = entryHoursHour;
        maxAcceptedHour = maxAcceptedHour.AddHours(stopEntryHourHour.Hour);
        maxAcceptedHour = maxAcceptedHour.AddMinutes(stopEntryHourHour.Minute);
        maxAcceptedHour = maxAcceptedHour.AddSeconds(stopEntryHourHour.Second);
        maxAcceptedHour = new DateTime(date.Year, date.Month, date.Day, maxAcceptedHour.Hour, maxAcceptedHour.Minute, maxAcceptedHour.Second);

        var absences = new Absences(_logic);
        // Holds all of the employee's absences for the day, from midnight to 23:59:59.
        // GetAbsenceTime uses them so that time covered by an absence is not counted as late.
        ArrayList absencesList = absences.GetAbsencesArrayList(date.Date, new DateTime(date.Year, date.Month, date.Day, 23, 59, 59), idEmployee, false);
        ArrayList brkList = todaySchedule.BreaksList;

        Breaks brk;
        // Only the first break of today's schedule is used, and LoadEntryAndOutDates places its
        // times on date.
        if (brkList == null) {
            brk = null;
        } else if (brkList.Count == 0) {
            brk = null;
        } else {
            brk = (Breaks)brkList[0];
            brk.LoadEntryAndOutDates(date.Date);
        }
        if (movs != null && movs.Rows.Count > 0) {
            for (var j = 0; j < movs.Rows.Count; j++) {
                try {
                    if (Utils.IsEntryMovement(movs.Rows[j]["movimentType"].ToString(), false)) {
                        var dt1 = Convert.ToDateTime(movs.Rows[j]["date"]);
                        if (minAcceptedHour <= dt1 && maxAcceptedHour >= dt1) {//Chegou às horas correctas
                            break;
                        }
                        if (dt1 < minAcceptedHour) {//Chegou antes da janela. Não ganha Credito
                            break;
                        }
                        // Example: the window ends 09:15, the nominal entry is 09:00 and the
                        // arrival is 09:40. With ToleranceCountToLateEntry the gap is measured
                        // from 09:00 (40 min before adjustments); otherwise it is measured from
                        // 09:15 (25 min).
                        if (dt1 > maxAcceptedHour && j == 0) {//Chegou atrasado.Primeiro da lista.
                            if (_logic.Parameters.ToleranceCountToLateEntry) {
                                timeAbsence = GetAbsenceTime(dt1, entryHourDate, absencesList, brk);
                            } else {
                                timeAbsence = GetAbsenceTime(dt1, maxAcceptedHour, absencesList, brk);
                            }
                            break;
                        }
                    }
                } catch (Exception exc1) {
                    utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (verifyFault) - Verifing mov type.", exc1);
                }
            }
        }
        return timeAbsence;
    }

    //when employee arrives late verify absences to return late time
    public TimeSpan GetAbsenceTime(DateTime movDate, DateTime stopEntryHour2, ArrayList absencesList, Breaks brk) {
        // Measures lateness from stopEntryHour2 to movDate. With no absences, or when the matching
        // absence has the reason compared below, the plain gap is used, minus any overlap with brk
        // unless BreakCountToLateTime is set or brk is null. Otherwise only the gap before the
        // absence starts and the time after it ends are counted.
        var noAbsences = false;

        //se não existir ausência manter modo actual
        //se existir, verificar se é dia completo ou não, não esquecendo que mesmo em dia completo pode entrar tarde e a ausência pode ser apenas parcial
        if (absencesList == null || absencesList.Count == 0) {
            noAbsences = true;
        }
        if (!noAbsences) {
            // Takes the first absence in list order that starts at or before movDate.
            var currentAbsence = GetCurrentAbsence(absencesList, movDate);//Responsavel por tirar a ausencia do arraylist de acordo com o registo do movimento

            if (currentAbsence != null && currentAbsence.IdReason == "de0032ab-357b-42e9-9188-d61592dbe2c5") {
                noAbsences = true;
            }
        }
        if (noAbsences) {
            if (_logic.Parameters.BreakCountToLateTime || brk == null) {
                var tempTimeGTdayNoAbsence = movDate - stopEntryHour2;
                return tempTimeGTdayNoAbsence;
            }
            // Break times are set on movDate's day. A time earlier than the reference is moved one
            // day later, so a break after midnight still falls after the entry time.
            var tempBeginTimeBreakNoAbsence = new DateTime(movDate.Year, movDate.Month, movDate.Day, brk.EntryHour.Hour, brk.EntryHour.Minute, 0);
            var tempEndTimeBreakNoAbsence = new DateTime(movDate.Year, movDate.Month, movDate.Day, brk.ExitHour.Hour, brk.ExitHour.Minute, 0);

            if (tempBeginTimeBreakNoAbsence < stopEntryHour2) {
                tempBeginTimeBreakNoAbsence = tempBeginTimeBreakNoAbsence.AddDays(1);
            }
            if (tempEndTimeBreakNoAbsence < stopEntryHour2) {
                tempEndTimeBreakNoAbsence = tempEndTimeBreakNoAbsence.AddDays(1);
            }

            // Example: reference 09:00, break 12:00–13:00. An arrival at 12:30 gives 3h30 minus
            // the 30 min already in the break, which is 3h. An arrival at 14:00 gives 5h minus the
            // 1h break, which is 4h. An arrival at 11:00 gives 2h.
            if (movDate > tempBeginTimeBreakNoAbsence && movDate < tempEndTimeBreakNoAbsence) {
                var tempTimeWithBreakNoAbsence = movDate - stopEntryHour2 - (movDate - tempBeginTimeBreakNoAbsence);
                return tempTimeWithBreakNoAbsence;
            } else if (movDate > tempBeginTimeBreakNoAbsence && movDate > tempEndTimeBreakNoAbsence) {
                var tempTimeWithBreakNoAbsence = movDate - stopEntryHour2 - (tempEndTimeBreakNoAbsence - tempBeginTimeBreakNoAbsence);
                return tempTimeWithBreakNoAbsence;
            } else {
                var tempTimeWithBreakNoAbsence = movDate - stopEntryHour2;
                return tempTimeWithBreakNoAbsence;
            }
        }
        TimeSpan timeAbs = new TimeSpan(0, 0, 0);
        var extraTime = new TimeSpan(0, 0, 0);

        //ver o horario actual para metrer o minimo de ausencia a que a pessoa chegou atrasada
        var currentAbsence1 = GetCurrentAbsence(absencesList, movDate);//Responsavel por tirar a ausencia do arraylist de acordo com o registo do movimento

        // Reached when no absence in the list starts at or before movDate; the plain gap is
        // returned.
        if (currentAbsence1 == null)
            return movDate - stopEntryHour2;

        // extraTime is the gap from the reference to a later absence start. It stays zero when the
        // absence began at or before the reference.
        if (currentAbsence1.StartDate > stopEntryHour2) {
            DateTime stopEntryTimeTemp = currentAbsence1.StartDate;
            extraTime = stopEntryTimeTemp.Subtract(stopEntryHour2);
        }
        // An arrival during the absence counts only that leading gap. Example: reference 09:00,
        // absence 10:00–11:00, arrival 10:30 gives 1h.
        if (movDate >= currentAbsence1.StartDate && movDate <= currentAbsence1.EndDate) {//Chegou no período da ausência, tem que repor a totalidade das horas de algum modo de acordo com a ausencia
            timeAbs = timeAbs.Add(extraTime);
        }
        // An arrival after the absence adds the leading gap plus the time after the absence ends.
        // Without a break that is plain elapsed time: reference 09:00, absence 10:00–11:00,
        // arrival 11:20 gives 1h20. With a break, GetLateAfterAbsence supplies the second part.
        if (movDate > currentAbsence1.EndDate) {
            if (brk == null) {
                var tPassed = movDate.Subtract(currentAbsence1.EndDate);
                if (extraTime >= (new TimeSpan(0, 0, 0))) {
                    timeAbs = timeAbs.Add(extraTime);
                }
                if (tPassed >= (new TimeSpan(0, 0, 0))) {
                    timeAbs = timeAbs.Add(tPassed);
                }
            } else {
                var timePassedAfterAbsence = GetLateAfterAbsence(brk, movDate, currentAbsence1.EndDate);

                if (extraTime >= (new TimeSpan(0, 0, 0))) {
                    timeAbs = timeAbs.Add(extraTime);
                }
                if (timePassedAfterAbsence >= (new TimeSpan(0, 0, 0))) {
                    timeAbs = timeAbs.Add(timePassedAfterAbsence);
                }
            }
        }
        return timeAbs;
    }

    //Acede ao Arraylist para encontrar qual a ausencia a que corresponde a data do mov
    public Absences GetCurrentAbsence(ArrayList absencesList, DateTime mov) {
        // Scans in list order and returns the first absence whose start is at or before mov, so
        // the result depends on how the list is ordered. Returns null when none qualifies, and
        // every item must be an Absences or the cast throws.
        for (var i = 0; i < absencesList.Count; i++) {
            var thisAbsence = (Absences)absencesList[i];
            if (mov >= thisAbsence.StartDate) {
                return thisAbsence;
            }
        }
        return null;
    }

    //Esta funcao retorna o total de minutos que a sair das horas a que saiu da ausencia o colaborador chega atrasado
    public TimeSpan GetLateAfterAbsence(Breaks brk, DateTime movDate, DateTime absenceStop) {
        // Splits the time after an absence around the break. An arrival before the break starts
        // counts from the absence end. An arrival during the break counts only up to the break
        // start. An arrival after the break counts the time since the break ended, plus the
        // stretch from absence end to break start when the absence ended first. Example: absence
        // ends 11:00, break 12:00–13:00, arrival 13:30 gives 30 min + 1h = 1h30.
        if (movDate <= brk.EntryHourDate && movDate >= absenceStop) {//Chegou dentro do período de break
            var t1 = movDate.Subtract(absenceStop);
            return t1;
        } else if (movDate >= brk.EntryHourDate && movDate <= brk.ExitHourDate && brk.EntryHourDate >= absenceStop) {
            var t1 = brk.EntryHourDate.Subtract(absenceStop);
            return t1;
        } else if (movDate >= brk.ExitHourDate) {
            var timeAbs = new TimeSpan(0, 0, 0);
            timeAbs = timeAbs.Add(movDate.Subtract(brk.ExitHourDate));
            if (brk.EntryHourDate >= absenceStop) {
                timeAbs = timeAbs.Add(brk.EntryHourDate.Subtract(absenceStop));
            }
            return timeAbs;
        }
        return new TimeSpan(0, 0, 0);
    }

    public TimeSpan GetExpectedBreakTimeFromSchedule(DataTable scheduleBreaks, out TimeSpan breakTimeToRemove) {
        // Returns the total duration of all break rows, and through breakTimeToRemove the total of
        // only the rows flagged countToRemoveLunchHour. Both are zero for a null or empty table.
        // Durations are read from the time of day, so any date part is ignored. Example: 01:00
        // flagged and 00:15 unflagged give 1h15 and 1h.
        var timeWithBreaks = new TimeSpan(0, 0, 0);
        breakTimeToRemove = new TimeSpan(0, 0, 0);
        if (scheduleBreaks != null && scheduleBreaks.Rows.Count > 0) {
            for (var j = 0; j < scheduleBreaks.Rows.Count; j++) {
                var breakDurationDate = Convert.ToDateTime(scheduleBreaks.Rows[j]["duration"]);
                var breakDurationTime = new TimeSpan(breakDurationDate.Hour, breakDurationDate.Minute, breakDurationDate.Second);
                timeWithBreaks += breakDurationTime;
                if (Convert.ToBoolean(scheduleBreaks.Rows[j]["countToRemoveLunchHour"])) {
                    breakTimeToRemove += breakDurationTime;
                }
            }
        }
        return timeWithBreaks;
    }

    public DateTime VerifyHourToChangeDayWithoutSchedule(string idEmployee, DateTime date, DateTime hourToChangeDay, out bool startPreviousDay) {
        // Picks the day-change hour for a day without its own schedule. The previous day's
        // schedule is used if there is one, otherwise the next day's. With neither, the given
        // hourToChangeDay comes back unchanged and startPreviousDay stays false. When the previous
        // day has a schedule, the next day is never checked, even if that schedule's table is
        // empty.
        startPreviousDay = false;
        if (HasEmployeeSchedule(idEmployee, date.AddDays(-1), out var dt, out var hasSplit, out var hasIsento)) {
            //verificar se antes existe escala, quando existe então ter em atenção que o inicio do dia poderá estar no dia anterior no caso do startPreviousDay do schedule
            if (dt != null && dt.Rows.Count > 0) {
                hourToChangeDay = Convert.ToDateTime(dt.Rows[0]["hourToChangeDay"]);
                startPreviousDay = Convert.ToBoolean(dt.Rows[0]["startPreviousDay"]);
            }
        } else if (HasEmployeeSchedule(idEmployee, date.AddDays(1), out var dt1, out var hasSplit1, out var hasIsento1)) {
            //senão verificar na escala do dia seguinte se ela inicia no dia anterior, caso inicie, então irá dar o inicio do dia pretendido.
            if (dt1 != null && dt1.Rows.Count > 0) {
                hourToChangeDay = Convert.ToDateTime(dt1.Rows[0]["hourToChangeDay"]);
                startPreviousDay = Convert.ToBoolean(dt1.Rows[0]["startPreviousDay"]);
            }
        }
        return hourToChangeDay;
    }

    public void removeFaultToAbsences(string idEmployee, DateTime startDate, DateTime endDate, DateTime date, bool isento, DataTable dtEmployee, bool fullDay) {
        // Deletes automatic absences in the range. Unjustified and justified faults are removed
        // outright. The irregularity reason is removed only when one of the late-entry or
        // early-exit fault parameters or MaxLateMonth is active. Private exits are removed only
        // under the hour-package rules. Any absence with a non-blank comment is kept.
        var dtAbsences = _logic.DbMethods.GetEmployeeAbsencesToRemove(idEmployee, startDate, endDate, date, isento, true, false);
        if (dtAbsences != null && dtAbsences.Rows.Count > 0) {
            for (var i = 0; i < dtAbsences.Rows.Count; i++) {
                // A failure on any row, including a column that fails to convert, is swallowed,
                // and processing moves on to the next row.
                try {
                    var idReason = dtAbsences.Rows[i]["idReason"].ToString();
                    var comments = dtAbsences.Rows[i]["comments"].ToString();
                    var numberDays = Convert.ToInt32(dtAbsences.Rows[i]["numberDays"]);
                    //eliminar todas as irregulardiades, cujo o comentario esteja vazio
                    // 64696ecc-4ffd-4e76-b646-67b947444cbb - Falta Injustificada
                    // 64696ecc-4ffd-4e76-b646-67b947444cbc - Falta Justificada
                    // de0032ab-357b-42e9-9188-d61592dbe2c5 - Irregularidades ao Horario de Trabalho
                    // ecc9338f-64ed-4ce0-84df-4be195cd4757 - Saida Privada
                    // 64696ecc-4ffd-4e76-b646-67b947444cbd - Ajuste Falta Injustificada
                    // 64696ecc-4ffd-4e76-b646-67b947444cbe - Ajuste Falta Justificada
                    if ((idReason == "64696ecc-4ffd-4e76-b646-67b947444cbb"
                     || idReason == "64696ecc-4ffd-4e76-b646-67b947444cbc"
                     || ((_logic.Parameters.FaultInCaseOfLateEntryOrEarlyExit || _logic.Parameters.FaultInCaseOfLateEntryOrEarlyExitBreaks || _logic.Parameters.MaxLateMonth > 0)
                     && idReason == "de0032ab-357b-42e9-9188-d61592dbe2c5")) && comments.Trim() == string.Empty) {
                        _logic.DbMethods.delEmployeeAbsences(idEmployee, dtAbsences.Rows[i]["idAbsences"].ToString());
                    } else {
                        // verificar se é completo e as horas estão ativas.
                        if (idReason == "ecc9338f-64ed-4ce0-84df-4be195cd4757" && comments.Trim() == string.Empty && _logic.Parameters.UseHourPackage && dtEmployee != null && dtEmployee.Rows.Count > 0 && Convert.ToBoolean(dtEmployee.Rows[0]["hoursPackage"])) {
                            var hourPackageUseAutomaticallyAbsences = _logic.Parameters.HourPackageUseAutomaticallyAbsences;
                            var hourPackageUseAutomaticallyDelays = _logic.Parameters.HourPackageUseAutomaticallyDelays;
                            var hourPackagePermitDiscountFullDayOfAbsence = _logic.Parameters.HourPackagePermitDiscountFullDayOfAbsence;

                            try {
                                // Per-employee settings override the global defaults by name, and
                                // unknown names are ignored. A conversion failure is logged and
                                // keeps the values already set.
                                if (Convert.ToBoolean(dtEmployee.Rows[0]["differentPackageHoursConfigurations"])) {
                                    var dt1 = _logic.DbMethods.getEmployeesPackageHours(idEmployee);
                                    if (dt1 != null && dt1.Rows.Count > 0) {
                                        for (var j = 0; j < dt1.Rows.Count; j++) {
                                            switch (dt1.Rows[j]["name"].ToString()) {
                                                case "hourPackageUseAutomaticallyAbsences":
                                                    hourPackageUseAutomaticallyAbsences = Convert.ToBoolean(dt1.Rows[j]["value"]);
                                                    break;
                                                case "hourPackageUseAutomaticallyDelays":
                                                    hourPackageUseAutomaticallyDelays = Convert.ToBoolean(dt1.Rows[j]["value"]);
                                                    break;
                                                case "hourPackagePermitDiscountFullDayOfAbsence":
                                                    hourPackagePermitDiscountFullDayOfAbsence = Convert.ToBoolean(dt1.Rows[j]["value"]);
                                                    break;
                                            }
                                        }
                                    }
                                }
                            } catch (Exception ex) {
                                utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Logic", ex);
                            }

                            var delMissedRequest = false; //Remover o pedido de irregularidade caso as configurações permitam descontos
                            // A full-day run needs the full-day discount permission; a partial run
                            // needs automatic use for either absences or delays.
                            if (fullDay) {
                                if (hourPackagePermitDiscountFullDayOfAbsence) {
                                    delMissedRequest = true;
                                }
                            } else {
                                if (hourPackageUseAutomaticallyAbsences || hourPackageUseAutomaticallyDelays) {
                                    delMissedRequest = true;
                                }
                            }
                            if (delMissedRequest) {
                                var idAbsence = dtAbsences.Rows[i]["idAbsences"].ToString();
                                _logic.DbMethods.delEmployeeAbsences(idEmployee, idAbsence);
                            }
                        }
                    }
                } catch (Exception) {
                    //Bloco try usado para casos que o motivo foi modificado ou eliminado
                }
            }
        }
    }

    public TimeSpan CheckIfCanAddAbsence(string idEmployees, DateTime startAbsenceDate, DateTime endAbsenceDate, string idReason, bool checkBreakForLate, bool checkBreakForEarlyExit, Schedules todaySchedule, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences) {
        // Inserts one absence for the interval unless it overlaps an interval already in
        // dtAbsencessAdded, and returns the counted time, which is zero when the interval is
        // skipped. The filter matches rows that start inside the interval, end inside it, or
        // enclose it, so intervals that only touch at an endpoint do not overlap. The table needs
        // start and stop columns, and todaySchedule must be given when either break flag is true.
        TimeSpan timeAbsence = new TimeSpan();
        var tempSList = string.Format("(start >= '{0}' AND start < '{1}') OR (stop > '{0}' AND stop <= '{1}') OR (start < '{0}' AND stop > '{1}')", Utils.DateTimeToString(startAbsenceDate), Utils.DateTimeToString(endAbsenceDate));
        var tempSFal = dtAbsencessAdded.Select(tempSList);
        if (tempSFal.Length == 0) {
            timeAbsence = endAbsenceDate - startAbsenceDate;
            //retirar à ausencia um bocado da hora que a pessoa regressou de um break ou saida privada caso as configurações estejam activas)
            if (checkBreakForLate) {
                // With BreakCountToLateTime off, break time before the arrival is removed. A break
                // already over removes its span capped at TsDuration, and an arrival in the middle
                // of a break removes the elapsed part, also capped. Example: late from 11:00 to
                // 13:30 with a 1h break 12:00–13:00 gives 2h30 minus 1h = 1h30.
                if (!_logic.Parameters.BreakCountToLateTime) {
                    foreach (Breaks brk in todaySchedule.BreaksList) {//se entrou atrasado retirar o tempo ausente do período de escala em que chegou do break
                        if (endAbsenceDate > brk.EntryHour && endAbsenceDate > brk.ExitHour) {
                            var diffBrk1 = brk.ExitHour - brk.EntryHour;
                            if (diffBrk1 > brk.TsDuration) {
                                diffBrk1 = brk.TsDuration;
                            }
                            timeAbsence -= diffBrk1;
                        } else if (endAbsenceDate > brk.EntryHour && endAbsenceDate < brk.ExitHour) {
                            var diffBrk2 = endAbsenceDate - brk.EntryHour;
                            if (diffBrk2 > brk.TsDuration) {
                                diffBrk2 = brk.TsDuration;
                            }
                            timeAbsence -= diffBrk2;
                        }
                    }
                }
            }
            //retirar à ausencia um bocado do tempo de break                    
            if (checkBreakForEarlyExit) {
                foreach (Breaks brk in todaySchedule.BreaksList) {
                    // For an early exit, each break that ends after the exit start removes its
                    // full TsDuration, however much of it falls inside the interval.
                    if (startAbsenceDate < brk.ExitHour) {
                        timeAbsence = timeAbsence.Subtract(brk.TsDuration);
                    } else if (startAbsenceDate < brk.EntryHour) {
                        var diff = brk.EntryHour - startAbsenceDate;
                        if (diff > brk.TsDuration) {
                            timeAbsence = timeAbsence.Subtract(brk.TsDuration);
                        } else {
                            timeAbsence = timeAbsence.Subtract(diff);
                        }
                    }
                }
            }
            // Only a positive remainder is stored. The saved hours and minutes come from the
            // TimeSpan's Hours and Minutes, so seconds are not kept. The interval is added to
            // dtAbsencessAdded and the time to tsTotalAbsences, and the caller sees both through
            // ref.
            if (timeAbsence.TotalMinutes > 0) {
                var resp1 = _logic.DbMethods.addEmployeeAbsences(idEmployees, startAbsenceDate, endAbsenceDate, 1, idReason, string.Empty,
                  _logic.Parameters.AutomaticApproveSystemFaults, timeAbsence.Hours, timeAbsence.Minutes, "", out string outMessage, _logic.Parameters.AutomaticApproveSystemFaults);
                tsTotalAbsences = tsTotalAbsences.Add(timeAbsence);
                dtAbsencessAdded.Rows.Add(startAbsenceDate, endAbsenceDate);
            }
        }
        // When the remainder after break deductions is zero or negative, it is returned without
        // being stored.
        return timeAbsence;
    }
}
