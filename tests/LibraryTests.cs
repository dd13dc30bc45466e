/*
 * These tests check how Server builds requests, such as GET query escaping with a signature, path
 * encoding, POST forms and multipart uploads, along with host-name handling, failure reporting and
 * the timing of the mock request. Capture starts an HttpListener on a free port and sends one
 * request to it. It records the method, URL, content type and body that arrive, answers with a
 * fixed JSON body, and runs frames until the request completes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using RalviTra.IxneRia;
using RalviTra.Library.Net;
using UnityEngine;
using Xunit;

public class LibraryTests : SceneTest
{
    /// <summary>
    /// Reads the arguments as flat name, value pairs, so ("key", "a b/c", "id", "2") gives two
    /// pairs; an odd count throws on the missing value.
    /// </summary>
    private static List<KeyValuePair<string, string>> Args(params string[] pairs)
    {
        var args = new List<KeyValuePair<string, string>>();
        for (var i = 0; i < pairs.Length; i += 2)
            args.Add(new KeyValuePair<string, string>(pairs[i], pairs[i + 1]));
        return args;
    }

    /// <summary>Sends a request to a local listener and returns what reached it.</summary>
    private static (string Method, string Url, string ContentType, string Body) Capture(Func<Server, ServerRequest<JsonMeta>> send, Action<Server> setUp = null)
    {
        var port = FreePort();
        // The listener is disposed when Capture returns, after the answer has been sent.
        using var listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:" + port + "/");
        listener.Start();
        var server = new Server(Protocol.Http, "localhost:" + port + "/api");
        setUp?.Invoke(server);
        // The request is already on its way here; the started listener holds it until
        // GetContextAsync picks it up.
        var request = send(server);
        var context = listener.GetContextAsync();
        // If nothing arrives within five seconds, the test fails instead of hanging.
        Assert.True(context.Wait(5000));
        var received = context.Result.Request;
        var body = new StreamReader(received.InputStream).ReadToEnd();
        // A fixed body with status_code 200 lets the JsonMeta response parse, which the check
        // after Await confirms.
        var answer = "{\"status_code\":200}"u8.ToArray();
        context.Result.Response.OutputStream.Write(answer);
        context.Result.Response.Close();
        // The response must be written and closed before this call, because Await runs frames on
        // this thread until the request is done.
        Await(request);
        Assert.Equal(200, request.Response.status_code);
        // RawUrl carries both the path and the query, so callers can compare the escaping exactly.
        return (received.HttpMethod, received.RawUrl, received.ContentType, body);
    }

    [Fact]
    public void CheckIsUrlFormatTellsUrlsFromText()
    {
        Assert.True(Utility.CheckIsUrlFormat("http://files.episodes.example/files/app1"));
        Assert.False(Utility.CheckIsUrlFormat("not a url"));
        Assert.False(Utility.CheckIsUrlFormat("see files.episodes.example now"));
        Assert.False(Utility.CheckIsUrlFormat(string.Empty));
    }

    [Fact]
    public void GetRequestSendsEscapedQueryWithSignature()
    {
        // The signature ignores its arguments and returns the MD5 of "secret"; the URL shows it
        // appended after the given pairs under the name secret, with "a b/c" escaped to a+b%2fc.
        var sent = Capture(s => s.GetRequest<JsonMeta>("check", Args("key", "a b/c", "id", "2")), s =>
        {
            s.EscapeUrl = true;
            s.SignatureCalculation = args => Server.CreateMd5Hash("secret");
        });
        Assert.Equal("GET", sent.Method);
        Assert.Equal("/api/check?key=a+b%2fc&id=2&secret=" + Server.CreateMd5Hash("secret"), sent.Url);
        // CreateMd5Hash returns 32 lowercase hex digits.
        Assert.Equal("5eb65d433a752f20d1da4eb86c784c8a", Server.CreateMd5Hash("secret"));
    }

    [Fact]
    public void GetRequestWithPathEncodingPutsValuesInThePath()
    {
        // With path encoding, the values become path segments in argument order and their names
        // are dropped: id 2 and key k1 give /episodes/2/k1.
        var sent = Capture(s => s.GetRequest<JsonMeta>("episodes", Args("id", "2", "key", "k1")), s => s.GetArgsEncoding = GetArgsEncoding.Path);
        Assert.Equal("/api/episodes/2/k1", sent.Url);
    }

    [Fact]
    public void PostRequestSendsFormAndNeedsArguments()
    {
        var server = new Server("localhost");
        // A null or empty argument list gives null instead of a request.
        Assert.Null(server.PostRequest<JsonMeta>("activate", null));
        Assert.Null(server.PostRequest<JsonMeta>("activate", Args()));

        // The leading slash of "/activate" still yields a single slash after /api, and the form
        // encodes the space in "K 1" as +.
        var sent = Capture(s => s.PostRequest<JsonMeta>("/activate", Args("key", "K 1")));
        Assert.Equal("POST", sent.Method);
        Assert.Equal("/api/activate", sent.Url);
        Assert.Equal("key=K+1", sent.Body);
    }

    [Fact]
    public void UploadRequestSendsMultipartFile()
    {
        // The multipart body must carry the file bytes, the file name and the plain id field
        // together.
        var file = new Server.FileUploadArguments { ArgumentName = "photo", Contents = "PNGDATA"u8.ToArray(), ServerFileName = "p.png", MimeType = "image/png" };
        var sent = Capture(s => s.UploadRequest<JsonMeta>("upload", Args("id", "7"), file));
        Assert.StartsWith("multipart/form-data", sent.ContentType);
        Assert.Contains("PNGDATA", sent.Body);
        Assert.Contains("p.png", sent.Body);
        Assert.Contains("name=id", sent.Body);
    }

    [Fact]
    public void EmptyHostNameIsRefused()
    {
        var server = new Server("shop.example/api/");
        // Setting an empty host name is ignored, and the value kept is the constructor argument
        // without its trailing slash.
        server.HostName = string.Empty;
        Assert.Equal("shop.example/api", server.HostName);
    }

    [Fact]
    public void ServerRequestReportsNetworkFailure()
    {
        Json<JsonCheckKey> response = null;
        var called = 0;
        // On a connection failure, the callback runs exactly once with a null response, and Error
        // is set.
        var request = new Server("localhost:" + FreePort()).GetRequest<Json<JsonCheckKey>>("check", Args("id", "1"), r => { response = r; called++; });
        Await(request);
        Assert.False(string.IsNullOrEmpty(request.Error));
        Assert.Null(response);
        Assert.Equal(1, called);
    }

    [Fact]
    public void MockServerRequestCallsBackOnceAfterTwoSeconds()
    {
        var calls = 0;
        var clock = Stopwatch.StartNew();
        // The mock completes no sooner than two seconds, and awaiting it a second time does not
        // call the callback again.
        var request = new MockServerRequest<string>(r => calls++) { Response = "done" };
        Await(request);
        Assert.True(clock.Elapsed.TotalSeconds >= 2);
        Await(request);
        Assert.Equal(1, calls);
        Assert.Equal("done", request.Response);
    }
}
