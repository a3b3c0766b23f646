/*
 * Renders a SharePoint web part form for entering one crawl configuration and, on Save, inserts it
 * as a new row in the config table of the SQL Server database whose connection string comes from
 * crawlconfig.xml. The constructor resolves that connection. CreateChildControls builds the text
 * boxes, the save-style list and the two buttons, and wires their click handlers. RenderWebPart
 * lays those same control instances out as labelled rows of an HTML table. Save reads the posted
 * values back from the controls, runs a parameterised insert and then redirects by rewriting the
 * page path; Cancel does the same redirect without writing anything.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.Serialization;

namespace CrawlSetting
{
    /// <summary>
    /// The child-control fields below are shared by CreateChildControls, RenderWebPart and the
    /// click handlers, so each must be created before the others touch it.
    /// </summary>
    [DefaultProperty("Text"),
	ToolboxData("<{0}:WebPart1 runat=server></{0}:WebPart1>"),
	XmlRoot(Namespace="CrawlSetting")]
	public class CrawlAddSetting : Microsoft.SharePoint.WebPartPages.WebPart
	{
		/// <summary>
		/// Initial value of the Text property's backing field.
		/// </summary>
		private const string defaultText="";
       
        /// <summary>
        /// Set once in the constructor; empty when crawlconfig.xml, the dest server node or its
        /// cnnstring attribute cannot be read, because the lookup swallows its errors.
        /// </summary>
        private string connectionStr;
        protected TextBox tbName;
        protected TextBox tbStartUrl;
        protected TextBox tbLoginUrl;
        protected TextBox tbPostUser;
        protected TextBox tbPostPwd;
        protected TextBox tbK_PostUser;
        protected TextBox tbK_PostPwd;
        protected TextBox tbK_PostConfirm;
        protected TextBox tbK_PostConfirmImage;
        protected TextBox tbK_SubmitButton;
        protected TextBox tbLoadInterval;
        protected TextBox tbAjaxInterval;
        protected TextBox tbCrawlLevel;
        protected DropDownList ddSaveStyle;
        protected TextBox tbDisableLinks;
        protected TextBox tbSPSCrawlCacheFolder;
        protected Button btSave;
        protected Button btCancle;
        /// <summary>
        /// One connection per web part instance, created in the constructor but opened only inside
        /// btSave_Click.
        /// </summary>
        private SqlConnection Connection = null;

        /// <summary>
        /// Per-user string, editable in the tool pane and kept with the web part's personalization
        /// data because of Personal storage.
        /// </summary>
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
        


        /// <summary>
        /// Looks up the cnnstring attribute of the first server element whose type is "dest" in
        /// crawlconfig.xml under the Windows system directory. A failed lookup gives an empty
        /// string here and shows up only later, when Save opens the connection.
        /// </summary>
        public CrawlAddSetting():base()
        {
            System.String fileDir = System.Environment.SystemDirectory;
            connectionStr = Utility.GetParameterString(fileDir, "//server[@type=\"dest\"]", "cnnstring");
            Connection = new SqlConnection(connectionStr);

            // Hides the web part title bar and border so the form appears as plain page content.
            this.ChromeType = System.Web.UI.WebControls.WebParts.PartChromeType.None;
        }

        /// <summary>
        /// Builds every input control on each request, postbacks included; ASP.NET then restores
        /// the posted values into these instances, which is how btSave_Click sees what the user
        /// typed. No control gets an ID, so the generated IDs depend on the order of Controls.Add;
        /// adding controls conditionally or reordering them would stop posted values and clicks
        /// from reaching the right control.
        /// </summary>
        protected override void CreateChildControls()
        {
            tbName = new TextBox();
            tbName.Style.Add("width", "100%");
            Controls.Add(tbName);

            tbStartUrl = new TextBox();
            tbStartUrl.Style.Add("width", "100%");
            Controls.Add(tbStartUrl);

            tbLoginUrl = new TextBox();
            tbLoginUrl.Style.Add("width", "100%");
            Controls.Add(tbLoginUrl);

            tbPostUser = new TextBox();
            tbPostUser.Style.Add("width", "100%");
            Controls.Add(tbPostUser);

            tbPostPwd = new TextBox();
            tbPostPwd.Style.Add("width", "100%");
            Controls.Add(tbPostPwd);

            tbK_PostUser = new TextBox();
            tbK_PostUser.Style.Add("width", "100%");
            Controls.Add(tbK_PostUser);

            tbK_PostPwd = new TextBox();
            tbK_PostPwd.Style.Add("width", "100%");
            Controls.Add(tbK_PostPwd);

            tbK_PostConfirm = new TextBox();
            tbK_PostConfirm.Style.Add("width", "100%");
            Controls.Add(tbK_PostConfirm);

            tbK_PostConfirmImage = new TextBox();
            tbK_PostConfirmImage.Style.Add("width", "100%");
            Controls.Add(tbK_PostConfirmImage);

            tbK_SubmitButton = new TextBox();
            tbK_SubmitButton.Style.Add("width", "100%");
            Controls.Add(tbK_SubmitButton);

            tbLoadInterval = new TextBox();
            tbLoadInterval.Style.Add("width", "100%");
            Controls.Add(tbLoadInterval);

            tbAjaxInterval = new TextBox();
            tbAjaxInterval.Style.Add("width", "100%");
            Controls.Add(tbAjaxInterval);

            tbCrawlLevel = new TextBox();
            tbCrawlLevel.Style.Add("width", "100%");
            Controls.Add(tbCrawlLevel);

            // The list posts the item value, "0" for HTML or "1" for TXT, and that digit string is
            // what btSave_Click stores as SaveStyle.
            ddSaveStyle = new DropDownList();
            ListItem itemHTML = new ListItem("HTML", "0");
            ddSaveStyle.Items.Add(itemHTML);
            ListItem itemTXT = new ListItem("TXT", "1");
            ddSaveStyle.Items.Add(itemTXT);
            Controls.Add(ddSaveStyle);

            tbDisableLinks = new TextBox();
            tbDisableLinks.Text = tbDisableLinks.Text.Replace("#####", "\r\n");
            // Multi-line so each disabled link can sit on its own line; btSave_Click joins the
            // lines with "#####" before storing them.
            tbDisableLinks.TextMode = TextBoxMode.MultiLine;
            tbDisableLinks.Style.Add("width", "100%");
            Controls.Add(tbDisableLinks);

            tbSPSCrawlCacheFolder = new TextBox();
            tbSPSCrawlCacheFolder.Style.Add("width", "100%");
            Controls.Add(tbSPSCrawlCacheFolder);

            btSave = new Button();
            btSave.Text = " Save ";
            // The handler only fires on postback if this button is recreated in the same position
            // in Controls, which keeps its generated ID stable.
            btSave.Click += new EventHandler(btSave_Click);
            Controls.Add(btSave);

            btCancle = new Button();
            btCancle.Text = " Cancle ";
            btCancle.Click += new EventHandler(btCancle_Click);
            Controls.Add(btCancle);
        }

        /// <summary>
        /// Sends the user back without saving. The referrer is used when present, otherwise the
        /// current URL. AbsolutePath drops host and query string, and ToLower lets the lowercase
        /// search text match any casing. Example: a referrer of
        /// /Sites/Crawl/CrawlConfigAdd.aspx?x=1 becomes /sites/crawl/crawlconfigadd.aspx and then
        /// /sites/crawl/CrawlConfig.aspx. A path without that page name is redirected to unchanged.
        /// </summary>
        private void btCancle_Click(object sender, EventArgs e)
        {
            string returnurl = (Page.Request.UrlReferrer ?? Page.Request.Url).AbsolutePath.ToLower();
            returnurl = returnurl.Replace("crawlconfigadd.aspx", "CrawlConfig.aspx");
            Page.Response.Redirect(returnurl);
        }

        /// <summary>
        /// Inserts one config row from the current control values and then redirects the same way
        /// btCancle_Click does. Empty boxes are stored as empty strings; nothing here checks the
        /// fields the form marks with a red asterisk. The new row always starts with StateName
        /// 'Idle' and StateID 0, fixed in the SQL rather than taken from the form.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e)
        {
            string sql;
            sql = "insert into config (ConfigName,StartUrl,LoginUrl,PostUser,PostPwd,K_PostUser,K_PostPwd,K_PostConfirm,";
            sql = sql + "K_PostConfirmImage,K_SubmitButton,AjaxInterval,LoadInterval,Level,SaveStyle,SPSCrawlCacheFolder,DisableLinks,StateName,StateID";
            sql = sql + ") values(@ConfigName,@StartUrl,@LoginUrl,@PostUser,@PostPwd,@K_PostUser,@K_PostPwd,@K_PostConfirm,";
            // All user values go in as named parameters, so quotes or SQL text typed into a box
            // are stored literally rather than run.
            sql = sql + "@K_PostConfirmImage,@K_SubmitButton,@AjaxInterval,@LoadInterval,@Level,@SaveStyle,@SPSCrawlCacheFolder,@DisableLinks,'Idle',0)";
            // The connection stays open only for this one insert and is closed before the
            // redirect, or when the insert fails.
            Connection.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = Connection;
            cmd.CommandText = sql;
            // AddWithValue sends each Text as an nvarchar string. Any conversion to the columns'
            // types, such as for the interval and level values, is therefore left to SQL Server,
            // and text it cannot convert makes ExecuteNonQuery throw.
            cmd.Parameters.AddWithValue("@ConfigName", tbName.Text);
            cmd.Parameters.AddWithValue("@StartUrl", tbStartUrl.Text);
            cmd.Parameters.AddWithValue("@LoginUrl", tbLoginUrl.Text);
            cmd.Parameters.AddWithValue("@PostUser", tbPostUser.Text);
            cmd.Parameters.AddWithValue("@PostPwd", tbPostPwd.Text);
            cmd.Parameters.AddWithValue("@K_PostUser", tbK_PostUser.Text);
            cmd.Parameters.AddWithValue("@K_PostPwd", tbK_PostPwd.Text);
            cmd.Parameters.AddWithValue("@K_PostConfirm", tbK_PostConfirm.Text);
            cmd.Parameters.AddWithValue("@K_PostConfirmImage", tbK_PostConfirmImage.Text);
            cmd.Parameters.AddWithValue("@K_SubmitButton", tbK_SubmitButton.Text);
            cmd.Parameters.AddWithValue("@AjaxInterval", tbAjaxInterval.Text);
            cmd.Parameters.AddWithValue("@LoadInterval", tbLoadInterval.Text);
            cmd.Parameters.AddWithValue("@Level", tbCrawlLevel.Text);
            cmd.Parameters.AddWithValue("@SaveStyle", ddSaveStyle.SelectedValue.ToString());
            cmd.Parameters.AddWithValue("@SPSCrawlCacheFolder", tbSPSCrawlCacheFolder.Text);
            // Line breaks become "#####" so the whole list fits in one stored string: the lines
            // "a.htm" and "b.htm" are saved as "a.htm#####b.htm". A lone "\n" without "\r" is left
            // as it is.
            cmd.Parameters.AddWithValue("@DisableLinks", tbDisableLinks.Text.Replace("\r\n", "#####"));
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                Connection.Close();
            }
            // Same return-path rewrite as btCancle_Click; the two must be kept in step if the page
            // names change.
            string returnurl = (Page.Request.UrlReferrer ?? Page.Request.Url).AbsolutePath.ToLower();
            returnurl = returnurl.Replace("crawlconfigadd.aspx", "CrawlConfig.aspx");
            // Response.Redirect ends the current response, so no code after this line runs.
            Page.Response.Redirect(returnurl);
        }

        /// <summary>
        /// Writes the form as a two-column table, with the label on the left and the control on the
        /// right, and a one-pixel section line before each row. Child controls appear only through
        /// the explicit RenderControl calls below, so a new field must be both created in
        /// CreateChildControls and written here. EnsureChildControls makes sure the controls exist
        /// even if rendering comes first in the request.
        /// </summary>
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            EnsureChildControls();

            output.Write("<TABLE class=\"ms-main\" CELLPADDING=0 CELLSPACING=0 BORDER=0 WIDTH=\"100%\" HEIGHT=\"100%\">");
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            // The red asterisk is display only; it has no effect on what Save accepts.
            output.Write("<TR><TD>Name<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbName.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>StartUrl<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbStartUrl.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>LoginUrl<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbLoginUrl.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Login ID<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbPostUser.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Login Password<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbPostPwd.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Input Login ID Control<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbK_PostUser.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Input Login Password Control<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbK_PostPwd.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Input Checking Digital Control</TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbK_PostConfirm.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Checking Digital Image Control</TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbK_PostConfirmImage.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Login Submit Control<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbK_SubmitButton.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Load Timeout<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbLoadInterval.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Ajax Timeout<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbAjaxInterval.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Crawling Level<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbCrawlLevel.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            // Renders the save-style list whose value becomes SaveStyle.
            output.Write("<TR><TD>Document Style Saving Result Crawled <Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            ddSaveStyle.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            // Shows the multi-line disabled-links box; a stored value is not loaded back into it,
            // since this form only adds new rows.
            output.Write("<TR><TD>Disable Links<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbDisableLinks.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>SPSite for Crawling<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            tbSPSCrawlCacheFolder.RenderControl(output);
            output.Write("</TD></TR>");
            
            output.Write("<BR>");
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            // The empty label cell keeps the Save and Cancel buttons aligned with the control
            // column.
            output.Write("<TR><TD>&nbsp;</TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            btSave.RenderControl(output);
            output.Write("&nbsp;&nbsp;");
            btCancle.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("</TABLE>");
        }
	}
}
