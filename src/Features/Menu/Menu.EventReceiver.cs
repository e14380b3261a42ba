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

                    // Language goes first; if it is missing, the exception means Menu is not
                    // deleted either.
                    SPList MyList = web.Lists["Language"];
                    MyList.Delete();
                    web.Update();


                    MyList = web.Lists["Menu"];
                    MyList.Delete();
                    web.Update();

                    web.AllowUnsafeUpdates = false;
                }
                catch (Exception)
                {
                    // Every failure, not only a missing list, is reported with this message.
                    throw (new Exception("List not exist."));
                }
            
        }
    }
}
