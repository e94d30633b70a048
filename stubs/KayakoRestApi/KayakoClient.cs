// Stands in for the client entry of the Kayako support desk's REST client library
// (KayakoRestApi.Core.Knowledgebase: KayakoClient, ApiRequestType, Breadcrumb<T>). Instead of
// calling a help desk over HTTP, the client works on a local support store (see SupportStore).
using System.Collections.Generic;
using KayakoRestApi;

namespace KayakoRestApi.Core.Knowledgebase
{
    public enum ApiRequestType
    {
        Rest
    }

    public class KayakoClient
    {
        /// <summary>
        /// url names the support store folder: a folder path (under the resources folder when relative)
        /// or a file:// URL. The device id, the
        /// keys, the proxy and the request type are not used: the local store checks no signature.
        /// </summary>
        public KayakoClient(string deviceGuid, string apiKey, string secretKey, string url, object proxy, ApiRequestType requestType)
        {
            Extensions = new SupportStore(url);
        }

        /// <summary>
        /// The desk calls: users, tickets, posts, attachments, ratings and the FAQ.
        /// </summary>
        public SupportStore Extensions { get; private set; }
    }

    /// <summary>
    /// Keeps the last items left, at most the capacity given; ToString lists them one a line,
    /// oldest first. Safe to use from several threads.
    /// </summary>
    public class Breadcrumb<T>
    {
        private readonly Queue<T> _items = new Queue<T>();
        private readonly int _capacity;

        public Breadcrumb(int capacity)
        {
            _capacity = capacity;
        }

        public void LeaveBreadcrumb(T item)
        {
            lock (_items)
            {
                _items.Enqueue(item);
                while (_items.Count > _capacity)
                {
                    _items.Dequeue();
                }
            }
        }

        public override string ToString()
        {
            lock (_items)
            {
                return string.Join("\n", _items);
            }
        }
    }
}
