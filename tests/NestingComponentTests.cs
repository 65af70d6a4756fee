/*
 * Runs the BuildNestingCurve, NestingJson, FastNesting and ShowNestingResult components through
 * the Host helpers with boards made by Boards.Board, and checks their outputs: flat outlines,
 * request JSON, placed copies, sheets, screws and id dots. Each test creates a component by name,
 * sets named inputs, calls Solve and reads flat outputs or output trees. Some tests change an
 * input or solve again on the same component. Sizes and positions are compared with Near, Sizes,
 * Extent and Sorted from the Nest helpers. AssertApartOnSheet checks placed parts against an 1820
 * x 910 sheet. The Result string is shared with NestingRuleTests, which edits it to build broken
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ValneRen.Tests.Helpers;
using VelleNor.CAM.Models;
using Xunit;
using static ValneRen.Tests.Helpers.Host;
using static ValneRen.Tests.Helpers.Nest;

namespace ValneRen.Tests
{
    /// <summary>Each nesting job run through the stand-in host with real boards.</summary>
    public class NestingComponentTests
    {
        /// <summary>
        /// Whatever the tilt and turn, the aligned board is expected to be 400 x 600 x 18. For the
        /// 600 x 400 cases this means its X and Y extents are swapped against the w and d it was
        /// built with.
        /// </summary>
        [Theory]
        [InlineData(30, 0, 400, 600)] // tilted, box longer in Y: no swap
        [InlineData(30, 20, 600, 400)] // tilted, box longer in X: the directions swap
        [InlineData(0, 20, 600, 400)] // already flat: only turned about Z
        [InlineData(0, -20, 600, 400)] // flat, turned the other way: the turn keeps its sign
        public void BuildNestingCurve_Align_LaysABoardFlatAndSquare(double tilt, double spin, double w, double d)
        {
            // Tilt receives the point (100, 50, 300). The expected bottom of 300 for an untilted
            // board comes from that height.
            var input = Tilt(Boards.Board(w, d, 18), tilt, spin, new Point3d(100, 50, 300));
            var inputBox = input.GetBoundingBox(true);
            // The second board is not part of the alignment checks. It only shows that a second
            // geometry gets its own 300 x 200 outline.
            var second = Boards.Board(300, 200, 18, x: 40, y: 70);
            var c = Create("BuildNestingCurve");
            c.SetInput("Geometries", input, null, second);
            c.SetInput("Align", true);
            c.Solve();

            var geometries = c.Output("NestingGeometries").Cast<Brep>().ToList();
            Assert.Equal(2, geometries.Count);
            var board = geometries[0];
            // A copy is aligned: the input board stays where it was.
            Assert.NotSame(input, board);
            Near(Extent(inputBox), Extent(input.GetBoundingBox(true)));
            var curves = c.Output("NestingCurves").Cast<Curve>().ToList();
            Assert.Equal(2, curves.Count);
            // Zip pairs each outline with its board's size in input order. Both sizes are sorted
            // before comparing, so an outline may run either of its sides along X.
            foreach (var (curve, size) in curves.Zip(new[] { (w, d), (300.0, 200.0) }, (a, b) => (a, b)))
            {
                // Five control points make a closed rectangle: four corners plus the first one
                // repeated at the end.
                var pts = ((NurbsCurve)curve).Points.Select(p => p.Location).ToList();
                Assert.Equal(5, pts.Count);
                Assert.True(curve.IsClosed);
                // Outlines lie at Z 0 even when the aligned board keeps a height of 300.
                Assert.All(pts, p => Near(0, p.Z));
                var box = curve.GetBoundingBox(true);
                Near(Sorted(size.Item1, size.Item2), Sorted(Sizes(box)[0], Sizes(box)[1]));
            }
            // The aligned board lies with its faces on world planes, its short side along X: its box
            // is the board itself.
            var boardBox = board.GetBoundingBox(true);
            Near(new[] { 400, 600, 18.0 }, Sizes(boardBox), 1e-6);
            // A tilted board is laid on XY with its material above it; a flat one keeps its height.
            double bottom = tilt != 0 ? 0 : 300;
            Near(new[] { bottom, bottom + 18 }, new[] { boardBox.Min.Z, boardBox.Max.Z });
        }

        [Fact]
        public void BuildNestingCurve_WithoutBBox_PassesTheBottomOutlineThrough()
        {
            // The L is 300 x 250 overall, with a 200 x 150 notch out of its top right. A closed
            // polyline through these six corners has seven points, which matches the count
            // expected below.
            var lShape = Brep.CreatePlanarBreps(Loop(0, 0, 300, 0, 300, 100, 100, 100, 100, 250, 0, 250), 0.01)[0];
            var raised = Boards.Board(200, 100, 18);
            // Raised to Z 300, so the second outline shows whether a board off the XY plane comes
            // out flat.
            raised.Translate(new Vector3d(0, 0, 300));
            var c = Create("BuildNestingCurve");
            c.SetInput("Geometries", lShape, raised);
            c.SetInput("UseBBox", false);
            c.Solve();
            var outline = (Curve)c.Output("NestingCurves")[0];
            // With UseBBox false, the board's own bottom outline is expected as a degree-1
            // polyline, not a rectangle.
            Assert.Equal(1, outline.Degree);
            Assert.Equal(7, ((PolylineCurve)outline).PointCount);
            // 45000 is the 300 x 100 strip along the bottom plus the 100 x 150 column above its
            // left end.
            Near(300 * 100 + 100 * 150, AreaMassProperties.Compute(outline).Area);

            // The same component is solved again with UseBBox true. The L then becomes its 300 x
            // 250 bounding rectangle, listed counter-clockwise from the origin with the first
            // point repeated.
            c.SetInput("UseBBox", true);
            c.Solve();
            var rect = ((NurbsCurve)c.Output("NestingCurves")[0]).Points.Select(p => p.Location).ToList();
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(300, 0, 0), new Point3d(300, 250, 0), new Point3d(0, 250, 0), new Point3d(0, 0, 0) }, rect);
            // A board off the XY plane still gets a flat rectangle.
            Assert.All(((NurbsCurve)c.Output("NestingCurves")[1]).Points, p => Near(0, p.Location.Z));
        }

        [Fact]
        public void NestingJson_GrowsEachOutlineBySpacingIntoOneBin()
        {
            // Only NestingCurves is set, so the bins and config checked below are what the
            // component sends when nothing else is given.
            var c = Create("NestingJson");
            // The third, a crossed (bow-tie) outline, has no offset and is sent as it is.
            c.SetInput("NestingCurves", Rect(0, 0, 100, 50), Rect(300, 0, 100, 50, clockwise: true), Loop(0, 0, 100, 100, 100, 0, 0, 100));
            c.Solve();
            var json = JObject.Parse((string)c.Output("NestingJson").Single());

            Assert.Equal(JToken.Parse("[{\"id\":0,\"width\":1820,\"height\":900}]"), json["bins"], JToken.EqualityComparer);
            Assert.Equal(JToken.Parse("{\"generations\":4,\"population\":16,\"rotationSteps\":1,\"spacing\":15.0,\"rectpack\":0}"), json["config"], JToken.EqualityComparer);
            var parts = json["parts"].ToList();
            // Part ids follow input order from 0.
            Assert.Equal(new[] { 0, 1, 2 }, parts.Select(p => (int)p["id"]));
            // The bow-tie's y values are the drawn ones, not pushed out by 15.
            Assert.Equal(new[] { 0, 100, 0, 100, 0.0 }, parts[2]["points"].Select(p => (double)p["y"]));
            // Zip stops at the shorter sequence, so only the two grown rectangles are checked
            // here. A 100 x 50 rectangle grown by 15 spans 130 x 80 from (x0 - 15, -15): x0 is -15
            // for the one at x 0 and 285 for the one at x 300. The clockwise one is expected to
            // grow outward in the same way.
            foreach (var (part, x0) in parts.Zip(new[] { -15.0, 285.0 }, (p, x) => (p, x)))
            {
                var xs = part["points"].Select(p => (double)p["x"]).ToList();
                var ys = part["points"].Select(p => (double)p["y"]).ToList();
                Near(new[] { x0, -15, 130, 80 }, new[] { xs.Min(), ys.Min(), xs.Max() - xs.Min(), ys.Max() - ys.Min() });
            }
        }

        [Fact]
        public void NestingJson_SendsPolyCurveNurbsControlPointsAndTheGivenSettings()
        {
            // The polycurve is a three-point polyline plus the line back to its start. Only the
            // polyline's three points are expected in the request.
            var poly = new PolyCurve();
            poly.Append(new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(50, 20, 0), new Point3d(100, 0, 0) }).ToNurbsCurve());
            poly.Append(new LineCurve(new Point3d(100, 0, 0), new Point3d(0, 0, 0)));
            var c = Create("NestingJson");
            // The second curve is an open line, and its part is expected with an empty points
            // list.
            c.SetInput("NestingCurves", poly, new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
            // The bin sent is 10 smaller than the given size in each direction: 2440 x 1220
            // becomes 2430 x 1210.
            c.SetInput("BinWidth", 2440);
            c.SetInput("BinHeight", 1220);
            c.SetInput("Generations", 10);
            c.SetInput("Populations", 20);
            c.SetInput("RotationSteps", 4);
            c.SetInput("Spacing", 0);
            c.SetInput("RectPacking", true);
            c.Solve();
            var json = JObject.Parse((string)c.Output("NestingJson").Single());
            Assert.Equal(JToken.Parse("[{\"id\":0,\"width\":2430,\"height\":1210}]"), json["bins"], JToken.EqualityComparer);
            // Spacing 0 is expected back as 0.0, and RectPacking true as rectpack 1.
            Assert.Equal(JToken.Parse("{\"generations\":10,\"population\":20,\"rotationSteps\":4,\"spacing\":0.0,\"rectpack\":1}"), json["config"], JToken.EqualityComparer);
            Assert.Equal(JToken.Parse("[{\"x\":0.0,\"y\":0.0},{\"x\":50.0,\"y\":20.0},{\"x\":100.0,\"y\":0.0}]"), json["parts"][0]["points"], JToken.EqualityComparer);
            Assert.Empty(json["parts"][1]["points"]);
        }

        /// <summary>Five boards on 1820 x 910, one of them 2500 long.</summary>
        private static Brep[] FiveBoards() => new[]
        {
            Boards.Board(600, 400, 18), Boards.Board(2500, 400, 18, x: 100), Boards.Board(800, 500, 18, holes: new[] { new Rect(100, 100, 50, 50) }),
            Boards.Board(500, 300, 18), Boards.Board(400, 300, 18),
        };

        /// <summary>
        /// The 2500 board is longer than the 1820 sheet, so one warning is expected and the other
        /// four boards share sheet 0.
        /// </summary>
        [Fact]
        public void FastNesting_PacksBoardsOnSheets_AndLeavesTheLongOneOut()
        {
            var boards = FiveBoards();
            // Input extents are recorded before solving, so the checks afterwards can show that
            // only copies were moved.
            var inputBoxes = boards.Select(b => Extent(b.GetBoundingBox(true))).ToList();
            var c = Create("FastNesting");
            c.SetInput("NestingGeometries", boards.Cast<object>().ToArray());
            c.SetInput("ShowId", true);
            c.Solve();

            Assert.Equal(new[] { "配置できないパーツがあります。" }, Warnings(c));
            // Copies are placed: every input board stays where it was.
            for (int i = 0; i < boards.Length; i++) Near(inputBoxes[i], Extent(boards[i].GetBoundingBox(true)));
            var unplaced = (Brep)c.Output("UnNestedGeometries").Single();
            // Only sizes are compared: the unplaced output must have board 1's size.
            Near(Sizes(boards[1].GetBoundingBox(true)), Sizes(unplaced.GetBoundingBox(true)));
            var sheet = (Sheet)c.Output("Sheet").Single();
            Assert.Equal((0, 1820, 910), (sheet.id, sheet.xSize, sheet.ySize));
            // ResultTree branch {0} lists the ids on sheet 0. Their order is not fixed, so they
            // are sorted.
            Assert.Equal(new[] { 0, 2, 3, 4 }, c.OutputTree("ResultTree").Branch(new GH_Path(0)).Cast<int>().OrderBy(i => i));
            var tree = c.OutputTree("NestedGeometriesTree");
            // NestedGeometriesTree has one branch per placed part, and the path index is the
            // part's id.
            Assert.Equal(new[] { 0, 2, 3, 4 }, tree.Paths.Select(p => p.Indices[0]));
            // Maps each id to its single placed copy. Each copy keeps its input size and lies
            // inside sheet 0 at the origin.
            var placed = tree.Paths.ToDictionary(p => p.Indices[0], p => (Brep)tree.Branch(p).Single());
            Assert.All(placed, p => Near(Sizes(boards[p.Key].GetBoundingBox(true)), Sizes(p.Value.GetBoundingBox(true))));
            AssertApartOnSheet(placed.Values.ToList(), 0, 0);

            // Every part becomes an element of its sheet, and the ids sit at the outlines' centroids.
            Assert.Equal(4, sheet.ToPathItem().Count);
            var dots = c.Output("Ids").Cast<TextDot>().ToList();
            Assert.Equal(new[] { "0", "2", "3", "4" }, dots.Select(d => d.Text).OrderBy(t => t));
            foreach (var dot in dots)
            {
                // Each dot is expected over its part's bounding-box centre at Z 0. The dot's text
                // is the id used to look up the part.
                var center = placed[int.Parse(dot.Text)].GetBoundingBox(true).Center;
                Near(new[] { center.X, center.Y, 0 }, new[] { dot.Location.X, dot.Location.Y, dot.Location.Z });
            }
            Assert.Equal(new[] { "0" }, c.Output("SheetNumbers").Cast<TextEntity>().Select(t => t.RichText));
        }

        [Fact]
        public void FastNesting_DivideParts_CutsTheLongBoard_AndTheJobSerializes()
        {
            var boards = FiveBoards();
            var c = Create("FastNesting");
            c.SetInput("NestingGeometries", boards.Cast<object>().ToArray());
            // DivideParts cuts the 2500 board instead of leaving it out. Rows 2 puts the second
            // sheet below the first.
            c.SetInput("DivideParts", true);
            c.SetInput("Rows", 2);
            c.Solve();

            Assert.Empty(Warnings(c));
            Assert.Empty(c.Output("UnNestedGeometries"));
            // Both halves keep the long board's id 1 and fill a second sheet.
            var result = c.OutputTree("ResultTree");
            Assert.Equal(new object[] { 0, 2, 3, 4 }, result.Branch(new GH_Path(0)).OrderBy(i => i));
            // Branch {1} holds the two halves, both tagged with the long board's id.
            Assert.Equal(new object[] { 1, 1 }, result.Branch(new GH_Path(1)));
            var pieces = c.OutputTree("NestedGeometriesTree").Branch(new GH_Path(1)).Cast<Brep>().ToList();
            Assert.Equal(2, pieces.Count);
            // 2500 halved once gives 1250, which fits the 1820 sheet.
            Assert.All(pieces, p => Near(new[] { 1250, 400, 18.0 }, Sizes(p.GetBoundingBox(true))));
            // No naked edges: each half is expected to be a closed solid after the cut.
            Assert.All(pieces, p => Assert.Empty(p.DuplicateNakedEdgeCurves(true, true)));

            // Two rows: the second sheet sits one sheet height and the 200 gap below the first.
            var outlines = c.Output("SheetCurves").Cast<Curve>().Select(s => s.GetBoundingBox(true)).ToList();
            Near(new[] { 0, 0, 0, -1110.0 }, new[] { outlines[0].Min.X, outlines[0].Min.Y, outlines[1].Min.X, outlines[1].Min.Y });
            // The halves lie on the second sheet, so they are checked against its corner at (0,
            // -1110).
            AssertApartOnSheet(pieces, 0, -1110);

            var sheets = c.Output("Sheet").Cast<Sheet>().ToList();
            Assert.Equal(new[] { 0, 1 }, sheets.Select(s => s.id));
            foreach (var s in sheets)
            {
                // Each sheet has one screw entry with four positions. All of them are strictly
                // inside the sheet in sheet coordinates.
                var screws = s.GetScrews().Single().position;
                Assert.Equal(4, screws.Count);
                Assert.All(screws, p => Assert.True(p.x > 0 && p.x < s.xSize && p.y > 0 && p.y < s.ySize, $"screw {p.x},{p.y} off sheet {s.id}"));
            }

            // EPath reads the Sheet output, and PathJsonSerializer turns EPath's result into the
            // job JSON.
            var ePath = Create("EPath");
            ePath.Connect("Sheet", c, "Sheet");
            ePath.Solve();
            var serializer = Create("PathJsonSerializer");
            serializer.Connect("EPath", ePath, "EPath");
            serializer.Solve();
            var job = JObject.Parse((string)serializer.Output("PathJson").Single());
            var paths = job["paths"].ToList();
            // Six paths: four boards on sheet 0 and the two halves on sheet 1.
            Assert.Equal(new[] { 0, 0, 0, 0, 1, 1 }, paths.Select(p => (int)p["sheet"]).OrderBy(i => i));
            // Path points are sheet-local. The second sheet's parts, drawn at Y -1110, still fall
            // within 0..910.
            Assert.All(paths.SelectMany(p => p["ex_path"]), p => Assert.InRange((double)p["x"], 0, 1820));
            Assert.All(paths.SelectMany(p => p["ex_path"]), p => Assert.InRange((double)p["y"], 0, 910));
            // The 800 x 500 board is the only one with a hole, so exactly one path is expected to
            // carry one inner path.
            Assert.Single(paths, p => p["in_paths"].Count() == 1);
        }

        /// <summary>The parts lie inside the sheet at (x, y) within clearance + spacing, at least 2 x spacing apart.</summary>
        private static void AssertApartOnSheet(IList<Brep> parts, double x, double y)
        {
            var boxes = parts.Select(p => p.GetBoundingBox(true)).ToList();
            foreach (var b in boxes)
            {
                // 20 is the inset from each sheet edge, 1820 x 910 is the sheet size, and 1e-6
                // allows for rounding.
                Assert.True(b.Min.X >= x + 20 - 1e-6 && b.Max.X <= x + 1820 - 20 + 1e-6, $"{b} off the sheet at {x},{y}");
                Assert.True(b.Min.Y >= y + 20 - 1e-6 && b.Max.Y <= y + 910 - 20 + 1e-6, $"{b} off the sheet at {x},{y}");
            }
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    var a = boxes[i];
                    var b = boxes[j];
                    // The gap is the largest separation along X or along Y. It is positive once
                    // the boxes are apart on either axis. For example, a.Max.X 600 and b.Min.X 640
                    // give 40 even if their Y ranges overlap.
                    double gap = Math.Max(Math.Max(b.Min.X - a.Max.X, a.Min.X - b.Max.X), Math.Max(b.Min.Y - a.Max.Y, a.Min.Y - b.Max.Y));
                    // 30 is twice the 15 spacing.
                    Assert.True(gap >= 30 - 1e-6, $"{a} and {b} are {gap} apart");
                }
        }

        /// <summary>Two sheets of 1000 x 500; part 0 upright, part 1 a quarter turn, part 2 unplaced.</summary>
        public const string Result = @"{
  ""bins"": [{""id"":0,""width"":1000,""height"":500},{""id"":1,""width"":1000,""height"":500}],
  ""placements"": [{""bin"":0,""part"":0,""position"":{""x"":15,""y"":15},""rotation"":0},
                   {""bin"":1,""part"":1,""position"":{""x"":415,""y"":15},""rotation"":1.5707963267948966}],
  ""placed"": [{""id"":0,""points"":[{""x"":0,""y"":0},{""x"":330,""y"":0},{""x"":330,""y"":230},{""x"":0,""y"":230},{""x"":0,""y"":0}]},
               {""id"":1,""points"":[{""x"":300,""y"":0},{""x"":430,""y"":0},{""x"":430,""y"":230},{""x"":300,""y"":230},{""x"":300,""y"":0}]}],
  ""unplaced"": [{""id"":2,""points"":[]}]
}";

        [Fact]
        public void ShowNestingResult_MovesTheBrepsOntoTheirSheets()
        {
            // The 900 x 900 board is part 2, which Result lists as unplaced.
            var parts = new[] { Boards.Board(300, 200, 18), Boards.Board(200, 100, 18), Boards.Board(900, 900, 18) };
            var c = Create("ShowNestingResult");
            c.SetInput("NestingResult", Result);
            c.SetInput("NestingGeometries", parts.Cast<object>().ToArray());
            // The screw at X 1200 falls on the second sheet, whose outline spans 1100..2110.
            c.SetInput("Screws", new Point3d(1200, 100, 0), new Point3d(0, 100, 0));
            c.SetInput("ShowId", true);
            c.Solve();

            Assert.Equal(new[] { "配置できないパーツがあります。1" }, Warnings(c));
            // The unplaced part is passed through as the same object, not as a copy.
            Assert.Same(parts[2], c.Output("UnNestedGeometries").Single());
            var nested = c.Output("NestedGeometries").Cast<Brep>().ToList();
            Assert.Equal(2, nested.Count);
            var b0 = nested[0].GetBoundingBox(true);
            var b1 = nested[1].GetBoundingBox(true);
            // Part 0 at position (15, 15), plus the 5 sheet clearance, gives 20..320 x 20..220.
            Near(new[] { 20, 20, 320, 220.0 }, new[] { b0.Min.X, b0.Min.Y, b0.Max.X, b0.Max.Y });
            // Turned a quarter turn about the origin, then moved onto the second sheet at X 1100.
            Near(new[] { 1420, 20, 1520, 220.0 }, new[] { b1.Min.X, b1.Min.Y, b1.Max.X, b1.Max.Y });
            // Copies are moved: the inputs stay at the origin.
            Near(new[] { 0, 0, 0, 200, 100, 18.0 }, Extent(parts[1].GetBoundingBox(true)));

            // Sheets of 1000 x 500 plus the clearance on each side, side by side along X.
            var outlines = c.Output("SheetCurves").Cast<Curve>().Select(s => s.GetBoundingBox(true)).ToList();
            Near(new[] { 0, 0, 1010, 510, 1100, 0, 2110, 510.0 }, outlines.SelectMany(b => new[] { b.Min.X, b.Min.Y, b.Max.X, b.Max.Y }).ToArray());
            var sheets = c.Output("Sheet").Cast<Sheet>().ToList();
            // Each sheet holds one part.
            Assert.Equal(new[] { 1, 1 }, sheets.Select(s => s.ToPathItem().Count));
            var corners = sheets[0].GetScrews().Single().position;
            // Every corner screw is inset by half the 13 screw clearance in X and in Y.
            Near(new[] { 6.5, 6.5, 1003.5, 6.5, 1003.5, 503.5, 6.5, 503.5 }, corners.SelectMany(p => new[] { p.x, p.y }).ToArray());
            // The second sheet gets only the given screw, not four corners: 1200 less the sheet's
            // 1100 gives local x 100.
            var given = sheets[1].GetScrews().Single().position.Single();
            Near(new[] { 100, 100.0 }, new[] { given.x, given.y });

            var dots = c.Output("Ids").Cast<TextDot>().ToList();
            Assert.Equal(new[] { "0", "1" }, dots.Select(d => d.Text));
            // The dots sit at the box centres: (20 + 320) / 2 = 170, (20 + 220) / 2 = 120, and
            // (1420 + 1520) / 2 = 1470.
            Near(new[] { 170, 120, 1470, 120.0 }, new[] { dots[0].Location.X, dots[0].Location.Y, dots[1].Location.X, dots[1].Location.Y });

            // A second solution places the parts the same.
            c.Solve();
            Near(Extent(b1), Extent(((Brep)c.Output("NestedGeometries")[1]).GetBoundingBox(true)));
        }

        [Fact]
        public void ShowNestingResult_WithoutBreps_ShrinksThePlacedOutlinesBack()
        {
            // With no NestingGeometries, the placed outlines from Result are drawn instead, shrunk
            // by the 15 spacing: 330 x 230 goes back to 300 x 200.
            var c = Create("ShowNestingResult");
            c.SetInput("NestingResult", Result);
            c.SetInput("ShowId", true);
            c.Solve();

            Assert.Empty(Errors(c));
            var outlines = c.Output("NestedGeometries").Cast<Curve>().ToList();
            Assert.All(outlines, o => Assert.True(o.IsClosed));
            var boxes = outlines.Select(o => o.GetBoundingBox(true)).ToList();
            Near(new[] { 20, 20, 320, 220.0 }, new[] { boxes[0].Min.X, boxes[0].Min.Y, boxes[0].Max.X, boxes[0].Max.Y });
            Near(new[] { 1420, 20, 1520, 220.0 }, new[] { boxes[1].Min.X, boxes[1].Min.Y, boxes[1].Max.X, boxes[1].Max.Y });
            var sheets = c.Output("Sheet").Cast<Sheet>().ToList();
            // The second sheet's path is sheet-local: 1420..1520 less the sheet at 1100 gives
            // 320..420.
            var ex = sheets[1].ToPathItem().Single().ex_path;
            Near(new[] { 320, 420, 20, 220.0 }, new[] { ex.Min(p => p.x), ex.Max(p => p.x), ex.Min(p => p.y), ex.Max(p => p.y) });
            Assert.Equal(new[] { "0", "1" }, c.Output("Ids").Cast<TextDot>().Select(d => d.Text));
            // Nothing is given to pass through, so UnNestedGeometries stays empty although Result
            // lists part 2.
            Assert.Empty(c.Output("UnNestedGeometries"));
        }
    }
}
