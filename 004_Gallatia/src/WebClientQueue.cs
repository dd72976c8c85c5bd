/*
 * Runs web string downloads one at a time through a single shared WebClient, in first-in order,
 * with a five-minute in-memory cache keyed by URL. Add queues a work item and starts it if nothing
 * is in flight. Each finish, whether from the cache, a download or a cancellation, is reported
 * through the static Completed event with the result stored on the item. When a download
 * completes, a successful result is cached and the next queued item starts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;

namespace Gallatia
{
    public static class WebClientQueue
    {
        const int MAX_CACHE_ITEMS = 400;
        static WebClient _client = new WebClient();
        static List<WebWorkItem> _queue = new List<WebWorkItem>();
        /// <summary>
        /// True while an item is in flight. ProcessRequestIfPossible returns early while it is set.
        /// </summary>
        static bool _isProcessingRequest = false;
        static WebWorkItem _downloading;

        static Dictionary<string, WebCacheItem> _cache = new Dictionary<string, WebCacheItem>();

        public delegate void CompletedHandler(WebWorkItem item);
        public static event CompletedHandler Completed;

        static WebClientQueue()
        {
            _client.DownloadStringCompleted += Client_DownloadStringCompleted;
        }

        /// <summary>
        /// Scans backward so RemoveAt does not shift entries not yet visited. Only queued items are
        /// dropped, the in-flight item is not touched, and no event is raised.
        /// </summary>
        public static void Remove(object initiator, WebCommandType type)
        {
            for (int i = _queue.Count - 1; i >= 0; i--)
            {
                if (_queue[i].WebCommand == type && _queue[i].Initiator == initiator)
                {
                    _queue.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// A queued item is removed and reported with a null Result. An in-flight item is cancelled
        /// instead, and the completion handler later reports it with cancelled event args.
        /// </summary>
        public static void Cancel(WebWorkItem item)
        {
            for (int i = 0; i < _queue.Count; i++)
            {
                WebWorkItem q = _queue[i];
                if (q == item)
                {
                    _queue.RemoveAt(i);
                    if (Completed != null)
                    {
                        q.Result = null;
                        Completed(item);
                    }
                    return;
                }
            }
            if (item == _downloading)
                _client.CancelAsync();
        }

        private static void Client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebWorkItem item = (WebWorkItem)e.UserState;

            if (Completed != null)
            {
                // Result is assigned only when there are subscribers.
                item.Result = e;
                Completed(item);
            }

            if (e.Error == null && e.Cancelled == false)
            {
                // Once the cache holds more than 400 entries it is emptied whole before the new
                // entry is added. Cancelled or failed downloads are never cached.
                if (_cache.Count > MAX_CACHE_ITEMS) _cache.Clear();
                _cache[item.DownloadString] = new WebCacheItem { Data = e, Expires = DateTime.Now + CACHE_TIME };
            }

            // The flag is cleared before the next item is started. Otherwise
            // ProcessRequestIfPossible would return at once and the queue would stall.
            _isProcessingRequest = false;
            ProcessRequestIfPossible();
        }

        private static void ProcessRequestIfPossible()
        {
            if (_isProcessingRequest)
            {
                return;
            }
            if (_queue.Count == 0)
            {
                _isProcessingRequest = false;
                return;
            }

            _isProcessingRequest = true;
            WebWorkItem item = _queue[0];
            _queue.RemoveAt(0);

            WebCacheItem cacheItem;
            if (_cache.TryGetValue(item.DownloadString, out cacheItem))
            {
                // A fresh entry answers the request without a download. An expired entry is
                // removed so the URL is fetched again.
                if (DateTime.Now < cacheItem.Expires)
                {
                    // Cache hit found.
                    if (Completed != null)
                    {
                        item.Result = cacheItem.Data;
                        Completed(item);
                    }
                    _isProcessingRequest = false;
                    // A cache hit recurses straight into the next item, so each consecutive hit
                    // adds one level to the call depth.
                    ProcessRequestIfPossible();
                    return;
                }
                else
                {
                    _cache.Remove(item.DownloadString);
                }
            }

            _downloading = item;
            // The item is passed as the user state so the completion handler can recover it from
            // e.UserState.
            _client.DownloadStringAsync(new Uri(item.DownloadString), item);
        }

        public static WebWorkItem Add(object initiator, string downloadString, WebCommandType webCommand)
        {
            return Add(initiator, downloadString, webCommand, null);
        }

        public static WebWorkItem Add(object initiator, string downloadString, WebCommandType webCommand, string userString)
        {
            WebWorkItem item = new WebWorkItem
            {
                DownloadString = downloadString,
                WebCommand = webCommand,
                UserString = userString,
                Initiator = initiator
            };
            _queue.Add(item);
            ProcessRequestIfPossible();
            return item;
        }

        static readonly TimeSpan CACHE_TIME = TimeSpan.FromMinutes(5);
    }
}
