/*
 * Wraps a managed callback in a COM-visible object that the browser can be given as a DOM event
 * handler.
 */
using System.Runtime.InteropServices;
using mshtml;

namespace Manager
{
    public delegate void DHTMLEvent(IHTMLEventObj e);

    [ComVisible(true)]
    public class DHTMLEventHandler
    {
        public DHTMLEvent Handler;
        HTMLDocument document;

        public DHTMLEventHandler(HTMLDocument doc)
        {
            document = doc;
        }

        /// <summary>
        /// Dispatch ID 0 is the default member, so the browser calls this method when the event
        /// fires.
        /// </summary>
        [DispId(0)]
        public void Call()
        {
            Handler(document.parentWindow.@event);
        }
    }
}
