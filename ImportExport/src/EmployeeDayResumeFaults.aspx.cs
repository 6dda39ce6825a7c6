/*
 * Builds a per-day report of attendance faults and exceptions for employees over a chosen date
 * range and shows it in a DevExpress document viewer. Page_Load checks the session and the user's
 * function rights and binds the employee tree. On first load it also writes audits, sets default
 * dates and prepares empty tables through InitData. ButtonGenerateReport_Click gathers the chosen
 * employees into employeesReport. GenerateData then fills result and selectedEmployees from the
 * reporting layer, and GenerateReport hands both to EmplDayResumeMovsXtraReport, which is opened
 * and kept in session. doSomething runs only in single-employee mode; it walks one employee's
 * days, pairs entries with exits and keeps days with errors, holiday markers or half-filled pairs.
 */
using DevExpress.Web.ASPxTreeList;
using DevExpress.XtraReports.Web;
using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using time.track;
using time.track.logic;
using time.track.logic.Resources.Localization;
using time.track.utils;
using Shared = time.track.logic.Shared;
using Resources = time.track.logic.Resources;
using Reporting = time.track.Reporting;

public class EmployeeDayResumeFaults : BasePage
{
    /// <summary>
    /// Shared per-day state inside doSomething. VerifyDayBeforeSchedule sets this flag and
    /// startExitHourBeforeSchedule for each day. When the flag is true, the movement window starts
    /// at that hour instead of the computed morning bound.
    /// </summary>
    private bool dayBeforeSchedulePassToThisDay = false;
    private DateTime startExitHourBeforeSchedule = new DateTime();
    /// <summary>
    /// Cut-off moment for the day being processed. Every schedule branch in doSomething assigns it
    /// before the movement loop compares movement times against it.
    /// </summary>
    private DateTime exitHourScheduleNextDay = new DateTime();

    protected System.Web.UI.WebControls.Label lblAccountType;
    protected System.Web.UI.WebControls.TextBox txtLName;
    protected System.Web.UI.WebControls.RequiredFieldValidator rqLName;
    protected System.Web.UI.WebControls.TextBox txtAddress1;
    protected System.Web.UI.WebControls.RequiredFieldValidator rqAddress;
    /// <summary>
    /// The designer does not assign this. Page_Load finds it inside the ddNodes drop-down template
    /// on each request, before any handler reads its selected nodes.
    /// </summary>
    private ASPxTreeList TreeDeps;
    protected System.Web.UI.UpdatePanel UpdatePanel1;
    protected System.Web.UI.WebControls.Panel MainPanel;
    protected System.Web.UI.WebControls.Panel GridPanel;
    protected System.Web.UI.WebControls.Image ImageTitle;
    protected System.Web.UI.WebControls.Label Label28;
    protected DevExpress.Web.ASPxLabel ASPxLabel1;
    protected DevExpress.Web.ASPxDropDownEdit ddNodes;
    /// <summary>
    /// Its Checked value is forwarded to ConsultData in GenerateData.
    /// </summary>
    protected DevExpress.Web.ASPxCheckBox ASPxCheckBoxShowMovementsDetailsInObservations;
    protected DevExpress.Web.ASPxLabel ASPxLabel3;
    /// <summary>
    /// This editor and ASPxDateEdit2 bound the report range. GenerateData, doSomething and the
    /// audit text in ButtonGenerateReport_Click all read them.
    /// </summary>
    protected DevExpress.Web.ASPxDateEdit ASPxDateEdit1;
    protected DevExpress.Web.ASPxCheckBox ASPxCheckBoxShowJustification;
    protected DevExpress.Web.ASPxLabel ASPxLabel2;
    protected DevExpress.Web.ASPxDateEdit ASPxDateEdit2;
    /// <summary>
    /// Its Checked value is the last argument passed to ConsultData in GenerateData.
    /// </summary>
    protected DevExpress.Web.ASPxCheckBox ASPxCheckBoxincludeLateOnFault;
    protected DevExpress.Web.ASPxButton ASPxButtonReport;
    protected ASPxWebDocumentViewer ASPxWebDocumentViewer1;

    /// <summary>
    /// InitializeComponent runs before base.OnInit, so Page_Load is already attached to Load when
    /// the lifecycle raises it.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        InitializeComponent();
        base.OnInit(e);
    }

    #region InitializeComponent()

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    private void InitializeComponent()
    {
        this.Load += new System.EventHandler(this.Page_Load);
    }
    #endregion

    /// <summary>
    /// Runs on every request, including postbacks and callbacks. The order is session check, tree
    /// lookup and binding, localized labels, rights check, then first-load setup, so the tree and
    /// labels are filled even when access is refused.
    /// </summary>
    private void Page_Load(object sender, System.EventArgs e)
    {
        // A null TimeTrackLogic sends the user to login with the session-expired text and the
        // current local path.
        if (TimeTrackLogic == null)
        {
            RedirectToLoginN("Sessão Expirada!", Request.Url.LocalPath);
        }
        else
        {
            if (TreeDeps == null)
            {
                // The tree lives in the drop-down's template, so it is found through ddNodes and
                // cached in the field for the rest of the request.
                TreeDeps = (ASPxTreeList)ddNodes.FindControl("TreeDeps");
            }

            // Rebound on every request, not only the first, so nodes exist when
            // ButtonGenerateReport_Click reads GetSelectedNodes after Load.
            TreeDeps.DataSource = dtDepartmentsEmployeesTree;
            TreeDeps.DataBind();

            loadLanguageResources();

            // Access requires this function identifier in UserFunctions. Without it, ShowAlertBox
            // is called with HomeUrl and the rest of the load, including first-load setup, is
            // skipped.
            if (!UserFunctions.Contains("6ed1555a-481d-41e7-aee1-a5eea3c4b190"))
            {
                ShowAlertBox(Resources.Localization.Resx.YouAreNotAllowedToAccessThisPage, "Warning", HomeUrl);
                return;
            }

            // First-load work only, so later requests do not reset the dates or re-audit the page
            // view.
            if (!IsCallback && !IsPostBack)
            {
                TreeDeps.ExpandAll();

                // One audit text per language, each built from that language's ViewPage format and
                // report title resource.
                string logPT = string.Format(Shared.Rm_GetString("ViewPage", "PT"), Shared.Rm_GetString("ReportFaultsAndExceptions", "PT"));
                string logEN = string.Format(Shared.Rm_GetString("ViewPage", "EN"), Shared.Rm_GetString("ReportFaultsAndExceptions", "EN"));
                string logFR = string.Format(Shared.Rm_GetString("ViewPage", "FR"), Shared.Rm_GetString("ReportFaultsAndExceptions", "FR"));
                string logES = string.Format(Shared.Rm_GetString("ViewPage", "ES"), Shared.Rm_GetString("ReportFaultsAndExceptions", "ES"));

                // The page-view audit is written under the page id noted beside it, together with
                // the four texts and the logged user.
                TimeTrackLogic.Logic.Core.addSystemAudit(
                    "4a6e396f-1d89-4f5d-b315-097aa408b859", // idSpecialPage Reports page 
                    logPT, logEN, logFR, logES, loggedIdUser, "Portal");

                SaveLog(loggedIdUser, loggedUsername, AccountID, Request.Url.AbsolutePath);

                // Clears the session value under dt. The date editors then default to the first
                // day of the current month through the current moment.
                this.Session["dt"] = null;
                ASPxDateEdit1.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                ASPxDateEdit2.Date = DateTime.Now;


                // Prepares the empty tables that GenerateData and doSomething fill, and hides the
                // employee picker in single-employee mode.
                InitData();

            }
        }
    }

    /// <summary>
    /// setLanguageFromSelect runs first so that every resource read below uses the chosen language.
    /// </summary>
    private void loadLanguageResources()
    {
        setLanguageFromSelect();

        Label28.Text = Resources.Localization.Resx.ReportFaultsAndExceptions;
        ASPxLabel1.Text = Resources.Localization.Resx.Employees + ":";
        ASPxLabel3.Text = Resources.Localization.Resx.StartDate + ":";
        ASPxLabel2.Text = Resources.Localization.Resx.EndDate + ":";
        ASPxCheckBoxShowJustification.Text = Resources.Localization.Resx.JustifyAbsences;
        ASPxButtonReport.Text = Resources.Localization.Resx.SeeReport;

    }

    /// <summary>
    /// Creates the schemas of result and selectedEmployees and copies loggedEmployeeEmployees into
    /// employeesReport.
    /// </summary>
    private void InitData()
    {
        // With OnlyIsData the report covers only loggedIdEmployees, so the tree, its drop-down and
        // label are disabled or hidden.
        if (OnlyIsData)
        {
            TreeDeps.Enabled = false;
            TreeDeps.Visible = false;
            ddNodes.Visible = false;
            ASPxLabel1.Visible = false;
        }

        // Twenty-eight columns in a fixed order. doSomething adds rows as positional object
        // arrays, so inserting or reordering a column here shifts every value it writes.
        result = new DataTable();
        result.Columns.Add("idEmployee", typeof(string));
        result.Columns.Add("number", typeof(int));
        result.Columns.Add("name", typeof(string));
        result.Columns.Add("depName", typeof(string));
        result.Columns.Add("date", typeof(string));
        result.Columns.Add("weekDayName", typeof(string));
        result.Columns.Add("weekCalc", typeof(int));
        // Five entry/exit pairs, matching the e1..e5 and s1..s5 slots in doSomething. Movements
        // beyond five are only logged there.
        result.Columns.Add("movEntry1", typeof(string));
        result.Columns.Add("movExit1", typeof(string));
        result.Columns.Add("movEntry2", typeof(string));
        result.Columns.Add("movExit2", typeof(string));
        result.Columns.Add("movEntry3", typeof(string));
        result.Columns.Add("movExit3", typeof(string));
        result.Columns.Add("movEntry4", typeof(string));
        result.Columns.Add("movExit4", typeof(string));
        result.Columns.Add("movEntry5", typeof(string));
        result.Columns.Add("movExit5", typeof(string));
        result.Columns.Add("expectedHours", typeof(string));
        result.Columns.Add("efectiveHours", typeof(string));
        result.Columns.Add("extraHours", typeof(string));
        result.Columns.Add("late", typeof(string));
        result.Columns.Add("extraInfo", typeof(string));
        result.Columns.Add("absenceInfo", typeof(string));
        result.Columns.Add("hasErrors", typeof(string));
        // Numeric hour totals, kept beside the formatted text columns above.
        result.Columns.Add("HoursExpectedWork", typeof(float));
        result.Columns.Add("HoursEfectiveWork", typeof(float));
        result.Columns.Add("HoursLateTime", typeof(float));
        result.Columns.Add("HoursExtra", typeof(float));


        // Receives one row per employee with data. Here the number column is a string, while in
        // result it is an int.
        selectedEmployees = new DataTable();
        selectedEmployees.Columns.Add("idEmployee", typeof(string));
        selectedEmployees.Columns.Add("number", typeof(string));
        selectedEmployees.Columns.Add("name", typeof(string));
        selectedEmployees.Columns.Add("depName", typeof(string));

        // Copy() gives employeesReport its own rows, separate from loggedEmployeeEmployees.
        employeesReport = loggedEmployeeEmployees.Copy();
    }


    /// <summary>
    /// Collects employee ids and asks Reporting.logicReportGeneral.ConsultData for the report
    /// tables over the selected range. It then replaces result and selectedEmployees with copies of
    /// two of the returned tables. Exceptions are logged and rethrown to
    /// ButtonGenerateReport_Click.
    /// </summary>
    private void GenerateData()
    {
        try
        {
            // Drops any report left in session under generatedReport before new data is built.
            this.Page.Session["generatedReport"] = null;
            ArrayList ids = new ArrayList();
            if (OnlyIsData)
            {
                // Single-employee mode: doSomething runs for that employee, and its id alone forms
                // the filter list.
                doSomething(loggedIdEmployees);
                ids.Add(loggedIdEmployees);
            }
            else
            {
                // The ids come from the idEmployees column that ButtonGenerateReport_Click fills
                // from the tree. An empty table gives an empty list.
                for (int i = 0; i < employeesReport.Rows.Count; i++)
                {
                    ids.Add(employeesReport.Rows[i]["idEmployees"].ToString());
                }

            }
            DataTable dtDays, dtDays2, dtMoves, dtMoves2, dtRadarHours, dtsesswiftresults,
                dtsesswiftEmpresults, dtsesswiftRadarresults, dtJustify, dtSelectedEmployees;

            // Each table starts empty and is replaced through the out parameters below.
            dtDays = new DataTable();
            dtDays2 = new DataTable();
            dtMoves = new DataTable();
            dtMoves2 = new DataTable();
            dtRadarHours = new DataTable();
            dtsesswiftresults = new DataTable();
            dtsesswiftEmpresults = new DataTable();
            dtsesswiftRadarresults = new DataTable();
            dtJustify = new DataTable();
            dtSelectedEmployees = new DataTable();

            // The filter is idEmployee In (...) built from the id list through toSGDBValue. The
            // range comes from the two date editors. The fixed false flags stay false, and only
            // the justification, movement-details and late-on-fault checkboxes vary.
            Reporting.logicReportGeneral.ConsultData(
                DevExpress.Data.Filtering.CriteriaOperator.Parse(string.Format("idEmployee In {0}", ids.ToArray().toSGDBValue())),
                ASPxDateEdit1.Date,
                ASPxDateEdit2.Date,
                TimeTrackLogic.Logic,
                TimeTrackLogic.Logic.Parameters.ShowAbsencesColor,
                ASPxCheckBoxShowJustification.Checked,
                false,
                false,
                false,
                ASPxCheckBoxShowMovementsDetailsInObservations.Checked,
                out dtDays,
                out dtRadarHours,
                out dtsesswiftresults,
                out dtJustify,
                out dtMoves,
                out dtDays2,
                out dtMoves2,
                out dtsesswiftEmpresults,
                out dtsesswiftRadarresults,
                out dtSelectedEmployees,
                false,
                false,
                false,
                false,
                ASPxCheckBoxincludeLateOnFault.Checked);

            // Only dtsesswiftresults and dtSelectedEmployees are kept, as copies. The other out
            // tables are discarded when the method returns.
            result = dtsesswiftresults.Copy();
            selectedEmployees = dtSelectedEmployees.Copy();

            // Demo mode adds an informational alert; the data is still used.
            if (TimeTrackLogic.Logic.Parameters.PortalUseDemo)
            {
                ShowAlertBox(time.track.logic.Resources.Localization.Resx.PortalInDemoModeTheDataPresentedMayNotComplyWithTheFiltersApplied, "Info", "");
            }
        }
        catch (Exception e)
        {
            // Logs with an empty message and rethrows, so the click handler's catch logs the same
            // exception again.
            time.track.utils.Shared.Log.Error("", e);
            throw;
        }
    }

    /// <summary>
    /// Week number of dt in the current culture's calendar. Weeks start on Monday, and week one is
    /// the first week holding at least four days of the year. Feeds the weekCalc column.
    /// </summary>
    private int GetWeekCalc(DateTime dt)
    {
        System.Globalization.CultureInfo cul = System.Globalization.CultureInfo.CurrentCulture;
        int weekNum = cul.Calendar.GetWeekOfYear(dt, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

        return weekNum;
    }

    /// <summary>
    /// Builds result rows for one employee from GetWorkResume, one source row per day. For each day
    /// it gathers absence and vacation text and builds a movement window from the schedule's change
    /// hour. It then reads that window's movements, pairs entries with exits into up to five slots
    /// and formats extra hours. A row is added only for errors, a holiday-marker absence or a
    /// half-filled pair. Any exception ends the method without a message, keeping rows already
    /// added.
    /// </summary>
    private void doSomething(string idEmployee)
    {
        try
        {
            // All trailing flags are false and the fourth argument is empty. Each returned row
            // carries a date, and the code below handles each row as one day.
            DataTable dt = TimeTrackLogic.Logic.DbMethods.GetWorkResume(ASPxDateEdit1.Date, ASPxDateEdit2.Date, idEmployee, "",
                false, false, false, false, false, false);

            string empNumber = string.Empty;
            string empName = string.Empty;
            string depName = string.Empty;

            // Cursor for AllDaysInReports filling. It advances one day per source row, plus one
            // per filled gap.
            DateTime date = ASPxDateEdit1.Date;
            if (dt != null)
            {
                for (int x = 0; x < dt.Rows.Count; x++)
                {
                    empNumber = dt.Rows[x]["number"].ToString();
                    empName = dt.Rows[x]["emplName"].ToString();
                    depName = dt.Rows[x]["depName"].ToString();

                    DateTime dtTemp = Convert.ToDateTime(dt.Rows[x]["date"]);
                    // Example: the range starts on day 1 and rows exist for days 1 and 3. On day
                    // 3's row, the loop adds a blank row for day 2, the cursor reaches day 3, and
                    // the step below moves it to day 4.
                    if (TimeTrackLogic.Logic.Parameters.AllDaysInReports)
                    {
                        // Placeholder rows hold empty movement slots, 00:00 texts, hasErrors
                        // "false" and zero totals, in InitData's 28-column order.
                        while (date < dtTemp)
                        {
                            // resultado - carateriza todos os dias
                            result.Rows.Add(new object[] { idEmployee.ToString(), empNumber, empName, depName, date.ToString("yyyy-MM-dd HH:mm:ss"), Utils.GetWeekDayName(date),
                                GetWeekCalc(date) /*Weeks*/, "", "", "", "", "", "", "", "", "", "", /*Entradas e Saidas */
                                "00:00", "00:00", "00:00", "00:00", "", "", /*Previstas, Efetuadas, Falta, Extra, e diferenca*/
                                "false", 0, 0,0,0    /*hasErrors HoursExpectedWork HoursEfectiveWork HoursLateTime HoursExtra*/});

                            date = date.AddDays(1);
                        }
                    }

                    // Moves the cursor past the current row's day; when there is no gap, this is
                    // the only step for the row.
                    date = date.AddDays(1);
                    string weekDayName = Utils.GetWeekDayName(dtTemp);
                    int weekCalc = GetWeekCalc(dtTemp);
                    string e1 = string.Empty; string s1 = string.Empty;
                    string e2 = string.Empty; string s2 = string.Empty;
                    string e3 = string.Empty; string s3 = string.Empty;
                    string e4 = string.Empty; string s4 = string.Empty;
                    string e5 = string.Empty; string s5 = string.Empty;

                    string expectedHours, estimatedHours, diff, lateTime;
                    // Hour values arrive as DateTime and are kept as short time strings in the
                    // current culture. expectedHours and estimatedHours are later converted back
                    // with Convert.ToDateTime to compare them.
                    expectedHours = Convert.ToDateTime(dt.Rows[x]["minWorkHours"]).ToShortTimeString();
                    estimatedHours = Convert.ToDateTime(dt.Rows[x]["efectiveWorkHours"]).ToShortTimeString();
                    // diff defaults to midnight's short time text, which remains when the
                    // HiddeExtraHours branch is taken.
                    diff = new DateTime(1999, 1, 1, 0, 0, 0).ToShortTimeString();

                    // Totals are parsed from their string form with float.Parse, so the current
                    // culture's decimal separator applies. A non-numeric value throws and ends
                    // this employee's processing.
                    float HoursExpectedWork = float.Parse(dt.Rows[x]["HoursExpectedWork"].ToString());
                    float HoursEfectiveWork = float.Parse(dt.Rows[x]["HoursEfectiveWork"].ToString());
                    float HoursLateTime = float.Parse(dt.Rows[x]["HoursLateTime"].ToString());
                    float HoursExtra = float.Parse(dt.Rows[x]["HoursExtra"].ToString());

                    bool hasError = false;
                    // The core logic decides this from the resume row. A holiday day takes the
                    // simplified window branch below.
                    bool isTrueHoliday = TimeTrackLogic.Logic.Core.GetHolidayFromWorkResume(dt.Rows[x], dtTemp, idEmployee);

                    lateTime = Convert.ToDateTime(dt.Rows[x]["lateTime"]).ToShortTimeString();
                    string extraInfo = dt.Rows[x]["workInformationName"].ToString();
                    string absenceInfo = string.Empty;
                    // The source label for extra hours is swapped for its localized text.
                    if (extraInfo == "Horas Extra")
                    {
                        extraInfo = Resources.Localization.Resx.ExtraHours;
                    }
                    bool employeeAbsenceMatchWithScheduleHolidayMarker = false;
                    // The day's absences. One of the three listed reasons sets the holiday-marker
                    // flag, which alone makes the day reported.
                    System.Data.DataTable dtAbs = TimeTrackLogic.Logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, dtTemp);
                    if(dtAbs != null && dtAbs.Rows.Count > 0)
                    {
                        foreach(DataRow row in dtAbs.Rows)
                        {
                            if (row["idReason"].ToString() == "64696ecc-4ffd-4e76-b646-67b947444cbb" ||
                                row["idReason"].ToString() == "64696ecc-4ffd-4e76-b646-67b947444cbc" ||
                                row["idReason"].ToString() == "de0032ab-357b-42e9-9188-d61592dbe2c5") // Desc. Complementar || Desc. Obrigatoria || Ausência ao Domingo
                            {
                                // HOLIDAY MARKER
                                employeeAbsenceMatchWithScheduleHolidayMarker = true;
                                break;
                            }
                        }
                    }
                    // Absence text is built from the day's absences. Vacation is checked only when
                    // there is no absence, and appends its label with a " | " separator.
                    if (Convert.ToBoolean(dt.Rows[x]["isOnAbsences"]))
                    {
                        absenceInfo = Utils.BuildAbsenceInfo(dtAbs, false, false, false);
                    }
                    else if (Convert.ToBoolean(dt.Rows[x]["isOnVacancies"]))    
                    {
                        if (extraInfo == string.Empty)
                        {
                            extraInfo = Resources.Localization.Resx.Vacations;
                        }
                        else
                        {
                            extraInfo = extraInfo + " | " + Resources.Localization.Resx.Vacations;
                        }
                    }
                    // A fault appends MissedWork the same way and fills absenceInfo from the
                    // absences when still blank. Example: "Horas Extra" on a vacation day with a
                    // fault becomes the localized ExtraHours | Vacations | MissedWork.
                    if (Convert.ToBoolean(dt.Rows[x]["fault"]))
                    {
                        if (extraInfo == string.Empty)
                        {
                            extraInfo = Resources.Localization.Resx.MissedWork;
                        }
                        else
                        {
                            extraInfo = extraInfo + " | " + Resources.Localization.Resx.MissedWork;
                        }

                        if (absenceInfo.Trim() == string.Empty)
                        {
                            absenceInfo = Utils.BuildAbsenceInfo(dtAbs, false, false, false);
                        }
                    }
                    


                    // Window defaults: midnight of the day and no previous-day start. These apply
                    // whenever the schedule is not read or lacks a value.
                    DateTime HourToChangeDay = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 0, 0, 0);
                    bool startPreviousDay = false;
                    string idSchedule = dt.Rows[x]["idSchedule"].ToString();
                    bool holidayAbsence = Convert.ToBoolean(dt.Rows[x]["isOnAbsences"]);
                    bool holidayVacancies = Convert.ToBoolean(dt.Rows[x]["isOnVacancies"]);

                    DataTable movs = null;

                    // Refreshes the shared fields for this day before any window is built, since
                    // every branch reads them.
                    TimeTrackLogic.Logic.Core.VerifyDayBeforeSchedule(idEmployee, dtTemp, out dayBeforeSchedulePassToThisDay, out startExitHourBeforeSchedule);

                    // Working day with no absence, vacation or holiday: the full schedule is read
                    // unless its id is the ignored one. Every branch fetches movements over the
                    // same kind of window; they differ only in how HourToChangeDay,
                    // startPreviousDay and exitHourScheduleNextDay are set.
                    if (!holidayAbsence && !holidayVacancies && !isTrueHoliday)
                    {
                        if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") // diferente de ignorar horario
                        {
                            System.Data.DataTable dtSched = TimeTrackLogic.Logic.DbMethods.GetSchedule(idSchedule);
                            if (dtSched != null)
                            {
                                if (dtSched.Rows.Count > 0)
                                {
                                    try
                                    {
                                        // A missing or unconvertible value is logged and the
                                        // midnight default is kept.
                                        HourToChangeDay = Convert.ToDateTime(dtSched.Rows[0]["hourToChangeDay"]);
                                    }
                                    catch (Exception ex)
                                    {
                                        time.track.utils.Shared.Log.Error("Error: hourToChangeDay not defined. Use default (00:00)", ex);
                                    }


                                    try
                                    {
                                        // Same fallback for startPreviousDay, which moves both
                                        // window bounds one day earlier.
                                        startPreviousDay = Convert.ToBoolean(dtSched.Rows[0]["startPreviousDay"]);
                                    }
                                    catch (Exception ex)
                                    {
                                        startPreviousDay = false;
                                        time.track.utils.Shared.Log.Error("Error: startPreviousDay not defined. Use default false", ex);
                                    }

                                    // Exempt schedule: no entry or exit hours are read.
                                    if (Convert.ToBoolean(dtSched.Rows[0]["isento"]))
                                    {
                                        // The window start is the previous day at 23:59:59 plus
                                        // HourToChangeDay. Example: a change hour of 06:00 on day
                                        // D gives D 05:59:59, and 00:00 gives D-1 23:59:59.
                                        // startPreviousDay moves it one more day back.
                                        DateTime DateTimeMorning = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                                        DateTimeMorning = DateTimeMorning.AddDays(-1);
                                        DateTimeMorning = DateTimeMorning.AddHours(HourToChangeDay.Hour);
                                        DateTimeMorning = DateTimeMorning.AddMinutes(HourToChangeDay.Minute);
                                        if (startPreviousDay)
                                        {
                                            DateTimeMorning = DateTimeMorning.AddDays(-1);
                                        }

                                        // When the previous day's schedule runs into this day, the
                                        // window starts at that schedule's exit start instead of
                                        // the computed value.
                                        if(dayBeforeSchedulePassToThisDay)
                                        {
                                            DateTimeMorning = startExitHourBeforeSchedule;
                                        }

                                        // The window end is the next day at HourToChangeDay, e.g.
                                        // D+1 06:00 for a 06:00 change hour. Without overrides the
                                        // window spans one day plus one second.
                                        DateTime DateTimeNight = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 00, 00, 00);
                                        DateTimeNight = DateTimeNight.AddDays(1);
                                        DateTimeNight = DateTimeNight.AddHours(HourToChangeDay.Hour);
                                        DateTimeNight = DateTimeNight.AddMinutes(HourToChangeDay.Minute);
                                        if (startPreviousDay)
                                        {
                                            DateTimeNight = DateTimeNight.AddDays(-1);
                                        }

                                        // After the fetch, the cut-off becomes the day's 23:59:59
                                        // plus the change hour, e.g. D+1 05:59:59 for 06:00.
                                        movs = TimeTrackLogic.Logic.DbMethods.GetLastEmployeeMovimentsFrominterval(idEmployee, DateTimeMorning, DateTimeNight, true);
                                        exitHourScheduleNextDay = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                                        exitHourScheduleNextDay = exitHourScheduleNextDay.AddHours(HourToChangeDay.Hour);
                                        exitHourScheduleNextDay = exitHourScheduleNextDay.AddMinutes(HourToChangeDay.Minute);
                                    }
                                    else
                                    {

                                        /* Diferenca antes/depois da horario (entrada e saida) */
                                        DateTime entryHourSchedule = Convert.ToDateTime(dtSched.Rows[0]["entryHour"]);
                                        // Earliest accepted entry: entryHour minus the hours,
                                        // minutes and seconds of startEntryHour.
                                        DateTime startEntryHourSchedule = Convert.ToDateTime(dtSched.Rows[0]["startEntryHour"]);

                                        DateTime dateTimeEntryStartEntry = entryHourSchedule;
                                        dateTimeEntryStartEntry = dateTimeEntryStartEntry.AddHours(-startEntryHourSchedule.Hour);
                                        dateTimeEntryStartEntry = dateTimeEntryStartEntry.AddMinutes(-startEntryHourSchedule.Minute);
                                        dateTimeEntryStartEntry = dateTimeEntryStartEntry.AddSeconds(-startEntryHourSchedule.Second);

                                        DateTime startExitHourSchedule = Convert.ToDateTime(dtSched.Rows[0]["startExitHour"]);
                                        DateTime exitHourSchedule = Convert.ToDateTime(dtSched.Rows[0]["exitHour"]);
                                        DateTime stopExitHourSchedule = Convert.ToDateTime(dtSched.Rows[0]["stopExitHour"]);

                                        // Latest accepted exit: exitHour plus the hours, minutes
                                        // and seconds of stopExitHour.
                                        DateTime dateTimeExitStopExit = exitHourSchedule;
                                        dateTimeExitStopExit = dateTimeExitStopExit.AddHours(stopExitHourSchedule.Hour);
                                        dateTimeExitStopExit = dateTimeExitStopExit.AddMinutes(stopExitHourSchedule.Minute);
                                        dateTimeExitStopExit = dateTimeExitStopExit.AddSeconds(stopExitHourSchedule.Second);
                                        
                                        // Overnight test: the exit bound is before the entry bound
                                        // or falls on a later day. Example: entry 22:00 with 1:00
                                        // tolerance gives 21:00. Exit 06:00 plus 1:00 gives 07:00,
                                        // which is earlier, so the branch is taken.
                                        if (dateTimeExitStopExit < dateTimeEntryStartEntry || dateTimeExitStopExit.Day > dateTimeEntryStartEntry.Day)
                                        {
                                            DateTime DateTimeMorning = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                                            DateTimeMorning = DateTimeMorning.AddDays(-1);
                                            DateTimeMorning = DateTimeMorning.AddHours(HourToChangeDay.Hour);
                                            DateTimeMorning = DateTimeMorning.AddMinutes(HourToChangeDay.Minute);
                                            if (startPreviousDay)
                                            {
                                                DateTimeMorning = DateTimeMorning.AddDays(-1);
                                            }

                                            if (dayBeforeSchedulePassToThisDay)
                                            {
                                                DateTimeMorning = startExitHourBeforeSchedule;
                                            }

                                            DateTime DateTimeNight = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 00, 00, 00);
                                            DateTimeNight = DateTimeNight.AddDays(1);
                                            DateTimeNight = DateTimeNight.AddHours(HourToChangeDay.Hour);
                                            DateTimeNight = DateTimeNight.AddMinutes(HourToChangeDay.Minute);
                                            if (startPreviousDay)
                                            {
                                                DateTimeNight = DateTimeNight.AddDays(-1);
                                            }
                                            // Same window as the other branches; only the cut-off
                                            // differs.
                                            movs = TimeTrackLogic.Logic.DbMethods.GetLastEmployeeMovimentsFrominterval(idEmployee, DateTimeMorning, DateTimeNight, true);
                                            DateTime exitTimePlus1Day = dtTemp.AddDays(1);
                                            // Overnight cut-off: the next day at startExitHour
                                            // plus HourToChangeDay. Example: D+1 05:00 for a 05:00
                                            // startExitHour and a midnight change hour.
                                            exitTimePlus1Day = new DateTime(exitTimePlus1Day.Year, exitTimePlus1Day.Month, exitTimePlus1Day.Day, startExitHourSchedule.Hour, startExitHourSchedule.Minute, startExitHourSchedule.Second);

                                            exitHourScheduleNextDay = exitTimePlus1Day.AddHours(HourToChangeDay.Hour);
                                            exitHourScheduleNextDay = exitHourScheduleNextDay.AddMinutes(HourToChangeDay.Minute);
                                        }
                                        else
                                        {
                                            // Day schedule: window and cut-off are computed as for
                                            // an exempt schedule.
                                            DateTime DateTimeMorning = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                                            DateTimeMorning = DateTimeMorning.AddDays(-1);
                                            DateTimeMorning = DateTimeMorning.AddHours(HourToChangeDay.Hour);
                                            DateTimeMorning = DateTimeMorning.AddMinutes(HourToChangeDay.Minute);
                                            if (startPreviousDay)
                                            {
                                                DateTimeMorning = DateTimeMorning.AddDays(-1);
                                            }

                                            if (dayBeforeSchedulePassToThisDay)
                                            {
                                                DateTimeMorning = startExitHourBeforeSchedule;
                                            }

                                            DateTime DateTimeNight = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 00, 00, 00);
                                            DateTimeNight = DateTimeNight.AddDays(1);
                                            DateTimeNight = DateTimeNight.AddHours(HourToChangeDay.Hour);
                                            DateTimeNight = DateTimeNight.AddMinutes(HourToChangeDay.Minute);
                                            if (startPreviousDay)
                                            {
                                                DateTimeNight = DateTimeNight.AddDays(-1);
                                            }
                                            movs = TimeTrackLogic.Logic.DbMethods.GetLastEmployeeMovimentsFrominterval(idEmployee, DateTimeMorning, DateTimeNight, true);
                                            exitHourScheduleNextDay = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                                            exitHourScheduleNextDay = exitHourScheduleNextDay.AddHours(HourToChangeDay.Hour);
                                            exitHourScheduleNextDay = exitHourScheduleNextDay.AddMinutes(HourToChangeDay.Minute);
                                        }
                                    }
                                }
                                else
                                {
                                    // Empty schedule table: the default change hour and no
                                    // previous-day start are used.
                                    DateTime DateTimeMorning = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                                    DateTimeMorning = DateTimeMorning.AddDays(-1);
                                    DateTimeMorning = DateTimeMorning.AddHours(HourToChangeDay.Hour);
                                    DateTimeMorning = DateTimeMorning.AddMinutes(HourToChangeDay.Minute);
                                    if (startPreviousDay)
                                    {
                                        DateTimeMorning = DateTimeMorning.AddDays(-1);
                                    }

                                    if (dayBeforeSchedulePassToThisDay)
                                    {
                                        DateTimeMorning = startExitHourBeforeSchedule;
                                    }

                                    DateTime DateTimeNight = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 00, 00, 00);
                                    DateTimeNight = DateTimeNight.AddDays(1);
                                    DateTimeNight = DateTimeNight.AddHours(HourToChangeDay.Hour);
                                    DateTimeNight = DateTimeNight.AddMinutes(HourToChangeDay.Minute);
                                    if (startPreviousDay)
                                    {
                                        DateTimeNight = DateTimeNight.AddDays(-1);
                                    }
                                    movs = TimeTrackLogic.Logic.DbMethods.GetLastEmployeeMovimentsFrominterval(idEmployee, DateTimeMorning, DateTimeNight, true);
                                    exitHourScheduleNextDay = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                                    exitHourScheduleNextDay = exitHourScheduleNextDay.AddHours(HourToChangeDay.Hour);
                                    exitHourScheduleNextDay = exitHourScheduleNextDay.AddMinutes(HourToChangeDay.Minute);
                                }
                            }
                            else
                            {
                                // GetSchedule returned null: same default window and cut-off.
                                DateTime DateTimeMorning = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                                DateTimeMorning = DateTimeMorning.AddDays(-1);
                                DateTimeMorning = DateTimeMorning.AddHours(HourToChangeDay.Hour);
                                DateTimeMorning = DateTimeMorning.AddMinutes(HourToChangeDay.Minute);
                                if (startPreviousDay)
                                {
                                    DateTimeMorning = DateTimeMorning.AddDays(-1);
                                }

                                if (dayBeforeSchedulePassToThisDay)
                                {
                                    DateTimeMorning = startExitHourBeforeSchedule;
                                }

                                DateTime DateTimeNight = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 00, 00, 00);
                                DateTimeNight = DateTimeNight.AddDays(1);
                                DateTimeNight = DateTimeNight.AddHours(HourToChangeDay.Hour);
                                DateTimeNight = DateTimeNight.AddMinutes(HourToChangeDay.Minute);
                                if (startPreviousDay)
                                {
                                    DateTimeNight = DateTimeNight.AddDays(-1);
                                }
                                movs = TimeTrackLogic.Logic.DbMethods.GetLastEmployeeMovimentsFrominterval(idEmployee, DateTimeMorning, DateTimeNight, true);
                                exitHourScheduleNextDay = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                                exitHourScheduleNextDay = exitHourScheduleNextDay.AddHours(HourToChangeDay.Hour);
                                exitHourScheduleNextDay = exitHourScheduleNextDay.AddMinutes(HourToChangeDay.Minute);
                            }
                        }
                        else // ignorar horarios
                        {
                            // Ignored schedule: no schedule is read, so the change hour stays at
                            // midnight.
                            DateTime DateTimeMorning = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                            DateTimeMorning = DateTimeMorning.AddDays(-1);
                            DateTimeMorning = DateTimeMorning.AddHours(HourToChangeDay.Hour);
                            DateTimeMorning = DateTimeMorning.AddMinutes(HourToChangeDay.Minute);
                            if (startPreviousDay)
                            {
                                DateTimeMorning = DateTimeMorning.AddDays(-1);
                            }

                            if (dayBeforeSchedulePassToThisDay)
                            {
                                DateTimeMorning = startExitHourBeforeSchedule;
                            }

                            DateTime DateTimeNight = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 00, 00, 00);
                            DateTimeNight = DateTimeNight.AddDays(1);
                            DateTimeNight = DateTimeNight.AddHours(HourToChangeDay.Hour);
                            DateTimeNight = DateTimeNight.AddMinutes(HourToChangeDay.Minute);
                            if (startPreviousDay)
                            {
                                DateTimeNight = DateTimeNight.AddDays(-1);
                            }
                            movs = TimeTrackLogic.Logic.DbMethods.GetLastEmployeeMovimentsFrominterval(idEmployee, DateTimeMorning, DateTimeNight, true);
                            exitHourScheduleNextDay = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                            exitHourScheduleNextDay = exitHourScheduleNextDay.AddHours(HourToChangeDay.Hour);
                            exitHourScheduleNextDay = exitHourScheduleNextDay.AddMinutes(HourToChangeDay.Minute);
                        }
                    }
                    else
                    {

                        // Absence, vacation or holiday day: only hourToChangeDay is taken from the
                        // schedule. startPreviousDay stays false, and the cut-off is the day's
                        // 23:59:59 plus that hour.
                        if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af") // diferente de ignorar horario
                        {
                            System.Data.DataTable dtSched = TimeTrackLogic.Logic.DbMethods.GetSchedule(idSchedule);
                            if (dtSched != null && dtSched.Rows.Count > 0)
                            {
                                try
                                {
                                    HourToChangeDay = Convert.ToDateTime(dtSched.Rows[0]["hourToChangeDay"]);
                                }
                                catch (Exception ex)
                                {
                                    time.track.utils.Shared.Log.Error("Error: hourToChangeDay not defined. Use default (00:00)", ex);
                                }
                            }
                        }



                        DateTime DateTimeMorning = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                        DateTimeMorning = DateTimeMorning.AddDays(-1);
                        DateTimeMorning = DateTimeMorning.AddHours(HourToChangeDay.Hour);
                        DateTimeMorning = DateTimeMorning.AddMinutes(HourToChangeDay.Minute);
                        if (startPreviousDay)
                        {
                            DateTimeMorning = DateTimeMorning.AddDays(-1);
                        }

                        if (dayBeforeSchedulePassToThisDay)
                        {
                            DateTimeMorning = startExitHourBeforeSchedule;
                        }

                        DateTime DateTimeNight = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 00, 00, 00);
                        DateTimeNight = DateTimeNight.AddDays(1);
                        DateTimeNight = DateTimeNight.AddHours(HourToChangeDay.Hour);
                        DateTimeNight = DateTimeNight.AddMinutes(HourToChangeDay.Minute);
                        if (startPreviousDay)
                        {
                            DateTimeNight = DateTimeNight.AddDays(-1);
                        }
                        movs = TimeTrackLogic.Logic.DbMethods.GetLastEmployeeMovimentsFrominterval(idEmployee, DateTimeMorning, DateTimeNight, true);
                        exitHourScheduleNextDay = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                        exitHourScheduleNextDay = exitHourScheduleNextDay.AddHours(HourToChangeDay.Hour);
                        exitHourScheduleNextDay = exitHourScheduleNextDay.AddMinutes(HourToChangeDay.Minute);
                    }
                    // e counts entries and s counts exits. They pick the slot for each label and
                    // are compared after the loop.
                    int e = 0;
                    int s = 0;
                    if (movs != null)
                    {
                        // Holds the processed day's 23:59:59. Movements after it are subject to
                        // the cut-off checks below.
                        DateTime exitTimePlus1Day = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                        // first stays true until an acceptable first movement is found. descanso
                        // is true right after an exit-type movement.
                        bool first = true;
                        bool descanso = false;
                        for (int j = 0; j < movs.Rows.Count; j++)
                        {
                            string movType = movs.Rows[j]["movimentType"].ToString();
                            DateTime dateMov = Convert.ToDateTime(movs.Rows[j]["date"]);
                            if (first)
                            {
                                // Only these three entry types end the search for the first
                                // movement.
                                if (movType == "47dbbf47-5a16-4c7b-85eb-f85f88e83cce" ||
                                    movType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53" ||
                                    movType == "efbee471-0088-4938-b963-2d3ef7b63a55")
                                {
                                    first = false;
                                }
                                else
                                {
                                    // primeira entrada invalida
                                    DateTime DateTimeMorning = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                                    DateTimeMorning = DateTimeMorning.AddDays(-1);
                                    DateTimeMorning = DateTimeMorning.AddHours(HourToChangeDay.Hour);
                                    DateTimeMorning = DateTimeMorning.AddMinutes(HourToChangeDay.Minute);
                                    if (startPreviousDay)
                                    {
                                        DateTimeMorning = DateTimeMorning.AddDays(-1);
                                    }

                                    if (dayBeforeSchedulePassToThisDay)
                                    {
                                        DateTimeMorning = startExitHourBeforeSchedule;
                                    }

                                    DateTime DateTimeNight = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 00, 00, 00);
                                    DateTimeNight = DateTimeNight.AddDays(1);
                                    DateTimeNight = DateTimeNight.AddHours(HourToChangeDay.Hour);
                                    DateTimeNight = DateTimeNight.AddMinutes(HourToChangeDay.Minute);
                                    if (startPreviousDay)
                                    {
                                        DateTimeNight = DateTimeNight.AddDays(-1);
                                    }
                                    // The window is rebuilt with the fetch formula, so the filter
                                    // counts the movements inside it.
                                    string filter = "date>='" + Utils.DateTimeToString(DateTimeMorning) + "' and date<='" + Utils.DateTimeToString(DateTimeNight) + "'";
                                    // With two or more movements in the window, a leading
                                    // non-entry movement is skipped and the next one is tested.
                                    // Example: exit 01:00, entry 08:00, exit 17:00 drops the 01:00
                                    // exit. With fewer than two movements, it is kept.
                                    if (movs.Select(filter).Length >= 2)
                                    {
                                        // tenho duas entradas o primeiro intrevalo de movs (atual e seguinte) tb é de entrada, descarta
                                        continue;
                                    }
                                    else
                                    {
                                        first = false;
                                    }
                                }
                            }

                            // After an exit, the loop stops at the first movement later than both
                            // the day's end and exitHourScheduleNextDay.
                            if (descanso)
                            {
                                if (exitTimePlus1Day < dateMov && exitHourScheduleNextDay < dateMov)
                                {
                                    break;// ate ao fim do dia
                                }
                            }
                            else
                            {
                                // After an entry, or before any slot is filled, a late movement
                                // stops the loop only if it is an entry past the cut-off. So an
                                // exit closing a shift after midnight is still taken, e.g. entry
                                // 22:00 and exit 02:00 next day.
                                if (exitTimePlus1Day < dateMov)
                                {
                                    if ((movType == "47dbbf47-5a16-4c7b-85eb-f85f88e83cce" || movType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53" || movType == "efbee471-0088-4938-b963-2d3ef7b63a55") && (exitHourScheduleNextDay < dateMov))
                                    {
                                        break;// ate ao fim do dia
                                    }
                                }
                            }

                            // The label is the short time. "*" marks a movement after the
                            // processed day's end, and " (M)" marks one from the device id noted
                            // on the check.
                            string lblMov = dateMov.ToShortTimeString();

                            DateTime exitTime = new DateTime(dtTemp.Year, dtTemp.Month, dtTemp.Day, 23, 59, 59);
                            if (dateMov > exitTime)
                            {
                                lblMov = lblMov + "*";
                            }
                            if (movs.Rows[j]["device"].ToString() == "1b427d1e-48e0-43b4-b960-30020af78eaa") // PORTAL
                            {
                                lblMov = lblMov + " (M)";
                            }

                            // All four types here reset descanso and fill the next entry slot,
                            // including the one the first-movement test rejects. Past five
                            // entries, only a debug line is written while e keeps counting.
                            if (movType == "47dbbf47-5a16-4c7b-85eb-f85f88e83cce" || //acesso normal
                                movType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53" || //painel admin / web service
                                movType == "efbee471-0088-4938-b963-2d3ef7b63a55" || //em falta
                                movType == "85c61383-cda8-4aed-a743-0a4c2c2eb03b") // ready: desc. completar
                            {
                                descanso = false;
                                e++;
                                switch (e)
                                {
                                    case 1:
                                        e1 = lblMov;
                                        break;
                                    case 2:
                                        e2 = lblMov;
                                        break;
                                    case 3:
                                        e3 = lblMov;
                                        break;
                                    case 4:
                                        e4 = lblMov;
                                        break;
                                    case 5:
                                        e5 = lblMov;
                                        break;
                                    default:
                                        time.track.utils.Shared.Log.Debug("RepEmplDayResumeMovs (doSomething) - Number of entries moviments bigger than 5!");
                                        break;
                                }
                            }
                            else if (movType == "15fdeb65-f005-4af2-bce3-b65007b2044a" || // descanso
                                movType == "0570cc01-35b1-4060-a64b-dc047fcb5276" || // descanso
                                movType == "537680e4-965b-4464-a75d-9571fca36bb5" || // descanso
                                movType == "9143b070-d77b-4109-9998-0f3fa0d3e3f6") // removido: Ready Completar
                            {
                                // Exit types set descanso, advance s, then align the counters. An
                                // exit with no pending entry raises e, leaving its entry slot
                                // empty. Two entries before one exit raise s, pairing the exit
                                // with the latest entry. Example: entry, entry, exit fills e1, e2
                                // and s2.
                                descanso = true;
                                s++;
                                if (s > e)
                                {
                                    // movimento removido --> trocado entrada/para o stamp de saida
                                    e = s;
                                }
                                if (s < e)
                                {
                                    // movimento removido --> trocado saida/para o stamp de entrada
                                    s = e;
                                }

                                // The slot is chosen by the aligned counter. A sixth or later exit
                                // is only logged.
                                switch (s)
                                {
                                    case 1:
                                        s1 = lblMov;
                                        break;
                                    case 2:
                                        s2 = lblMov;
                                        break;
                                    case 3:
                                        s3 = lblMov;
                                        break;
                                    case 4:
                                        s4 = lblMov;
                                        break;
                                    case 5:
                                        s5 = lblMov;
                                        break;
                                    default:
                                        time.track.utils.Shared.Log.Debug("RepEmplDayResumeMovs (doSomething) - Number of exits moviments bigger than 5!");
                                        break;
                                }
                            }
                        }

                    }

                    // After alignment the counts differ only when the last counted movement is an
                    // unmatched entry. Example: a lone 08:00 entry leaves e=1, s=0.
                    if (e != s)
                    {
                        hasError = true;
                    }

                    // With HiddeExtraHours on a regular working day, extra hours are not formatted
                    // and diff keeps its midnight text. For the listed work information id,
                    // extraInfo becomes Normal unless it contains the literal Férias.
                    if(TimeTrackLogic.Logic.Parameters.HiddeExtraHours && idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && !Convert.ToBoolean(dt.Rows[x]["isOnAbsences"]) && !Convert.ToBoolean(dt.Rows[x]["isOnVacancies"]) && !isTrueHoliday)
                    {
                        if (dt.Rows[x]["idWorkInformation"].ToString() == "54a695ab-7a75-4aa3-864d-2058e8ac9d67" && !extraInfo.Contains("Férias"))
                        {
                            extraInfo = "Normal";
                        }
                    }
                    else
                    {
                        // Extra hours are read as a DateTime whose day above 1 counts whole days,
                        // as the formatting below uses.
                        DateTime extraHours = Convert.ToDateTime(dt.Rows[x]["extraHours"]);
                        if(TimeTrackLogic.Logic.Parameters.RoundExtraHours)
                        {
                            // Rounds minutes down to a multiple of MinTimeForExtraHours. Example:
                            // a step of 15 gives size 4. Then 1:37 lies between 30 and 45 and
                            // becomes 1:30, 0:12 becomes 0:00, and 1:45 is kept. Seconds are
                            // cleared only when a change is made.
                            int minTrunc = System.Convert.ToInt32(TimeTrackLogic.Logic.Parameters.MinTimeForExtraHours);
                            int size = 60 / minTrunc;
                            for (int j = 0; j < size; j++)
                            {
                                if (j == 0)
                                {
                                    if (extraHours.Minute > 0 && extraHours.Minute < minTrunc)
                                    {
                                        extraHours = extraHours.AddMinutes(-extraHours.Minute);
                                        extraHours = extraHours.AddSeconds(-extraHours.Second);
                                    }

                                }
                                else
                                {
                                    if (extraHours.Minute > (minTrunc * (j)) && extraHours.Minute < (minTrunc * (j + 1)))
                                    {
                                        int totalMin = extraHours.Minute;
                                        extraHours = extraHours.AddMinutes((minTrunc * j) - totalMin);
                                        extraHours = extraHours.AddSeconds(-extraHours.Second);
                                    }
                                }
                            }
                        }

                        string minutes = "";
                        // Hours include whole days from the day component, so day 2 at 03:05
                        // formats as 27:05. Minutes are padded to two digits and hours are not,
                        // e.g. 1:05.
                        int wHour = extraHours.Hour + ((extraHours.Day - 1) * 24);
                        int min = extraHours.Minute;
                        if (min < 10) { minutes = "0"; }
                        minutes += min.ToString();
                        diff = wHour + ":" + minutes;
                        // No extra time and expected equal to effective marks the day Normal,
                        // unless vacation text, literal or localized, is present.
                        if (diff == "0:00" && expectedHours == estimatedHours)
                        {
                            if (!extraInfo.Contains("Férias") && !extraInfo.Contains(Resources.Localization.Resx.Vacations))
                            {
                                extraInfo = "Normal";
                            }
                        }
                    }
                    // Shortfall check on the formatted times. If expected exceeds effective and no
                    // absence text exists, the day is an error. The fixed message is set only when
                    // no earlier error was found.
                    if (Convert.ToDateTime(expectedHours) > Convert.ToDateTime(estimatedHours))
                    {
                        if (absenceInfo.Length <= 0)
                        {
                            if (!hasError)
                            {
                                absenceInfo = "Não efetuou horas de trabalho previstas!";
                            }
                            hasError = true;
                        }
                    }

                    // An error, a holiday-marker absence or unequal counts adds the row. An error
                    // without absence text gets MissingMovements. Values follow InitData's
                    // 28-column order.
                    if (hasError || employeeAbsenceMatchWithScheduleHolidayMarker || e != s)
                    {
                        if(hasError && absenceInfo.Length <= 0)
                        {
                            // Only reached when hasError is set and no absence or shortfall text
                            // was written above.
                            absenceInfo = Resources.Localization.Resx.MissingMovements;
                        }
                        // resultado
                        result.Rows.Add(new object[] { idEmployee.ToString(), empNumber, empName, depName, dtTemp.ToString("yyyy-MM-dd HH:mm:ss"), 
                                                                    weekDayName, weekCalc, e1, s1, e2, s2, e3, s3, e4, s4, e5, s5, 
                                                                    expectedHours, estimatedHours, diff, lateTime, 
                            extraInfo, absenceInfo, hasError,
                                                                    HoursExpectedWork, HoursEfectiveWork, HoursLateTime, HoursExtra 
                        });
                    }
                    else if((!e1.Equals(string.Empty) && s1.Equals(string.Empty)) || (e1.Equals(string.Empty) && !s1.Equals(string.Empty)))
                    {
                        // Otherwise pairs one to three are tested in order. The first pair with
                        // exactly one of entry and exit filled adds the row with MissingMovements
                        // while hasError stays false. Example: entry, entry, exit leaves s1 empty
                        // and is caught here. Days passing every test add no row.
                        absenceInfo = Resources.Localization.Resx.MissingMovements;
                        result.Rows.Add(new object[] {idEmployee.ToString(), empNumber, empName, depName, dtTemp.ToString("yyyy-MM-dd HH:mm:ss"),
                                                                    weekDayName, weekCalc, e1, s1, e2, s2, e3, s3, e4, s4, e5, s5,
                                                                    expectedHours, estimatedHours, diff, lateTime,
                            extraInfo, absenceInfo, hasError,
                                                                    HoursExpectedWork, HoursEfectiveWork, HoursLateTime, HoursExtra
                        });
                    }
                    else if ((!e2.Equals(string.Empty) && s2.Equals(string.Empty)) || (e2.Equals(string.Empty) && !s2.Equals(string.Empty)))
                    {
                        absenceInfo = Resources.Localization.Resx.MissingMovements;
                        result.Rows.Add(new object[] {idEmployee.ToString(), empNumber, empName, depName, dtTemp.ToString("yyyy-MM-dd HH:mm:ss"),
                                                                    weekDayName, weekCalc, e1, s1, e2, s2, e3, s3, e4, s4, e5, s5,
                                                                    expectedHours, estimatedHours, diff, lateTime,
                            extraInfo, absenceInfo, hasError,
                                                                    HoursExpectedWork, HoursEfectiveWork, HoursLateTime, HoursExtra
                        });
                    }
                    else if ((!e3.Equals(string.Empty) && s3.Equals(string.Empty)) || (e3.Equals(string.Empty) && !s3.Equals(string.Empty)))
                    {
                        absenceInfo = Resources.Localization.Resx.MissingMovements;
                        result.Rows.Add(new object[] {idEmployee.ToString(), empNumber, empName, depName, dtTemp.ToString("yyyy-MM-dd HH:mm:ss"),
                                                                    weekDayName, weekCalc, e1, s1, e2, s2, e3, s3, e4, s4, e5, s5,
                                                                    expectedHours, estimatedHours, diff, lateTime,
                            extraInfo, absenceInfo, hasError,
                                                                    HoursExpectedWork, HoursEfectiveWork, HoursLateTime, HoursExtra
                        });
                    }
                }

                // One selectedEmployees row per employee with any source rows, using the identity
                // values of the last row read.
                if (dt.Rows.Count > 0)
                {
                    selectedEmployees.Rows.Add(new object[] { idEmployee, empNumber, empName, depName });
                }
            }

            // Fills blank rows from the cursor up to, but not including, the end date's value.
            if (TimeTrackLogic.Logic.Parameters.AllDaysInReports)
            {
                while (date < ASPxDateEdit2.Date)
                {
                    // resultado
                    result.Rows.Add(new object[] { idEmployee.ToString(), empNumber, empName, depName, date.ToString("yyyy-MM-dd HH:mm:ss"), Utils.GetWeekDayName(date),
                                    GetWeekCalc(date), "", "", "", "", "", "", "", "", "", "", /*Entradas e Saidas */
                                    "00:00", "00:00", "00:00", "00:00", "", "", /*Previstas, Efetuadas, Falta, Extra, e diferenca*/
                                    "false", 0, 0,0,0    /*hasErrors HoursExpectedWork HoursEfectiveWork HoursLateTime HoursExtra*/ });

                    date = date.AddDays(1);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Hides the viewer and shows an info alert when result is null or empty. Otherwise it builds
    /// the report from selectedEmployees, result, the range and the localized title, then opens it
    /// in the viewer. It reads whatever GenerateData last left in the tables.
    /// </summary>
    private void GenerateReport()
    {
        if (result == null || result.Rows.Count == 0)
        {
            ASPxWebDocumentViewer1.Visible = false;
            ShowAlertBox(Resources.Localization.Resx.ThereArentDataToGenerateTheReport, "Info", "");
        }
        else
        {
            // The report is created with the current logic object and filled through addData
            // before it is opened.
            EmplDayResumeMovsXtraReport report = new EmplDayResumeMovsXtraReport(TimeTrackLogic.Logic);

            report.addData(this.selectedEmployees, this.result, ASPxDateEdit1.Date, ASPxDateEdit2.Date, 
                Resources.Localization.Resx.ReportFaultsAndExceptions, this.TimeTrackLogic.BrandConfig);

            ASPxWebDocumentViewer1.Visible = true;

            ASPxWebDocumentViewer1.OpenReport(report);
            // The opened report is also kept in session under EmployeeDayResumeFaults.
            this.Session["EmployeeDayResumeFaults"] = report;
        }
        return;
    }

    /// <summary>
    /// Audits the request and validates the range. It then runs GenerateData and GenerateReport,
    /// either for the single employee or for the employees chosen in the tree. Exceptions from
    /// either step, including those GenerateData rethrows, are logged here and not shown to the
    /// user.
    /// </summary>
    protected void ButtonGenerateReport_Click(object sender, EventArgs e)
    {
        string auxIdEmployees = "";
        // Employee numbers of selected nodes whose key matches a row in loggedEmployeeEmployees,
        // joined by ", " for the audit text; other keys are skipped.
        foreach (TreeListNode node in TreeDeps.GetSelectedNodes())
        {
            DataRow[] rep = loggedEmployeeEmployees.Select(string.Format("idEmployees = '{0}'", node.Key));
            if (rep.Length > 0)
            {
                if (auxIdEmployees != "")
                {
                    auxIdEmployees += ", ";
                }
                auxIdEmployees += System.Convert.ToInt32(rep[0]["number"]).ToString();
            }
        }

        // Each language's ConsultReport format receives the title, the number list and the raw
        // date texts.
        string logPT = string.Format(Shared.Rm_GetString("ConsultReport", "PT"), Shared.Rm_GetString("ReportFaultsAndExceptions", "PT"), auxIdEmployees, ASPxDateEdit1.Text, ASPxDateEdit2.Text);
        string logEN = string.Format(Shared.Rm_GetString("ConsultReport", "EN"), Shared.Rm_GetString("ReportFaultsAndExceptions", "EN"), auxIdEmployees, ASPxDateEdit1.Text, ASPxDateEdit2.Text);
        string logFR = string.Format(Shared.Rm_GetString("ConsultReport", "FR"), Shared.Rm_GetString("ReportFaultsAndExceptions", "FR"), auxIdEmployees, ASPxDateEdit1.Text, ASPxDateEdit2.Text);
        string logES = string.Format(Shared.Rm_GetString("ConsultReport", "ES"), Shared.Rm_GetString("ReportFaultsAndExceptions", "ES"), auxIdEmployees, ASPxDateEdit1.Text, ASPxDateEdit2.Text);

        // Written before the date check, so a request with an inverted range is still audited.
        TimeTrackLogic.Logic.Core.addSystemAudit(
            "4a6e396f-1d89-4f5d-b315-097aa408b859", // idSpecialPage Reports page 
            logPT, logEN, logFR, logES,
            loggedIdUser, "Portal");


        
        // A start after the end stops here with an error alert and no data work.
        if (ASPxDateEdit1.Date > ASPxDateEdit2.Date)
        {
            ShowAlertBox(Resources.Localization.Resx.TheStartDateMayNotExceedTheEndDate, "Error", "");
        }
        else
        {
            // Column names match what GenerateData reads; ids are taken from idEmployees.
            DataTable tempDt = new DataTable();
            tempDt.Columns.Add("idEmployees", typeof(string));
            tempDt.Columns.Add("number", typeof(int));
            tempDt.Columns.Add("name", typeof(string));
            tempDt.Columns.Add("department", typeof(string));

            try
            {
                // Single-employee mode ignores the tree selection.
                if (OnlyIsData)
                {
                    GenerateData();

                    GenerateReport();
                }
                else
                {
                    // Only keys with a matching row in loggedEmployeeEmployees are added, with
                    // number, name and department taken from that row.
                    foreach (TreeListNode node in TreeDeps.GetSelectedNodes())
                    {
                        DataRow[] rep = loggedEmployeeEmployees.Select(string.Format("idEmployees = '{0}'", node.Key));
                        if (rep.Length > 0)
                        {
                            tempDt.Rows.Add(new object[] {
                                node.Key,
                                System.Convert.ToInt32(rep[0]["number"]),
                                rep[0]["name"].ToString(),
                                rep[0]["department"].ToString()
                            });
                        }
                    }

                    // No matching selection gives a warning and no report.
                    if (tempDt.Rows.Count == 0)
                    {
                        ShowAlertBox(Resources.Localization.Resx.YouMustSelectAtLeastOneEmployee, "Warning", "");
                    }
                    else
                    {
                        // employeesReport holds the selection only for this run and is cleared
                        // once the report is built.
                        employeesReport = tempDt;

                        GenerateData();

                        GenerateReport();

                        tempDt = null;
                        employeesReport = null;
                    }
                }
            }
            catch (Exception exc)
            {
                // Logged with an empty message; the page shows no alert for the failure.
                time.track.utils.Shared.Log.Error("", exc);
            }
        }        
    }

    /// <summary>
    /// Clears the Report of the ReportViewer that raised Unload.
    /// </summary>
    protected void ReportViewer1_Unload(object sender, EventArgs e)
    {
        ((ReportViewer)sender).Report = null;
    }

    /// <summary>
    /// Hides the inherited Master with a MasterPage-typed property that casts base.Master. A master
    /// page of another type makes the cast throw.
    /// </summary>
    public new MasterPage Master
    {
        get { return (MasterPage)base.Master; }
    }
}
