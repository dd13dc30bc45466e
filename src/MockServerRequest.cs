/*
 * Simulates a server request with no real network traffic: it counts as done two seconds after
 * construction, and callers can set its Response through the new public setter. Once the two
 * seconds pass, IsDone passes that Response to the callback a single time and then clears the
 * callback, so repeated polling does not call it again.
 */
using System;
using RalviTra.Library.Net;
using UnityEngine;

public class MockServerRequest<T> : ServerRequest<T>
{
    private readonly float _start;

    public MockServerRequest(Action<T> callback = null) : base(Protocol.Http, string.Empty, null, callback)
    {
        _start = Time.realtimeSinceStartup;
    }

    public new T Response
    {
        get { return base.Response; }
        set { base.Response = value; }
    }

    public override bool IsRequestDone
    {
        get { return Time.realtimeSinceStartup - _start >= 2f; }
    }

    protected override bool IsDone()
    {
        // Two seconds timeout
        if ((Time.realtimeSinceStartup - _start) < 2f)
        {
            return false;
        }
        
        if (Callback != null)
        {
            Callback(Response);

            // Make sure callback isn't called again
            Callback = null;
        }
        
        return true;
    }
}
