/*
 * Request options: whether GET arguments go in the query string or the URL path, and whether the
 * request uses HTTP or HTTPS.
 */
using System;

namespace RalviTra.Library.Net
{
    /// <summary>
    /// Enum to determine where to add arguments for a http request; inside the query string or appended after the url
    /// </summary>
    public enum GetArgsEncoding
    {
        Query,
        Path,
    }

    /// <summary>
    /// Enum to determine the protocol to be used: Http or Https ?
    /// </summary>
    public enum Protocol
    {
        Http,
        Https,
    }
}
