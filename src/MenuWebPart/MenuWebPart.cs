/*
 * Web part that renders nothing by itself: in CreateChildControls it loads the menu user control
 * from the control templates path and adds it as its only child control.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace SolvaRa.MenuWebPart
{
    [ToolboxItemAttribute(false)]
    public class MenuWebPart : WebPart
    {
        const string _ascxPath = @"~/_CONTROLTEMPLATES/Minoza-Consulting/MenuWebPart/MenuWebPartUserControl.ascx";

        protected override void CreateChildControls()
        {
            Control control = Page.LoadControl(_ascxPath);
            Controls.Add(control);
        }
    }
}
