/*
 * Builds a two-level navigation menu as HTML in the litMenu literal from the Menu list. On first
 * load it maps the thread's culture name to a language through the Language list. It then fetches
 * the active level-1 entries in that language ordered by Position and renders each one with its
 * active level-2 children. An entry is marked selected when its DestinationURL is the current page
 * or when the current page's level-2 entry has it as parent. Any error shows a browser alert and
 * writes the exception to the log.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using SolvaRa;
using System.Collections.Generic;
using System.Threading;
using System.Web;

namespace SolvaRa.MenuWebPart
{
    public partial class MenuWebPartUserControl : UserControl
    {
        private string listaMenu="Menu";
        /// <summary>
        /// Taken from the request context when the control is created, and used only for its site
        /// URL.
        /// </summary>
        private SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);
        /// <summary>
        /// Set in Page_Load from the Language list and used as the lookup value in every Menu
        /// query, so it must be set before getElementosMenu or PintaMenu run.
        /// </summary>
        private string idioma;
        private string cultura;
        protected void Page_Load (object sender, EventArgs e)
        {
            try
            {
                cultura = Thread.CurrentThread.CurrentCulture.Name;
                // The menu is built only on the first request, not on postbacks.
                if (!IsPostBack)
                {
                        // The culture name, such as en-US, is compared with the Culture field as
                        // text.
                        string queryCultura = "<Where><Eq><FieldRef Name='Culture' /><Value Type='Text'>" + cultura + "</Value></Eq></Where>";
                        SPListItemCollection Items = FuncionesSharepoint.getItemsFromList("Language", queryCultura);
                        if (Items.Count>0)
                        {
                            // The Language field of the first matching row becomes idioma; when no
                            // row matches, no menu is rendered.
                            idioma = FuncionesSharepoint.getItemsFromList("Language", queryCultura)[0]["Language"].ToString();
                            SPListItemCollection itemsMenu = getElementosMenu();
                            foreach (SPListItem itemMenu in itemsMenu)
                            {
                                PintaMenu(itemMenu);
                            }
                        }
                }
                
            }
            catch (Exception ex)
            {
                // With a fixed key, at most one such alert script is registered for the page.
                Page.ClientScript.RegisterStartupScript(this.GetType(), "Mensaje", "alert('An error has occurred in the application');", true);
                Log l = new Log();
                l.Write(DateTime.Now.ToString() + ": Error -> " + ex.ToString());
            }
        }

        protected SPListItemCollection getElementosMenu()
        {
            // CAML And takes exactly two conditions, so Level = 1, Active = true and Language =
            // idioma are nested as two And pairs; results are sorted by Position in ascending
            // order.
            string queryFilter = "<Where><And><Eq><FieldRef Name='Level' /><Value Type='Number'>1</Value></Eq><And><Eq><FieldRef Name='Active' /><Value Type='Boolean'>1</Value></Eq><Eq><FieldRef Name='Language' /><Value Type='Lookup'>" + idioma + "</Value></Eq></And></And></Where><OrderBy><FieldRef Name='Position' Ascending='True' /></OrderBy>";

            SPListItemCollection Items = FuncionesSharepoint.getItemsFromList(listaMenu, queryFilter);

            return Items;
        }

        protected void PintaMenu (SPListItem itemMenu)
        {
            // Turns the request URL, without its query string, into a site-relative path without the
            // leading slash, in lower case, to compare it with DestinationURL.
            string url =Request.Url.ToString().Split('?')[0].ToLower().Replace(spWeb.Site.Url.ToLower(),string.Empty).Remove(0,1);

            #region obtenemos el enlace de container
            // Finds an active level-2 entry in this language whose DestinationURL is the current
            // page, to learn which top entry the page belongs to.
            string queryFilter = "<Where><And><Eq><FieldRef Name='Level' /><Value Type='Number'>2</Value></Eq><And><Eq><FieldRef Name='Language' /><Value Type='Lookup'>" + idioma + "</Value></Eq><And><Eq><FieldRef Name='Active' /><Value Type='Boolean'>1</Value></Eq><Eq><FieldRef Name='DestinationURL' /><Value Type='Text'>" + System.Security.SecurityElement.Escape(url.ToLower()) + "</Value></Eq></And></And></And></Where>";
            SPListItemCollection Items = FuncionesSharepoint.getItemsFromList(listaMenu, queryFilter);
            #endregion
            bool breadcrum=false;

            if (Items.Count > 0)
            {
                // A lookup value read as text has the form id;#title, so splitting on # and taking
                // index 1 gives the parent's title; 4;#Products gives Products, which is compared
                // with this entry's Title.
                if (Items[0]["ParentCategory"].ToString().Split('#')[1] == itemMenu["Title"].ToString())
                    breadcrum = true;
            }

            // Selects the active level-2 entries in this language whose ParentCategory lookup is
            // this top entry's title, in Position order.
            queryFilter = "<Where><And><Eq><FieldRef Name='Level' /><Value Type='Number'>2</Value></Eq><And><Eq><FieldRef Name='Active' /><Value Type='Boolean'>1</Value></Eq><And><Eq><FieldRef Name='Language' /><Value Type='Lookup'>" + idioma + "</Value></Eq><Eq><FieldRef Name='ParentCategory' /><Value Type='Lookup'>" + System.Security.SecurityElement.Escape(Convert.ToString(itemMenu["Title"])) + "</Value></Eq></And></And></And></Where><OrderBy><FieldRef Name='Position' Ascending='True' /></OrderBy>";

            SPListItemCollection MenuSubItems = FuncionesSharepoint.getItemsFromList(listaMenu, queryFilter);

            string itemMenuUrl = itemMenu["DestinationURL"].ToString().ToLower();


            // The entry is selected either when the page is its own destination or when one of its
            // children is.
            if (url == itemMenuUrl || breadcrum)
            {
                litMenu.Text += " <li class='static selected'><a class='static selected menu-item' href='" + SPHttpUtility.HtmlEncode(spWeb.Site.Url + "/" + Convert.ToString(itemMenu["DestinationURL"])) + "'>" + SPHttpUtility.HtmlEncode(Convert.ToString(itemMenu["Title"])) + "</a>";
            }
            else
            {
                litMenu.Text += " <li class='static'><a class='static menu-item' href='" + SPHttpUtility.HtmlEncode(spWeb.Site.Url + "/" + Convert.ToString(itemMenu["DestinationURL"])) + "'>" + SPHttpUtility.HtmlEncode(Convert.ToString(itemMenu["Title"])) + "</a>";
            }

            if (MenuSubItems.Count > 0)
            {
                litMenu.Text += "<ul class='subnav'>";
                foreach (SPListItem MenuSubItem in MenuSubItems)
                {
                    // Child links get no class, and every URL and title is HTML-encoded before it
                    // goes into the markup.
                    litMenu.Text += "<li><a href='" + SPHttpUtility.HtmlEncode(spWeb.Site.Url + "/" + Convert.ToString(MenuSubItem["DestinationURL"])) + "'>" + SPHttpUtility.HtmlEncode(Convert.ToString(MenuSubItem["Title"])) + "</a></li>";
                }
                litMenu.Text += "</ul>";
            }
            // Closes the li opened above after any sub-list, so the children nest inside their
            // parent.
            litMenu.Text += "</li>";
        }

  

       
    }
}
