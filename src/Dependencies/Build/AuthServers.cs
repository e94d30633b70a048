/*
 * Keeps a serializable list of servers as parallel name and URL lists plus a selected index; Name
 * and Url read or write the selected entry, AddServer appends, and Remove deletes and reselects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Dependencies.Build
{
    [Serializable]
    public class AuthServers
    {
        /// <summary>
        /// Both lists stay parallel by index and start with one entry whose URL is empty.
        /// </summary>
        public List<string> ServerNames = new List<string> { "Production" };
        public List<string> ServerUrls = new List<string> { string.Empty };
        public int CurrentIndex = 0;

        /// <summary>
        /// Name and Url do no bounds check, so an out-of-range CurrentIndex throws.
        /// </summary>
        public string Name
        {
            get
            {
                return ServerNames[CurrentIndex];
            }
            set
            {
                ServerNames[CurrentIndex] = value;
            }
        }

        public string Url
        {
            get
            {
                return ServerUrls[CurrentIndex];
            }
            set
            {
                ServerUrls[CurrentIndex] = value;
            }
        }

        public int ServersCount
        {
            get
            {
                return ServerNames.Count;
            }
        }

        public void AddServer(bool select = false, string name = null)
        {
            // The count is taken before adding, so with one server the default new name is "Server
            // 1".
            var newServer = name ?? string.Format("Server {0}", ServerNames.Count);
            ServerNames.Add(newServer);
			ServerUrls.Add(string.Empty);
			if (select)
			{
				CurrentIndex = ServerNames.Count - 1; 
			}
        }

        public void Remove(int index)
        {
            if (index < 0 || index >= ServerNames.Count)
            {
                Debug.LogError("Index is out of range");
                return;
            }
            ServerNames.RemoveAt(index);
			ServerUrls.RemoveAt(index);
			// Selection moves to the last entry, so removing the only server leaves CurrentIndex
			// at -1.
			CurrentIndex = ServerNames.Count-1;
        }
    }
}
