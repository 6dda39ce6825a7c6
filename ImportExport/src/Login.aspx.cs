// Stand-in for the portal's sign-in (a service that is not rebuilt here): the user is chosen from the Users table,
// without a password, and the session is put in place as the portal's sign-in does (the account's TimeTrackLogic,
// the user, his role's functions and the language); then it goes back to the page that asked, or lists the pages.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using time.track.logic;

namespace time.track_portal
{
    public partial class Login : Page
    {
        protected Label LabelMessage;
        protected DropDownList ddUsers;
        protected DropDownList ddLanguage;
        protected Button ButtonSignIn;
        protected Panel PanelPages;

        /// <summary>
        /// Read from the "timetrack" connection string entry each time it is used, so the user list
        /// and the signed-in account's logic both use that database.
        /// </summary>
        private static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["timetrack"].ConnectionString; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The msg value comes from RedirectToLoginN. It is HTML-encoded here because a Label
            // writes its Text into the page as is.
            LabelMessage.Text = HttpUtility.HtmlEncode(Shared.Rm_GetString(Request.QueryString["msg"] ?? "", ""));
            // This runs on every load, postbacks included, so the page list appears as soon as a
            // session holds a TimeTrackLogic.
            PanelPages.Visible = Session["TimeTrackLogic"] != null;
            if (!IsPostBack)
            {
                // The users are loaded only on the first request; on postbacks the dropdown keeps
                // its items through view state.
                DataTable users = new DataLayer.DataLayer(ConnectionString).getAllUsers();
                if (users != null)
                {
                    foreach (DataRow row in users.Rows)
                        ddUsers.Items.Add(new ListItem(row["username"] + " (" + row["name"] + ")", row["idUsers"].ToString()));
                }
            }
        }

        protected void ButtonSignIn_Click(object sender, EventArgs e)
        {
            Logic logic = new Logic(ConnectionString);
            // The posted value is looked up again in the Users table, with its quotes doubled for
            // the DataTable.Select filter. A value not in the table gives an empty array.
            DataRow[] user = logic.DbMethods.getAllUsers().Select(string.Format("idUsers = '{0}'", ddUsers.SelectedValue.Replace("'", "''")));
            if (user.Length == 0)
            {
                LabelMessage.Text = "Unknown user";
                return;
            }

            string idUser = user[0]["idUsers"].ToString();
            logic.Parameters.UserAutentication = new UserAutentication { IdUser = idUser, IdEmployee = user[0]["idEmployees"].ToString() };
            logic.Parameters.AllAuxTab.Departments = logic.DbMethods.getAllDepartments(idUser);
            logic.Parameters.LoadListDepartments();

            List<string> functions = new List<string>();
            foreach (DataRow row in logic.DbMethods.getRoleFunctions(user[0]["idRoles"].ToString()).Rows)
                functions.Add(row["idFunctions"].ToString());

            string portalUrl = Request.Url.GetLeftPart(UriPartial.Authority) + Request.ApplicationPath.TrimEnd('/') + "/";
            Session["TimeTrackLogic"] = new TimeTrackLogic(logic, portalUrl, Convert.ToBoolean(ConfigurationManager.AppSettings["BrandConfig"] ?? "false"));
            Session["loggedIdUser"] = idUser;
            Session["loggedUsername"] = user[0]["username"].ToString();
            Session["loggedIdEmployees"] = user[0]["idEmployees"].ToString();
            Session["OnlyIsData"] = Convert.ToInt32(user[0]["onlyIsData"]) == 1;
            Session["UserFunctions"] = functions;
            Session["language"] = ddLanguage.SelectedValue;

            string returnUrl = Request.QueryString["ReturnUrl"];
            // Only local paths with a single leading slash are followed. "//host/x" would point to
            // another host, and full URLs are refused, so in those cases the page list is shown
            // instead.
            if (!string.IsNullOrEmpty(returnUrl) && returnUrl.StartsWith("/") && !returnUrl.StartsWith("//"))
                Response.Redirect(returnUrl);
            else
                PanelPages.Visible = true;
        }
    }
}
