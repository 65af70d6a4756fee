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
    /// <summary>
    /// xUnit makes a new instance for each test. So every test starts its own NestingServer in the
    /// constructor and stops it in Dispose.
    /// </summary>
    public class NestingServiceTests : IDisposable
    {
        private readonly NestingServer _server = new NestingServer(FreePort());

        public NestingServiceTests()
        {
            _server.Start();
            // Points NESTING_STORAGE_URL at this test's server. Dispose sets it back to null.
            Environment.SetEnvironmentVariable("NESTING_STORAGE_URL", _server.BaseUrl);
        }

        public void Dispose()
        {
            _server.Stop();
            Environment.SetEnvironmentVariable("NESTING_STORAGE_URL", null);
        }

        private static int FreePort()
        {
            // Port 0 asks the OS for a free loopback port. The listener is then stopped so the
            // server can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Creates a component by name and sets each given input. Wiring between components is left
        /// to Connect.
        /// </summary>
        private static GH_Component Make(string name, params (string input, object value)[] inputs)
        {
            var c = Host.Create(name);
            foreach (var (input, value) in inputs) c.SetInput(input, value);
            return c;
        }

        private static string Text(GH_Component c, string output) => (string)c.Output(output).Single();

        /// <summary>
        /// Posts json to the nest endpoint at url with Call true, then solves once.
        /// </summary>
        private static GH_Component Call(string url, string json)
        {
            var call = Make("CallAPI", ("Json", json), ("Url", url), ("Endpoint", "nest"), ("Call", true));
            call.Solve();
            return call;
        }

        /// <summary>
        /// Hands a CallAPI response to GetNestingResult with Get true and solves once.
        /// </summary>
        private static GH_Component Get(string response)
        {
            var get = Make("GetNestingResult", ("NestingApiResponse", response), ("Get", true));
            get.Solve();
            return get;
        }

        /// <summary>A closed w x h rectangle away from the origin, so a placement has to move it.</summary>
        private static (double x, double y)[] Outline((double w, double h) p)
            => new[] { (0.0, 0.0), (p.w, 0.0), (p.w, p.h), (0.0, p.h), (0.0, 0.0) }.Select(q => (q.Item1 + 500, q.Item2 + 300)).ToArray();

        /// <summary>
        /// Builds a request in the shape NestingJson sends: one w x h bin and one part per size,
        /// with ids from 0. Spacing is 0, so parts are not grown.
        /// </summary>
        private static string Request(int w, int h, params (double w, double h)[] parts) => new JObject
        {
            ["bins"] = new JArray(new JObject { ["id"] = 0, ["width"] = w, ["height"] = h }),
            ["parts"] = new JArray(parts.Select((p, i) => new JObject
            {
                ["id"] = i,
                ["points"] = new JArray(Outline(p).Select(q => new JObject { ["x"] = q.x, ["y"] = q.y })),
            })),
            ["config"] = new JObject { ["generations"] = 4, ["population"] = 16, ["rotationSteps"] = 1, ["spacing"] = 0, ["rectpack"] = 0 },
        }.ToString();

        [Fact]
        public void CallApiPostsAndRepeatsTheLastResponseWhileCallIsFalse()
        {
            // A single 40 x 30 part in a 100 x 100 bin. The response must carry a non-empty path.
            var call = Call(_server.BaseUrl, Request(100, 100, (40, 30)));
            Assert.Equal("OK", Text(call, "Status"));
            var response = Text(call, "Response");
            Assert.False(string.IsNullOrEmpty((string)JObject.Parse(response)["path"]));

            // With Call false and new Json text, the component must output the last status and
            // response rather than send the new text.
            call.SetInput("Call", false);
            call.SetInput("Json", "not sent");
            call.Solve();
            Assert.Equal("OK", Text(call, "Status"));
            Assert.Equal(response, Text(call, "Response"));
        }

        [Fact]
        public void CallApiOutputsTheStatusAndBodyOfAnHttpError()
        {
            // Text that is not JSON gets a BadRequest. The HTTP status and body become outputs,
            // with no error message on the component.
            var bad = Call(_server.BaseUrl, "not json");
            Assert.Empty(bad.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Equal("BadRequest", Text(bad, "Status"));
            Assert.StartsWith("bad JSON", (string)JObject.Parse(Text(bad, "Response"))["error"]);
        }

        [Fact]
        public void GetNestingResultWarnsOnMissingPathAndBadJsonAndSetsNothingForAnEmptyResponse()
        {
            // A response without a path gives one warning, and Status is an empty string.
            var missing = Get("{\"id\":\"x\"}");
            Assert.Equal("Path not found in the JSON object.", missing.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
            // Without a path no request is made, even with Get true: no status.
            Assert.Equal("", Text(missing, "Status"));

            var bad = Get("{not json");
            Assert.StartsWith("Error parsing or accessing JSON: ", bad.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());

            // An empty response sets no output and gives no warning.
            var empty = Get("");
            Assert.Empty(empty.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(empty.Output("Status"));
            Assert.Empty(empty.Output("NestingResult"));
        }

        [Fact]
        public void ChainGivesTwoSheetsForThreeBoardsThatNeedTwoBins()
        {
            // Grown by the 15 spacing, two 800x600 boards fit side by side in the 1820x900 bin, not three.
            var boards = new[] { Boards.Board(800, 600, 18), Boards.Board(800, 600, 18, x: 1000), Boards.Board(800, 600, 18, y: 1000) };
            // Every component is created and wired before anything is solved. Build's
            // NestingGeometries go straight to ShowNestingResult, so the breps are placed rather
            // than the outlines.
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
            // Solved in wiring order, so each component reads outputs its upstream has already
            // computed.
            foreach (var c in chain) c.Solve();
            foreach (var c in chain)
                Assert.True(c.RuntimeMessages(GH_RuntimeMessageLevel.Error).Count == 0, c.Name + ": " + string.Join("; ", c.RuntimeMessages(GH_RuntimeMessageLevel.Error)));

            Assert.Equal(2, show.Output("Sheet").Count);
            Assert.Equal(3, show.Output("NestedGeometries").Count);
            var job = JObject.Parse(Text(serializer, "PathJson"));
            // One screws entry per sheet, in sheet order.
            Assert.Equal(new[] { 0, 1 }, job["screws"].Select(s => (int)s["sheet"]));
            Assert.Equal(new[] { 0, 0, 1 }, job["paths"].Select(p => (int)p["sheet"]).OrderBy(i => i));
            // Each board's outline lies in its 1830x910 sheet, 800x600 as it was drawn.
            foreach (var outline in job["paths"].Select(p => p["ex_path"]))
            {
                Assert.All(outline, q => Assert.InRange((double)q["x"], 0, 1830));
                Assert.All(outline, q => Assert.InRange((double)q["y"], 0, 910));
                // Precision 6 compares to six decimal places: the placed outline must keep its 800
                // x 600 size.
                Assert.Equal(800, outline.Max(q => (double)q["x"]) - outline.Min(q => (double)q["x"]), 6);
                Assert.Equal(600, outline.Max(q => (double)q["y"]) - outline.Min(q => (double)q["y"]), 6);
            }
        }
    }
}
