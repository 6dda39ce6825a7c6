/*
 * Records an absence for one employee over a date range, one day at a time, as rows in the
 * absences store. The reason's settings are read first and can reject the whole request with a
 * negative code before anything is written. A working-day summary is loaded once, and each day in
 * the loop is then matched to it and to the employee's schedule. A day may be skipped, reported as
 * locked (-6) or as lacking vacation balance (99), or turned into an inserted or updated absence
 * with its audit entry, recalculations, approval and tracking records. Each outcome is appended to
 * the returned list, and the year's vacation summary is refreshed at the end.
 */
using log4net;
using log4net.Core;
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using static time.track.logic.Globals;
using time.track.utils;
using DataSet = System.Data.DataSet;
using Path = System.IO.Path;

namespace time.track.logic
{
	public partial class Core
	{
		/// <summary>
		/// With insert set, each day gets a new row through addEmployeeAbsences. Otherwise every
		/// visited day calls updateAbsences on the same idAbsence. idAbsencesList collects the
		/// created ids, each followed by ';', and only the insert paths append to it, so it stays
		/// empty in update mode. With diasSeguidos set, days without a schedule are still recorded
		/// as whole-day absences instead of being skipped.
		/// </summary>
		public ArrayList ProcessAbsencesToDB(string idEmployee, DateTime startDate, DateTime endDate, string reason,
				string comm, bool approved,
				bool insert, string idAbsence, bool diasSeguidos, string absenceJustificationPath, bool approvedBySuperior, bool isToApprove,
				out string idAbsencesList, string idEmployeeToDoTheAction = "", string app = "")
		{
			// The out parameter must be assigned before any of the early returns below.
			idAbsencesList = "";

			if (idEmployeeToDoTheAction == "")
			{
				// The acting employee defaults to the signed-in user. It decides whether the
				// employee-level lock applies, and it is passed to the approval and tracking
				// calls.
				idEmployeeToDoTheAction = _logic.Parameters.UserAutentication.IdEmployee;
			}

			// A blank or single-space comment is replaced by a timestamp, for example "Criada em
			// 2024-03-05 09:12:00" on insert or "Editada em ..." on edit.
			if (string.IsNullOrEmpty(comm) || comm == " ")
			{
				if (insert)
				{
					comm = "Criada em " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				}
				else
				{
					comm = "Editada em " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				}
			}

			DateTime tempDate = startDate;
			ArrayList result = new ArrayList();
			bool isBetweenDifferentDays = false;

			// The range counts as multi-day only if the calendar dates differ and it lasts more
			// than 24 hours. A night from 22:00 to 06:00 the next day (8 h) stays single-range,
			// while Monday 09:00 to Wednesday 09:00 is multi-day. In the multi-day case each day
			// takes its whole schedule window and no work-summary row is looked up.
			if (startDate.Date < endDate.Date)
			{
				TimeSpan elapsedTime = endDate - startDate;

				if (elapsedTime.TotalHours > 24)
				{
					isBetweenDifferentDays = true;
				}
			}

			DataTable dtReason = _logic.DbMethods.getReasonsById(reason);

			bool adjustFixedPeriod = false,
					separateFixedPeriod = false,
					discountFromVacations = false;
			int minDurationDays = 0,
					maxDurationDays = 0,
					minDurationMinutes = 0,
					maxDurationMinutes = 0;
			bool deleteVacationDay = false;
			bool addAbsencesOnHolidaysIfHaveSchedule = false;
			string reasonCode = "";

			// If a conversion fails partway through, the properties assigned before the failing
			// column keep their values and the rest keep the defaults above.
			if (dtReason != null && dtReason.Rows.Count > 0)
			{
				try
				{
					adjustFixedPeriod = Convert.ToBoolean(dtReason.Rows[0]["adjustFixedPeriod"]);
					separateFixedPeriod = Convert.ToBoolean(dtReason.Rows[0]["separateFixedPeriod"]);
					discountFromVacations = Convert.ToBoolean(dtReason.Rows[0]["discountFromVacations"]);
					minDurationDays = Convert.ToInt32(dtReason.Rows[0]["minDuration"]);
					maxDurationDays = Convert.ToInt32(dtReason.Rows[0]["maxDuration"]);
					minDurationMinutes = Convert.ToInt32(dtReason.Rows[0]["minDurationMinutes"]);
					maxDurationMinutes = Convert.ToInt32(dtReason.Rows[0]["maxDurationMinutes"]);
					deleteVacationDay = Convert.ToBoolean(dtReason.Rows[0]["deleteVacationDay"]);
					addAbsencesOnHolidaysIfHaveSchedule = Convert.ToBoolean(dtReason.Rows[0]["addAbsencesOnHolidaysIfHaveSchedule"]);
					reasonCode = dtReason.Rows[0]["code"].ToString();
				}
				catch (Exception ex)
				{
					time.track.utils.Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error obtain reasons properties, use false.", ex);
				}
			}

			// A limit of zero disables its check. The first limit that fails returns a
			// single-element list (-2 too short in days, -3 too long in days, -4 too short in
			// minutes, -5 too long in minutes) before anything is written. For example, with a
			// minimum of 2 days, 1 Mar 09:00 to 2 Mar 18:00 is 1.375 days and returns -2.
			if (minDurationDays > 0)
			{
				TimeSpan elapsedTime = endDate - startDate;

				if (elapsedTime.TotalDays < minDurationDays)
				{
					result.Add(-2);

					return result;
				}
			}
			if (maxDurationDays > 0)
			{
				TimeSpan elapsedTime = endDate - startDate;

				if (elapsedTime.TotalDays > maxDurationDays)
				{
					result.Add(-3);

					return result;
				}
			}
			if (minDurationMinutes > 0)
			{
				TimeSpan elapsedTime = endDate - startDate;

				if (elapsedTime.TotalMinutes < minDurationMinutes)
				{
					result.Add(-4);

					return result;
				}
			}
			if (maxDurationMinutes > 0)
			{
				TimeSpan elapsedTime = endDate - startDate;

				if (elapsedTime.TotalMinutes > maxDurationMinutes)
				{
					result.Add(-5);

					return result;
				}
			}

			// The window runs from the day before the start to the last second of the day after
			// the end, so shifts that cross midnight are included. For example, a start on 10 Mar
			// and an end on 12 Mar query 9 Mar 00:00 to 13 Mar 23:59:59.
			DataTable dtWr = _logic.DbMethods.GetWorkResume(startDate.Date.AddDays(-1), endDate.Date.AddDays(2).AddSeconds(-1), idEmployee);
			string employeeName = dtWr != null && dtWr.Rows.Count > 0 ? dtWr.Rows[0]["emplName"].ToString() : "";

			// When there is no work-summary row, the name used in the audit text falls back to the
			// employee record, and it stays empty if that is missing too.
			if (string.IsNullOrEmpty(employeeName))
			{
				DataTable employeeInformation = _logic.DbMethods.getEmployee(idEmployee);

				if (employeeInformation != null && employeeInformation.Rows.Count > 0)
				{
					employeeName = employeeInformation.Rows[0]["name"].ToString();
				}
			}

			// tempDate keeps the start's time of day as it steps by one day. For example, 1 Mar
			// 14:00 to 3 Mar 10:00 visits 1 Mar and 2 Mar, and 3 Mar 14:00 is past the end, so the
			// loop stops.
			while (tempDate <= endDate)
			{
				// tempCycleDate is the logical day used for schedule, holiday and lock checks. The
				// matching work-summary row may move it to another day below.
				DateTime tempCycleDate = tempDate;
				DataRow[] wrDay = null;

				if (dtWr != null && dtWr.Rows.Count > 0 && !isBetweenDifferentDays)
				{
					// A single-day request from hour 0 to hour 23 is treated as a whole day and is
					// not matched to a work-summary row.
					if (!(startDate.Date == endDate.Date && startDate.Hour == 0 && endDate.Hour == 23))
					{
						// Finds the summary row whose startOfDay..endOfDay interval contains this
						// instant, using tempDate formatted into the filter text.
						wrDay = dtWr.Select(string.Format("'{0}' >= startOfDay AND '{0}' <= endOfDay ", tempDate));
					}
				}

				// Runs before the schedule and lock checks, so a vacation on a day that is later
				// skipped or locked is still removed. Only the first vacation row of the calendar
				// day is considered, and only when it covers at least one whole day.
				if (deleteVacationDay)
				{
					DateTime startDateFrom = new DateTime(tempDate.Year, tempDate.Month, tempDate.Day, 0, 0, 0);
					DateTime startDateTo = new DateTime(tempDate.Year, tempDate.Month, tempDate.Day, 23, 59, 59);

					DataTable vacations = _logic.DbMethods.getEmployeeVacationsByPeriod(idEmployee, startDateFrom, startDateTo);

					if (vacations != null && vacations.Rows.Count > 0)
					{
						string idVacation = vacations.Rows[0]["idVacations"].ToString();
						double numberDays = Convert.ToDouble(vacations.Rows[0]["numberDays"]);

						if (numberDays >= 1)
						{
							_logic.DbMethods.delEmployeeVacations(idEmployee, idVacation);

							DataTable vacationsResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, tempDate.Year);

							if (vacationsResume != null && vacationsResume.Rows.Count > 0)
							{
								// The year's used count drops by the removed days, for example 10
								// - 1 = 9. Total, older, code and notes are written back
								// unchanged.
								_logic.DbMethods.UpdateVacationsResume(vacationsResume.Rows[0]["idVacationsResume"].ToString(), idEmployee, tempDate.Year,
								  Convert.ToDouble(vacationsResume.Rows[0]["total"]), Convert.ToDouble(vacationsResume.Rows[0]["used"]) - numberDays,
								  Convert.ToDouble(vacationsResume.Rows[0]["older"]), vacationsResume.Rows[0]["code"].ToString(), vacationsResume.Rows[0]["notes"].ToString());
							}
						}
					}
				}

				if (wrDay != null && wrDay.Length > 0)
				{
					// An instant after midnight that belongs to the previous day's shift is
					// therefore attributed to that shift's day.
					tempCycleDate = Convert.ToDateTime(wrDay[0]["date"].ToString());
				}

				bool hasHoliday = GetHolidayFromWorkResume(wrDay != null && wrDay.Length > 0 ? wrDay[0] : null, tempCycleDate.Date, idEmployee);

				bool correctDay = HasEmployeeSchedule(idEmployee, tempCycleDate, out DataTable dtSchedule, out _, out _);

				// Without diasSeguidos, a scheduled holiday is skipped unless the reason allows
				// absences on holidays, and an unscheduled day is skipped. Neither case adds
				// anything to the result.
				if (diasSeguidos == false)
				{
					if (correctDay && hasHoliday)
					{
						if (!addAbsencesOnHolidaysIfHaveSchedule)
						{
							tempDate = tempDate.AddDays(1);

							continue;
						}
					}
					else if (!correctDay)
					{
						tempDate = tempDate.AddDays(1);

						continue;
					}
				}

				// The general lock always applies. The employee-level lock applies only when
				// employees act on their own record. A locked day adds -6 and the loop moves on to
				// the next day instead of stopping.
				if (_logic.DbMethods.CheckIfDayIsLocked(idEmployee, tempCycleDate) || (idEmployee == idEmployeeToDoTheAction && _logic.DbMethods.CheckIfDayIsLockedToEmployees(idEmployee, tempCycleDate)))
				{
					result.Add(-6); //Day locked

					tempDate = tempDate.AddDays(1);

					continue;
				}
				else if (correctDay)
				{

					bool isento = Convert.ToBoolean(dtSchedule.Rows[0]["isento"]);
					bool weekSchedule = Convert.ToBoolean(dtSchedule.Rows[0]["weekSchedule"]);
					DateTime hourToChangeDay = Convert.ToDateTime(dtSchedule.Rows[0]["hourToChangeDay"]);
					bool startPreviousDay = Convert.ToBoolean(dtSchedule.Rows[0]["startPreviousDay"]);
					// The logical day starts at hourToChangeDay on the cycle date, or a day
					// earlier with startPreviousDay, and lasts 24 hours. For example, with 06:00
					// on 5 Mar, dayBegin is 5 Mar 06:00 and dayEnd is 6 Mar 05:59:59. With
					// startPreviousDay they become 4 Mar 06:00 and 5 Mar 05:59:59.
					DateTime startDateTime = new DateTime(tempCycleDate.Year, tempCycleDate.Month, tempCycleDate.Day, 0, 0, 0);

					startDateTime = startDateTime.AddHours(hourToChangeDay.Hour);
					DateTime dayBegin = startDateTime.AddMinutes(hourToChangeDay.Minute);

					if (startPreviousDay)
					{
						dayBegin = dayBegin.AddDays(-1);
					}

					startDateTime = dayBegin.AddDays(1);

					DateTime dayEnd = startDateTime.AddSeconds(-1);

					DateTime startScheduleDate = dayBegin;
					DateTime endScheduleDate = dayEnd;

					// An exempt schedule uses the whole logical day. Otherwise the entry and exit
					// hours are placed on the cycle date, an exit before the entry is moved to the
					// next day (22:00-06:00 becomes 22:00 to 06:00 the following day), and the
					// pair is then shifted by a day to land inside [dayBegin, dayEnd]. For
					// example, an entry at 02:00 with a 06:00 change hour moves to the next day at
					// 02:00.
					if (!isento)
					{
						startScheduleDate = Convert.ToDateTime(dtSchedule.Rows[0]["entryHour"]);
						endScheduleDate = Convert.ToDateTime(dtSchedule.Rows[0]["exitHour"]);

						startScheduleDate = new DateTime(tempCycleDate.Year, tempCycleDate.Month, tempCycleDate.Day, startScheduleDate.Hour, startScheduleDate.Minute, startScheduleDate.Second);
						endScheduleDate = new DateTime(tempCycleDate.Year, tempCycleDate.Month, tempCycleDate.Day, endScheduleDate.Hour, endScheduleDate.Minute, endScheduleDate.Second);
						
						if (endScheduleDate < startScheduleDate)
						{
							endScheduleDate = endScheduleDate.AddDays(1);
						}

						if (startScheduleDate < dayBegin)
						{
							startScheduleDate = startScheduleDate.AddDays(1);
							endScheduleDate = endScheduleDate.AddDays(1);
						}
						else if (startScheduleDate > dayEnd)
						{
							startScheduleDate = startScheduleDate.AddDays(-1);
							endScheduleDate = endScheduleDate.AddDays(-1);
						}
					}

					DateTime minWorkHours = Convert.ToDateTime(dtSchedule.Rows[0]["minWorkHours"]);

					// Weekly schedules without a daily minimum get a fifth of the weekly minimum
					// on non-holiday weekdays. That value is stored as an offset from 2001-01-01,
					// so 2001-01-02 16:00 means 40 h, giving 8 h a day.
					if (weekSchedule && minWorkHours.Hour == 0 && minWorkHours.Minute == 0 && minWorkHours.Second == 0 && tempCycleDate.DayOfWeek != DayOfWeek.Saturday && tempCycleDate.DayOfWeek != DayOfWeek.Sunday && !hasHoliday)
					{
						TimeSpan minWeekWorkTime = Convert.ToDateTime(dtSchedule.Rows[0]["minWeekWorkHours"]) - new DateTime(2001, 1, 1);
						double dailyHours = minWeekWorkTime.TotalHours / 5.0;

						minWorkHours = minWorkHours.AddHours(dailyHours);
					}

					TimeSpan breakHours = new TimeSpan(0, 0, 0, 0);

					// The break is taken from the summary row's time of day. It stays zero when no
					// row was matched.
					if (wrDay != null && wrDay.Length > 0)
					{
						DateTime workResumeBreakHours = Convert.ToDateTime(wrDay[0]["breakHours"]);
						breakHours = new TimeSpan(workResumeBreakHours.Hour, workResumeBreakHours.Minute, workResumeBreakHours.Second);
					}

					DateTime startDateTemp;
					DateTime endDateTemp;

					// A single-range request is clamped into the schedule window. For example,
					// 08:00-12:00 against a 09:00-18:00 schedule becomes 09:00-12:00, and a
					// request of 19:00-20:00 collapses to 18:00-18:00, which has zero length.
					if (isBetweenDifferentDays)
					{
						startDateTemp = startScheduleDate;
						endDateTemp = endScheduleDate;
					}
					else
					{
						startDateTemp = startDate;
						endDateTemp = endDate;

						if (startDateTemp < startScheduleDate)
						{
							startDateTemp = startScheduleDate;
						}
						if (startDateTemp > endScheduleDate)
						{
							startDateTemp = endScheduleDate;
						}
						if (endDateTemp < startScheduleDate)
						{
							endDateTemp = startScheduleDate;
						}
						if (endDateTemp > endScheduleDate)
						{
							endDateTemp = endScheduleDate;
						}
					}

					if (adjustFixedPeriod)
					{
						bool fixed1 = Convert.ToBoolean(dtSchedule.Rows[0]["fixed1"]);
						DateTime fixedPeriod1Start = Convert.ToDateTime(dtSchedule.Rows[0]["fixedStart1"]);

						fixedPeriod1Start = new DateTime(tempCycleDate.Year, tempCycleDate.Month, tempCycleDate.Day, fixedPeriod1Start.Hour, fixedPeriod1Start.Minute, fixedPeriod1Start.Second);

						DateTime fixedPeriod1Stop = Convert.ToDateTime(dtSchedule.Rows[0]["fixedStop1"]);

						fixedPeriod1Stop = new DateTime(tempCycleDate.Year, tempCycleDate.Month, tempCycleDate.Day, fixedPeriod1Stop.Hour, fixedPeriod1Stop.Minute, fixedPeriod1Stop.Second);

						bool fixed2 = Convert.ToBoolean(dtSchedule.Rows[0]["fixed2"]);
						DateTime fixedPeriod2Start = Convert.ToDateTime(dtSchedule.Rows[0]["fixedStart2"]);

						fixedPeriod2Start = new DateTime(tempCycleDate.Year, tempCycleDate.Month, tempCycleDate.Day, fixedPeriod2Start.Hour, fixedPeriod2Start.Minute, fixedPeriod2Start.Second);

						DateTime fixedPeriod2Stop = Convert.ToDateTime(dtSchedule.Rows[0]["fixedStop2"]);

						fixedPeriod2Stop = new DateTime(tempCycleDate.Year, tempCycleDate.Month, tempCycleDate.Day, fixedPeriod2Stop.Hour, fixedPeriod2Stop.Minute, fixedPeriod2Stop.Second);

						// With both fixed periods and separateFixedPeriod set, the day yields up
						// to two records, one for each fixed period clipped to the day's range,
						// and a period left empty is skipped. The continue then bypasses the
						// minimum-hours cap, the vacation check, the insert/update choice,
						// approvals and tracking for this day, so these records are always
						// inserted.
						if (fixed1 && fixed2)
						{
							if (separateFixedPeriod)
							{
								DateTime fixedPeriodStart;
								DateTime fixedPeriodStop;
								string idCreated;

								fixedPeriodStart = fixedPeriod1Start;
								fixedPeriodStop = fixedPeriod1Stop;

								if (fixedPeriodStart < startDateTemp)
								{
									fixedPeriodStart = startDateTemp;
								}
								if (fixedPeriodStop > endDateTemp)
								{
									fixedPeriodStop = endDateTemp;
								}

								if (fixedPeriodStart < fixedPeriodStop)
								{
									TimeSpan absenceTime = CalculateAbsenceTime(dtSchedule, tempCycleDate, fixedPeriodStart, fixedPeriodStop, breakHours);

									addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b855",
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + reasonCode + ") " + Utils.DateTimeToString(fixedPeriodStart), Utils.DateTimeToString(fixedPeriodStop), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + reasonCode + ") " + Utils.DateTimeToString(fixedPeriodStart), Utils.DateTimeToString(fixedPeriodStop), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + reasonCode + ") " + Utils.DateTimeToString(fixedPeriodStart), Utils.DateTimeToString(fixedPeriodStop), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + reasonCode + ") " + Utils.DateTimeToString(fixedPeriodStart), Utils.DateTimeToString(fixedPeriodStop), employeeName),
										_logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);

									result.Add(_logic.DbMethods.addEmployeeAbsences(idEmployee, fixedPeriodStart, fixedPeriodStop, absenceTime.Days, reason, comm, approved,
																										absenceTime.Hours, absenceTime.Minutes, absenceJustificationPath, out idCreated, approvedBySuperior));

									RecalcEmployeeContingentValues(idEmployee, fixedPeriodStart, reason);

									idAbsencesList += idCreated + ";";
								}

								fixedPeriodStart = fixedPeriod2Start;
								fixedPeriodStop = fixedPeriod2Stop;

								if (fixedPeriodStart < startDateTemp)
								{
									fixedPeriodStart = startDateTemp;
								}
								if (fixedPeriodStop > endDateTemp)
								{
									fixedPeriodStop = endDateTemp;
								}

								if (fixedPeriodStart < fixedPeriodStop)
								{
									TimeSpan absenceTime = CalculateAbsenceTime(dtSchedule, tempCycleDate, fixedPeriodStart, fixedPeriodStop, breakHours);

									addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b855",
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + reasonCode + ") " + Utils.DateTimeToString(fixedPeriodStart), Utils.DateTimeToString(fixedPeriodStop), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + reasonCode + ") " + Utils.DateTimeToString(fixedPeriodStart), Utils.DateTimeToString(fixedPeriodStop), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + reasonCode + ") " + Utils.DateTimeToString(fixedPeriodStart), Utils.DateTimeToString(fixedPeriodStop), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + reasonCode + ") " + Utils.DateTimeToString(fixedPeriodStart), Utils.DateTimeToString(fixedPeriodStop), employeeName),
										_logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);

									result.Add(_logic.DbMethods.addEmployeeAbsences(idEmployee, fixedPeriodStart, fixedPeriodStop, absenceTime.Days, reason, comm, approved, absenceTime.Hours,
																																	absenceTime.Minutes, absenceJustificationPath, out idCreated, approvedBySuperior));

									idAbsencesList += idCreated + ";";

									RecalcEmployeeContingentValues(idEmployee, fixedPeriodStart, reason);
								}

								if (_logic.Parameters.AutomaticRecalcData)
								{
									RecalcData(null, idEmployee, tempCycleDate, tempCycleDate, true);
								}

								tempDate = tempDate.AddDays(1);

								continue;
							}

							// Both fixed periods are treated as one span. The range is clamped to
							// fixedStart1..fixedStop2, and an endpoint that falls in the gap is
							// moved to the adjacent edge. With 09:00-13:00 and 14:00-18:00, a
							// start at 13:30 becomes 14:00 and an end at 13:30 becomes 13:00.
							if (startDateTemp < fixedPeriod1Start)
							{
								startDateTemp = fixedPeriod1Start;
							}
							if (endDateTemp > fixedPeriod2Stop)
							{
								endDateTemp = fixedPeriod2Stop;
							}

							if (startDateTemp > fixedPeriod1Stop && startDateTemp < fixedPeriod2Start)
							{
								startDateTemp = fixedPeriod2Start;
							}
							if (endDateTemp < fixedPeriod2Start && endDateTemp > fixedPeriod1Stop)
							{
								endDateTemp = fixedPeriod1Stop;
							}
						}
						else if (fixed1)
						{
							// With only one fixed period active, the range is clamped to that
							// period alone.
							if (startDateTemp < fixedPeriod1Start)
							{
								startDateTemp = fixedPeriod1Start;
							}
							if (endDateTemp > fixedPeriod1Stop)
							{
								endDateTemp = fixedPeriod1Stop;
							}
						}
						else if (fixed2)
						{
							if (startDateTemp < fixedPeriod2Start)
							{
								startDateTemp = fixedPeriod2Start;
							}
							if (endDateTemp > fixedPeriod2Stop)
							{
								endDateTemp = fixedPeriod2Stop;
							}
						}
					}

					// The computed time is capped at the daily minimum plus any whole days. For
					// example, 9 h against an 8 h minimum becomes 8 h, and 1 day 3 h is checked
					// against 1 day 8 h.
					TimeSpan absenceTime2 = CalculateAbsenceTime(dtSchedule, tempCycleDate, startDateTemp, endDateTemp, breakHours);
					TimeSpan wrMinWorkHoursTime = new TimeSpan(minWorkHours.Hour, minWorkHours.Minute, minWorkHours.Second);

					wrMinWorkHoursTime = wrMinWorkHoursTime.Add(TimeSpan.FromDays(absenceTime2.Days));

					if (absenceTime2 > wrMinWorkHoursTime)
					{
						absenceTime2 = wrMinWorkHoursTime;
					}

					// The balance comes from the start's year, even for days in a later year. It
					// is total + older - used, and older counts only when approved. If no summary
					// row exists for that year, one is calculated and then read again.
					if (discountFromVacations)
					{
						DataTable yearResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, startDate.Year);

						if (yearResume.Rows.Count < 1)
						{
							_logic.Core.CalcVacationsResume(idEmployee, startDate.Year);

							yearResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, startDate.Year);
						}

						double total = Convert.ToDouble(yearResume.Rows[0]["total"]);
						double older = Convert.ToDouble(yearResume.Rows[0]["older"]);

						if (!Convert.ToBoolean(yearResume.Rows[0]["olderApproved"]))
						{
							older = 0;
						}

						double used = Convert.ToDouble(yearResume.Rows[0]["used"]);

						double possible = total + older - used;

						// A whole day, or more than half of the minimum, needs at least one full
						// day of balance. A shorter absence only needs a positive balance. For
						// example, with a balance of 0.5 and an 8 h minimum, an 8 h absence adds
						// 99 and a 3 h absence proceeds.
						if (absenceTime2.Days > 0 || absenceTime2.TotalHours > wrMinWorkHoursTime.TotalHours / 2)
						{
							if (possible < 1)
							{
								result.Add(99);//Does not have vacations

								tempDate = tempDate.AddDays(1);

								continue;
							}
						}
						else if (possible <= 0)
						{
							result.Add(99);//Does not have vacations

							tempDate = tempDate.AddDays(1);

							continue;
						}
					}

					// For exempt or weekly schedules, the record keeps the capped duration and is
					// anchored to one end of the range: at its end with startPreviousDay,
					// otherwise at its start. For example, 09:00 plus 8 h gives 09:00-17:00. The
					// days component of the duration is not added.
					if (isento | weekSchedule)
					{
						if (startPreviousDay)
						{
							startDateTime = endDateTemp.AddHours(-absenceTime2.Hours).AddMinutes(-absenceTime2.Minutes);
							startDateTemp = startDateTime.AddSeconds(-absenceTime2.Seconds);
						}
						else
						{
							startDateTime = startDateTemp.AddHours(absenceTime2.Hours).AddMinutes(absenceTime2.Minutes);
							endDateTemp = startDateTime.AddSeconds(absenceTime2.Seconds);
						}
					}

					string idCreatedB;

					// Insert and update write different audit ids. Both paths recalculate
					// contingent values for the reason and, when automatic recalculation is on,
					// recalculate this single day.
					if (insert)
					{
						addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b855",
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTemp), Utils.DateTimeToString(endDateTemp), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTemp), Utils.DateTimeToString(endDateTemp), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTemp), Utils.DateTimeToString(endDateTemp), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTemp), Utils.DateTimeToString(endDateTemp), employeeName),
										_logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);

						result.Add(_logic.DbMethods.addEmployeeAbsences(idEmployee, startDateTemp, endDateTemp, absenceTime2.Days, reason, comm,
																													approved, absenceTime2.Hours, absenceTime2.Minutes, absenceJustificationPath, out idCreatedB, approvedBySuperior));

						idAbsencesList += idCreatedB + ";";

						RecalcEmployeeContingentValues(idEmployee, tempCycleDate, reason);

						if (_logic.Parameters.AutomaticRecalcData)
						{
							RecalcData(null, idEmployee, tempCycleDate, tempCycleDate, true);
						}
					}
					else
					{
						idCreatedB = idAbsence;
						addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b857",
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTemp), Utils.DateTimeToString(endDateTemp), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTemp), Utils.DateTimeToString(endDateTemp), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTemp), Utils.DateTimeToString(endDateTemp), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTemp), Utils.DateTimeToString(endDateTemp), employeeName),
										_logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);

						result.Add(_logic.DbMethods.updateAbsences(idAbsence, startDateTemp, endDateTemp, absenceTime2.Days, reason, comm,
																													approved, absenceTime2.Hours, absenceTime2.Minutes, idEmployee, absenceJustificationPath, approvedBySuperior));

						RecalcEmployeeContingentValues(idEmployee, tempCycleDate, reason);

						if (_logic.Parameters.AutomaticRecalcData)
						{
							RecalcData(null, idEmployee, tempCycleDate, tempCycleDate, true);
						}
					}

					// Approval and tracking use the new row's id, or idAbsence when updating, once
					// for each day that reaches this point.
					AddOrUpdateApprovals("absences", idCreatedB, idEmployeeToDoTheAction, idEmployee, approved, isToApprove);

					CheckTrackingRequests(idCreatedB, "absences", idEmployee, approved, false, idEmployeeToDoTheAction);
				}
				else if (diasSeguidos)
				{
					DateTime startDateTime = new DateTime(tempCycleDate.Year, tempCycleDate.Month, tempCycleDate.Day, 12, 0, 0);

					DateTime primeiraHText = new DateTime(tempCycleDate.Year, tempCycleDate.Month, tempCycleDate.Day, 0, 0, 0);

					bool tempStartPreviousDay;
					bool tempCorrectDay;

					// The previous day's schedule gives that day's end. For example, a change hour
					// of 14:00 without startPreviousDay makes the previous day end today at
					// 13:59:59, so primeiraHText becomes 14:00 and noon is raised to 14:00.
					bool correctScheduleDay = HasEmployeeSchedule(idEmployee, tempCycleDate.AddDays(-1), out DataTable dtTempSchedule, out tempCorrectDay, out tempStartPreviousDay);
					if (correctScheduleDay)
					{
						DateTime tempHourToChangeDay = Convert.ToDateTime(dtTempSchedule.Rows[0]["hourToChangeDay"]);
						bool tempStartPreviousDay1 = Convert.ToBoolean(dtTempSchedule.Rows[0]["startPreviousDay"]);
						DateTime tempStartDateTime = new DateTime(tempCycleDate.AddDays(-1).Year, tempCycleDate.AddDays(-1).Month, tempCycleDate.AddDays(-1).Day, 0, 0, 0);

						tempStartDateTime = tempStartDateTime.AddHours(tempHourToChangeDay.Hour);
						DateTime tempDayBegin = tempStartDateTime.AddMinutes(tempHourToChangeDay.Minute);

						if (tempStartPreviousDay1)
						{
							tempDayBegin = tempDayBegin.AddDays(-1);
						}

						tempStartDateTime = tempDayBegin.AddDays(1);

						DateTime tempDayEnd = tempStartDateTime.AddSeconds(-1);

						if (primeiraHText < tempDayEnd)
						{
							primeiraHText = tempDayEnd.AddSeconds(1);
						}
					}
					else
					{
						// If the previous day has no schedule, the schedule from two days before
						// is used, but its change hour is still applied to the previous day's
						// date.
						correctScheduleDay = HasEmployeeSchedule(idEmployee, tempCycleDate.AddDays(-2), out DataTable dtTempSchedule1, out tempCorrectDay, out tempStartPreviousDay);
						if (correctScheduleDay)
						{
							DateTime tempHourToChangeDay = Convert.ToDateTime(dtTempSchedule1.Rows[0]["hourToChangeDay"]);
							bool tempStartPreviousDay1 = Convert.ToBoolean(dtTempSchedule1.Rows[0]["startPreviousDay"]);
							DateTime tempStartDateTime = new DateTime(tempCycleDate.AddDays(-1).Year, tempCycleDate.AddDays(-1).Month, tempCycleDate.AddDays(-1).Day, 0, 0, 0);

							tempStartDateTime = tempStartDateTime.AddHours(tempHourToChangeDay.Hour);
							DateTime dayBegin = tempStartDateTime.AddMinutes(tempHourToChangeDay.Minute);

							if (tempStartPreviousDay1)
							{
								dayBegin = dayBegin.AddDays(-1);
							}

							tempStartDateTime = dayBegin.AddDays(1);

							DateTime dayEnd = tempStartDateTime.AddSeconds(-1);

							if (primeiraHText < dayEnd)
							{
								primeiraHText = dayEnd.AddSeconds(1);
							}
						}
					}

					if (startDateTime < primeiraHText)
					{
						startDateTime = primeiraHText;
					}
					else
					{
						if (startDateTime > primeiraHText.AddDays(1))
						{
							startDateTime = primeiraHText;
						}
					}

					string idCreated;

					if (insert)
					{
						addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b855",
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTime), Utils.DateTimeToString(startDateTime), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTime), Utils.DateTimeToString(startDateTime), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTime), Utils.DateTimeToString(startDateTime), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTime), Utils.DateTimeToString(startDateTime), employeeName),
										_logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);

						// The start and end are the same instant, and the day count of 1 with zero
						// hours and minutes marks a whole-day absence.
						result.Add(_logic.DbMethods.addEmployeeAbsences(idEmployee, startDateTime, startDateTime, 1, reason, comm,
																														approved, 0, 0, absenceJustificationPath, out idCreated, approvedBySuperior));

						idAbsencesList += idCreated + ";";

						RecalcEmployeeContingentValues(idEmployee, tempCycleDate, reason);

						if (_logic.Parameters.AutomaticRecalcData)
						{
							RecalcData(null, idEmployee, tempCycleDate, tempCycleDate, true);
						}
					}
					else
					{
						idCreated = idAbsence;

						addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b857",
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTime), Utils.DateTimeToString(startDateTime), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTime), Utils.DateTimeToString(startDateTime), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTime), Utils.DateTimeToString(startDateTime), employeeName),
										string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + reasonCode + ") " + Utils.DateTimeToString(startDateTime), Utils.DateTimeToString(startDateTime), employeeName),
										_logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);

						result.Add(_logic.DbMethods.updateAbsences(idAbsence, startDateTime, startDateTime, 1, reason, comm, approved, 0, 0, idEmployee,
																														absenceJustificationPath, approvedBySuperior));

						RecalcEmployeeContingentValues(idEmployee, tempCycleDate, reason);

						if (_logic.Parameters.AutomaticRecalcData)
						{
							RecalcData(null, idEmployee, tempCycleDate, tempCycleDate, true);
						}
					}

					AddOrUpdateApprovals("absences", idCreated, idEmployeeToDoTheAction, idEmployee, approved, isToApprove);

					CheckTrackingRequests(idCreated, "absences", idEmployee, approved, false, idEmployeeToDoTheAction);
				}
				else
				{
					time.track.utils.Shared.Log.Debug("Does not have schedule and not diasSeguidos");
				}

				tempDate = tempDate.AddDays(1);
			}

			// The refresh runs once, for the start's year only, even when every day was skipped.
			RefreshVacationsResume(idEmployee, startDate.Year);

			// The result holds one entry per processed day, in day order. Lock and balance codes
			// (-6, 99) are mixed with the database call results, and the list is empty when no day
			// produced anything.
			return result;
		}
	}
}
