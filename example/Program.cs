// 示例：替 IE 和 regasm 启动本 BHO；/u 注销。对每个 URL：打开，点 sm115rerun，打印页上运行过的脚本。
using System;
using Microsoft.Win32;
using mshtml;
using obreno;
using SHDocVw;

class Program {
    static void Main(string[] args) {
        // The /u argument only removes the registration and exits, so no URL is opened.
        if (args.Length > 0 && args[0] == "/u") {
            sm115.UnregisterBHO(typeof(sm115));
            return;
        }
        // Any start without /u registers first, so the registry check below then looks up the key
        // just written.
        sm115.RegisterBHO(typeof(sm115));
        WebBrowser browser = new WebBrowser();
        // 像 IE 一样，只在注册表里有它时载入
        if (Registry.LocalMachine.OpenSubKey(sm115.BHOKEYNAME + "\\" + typeof(sm115).GUID.ToString("B")) != null)
            new sm115().SetSite(browser);
        foreach (string url in args) {
            browser.Navigate(url);
            HTMLDocument document = (HTMLDocument)browser.Document;
            (((DispHTMLButtonElement)document.getElementById("sm115rerun")).onclick as Manager.DHTMLEventHandler)?.Call();
            Console.WriteLine("== " + url);
            foreach (string script in document.parentWindow.scripts)
                Console.WriteLine(script);
        }
    }
}
