/*
 * Stand-in for the Unity engine's WWW and WWWForm: real HTTP, handed on to HttpClient. A form makes
 * the request a POST, multipart when it holds binary data.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private readonly List<Action<MultipartFormDataContent>> _files = new List<Action<MultipartFormDataContent>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            _files.Add(content =>
            {
                var file = new ByteArrayContent(contents);
                file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType ?? "application/octet-stream");
                content.Add(file, fieldName, fileName ?? fieldName);
            });
        }

        internal HttpContent ToContent()
        {
            if (_files.Count == 0)
                return new FormUrlEncodedContent(_fields);
            var content = new MultipartFormDataContent();
            foreach (var field in _fields)
                content.Add(new StringContent(field.Value), field.Key);
            foreach (var file in _files)
                file(content);
            return content;
        }
    }

    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient Client = new HttpClient();
        private volatile bool _isDone;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            Task.Run(async () =>
            {
                try
                {
                    var response = form == null
                        ? await Client.GetAsync(url)
                        : await Client.PostAsync(url, form.ToContent());
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                _isDone = true;
            });
        }

        public bool isDone { get { return _isDone; } }

        public string error { get; private set; }

        public byte[] bytes { get; private set; }

        public string text { get { return bytes == null ? string.Empty : System.Text.Encoding.UTF8.GetString(bytes); } }

        public override bool keepWaiting { get { return !_isDone; } }

        public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s); }
    }
}
