/*
 * Appends timestamped lines of text to a log file through a StreamWriter that the constructor
 * opens in append mode. The parameterless constructor maps a fixed Error.log path under the
 * layouts folder through the request's Server, and the other constructor takes a file path
 * directly.
 */
using System;
using System.IO;
using Microsoft.SharePoint;
using System.Web;

namespace SolvaRa
{
    class Log
    {
        /// <summary>
        /// Write closes this writer after flushing, so callers create a new Log for each message,
        /// as the menu control does.
        /// </summary>
        private StreamWriter writer;

        public Log()
        {
            try
            {
                string direccion = System.Web.HttpContext.Current.Server.MapPath("/_layouts/Minoza-Consulting/Menu Web Part/Log/Error.log");
                writer = new StreamWriter(direccion, true);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        public Log(string url)
        {
            try
            {
                writer = new StreamWriter(url, true);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the current time, then the text, then a blank line. Failed attempts are retried
        /// until the Minutes component of the time since the first attempt passes 5, and then the
        /// writer is closed and the error is rethrown.
        /// </summary>
        public void Write(string texto)
        {
            bool writen = false;
            DateTime start = DateTime.Now;
            while (writen == false)
            {
                try
                {
                    this.writer.WriteLine(DateTime.Now + " " + texto + "\r\n");
                    this.writer.Flush();
                    writen = true;   
                    Cerrar();
                }
                catch (Exception e)
                {
                    writen = false;
                    var diff = DateTime.Now - start;
                    if (diff.Minutes > 5)
                    {
                        Cerrar();
                        throw e;
                    }
                }
            }
        }

        public void Cerrar()
        {
            try
            {
                writer.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
        }


    }
}
