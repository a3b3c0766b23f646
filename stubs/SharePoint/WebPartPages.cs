// Stand-in for the SharePoint host (Microsoft.SharePoint.dll), not the product itself: the web part
// base class and attributes that the crawl web parts use, rebuilt on ASP.NET so they run on Mono.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// Where a web part property is kept: for everyone, or per user.
    /// </summary>
    public enum Storage
    {
        Personal,
        Shared
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string friendlyName)
        {
        }
    }

    /// <summary>
    /// Base class of the web parts. It is a Panel that names its children, so the controls a part
    /// makes in CreateChildControls get their posted values and raise their events on Mono (whose
    /// own WebParts.WebPart keeps them from both). The part draws itself in RenderWebPart.
    /// </summary>
    public class WebPart : Panel, INamingContainer
    {
        public PartChromeType ChromeType { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderWebPart(writer);
        }

        protected virtual void RenderWebPart(HtmlTextWriter output)
        {
            RenderChildren(output);
        }
    }
}
