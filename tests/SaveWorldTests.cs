using System;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ValneRen.Components.Engine;
using ValneRen.Tests.Helpers;
using Xunit;

namespace ValneRen.Tests
{
    /// <summary>
    /// SaveWorld lays each board flat on its largest face, writes it as a panel of the native engine
    /// (its stand-in, built next to the tests) and saves the world to the path the component names.
    /// </summary>
    public class SaveWorldTests
    {
        private static readonly string WorldPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "world_gh.json");
        private const double Tilt = Math.PI / 6;

        public SaveWorldTests()
        {
            // The component writes to the user's Downloads folder, which a user's machine has; the run creates it.
            Directory.CreateDirectory(Path.GetDirectoryName(WorldPath));
            File.Delete(WorldPath);
        }

        /// <summary>600 x 400 x 18 at (200, 100): a 50 x 50 through hole and a 100 x 80 pocket 12 deep.</summary>
        private static Brep FlatBoard() => Boards.Board(600, 400, 18,
            new[] { new Rect(100, 100, 50, 50) }, new[] { (new Rect(300, 150, 100, 80), 12.0) }, 200, 100);

        /// <summary>A plain 500 x 300 x 18 board turned about X by Tilt, its corner moved to (1000, 0, 200).</summary>
        private static Brep TiltedBoard()
        {
            var board = Boards.Board(500, 300, 18);
            var tilted = new Plane(new Point3d(1000, 0, 200), Vector3d.XAxis, new Vector3d(0, Math.Cos(Tilt), Math.Sin(Tilt)));
            board.Transform(Transform.PlaneToPlane(Plane.WorldXY, tilted));
            return board;
        }

        private static SaveWorldComponent Run(bool button, params Brep[] breps)
        {
            var comp = new SaveWorldComponent();
            comp.SetInput("Brep", breps);
            comp.SetInput("Button", button);
            comp.Solve();
            Assert.Empty(comp.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            return comp;
        }

        private static JArray Panels() => (JArray)JObject.Parse(File.ReadAllText(WorldPath))["panels"];

        private static JObject[] Lines(JToken panel, string type) =>
            panel["polylines"].Cast<JObject>().Where(l => (string)l["type"] == type).ToArray();

        /// <summary>Asserts a closed rectangle spanning [x0, x1] x [y0, y1].</summary>
        private static void AssertRect(JObject line, double x0, double x1, double y0, double y1)
        {
            Assert.True((bool)line["closed"]);
            var pts = line["points"].Select(p => (x: (double)p[0], y: (double)p[1])).ToArray();
            Assert.Equal(5, pts.Length);
            Assert.Equal(x0, pts.Min(p => p.x), 6);
            Assert.Equal(x1, pts.Max(p => p.x), 6);
            Assert.Equal(y0, pts.Min(p => p.y), 6);
            Assert.Equal(y1, pts.Max(p => p.y), 6);
        }

        private static void AssertVec(JToken v, double x, double y, double z)
        {
            Assert.Equal(x, (double)v[0], 6);
            Assert.Equal(y, (double)v[1], 6);
            Assert.Equal(z, (double)v[2], 6);
        }

        [Fact]
        public void SavesOnePanelPerBoard_InHundredths_PlacedWhereTheBoardWas()
        {
            Run(true, FlatBoard(), null, TiltedBoard());

            var panels = Panels();
            Assert.Equal(2, panels.Count);

            // Flat board: the outline is centred on its bottom face's middle (500, 300, 0), which is
            // where the panel goes back, unturned.
            var flat = panels[0];
            Assert.Equal(0.18, (double)flat["thickness"], 6);
            AssertVec(flat["position"], 5, 3, 0);
            AssertVec(flat["rotation"], 0, 0, 0);
            AssertRect(Lines(flat, "outer").Single(), -3, 3, -2, 2);
            AssertRect(Lines(flat, "hole").Single(), -2, -1.5, -1, -0.5);
            var pocket = Lines(flat, "pocket").Single();
            AssertRect(pocket, 0, 1, -0.5, 0.3);
            Assert.Equal(0.12, (double)pocket["depth"], 6);
            Assert.Equal(3, flat["polylines"].Count());
            Assert.All(flat["polylines"], l => Assert.False((bool)l["visible"]));

            // Tilted board: the transform back turns world XY about X by the tilt and moves it to the
            // bottom face's middle, (1000, 0, 200) + (250, 150 cos, 150 sin).
            var tilted = panels[1];
            Assert.Equal(0.18, (double)tilted["thickness"], 6);
            AssertVec(tilted["position"], 12.5, 1.5 * Math.Cos(Tilt), 2 + 1.5 * Math.Sin(Tilt));
            AssertVec(tilted["rotation"], Tilt, 0, 0);
            AssertRect(Lines(tilted, "outer").Single(), -2.5, 2.5, -1.5, 1.5);
            Assert.Single(tilted["polylines"]);
        }

        [Fact]
        public void ButtonFalse_WritesNothing()
        {
            Run(false, FlatBoard(), TiltedBoard());

            Assert.False(File.Exists(WorldPath));
        }

        [Fact]
        public void PressingTheButtonAgain_WritesTheSameWorld()
        {
            var breps = new[] { FlatBoard(), TiltedBoard() };
            Run(true, breps);
            var first = File.ReadAllText(WorldPath);
            File.Delete(WorldPath);

            Run(true, breps);

            Assert.Equal(first, File.ReadAllText(WorldPath));
        }
    }
}
