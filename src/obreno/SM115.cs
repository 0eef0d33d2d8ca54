/*
 * Runs as an Internet Explorer browser helper object. SetSite receives the browser and subscribes
 * to its document-complete and before-navigate events. When a loaded page's URL matches the
 * file-page pattern, it injects two embedded scripts and hooks the page's rerun button. It then
 * calls GetData, which fetches pick-code info over HTTP and runs the reply, inserted into an
 * embedded script template, inside the page. The handlers and GetData share the document field, so
 * GetData depends on a handler having set it first. At COM registration, the class GUID is added
 * as a key under the browser-helper-object registry path or removed from it.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Net;

using SHDocVw;
using mshtml;
using Microsoft.Win32;

namespace obreno {
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]
    public interface IObjectWithSite
    {
        [PreserveSig]
        int SetSite([MarshalAs(UnmanagedType.IUnknown)]object site);

        [PreserveSig]
        int GetSite(ref Guid guid, out IntPtr ppvSite);
    }

    [ClassInterface(ClassInterfaceType.None), ProgId("sm115"), Guid("3A624818-A3DB-4434-9D23-335D49944D01"), ComVisible(true)]
    public partial class sm115 : IObjectWithSite {

        public static string BHOKEYNAME = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects";
        private WebBrowser webBrowser;
        /// <summary>
        /// Decides which URLs get scripts injected and data fetched, both in OnDocumentComplete and
        /// again in GetData.
        /// </summary>
        private Regex regex_115 = new Regex(@".*\/u.115.com\/file\/.*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private Regex regex_code = new Regex(@".*\/(.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private HTMLDocument document;
        public void OnDocumentComplete(object pDisp, ref object URL) {
            if (regex_115.IsMatch(URL.ToString())) {
                document = (HTMLDocument)webBrowser.Document;

                document.parentWindow.execScript(obreno.BHO.Resource1.sm115, "javascript");
                document.parentWindow.execScript(obreno.BHO.Resource1.JSON, "javascript");

                // The button lookup comes after both scripts have run, so an element they add to
                // the page can be found.
                IHTMLElement _BtnInsert = document.getElementById("sm115rerun");
                // The browser invokes the wrapper's Call on click, which forwards the current
                // event to _BtnInsert_onclick.
                Manager.DHTMLEventHandler btnEvtHndlr = new Manager.DHTMLEventHandler(document);
                btnEvtHndlr.Handler += new Manager.DHTMLEvent(_BtnInsert_onclick);
                ((DispHTMLButtonElement)_BtnInsert).onclick = btnEvtHndlr;

                GetData(URL.ToString());
            }
        }

        public void _BtnInsert_onclick(IHTMLEventObj ele) {
            // Reads the window's current location rather than the URL captured at load, so GetData
            // uses whatever address the page shows now.
            GetData (((HTMLDocument)webBrowser.Document).parentWindow.location.toString());
        }

        public void GetData(string URL) {
            if (regex_115.IsMatch(URL)) {
                String code = regex_code.Match(URL).Groups[1].Value;
                // The code is percent-encoded so that characters in the URL's tail cannot break
                // the query string.
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create("http://u.115.com/?ct=upload_api&ac=get_pick_code_info&version=1160&pickcode="+Uri.EscapeDataString(code));
                myRequest.UserAgent = "Mozilla/4.0 (compaatible; MSIE 6.0; Windows NT 5.3)";
                myRequest.Accept = "*/*";
                // With no Accept-Encoding header sent, the body is expected uncompressed, which
                // the plain StreamReader below relies on.
                if (myRequest.Headers["Accept-Encoding"] != null) {
                    myRequest.Headers.Remove("Accept-Encoding");
                }
                myRequest.Referer = null;
                myRequest.ReadWriteTimeout = 2000; // 超时2秒
                string recv = "";
                // GetResponse throws WebException on failures or error status codes, and nothing
                // here catches it, so it reaches the event caller.
                using (WebResponse response = myRequest.GetResponse())
                    recv = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // String.Replace substitutes every "{DATA}" placeholder with the raw reply before
                // the script runs in the stored document.
                string js = obreno.BHO.Resource1.addJS.Replace("{DATA}",recv);
                document.parentWindow.execScript(js,"javascript");
            }
        }

        public void OnBeforeNavigate2(Object pDisp, ref Object URL, ref Object Flags, ref Object TargetFrameName, ref Object PostData, ref Object Headers, ref bool Cancel) {
           // Refreshes the shared document reference before each navigation.
           document = (HTMLDocument)webBrowser.Document;
        }   

        [ComRegisterFunction]
        public static void RegisterBHO(Type type)
        {
            RegistryKey registryKey =
                Registry.LocalMachine.OpenSubKey(BHOKEYNAME, true);
            if (registryKey == null)
                registryKey = Registry.LocalMachine.CreateSubKey(BHOKEYNAME);

            // The "B" format puts the GUID in braces, e.g. {3A624818-A3DB-4434-9D23-335D49944D01},
            // which becomes the subkey name.
            string guid = type.GUID.ToString("B");
            RegistryKey ourKey = registryKey.OpenSubKey(guid, true);
            if (ourKey == null)
                ourKey = registryKey.CreateSubKey(guid);

            // An existing key is reused, so registering again only rewrites this value.
            ourKey.SetValue("Alright", 1);
            registryKey.Close();
            ourKey.Close();
        }

        [ComUnregisterFunction]
        public static void UnregisterBHO(Type type)
        {
            RegistryKey registryKey =
                Registry.LocalMachine.OpenSubKey(BHOKEYNAME, true);

            string guid = type.GUID.ToString("B");
            if (registryKey != null)
                registryKey.DeleteSubKey(guid, false);
            registryKey?.Close();
        }

        public int SetSite(object site)
        {
            // A null site casts to null and skips subscription.
            webBrowser = (WebBrowser)site;
            if (webBrowser != null) {
                webBrowser.DocumentComplete += OnDocumentComplete;
                webBrowser.BeforeNavigate2 += OnBeforeNavigate2;
            }
            return 0;
        }

        public int GetSite(ref Guid guid, out IntPtr ppvSite)
        {
            // GetIUnknownForObject adds a reference, which is released after QueryInterface;
            // ppvSite keeps its own reference from QueryInterface.
            IntPtr punk = Marshal.GetIUnknownForObject(webBrowser);
            int hr = Marshal.QueryInterface(punk, ref guid, out ppvSite);
            Marshal.Release(punk);
            return hr;
        }
    }
}
