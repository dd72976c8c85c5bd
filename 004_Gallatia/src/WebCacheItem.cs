/*
 * Pairs a completed string download's result with the time it expires.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Printing;

namespace Gallatia
{
    public class WebCacheItem
    {
        public DateTime Expires;
        public DownloadStringCompletedEventArgs Data;
    }
}
