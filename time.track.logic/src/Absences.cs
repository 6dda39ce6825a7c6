/*
 * Loads an employee's absences over a date range through the logic's DbMethods and turns each row
 * into an Absences object with the reason id, dates, absent time and three flags for how the
 * absence counts against hours. One class is both the loader, built with a Logic, and the record,
 * whose properties only GetAbsencesArrayList fills; an instance made by the constructor alone
 * keeps defaults. The AbsenceInNotApprove parameter picks the query option, and a failed read
 * gives null rather than an empty list.
 */
using System;
using System.Collections;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// An employee's absence on a day, with the flags of its reason.
    /// </summary>
    public class Absences
    {
        /// <summary>
        /// Read for the parameters and DbMethods, and handed on to each record built.
        /// </summary>
        private readonly Logic _logic;

        public string IdReason { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public TimeSpan TimeAbsence { get; private set; }
        public bool CountToEffectiveHours { get; private set; }
        public bool DiscountFromExpectedHours { get; private set; }
        public bool DiscountFromCompensatoryBreak { get; private set; }

        public Absences(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// The employee's absences overlapping startDate..endDate, ordered by start date; only
        /// approved ones when AbsenceInNotApprove is set. Null when they cannot be read.
        /// </summary>
        public ArrayList GetAbsencesArrayList(DateTime startDate, DateTime endDate, string idEmployee, bool isento)
        {
            // Option 2 when the parameter is set, otherwise 0; both values go to the query
            // unchanged.
            int option = _logic.Parameters.AbsenceInNotApprove ? 2 : 0;
            // startDate is passed twice, once as range start and once as a further date argument;
            // isento is passed through.
            DataTable dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDateWithOptions(idEmployee, startDate, endDate, startDate, isento, option);
            // Null stays apart from an empty list, which means the read worked but found no
            // absences.
            if (dtAbsences == null)
                return null;

            ArrayList absences = new ArrayList();
            foreach (DataRow row in dtAbsences.Rows)
            {
                // TimeAbsence takes the hours and minutes columns with zero seconds, so 2 and 30
                // give 02:30:00.
                absences.Add(new Absences(_logic)
                {
                    IdReason = row["idReason"].ToString(),
                    StartDate = Convert.ToDateTime(row["startDate"]),
                    EndDate = Convert.ToDateTime(row["endDate"]),
                    TimeAbsence = new TimeSpan(Convert.ToInt32(row["hours"]), Convert.ToInt32(row["minutes"]), 0),
                    CountToEffectiveHours = Schedules.ToBoolean(row["countToEffectiveHours"]),
                    DiscountFromExpectedHours = Schedules.ToBoolean(row["discountFromExpectedHours"]),
                    DiscountFromCompensatoryBreak = Schedules.ToBoolean(row["discountFromCompensatoryBreak"])
                });
            }
            return absences;
        }
    }
}
