using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;

namespace SolvaRa.MenuWebPart
{
    public partial class MenuWebPartUserControl
    {
        protected CssRegistration cssId;

        protected Literal litMenu;
    }
}
