// Stand-in for SharePoint 2010's server object model (Microsoft.SharePoint.dll): one site held in
// memory, loaded from an XML content file. Only the members that the solution calls are here.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal static Guid siteId;
        private static SPWeb siteRootWeb;
        internal static string siteUrl;

        /// <summary>
        /// The stand-in's own entry point: loads the site's root web (lists with their columns and
        /// items, users, folders) from the content file.
        /// </summary>
        public static SPSite Load(string contentFile)
        {
            XElement content = XElement.Load(contentFile);
            siteId = Guid.NewGuid();
            siteRootWeb = new SPWeb();
            foreach (XElement l in content.Elements("List"))
            {
                SPList list = new SPList(siteRootWeb, (string)l.Attribute("Fields"));
                siteRootWeb.Lists.Add((string)l.Attribute("Title"), list);
                foreach (XElement i in l.Elements("Item"))
                {
                    SPListItem item = list.Items.Add();
                    foreach (XAttribute a in i.Attributes()) item[a.Name.LocalName] = a.Value;
                    item.Update();
                }
            }
            foreach (XElement u in content.Elements("User"))
                siteRootWeb.AllUsers.Add((string)u.Attribute("LoginName"), new SPUser((string)u.Attribute("LoginName")));
            foreach (XElement f in content.Elements("Folder"))
                siteRootWeb.Folders.Add((string)f.Attribute("Url"), new SPFolder());
            return new SPSite(siteId);
        }

        public SPSite(Guid id) { }

        public SPSite(string url) { }

        public Guid ID { get { return siteId; } }

        public string Url { get { return siteUrl; } }

        public SPWeb RootWeb { get { return siteRootWeb; } }

        public SPWeb OpenWeb() { return siteRootWeb; }

        public SPWeb OpenWeb(Guid id) { return siteRootWeb; }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        public Guid ID { get; } = Guid.NewGuid();
        public SPSite Site { get { return new SPSite(SPSite.siteId); } }
        public SPListCollection Lists { get; } = new SPListCollection();
        public Dictionary<string, SPFolder> Folders { get; } = new Dictionary<string, SPFolder>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, SPUser> AllUsers { get; } = new Dictionary<string, SPUser>(StringComparer.OrdinalIgnoreCase);
        public bool AllowUnsafeUpdates { get; set; }

        public void Update() { }

        public void Dispose() { }
    }

    /// <summary>A web's lists, by title.</summary>
    public class SPListCollection : Dictionary<string, SPList>
    {
        public SPListCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>The list with this title, or null when there is none.</summary>
        public SPList TryGetList(string title)
        {
            SPList list;
            TryGetValue(title, out list);
            return list;
        }
    }

    public class SPFolder
    {
        public SPFileCollection Files { get; } = new SPFileCollection();

        public void Update() { }
    }

    /// <summary>A folder's files, by name, with their bytes.</summary>
    public class SPFileCollection : Dictionary<string, byte[]>
    {
        public void Add(string name, byte[] content, bool overwrite)
        {
            if (!overwrite && ContainsKey(name)) throw new ArgumentException("A file named " + name + " already exists.");
            this[name] = content;
        }
    }

    public class SPUser
    {
        public SPUser(string loginName) { LoginName = loginName; }

        public string LoginName { get; }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated code) { code(); }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    public class SPFeature
    {
        /// <summary>The SPWeb or SPSite that the feature is activated on; the host sets it.</summary>
        public object Parent { get; set; }
    }
}
