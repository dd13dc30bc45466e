/*
 * Maps a Protocol value to its URL scheme prefix for building request URLs.
 */
namespace RalviTra.Library.Extensions
{
    using RalviTra.Library.Net;
    using UnityEngine;

    public static class ProtocolExtensions
    {
		/// <summary>
		/// Converts a protocol to a URL-prefix like 'http://'.
		/// </summary>
        public static string ToUrlPrefixString(this Protocol self)
        {
            switch (self)
            {
                case Protocol.Http:
                    return "http://";
                case Protocol.Https:
                    return "https://";
                // Unrecognized values log a warning and fall back to plain http.
                default:
                    Debug.LogWarning("Unknown protocol!");
                    return "http://";
            }
        }
    }
}
