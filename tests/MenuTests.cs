/*
 * Tests the Menu feature end to end. Two tests run the example host under mono as a separate
 * process and check what it prints, and the third calls the feature receiver directly on the
 * in-memory site. The host prints each step's result in order, so the first test splits the output
 * at </html> to get one piece per page.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using SolvaRa.Features.Menu;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Four folders up from the test binaries; the host's Example.exe sits in the site's bin
    /// folder.
    /// </summary>
    static readonly string site = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/site/");

    /// <summary>Runs the example host with these steps, as README does, and returns what it prints.</summary>
    static string Run(string steps)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + site + "bin/Example.exe\" " + steps) { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process host = Process.Start(start))
        {
            // Reading all output before WaitForExit keeps the host from blocking on a full output
            // pipe.
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return output;
        }
    }

    [Fact]
    public void TheMenuIsDrawnInTheRequestsLanguage()
    {
        // pages[0] and pages[1] use the default en-US, pages[2] uses es-ES and pages[3] uses
        // fr-FR.
        string[] pages = Run("default.aspx products/widgets.aspx --lang es-ES default.aspx --lang fr-FR default.aspx").Split(new[] { "</html>" }, StringSplitOptions.None);
        // On default.aspx Home is selected, the & in the title is HTML-encoded, and Widgets is
        // drawn as a subnav under Products.
        Assert.Contains("<ul class=\"menu\"> <li class='static selected'><a class='static selected menu-item' href='http://127.0.0.1/default.aspx'>Home</a></li> <li class='static'><a class='static menu-item' href='http://127.0.0.1/products.aspx'>Products &amp; Services</a><ul class='subnav'><li><a href='http://127.0.0.1/products/widgets.aspx'>Widgets</a></li></ul></li></ul>", pages[0]);
        // On products/widgets.aspx the parent entry, Products, is the one marked selected.
        Assert.Contains("<li class='static'><a class='static menu-item' href='http://127.0.0.1/default.aspx'>Home</a></li> <li class='static selected'><a class='static selected menu-item' href='http://127.0.0.1/products.aspx'>Products &amp; Services</a>", pages[1]);
        Assert.Contains(">Inicio</a></li> <li class='static'><a class='static menu-item' href='http://127.0.0.1/products.aspx'>Productos</a><ul class='subnav'><li><a href='http://127.0.0.1/products/widgets.aspx'>Artilugios</a></li></ul></li></ul>", pages[2]);
        Assert.Contains("<ul class=\"menu\"></ul>", pages[3]);
    }

    [Fact]
    public void DeactivatingTheFeatureDeletesTheListsSoThePageLogsItsErrorAndDeactivatingAgainSucceeds()
    {
        string log = site + "_layouts/Minoza-Consulting/Menu Web Part/Log/Error.log";
        // The log may already hold lines from earlier runs, so only the lines after its current
        // count are checked.
        int lines = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
        // The first deactivate deletes the lists, so default.aspx fails with an alert, and the
        // second deactivate must still succeed with the lists gone.
        string output = Run("deactivate default.aspx deactivate").Trim();
        Assert.StartsWith("Feature deactivated.", output);
        Assert.Contains("alert('An error has occurred in the application');", output);
        Assert.EndsWith("Feature deactivated.", output);
        Assert.Contains(File.ReadAllLines(log).Skip(lines), l => l.Contains(": Error -> ") && l.Contains("'Language'"));
    }

    [Fact]
    public void DeactivatingOnAWebDeletesTheMenuListWhenLanguageIsAlreadyGone()
    {
        SPWeb web = SPSite.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content.xml")).RootWeb;
        // Language is gone before deactivation, and the receiver, given a web as its parent this
        // time, must still delete Menu.
        web.Lists["Language"].Delete();
        new MenuEventReceiver().FeatureDeactivating(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = web } });
        Assert.False(web.Lists.ContainsKey("Language") || web.Lists.ContainsKey("Menu"));
    }
}
