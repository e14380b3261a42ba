/*
 * Static helpers for SharePoint lists, list items, folders and users in the site of the current
 * HTTP request. Most methods read the request's web from HttpContext.Current and reopen its site
 * inside RunWithElevatedPrivileges, so the work runs with elevated rights rather than the
 * caller's. They set AllowUnsafeUpdates on the reopened web around the work. The item writers take
 * parallel lists of field names and values matched by index, and they do nothing when the two
 * counts differ. The query helpers take CAML strings, and each helper returns what it read through
 * variables captured by the elevated delegate, so every method must run during a web request.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;

namespace SolvaRa
{
    /// <summary>
    /// Holds only static methods and keeps no state, so every call resolves the site again from the
    /// current request.
    /// </summary>
    class FuncionesSharepoint
    {

        /// <summary>
        /// Reads the server file at rutaArchivo + "/" + Nombre fully into memory and stores it
        /// under the same name in folder carpeta of the web returned by OpenWeb() on the site
        /// reopened by ID, rather than the request's own web.
        /// </summary>
        public static void UploadFileToFolder(string rutaArchivo, string carpeta, string Nombre)
        {
            try
            {
                // The request's web is read before elevation, and only its Site.ID is used inside
                // the delegate, so the SPSite built there carries the elevated identity.
                SPWeb web = SPControl.GetContextWeb(HttpContext.Current);
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(web.Site.ID))
                    {
                        SPWeb Subwebsite = site.OpenWeb();
                        Subwebsite.AllowUnsafeUpdates = true;
                        // The folder is resolved once, before the retry loop, so an error on this
                        // line is not retried.
                        SPFolder FileLogger = Subwebsite.Folders[carpeta];
                        bool haSubido = false;
                        int intentos = 0;

                        // Retries a failed read or upload, a tenth of a second apart, and rethrows
                        // the error of the tenth attempt.
                        while (!haSubido)
                        {
                            try
                            {
                                FileStream Strm = File.OpenRead(rutaArchivo + "/" + Nombre);

                                // The buffer is sized from the stream length so the whole file is
                                // taken in a single Read call.
                                byte[] ByReadContent = new byte[Strm.Length];
                                Strm.Read(ByReadContent, 0, (Int32)Strm.Length);
                                Strm.Close();

                                // Passing true replaces a file that already has this name in the
                                // folder.
                                FileLogger.Files.Add(Nombre, ByReadContent, true);
                                FileLogger.Update();
                                haSubido = true;

                            } catch
                            {
                                haSubido = false;
                                // intentos counts failures: the first failure makes it 1, so nine
                                // sleeps of 100 ms happen before the tenth failure leaves the
                                // loop.
                                if (++intentos == 10) throw;
                                System.Threading.Thread.Sleep(100);
                            }

                        }

                        Subwebsite.AllowUnsafeUpdates = false;
                    }
                });
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the item with the given ID from list sListName in the request's web, read with
        /// elevated rights and handed out through the captured variable Item.
        /// </summary>
        public static SPListItem getItemFromList(int id, string sListName)
        {
            SPListItem Item = null;
            SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(spWeb.Site.ID))
                {
                    using (SPWeb Subwebsite = site.OpenWeb(spWeb.ID))
                    {
                        Subwebsite.AllowUnsafeUpdates = true;
                        // This indexes Lists by title, and an unknown title throws here instead of
                        // giving null.
                        SPList Lista = Subwebsite.Lists[sListName];

                        // An ID that has no item throws instead of leaving Item null.
                        Item = Lista.GetItemById(id);
                        Subwebsite.AllowUnsafeUpdates = false;
                    }
                }
            });
            return Item;
        }

        /// <summary>
        /// Creates one item in list lista by setting field paramNames[i] to paramValues[i] at each
        /// index, then returns true; for example, names [Title, Level] with values [Home, 1] give
        /// Title=Home and Level=1. Returns false without touching SharePoint when the two lists
        /// differ in length.
        /// </summary>
        public static bool AddItemToList(string lista, List<string> paramValues, List<string> paramNames)
        {
            if (paramValues.Count == paramNames.Count)
            {
                SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(spWeb.Site.ID))
                    {
                        using (SPWeb Subwebsite = site.OpenWeb(spWeb.ID))
                        {
                            Subwebsite.AllowUnsafeUpdates = true;
                            SPList List = Subwebsite.Lists[lista];
                            SPListItem item = List.Items.Add();
                            int j = 0;
                            try
                            {
                                for (j = 0; j < paramNames.Count; j++)
                                {
                                    item[paramNames[j]] = paramValues[j];
                                }
                            }
                            catch (Exception e)
                            {
                                // j still holds the index whose assignment failed, so the new
                                // error names that field; the item is never updated, so nothing is
                                // saved.
                                throw new Exception(e.ToString() + "-----NombreParametro: " + paramNames[j]);
                            }
                            // The field values set above stay in memory until this Update stores
                            // the new item.
                            item.Update();
                            Subwebsite.AllowUnsafeUpdates = false;
                        }
                    }
                });
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Works like AddItemToList but returns the new item's ID instead of a flag, or -1 when the
        /// two lists differ in length.
        /// </summary>
        public static int AddItemToListID(string lista, List<string> paramValues, List<string> paramNames)
        {
            int id = -1;
            if (paramValues.Count == paramNames.Count)
            {
                SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(spWeb.Site.ID))
                    {
                        using (SPWeb Subwebsite = site.OpenWeb(spWeb.ID))
                        {
                            Subwebsite.AllowUnsafeUpdates = true;
                            SPList List = Subwebsite.Lists[lista];
                            SPListItem item = List.Items.Add();
                            int j = 0;
                            try
                            {
                                for (j = 0; j < paramNames.Count; j++)
                                {
                                    item[paramNames[j]] = paramValues[j];
                                }
                            }
                            catch (Exception e)
                            {
                                throw new Exception(e.ToString() + "-----NombreParametro: " + paramNames[j]);
                            }
                            item.Update();
                            // The ID is read only after Update, which is when the new item gets
                            // its ID.
                            id = int.Parse(item["ID"].ToString());
                            Subwebsite.AllowUnsafeUpdates = false;
                        }
                    }
                });
            }
            return id;
        }

        /// <summary>
        /// Sets the given fields on the item with ID id in list lista and returns true, or returns
        /// false without opening anything when names and values differ in length.
        /// </summary>
        public static bool UpdateItem(string lista, List<string> paramValues, List<string> paramNames, int id)
        {
            SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);
            if (paramValues.Count == paramNames.Count)
            {
                SPWeb web = null;
                SPSite site = null;
                // The delegate only opens the site and its web under elevation; the edits below run
                // after RunWithElevatedPrivileges returns, on that elevated web, and both are
                // disposed at the end.
                SPSecurity.CodeToRunElevated elevatedSPSite = delegate()
                {
                    // The site is reopened here by URL, not by ID, and site and web go into the
                    // outer variables so they can be used after the delegate returns.
                    site = new SPSite(spWeb.Site.Url);
                    web = site.OpenWeb();
                };

                try
                {
                    SPSecurity.RunWithElevatedPrivileges(elevatedSPSite);

                    web.AllowUnsafeUpdates = true;
                    SPList List = web.Lists[lista];
                    SPListItem item = List.GetItemById(id);
                    for (int i = 0; i < paramNames.Count; i++)
                    {
                        item[paramNames[i]] = paramValues[i];
                    }
                    item.Update();
                    web.AllowUnsafeUpdates = false;

                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // web and site stay null if opening them failed, so disposal is skipped then.
                    if (web != null)
                    {
                        web.Dispose();
                    }
                    if (site != null)
                    {
                        site.Dispose();
                    }
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Deletes the item with ID id from list lista. The delegate only opens the site and web
        /// under elevation, the deletion runs after it on that web, and the finally block disposes
        /// whichever of the two was opened.
        /// </summary>
        public static void DeleteItem(string lista, int id)
        {
            SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);
            SPWeb web = null;
            SPSite site = null;
            SPSecurity.CodeToRunElevated elevatedSPSite = delegate()
            {
                site = new SPSite(spWeb.Site.Url);
                web = site.OpenWeb();
            };

            try
            {
                SPSecurity.RunWithElevatedPrivileges(elevatedSPSite);

                web.AllowUnsafeUpdates = true;
                SPList List = web.Lists[lista];
                SPListItem item = List.GetItemById(id);
                // Delete removes the item at once, so no Update call follows.
                item.Delete();
                web.AllowUnsafeUpdates = false;

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (web != null)
                {
                    web.Dispose();
                }
                if (site != null)
                {
                    site.Dispose();
                }
            }

        }

        /// <summary>
        /// Looks up username in AllUsers of the request's web under elevation and returns the
        /// matching SPUser; the indexer matches by login name.
        /// </summary>
        public static SPUser getUser(string username)
        {
            SPUser user = null;
            SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(spWeb.Site.ID))
                {
                    using (SPWeb Subwebsite = site.OpenWeb(spWeb.ID))
                    {
                        user = Subwebsite.AllUsers[username];
                    }
                }
            });
            return user;
        }

        /// <summary>
        /// Reads the posted file of fileUpload fully into memory, attaches it to the item with ID
        /// id in list lista under its bare file name, and saves the item.
        /// </summary>
        public static void AniadirAdjunto(int id, FileUpload fileUpload, string lista)
        {
            SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(spWeb.Site.ID))
                {
                    using (SPWeb Subwebsite = site.OpenWeb(spWeb.ID))
                    {
                        Subwebsite.AllowUnsafeUpdates = true;

                        Stream fStream = fileUpload.PostedFile.InputStream;
                        byte[] contents = new byte[fStream.Length];

                        fStream.Read(contents, 0, (int)fStream.Length);

                        fStream.Close();
                        fStream.Dispose();

                        SPList spList = Subwebsite.Lists[lista];

                        SPListItem item = spList.GetItemById(id);

                        SPAttachmentCollection attachments = item.Attachments;
                        // Path.GetFileName drops any directory part sent with the posted name, so
                        // C:\docs\a.pdf becomes a.pdf.
                        String fileName = Path.GetFileName(fileUpload.PostedFile.FileName);
                        // The attachment is stored by the item's Update on the next line.
                        attachments.Add(fileName, contents);
                        item.Update();
                        Subwebsite.AllowUnsafeUpdates = false;
                    }
                }
            });
        }

        /// <summary>
        /// Works like AddItemToList but returns the created item, or null when the two lists differ
        /// in length; a failing field assignment here is not wrapped with the field's name.
        /// </summary>
        public static SPListItem AddItemToListItem(string lista, List<string> paramValues, List<string> paramNames)
        {
            SPListItem item = null;
            if (paramValues.Count == paramNames.Count)
            {
                SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(spWeb.Site.ID))
                    {
                        using (SPWeb Subwebsite = site.OpenWeb(spWeb.ID))
                        {

                            Subwebsite.AllowUnsafeUpdates = true;
                            SPList List = Subwebsite.Lists[lista];
                            item = List.Items.Add();
                            for (int i = 0; i < paramNames.Count; i++) item[paramNames[i]] = paramValues[i];
                            item.Update();
                            Subwebsite.AllowUnsafeUpdates = false;
                        }
                    }
                });
            }
            return item;
        }
        
        /// <summary>
        /// Returns the first item of list sListName whose Title equals title, or null when no item
        /// matches.
        /// </summary>
        public static SPListItem getItemFromList(string title, string sListName)
        {
            SPListItem Item = null;
            SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(spWeb.Site.ID))
                {
                    using (SPWeb Subwebsite = site.OpenWeb(spWeb.ID))
                    {
                        Subwebsite.AllowUnsafeUpdates = true;
                        SPList Lista = Subwebsite.Lists[sListName];
                        SPQuery queryItems = new SPQuery();
                        // SecurityElement.Escape turns XML-special characters into entities, so a
                        // title such as A&B becomes A&amp;B and stays valid inside the CAML Value
                        // element.
                        queryItems.Query = "<Where><Eq><FieldRef Name='Title' /><Value Type='Text'>" + System.Security.SecurityElement.Escape(title) + "</Value></Eq></Where>";
                        SPListItemCollection items = Lista.GetItems(queryItems);

                        // When several items match, only the first one in the query's result order
                        // is kept.
                        if (items.Count > 0)
                        {
                            Item = items[0];
                        }
                        Subwebsite.AllowUnsafeUpdates = false;
                    }
                }
            });
            return Item;
        }

        /// <summary>
        /// Returns all items of list sListName through the list's Items collection, read under
        /// elevation.
        /// </summary>
        public static SPListItemCollection getItemsFromList(string sListName)
        {
            SPListItemCollection Items = null;
            SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(spWeb.Site.ID))
                {
                    using (SPWeb Subwebsite = site.OpenWeb(spWeb.ID))
                    {
                        Subwebsite.AllowUnsafeUpdates = true;
                        SPList Lista = Subwebsite.Lists[sListName];

                        Items = Lista.Items;
                        Subwebsite.AllowUnsafeUpdates = false;
                    }
                }
            });
            return Items;
        }

        /// <summary>
        /// Runs queryFilter as the SPQuery's Query, which is a Where fragment with an optional
        /// OrderBy and no outer Query element, and returns the matching items.
        /// </summary>
        public static SPListItemCollection getItemsFromList(string sListName, string queryFilter)
        {
            SPListItemCollection Items = null;
            SPWeb spWeb = SPControl.GetContextWeb(HttpContext.Current);

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(spWeb.Site.ID))
                {
                    using (SPWeb Subwebsite = site.OpenWeb(spWeb.ID))
                    {
                        Subwebsite.AllowUnsafeUpdates = true;
                        SPList Lista = Subwebsite.Lists[sListName];
                        SPQuery queryItems = new SPQuery();
                        // The string is used as given, so callers must escape any values they put
                        // into it.
                        queryItems.Query = queryFilter;
                        Items = Lista.GetItems(queryItems);
                        Subwebsite.AllowUnsafeUpdates = false;
                    }
                }
            });
            return Items;
        }
    }
}
