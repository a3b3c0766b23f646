/*
 * Shows the page heading as a large label chosen from the titleid query value, so one web part
 * titles the crawler config, add, edit and crawled-log pages that the grid's links open.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace CrawlSetting
{
    [DefaultProperty("Text"), ToolboxData("<{0}:WebPart1 runat=server></{0}:WebPart1>"), XmlRoot(Namespace = "CrawlSetting")]
    public class CrawlTextTitle : Microsoft.SharePoint.WebPartPages.WebPart
    {

        private const string defaultText = "";
        protected Label labTextTitle;
        protected string title;

        [WebPartStorage(Storage.Shared), FriendlyName("Text"), Description("Text Property"), Browsable(true), Category("Miscellaneous"), DefaultValue("")]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        private string text = "";
        public CrawlTextTitle()
        {
            // Without chrome only the label text appears.
            this.ChromeType = PartChromeType.None;
        }
        protected override void CreateChildControls()
        {
            labTextTitle = new Label();
            string titleid = Page.Request.QueryString["titleid"];
            // For example, titleid=3 gives "Edit Content Source"; a missing or unknown titleid
            // falls to the default "Crawler Config", the same text as case 1.
            switch (titleid)
            {
                case "1":
                    labTextTitle.Text = "Crawler Config";
                    break;
                case "2":
                    labTextTitle.Text = "Add Content Source";
                    break;
                case "3":
                    labTextTitle.Text = "Edit Content Source";
                    break;
                case "4":
                    labTextTitle.Text = "Crawled Log";
                    break;
                default:
                    labTextTitle.Text = "Crawler Config";
                    break;
            }
            // Size 15 is given in points through the label's font.
            labTextTitle.Font.Size = 15;
            this.Controls.Add(labTextTitle);
        }
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            // Makes sure the label was created before it is rendered.
            EnsureChildControls();
            labTextTitle.RenderControl(output);
        }
    }
}
