// Internet Explorer 的替身（接口写成类）。不运行脚本：execScript 把脚本依次记进窗口的 scripts，
// 所以注入脚本建的按钮由 getElementById 交出，每页一个。
using System.Collections.Generic;

namespace SHDocVw {
    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);
    public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);

    public class WebBrowser {
        public object Document;
        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;

        /// <summary>
        /// This stub raises both events and sets Document before returning, unlike the real
        /// control, which navigates asynchronously.
        /// </summary>
        public void Navigate(string URL) {
            object url = URL, none = null;
            bool cancel = false;
            BeforeNavigate2?.Invoke(this, ref url, ref none, ref none, ref none, ref none, ref cancel);
            if (cancel)
                return;
            Document = new mshtml.HTMLDocument { parentWindow = { location = { href = URL } } };
            DocumentComplete?.Invoke(this, ref url);
        }
    }
}

namespace mshtml {
    public interface IHTMLEventObj { }
    public interface IHTMLElement { }
    public class DispHTMLButtonElement : IHTMLElement { public object onclick; }

    public class IHTMLLocation {
        public string href;
        public string toString() { return href; }
    }

    public class IHTMLWindow2 {
        public List<string> scripts = new List<string>();
        public IHTMLLocation location = new IHTMLLocation();
        public IHTMLEventObj @event;
        public void execScript(string code, string language) { scripts.Add(code); }
    }

    public class HTMLDocument {
        public IHTMLWindow2 parentWindow = new IHTMLWindow2();
        DispHTMLButtonElement button = new DispHTMLButtonElement();
        /// <summary>
        /// Any id gives this page's button here, unlike MSHTML, which gives null for an unknown id.
        /// </summary>
        public IHTMLElement getElementById(string id) { return button; }
    }
}
