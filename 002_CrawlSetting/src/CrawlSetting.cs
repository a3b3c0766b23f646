/*
 * Shows a SharePoint grid of crawl configurations read from the Config table, with a menu on each
 * row that edits a job, opens its log, or starts, stops or deletes it. The start, stop and delete
 * items link back to CrawlConfig.aspx with configid and crawlstate in the query string. On that
 * next request CreateChildControls first runs UpdateCrawlState to apply the change, then builds
 * the grid, whose Load event binds the current rows. One SqlConnection, built in the constructor,
 * serves both steps, and BindGrid sets it to null, so the update must come first.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.HtmlControls;

namespace CrawlSetting
{
    [DefaultProperty("Text"), ToolboxData("<{0}:WebPart1 runat=server></{0}:WebPart1>"), XmlRoot(Namespace = "CrawlSetting")]
    public class CrawlSetting : Microsoft.SharePoint.WebPartPages.WebPart
    {

        /// <summary>  
        /// 默认WebPart的Text属性值  
        /// </summary>  
        private const string defaultText = "";

        protected Microsoft.SharePoint.WebControls.MenuTemplate menuTemplate;
        protected SPGridView spgd;
        /// <summary>
        /// Opened and closed around each database step rather than held open; after BindGrid it is
        /// null for the rest of this instance.
        /// </summary>
        private SqlConnection Connection;

        [Category("Miscellaneous"), DefaultValue(""), Description("Text Property"), Browsable(true), WebPartStorage(Storage.Shared), FriendlyName("Text")]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        private string text = "";
        private SqlDataAdapter Adp = null;
        private DataSet dsDataSet = null;
        string connectionStr;
        /// <summary>
        /// Set to 1 and not changed in this class, so RenderWebPart draws both controls.
        /// </summary>
        private int _connectionCount = 1;
        public CrawlSetting()
        {
            string fileDir = Environment.SystemDirectory;
            // The connection string comes from Utility.GetParameterString, given the system
            // directory, an XPath selecting the server element whose type is dest, and the name
            // cnnstring.
            connectionStr = Utility.GetParameterString(fileDir, "//server[@type=\"dest\"]", "cnnstring");
            Connection = new SqlConnection(connectionStr);
            // No chrome, so the part shows no title bar or border around the grid.
            this.ChromeType = PartChromeType.None;
        }
        /// <summary>
        /// 更新当前Webpart状态
        /// </summary>
        protected void UpdateCrawlState()
        {
            string crawlstate = Page.Request.QueryString["crawlstate"];
            string configId = Page.Request.QueryString["configid"];
            string sql;
            // Only a user who may manage the site changes or deletes a job.
            if (configId == null || crawlstate == null || !SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ManageWeb))
            {
                return;
            }
            // Opened before the switch, so both the empty and the executing branches below must
            // close it.
            Connection.Open();
            // The placeholder text is replaced by the chosen statement before it is executed.
            SqlCommand Cmd = new SqlCommand("Command String", Connection);
            Cmd.Parameters.AddWithValue("@configId", configId);
            switch (crawlstate)
            {
                // Case 1 sends two statements in one command: it marks the config as crawling and
                // queues a CrawlTask row with Status 0 stamped with the current time as text.
                case "1":
                    sql = "update Config set StateID=1 , StateName = 'Crawling' where ID=@configId";
                    sql += "  insert into CrawlTask (ConfigID,Status,TaskTime) values(@configId,0,'" + Convert.ToString(System.DateTime.Now) + "')";
                    break;
                case "2":
                    // For example, crawlstate=2 and configid=7 set row 7 to StateID 2, "Stopping
                    // Crawl".
                    sql = "update Config set StateID=2 , StateName = 'Stopping Crawl' where ID=@configId";
                    break;
                case "3":
                    sql = "delete Config where ID=@configId";
                    break;
                default:
                    sql = "";
                    break;
            }
            // An unknown crawlstate leaves sql empty, so nothing runs and the connection is only
            // closed.
            if (sql == "")
            {
                Connection.Close();
            }
            else
            {
                Cmd.CommandText = sql;
                try
                {
                    Cmd.ExecuteNonQuery();
                }
                finally
                {
                    Connection.Close();
                }
            }
        }
        protected override void CreateChildControls()
        {

            // Runs before the grid is built so the bound rows already reflect a start, stop or
            // delete just requested.
            UpdateCrawlState();

            spgd = new SPGridView();

            // Binding happens on the grid's Load event, so the data is read after the state change
            // above.
            spgd.Load += new EventHandler(this.ConfigLoad);
            spgd.AllowPaging = false;
            spgd.HeaderStyle.Font.Bold = true;
            spgd.HeaderStyle.Wrap = false;
            spgd.RowStyle.HorizontalAlign = HorizontalAlign.Left;
            spgd.RowStyle.VerticalAlign = VerticalAlign.Middle;
            // Only the declared columns show, so the Config query must return ID, StateID,
            // ConfigName and StateName.
            spgd.AutoGenerateColumns = false;
            SPBoundField ID = new SPBoundField();
            ID.DataField = "ID";
            ID.Visible = false;
            spgd.Columns.Add(ID);
            SPBoundField StateID = new SPBoundField();
            StateID.DataField = "StateID";
            StateID.Visible = false;
            spgd.Columns.Add(StateID);
            SPMenuField ConfigName = new SPMenuField();
            ConfigName.MenuTemplateId = "CrawlListMenu";
            ConfigName.TextFields = "ConfigName";
            ConfigName.HeaderText = "Name";
            ConfigName.NavigateUrlFields = "ID";
            ConfigName.NavigateUrlFormat = "CrawlConfigEdit.aspx?configid={0}&titleid=3";
            // Each row's ID fills the %CONFIGID% token in the menu item URLs below.
            ConfigName.TokenNameAndValueFields = "CONFIGID=ID";
            ConfigName.ItemStyle.Width = 360;
            ConfigName.ItemStyle.Height = 30;
            ConfigName.ItemStyle.VerticalAlign = VerticalAlign.Middle;
            ConfigName.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            menuTemplate = new Microsoft.SharePoint.WebControls.MenuTemplate();
            menuTemplate.ID = "CrawlListMenu";
            MenuItemTemplate EditMenuItem = new MenuItemTemplate("Edit");
            // titleid 3 makes CrawlTextTitle show "Edit Content Source"; titleid 4 below shows
            // "Crawled Log".
            EditMenuItem.ClientOnClickNavigateUrl = "CrawlConfigEdit.aspx?configid=%CONFIGID%&titleid=3";
            menuTemplate.Controls.Add(EditMenuItem);
            MenuItemTemplate LogMenuItem = new MenuItemTemplate("Crawled Log");
            LogMenuItem.ClientOnClickNavigateUrl = "CrawledLog.aspx?configid=%CONFIGID%&titleid=4";
            menuTemplate.Controls.Add(LogMenuItem);
            MenuItemTemplate StartMenuItem = new MenuItemTemplate("Start Crawl");
            StartMenuItem.ClientOnClickNavigateUrl = "CrawlConfig.aspx?configid=%CONFIGID%&crawlstate=1";
            menuTemplate.Controls.Add(StartMenuItem);
            MenuItemTemplate StopMenuItem = new MenuItemTemplate("Stop Crawl");
            StopMenuItem.ClientOnClickNavigateUrl = "CrawlConfig.aspx?configid=%CONFIGID%&crawlstate=2";
            menuTemplate.Controls.Add(StopMenuItem);
            MenuItemTemplate DeleteMenuItem = new MenuItemTemplate("Delete");
            DeleteMenuItem.ClientOnClickNavigateUrl = "CrawlConfig.aspx?configid=%CONFIGID%&crawlstate=3";
            menuTemplate.Controls.Add(DeleteMenuItem);
            // Added to the part's controls so the menu field's MenuTemplateId "CrawlListMenu" can
            // find it.
            this.Controls.Add(menuTemplate);
            spgd.Columns.Add(ConfigName);
            SPBoundField StateName = new SPBoundField();
            StateName.DataField = "StateName";
            StateName.HeaderText = "Status";
            StateName.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            StateName.ItemStyle.VerticalAlign = VerticalAlign.Middle;
            spgd.Columns.Add(StateName);
            this.Controls.Add(spgd);
        }

        public void ConfigLoad(object sender, EventArgs e)
        {
            BindGrid();
        }
        private void BindGrid()
        {
            string strSQL;
            try
            {
                Connection.Open();
                strSQL = "select * from Config";
                // The adapter fills a table named "Configs", which the DataView below reads by
                // that name.
                Adp = new SqlDataAdapter(strSQL, Connection);
                dsDataSet = new DataSet();
                Adp.Fill(dsDataSet, "Configs");
            }
            finally
            {
                Connection.Close();
                // Nulling the connection makes this a one-shot binding; a second call in the same
                // instance would fail on Open.
                Connection = null;
                Adp = null;
            }
            System.Data.DataView dvDataView;
            dvDataView = new DataView(dsDataSet.Tables["Configs"]);
            spgd.Enabled = true;
            spgd.DataSource = dvDataView;
            spgd.DataBind();
        }
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            // Guarantees CreateChildControls has run, so menuTemplate and spgd exist before
            // rendering.
            EnsureChildControls();
            if (_connectionCount > 0)
            {
                // The menu template is rendered before the grid that refers to it.
                menuTemplate.RenderControl(output);
                spgd.RenderControl(output);
            }
        }
    }
}
