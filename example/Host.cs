// The example host: plays SharePoint's part for the solution over the example site in site/. It
// creates an ASP.NET application over the site and loads the site's content into the SharePoint
// stand-in, then runs the steps on its command line in order: a page path renders that page and
// prints its HTML, "deactivate" deactivates the Menu feature, and --lang NAME sends NAME as the
// browser language of the pages that follow (en-US by default).
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Microsoft.SharePoint;
using SolvaRa.Features.Menu;

namespace SolvaRa.Example
{
    public class Host : MarshalByRefObject
    {
        private readonly SPSite site = SPSite.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Content.xml"));

        static void Main(string[] args)
        {
            string siteFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", siteFolder);
            string language = "en-US";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--lang") language = args[++i];
                else Console.WriteLine(host.Run(args[i], language));
            }
        }

        public string Run(string step, string language)
        {
            if (step == "deactivate")
            {
                try
                {
                    // A site-scoped feature, as web part features are: the site collection is its parent.
                    new MenuEventReceiver().FeatureDeactivating(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = site } });
                    return "Feature deactivated.";
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
            StringWriter page = new StringWriter();
            HttpRuntime.ProcessRequest(new Request(step, page, language));
            return page.ToString();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    class Request : SimpleWorkerRequest
    {
        private readonly string page, language;

        public Request(string page, TextWriter output, string language) : base(page, "", output)
        {
            this.page = page;
            this.language = language;
        }

        public override string GetKnownRequestHeader(int index)
        {
            return index == HeaderAcceptLanguage ? language : base.GetKnownRequestHeader(index);
        }

        // A page in a folder is that page, not a folder with path info after it.
        public override string GetFilePath()
        {
            return "/" + page;
        }
    }
}
