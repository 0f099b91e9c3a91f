/*
 * Drives a WPF WebBrowser so that it shows a page whose URL comes from app config, and falls back
 * to a local HTML file under StaticHTML when that page cannot be reached. LoadDynamicPage must run
 * first, because it stores the page key and URL that GetURL and the navigation handlers read
 * later. The owner forwards the browser's Navigated, LoadCompleted and Navigating events to the
 * matching methods. Navigating keeps the browser on the configured address and opens other http or
 * https links in external processes, which Dispose kills. Known error-page titles trigger the same
 * local fallback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Runtime.InteropServices;
using DorvaRel.Models;

namespace DorvaRel.Helper
{
    public class WebBrowserExtension : IDisposable
    {
        #region Variables

        /// <summary>
        /// Processes started for external links; Dispose kills them.
        /// </summary>
        private List<Process> _processes = new List<Process>();
        /// <summary>
        /// The configured page URL, replaced by the local file path once the fallback runs;
        /// Navigating compares every new URI against it.
        /// </summary>
        private string _url;
        TracerX.Logger _log;
        /// <summary>
        /// Selects both the appSettings key for the URL and the local fallback file.
        /// </summary>
        DynamicServerPageKeysEnum _dynamicServerPageKeysEnum; 

        #endregion

        /// <summary>
        /// Suppresses the browser's dialogs, then loads the local page when the document title is
        /// one of the browser's error-page titles.
        /// </summary>
        public void WebBrowser_Navigated(WebBrowser webBrowser, object sender, NavigationEventArgs e)
        {
            SetSilent(webBrowser, true); // make it silent
            if (webBrowser.Document != null && ((mshtml.HTMLDocument)webBrowser.Document) != null)
            {
                string title = ((mshtml.HTMLDocument)webBrowser.Document).nameProp.Trim();
                if (title == "Navigation Canceled" || title == "Page Not Found" || title == "This page can’t be displayed" || title == "This program cannot display the webpage")
                {
                    LoadStaticHtmlPage(webBrowser);
                }
            }
        }

        public void WebBrowser_LoadCompleted(WebBrowser webBrowser, object sender, NavigationEventArgs e)
        {
            # region Check Whether its a SPA
            // No document after loading means nothing usable arrived, so the local page is shown.
            if (webBrowser.Document == null)
            {
                LoadStaticHtmlPage(webBrowser);
            }
            else
            {
                # region Navigaton Canceled
                if (webBrowser.Document != null && ((mshtml.HTMLDocument)webBrowser.Document) != null)
                {
                    string title = ((mshtml.HTMLDocument)webBrowser.Document).nameProp.Trim();
                    if (title == "Navigation Canceled" || title == "Page Not Found" || title == "This page can’t be displayed" || title == "This program cannot display the webpage")
                    {
                        LoadStaticHtmlPage(webBrowser);
                    } 
                } 
                #endregion
            } 
            #endregion
        }

        /// <summary>
        /// Cancels any URI whose trimmed, lower-cased text does not contain _url. A cancelled
        /// absolute http or https URI is handed to the shell through Process.Start; other schemes
        /// are simply dropped. Process.Start returns null when no new process is started, so only
        /// new processes are tracked. Launch errors are ignored. _url must already be set, or Trim
        /// throws on null.
        /// </summary>
        public void WebBrowser_Navigating(WebBrowser webBrowser, object sender, NavigatingCancelEventArgs e)
        {
            #region Validation

            if (!e.Uri.ToString().Trim().ToLower().Contains(_url.Trim().ToLower()))
            {
                e.Cancel = true;

                if (!e.Uri.IsAbsoluteUri || (e.Uri.Scheme != Uri.UriSchemeHttp && e.Uri.Scheme != Uri.UriSchemeHttps))
                    return;

                ProcessStartInfo si = new ProcessStartInfo();
                si.FileName = e.Uri.AbsoluteUri;
                try
                {
                    Process p = Process.Start(si);
                    if (p != null)
                        _processes.Add(p);

                }
                catch
                {
                }

            } 
            #endregion
        }

        /// <summary>
        /// Reads the URL from appSettings under the enum's name and probes it with a blocking HTTP
        /// request. It navigates only when the status is 200 and the final path after redirects
        /// does not contain "404"; otherwise it shows the local page. Error statuses make
        /// GetResponse throw WebException, and a missing key leaves an empty URL that
        /// WebRequest.Create rejects; both are caught, logged and answered with the local page. The
        /// dispatcher helper lets this run off the UI thread.
        /// </summary>
        public void LoadDynamicPage(WebBrowser webBrowser, DynamicServerPageKeysEnum dynamicServerPageKeysEnum)
        {
            try
            {
                _dynamicServerPageKeysEnum = dynamicServerPageKeysEnum;


                _url = Utility.ReadFromConfig(_dynamicServerPageKeysEnum.ToString());
                HttpWebRequest HttpWebReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(_url);

                using (var HttpWebRes = (System.Net.HttpWebResponse)HttpWebReq.GetResponse())
                {

                    if (HttpWebRes != null && HttpWebRes.StatusCode == HttpStatusCode.OK && HttpWebRes.ResponseUri != null && !(HttpWebRes.ResponseUri.AbsolutePath.Contains("404")))
                    {
                        UseDispatcherIfNeccessary(webBrowser, () => webBrowser.Navigate(new Uri(_url)));

                    }
                    else
                    {
                        LoadStaticHtmlPage(webBrowser);

                    }
                }


            }
            catch (Exception ex)
            {
                if (_log == null)
                    _log = MelretroAppContainer.ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;
                _log.Error($"Failed to load Dynamic HTML page. {ex.Message}", ex.StackTrace);
                LoadStaticHtmlPage(webBrowser);
            }
        }

        /// <summary>
        /// Runs the action directly on the UI thread, or blocks on Dispatcher.Invoke when called
        /// from another thread.
        /// </summary>
        private void UseDispatcherIfNeccessary(WebBrowser webBrowser, Action actionToBeExecuted)
        {
            if (webBrowser.Dispatcher.CheckAccess())
            {
                actionToBeExecuted.Invoke();
            }
            else
            {
                webBrowser.Dispatcher.Invoke(actionToBeExecuted);
            }
        }

        /// <summary>
        /// Navigates to the local file for the current key only when that file exists; otherwise
        /// the browser keeps what it shows. Backslashes become forward slashes and the path becomes
        /// _url, so Navigating compares later URIs against the local file.
        /// </summary>
        private void LoadStaticHtmlPage(WebBrowser webBrowser)
        {
            try
            {
                string configurlFilePath = GetURL();


                if (File.Exists(configurlFilePath))
                {
                    this._url = configurlFilePath.Replace("\\", "/");
                    UseDispatcherIfNeccessary(webBrowser, () => webBrowser.Navigate(new Uri(_url)));

                }
            }
            catch (Exception ex)
            {
                if (_log == null)
                    _log = MelretroAppContainer.ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;
                _log.Error($"Failed to load  HTML page. {ex.Message}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the fallback path under the application's base directory; a key not handled here
        /// returns an empty string, which File.Exists rejects.
        /// </summary>
        private string GetURL()
        {
            string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string configurlFilePath = String.Empty;
            switch (_dynamicServerPageKeysEnum)
            {
                case DynamicServerPageKeysEnum.LevelUpPage:
                    configurlFilePath = $"{appDirectory}StaticHTML\\sqlqsoptimizer-levelup.htm";
                    break;
                case DynamicServerPageKeysEnum.ResourcesPage:
                    configurlFilePath = $"{appDirectory}StaticHTML\\sqlqsoptimizer-resources.htm";
                    break;
                case DynamicServerPageKeysEnum.MoreFreeToolsPage:
                    configurlFilePath = $"{appDirectory}StaticHTML\\sqlqsoptimizer-morefreetools.htm";
                    break;
            }
            return configurlFilePath;
        }
        /// <summary>
        /// Gets the underlying browser object through the document's COM service provider and sets
        /// its Silent property, which stops the browser from showing script-error and similar
        /// dialogs. It does nothing while Document is null or does not expose the service provider.
        /// </summary>
        private void SetSilent(WebBrowser browser, bool silent)
        {
            if (browser == null) throw new ArgumentNullException("browser");

            // get an IWebBrowser2 from the document
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Kills each process started for an external link that is still running and releases its handle.
        /// </summary>
        public void Dispose()
        {
            foreach (var process in _processes)
            {
                if (!process.HasExited)
                    process.Kill();
                process.Dispose();
            }
        }

        /// <summary>
        /// COM IServiceProvider declaration; PreserveSig returns the HRESULT as an int instead of
        /// turning failures into exceptions.
        /// </summary>
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid,
                [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        #endregion
    }
}
