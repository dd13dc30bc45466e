/*
 * Stand-in for the shop API and the asset-bundle file host. The shop API is a licence server, so
 * this stand-in refuses every key it is sent: activate answers valid false with a message, check
 * answers valid false. Under /files/ it serves the manifest and the blank placeholder bundles from
 * its files folder.
 * Usage: EpisodesServer [port]   (default 5080)
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public sealed class EpisodesServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly string _folder;

    public EpisodesServer(int port, string folder)
    {
        _folder = folder;
        _listener.Prefixes.Add("http://localhost:" + port + "/");
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        using (new EpisodesServer(port, Path.Combine(AppContext.BaseDirectory, "files")))
        {
            Console.WriteLine("Episodes server on http://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    private void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.GetContext();
            }
            catch (HttpListenerException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            try
            {
                Answer(context.Request, context.Response);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }
    }

    private void Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        var segments = request.Url.AbsolutePath.Trim('/').Split('/');
        var endpoint = segments.Last();
        // Only /files/<name> is served from the folder. A path with more segments goes to the API
        // branch.
        if (segments[0] == "files" && segments.Length == 2)
        {
            var file = Path.Combine(_folder, endpoint);
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            var bytes = File.ReadAllBytes(file);
            response.OutputStream.Write(bytes, 0, bytes.Length);
            return;
        }

        var args = request.QueryString;
        if (request.HttpMethod == "POST")
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                args = HttpUtility.ParseQueryString(reader.ReadToEnd());

        var meta = new
        {
            status_code = 200,
            status = "OK",
            version = segments.FirstOrDefault(s => s.Length > 1 && s[0] == 'v' && char.IsDigit(s[1])) ?? string.Empty,
            endpoint
        };
        object data;
        // Every key is refused here: both endpoints answer valid false, whatever arguments arrive.
        if (endpoint == "activate")
            data = new { valid = false, key = args["key"] ?? string.Empty, message = "This key is not valid." };
        else if (endpoint == "check")
            data = new { valid = false, id = args["id"] ?? string.Empty, key = args["key"] ?? string.Empty };
        else
        {
            response.StatusCode = 404;
            return;
        }
        var json = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { meta, data }));
        response.ContentType = "application/json";
        response.OutputStream.Write(json, 0, json.Length);
    }

    public void Dispose()
    {
        _listener.Close();
    }
}
