// Stand-in for DevExpress ASPxGridView (DevExpress.Web; not served by any registry): renders the bound rows as a plain HTML table,
// with the columns declared in Columns or, when none are, every column of the data. No paging: every row is shown.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    public class GridViewColumn
    {
        public string Name { get; set; }

        public string Caption { get; set; }
    }

    public class GridViewDataTextColumn : GridViewColumn
    {
        public string FieldName { get; set; }
    }

    public class GridViewColumnCollection : List<GridViewColumn>
    {
    }

    public class GridViewTextProperties
    {
        public string Text { get; set; }
    }

    public class GridViewPagerSummaryProperties : GridViewTextProperties
    {
        public string AllPagesText { get; set; }
    }

    public class ASPxGridViewPagerSettings
    {
        public GridViewPagerSummaryProperties Summary { get; } = new GridViewPagerSummaryProperties { Text = "Page {0} of {1} ({2} items)" };

        public GridViewTextProperties AllButton { get; } = new GridViewTextProperties();

        public GridViewTextProperties NextPageButton { get; } = new GridViewTextProperties();

        public GridViewTextProperties PrevPageButton { get; } = new GridViewTextProperties();
    }

    public class ASPxGridViewTextSettings
    {
        public string GroupPanel { get; set; }

        public string EmptyDataRow { get; set; } = "No data to display";
    }

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : WebControl
    {
        private readonly GridViewColumnCollection columns = new GridViewColumnCollection();
        private DataTable boundData;

        public object DataSource { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns
        {
            get { return columns; }
        }

        public ASPxGridViewPagerSettings SettingsPager { get; } = new ASPxGridViewPagerSettings();

        public ASPxGridViewTextSettings SettingsText { get; } = new ASPxGridViewTextSettings();

        public GridViewTextProperties SettingsLoadingPanel { get; } = new GridViewTextProperties();

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Table; }
        }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            DataView view = DataSource as DataView;
            // Only a DataTable or DataView is read; any other DataSource shows no rows in this
            // stub, whereas the DevExpress grid binds other list sources too.
            boundData = view != null ? view.ToTable() : DataSource as DataTable;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            List<KeyValuePair<string, string>> shown = new List<KeyValuePair<string, string>>();
            foreach (GridViewColumn column in columns)
            {
                GridViewDataTextColumn dataColumn = column as GridViewDataTextColumn;
                string field = dataColumn != null && !string.IsNullOrEmpty(dataColumn.FieldName) ? dataColumn.FieldName : column.Name;
                shown.Add(new KeyValuePair<string, string>(field, string.IsNullOrEmpty(column.Caption) ? field : column.Caption));
            }
            if (shown.Count == 0 && boundData != null)
            {
                foreach (DataColumn column in boundData.Columns)
                    shown.Add(new KeyValuePair<string, string>(column.ColumnName, column.ColumnName));
            }

            int rows = boundData == null ? 0 : boundData.Rows.Count;
            if (!string.IsNullOrEmpty(SettingsPager.Summary.Text))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Caption);
                try
                {
                    // This stub does not page, so the summary always reads page 1 of 1 with every
                    // row shown. The DevExpress grid splits the rows into pages.
                    writer.WriteEncodedText(string.Format(CultureInfo.CurrentCulture, SettingsPager.Summary.Text, 1, 1, rows));
                }
                catch (FormatException)
                {
                    writer.WriteEncodedText(SettingsPager.Summary.Text);
                }
                writer.RenderEndTag();
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            foreach (KeyValuePair<string, string> column in shown)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText(column.Value);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();

            if (rows == 0)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.AddAttribute(HtmlTextWriterAttribute.Colspan, Math.Max(1, shown.Count).ToString(CultureInfo.InvariantCulture));
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.WriteEncodedText(SettingsText.EmptyDataRow ?? "");
                writer.RenderEndTag();
                writer.RenderEndTag();
                return;
            }

            foreach (DataRow row in boundData.Rows)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (KeyValuePair<string, string> column in shown)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    if (boundData.Columns.Contains(column.Key))
                        writer.WriteEncodedText(Convert.ToString(row[column.Key], CultureInfo.CurrentCulture));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
        }
    }
}
