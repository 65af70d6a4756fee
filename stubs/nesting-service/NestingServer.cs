// Stand-in for the outside nesting web service and its result storage: an HttpListener server on
// loopback. POST (any path) packs a NestingJson request and answers {"path": "<id>"};
// GET .../nesting/<id> answers the stored result. Results live in memory only.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NestingService
{
    public sealed class NestingServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, string> _results = new ConcurrentDictionary<string, string>();
        private Thread _loop;
        private volatile bool _running;

        public NestingServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public string BaseUrl { get; }

        public void Start()
        {
            if (_running) return;
            _listener.Start();
            _running = true;
            _loop = new Thread(Loop) { IsBackground = true, Name = "NestingServer" };
            _loop.Start();
        }

        public void Stop()
        {
            if (!_running) return;
            _running = false;
            try { _listener.Stop(); } catch { }
            try { _listener.Close(); } catch { }
            _loop?.Join(2000);
        }

        public void Dispose() => Stop();

        private void Loop()
        {
            while (_running)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch { if (!_running) return; continue; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                var req = ctx.Request;
                var path = req.Url.AbsolutePath.TrimEnd('/');
                if (req.HttpMethod == "POST")
                {
                    string body;
                    using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                    var error = TryParse(body, out var request);
                    if (error != null) { Send(ctx, 400, new JObject { ["error"] = error }.ToString(Formatting.None)); return; }
                    var result = ShelfPacker.Pack(request);
                    var id = Guid.NewGuid().ToString();
                    _results[id] = JsonConvert.SerializeObject(result, Formatting.Indented);
                    Send(ctx, 200, new JObject { ["path"] = id }.ToString(Formatting.None));
                    return;
                }
                if (req.HttpMethod == "GET")
                {
                    var segs = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (segs.Length >= 2 && segs[segs.Length - 2] == "nesting"
                        && _results.TryGetValue(Uri.UnescapeDataString(segs[segs.Length - 1]), out var json))
                    {
                        Send(ctx, 200, json);
                        return;
                    }
                    Send(ctx, 404, "{\"error\":\"not found\"}");
                    return;
                }
                Send(ctx, 405, "{\"error\":\"method not allowed\"}");
            }
            catch (Exception e)
            {
                try { Send(ctx, 500, new JObject { ["error"] = e.Message }.ToString(Formatting.None)); } catch { }
            }
        }

        /// <summary>Returns an error text, or null when the body is a usable request.</summary>
        private static string TryParse(string body, out NestingRequest request)
        {
            request = null;
            try
            {
                if (!(JToken.Parse(body) is JObject obj)) return "body must be a JSON object";
                request = obj.ToObject<NestingRequest>();
            }
            catch (JsonException e) { return "bad JSON: " + e.Message; }
            catch (ArgumentException e) { return "bad JSON: " + e.Message; }

            if (request.Bins == null || request.Bins.Count == 0) return "\"bins\" missing or empty";
            if (request.Bins.Any(b => b == null || b.Width <= 0 || b.Height <= 0)) return "every bin needs width and height > 0";
            if (request.Parts == null) return "\"parts\" missing";
            return null;
        }

        private static void Send(HttpListenerContext ctx, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }
    }
}
