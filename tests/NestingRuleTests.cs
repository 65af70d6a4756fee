/*
 * Exercises the rules under the nesting components directly. It covers RectPacker filling bins
 * with rectangles, NestingUtility offsetting, subdividing and converting outlines, and
 * BrepAlignment laying a board on XY. It also covers the GH_NPath cast and ShowNestingResult's
 * errors and warnings on broken result JSON. RectPacker receives bin and part lists and is checked
 * both for its returned placements and for what it adds to or reorders in those lists. BadResults
 * builds its broken inputs by editing NestingComponentTests.Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ValneRen.Components.Nesting;
using ValneRen.RectPack;
using ValneRen.Tests.Helpers;
using ValneRen.Types;
using VelleNor.CAM.Models;
using VelleNor.Engine;
using Xunit;
using static ValneRen.Tests.Helpers.Host;
using static ValneRen.Tests.Helpers.Nest;

namespace ValneRen.Tests
{
    /// <summary>The rules the nesting jobs rest on: packing, offsets, division, orientation and result JSON errors.</summary>
    public class NestingRuleTests
    {
        /// <summary>
        /// Builds a part from a w x d rectangle with its corner at (x, y).
        /// </summary>
        private static RectPart Part(int id, double x, double y, double w, double d) => new RectPart(id, Rect(x, y, w, d), 0);

        [Fact]
        public void RectPacker_TurnsAPartAQuarterThatOnlyFitsTurned()
        {
            // Without RotateParts the same part is left out: FastNesting_RotateParts_TurnsABoardThatOnlyFitsTurned.
            var bins = new List<RectBin> { new RectBin(0, 100, 50) };
            // The 40 x 90 part is taller than the 100 x 50 bin, so it fits only turned.
            var result = new RectPacker(bins, new List<RectPart> { Part(7, 10, 20, 40, 90) }, true).Run();
            // No extra bin is opened for a part that fits.
            Assert.Single(bins);
            var p = result.placements.Single();
            Assert.Empty(result.unplaced);
            // The corners turned about the origin span x -110..-20, y 10..50; the position moves that box to 0, 0.
            Assert.Equal((0, 7, 90.0), (p.Bin, p.Part, p.Rotation));
            // The position is the translation applied after turning: -110 + 110 = 0 and 10 - 10 =
            // 0.
            Near(new[] { 110, -10.0 }, new[] { p.Position.x, p.Position.y });
        }

        [Fact]
        public void RectPacker_PlacesLargestFirst_OpensNewBins_AndLeavesOversizedPartsOut()
        {
            var bins = new List<RectBin> { new RectBin(0, 100, 50) };
            var parts = new List<RectPart> { Part(0, 0, 0, 60, 40), Part(1, 0, 0, 70, 45), Part(2, 200, 300, 30, 20), Part(3, 0, 0, 200, 10) };
            // Run reorders the given parts list in place by area, largest first: 3150, 2400, 2000,
            // 600.
            var result = new RectPacker(bins, parts, true).Run();

            Assert.Equal(new[] { 1, 0, 3, 2 }, parts.Select(p => p.id));
            // Part 3 is 200 long, more than the 100-wide bin even when turned, so it is the one
            // left unplaced.
            Assert.Equal(3, result.unplaced.Single().Part);
            // Part 0 (60 x 40) does not fit beside part 1 (70 x 45) in the 100-wide bin, so a
            // second bin is added to the caller's list.
            Assert.Equal(2, bins.Count);
            // Positions are translations from where a part was drawn. Part 2, drawn at (200, 300),
            // goes to (70, 0) beside part 1, giving (-130, -300).
            Assert.Equal(new[] { (0, 1, 0.0, 0.0), (1, 0, 0.0, 0.0), (0, 2, -130.0, -300.0) },
                result.placements.Select(p => (p.Bin, p.Part, p.Position.x, p.Position.y)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Offsets_GrowAnOutlineWhateverItsWinding(bool clockwise)
        {
            // Expected area is 5000 + 4500 + 706.9 ≈ 10206.9. The tolerance of 10 allows for
            // corners drawn as chords.
            var round = NestingUtility.OffsetCurve(Rect(0, 0, 100, 50, clockwise), 15);
            Near(new[] { 130, 80, 0.0 }, Sizes(round.GetBoundingBox(true)), 1e-3);
            // Round corners: the sides pushed out plus four quarter circles (drawn as chords).
            Near(100 * 50 + 2 * 15 * 150 + Math.PI * 15 * 15, AreaMassProperties.Compute(round).Area, 10);
        }

        [Theory]
        [InlineData(false, 300, 1500)]
        [InlineData(true, 1500, 300)]
        public void FastNesting_RotateParts_TurnsABoardThatOnlyFitsTurned(bool rotate, double w, double d)
        {
            // The 300 x 1500 board is taller than the 910 sheet. Turned, it is 1500 x 300 and
            // fits.
            var board = Boards.Board(300, 1500, 18);
            var c = Create("FastNesting");
            c.SetInput("NestingGeometries", board);
            c.SetInput("RotateParts", rotate);
            c.Solve();
            // Unturned, the board stays unplaced: no sheet and one warning.
            Assert.Equal(rotate ? 1 : 0, c.Output("Sheet").Count);
            Assert.Equal(rotate ? 0 : 1, Warnings(c).Count);
            var box = ((Brep)(rotate ? c.OutputTree("NestedGeometriesTree").Branch(new GH_Path(0)).Single() : c.Output("UnNestedGeometries").Single())).GetBoundingBox(true);
            Near(new[] { w, d, 18 }, Sizes(box));
            // The turned board must lie within the 20 inset of the 1820 x 910 sheet.
            if (rotate) Assert.True(box.Min.X >= 20 - 1e-6 && box.Min.Y >= 20 - 1e-6 && box.Max.X <= 1800 && box.Max.Y <= 890);
        }

        [Theory]
        [InlineData(5000, 400, 4, 1250, 400)]
        [InlineData(1000, 2000, 4, 1000, 500)]
        [InlineData(400, 1800, 1, 400, 1800)]
        public void SubDivideCurves_CutsAtTheMiddleOfTheLongerSideUntilEachPieceFits(double w, double d, int count, double pw, double pd)
        {
            var outline = Rect(100, 200, w, d);
            // Pieces must fit 1810 x 900 either way round. 5000 halves to 2500, then to 1250,
            // giving 4 pieces. 1000 x 2000 halves to 1000 x 1000, which still fits neither way,
            // then to 1000 x 500. 400 x 1800 fits turned and stays whole.
            var pieces = NestingUtility.SubDivideCurves(outline, 1810, 900);
            Assert.Equal(count, pieces.Count);
            Assert.All(pieces, p => Assert.True(p.IsClosed));
            Assert.All(pieces, p => Near(new[] { pw, pd, 0 }, Sizes(p.GetBoundingBox(true))));
            // Together, the pieces keep the outline's whole area.
            Near(w * d, pieces.Sum(p => AreaMassProperties.Compute(p).Area));
            // An open line yields no pieces.
            Assert.Empty(NestingUtility.SubDivideCurves(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(5000, 0, 0) }), 1810, 900));
        }

        [Fact]
        public void SubDivideBreps_CutsThroughAHoleAndCapsEachPiece()
        {
            var board = Boards.Board(2500, 400, 18, holes: new[] { new Rect(1200, 150, 100, 100) });
            // The cut at 1250 runs through the 100 x 100 hole spanning x 1200..1300.
            var pieces = NestingUtility.SubDivideBreps(board, 15, 1810, 900);
            Assert.Equal(2, pieces.Count);
            Assert.All(pieces, p => Near(new[] { 1250, 400, 18.0 }, Sizes(p.GetBoundingBox(true))));
            Assert.All(pieces, p => Assert.Empty(p.DuplicateNakedEdgeCurves(true, true)));
            // Each piece keeps half the hole as a notch: its bottom is 1250 x 400 less 50 x 100.
            Assert.All(pieces, p => Near(1250 * 400 - 50 * 100, AreaMassProperties.Compute(NestingUtility.ConvertBrepToCurve(p)).Area));
        }

        [Fact]
        public void FastOrientToXY_LaysTheLargestFaceOnWorldXYAtTheOrigin()
        {
            var board = Tilt(Boards.Board(600, 400, 18), 30, 20, new Point3d(500, -200, 700));
            // FastOrientToXY changes the board in place, so the box is read from the same object
            // afterwards.
            BrepAlignment.FastOrientToXY(board);
            var box = board.GetBoundingBox(true);
            Near(new[] { 0, 18.0 }, new[] { box.Min.Z, box.Max.Z });
            // Picks the single face that is flat and lies at Z 0, which is the bottom face.
            var onXY = Enumerable.Range(0, board.Faces.Count).Select(board.Faces.ExtractFace).Single(f => Math.Abs(f.GetBoundingBox(true).Center.Z) < 1e-6 && Math.Abs(Sizes(f.GetBoundingBox(true))[2]) < 1e-6);
            Near(600 * 400, onXY.GetArea());
            var center = AreaMassProperties.Compute(onXY).Centroid;
            Near(new[] { 0, 0, 0.0 }, new[] { center.X, center.Y, center.Z });
        }

        [Fact]
        public void NPathGoo_GivesACopyOfItsNestingPartsToANestingPartsTarget()
        {
            // An empty part list is enough here, because the cast result is compared by its JSON
            // form.
            var parts = new NestingParts(new List<NestingBin> { new NestingBin(0, 1820, 900) }, new List<NestingPartItem>(), new NestingConfig(4, 16, 1, 15, 0));
            NestingParts target = null;
            // CastTo must succeed and hand out a different object with equal content.
            Assert.True(new GH_NPath(parts).CastTo(ref target));
            Assert.NotSame(parts, target);
            Assert.Equal(JsonConvert.SerializeObject(parts), JsonConvert.SerializeObject(target));
        }

        public static IEnumerable<object[]> BadResults()
        {
            // Edit parses a fresh copy of Result for each case, so one edit never reaches the next
            // case.
            JObject Edit(Action<JObject> edit) { var j = JObject.Parse(NestingComponentTests.Result); edit(j); return j; }
            const string notFound = "Bins, Placements, Placed not found in the JSON object.";
            // Each case gives the JSON, the expected errors in order, and the expected sheet
            // count. A trailing * marks an error matched by prefix, because the parser's own
            // message follows it.
            yield return new object[] { "{ not json", new[] { "Error parsing or accessing JSON: *", "'placed' is null." }, 0 };
            // A missing bins, placements or placed key takes the same branch.
            yield return new object[] { Edit(j => j.Remove("placed")).ToString(), new[] { notFound, "'placed' is null." }, 0 };
            // Without unplaced, the same not-found error is reported, yet both sheets are still
            // built.
            yield return new object[] { Edit(j => j.Remove("unplaced")).ToString(), new[] { notFound }, 2 };
            // A null bins value gives only the nestedBins error and builds no sheets.
            yield return new object[] { Edit(j => j["bins"] = null).ToString(), new[] { "'nestedBins' is null." }, 0 };
        }

        [Theory]
        [MemberData(nameof(BadResults))]
        public void ShowNestingResult_ReportsBrokenResultJson(string json, string[] errors, int sheets)
        {
            var c = Create("ShowNestingResult");
            c.SetInput("NestingResult", json);
            c.Solve();
            var actual = Errors(c);
            // Errors must match in number and in order.
            Assert.Equal(errors.Length, actual.Count);
            for (int i = 0; i < errors.Length; i++)
                Assert.True(errors[i].EndsWith("*") ? actual[i].StartsWith(errors[i].TrimEnd('*')) : actual[i] == errors[i], actual[i]);
            Assert.Equal(sheets, c.Output("Sheet").Count);
        }

        [Fact]
        public void ShowNestingResult_WarnsWhenNoPartIsPlaced()
        {
            var json = JObject.Parse(NestingComponentTests.Result);
            json["placements"] = new JArray();
            var c = Create("ShowNestingResult");
            c.SetInput("NestingResult", json.ToString());
            c.Solve();
            // Both warnings are expected in this order, and no sheet is built.
            Assert.Equal(new[] { "配置できないパーツがあります。1", "No bins found in 'binsDict'." }, Warnings(c));
            Assert.Empty(c.Output("Sheet"));
        }
    }
}
