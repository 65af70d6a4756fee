// Issue #5: TalvidorSend serves the job's JSON to the web app on http://localhost:8002/ (next port up
// to 8005 when the listener can't start). Each server lives 15 s, so every test that needs the ports
// first waits until 8002-8005 refuse connections; all of them share one collection, with the
// BoardJob test, since both read what is printed to the process-wide console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Rhino.Geometry;
using ValneRen.Components.CAM;
using ValneRen.Tests.Helpers;
using VelleNor.CAM.Main;
using VelleNor.CAM.Models;
using VelleNor.CAM.Senders;
using VelleNor.CAM.Serializers;
using Xunit;

namespace ValneRen.Tests
{
    /// <summary>
    /// Drives the send component and the library sender over real HTTP on the loopback, then checks
    /// the served body, the cross-origin headers, the answer to OPTIONS, the fallback to the next
    /// port and what is printed when no port is free. Each test first calls WaitUntilPortsFree,
    /// then starts a server through Send or a direct library call, and reads it back with Fetch.
    /// Listen holds ports open to force the fallback, and Capture swaps Console.Out so the printed
    /// text can be checked.
    /// </summary>
    [Collection("Console")]
    public class TalvidorSendTests
    {
        /// <summary>
        /// The only origin the server should allow; replies echo exactly this spelling, even when
        /// the request wrote it in another case.
        /// </summary>
        private const string WebApp = "https://my.talvidor.example";
        /// <summary>
        /// Compared byte for byte with the served body, so any reformatting by the server fails the
        /// tests.
        /// </summary>
        private const string Json = "{\"job\":\"board\",\"sheets\":[0]}";
        /// <summary>
        /// Listed in the order the server tries them.
        /// </summary>
        private static readonly int[] Ports = { 8002, 8003, 8004, 8005 };

        [Fact]
        public void SendTrue_ServesJsonOn8002AndTellsTheCommandLine()
        {
            WaitUntilPortsFree();
            var stdout = Capture(() => Send(Json, true));

            // No wait follows Send, so the server must already be listening when Solve returns.
            Assert.Equal(Json, Fetch(HttpMethod.Get, 8002, WebApp).Body);
            Assert.Contains("にデータを送信しています...", stdout);
        }

        [Fact]
        public void LibraryCall_ServesTheCollectionsPathJson()
        {
            WaitUntilPortsFree();
            // The 1820 x 910 bin matches the sheet region built in MakeSheet.
            var collection = new SheetCollection(new List<Bin> { new Bin(1820, 910, 1000) },
                new MillingConfig(1, 100, 3000, 1000, 18000, 5), 18, new Finish(true, true));
            Assert.True(collection.AddSheet(MakeSheet(0, Boards.Board(600, 400, 18))));
            // Computed from the same collection before sending, so the body must equal the
            // serializer's output exactly.
            var expected = new PathJsonSerializer().Serialize(collection.CreatePath());

            new TalvidorSend(collection, new PathJsonSerializer(), new TalvidorSender()).Send();

            var body = Fetch(HttpMethod.Get, 8002, WebApp).Body;
            Assert.Equal(expected, body);
            Assert.Contains("\"ex_path\"", body); // the board's outline is in it
        }

        [Fact]
        public void AllowOrigin_OnlyForTheWebAppsOrigin_AndVaryAlways()
        {
            WaitUntilPortsFree();
            Send(Json, true);

            // Only the exact scheme and host pass, in any case and with an optional trailing
            // slash; a prefixed host, an appended suffix, plain http and a missing header are all
            // refused.
            var cases = new (string Origin, bool Allowed)[]
            {
                (WebApp, true),
                ("HTTPS://My.Talvidor.Example/", true),   // any case, trailing slash ignored
                ("https://dev-my.talvidor.example", false),
                ("https://my.talvidor.example.evil.example", false),
                ("http://my.talvidor.example", false),
                (null, false),
            };
            foreach (var c in cases)
            {
                var reply = Fetch(HttpMethod.Get, 8002, c.Origin);
                // The body is served whether or not the origin is allowed.
                Assert.Equal(Json, reply.Body);
                // An allowed origin gets the canonical WebApp value; a refused one gets no header
                // at all, which Fetch turns into an empty array.
                Assert.Equal(c.Allowed ? new[] { WebApp } : new string[0], reply.AllowOrigin);
                // Vary names Origin on every reply, allowed or not.
                Assert.Contains("Origin", reply.Vary);
            }
        }

        [Fact]
        public void Options_IsAnsweredWithAnEmptyBody()
        {
            WaitUntilPortsFree();
            Send(Json, true);

            // A preflight request: status 200, an empty body and the same allow header as a GET.
            var reply = Fetch(HttpMethod.Options, 8002, WebApp);
            Assert.Equal(HttpStatusCode.OK, reply.Status);
            Assert.Equal("", reply.Body);
            Assert.Equal(new[] { WebApp }, reply.AllowOrigin);
        }

        [Fact]
        public void Port8002Taken_ServesOn8003()
        {
            WaitUntilPortsFree();
            // An HttpListener holding 8002 makes the component's own start fail there, so it moves
            // on to 8003.
            var taken = Listen(8002);
            try
            {
                Send(Json, true);
                Assert.Equal(Json, Fetch(HttpMethod.Get, 8003, WebApp).Body);
            }
            finally { taken.ForEach(l => l.Close()); }
        }

        [Fact]
        public void AllPortsTaken_ShowsTheJsonInTheTextDialog()
        {
            WaitUntilPortsFree();
            var taken = Listen(Ports);
            try
            {
                var stdout = Capture(() => Send(Json, true));
                Assert.Contains("エラー: すべてのポートが使われていて", stdout);
                // The message is followed directly by a newline and the JSON itself, so the data
                // can still be copied by hand.
                Assert.Contains("にデータが送れませんでした。\n" + Json, stdout);
                Assert.DoesNotContain("送信しています", stdout);
            }
            finally { taken.ForEach(l => l.Close()); }
        }

        [Fact]
        public void SendFalse_ServesNothing()
        {
            WaitUntilPortsFree();
            var stdout = Capture(() => Send(Json, false));

            Assert.DoesNotContain("送信しています", stdout);
            // The ports were free before Send, so any that now accepts a connection means
            // Send(false) started a server.
            Assert.All(Ports, p => Assert.False(Accepts(p), $"port {p} is listening"));
        }

        // ---------------- helpers ----------------

        private static void Send(string json, bool send)
        {
            var component = new TalvidorSendComponent();
            component.SetInput("Json", json);
            component.SetInput("Send", send);
            component.Solve();
            Assert.Empty(component.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error));
        }

        private sealed class Reply
        {
            public HttpStatusCode Status;
            public string Body;
            public string[] AllowOrigin;
            public string[] Vary;
        }

        private static Reply Fetch(HttpMethod method, int port, string origin)
        {
            // The 5 s timeout makes a missing server fail the test instead of hanging it.
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
            using (var request = new HttpRequestMessage(method, $"http://localhost:{port}/"))
            {
                // Asks the server to close the connection after the reply, so no pooled connection
                // outlives the request.
                request.Headers.ConnectionClose = true;
                // A null origin sends no Origin header at all, which is the last refused case
                // above.
                if (origin != null) request.Headers.Add("Origin", origin);
                using (var response = client.SendAsync(request).GetAwaiter().GetResult())
                {
                    return new Reply
                    {
                        Status = response.StatusCode,
                        Body = Encoding.UTF8.GetString(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult()),
                        AllowOrigin = response.Headers.TryGetValues("Access-Control-Allow-Origin", out var a) ? a.ToArray() : new string[0],
                        Vary = response.Headers.Vary.ToArray(),
                    };
                }
            }
        }

        private static List<HttpListener> Listen(params int[] ports)
        {
            // ToList starts every listener straight away; a lazy Select would start none of them.
            return ports.Select(p =>
            {
                var listener = new HttpListener();
                listener.Prefixes.Add($"http://localhost:{p}/");
                listener.Start();
                return listener;
            }).ToList();
        }

        private static bool Accepts(int port)
        {
            using (var tcp = new TcpClient())
            {
                // A refused connection throws SocketException, which here means nothing is
                // listening on the port.
                try { tcp.Connect(IPAddress.Loopback, port); return true; }
                catch (SocketException) { return false; }
            }
        }

        /// <summary>Waits (up to 17 s) until an earlier test's 15-second server has let its port go.</summary>
        private static void WaitUntilPortsFree()
        {
            // Allows 2 s beyond a server's 15 s life; at a 250 ms poll this is about 68 rounds
            // before the assert fails.
            var deadline = DateTime.UtcNow.AddSeconds(17);
            while (Ports.Any(Accepts))
            {
                Assert.True(DateTime.UtcNow < deadline, "ports 8002-8005 stayed taken");
                Thread.Sleep(250);
            }
        }

        private static string Capture(Action action)
        {
            // Console.Out is restored in finally, so later tests print to the real console even if
            // the action throws.
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }

        private static Sheet MakeSheet(int id, Brep board)
        {
            // The element is solved before the sheet so that the sheet can read the element's
            // output through the connection.
            var element = new ElementComponent();
            element.SetInput("Brep", board);
            var sheet = new SheetComponent();
            sheet.SetInput("Id", id);
            sheet.SetInput("Region", new Rectangle3d(Plane.WorldXY, new Interval(0, 1820), new Interval(0, 910)));
            sheet.Connect("Elements", element, "Element");
            element.Solve();
            sheet.Solve();
            // Exactly one Sheet must come out; IsType both checks its type and casts it.
            return Assert.IsType<Sheet>(Assert.Single(sheet.Output("Sheet")));
        }
    }
}
