/*
 * Checks sm115 registration and page injection. One test registers twice and then unregisters. The
 * other sites the helper on the stub browser, then serves u.115.com pages through a local Python
 * proxy on port 8116. It checks the injected scripts and a rerun through the button's handler.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using mshtml;
using obreno;
using SHDocVw;
using Xunit;

public class SM115Tests {
    [Fact]
    public void RegisterTwiceThenUnregister() {
        string key = sm115.BHOKEYNAME + "\\" + typeof(sm115).GUID.ToString("B");
        sm115.RegisterBHO(typeof(sm115));
        sm115.RegisterBHO(typeof(sm115));
        Assert.Equal(1, Registry.LocalMachine.OpenSubKey(key).GetValue("Alright"));
        sm115.UnregisterBHO(typeof(sm115));
        Assert.Null(Registry.LocalMachine.OpenSubKey(key));
    }

    [Fact]
    public void SitePagesAndRerun() {
        WebBrowser browser = new WebBrowser();
        sm115 bho = new sm115();
        bho.SetSite(browser);
        // This is the IUnknown interface ID; GetSite must return 0 (S_OK) once SetSite has run.
        Guid iunknown = new Guid("00000000-0000-0000-C000-000000000046");
        IntPtr site;
        Assert.Equal(0, bho.GetSite(ref iunknown, out site));

        browser.Navigate("http://example.com/file/x");
        Assert.Empty(((HTMLDocument)browser.Document).parentWindow.scripts);

        Process u115 = Process.Start("python3", "../../../../stubs/u115.py . 8116");
        try {
            // Tries to connect up to 51 times, 100 ms apart. Once i reaches 50 the filter stops
            // catching, so the SocketException fails the test after about five seconds.
            for (int i = 0; ; i++)
                try { new TcpClient("127.0.0.1", 8116).Close(); break; }
                catch (SocketException) when (i < 50) { Thread.Sleep(100); }
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8116");
            browser.Navigate("http://u.115.com/file/tests.dll");
            HTMLDocument document = (HTMLDocument)browser.Document;
            var scripts = document.parentWindow.scripts;
            Assert.Contains("sm115rerun", scripts[0]);
            Assert.Contains("JSON", scripts[1]);
            Assert.StartsWith("sm115show({\"State\": true, \"Data\": {\"FileName\": \"tests.dll\"", scripts[2]);
            var onclick = (Manager.DHTMLEventHandler)((DispHTMLButtonElement)document.getElementById("sm115rerun")).onclick;
            onclick.Call();
            onclick.Call(); // 第三次请求
            Assert.Equal(scripts[2], scripts[4]);
        } finally {
            // Killed in finally so a failed assertion doesn't leave the server holding port 8116.
            u115.Kill();
        }
    }
}
