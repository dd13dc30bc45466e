namespace RalviTra.Library.Net
{
    using System;
    using RalviTra.Library.Extensions;
    using UnityEngine;

    /// <summary>
    /// A request sent to a server; yield it from a coroutine to wait until its response is read.
    /// </summary>
    public class ServerRequest<T> : CustomYieldInstruction
    {
        private readonly WWW _www;

        private bool _done;

        public ServerRequest(Protocol protocol, string url, WWWForm form, Action<T> callback)
        {
            Callback = callback;
            _www = form == null ? new WWW(protocol.ToUrlPrefixString() + url) : new WWW(protocol.ToUrlPrefixString() + url, form);
        }

        /// <value>The parsed response; null until done, or when the request failed.</value>
        public T Response { get; protected set; }

        /// <value>The network or parse error; empty when the request succeeded.</value>
        public string Error { get; private set; }

        protected Action<T> Callback { get; set; }

        public virtual bool IsRequestDone
        {
            get { return _www.isDone; }
        }

        public override bool keepWaiting
        {
            get { return !IsDone(); }
        }

        /// <summary>
        /// Reads the response once the request is done and calls the callback once.
        /// </summary>
        protected virtual bool IsDone()
        {
            if (_done)
            {
                return true;
            }

            if (!IsRequestDone)
            {
                return false;
            }

            _done = true;
            Error = _www.error;
            if (string.IsNullOrEmpty(Error))
            {
                try
                {
                    Response = JsonUtility.FromJson<T>(_www.text);
                }
                catch (Exception e)
                {
                    Error = e.Message;
                }
            }

            if (Callback != null)
            {
                Callback(Response);
            }

            return true;
        }
    }
}
