// Nesting through the web service stand-in: CallAPI, GetNestingResult and the whole chain
// BuildNestingCurve -> NestingJson -> CallAPI -> GetNestingResult -> ShowNestingResult -> EPath -> PathJsonSerializer.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Grasshopper.Kernel;
using NestingService;
using Newtonsoft.Json.Linq;
using ValneRen.Tests.Helpers;
using Xunit;

namespace ValneRen.Tests
{
    public class NestingServiceTests : IDisposable
    {
        private readonly NestingServer _server = new NestingServer(FreePort());

        public NestingServiceTests()
        {
            _server.Start();
            Environment.SetEnvironmentVariable("NESTING_STORAGE_URL", _server.BaseUrl);
        }

        public void Dispose()
        {
            _server.Stop();
            Environment.SetEnvironmentVariable("NESTING_STORAGE_URL", null);
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static GH_Component Make(string name, params (string input, object value)[] inputs)
        {
            var c = Host.Create(name);
            foreach (var (input, value) in inputs) c.SetInput(input, value);
            return c;
        }

        private static string Text(GH_Component c, string output) => (string)c.Output(output).Single();

        private static GH_Component Call(string url, string json)
        {
            var call = Make("CallAPI", ("Json", json), ("Url", url), ("Endpoint", "nest"), ("Call", true));
            call.Solve();
            return call;
        }

        private static GH_Component Get(string response)
        {
            var get = Make("GetNestingResult", ("NestingApiResponse", response), ("Get", true));
            get.Solve();
            return get;
        }

        /// <summary>A closed w x h rectangle away from the origin, so a placement has to move it.</summary>
        private static (double x, double y)[] Outline((double w, double h) p)
            => new[] { (0.0, 0.0), (p.w, 0.0), (p.w, p.h), (0.0, p.h), (0.0, 0.0) }.Select(q => (q.Item1 + 500, q.Item2 + 300)).ToArray();

        private static string Request(int w, int h, int rotationSteps, params (double w, double h)[] parts) => new JObject
        {
            ["bins"] = new JArray(new JObject { ["id"] = 0, ["width"] = w, ["height"] = h }),
            ["parts"] = new JArray(parts.Select((p, i) => new JObject
            {
                ["id"] = i,
                ["points"] = new JArray(Outline(p).Select(q => new JObject { ["x"] = q.x, ["y"] = q.y })),
            })),
            ["config"] = new JObject { ["generations"] = 4, ["population"] = 16, ["rotationSteps"] = rotationSteps, ["spacing"] = 0, ["rectpack"] = 0 },
        }.ToString();

        [Fact]
        public void CallApiPostsAndRepeatsTheLastResponseWhileCallIsFalse()
        {
            var call = Call(_server.BaseUrl, Request(100, 100, 1, (40, 30)));
            Assert.Equal("OK", Text(call, "Status"));
            var response = Text(call, "Response");
            Assert.False(string.IsNullOrEmpty((string)JObject.Parse(response)["path"]));

            call.SetInput("Call", false);
            call.SetInput("Json", "not sent");
            call.Solve();
            Assert.Equal("OK", Text(call, "Status"));
            Assert.Equal(response, Text(call, "Response"));
        }

        [Fact]
        public void CallApiThatCannotConnectGivesItsErrorAndNoOutputs()
        {
            var call = Call("http://127.0.0.1:" + FreePort(), "{}");
            Assert.NotEmpty(call.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            Assert.Empty(call.Output("Status"));
            Assert.Empty(call.Output("Response"));

            // An HTTP error is a response, not a failed call: its status and body are output.
            var bad = Call(_server.BaseUrl, "not json");
            Assert.Empty(bad.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Equal("BadRequest", Text(bad, "Status"));
            Assert.StartsWith("bad JSON", (string)JObject.Parse(Text(bad, "Response"))["error"]);
        }

        [Fact]
        public void ServicePacksIntoMoreBinsTurnsPartsThatFitTurnedAndListsTooLargeOnes()
        {
            // 60x40 bins take one part each: 35x55 fits only turned, 50x30 twice; 70x70 fits nowhere.
            var parts = new[] { (50.0, 30.0), (50.0, 30.0), (35.0, 55.0), (70.0, 70.0) };
            var get = Get(Text(Call(_server.BaseUrl, Request(60, 40, 4, parts)), "Response"));
            Assert.Equal("OK", Text(get, "Status"));
            var result = JObject.Parse(Text(get, "NestingResult"));
            Assert.Equal(new[] { 0, 1, 2 }, result["bins"].Select(b => (int)b["id"]));
            Assert.All(result["bins"], b => Assert.Equal((60.0, 40.0), ((double)b["width"], (double)b["height"])));
            Assert.Equal(new[] { 0, 1, 2 }, result["placed"].Select(p => (int)p["id"]));
            Assert.Equal(new[] { 3 }, result["unplaced"].Select(p => (int)p["id"]));
            Assert.Equal(Outline(parts[3]), result["unplaced"][0]["points"].Select(q => ((double)q["x"], (double)q["y"])));
            Assert.Equal(new[] { 0.0, 0.0, Math.Round(Math.PI / 2, 9) }, result["placements"].OrderBy(p => (int)p["part"]).Select(p => Math.Round((double)p["rotation"], 9)));
            Assert.Equal(new[] { 0, 1, 2 }, result["placements"].Select(p => (int)p["bin"]).OrderBy(b => b)); // no two share a bin

            foreach (var placement in result["placements"])
            {
                // The outline turned about the origin, then moved by position, gives the placed points: closed, inside the bin.
                double a = (double)placement["rotation"], px = (double)placement["position"]["x"], py = (double)placement["position"]["y"];
                var placed = result["placed"].Single(p => (int)p["id"] == (int)placement["part"])["points"].ToList();
                var outline = Outline(parts[(int)placement["part"]]);
                Assert.Equal(outline.Length, placed.Count);
                for (int i = 0; i < outline.Length; i++)
                {
                    Assert.Equal(outline[i].x * Math.Cos(a) - outline[i].y * Math.Sin(a) + px, (double)placed[i]["x"], 6);
                    Assert.Equal(outline[i].x * Math.Sin(a) + outline[i].y * Math.Cos(a) + py, (double)placed[i]["y"], 6);
                    Assert.InRange((double)placed[i]["x"], -1e-6, 60 + 1e-6);
                    Assert.InRange((double)placed[i]["y"], -1e-6, 40 + 1e-6);
                }
            }

            // Without turning (rotationSteps 1), the 35x55 part is unplaced too.
            var plain = JObject.Parse(Text(Get(Text(Call(_server.BaseUrl, Request(60, 40, 1, parts[2])), "Response")), "NestingResult"));
            Assert.Empty(plain["placed"]);
            Assert.Equal(0, (int)plain["unplaced"].Single()["id"]);
        }

        [Fact]
        public void GetNestingResultWarnsOnMissingPathAndBadJsonAndSetsNothingForAnEmptyResponse()
        {
            var missing = Get("{\"id\":\"x\"}");
            Assert.Equal("Path not found in the JSON object.", missing.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
            // With Get still true it then asks for the bare endpoint, which the storage doesn't have.
            Assert.Equal("NotFound", Text(missing, "Status"));

            var bad = Get("{not json");
            Assert.StartsWith("Error parsing or accessing JSON: ", bad.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());

            var empty = Get("");
            Assert.Empty(empty.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(empty.Output("Status"));
            Assert.Empty(empty.Output("NestingResult"));

            // A storage that can't be reached gives its warning and leaves both outputs unset.
            Environment.SetEnvironmentVariable("NESTING_STORAGE_URL", "http://127.0.0.1:" + FreePort());
            var unreachable = Get("{\"path\":\"x\"}");
            Assert.NotEmpty(unreachable.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
            Assert.Empty(unreachable.Output("Status"));
            Assert.Empty(unreachable.Output("NestingResult"));
        }

        [Fact]
        public void UnknownIdIsNotFound()
        {
            var get = Get("{\"path\":\"no-such-id\"}");
            Assert.Equal("NotFound", Text(get, "Status"));
            using (var http = new System.Net.Http.HttpClient())
                Assert.Equal(HttpStatusCode.NotFound, http.GetAsync(_server.BaseUrl + "/nesting/no-such-id").Result.StatusCode);
        }

        [Fact]
        public void ChainGivesTwoSheetsForThreeBoardsThatNeedTwoBins()
        {
            // Grown by the 15 spacing, two 800x600 boards fit side by side in the 1820x900 bin, not three.
            var boards = new[] { Boards.Board(800, 600, 18), Boards.Board(800, 600, 18, x: 1000), Boards.Board(800, 600, 18, y: 1000) };
            var build = Make("BuildNestingCurve");
            build.SetInput("Geometries", boards);
            var nestingJson = Make("NestingJson");
            nestingJson.Connect("NestingCurves", build, "NestingCurves");
            var call = Make("CallAPI", ("Url", _server.BaseUrl), ("Endpoint", "nest"), ("Call", true));
            call.Connect("Json", nestingJson, "NestingJson");
            var get = Make("GetNestingResult", ("Get", true));
            get.Connect("NestingApiResponse", call, "Response");
            var show = Make("ShowNestingResult");
            show.Connect("NestingResult", get, "NestingResult");
            show.Connect("NestingGeometries", build, "NestingGeometries");
            var milling = Make("MillingConfig", ("Id", 1));
            var ePath = Make("EPath", ("Thickness", 18));
            ePath.Connect("Sheet", show, "Sheet");
            ePath.Connect("MillingConfig", milling, "MillingConfig");
            var serializer = Make("PathJsonSerializer");
            serializer.Connect("EPath", ePath, "EPath");

            var chain = new[] { build, nestingJson, call, get, show, milling, ePath, serializer };
            foreach (var c in chain) c.Solve();
            foreach (var c in chain)
                Assert.True(c.RuntimeMessages(GH_RuntimeMessageLevel.Error).Count == 0, c.Name + ": " + string.Join("; ", c.RuntimeMessages(GH_RuntimeMessageLevel.Error)));

            Assert.Equal(2, show.Output("Sheet").Count);
            Assert.Equal(3, show.Output("NestedGeometries").Count);
            var job = JObject.Parse(Text(serializer, "PathJson"));
            Assert.Equal(new[] { 0, 1 }, job["screws"].Select(s => (int)s["sheet"]));
            Assert.Equal(new[] { 0, 0, 1 }, job["paths"].Select(p => (int)p["sheet"]).OrderBy(i => i));
            // Each board's outline lies in its 1830x910 sheet, 800x600 as it was drawn.
            foreach (var outline in job["paths"].Select(p => p["ex_path"]))
            {
                Assert.All(outline, q => Assert.InRange((double)q["x"], 0, 1830));
                Assert.All(outline, q => Assert.InRange((double)q["y"], 0, 910));
                Assert.Equal(800, outline.Max(q => (double)q["x"]) - outline.Min(q => (double)q["x"]), 6);
                Assert.Equal(600, outline.Max(q => (double)q["y"]) - outline.Min(q => (double)q["y"]), 6);
            }
        }
    }
}
