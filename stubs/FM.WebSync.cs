// Stand-in for FM.WebSync (Frozen Mountain's WebSync pub/sub server and client), which cannot be had here.
// It holds only the members the site calls; Publish writes the message into an in-process channel log
// (WebSyncServer.Published) instead of pushing it to subscribed browsers.
using System;
using System.Collections.Generic;
using System.Net;

namespace FM
{
    public delegate void SingleAction<T>(T p);

    public class HttpRequestCreatedArgs
    {
        public HttpWebRequest Request { get; set; }
    }
}

namespace FM.Server
{
    public class Server
    {
    }

    public class Event
    {
    }
}

namespace FM.WebSync
{
    public class Publisher
    {
        public Publisher(string requestUrl)
        {
            RequestUrl = requestUrl;
        }

        public string RequestUrl { get; private set; }

        public event FM.SingleAction<FM.HttpRequestCreatedArgs> OnHttpRequestCreated;
    }
}

namespace FM.WebSync.Server
{
    public static class WebSyncServer
    {
        static readonly List<KeyValuePair<string, string>> published = new List<KeyValuePair<string, string>>();

        public static bool DisableSecurityExtension { get; set; }

        /// <summary>
        /// The messages published so far, channel and JSON data, oldest first.
        /// </summary>
        public static List<KeyValuePair<string, string>> Published
        {
            get { lock (published) { return new List<KeyValuePair<string, string>>(published); } }
        }

        public static void Publish(string channel, string dataJson)
        {
            lock (published)
            {
                published.Add(new KeyValuePair<string, string>(channel, dataJson));
            }
        }
    }
}
