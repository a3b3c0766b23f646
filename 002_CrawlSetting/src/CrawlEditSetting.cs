/*
 * Shows one crawl configuration row from the Config table as an editable form inside a SharePoint
 * page and writes the edits back. The constructor builds a SqlConnection from a connection string
 * that Utility.GetParameterString returns. CreateChildControls fills one control per column from
 * the row whose ID is the "configid" query-string value. RenderWebPart lays those controls out as
 * a two-column table. On postback the same controls are rebuilt, and the Save click handler sends
 * their Text values to a parameterized UPDATE on that same ID. Both Save and Cancel then redirect
 * to the listing page.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

namespace CrawlSetting
{
    /// <summary>
    /// Web part that edits a single crawl configuration. All state lives in the Config row and in
    /// the child controls. The only value kept as a web part property is Text.
    /// </summary>
    [DefaultProperty("Text"),
     ToolboxData("<{0}:WebPart1 runat=server></{0}:WebPart1>"),
     XmlRoot(Namespace="CrawlSetting")]
    public class CrawlEditSetting : Microsoft.SharePoint.WebPartPages.WebPart
    {
        private const string defaultText = "";
        /// <summary>
        /// Connection string read once in the constructor and used only to build the shared
        /// Connection.
        /// </summary>
        private string connectionStr;
        // Declare controls on client's side.
        protected TextBox tbName;
        protected TextBox tbStartUrl;
        protected TextBox tbLoginUrl;
        protected TextBox tbPostUser;
        protected TextBox tbPostPwd;
        /// <summary>
        /// Rendered under the label "Input Login ID Control". The K_ fields that follow get labels
        /// for the password, check-digit input, check-digit image and submit controls, and each
        /// maps to the Config column of the same name.
        /// </summary>
        protected TextBox tbK_PostUser;
        protected TextBox tbK_PostPwd;
        protected TextBox tbK_PostConfirm;
        protected TextBox tbK_PostConfirmImage;
        protected TextBox tbK_SubmitButton;
        protected TextBox tbLoadInterval;
        protected TextBox tbAjaxInterval;
        protected TextBox tbCrawlLevel;
        /// <summary>
        /// Holds the SaveStyle value. Item index and item value coincide (HTML is 0, TXT is 1), so
        /// the stored number can be used directly as SelectedIndex.
        /// </summary>
        protected DropDownList ddSaveStyle;
        /// <summary>
        /// Multi-line box that shows one disabled link per line. The database keeps the same list
        /// joined by "#####".
        /// </summary>
        protected TextBox tbDisableLinks;
        protected TextBox tbSPSCrawlCacheFolder;
        /// <summary>
        /// Save and Cancel exist only after CreateChildControls succeeds, because their Click
        /// handlers are wired there.
        /// </summary>
        protected Button btSave;
        protected Button btCancle;

        /// <summary>
        /// Shared-storage property, so one value applies to every user of this part instance. The
        /// tool pane shows it under Miscellaneous. No other member of this class reads it.
        /// </summary>
        [Browsable(true),
        Category("Miscellaneous"),
        DefaultValue(""),
        WebPartStorage(Storage.Shared),
        FriendlyName("Text"),
        Description("Text Property")]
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
        private string text = defaultText;
        /// <summary>
        /// One connection object shared by the load in CreateChildControls and the update in
        /// btSave_Click. Each method opens and closes it, so it must be closed again before the
        /// other one can open it.
        /// </summary>
        private SqlConnection Connection;
        /// <summary>
        /// Adapter and DataSet are kept as fields, but only CreateChildControls uses them, to read
        /// the single row.
        /// </summary>
        private SqlDataAdapter Adp=null;
        private DataSet dsDataSet=null;

        /// <summary>
        /// Runs on every request that creates the part. It only builds the connection; nothing
        /// touches the database until CreateChildControls.
        /// </summary>
        public CrawlEditSetting()
        {
            string fileDir = Environment.SystemDirectory;
            // The lookup is given the Windows system directory plus a selector for a server entry
            // of type "dest", and asks for its "cnnstring" value. The returned text is used
            // unchanged as the SQL connection string.
            connectionStr = Utility.GetParameterString(fileDir, @"//server[@type=""dest""]", "cnnstring");
            this.Connection = new SqlConnection(connectionStr);
            // No title bar or border is drawn around the part, so it looks like a plain page form.
            ChromeType = PartChromeType.None;
        }

        /// <summary>
        /// Builds every form control from the database row on each request, including postbacks.
        /// The Save handler therefore sees controls that this method created. If the load fails, no
        /// buttons exist and no save can happen.
        /// </summary>
        protected override void CreateChildControls()
        {
            // A missing configid is not rejected here. It reaches the query as an empty string,
            // and what that matches depends on how the server compares it with ID.
            string strID=this.Page.Request.QueryString["configid"];
            try
            {
                this.Connection.Open(); 
                string strSQL = "select * from Config where ID=@ID";
                Adp = new SqlDataAdapter(strSQL, Connection);
                // The ID is bound as a parameter, so query-string text is never spliced into the
                // SQL.
                Adp.SelectCommand.Parameters.AddWithValue("@ID", strID ?? "");
                dsDataSet = new DataSet();
                // The DataSet is new, so the "Configs" table is always Tables[0]. When no row
                // matches, the Rows[0] reads below throw and end in the catch.
                Adp.Fill(dsDataSet,"Configs");
                this.tbName=new TextBox();
                // Every field reads Rows[0] and calls ToString. A database NULL therefore shows as
                // an empty box, not as an error.
                this.tbName.Text=dsDataSet.Tables[0].Rows[0]["ConfigName"].ToString();
                this.tbName.Style.Add("width","100%");
                this.Controls.Add(this.tbName);

                this.tbStartUrl=new TextBox();
                this.tbStartUrl.Text=dsDataSet.Tables[0].Rows[0]["StartUrl"].ToString();
                this.tbStartUrl.Style.Add("width","100%");
                this.Controls.Add(this.tbStartUrl);

                this.tbLoginUrl=new TextBox();
                this.tbLoginUrl.Text=dsDataSet.Tables[0].Rows[0]["LoginUrl"].ToString();
                this.tbLoginUrl.Style.Add("width","100%");
                this.Controls.Add(this.tbLoginUrl);

                this.tbPostUser=new TextBox();
                this.tbPostUser.Text=dsDataSet.Tables[0].Rows[0]["PostUser"].ToString();
                this.tbPostUser.Style.Add("width","100%");
                this.Controls.Add(this.tbPostUser);

                this.tbPostPwd=new TextBox();
                this.tbPostPwd.Text=dsDataSet.Tables[0].Rows[0]["PostPwd"].ToString();
                this.tbPostPwd.Style.Add("width","100%");
                this.Controls.Add(this.tbPostPwd);

                this.tbK_PostUser=new TextBox();
                this.tbK_PostUser.Text=dsDataSet.Tables[0].Rows[0]["K_PostUser"].ToString();
                this.tbK_PostUser.Style.Add("width","100%");
                this.Controls.Add(this.tbK_PostUser);

                this.tbK_PostPwd=new TextBox();
                this.tbK_PostPwd.Text=dsDataSet.Tables[0].Rows[0]["K_PostPwd"].ToString();
                this.tbK_PostPwd.Style.Add("width","100%");
                this.Controls.Add(this.tbK_PostPwd);

                this.tbK_PostConfirm=new TextBox();
                this.tbK_PostConfirm.Text=dsDataSet.Tables[0].Rows[0]["K_PostConfirm"].ToString();
                this.tbK_PostConfirm.Style.Add("width","100%");
                this.Controls.Add(this.tbK_PostConfirm);

                this.tbK_PostConfirmImage=new TextBox();
                this.tbK_PostConfirmImage.Text=dsDataSet.Tables[0].Rows[0]["K_PostConfirmImage"].ToString();
                this.tbK_PostConfirmImage.Style.Add("width","100%");
                this.Controls.Add(this.tbK_PostConfirmImage);

                this.tbK_SubmitButton=new TextBox();
                this.tbK_SubmitButton.Text=dsDataSet.Tables[0].Rows[0]["K_SubmitButton"].ToString();
                this.tbK_SubmitButton.Style.Add("width","100%");
                this.Controls.Add(this.tbK_SubmitButton);

                this.tbLoadInterval=new TextBox();
                this.tbLoadInterval.Text=dsDataSet.Tables[0].Rows[0]["LoadInterval"].ToString();
                this.tbLoadInterval.Style.Add("width","100%");
                this.Controls.Add(this.tbLoadInterval);

                this.tbAjaxInterval=new TextBox();
                this.tbAjaxInterval.Text=dsDataSet.Tables[0].Rows[0]["AjaxInterval"].ToString();
                this.tbAjaxInterval.Style.Add("width","100%");
                this.Controls.Add(this.tbAjaxInterval);

                this.tbCrawlLevel=new TextBox();
                this.tbCrawlLevel.Text=dsDataSet.Tables[0].Rows[0]["Level"].ToString();
                this.tbCrawlLevel.Style.Add("width","100%");
                this.Controls.Add(this.tbCrawlLevel);

                this.ddSaveStyle=new DropDownList();
                ListItem item0 = new ListItem("HTML","0");
                this.ddSaveStyle.Items.Add(item0);
                ListItem item1 = new ListItem("TXT","1");
                this.ddSaveStyle.Items.Add(item1);
                // SaveStyle is read as text and converted to a number. A NULL becomes an empty
                // string, which Convert.ToInt16 rejects with a FormatException. A value such as
                // "1" selects TXT.
                string strType=dsDataSet.Tables[0].Rows[0]["SaveStyle"].ToString();
                this.ddSaveStyle.SelectedIndex=Convert.ToInt16(strType);
                this.Controls.Add(this.ddSaveStyle);

                this.tbDisableLinks=new TextBox();
                this.tbDisableLinks.Text=dsDataSet.Tables[0].Rows[0]["DisableLinks"].ToString();
                // Turns the stored separator into real line breaks for editing, for example
                // "a.com#####b.com" becomes two lines "a.com" and "b.com". btSave_Click reverses
                // this.
                this.tbDisableLinks.Text = this.tbDisableLinks.Text.Replace("#####","\r\n");
                this.tbDisableLinks.TextMode = TextBoxMode.MultiLine;
                this.tbDisableLinks.Style.Add("width","100%");
                this.Controls.Add(this.tbDisableLinks);

                this.tbSPSCrawlCacheFolder=new TextBox();
                this.tbSPSCrawlCacheFolder.Text=dsDataSet.Tables[0].Rows[0]["SPSCrawlCacheFolder"].ToString();
                this.tbSPSCrawlCacheFolder.Style.Add("width","100%");
                this.Controls.Add(this.tbSPSCrawlCacheFolder);

                this.btSave=new Button();
                this.btSave.Text=" Save ";
                // Handlers are attached on every request because the buttons are recreated each
                // time. Without this wiring a postback click would have no handler to raise.
                this.btSave.Click+=new EventHandler(btSave_Click);
                this.Controls.Add(this.btSave);

                this.btCancle=new Button();
                this.btCancle.Text=" Cancle ";
                this.btCancle.Click+=new EventHandler(btCancle_Click);
                this.Controls.Add(this.btCancle);
            }
            catch (System.Exception e)
            {
                // Any failure above, including a missing row or a bad SaveStyle, surfaces as an
                // HttpException that carries only the original message.
                throw new System.Web.HttpException("The crawl job could not be loaded: " + e.Message);
            }
            finally
            {
                // Runs on success and on failure, so the shared connection is always closed and
                // btSave_Click can open it later in the same request.
                this.Connection.Close();
            }
        }
        /// <summary>
        /// Leaves without saving by returning to the listing page. The URL is built the same way as
        /// at the end of btSave_Click.
        /// </summary>
        private void btCancle_Click(object sender, EventArgs e)
        {
            // The referrer is used when present, otherwise the current URL. Only the path is kept,
            // so any configid query string is dropped. Lowercasing lets the replace match in any
            // casing, for example "/Pages/CrawlConfigEdit.aspx" becomes
            // "/pages/crawlconfigedit.aspx" and then "/pages/CrawlConfig.aspx".
            string strURL = (this.Page.Request.UrlReferrer ?? this.Page.Request.Url).AbsolutePath.ToLower();
            strURL=strURL.Replace("crawlconfigedit.aspx","CrawlConfig.aspx");
            // A path that does not contain the edit page name is redirected to unchanged.
            this.Page.Response.Redirect(strURL);
        }
        /// <summary>
        /// Writes every field of the form back to the row chosen by configid. By this point
        /// CreateChildControls has rebuilt the controls, so their Text is what the handler saves.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e)
        {
            string strUpdateSQL;
            // Reads the same query-string key as the load, so the row updated is the row that was
            // shown.
            string strID=this.Page.Request.QueryString["configid"];
            strUpdateSQL="update config set ConfigName=@ConfigName,";
            strUpdateSQL=strUpdateSQL+"StartUrl=@StartUrl,";
            strUpdateSQL=strUpdateSQL+"LoginUrl=@LoginUrl,";
            strUpdateSQL=strUpdateSQL+"PostUser=@PostUser,";
            strUpdateSQL=strUpdateSQL+"PostPwd=@PostPwd,";
            strUpdateSQL=strUpdateSQL+"K_PostUser=@K_PostUser,";
            strUpdateSQL=strUpdateSQL+"K_PostPwd=@K_PostPwd,";
            strUpdateSQL=strUpdateSQL+"K_PostConfirm=@K_PostConfirm,";
            strUpdateSQL=strUpdateSQL+"K_PostConfirmImage=@K_PostConfirmImage,";
            strUpdateSQL=strUpdateSQL+"K_SubmitButton=@K_SubmitButton,";
            strUpdateSQL=strUpdateSQL+"LoadInterval=@LoadInterval,";
            strUpdateSQL=strUpdateSQL+"AjaxInterval=@AjaxInterval,";
            // Brackets quote Level as an identifier inside the statement.
            strUpdateSQL=strUpdateSQL+"[Level]=@Level,";
            strUpdateSQL=strUpdateSQL+"SaveStyle=@SaveStyle,";
            strUpdateSQL=strUpdateSQL+"DisableLinks=@DisableLinks,";
            strUpdateSQL=strUpdateSQL+"SPSCrawlCacheFolder=@SPSCrawlCacheFolder" ;
            strUpdateSQL=strUpdateSQL+" where ID=@ID";
            // Open sits outside the try, so the finally below only runs once the connection has
            // opened.
            this.Connection.Open();
            // The text given to the constructor is overwritten by the assembled UPDATE on the next
            // line. Only the UPDATE is executed.
            SqlCommand command = new SqlCommand("Command String", this.Connection);
            command.CommandText=strUpdateSQL;
            command.Parameters.AddWithValue("@ConfigName", this.tbName.Text);
            command.Parameters.AddWithValue("@StartUrl", this.tbStartUrl.Text);
            command.Parameters.AddWithValue("@LoginUrl", this.tbLoginUrl.Text);
            command.Parameters.AddWithValue("@PostUser", this.tbPostUser.Text);
            command.Parameters.AddWithValue("@PostPwd", this.tbPostPwd.Text);
            command.Parameters.AddWithValue("@K_PostUser", this.tbK_PostUser.Text);
            command.Parameters.AddWithValue("@K_PostPwd", this.tbK_PostPwd.Text);
            command.Parameters.AddWithValue("@K_PostConfirm", this.tbK_PostConfirm.Text);
            command.Parameters.AddWithValue("@K_PostConfirmImage", this.tbK_PostConfirmImage.Text);
            command.Parameters.AddWithValue("@K_SubmitButton", this.tbK_SubmitButton.Text);
            // Every value, including the intervals and the level, is sent as a string. Any
            // conversion to the column's own type happens on the server.
            command.Parameters.AddWithValue("@LoadInterval", this.tbLoadInterval.Text);
            command.Parameters.AddWithValue("@AjaxInterval", this.tbAjaxInterval.Text);
            command.Parameters.AddWithValue("@Level", this.tbCrawlLevel.Text);
            // The selected item's value ("0" or "1") is saved, matching the index used when the
            // form was loaded.
            command.Parameters.AddWithValue("@SaveStyle", this.ddSaveStyle.SelectedValue.ToString());
            // Joins the edited lines back into one value, for example two lines "a.com" and
            // "b.com" are stored as "a.com#####b.com". Text that already contains "#####" will be
            // split into extra lines on the next load.
            command.Parameters.AddWithValue("@DisableLinks", this.tbDisableLinks.Text.Replace("\r\n", "#####"));
            command.Parameters.AddWithValue("@SPSCrawlCacheFolder", this.tbSPSCrawlCacheFolder.Text);
            // Uses the same empty-string substitute as the load when configid is absent.
            command.Parameters.AddWithValue("@ID", strID ?? "");
            try
            {
                // The row count is ignored, so a configid that matches no row still falls through
                // to the redirect.
                command.ExecuteNonQuery();
            }
            finally
            {
                // The connection is closed even when the UPDATE throws. The exception then
                // propagates, and the redirect below is skipped.
                this.Connection.Close();
            }
            // Same referrer-based path rewrite as in btCancle_Click, so a successful save always
            // lands on the listing page.
            string strURL = (this.Page.Request.UrlReferrer ?? this.Page.Request.Url).AbsolutePath.ToLower();
            strURL=strURL.Replace("crawlconfigedit.aspx","CrawlConfig.aspx");
            this.Page.Response.Redirect(strURL);
        }

        /// <summary>
        /// Writes the form as a table, one labelled row per control with a thin separator row above
        /// each. The controls are drawn by hand here, in a fixed order, and not through the part's
        /// default child rendering.
        /// </summary>
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            // Guarantees the controls exist before they are drawn, even if nothing earlier in the
            // request triggered CreateChildControls.
            this.EnsureChildControls();
            output.Write("<TABLE class=\"ms-main\" CELLPADDING=0 CELLSPACING=0 BORDER=0 WIDTH=\"100%\" HEIGHT=\"100%\">");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            // The red asterisk is only label markup. Save sends whatever the box holds, empty or
            // not.
            output.Write("<TR><TD>Name<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbName.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>StartUrl<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbStartUrl.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>LoginUrl<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbLoginUrl.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Login ID<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbPostUser.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Login Password<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbPostPwd.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Input Login ID Control<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbK_PostUser.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Input Login Password Control<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbK_PostPwd.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Input Checking Digital Control</TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbK_PostConfirm.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Checking Digital Image Control</TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbK_PostConfirmImage.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Login Submit Control<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbK_SubmitButton.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Load Timeout<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbLoadInterval.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Ajax Timeout<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbAjaxInterval.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Crawling Level<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbCrawlLevel.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            // The SaveStyle drop-down gets the same row layout as the text boxes.
            output.Write("<TR><TD>Document Style Saving Result Crawled <Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.ddSaveStyle.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>Disable Links<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbDisableLinks.RenderControl(output);
            output.Write("</TD></TR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            output.Write("<TR><TD>SPSite for Crawling<Font color=red>*</Font></TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.tbSPSCrawlCacheFolder.RenderControl(output);
            output.Write("</TD></TR>");

            output.Write("<BR>");
            //color a bar
            output.Write("<tr><td colspan=2 class=\"ms-sectionline\" height=1><A name=\"\"></A><img alt=\"\" src=\"/_layouts/images/empty.gif\"></td></tr>");
            // The last row leaves the label cell blank and places Save and Cancel side by side in
            // the field column.
            output.Write("<TR><TD>&nbsp;</TD><TD class=\"ms-authoringcontrols ms-formwidth\" valign=top    style=\"padding-bottom: 20px; padding-left: 8px; border-top: 0px solid white; padding-right: 10px;\"><BR>");
            this.btSave.RenderControl(output);
            output.Write("&nbsp;&nbsp;");
            this.btCancle.RenderControl(output);
            output.Write("</TD></TR>");
            output.Write("</TABLE>");
        }
    }
}
