namespace RalviTra.IxneRia
{
    using System;
    using System.Collections.Generic;
    using RalviTra.IxneRia.UI;
    using RalviTra.Library.Net;

    /// <summary>
    /// The shop API that activates and checks episode keys.
    /// </summary>
    public class ServerAPI : Server
    {
        public ServerAPI(Protocol protocol, string hostName, GetArgsEncoding getArgsEncoding, bool escapeUrl)
            : base(protocol, hostName, getArgsEncoding)
        {
            EscapeUrl = escapeUrl;
        }

        /// <summary>
        /// Activates the given key on this device.
        /// </summary>
        public ServerRequest<Json<JsonActivateKey>> ActivateKey(string key, Action<Json<JsonActivateKey>> callback)
        {
            var args = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("key", key)
            };

            return PostRequest("activate", args, callback);
        }

        /// <summary>
        /// Checks whether the key of the given episode is still valid for this device.
        /// </summary>
        public ServerRequest<Json<JsonCheckKey>> CheckKey(Episode episode, Action<Json<JsonCheckKey>> callback)
        {
            var args = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("id", episode.Id),
                new KeyValuePair<string, string>("key", episode.Key),
                new KeyValuePair<string, string>("uid", EpisodeManager.Instance.GetDeviceId(episode.Key))
            };

            return GetRequest("check", args, callback);
        }
    }
}
