/*
 * Shows, in a SharePoint grid, the links recorded for one crawl configuration: their URL, last
 * content source and last crawl date, taken from the links table rows whose configid matches the
 * configid query-string value. CreateChildControls reads that value, builds the grid with three
 * columns and hooks the grid's Load event. That event runs BindGrid, which queries the database
 * and binds the result; RenderWebPart then writes the grid.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebControls;

namespace CrawlSetting
{
    [DefaultProperty("Text"),
	ToolboxData("<{0}:WebPart1 runat=server></{0}:WebPart1>"),
	XmlRoot(Namespace="CrawlSetting")]
	public class CrawledLog : Microsoft.SharePoint.WebPartPages.WebPart
	{
		private const string defaultText="";
       
        private string connectionStr;
        /// <summary>
        /// Raw configid from the query string; null when the parameter is absent.
        /// </summary>
        private string configid;
        protected MenuTemplate menuTemplate;
        protected SPGridView spgd;
        private SqlConnection Connection = null;
        private SqlDataAdapter Adp = null;
        private DataSet dsDataSet = null;
        private int _connectionCount = 1;

		[Description("Text Property")]
		[Category("Miscellaneous")]
		[DefaultValue("")]
		[FriendlyNameAttribute("Text")]
		[Browsable(true)]
		[WebPartStorage(Storage.Personal)]
		
		public string Text
		{
			get
			{
				return text;
			}

			set
			{
				text = value;
			}
		}
        private string text =defaultText; 


        public CrawledLog() : base()
        {
            System.String fileDir = System.Environment.SystemDirectory;
            connectionStr = Utility.GetParameterString(fileDir, "//server[@type=\"dest\"]", "cnnstring");
            Connection = new SqlConnection(connectionStr);
            this.ChromeType = System.Web.UI.WebControls.WebParts.PartChromeType.None;
        }

        /// <summary>
        /// configid is read here because BindGrid needs it, and BindGrid runs from the grid's Load
        /// event, which fires only after the grid has been created and added below.
        /// </summary>
        protected override void CreateChildControls()
        {
            configid = this.Page.Request.QueryString["configid"]; 
            spgd = new SPGridView();

            // Data is bound from the grid's own Load event. A grid added to Controls late still
            // has its Load raised as it catches up with the page, so binding happens before
            // rendering.
            spgd.Load += new EventHandler(ConfigLoad);
            spgd.AllowPaging = false;
            spgd.HeaderStyle.Font.Bold = true;
            spgd.HeaderStyle.Wrap = false;
            spgd.RowStyle.HorizontalAlign = HorizontalAlign.Left;
            spgd.RowStyle.VerticalAlign = VerticalAlign.Middle;
            // Only the bound fields declared below are shown; each DataField must match a column
            // name in BindGrid's select.
            spgd.AutoGenerateColumns = false;

            SPBoundField boundField;

            boundField = new SPBoundField();
            boundField.DataField = "orglink";
            boundField.HeaderText = "Url";
            boundField.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            boundField.ItemStyle.VerticalAlign = VerticalAlign.Middle;
            spgd.Columns.Add(boundField);

            boundField = new SPBoundField();
            boundField.DataField = "pointlink";
            boundField.HeaderText = "Last Content Source";
            boundField.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            boundField.ItemStyle.VerticalAlign = VerticalAlign.Middle;
            spgd.Columns.Add(boundField);

            boundField = new SPBoundField();
            boundField.DataField = "crawldate";
            boundField.HeaderText = "Last Crawled Date";
            boundField.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
            boundField.ItemStyle.VerticalAlign = VerticalAlign.Middle;
            spgd.Columns.Add(boundField);

            Controls.Add(spgd);
        }

        public void ConfigLoad(Object sender, EventArgs e)
        {
            BindGrid();
        }
        private void BindGrid()
        {
            string sql;
            try
            {
                Connection.Open();

                sql = "select orglink,pointlink,processed,crawldate from links where configid=@configid";

                Adp = new SqlDataAdapter(sql, Connection);
                // A missing configid is sent as an empty string instead of null, so the parameter
                // always carries a value.
                Adp.SelectCommand.Parameters.AddWithValue("@configid", configid ?? "");
                dsDataSet = new DataSet();
                Adp.Fill(dsDataSet, "Configs");
            }
            finally
            {
                // A database error fails the page with its message, not an empty grid; either way
                // the connection and adapter are closed and dropped after the one query this
                // instance runs.
                Connection.Close();
                Connection = null;
                Adp = null;
            }

            // "Configs" must match the table name passed to Fill above.
            DataView myView = new DataView(dsDataSet.Tables["Configs"]);
            spgd.Enabled = true;
            spgd.DataSource = myView;
            spgd.DataBind();
        }

		protected override void RenderWebPart(HtmlTextWriter output)
		{
			EnsureChildControls();

            if (_connectionCount > 0)
            {
                spgd.RenderControl(output);
            }
		}
    }
}
