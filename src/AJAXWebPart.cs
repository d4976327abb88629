using System;
using System.ComponentModel;
using System.Data;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using SharePoint = Microsoft.SharePoint.WebControls;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace AJAXWebPart
{
    /// <summary>
    /// Provides the chosen site's Url as a single data row to connected web parts.
    /// </summary>
    public sealed class AJAXWebPart : System.Web.UI.WebControls.WebParts.WebPart, IWebPartRow
    {

        #region Fields
        SPTreeView sptv;
        private DataTable _table;
        #endregion
        #region Constructor
        public AJAXWebPart()
        {
            _table = new DataTable();
            DataColumn c = new DataColumn();
            c.DataType = typeof(String);
            c.ColumnName = "Url";
            _table.Columns.Add(c);
            // One row with an empty Url is added up front, so Schema's DefaultView[0] and
            // GetRowData have a row before any node is selected.
            DataRow row = _table.NewRow(); row["Url"] = String.Empty;
            _table.Rows.Add(row);

        }
        #endregion

        #region Output
        /// <summary>
        /// Create Server Controls for the webpart
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            UpdatePanel up = new UpdatePanel();
            ScriptManager sm = new ScriptManager();

            sm.ID = "scriptManager";
            sm.AsyncPostBackTimeout = 180;

            up.ID = "UpdatePanel1";
            up.ChildrenAsTriggers = true;
            // With Conditional mode and ChildrenAsTriggers, only events from the tree refresh this
            // panel.
            up.UpdateMode = UpdatePanelUpdateMode.Conditional;

            sptv = new SPTreeView();

            // Loads the root nodes before the handlers are attached, so building the tree raises
            // no selection or expand events.
            GetSiteCollection();

            sptv.SelectedNodeChanged += new EventHandler(sptv_SelectedNodeChanged);
            sptv.TreeNodeExpanded += new TreeNodeEventHandler(sptv_TreeNodeExpanded);

            up.ContentTemplateContainer.Controls.Add(sptv);
            this.Controls.Add(sm);
            EnsureUpdatePanelFixups();
            this.Controls.Add(up);

        }
        /// <summary>
        /// Handle node expansions on click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void sptv_TreeNodeExpanded(object sender, TreeNodeEventArgs e)
        {
            TreeNode nodeExpanded = e.Node;

            // Node text holds the site address. It is set from web.Url when each node is created.
            string URL = e.Node.Text;
            // Clears the placeholder node, or earlier results on a repeat expand, so children
            // never appear twice.
            nodeExpanded.ChildNodes.Clear();
            CreateTreeOnExpandNode(URL, nodeExpanded);
        }
        /// <summary>
        /// Handle node selections.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sptv_SelectedNodeChanged(object sender, EventArgs e)
        {
            // Builds a fresh one-row table with the same single "Url" column. Connected consumers
            // always see exactly one row holding the selected node's address.
            _table = new DataTable();
            DataColumn c = new DataColumn();
            c.DataType = typeof(String);
            c.ColumnName = "Url";
            _table.Columns.Add(c);
            DataRow row = _table.NewRow(); row["Url"] = sptv.SelectedNode.Text;
            _table.Rows.Add(row);
        }
        /// <summary>
        /// This function is to create a new tree on node expand request
        /// </summary>
        /// <param name="URL">sites/downlevel page/subsite url.</param>
        /// <param name="nodeExpanded">Treenode reference.</param>
        public void CreateTreeOnExpandNode(string URL, TreeNode nodeExpanded)
        {
            SPSite site = new SPSite(URL);
            SPWeb web = null;
            // The node text is a full address. It equals site.Url only for the root web of the
            // collection.
            if (site.Url == URL)
            {
                web = site.OpenWeb();
            }
            else
            {
                URL = URL.Replace(site.Url + "/", "");
                web = site.OpenWeb(URL);
            }
            foreach (SPWeb web1 in web.Webs)
            {
                TreeNode t = new TreeNode(web1.Url);
                // childnode added on expand request
                GetChild(web1, t);
                nodeExpanded.ChildNodes.Add(t);
                web1.Dispose();
            }
            web.Dispose();
            site.Dispose();
        }
        /// <summary>
        /// This function is to implement Recursion to get subsites if any.
        /// </summary>
        /// <param name="web1">Parent site object.</param>
        /// <param name="refnode">Reference of Parent node to which child nodes need to be added.</param>
        private void GetChild(SPWeb web1, TreeNode refnode)
        {
            // Loop recursively to get subsites
            foreach (SPWeb web in web1.Webs)
            {
                TreeNode t = new TreeNode(web.Url);
                refnode.ChildNodes.Add(t);
                GetChild(web, t);
                web.Dispose();
            }
        }
        /// <summary>
        /// This function is to create the tree of site collections
        /// </summary>
        public void GetSiteCollection()
        {
            SPWebApplication webapp = SPControl.GetContextWebApplication(this.Context);
            SPSiteCollection sites = webapp.Sites;
            sptv.RootNodeStyle.ImageUrl = "/_layouts/1033/IMAGES/USM.gif";
            // Lazy Load for initial loading optimizing Performance

            foreach (SPSite site in sites)
            {
                SPWeb web = site.OpenWeb();
                TreeNode t = new TreeNode(web.Url);

                // Add One Dummy Node just to create expnder node
                if (web.Webs.Count > 0)
                {
                    // The empty child exists only so the tree draws an expander.
                    // sptv_TreeNodeExpanded clears it before the real subsites load.
                    TreeNode dummyNode = new TreeNode();
                    t.ChildNodes.Add(dummyNode);
                }

                sptv.Nodes.Add(t);
                web.Dispose();
                site.Dispose();
            }
        }
        /// <summary>
        /// Supporting script for the WebPart
        /// </summary>
        private void EnsureUpdatePanelFixups()
        {
            if (Page.Form != null)
            {
                String onsubmitAttribute = Page.Form.Attributes["onsubmit"];
                // The onsubmit value is rewritten only when it matches this exact string, so the
                // handler no longer returns a value that could cancel a partial postback. Any
                // other value is left untouched.
                if (onsubmitAttribute == "return _spFormOnSubmitWrapper();")
                {
                    Page.Form.Attributes["onsubmit"] = "_spFormOnSubmitWrapper();";
                }
            }


            // Registered as a startup script, so it runs after the page loads. It keeps the
            // current form action and stops the SharePoint submit wrapper from acting on
            // asynchronous postbacks.
            string script = @"_spOriginalFormAction = document.forms[0].action; _spSuppressFormOnSubmitWrapper=true;";
            ScriptManager.RegisterStartupScript(this, typeof(AJAXWebPart), "UpdatePanelFixup", script, true);
        }
        #endregion
        #region IWebPartRow Members
        /// <summary>
        /// Connection Interface- Only expose a "Row" and remain generic for connection itnerfaces
        /// </summary>
        /// <returns>The webpart object</returns>
        [ConnectionProvider("Row")]
        public IWebPartRow GetConnectionInterface()
        {
            return this;
        }
        /// <summary>
        /// Schema property - 
        /// </summary>
        public PropertyDescriptorCollection Schema
        {
            // Reads the column layout from the first row view. This depends on _table never being
            // empty, as the constructor and the selection handler both guarantee.
            get { return TypeDescriptor.GetProperties(_table.DefaultView[0]); }
        }
        /// <summary>
        /// Method of this WebPart to return all row data.
        /// </summary>
        /// <param name="callback">Delegate method to identify connected method and parameters.</param>
        public void GetRowData(RowCallback callback)
        {
            callback(_table.DefaultView[0]);
        }
        #endregion
    }
}
