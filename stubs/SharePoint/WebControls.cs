// Stand-in for the SharePoint host (Microsoft.SharePoint.dll), not the product itself: the grid,
// its columns and the item menu that the crawl web parts use, rebuilt on ASP.NET's GridView.
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class SPGridView : GridView
    {
    }

    public class SPBoundField : BoundField
    {
    }

    /// <summary>
    /// Holds the items of a row menu. It shows nothing itself: SPMenuField draws the items in each row.
    /// </summary>
    public class MenuTemplate : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
        }
    }

    public class MenuItemTemplate : Control
    {
        public MenuItemTemplate(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        /// <summary>
        /// Where the item leads; %NAME% stands for a row value named in TokenNameAndValueFields.
        /// </summary>
        public string ClientOnClickNavigateUrl { get; set; }
    }

    /// <summary>
    /// Grid column that shows the TextFields value of each row as a link to NavigateUrlFormat filled
    /// with the NavigateUrlFields values, followed by a link for each item of the MenuTemplate whose
    /// ID is MenuTemplateId. TokenNameAndValueFields such as "CONFIGID=ID" puts the row's ID where
    /// %CONFIGID% stands in an item's address.
    /// </summary>
    public class SPMenuField : DataControlField
    {
        public string TextFields { get; set; }
        public string NavigateUrlFields { get; set; }
        public string NavigateUrlFormat { get; set; }
        public string TokenNameAndValueFields { get; set; }
        public string MenuTemplateId { get; set; }

        protected override DataControlField CreateField()
        {
            return new SPMenuField();
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);
            if (cellType == DataControlCellType.DataCell)
            {
                cell.DataBinding += new EventHandler(Cell_DataBinding);
            }
        }

        private void Cell_DataBinding(object sender, EventArgs e)
        {
            TableCell cell = (TableCell)sender;
            object dataItem = DataBinder.GetDataItem(cell.NamingContainer);

            List<object> urlValues = new List<object>();
            foreach (string field in NavigateUrlFields.Split(','))
            {
                urlValues.Add(DataBinder.Eval(dataItem, field.Trim()));
            }
            HyperLink nameLink = new HyperLink();
            nameLink.Text = HttpUtility.HtmlEncode(Convert.ToString(DataBinder.Eval(dataItem, TextFields)));
            nameLink.NavigateUrl = string.Format(NavigateUrlFormat, urlValues.ToArray());
            cell.Controls.Add(nameLink);

            MenuTemplate menu = (MenuTemplate)Control.NamingContainer.FindControl(MenuTemplateId);
            foreach (MenuItemTemplate item in menu.Controls)
            {
                string url = item.ClientOnClickNavigateUrl;
                foreach (string token in TokenNameAndValueFields.Split(','))
                {
                    string[] nameAndField = token.Split('=');
                    string value = Convert.ToString(DataBinder.Eval(dataItem, nameAndField[1].Trim()));
                    url = url.Replace("%" + nameAndField[0].Trim() + "%", HttpUtility.UrlEncode(value));
                }
                HyperLink itemLink = new HyperLink();
                itemLink.Text = HttpUtility.HtmlEncode(item.Text);
                itemLink.NavigateUrl = url;
                cell.Controls.Add(new LiteralControl(" | "));
                cell.Controls.Add(itemLink);
            }
        }
    }
}
