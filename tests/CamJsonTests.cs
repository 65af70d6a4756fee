/*
 * Drives the component chain up to PathJsonSerializer and checks the JSON it produces, then tests
 * the WriteJson, ReadJson and JsonItem components and the BoardJob console program. Each test
 * instance creates its own temporary folder with a GUID in its name, and Dispose deletes that
 * folder recursively. xUnit builds a new instance for every test, so written files never meet
 * across tests. The "Console" collection keeps this class from running in parallel with other
 * classes in that collection while BoardJob's test swaps Console.Out.
 */
using System;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ValneRen.Tests.Helpers;
using Xunit;

namespace ValneRen.Tests
{
    [Collection("Console")]
    public class CamJsonTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder name unique per test instance. The folder exists before any
        /// test writes into it.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "camjson-" + Guid.NewGuid())).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// The chain up to the serializer for one 600x400x18 board at (1000, 0) on a sheet with its
        /// corner there: a 100x50 through hole, a 6 deep pocket with a 20x20 island, a groove to dig
        /// and a screw.
        /// </summary>
        private static GH_Component Serializer()
        {
            // The board sits at x 1000, and every feature position is given relative to the
            // board's corner. The groove at x 1100 to 1500 is in world coordinates, so relative to
            // the sheet corner at (1000, 0) it becomes 100 to 500.
            var element = Host.Create("Element");
            element.SetInput("Brep", Boards.Board(600, 400, 18, holes: new[] { new Rect(100, 100, 100, 50) },
                pockets: new[] { (new Rect(300, 100, 200, 150), 6.0) }, x: 1000, islands: new[] { new Rect(350, 150, 20, 20) }));
            element.SetInput("DiggingCurves", new PolylineCurve(new[] { new Point3d(1100, 300, 15), new Point3d(1500, 300, 15) }));
            var milling = Host.Create("MillingConfig");
            milling.SetInput("Id", 1);
            var sheet = Host.Create("Sheet");
            sheet.SetInput("Id", 4);
            sheet.SetInput("Region", Host.Region(1000, 0));
            sheet.Connect("Elements", element, "Element");
            sheet.SetInput("Screws", new Point3d(1010, 20, 0));
            var ePath = Host.Create("EPath");
            ePath.Connect("Sheet", sheet, "Sheet");
            ePath.SetInput("Thickness", 18);
            ePath.Connect("MillingConfig", milling, "MillingConfig");
            var serializer = Host.Create("PathJsonSerializer");
            serializer.Connect("EPath", ePath, "EPath");
            // The components are solved in chain order, so each one finds its upstream output
            // already computed.
            foreach (var c in new[] { element, milling, sheet, ePath, serializer }) c.Solve();
            return serializer;
        }

        /// <summary>
        /// Sorting the (x, y) pairs, x first, makes the checks independent of which corner a loop
        /// starts at and which way it winds.
        /// </summary>
        private static (double, double)[] Xy(JToken points) => points.Select(p => ((double)p["x"], (double)p["y"])).OrderBy(p => p).ToArray();

        [Fact]
        public void PathJsonSerializer_WritesThePathAsIndentedJsonRelativeToTheSheetCorner()
        {
            var serializer = Serializer();
            Assert.Empty(Host.Errors(serializer));
            var json = (string)Assert.Single(serializer.Output("PathJson"));
            // Removing the carriage returns lets the indentation check pass with either line
            // ending. The check expects a two-space indent before "paths".
            Assert.Contains("\n  \"paths\": [", json.Replace("\r", ""));
            var root = JObject.Parse(json);

            var item = (JObject)Assert.Single(root["paths"]);
            // Coordinates are relative to the sheet corner. For example, the hole at world x 1100
            // to 1200 appears as 100 to 200.
            Assert.Equal(new[] { (0.0, 0.0), (0.0, 400.0), (600.0, 0.0), (600.0, 400.0) }, Xy(item["ex_path"]));
            Assert.Equal(new[] { (100.0, 100.0), (100.0, 150.0), (200.0, 100.0), (200.0, 150.0) }, Xy(Assert.Single(item["in_paths"])));
            var pocket = Assert.Single(item["pocket"]);
            Assert.Equal(new[] { (300.0, 100.0), (300.0, 250.0), (500.0, 100.0), (500.0, 250.0) }, Xy(pocket["ex_pocket"]));
            Assert.Equal(new[] { (350.0, 150.0), (350.0, 170.0), (370.0, 150.0), (370.0, 170.0) }, Xy(Assert.Single(pocket["in_pocket"])));
            // The pocket depth 6 appears both as the pocket's own deepness and in the item's
            // po_deepness list.
            Assert.Equal(6.0, (double)pocket["deepness"]);
            Assert.Equal(new[] { 6.0 }, item["po_deepness"].Select(d => (double)d));
            Assert.Equal(new[] { (100.0, 300.0, 15.0), (500.0, 300.0, 15.0) },
                Assert.Single(item["single_3d"]).Select(p => ((double)p["x"], (double)p["y"], (double)p["z"])));
            Assert.Equal(4, (int)item["sheet"]);

            var screw = Assert.Single(root["screws"]);
            // Screw (1010, 20) on sheet 4 becomes (10, 20) relative to the corner at (1000, 0).
            Assert.Equal((4, 10.0, 20.0), ((int)screw["sheet"], (double)screw["position"][0]["x"], (double)screw["position"][0]["y"]));
            // Comparing the compact JSON text also checks key order and that the sizes are written
            // as integers.
            Assert.Equal("[{\"width\":1820,\"depth\":910,\"price\":1000}]", root["bins"].ToString(Newtonsoft.Json.Formatting.None));
            // Only Id was set on MillingConfig. The other values, including xy speed 75, come from
            // the component itself.
            Assert.Equal((1, 4000, 75, 25, 18000, 3), ((int)root["material"]["id"], (int)root["material"]["price"], (int)root["material"]["xy_speed"],
                (int)root["material"]["z_speed"], (int)root["material"]["rotation_speed"], (int)root["material"]["v_bit_path_height"]));
            // Thickness is the 18 that was set. The finish, nesting and screw flags were never
            // set, and the test expects them all true.
            Assert.Equal((18.0, true, true, true, true), ((double)root["thickness"], (bool)root["finish"]["burr"], (bool)root["finish"]["sanding"],
                (bool)root["nesting"], (bool)root["screw"]));
            Assert.Equal(("3.4.2", "Rhinoceros"), ((string)root["plugin"]["version"], (string)root["plugin"]["platform"]));
        }

        [Fact]
        public void PathJsonSerializer_NoPathGivesItsError()
        {
            var serializer = Host.Create("PathJsonSerializer");
            serializer.SetInput("EPath", (object)null);
            serializer.Solve();

            Assert.Equal(new[] { "EPath is null" }, Host.Errors(serializer));
            Assert.Empty(serializer.Output("PathJson"));
        }

        /// <summary>
        /// The same WriteJson component is solved twice. With Write false no file appears, and
        /// after setting it to true the next solve writes the file. ReadJson must then return the
        /// text exactly as given, spacing included.
        /// </summary>
        [Fact]
        public void WriteJson_WritesOnlyWhileWriteIsTrue_ReadJsonReadsTheFileBack()
        {
            var file = System.IO.Path.Combine(dir, "job.json");
            var writer = Host.Create("WriteJson");
            writer.SetInput("Json", "{\"a\": 1}");
            writer.SetInput("SavePath", file);
            writer.SetInput("Write", false);
            writer.Solve();
            Assert.False(File.Exists(file));

            writer.SetInput("Write", true);
            writer.Solve();
            var reader = Host.Create("ReadJson");
            reader.SetInput("FilePath", file);
            reader.Solve();

            Assert.Empty(Host.Errors(writer).Concat(Host.Errors(reader)));
            Assert.Equal(new object[] { "{\"a\": 1}" }, reader.Output("Json"));
        }

        [Fact]
        public void ReadJson_MissingFileGivesItsError()
        {
            var reader = Host.Create("ReadJson");
            // Nothing in the test writes this name into the fresh folder, so the file cannot
            // exist.
            reader.SetInput("FilePath", System.IO.Path.Combine(dir, "none.json"));
            reader.Solve();

            Assert.Equal(new[] { "File does not exist" }, Host.Errors(reader));
            Assert.Empty(reader.Output("Json"));
        }

        [Fact]
        public void JsonItem_ReadsAValueBySlashPathWithArraySteps()
        {
            var serializer = Serializer();
            var json = JObject.Parse((string)serializer.Output("PathJson")[0]);
            var item = Host.Create("JsonItem");
            item.Connect("Json", serializer, "PathJson");
            // Three paths give three values in the same order. Square brackets index into arrays.
            // A path ending on an object or array gives that token's JSON text, as the expected
            // in_pocket[0] value shows, and a number gives its text, such as "4000".
            item.SetInput("Path", "paths[0]/ex_path[1]/x", "material/price", "paths[0]/pocket[0]/in_pocket[0]");
            item.Solve();

            Assert.Empty(Host.Errors(item));
            Assert.Equal(new object[] { json["paths"][0]["ex_path"][1]["x"].ToString(), "4000", json["paths"][0]["pocket"][0]["in_pocket"][0].ToString() },
                item.Output("Value"));
        }

        [Theory]
        [InlineData("", "a", "Json is null or empty")]
        [InlineData("{\"a\": [1]}", "", "Path is null or empty")]
        [InlineData("{\"a\": [1]}", "b", "Error in GetValueByPath: Element not found")]
        [InlineData("{\"a\": 1}", "a[0]", "Error in GetValueByPath: Array not found or index out of range")]
        public void JsonItem_EmptyInputOrMissingKeyGivesItsError(string json, string path, string error)
        {
            var item = Host.Create("JsonItem");
            item.SetInput("Json", json);
            item.SetInput("Path", path);
            item.Solve();

            Assert.Equal(new[] { error }, Host.Errors(item));
            Assert.Empty(item.Output("Value"));
        }

        [Fact]
        public void BoardJob_WritesTheJsonOfTheBoardItWasGivenAndNoMessages()
        {
            var file = System.IO.Path.Combine(dir, "board.json");
            // Console.Out is redirected so that BoardJob's printed line can be compared. The
            // finally block restores the previous writer even if Main throws.
            var stdout = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            int code;
            // From the arguments 600, 400, 18 and a file path, the test expects a 600 by 400
            // outline, thickness 18, exit code 0 and no printed line except the one naming the
            // file.
            try { code = BoardJob.Program.Main(new[] { "600", "400", "18", file }); }
            finally { Console.SetOut(stdout); }

            Assert.Equal(0, code);
            Assert.Equal($"wrote {file}", printed.ToString().Trim());
            var root = JObject.Parse(File.ReadAllText(file));
            Assert.Equal(new[] { (0.0, 0.0), (0.0, 400.0), (600.0, 0.0), (600.0, 400.0) }, Xy(Assert.Single(root["paths"])["ex_path"]));
            Assert.Equal(18.0, (double)root["thickness"]);
        }
    }
}
