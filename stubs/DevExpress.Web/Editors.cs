// Stand-in for the DevExpress ASP.NET editors (DevExpress.Web; not served by any registry):
// System.Web's own controls rendering plain HTML, with the members the pages use.
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    public class ASPxLabel : Label
    {
    }

    public class ASPxCheckBox : CheckBox
    {
    }

    public class ASPxButton : Button
    {
    }

    /// <summary>
    /// A date box (text yyyy-MM-dd); Date is the day written (DateTime.MinValue when none).
    /// </summary>
    public class ASPxDateEdit : TextBox
    {
        public DateTime Date
        {
            get
            {
                DateTime date;
                return DateTime.TryParseExact(Text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
            }
            set { Text = value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>
    /// A box whose drop-down holds the controls of DropDownWindowTemplate (found with FindControl); Text is the box's text.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxDropDownEdit : WebControl, INamingContainer
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(ASPxDropDownEdit))]
        public ITemplate DropDownWindowTemplate { get; set; }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? ""; }
            set { ViewState["Text"] = value; }
        }

        public ASPxDropDownEdit() : base("details")
        {
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (DropDownWindowTemplate != null)
                DropDownWindowTemplate.InstantiateIn(this);
        }

        public override Control FindControl(string id)
        {
            EnsureChildControls();
            return base.FindControl(id);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute("open", "open");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.RenderBeginTag("summary");
            writer.WriteEncodedText(Text);
            writer.RenderEndTag();
            base.RenderContents(writer);
        }
    }
}
