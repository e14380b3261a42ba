// Stand-in for the web controls and utilities of SharePoint 2010 (Microsoft.SharePoint.dll) that
// the solution uses.
using System;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public static class SPControl
    {
        /// <summary>The loaded site's root web; the site's Url is where the request came in.</summary>
        public static SPWeb GetContextWeb(HttpContext context)
        {
            SPSite.siteUrl = context.Request.Url.GetLeftPart(UriPartial.Authority);
            return new SPSite(context.Request.Url.ToString()).RootWeb;
        }
    }

    /// <summary>Links the stylesheet Name into the page.</summary>
    public class CssRegistration : Control
    {
        public string Name { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + HttpUtility.HtmlAttributeEncode(Name) + "\" />");
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        public static string HtmlEncode(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }
    }
}
