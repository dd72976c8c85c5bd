/*
 * Carries one web request's input strings, command kind, download result and the object that
 * started it.
 */
using System.Net;
using System.Windows;

namespace Gallatia
{
    public class WebWorkItem
    {
        public string DownloadString;
        public string UserString;
        public WebCommandType WebCommand;
        public DownloadStringCompletedEventArgs Result;
        public object Initiator;
    }
}
