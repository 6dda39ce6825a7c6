/*
 * These Core methods work out an employee's hours-package balance for a week or a month, store it,
 * and refresh a day's stored absence text and colours. The weekly and monthly methods start from
 * the schedule's minimum hours. They subtract a daily share for days on another schedule and for
 * vacation days and weekday holidays, and subtract absence time for reasons outside six excluded
 * ids. They compare the result with worked minutes, store the difference on the period's last day,
 * and call updateHoursPackageTable to rebuild the month's balance. GetDayOfWeek supplies the day
 * codes used to filter days, and all data goes through _logic.DbMethods.
 */
using System;
using System.Data;

namespace time.track.logic
{
	/// <summary>
	/// filename:                    Core.cs
	///
	/// description:					contains all common functions for all versions
	/// </summary>
	public partial class Core
	{
		/// <summary>
		/// Updates the absences info.
		/// </summary>
		/// <param name="idEmployee">The id employee.</param>
		/// <param name="date">The date.</param>
		public void UpdateAbsencesInfo(String idEmployee, DateTime date)
		{
			// Any exception from the data layer or from a conversion is logged and swallowed, so
			// nothing is written for that day.
			try
			{				
				DataLayer.DataLayer dr = _logic.DbMethods;
				// The window runs from midnight to 23:59:59 of the given date, so only that day's
				// work resume is returned.
				DataTable dtEmp=dr.GetWorkResume(date.Date, date.Date.AddDays(1).AddSeconds(-1), idEmployee, "", false, false, false, false, false, false);
				// With no work resume for the day there is no row to update, so the method does
				// nothing.
				if (dtEmp != null && dtEmp.Rows.Count > 0)
				{
					// The absence query uses the startOfDay, endOfDay and isento values of the
					// first resume row.
					DataTable dtAbsences = dr.GetEmployeeAbsencesFromDate(idEmployee, Convert.ToDateTime(dtEmp.Rows[0]["startOfDay"]), Convert.ToDateTime(dtEmp.Rows[0]["endOfDay"]), date, Convert.ToBoolean(dtEmp.Rows[0]["isento"]), false, true);
					
					// The four texts come from the same absence table and differ only in which of
					// the three flags is set.
					string absenceInfo = Utils.BuildAbsenceInfo(dtAbsences, false, false, false);
					string absenceCompleteInfo = Utils.BuildAbsenceInfo(dtAbsences, true, false, false);
					string absenceInfoAbbreviation = Utils.BuildAbsenceInfo(dtAbsences, false, true, false);
					string absenceInfoWithHours = Utils.BuildAbsenceInfo(dtAbsences, false, false, true);
					// The resume's own colours are the default and are replaced by the first
					// absence row's colours when any absence exists.
					String backColor = dtEmp.Rows[0]["backColor"].ToString();
					String textColor = dtEmp.Rows[0]["textColor"].ToString();

					if (dtAbsences != null && dtAbsences.Rows.Count > 0)
					{
						backColor = dtAbsences.Rows[0]["backColor"].ToString();
						textColor = dtAbsences.Rows[0]["textColor"].ToString();
					}
					// All four texts and the chosen colours are written to the single resume row
					// identified by idWorkResume.
					_logic.DbMethods.changeWorkResumeAbsenceInfo(dtEmp.Rows[0]["idWorkResume"].ToString(), absenceInfo, absenceCompleteInfo, absenceInfoAbbreviation, absenceInfoWithHours, textColor, backColor);
				}
			}
			catch (Exception exc)
			{
				log4net.ILog Log = utils.Shared.Log;
				// The message is the account id plus a space in cloud mode, otherwise empty; the
				// exception carries the detail.
				Log.Error((_logic.DbMethods.UseCloud ? (_logic.DbMethods.AccountID + " ") : "") ?? "", exc);
			}
		}

		/// <summary>
		/// Gets the day of week.
		/// </summary>
		/// <param name="idEmployees">The id employees.</param>
		/// <param name="date">The date.</param>
		/// <returns>System.String.</returns>
		public string GetDayOfWeek(string idEmployees, DateTime date)
		{
			// Codes are "1" for Sunday through "7" for Saturday, or "8" for a holiday. Callers
			// match them with Contains against the hourPackageDayToUse string.
			string day = string.Empty;
			string loc = "";
			bool verificaElevadoEmergencia = false;
			// When holidays count as normal days, holidays are not checked and only the weekday
			// code is returned.
			if (!_logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule)
			{
				if (VerifyHolidays(date, idEmployees, out verificaElevadoEmergencia, out loc))
				{
					day = "8";// É feriado
				}
				else
				{
					verificaElevadoEmergencia = false;
					// Example: a Tuesday that is not a holiday gives "3"; the same Tuesday as a
					// holiday gives "8".
					switch (date.DayOfWeek)//DayOfWeek = [0 = Sunday, 1 = Monday, 2 = Tuesday, 3 = Wednesday, 4 = Thursday, 5 = Friday, 6 = Saturday]
					{
						case DayOfWeek.Sunday://Dom==1
							day = "1";//Domingo não é feriado
							break;
						case DayOfWeek.Monday:
							day = "2";//Segunda-Feira não é feriado
							break;
						case DayOfWeek.Tuesday:
							day = "3";//Terça-Feira não é feriado
							break;
						case DayOfWeek.Wednesday:
							day = "4";//Quarta-Feira não é feriado
							break;
						case DayOfWeek.Thursday:
							day = "5";//Quinta-Feira não é feriado
							break;
						case DayOfWeek.Friday:
							day = "6";//Sexta-Feira não é feriado
							break;
						case DayOfWeek.Saturday:
							day = "7";//Sábado não é feriado
							break;
					}
				}
			}
			else
			{
				// Same weekday mapping as above, with no holiday check.
				switch (date.DayOfWeek)
				{
					case DayOfWeek.Sunday:
						day = "1";//Domingo
						break;
					case DayOfWeek.Monday:
						day = "2";//Segunda-Feira 
						break;
					case DayOfWeek.Tuesday:
						day = "3";//Terça-Feira 
						break;
					case DayOfWeek.Wednesday:
						day = "4";//Quarta-Feira 
						break;
					case DayOfWeek.Thursday:
						day = "5";//Quinta-Feira 
						break;
					case DayOfWeek.Friday:
						day = "6";//Sexta-Feira 
						break;
					case DayOfWeek.Saturday:
						day = "7";//Sábado 
						break;
				}
			}
			// All seven DayOfWeek values are handled, so the result is never empty.
			return day;
		}
		
		/// <summary>
		/// Métodos para cálculo do banco de horas semanal usado principalmente na importação via XML.
		/// </summary>
		/// <param name="idEmployee">The id employee.</param>
		/// <param name="date">The date.</param>
		/// <param name="dtSchedule">The dt schedule.</param>
		/// <param name="hoursPackageAutomaticallyApproved">if set to <c>true</c> [hours package automatically approved].</param>
		/// <param name="hourPackageNeedEmployeeJustification">if set to <c>true</c> [hour package need employee justification].</param>
		/// <param name="hourPackageDayToUse">The hour package day to use.</param>
		/// <returns>Always <c>true</c>.</returns>
		public bool resumePackageHoursWeek(string idEmployee, DateTime date, DataTable dtSchedule, bool hoursPackageAutomaticallyApproved, bool hourPackageNeedEmployeeJustification, string hourPackageDayToUse)
		{
			// Both bounds start on the given day and are then widened to the Monday-to-Sunday week
			// that contains it.
			DateTime startDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
			DateTime endDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

			// Example: for a Wednesday the window runs from the Monday two days earlier at 00:00
			// to the Sunday four days later at 23:59:59.
			switch (date.DayOfWeek)
			{
				case DayOfWeek.Monday://monday
					startDate = startDate.AddDays(0);
					endDate = endDate.AddDays(6);
					break;
				case DayOfWeek.Tuesday://tue
					startDate = startDate.AddDays(-1);
					endDate = endDate.AddDays(5);
					break;
				case DayOfWeek.Wednesday://wed
                    startDate = startDate.AddDays(-2);
					endDate = endDate.AddDays(4);
					break;
				case DayOfWeek.Thursday://thu
                    startDate = startDate.AddDays(-3);
					endDate = endDate.AddDays(3);
					break;
				case DayOfWeek.Friday://fri
                    startDate = startDate.AddDays(-4);
					endDate = endDate.AddDays(2);
					break;
				case DayOfWeek.Saturday://sat
                    startDate = startDate.AddDays(-5);
					endDate = endDate.AddDays(1);
					break;
				case DayOfWeek.Sunday://sun
                    startDate = startDate.AddDays(-6);
					endDate = endDate.AddDays(0);
					break;
			}

			string idSchedules;
			// dtSchedule needs at least one row. Its first row supplies the configured schedule
			// id, the weekly minimum and the weekly tolerance.
			idSchedules = dtSchedule.Rows[0]["idSchedules"].ToString();
			// The weekly minimum is stored as a datetime counted from 2001-01-01, so subtracting
			// that base gives a duration; a value of 2001-01-02 16:00 gives 40 hours.
			TimeSpan hoursPackageInitialBalance = Convert.ToDateTime(dtSchedule.Rows[0]["minWeekWorkHours"]) - new DateTime(2001, 1, 1);
			TimeSpan hoursPackageAllowance = new TimeSpan();
			try
			{
				// Only the time of day is used, so the tolerance stays below 24 hours. If the
				// conversion fails it is logged and the tolerance stays zero.
				DateTime tmp = Convert.ToDateTime(dtSchedule.Rows[0]["toleranceWeekIsento"]);
				hoursPackageAllowance = new TimeSpan(tmp.Hour, tmp.Minute, tmp.Second);
			}
			catch(Exception ex)
			{
				log4net.ILog Log = utils.Shared.Log;
				Log.Error((_logic.DbMethods.UseCloud ? (_logic.DbMethods.AccountID + " ") : "") ?? "", ex);
			}

			// The weekly target is split evenly over five weekdays: 40 hours gives an 8-hour share
			// per day.
			double numberHoursPerDay = hoursPackageInitialBalance.TotalHours / 5;
			DataTable dtEmp;

			// When the week began in the previous month, leading days without a schedule are
			// skipped up to the given date, and each skipped weekday removes one share. startDate
			// moves forward, so the day loop and the worked-hours query below start later.
			if (startDate.Month != date.Month)
			{
				while (!HasEmployeeSchedule(idEmployee, startDate, out dtEmp, out _, out _) && startDate < date)
				{
					if (startDate.DayOfWeek == DayOfWeek.Monday || startDate.DayOfWeek == DayOfWeek.Tuesday || startDate.DayOfWeek == DayOfWeek.Wednesday
							|| startDate.DayOfWeek == DayOfWeek.Thursday || startDate.DayOfWeek == DayOfWeek.Friday)
					{
						hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromHours(numberHoursPerDay));
					}
					startDate = startDate.AddDays(1);
				}
			}

			// endDate is 23:59:59, so the Sunday at midnight still passes the check and all
			// remaining days of the week are visited.
			for (DateTime dateCycle = startDate; dateCycle < endDate; dateCycle = dateCycle.AddDays(1))
			{
				// se no dia tem horário e o horário não é o escolhido nas configurações, ignora e somar diarioPlaneado
				if (HasEmployeeSchedule(idEmployee, dateCycle, out dtEmp, out _, out _) && dtEmp.Rows[0]["idSchedules"].ToString() != idSchedules)
				{
					// A day assigned to another schedule just removes one daily share; its
					// absences, vacation and holiday are not examined.
					hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromHours(numberHoursPerDay));
				}
				else
				{
					// Any resume already stored for this day is reset to zero minutes. The week's
					// figure is written later only on the record for endDate.
					DataTable Resumes = _logic.DbMethods.GetHoursPackageResumeDay(idEmployee, dateCycle);
					if (Resumes != null && Resumes.Rows.Count != 0)
					{
						_logic.DbMethods.UpdateHoursPackageResume(Resumes.Rows[0]["idHoursPackageResume"].ToString(), 0);
					}

					DataTable dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, dateCycle, dateCycle.AddDays(1).AddSeconds(-1), dateCycle, true, false, true);

					// Only absences whose reason is outside the six listed ids and whose start day
					// code is in hourPackageDayToUse lower the target. Example: a 2 h 30 absence
					// on a Tuesday with "23456" removes 150 minutes.
					for (int i = 0; i < dtAbsences.Rows.Count; i++)
					{
						//compensação, compensação de ferias, perdido por problemas na picagem, Ausência abonada, Ausência não remunerada, Ausência remunerada
						if (dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbb"
							&& dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbc"
							&& dtAbsences.Rows[i]["idReason"].ToString() != "de0032ab-357b-42e9-9188-d61592dbe2c5"
							&& dtAbsences.Rows[i]["idReason"].ToString() != "ecc9338f-64ed-4ce0-84df-4be195cd4757"
							&& dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbd"
							&& dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbe"
							&& hourPackageDayToUse.Contains(GetDayOfWeek(idEmployee, Convert.ToDateTime(dtAbsences.Rows[i]["startDate"]))))
						{
							// The hours and minutes columns must convert to integers; a failure
							// here is not caught inside this method.
							int hours = Convert.ToInt32(dtAbsences.Rows[i]["hours"]);
							int minutes = Convert.ToInt32(dtAbsences.Rows[i]["minutes"]);
							hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromHours(hours));
							hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromMinutes(minutes));
						}
					}

					//subtrair as horas do dia caso seja dia de férias e o colaborador esteja nas férias e follow the clock
					if (IsEmployeeOnVacations(idEmployee, dateCycle, out int _) && hourPackageDayToUse.Contains(GetDayOfWeek(idEmployee, dateCycle)))
					{
						// A holiday's code is "8" unless holidays count as normal days, so a
						// vacation holiday counts here only if hourPackageDayToUse contains "8".
						hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromHours(numberHoursPerDay));
					}

					// Se o dia for feriado e follow the clock e nao for feriado como normal dia
					if ((dateCycle.DayOfWeek != DayOfWeek.Sunday) && (dateCycle.DayOfWeek != DayOfWeek.Saturday) && VerifyHolidays(dateCycle, idEmployee, out _, out _))
					{
						// Weekday holidays remove a share whatever hourPackageDayToUse holds;
						// weekend holidays remove nothing.
						hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromHours(numberHoursPerDay));
					}
				}
			}

			// Worked minutes for the week are summed into this counter.
			int hoursPackageResult = 0;
			DataTable ResumesWeek = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee, "", false, false, false, false, false, false);
			for (int i = 0; i < ResumesWeek.Rows.Count; i++)
			{
				// Only days whose code is in hourPackageDayToUse add worked time.
				if (hourPackageDayToUse.Contains(GetDayOfWeek(idEmployee, Convert.ToDateTime(ResumesWeek.Rows[i]["date"]))))
				{
					// Durations are stored as datetimes, and only the hour and minute are read;
					// 07:45 counts as 465 minutes.
					DateTime effectiveHours = Convert.ToDateTime(ResumesWeek.Rows[i]["efectiveWorkHours"]);
					DateTime extraHours = Convert.ToDateTime(ResumesWeek.Rows[i]["extraHours"]);
					if (_logic.Parameters.FullEffectiveHours)
					{
						// Today's midnight has hour and minute zero, so with FullEffectiveHours
						// only effective hours are counted.
						extraHours = DateTime.Now.Date;
					}
					hoursPackageResult += effectiveHours.Hour * 60 + effectiveHours.Minute + (extraHours.Hour * 60 + extraHours.Minute);
				}
			}

			// A positive result means time worked beyond the target: 2460 worked minus a 2400
			// target gives 60. The cast drops any fraction of a minute.
			int totalMinutes = (int)(hoursPackageResult - hoursPackageInitialBalance.TotalMinutes);
			// The tolerance only shrinks a surplus and cannot turn it into a deficit: 60 with 30
			// tolerance gives 30, and 20 with 30 gives 0. Deficits are left as they are.
			if (totalMinutes > 0 && hoursPackageAllowance.TotalMinutes > 0)
			{
				totalMinutes = (int)(totalMinutes - hoursPackageAllowance.TotalMinutes);
				if (totalMinutes < 0)
				{
					totalMinutes = 0;
				}
			}

			DataTable dtHoursPackageResumeDay = _logic.DbMethods.GetHoursPackageResumeDay(idEmployee, endDate);

			if (dtHoursPackageResumeDay == null || dtHoursPackageResumeDay.Rows.Count == 0)
			{
				// With no existing record, a zero result writes nothing, while an existing record
				// is overwritten even with zero.
				if (totalMinutes != 0)
				{
					// The approval flag is passed as given and the justification flag is inverted;
					// the id string is passed through unchanged.
					_logic.DbMethods.InsertHoursPackageResume(idEmployee, totalMinutes, endDate, hoursPackageAutomaticallyApproved, "28e78659-e182-484f-9a16-3db0aaffd012", !hourPackageNeedEmployeeJustification);
				}
			}
			else
			{
				_logic.DbMethods.UpdateHoursPackageResume(dtHoursPackageResumeDay.Rows[0]["idHoursPackageResume"].ToString(), totalMinutes);
			}

			// The monthly balance is rebuilt for the month of date, not of endDate, even when the
			// week spans two months.
			updateHoursPackageTable(idEmployee, date);
			// The method returns true whenever it reaches the end; exceptions other than the
			// tolerance read go to the caller.
			return true;
		}
		/// <summary>
		/// Monthly form of the weekly calculation, with minMonthWorkHours and toleranceMonthIsento.
		/// It does not skip leading days, applies no day-code filter, and sets the daily share to
		/// the monthly target divided by the month's business days.
		/// </summary>
		public bool resumePackageHoursMonth(string idEmployee, DateTime date, DataTable dtSchedule, bool hoursPackageAutomaticallyApproved, bool hourPackageNeedEmployeeJustification)
		{
			DateTime startDate = new DateTime(date.Year, date.Month, 1, 0, 0, 0);
			// Example: for any date in March the window is 1 March 00:00 to 31 March 23:59:59.
			DateTime endDate = startDate.AddMonths(1).AddSeconds(-1);

			string idSchedules;
			idSchedules = dtSchedule.Rows[0]["idSchedules"].ToString();
			TimeSpan hoursPackageInitialBalance = Convert.ToDateTime(dtSchedule.Rows[0]["minMonthWorkHours"]) - new DateTime(2001, 1, 1);
			TimeSpan hoursPackageAllowance = new TimeSpan();
			try
			{
				DateTime tmp = Convert.ToDateTime(dtSchedule.Rows[0]["toleranceMonthIsento"]);
				hoursPackageAllowance = new TimeSpan(tmp.Hour, tmp.Minute, tmp.Second);
			}
			catch (Exception ex)
			{
				log4net.ILog Log = utils.Shared.Log;
				Log.Error((_logic.DbMethods.UseCloud ? (_logic.DbMethods.AccountID + " ") : "") ?? "", ex);
			}

			DateTime[] holidays = new DateTime[0];
			// No holidays are passed, so the count covers weekdays only; 160 hours over 20
			// business days gives an 8-hour share.
			int businessDaysUntil = Utils.BusinessDaysUntil(startDate, endDate, holidays);
			//hoursPackageInitialBalance.TotalHours / número de dias uteis do mês
			double numberHoursPerDay = hoursPackageInitialBalance.TotalHours / (businessDaysUntil);
			DataTable dtEmp;

			// As in the weekly loop, the 23:59:59 end lets the last day of the month be visited.
			for (DateTime dateCicle = startDate; dateCicle < endDate; dateCicle = dateCicle.AddDays(1))
			{
				// se no dia tem horário e o horário não é o escolhido nas configurações, ignora e somar diarioPlaneado
				if (HasEmployeeSchedule(idEmployee, dateCicle, out dtEmp, out _, out _) && dtEmp.Rows[0]["idSchedules"].ToString() != idSchedules)
				{
					hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromHours(numberHoursPerDay));
				}
				else
				{
					DataTable Resumes = _logic.DbMethods.GetHoursPackageResumeDay(idEmployee, dateCicle);
					if (Resumes != null && Resumes.Rows.Count != 0)
					{
						_logic.DbMethods.UpdateHoursPackageResume(Resumes.Rows[0]["idHoursPackageResume"].ToString(), 0);
					}

					DataTable dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, dateCicle, dateCicle.AddDays(1).AddSeconds(-1), dateCicle, true, false, true);

					for (int i = 0; i < dtAbsences.Rows.Count; i++)
					{
						// The same six reason ids are excluded, but absences count on any day of
						// the week.
						if (dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbb"
							&& dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbc"
							&& dtAbsences.Rows[i]["idReason"].ToString() != "de0032ab-357b-42e9-9188-d61592dbe2c5"
							&& dtAbsences.Rows[i]["idReason"].ToString() != "ecc9338f-64ed-4ce0-84df-4be195cd4757"
							&& dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbd"
							&& dtAbsences.Rows[i]["idReason"].ToString() != "64696ecc-4ffd-4e76-b646-67b947444cbe")
						{
							int hours = Convert.ToInt32(dtAbsences.Rows[i]["hours"]);
							int minutes = Convert.ToInt32(dtAbsences.Rows[i]["minutes"]);
							hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromHours(hours));
							hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromMinutes(minutes));
						}
					}

					//subtrair as horas do dia caso seja dia de férias e o colaborador esteja nas férias e follow the clock
					if (IsEmployeeOnVacations(idEmployee, dateCicle, out int _))
					{
						// Vacation days remove a share with no day-code check.
						hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromHours(numberHoursPerDay));
					}

					// Se o dia for feriado e follow the clock e nao for feriado como normal dia
					if ((dateCicle.DayOfWeek != DayOfWeek.Sunday) && (dateCicle.DayOfWeek != DayOfWeek.Saturday) && VerifyHolidays(dateCicle, idEmployee, out _, out _))
					{
						hoursPackageInitialBalance = hoursPackageInitialBalance.Subtract(TimeSpan.FromHours(numberHoursPerDay));
					}
				}
			}

			int hoursPackageResult = 0;
			// Every work resume in the month adds worked time, with no day filter.
			DataTable dtMonthResumes = _logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee, "", false, false, false, false, false, false);
			for (int i = 0; i < dtMonthResumes.Rows.Count; i++)
			{
				DateTime effectiveHours = Convert.ToDateTime(dtMonthResumes.Rows[i]["efectiveWorkHours"]);
				DateTime extraHours = Convert.ToDateTime(dtMonthResumes.Rows[i]["extraHours"]);
				if (_logic.Parameters.FullEffectiveHours)
				{
					extraHours = DateTime.Now.Date;
				}
				hoursPackageResult += effectiveHours.Hour * 60 + effectiveHours.Minute + (extraHours.Hour * 60 + extraHours.Minute);
			}

			// Surplus, tolerance and storage work as in the weekly method, keyed on the month's
			// last day.
			int totalMinutes = (int)(hoursPackageResult - hoursPackageInitialBalance.TotalMinutes);
			if (totalMinutes > 0 && hoursPackageAllowance.TotalMinutes > 0)
			{
				totalMinutes = (int)(totalMinutes - hoursPackageAllowance.TotalMinutes);
				if (totalMinutes < 0)
				{
					totalMinutes = 0;
				}
			}

			DataTable dtHoursPackageResumeDay = _logic.DbMethods.GetHoursPackageResumeDay(idEmployee, endDate);

			if (dtHoursPackageResumeDay == null || dtHoursPackageResumeDay.Rows.Count == 0)
			{
				if (totalMinutes != 0)
				{
					_logic.DbMethods.InsertHoursPackageResume(idEmployee, totalMinutes, endDate, hoursPackageAutomaticallyApproved, "28e78659-e182-484f-9a16-3db0aaffd012", !hourPackageNeedEmployeeJustification);
				}
			}
			else
			{
				_logic.DbMethods.UpdateHoursPackageResume(dtHoursPackageResumeDay.Rows[0]["idHoursPackageResume"].ToString(), totalMinutes);
			}

			// Rebuilds the month table for the month just calculated.
			updateHoursPackageTable(idEmployee, date);
			return true;
		}
		/// <summary>
		/// Rebuilds the stored monthly package balance. It carries the earlier balance with caps,
		/// adds the month's resumes, swaps in manual totals, caps the sum at the monthly maximum,
		/// and then adds manual adjustments.
		/// </summary>
		public void updateHoursPackageTable(string idEmployee, DateTime date)
		{
			//Calculo para o update dos hours packages
			int total = 0;
			// Whether a row already exists for this month and year decides between insert and
			// update at the end.
			DataTable dtHoursPackage = _logic.DbMethods.GetAllHoursPackageFiltrerByIdEmployeeAndDate(idEmployee, date.Month, date.Year);
			DataTable emp = _logic.DbMethods.GetAllHoursPackageFiltrerByIdEmployeeAndBeforeDate(idEmployee, date);

			//valor por default do mês mas depois é alterado caso existam configurações customizadas do colaborador
			int BalanceInitial = _logic.Parameters.HourPackageMaxMonthMinutes;
			// Parameter defaults apply unless the employee has custom package settings.
			int HourPackageMaxMonthPass = _logic.Parameters.HourPackageMaxMonthPass;
			int HourPackageMaxQuarterPass = _logic.Parameters.HourPackageMaxQuarterPass;

			try
			{
				// getEmployee must return a row. Any failure in this block is logged and the
				// defaults are kept.
				if (Convert.ToBoolean(_logic.DbMethods.getEmployee(idEmployee,false).Rows[0]["differentPackageHoursConfigurations"]))
				{
					DataTable dt = _logic.DbMethods.getEmployeesPackageHours(idEmployee);

					if (dt != null && dt.Rows.Count > 0)
					{
						//obter os ultimos valores dos pacotes de horas a mostrar
						for (int i = 0; i < dt.Rows.Count; i++)
						{
							// Names are compared case-sensitively, so the quarter limit is only
							// read from a row named exactly "hourPackageMaxQuarterPass". A later
							// row with the same name overwrites an earlier one.
							if (dt.Rows[i]["name"].ToString() == "HourPackageMaxMonthMinutes")
							{
								BalanceInitial = Convert.ToInt32(dt.Rows[i]["value"]);
							}
							else if (dt.Rows[i]["name"].ToString() == "HourPackageMaxMonthPass")
							{
								HourPackageMaxMonthPass = Convert.ToInt32(dt.Rows[i]["value"]);
							}
							else if (dt.Rows[i]["name"].ToString() == "hourPackageMaxQuarterPass")
							{
								HourPackageMaxQuarterPass = Convert.ToInt32(dt.Rows[i]["value"]);
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				log4net.ILog Log = utils.Shared.Log;
				Log.Error((_logic.DbMethods.UseCloud ? (_logic.DbMethods.AccountID + " ") : "") ?? "", exc);
			}

			int empBalance=0;
			if (emp != null && emp.Rows.Count != 0)
			{
				// The carried balance is capped by the quarter limit in January, May and
				// September, then by the monthly pass limit, each only when positive. Example:
				// carry 600, quarter 300, month 480 gives 300 in May and 480 in June. Negative
				// carries are not capped.
				empBalance = Convert.ToInt32(emp.Rows[0]["balance"]);

				if (HourPackageMaxQuarterPass > 0)
				{
					if (date.Month == 1 || date.Month == 5 || date.Month == 9)
					{
						if (empBalance > HourPackageMaxQuarterPass && HourPackageMaxQuarterPass > 0)
						{
							empBalance = HourPackageMaxQuarterPass;
						}
					}
				}

				if (empBalance > HourPackageMaxMonthPass && HourPackageMaxMonthPass > 0)
				{
					empBalance = HourPackageMaxMonthPass;
				}
			}

			// The total is read from the first cell; if it cannot convert, for example on DBNull,
			// it becomes 0.
			DataTable dataTotalResume = _logic.DbMethods.GetTotalHoursPackageFromMonthOfEmployee(idEmployee, date.Month, date.Year, -1);

			if (dataTotalResume != null && dataTotalResume.Rows.Count > 0)
			{
				try
				{
					total = Convert.ToInt32(dataTotalResume.Rows[0][0]);
				}
				catch
				{
					total = 0;
				}
			}

			DataTable dtHoursPackManual = _logic.DbMethods.GetHoursPackageManualFromMonthOfEmployee(idEmployee, date.Month, date.Year);
			if (dtHoursPackManual != null && dtHoursPackManual.Rows.Count > 0)
			{
				foreach (DataRow item in dtHoursPackManual.Rows)
				{
					// Each manual row replaces its computed total with the manual one: total 120
					// and manual 90 change the sum by -30.
					total -= Convert.ToInt32(item["total"]);
					total += Convert.ToInt32(item["totalManual"]);
				}
			}

			total += empBalance;
			// The cap is applied before adjustments. Total 500 with a cap of 480 becomes 480, and
			// a +60 adjustment then gives 540.
			if (total > BalanceInitial && BalanceInitial > 0)
			{
				total = BalanceInitial;
			}

			DataTable dtAdjustmentsHoursPack= _logic.DbMethods.GetHoursPackageManualAdjustmentsByDate(idEmployee, date.Month, date.Year);
			if (dtAdjustmentsHoursPack != null && dtAdjustmentsHoursPack.Rows.Count > 0)
			{
				try
				{
					// A conversion failure stops the remaining adjustments, while the ones already
					// added are kept.
					foreach (DataRow hourAdjustment in dtAdjustmentsHoursPack.Rows)
					{
						total += Convert.ToInt32(hourAdjustment["balance"]);
					}
				}
				catch
				{

				}
			}

			// Writes the result under the month of date.
			if(dtHoursPackage==null || dtHoursPackage.Rows.Count == 0)
			{
				_logic.DbMethods.InsertHoursPackage(idEmployee, date, total);
			}
			else
			{
				_logic.DbMethods.UpdateHoursPackage(idEmployee, date, total);
			}
		}
		/// <summary>
		/// Returns the balance for the month of DateTime.Now. If a row exists its balance is
		/// returned. Otherwise the balance is built like updateHoursPackageTable, without manual
		/// totals or adjustments, using the limits passed in plus a negative floor, then inserted
		/// and returned. On error it logs and returns the total reached so far, which is 0 if
		/// nothing was assigned.
		/// </summary>
		private int getTotalHourPackage(string idEmployee, int hourPackageMaxMonthMinutes, int hourPackageMaxMonthPass, int hourPackageMaxQuarterPass, int hourPackageMaxMonthMinutesNegative)
		{
			int total = 0;
			try
			{
				DataTable dt = _logic.DbMethods.GetAllHoursPackageFiltrerByIdEmployeeAndDate(idEmployee, DateTime.Now.Month, DateTime.Now.Year);
				if (dt == null || dt.Rows.Count == 0)
				{
					// The earlier balance is only read when the current month has no row yet.
					DataTable emp = _logic.DbMethods.GetAllHoursPackageFiltrerByIdEmployeeAndBeforeDate(idEmployee, DateTime.Now);

					int BalanceInitial = 0;
					if (emp != null && emp.Rows.Count != 0)
					{
						BalanceInitial = Convert.ToInt32(emp.Rows[0]["balance"]);

						if (hourPackageMaxQuarterPass > 0)
						{
							// Same quarter-month rule as updateHoursPackageTable, based on today's
							// month.
							if (DateTime.Now.Month == 1 || DateTime.Now.Month == 5 || DateTime.Now.Month == 9)
							{
								if (BalanceInitial > hourPackageMaxQuarterPass && hourPackageMaxQuarterPass > 0)
								{
									BalanceInitial = hourPackageMaxQuarterPass;
								}
							}
						}

						if (BalanceInitial > hourPackageMaxMonthPass && hourPackageMaxMonthPass > 0)
						{
							BalanceInitial = hourPackageMaxMonthPass;
						}
					}

					DataTable dataTotalResume = _logic.DbMethods.GetTotalHoursPackageFromMonthOfEmployee(idEmployee, DateTime.Now.Month, DateTime.Now.Year, -1);

					if (dataTotalResume != null && dataTotalResume.Rows.Count > 0)
					{
						try
						{
							total = Convert.ToInt32(dataTotalResume.Rows[0][0]);
						}
						catch
						{
							total = 0;
						}
					}

					total += BalanceInitial;
					if (total > hourPackageMaxMonthMinutes && hourPackageMaxMonthMinutes > 0)
					{
						total = hourPackageMaxMonthMinutes;
					}
					// The floor applies only when negative: a total of -700 with a floor of -600
					// becomes -600.
					if (total < hourPackageMaxMonthMinutesNegative && hourPackageMaxMonthMinutesNegative < 0)
					{
						total = hourPackageMaxMonthMinutesNegative;
					}

					// Inserting here means the next call finds the row and returns its balance
					// directly.
					_logic.DbMethods.InsertHoursPackage(idEmployee, DateTime.Now, total);
				}
				else
				{
					// An existing row's balance is returned without applying any of the limits.
					total = Convert.ToInt32(dt.Rows[0]["balance"]);
				}

			}
			catch (Exception exc)
			{
				log4net.ILog Log = utils.Shared.Log;
				Log.Error((_logic.DbMethods.UseCloud ? (_logic.DbMethods.AccountID + " ") : "") ?? "", exc);
			}
			return total;
		}

	}
}
