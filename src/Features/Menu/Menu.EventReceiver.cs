using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace SolvaRa.Features.Menu
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("eec702c6-b5c3-4a85-9ad4-4495f543f3c5")]
    public class MenuEventReceiver : SPFeatureReceiver
    {
        public MenuEventReceiver()
        {

        }

        /// <summary>
        /// Deletes the Language and Menu lists from the web that owns the feature, or from the root
        /// web for a site-scoped feature.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWeb web = null;
            
                if (properties.Feature.Parent is SPWeb)
                {
                    web = (SPWeb)properties.Feature.Parent;
                }
                else if (properties.Feature.Parent is SPSite)
                {
                    web = ((SPSite)properties.Feature.Parent).RootWeb;
                }
            
                try
                {
                    web.AllowUnsafeUpdates = true;

                    // A list that is already gone is skipped, so Menu is deleted even without
                    // Language.
                    SPList MyList = web.Lists.TryGetList("Language");
                    if (MyList != null)
                    {
                        MyList.Delete();
                        web.Update();
                    }


                    MyList = web.Lists.TryGetList("Menu");
                    if (MyList != null)
                    {
                        MyList.Delete();
                        web.Update();
                    }

                    web.AllowUnsafeUpdates = false;
                }
                catch (Exception ex)
                {
                    web.AllowUnsafeUpdates = false;
                    throw (new Exception("Lists not deleted.", ex));
                }
            
        }
    }
}
