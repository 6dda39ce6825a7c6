using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.UI;

/// <summary>
/// Base of the portal's pages: the signed-in user's session (put in place by the sign-in), the tables a page keeps
/// across its postbacks, and the alert box.
/// </summary>
public class BasePage : Page
{
    private readonly List<string> alerts = new List<string>();
    private DataTable employeesOfUser;

    protected DataTable result;
    protected DataTable selectedEmployees;
    protected DataTable employeesReport;

    #region Signed-in user

    public TimeTrackLogic TimeTrackLogic
    {
        get { return Session["TimeTrackLogic"] as TimeTrackLogic; }
    }

    public string loggedIdUser
    {
        get { return Session["loggedIdUser"] as string; }
    }

    public string loggedUsername
    {
        get { return Session["loggedUsername"] as string; }
    }

    /// <summary>
    /// The employee of the signed-in user.
    /// </summary>
    public string loggedIdEmployees
    {
        get { return Session["loggedIdEmployees"] as string; }
    }

    /// <summary>
    /// The user's role only sees his own data.
    /// </summary>
    public bool OnlyIsData
    {
        get { return Session["OnlyIsData"] is bool && (bool)Session["OnlyIsData"]; }
    }

    /// <summary>
    /// The functions (pages and actions) the user's role is given.
    /// </summary>
    public List<string> UserFunctions
    {
        get { return Session["UserFunctions"] as List<string> ?? new List<string>(); }
    }

    public string AccountID
    {
        get { return TimeTrackLogic == null ? "" : TimeTrackLogic.Logic.DbMethods.AccountID; }
    }

    /// <summary>
    /// The application on whose behalf the imports write (setting ExternalAppId; the signed-in user when not set).
    /// </summary>
    public string externalAppId
    {
        get { return ConfigurationManager.AppSettings["ExternalAppId"] ?? loggedIdUser; }
    }

    public string HomeUrl
    {
        get { return ResolveUrl("~/Login.aspx"); }
    }

    /// <summary>
    /// The employees the user sees: idEmployees, number, name, department, idDepartment.
    /// </summary>
    public DataTable loggedEmployeeEmployees
    {
        get
        {
            if (employeesOfUser == null && TimeTrackLogic != null)
                employeesOfUser = TimeTrackLogic.Logic.DbMethods.getUserEmployees(loggedIdUser) ?? new DataTable();
            return employeesOfUser;
        }
    }

    /// <summary>
    /// The tree of the user's departments and their employees: id, idParent ("" for a department), name.
    /// </summary>
    public DataTable dtDepartmentsEmployeesTree
    {
        get
        {
            DataTable tree = new DataTable();
            tree.Columns.Add("id", typeof(string));
            tree.Columns.Add("idParent", typeof(string));
            tree.Columns.Add("name", typeof(string));

            DataTable departments = TimeTrackLogic.Logic.DbMethods.getAllDepartments(loggedIdUser);
            if (departments != null)
            {
                foreach (DataRow row in departments.Rows)
                    tree.Rows.Add(row["idDepartment"].ToString(), "", row["name"].ToString());
            }
            foreach (DataRow row in loggedEmployeeEmployees.Rows)
                tree.Rows.Add(row["idEmployees"].ToString(), row["idDepartment"].ToString(), row["number"] + " - " + row["name"]);

            return tree;
        }
    }

    #endregion

    #region Kept across postbacks

    public string tempPath
    {
        get { return Session["tempPath"] as string; }
        set { Session["tempPath"] = value; }
    }

    public DataTable dtExcel9
    {
        get { return Session["dtExcel9"] as DataTable; }
        set { Session["dtExcel9"] = value; }
    }

    public DataTable dtExcel10
    {
        get { return Session["dtExcel10"] as DataTable; }
        set { Session["dtExcel10"] = value; }
    }

    public DataTable dtExcel11
    {
        get { return Session["dtExcel11"] as DataTable; }
        set { Session["dtExcel11"] = value; }
    }

    public DataTable dtExcel12
    {
        get { return Session["dtExcel12"] as DataTable; }
        set { Session["dtExcel12"] = value; }
    }

    public DataTable dtExcel13
    {
        get { return Session["dtExcel13"] as DataTable; }
        set { Session["dtExcel13"] = value; }
    }

    public DataTable dtExcel14
    {
        get { return Session["dtExcel14"] as DataTable; }
        set { Session["dtExcel14"] = value; }
    }

    public DataTable dtExcel15
    {
        get { return Session["dtExcel15"] as DataTable; }
        set { Session["dtExcel15"] = value; }
    }

    public DataTable _finalresult24
    {
        get { return Session["_finalresult24"] as DataTable; }
        set { Session["_finalresult24"] = value; }
    }

    public DataTable _finalresult25
    {
        get { return Session["_finalresult25"] as DataTable; }
        set { Session["_finalresult25"] = value; }
    }

    #endregion

    /// <summary>
    /// Sends the user to the sign-in, with the message and the page to come back to.
    /// </summary>
    public void RedirectToLoginN(string message, string returnUrl)
    {
        Response.Redirect(ResolveUrl("~/Login.aspx") + "?msg=" + HttpUtility.UrlEncode(message) + "&ReturnUrl=" + HttpUtility.UrlEncode(returnUrl), true);
    }

    /// <summary>
    /// Shows message in an alert box of its kind (Success, Error, Info, Warning). With redirectUrl the request ends there:
    /// the browser is shown the alert and then goes to redirectUrl.
    /// </summary>
    public void ShowAlertBox(string message, string kind, string redirectUrl)
    {
        string html = string.Format("<div class=\"alert alert-{0}\" role=\"alert\">{1}</div>", HttpUtility.HtmlAttributeEncode(kind.ToLower()), HttpUtility.HtmlEncode(message));
        if (!string.IsNullOrEmpty(redirectUrl))
        {
            Response.Clear();
            Response.Write(string.Format("<!DOCTYPE html><html><head><title>{0}</title></head><body>{1}<p><a href=\"{2}\">{2}</a></p>" +
                "<script>setTimeout(function () {{ window.location.href = {3}; }}, 3000);</script></body></html>",
                HttpUtility.HtmlEncode(Title), html, HttpUtility.HtmlAttributeEncode(redirectUrl), HttpUtility.JavaScriptStringEncode(redirectUrl, true)));
            Response.End();
        }

        alerts.Add(html);
        // a partial postback only updates its panels: the alert goes as a script
        ScriptManager scriptManager = ScriptManager.GetCurrent(this);
        if (scriptManager != null && scriptManager.IsInAsyncPostBack)
            ScriptManager.RegisterStartupScript(this, GetType(), "alert" + alerts.Count, "alert(" + HttpUtility.JavaScriptStringEncode(message, true) + ");", true);
    }

    /// <summary>
    /// Sets the culture of the texts to the language the user chose at the sign-in.
    /// </summary>
    public void setLanguageFromSelect()
    {
        string language = Session["language"] as string;
        if (string.IsNullOrEmpty(language))
            return;

        CultureInfo culture = CultureInfo.GetCultureInfo(language);
        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
    }

    /// <summary>
    /// Logs the user's visit of the page.
    /// </summary>
    public void SaveLog(string idUser, string username, string accountId, string path)
    {
        time.track.utils.Shared.Log.Info(string.Format("Portal: user {0} ({1}) of account '{2}' opened {3}", username, idUser, accountId, path));
    }

    // The alerts go at the end of the form: controls added after the ones of the markup keep the page's view state in place.
    protected override void OnPreRenderComplete(EventArgs e)
    {
        base.OnPreRenderComplete(e);
        foreach (string alert in alerts)
            (Form ?? (Control)this).Controls.Add(new LiteralControl(alert));
    }
}
