// Stand-in for DevExpress ASPxTreeList (DevExpress.Web.ASPxTreeList; not served by any registry): the bound rows as a tree of
// check boxes in plain HTML (nested lists). A row is a node: KeyFieldName gives its key, ParentFieldName its parent's key;
// the node's text is its other columns. The nodes checked in the posted form are the selected ones.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxTreeList
{
    public class TreeListNode
    {
        public TreeListNode(string key, string parentKey, string text)
        {
            Key = key;
            ParentKey = parentKey;
            Text = text;
        }

        public string Key { get; private set; }

        internal string ParentKey { get; private set; }

        internal string Text { get; private set; }
    }

    public class ASPxTreeList : WebControl
    {
        private List<TreeListNode> nodes = new List<TreeListNode>();

        public object DataSource { get; set; }

        public string KeyFieldName { get; set; }

        public string ParentFieldName { get; set; }

        private bool Expanded
        {
            get { return ViewState["Expanded"] is bool && (bool)ViewState["Expanded"]; }
            set { ViewState["Expanded"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            nodes = new List<TreeListNode>();
            DataView view = DataSource as DataView;
            DataTable dt = view != null ? view.ToTable() : DataSource as DataTable;
            if (dt == null)
                return;

            foreach (DataRow row in dt.Rows)
            {
                string text = string.Join(" ", dt.Columns.Cast<DataColumn>()
                    .Where(column => column.ColumnName != KeyFieldName && column.ColumnName != ParentFieldName)
                    .Select(column => row[column].ToString()).Where(value => value != ""));
                nodes.Add(new TreeListNode(row[KeyFieldName].ToString(), row[ParentFieldName].ToString(), text));
            }
        }

        public void ExpandAll()
        {
            // In this stub ExpandAll only sets a flag that renders every parent open; the
            // DevExpress tree list expands each node itself.
            Expanded = true;
        }

        private HashSet<string> PostedKeys()
        {
            string[] keys = Page != null && Page.IsPostBack ? Page.Request.Form.GetValues(UniqueID) : null;
            return new HashSet<string>(keys ?? new string[0]);
        }

        /// <summary>
        /// The nodes checked in the posted form (in the order they were bound; nodes of keys not bound on this request follow).
        /// </summary>
        public List<TreeListNode> GetSelectedNodes()
        {
            HashSet<string> keys = PostedKeys();
            List<TreeListNode> selected = nodes.Where(node => keys.Contains(node.Key)).ToList();
            // In this stub a checked key that matches no bound node comes back as a node with the
            // key as its text and no parent. DevExpress returns only nodes that are in the tree.
            foreach (string key in keys.Where(key => !nodes.Any(node => node.Key == key)))
                selected.Add(new TreeListNode(key, "", key));
            return selected;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderLevel(writer, nodes.Where(node => !nodes.Any(parent => parent.Key == node.ParentKey)).ToList(), PostedKeys());
        }

        private void RenderLevel(HtmlTextWriter writer, List<TreeListNode> level, HashSet<string> checkedKeys)
        {
            if (level.Count == 0)
                return;

            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (TreeListNode node in level)
            {
                List<TreeListNode> children = nodes.Where(child => child.ParentKey == node.Key && child != node).ToList();
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (children.Count > 0)
                {
                    if (Expanded)
                        writer.AddAttribute("open", "open");
                    writer.RenderBeginTag("details");
                    writer.RenderBeginTag("summary");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
                writer.AddAttribute(HtmlTextWriterAttribute.Value, node.Key);
                if (checkedKeys.Contains(node.Key))
                    writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                if (!Enabled)
                    writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                writer.WriteEncodedText(" " + node.Text);
                writer.RenderEndTag();
                if (children.Count > 0)
                {
                    writer.RenderEndTag();
                    RenderLevel(writer, children, checkedKeys);
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}
