/*
 * Builds plug-in components by name through Host, sets or wires their inputs, solves them and
 * checks their runtime errors and output objects. The tests cover MillingConfig, Element, Sheet
 * and EPath: inputs left unset taking a fixed value, out-of-range inputs adding an error and
 * producing no output, a Brep becoming an element, screw points moved relative to the sheet
 * region's corner, and EPath checking its sheets against each other. A component whose output
 * feeds another is solved first, and the later component reads that output through Connect or
 * through a value taken from Output.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ValneRen.Tests.Helpers;
using VelleNor.CAM.Elements;
using VelleNor.CAM.Models;
using Xunit;

namespace ValneRen.Tests
{
    public class CamChainTests
    {
        /// <summary>
        /// Only Id and XySpeed are set, so the test expects price 4000, z speed 25, rotation speed
        /// 18000 and v-bit path height 3 to come from the component itself.
        /// </summary>
        [Fact]
        public void MillingConfig_TakesItsInputsAndDefaultsTheRest()
        {
            var milling = Host.Create("MillingConfig");
            milling.SetInput("Id", 7);
            milling.SetInput("XySpeed", 90);
            milling.Solve();

            Assert.Empty(Host.Errors(milling));
            var config = Assert.IsType<MillingConfig>(Assert.Single(milling.Output("MillingConfig")));
            // The order of the expected values is id, price, xy_speed, z_speed, rotation_speed,
            // v_bit_path_height.
            Assert.Equal(new[] { 7, 4000, 90, 25, 18000, 3 },
                new[] { config.id, config.price, config.xy_speed, config.z_speed, config.rotation_speed, config.v_bit_path_height });
        }

        /// <summary>
        /// Negative values fail for every input, and zero fails for the speeds and the path height.
        /// The last two rows show that Id 0 and Price 0 pass with no error and one config.
        /// </summary>
        [Theory]
        [InlineData("Id", -1, "Id must be greater than 0")]
        [InlineData("Price", -1, "Price must be greater than 0")]
        [InlineData("XySpeed", 0, "XySpeed must be greater than 0")]
        [InlineData("ZSpeed", 0, "ZSpeed must be greater than 0")]
        [InlineData("RotationSpeed", -18000, "RotationSpeed must be greater than 0")]
        [InlineData("v-bit-path-heigth", 0, "v-bit-path-heigth must be greater than 0")]
        [InlineData("Id", 0, null)]
        [InlineData("Price", 0, null)]
        public void MillingConfig_OutOfRangeValueAddsItsErrorAndNoConfig(string input, int value, string error)
        {
            var milling = Host.Create("MillingConfig");
            // Id is given a valid value first so that only the input under test can fail. In the
            // "Id" rows, the next line overwrites it.
            milling.SetInput("Id", 1);
            milling.SetInput(input, value);
            milling.Solve();

            // A row with a null error expects no error messages and exactly one config. Any other
            // row expects exactly its own message and no config.
            Assert.Equal(error == null ? new string[0] : new[] { error }, Host.Errors(milling));
            Assert.Equal(error == null ? 1 : 0, milling.Output("MillingConfig").Count);
        }

        [Fact]
        public void Element_BrepAndDiggingCurvesBecomeAnElement()
        {
            // The groove runs from x 100 to x 500 at y 300 and z 12, which lies inside the 600 by
            // 400 board at the origin.
            var groove = new PolylineCurve(new[] { new Point3d(100, 300, 12), new Point3d(500, 300, 12) });
            var element = Host.Create("Element");
            element.SetInput("Brep", Boards.Board(600, 400, 18));
            element.SetInput("DiggingCurves", groove);
            element.Solve();

            Assert.Empty(Host.Errors(element));
            var made = Assert.IsType<BrepElement>(Assert.Single(element.Output("Element")));
            // A rectangular board gives a 4-point outer path. Measured from Point3d.Origin, the
            // digging path keeps the groove's coordinates unchanged.
            Assert.Equal(4, made.GetOuterPath(Point3d.Origin).Count);
            var path = Assert.Single(made.GetDiggingPaths(Point3d.Origin));
            Assert.Equal(new[] { (100.0, 300.0, 12.0), (500.0, 300.0, 12.0) }, path.Select(c => (c.x, c.y, c.z)));
        }

        [Fact]
        public void Element_BrepGivenToAnElementInputBecomesBrepElement()
        {
            // Sheet's Elements input is a Param_Element: GH_Element.CastFrom turns the Brep into a BrepElement.
            var sheet = Host.Sheet(0, Host.Region(0, 0), Boards.Board(600, 400, 18));

            Assert.Empty(Host.Errors(sheet));
            // The Sheet holds one element, so ToPathItem gives one item whose outer path has the
            // board's 4 corners.
            var item = Assert.Single(Assert.IsType<Sheet>(Assert.Single(sheet.Output("Sheet"))).ToPathItem());
            Assert.Equal(4, item.ex_path.Count);
        }

        [Fact]
        public void Element_NullBrepItemGivesItsErrorAndNoElement()
        {
            var element = Host.Create("Element");
            // The Brep input gets one null item, and the test expects the "Brep is null" error
            // with no element.
            element.SetInput("Brep", (object)null);
            element.Solve();

            Assert.Equal(new[] { "Brep is null" }, Host.Errors(element));
            Assert.Empty(element.Output("Element"));
        }

        [Fact]
        public void Sheet_TakesIdRegionWiredElementAndScrewsRelativeToItsCorner()
        {
            var element = Host.Create("Element");
            element.SetInput("Brep", Boards.Board(600, 400, 18, x: 1000));
            element.Solve();
            var sheet = Host.Create("Sheet");
            sheet.SetInput("Id", 3);
            sheet.SetInput("Region", Host.Region(1000, 0));
            sheet.Connect("Elements", element, "Element");
            sheet.SetInput("Screws", new Point3d(1200, 300, 0), new Point3d(1050, 20, 0));
            sheet.Solve();

            Assert.Empty(Host.Errors(sheet));
            var made = Assert.IsType<Sheet>(Assert.Single(sheet.Output("Sheet")));
            Assert.Equal((3, 1820, 910), (made.id, made.xSize, made.ySize));
            // Both screw points end up in one screw entry with two positions, and that entry
            // carries the sheet's id 3.
            var screw = Assert.Single(made.GetScrews());
            Assert.Equal(3, screw.sheet);
            Assert.Equal(new[] { (200.0, 300.0), (50.0, 20.0) }, screw.position.Select(p => (p.x, p.y)));
            Assert.Single(made.ToPathItem());
        }

        [Fact]
        public void Sheet_NegativeIdGivesItsErrorAndNoSheet()
        {
            // Sheet rejects a negative Id with the same message as MillingConfig.
            var sheet = Host.Sheet(-1, Host.Region(0, 0), Boards.Board(600, 400, 18));

            Assert.Equal(new[] { "Id must be greater than 0" }, Host.Errors(sheet));
            Assert.Empty(sheet.Output("Sheet"));
        }

        [Fact]
        public void EPath_GathersSheetsThicknessConfigAndFlagsIntoOnePath()
        {
            var milling = Host.Create("MillingConfig");
            milling.SetInput("Id", 5);
            milling.Solve();
            var ePath = Host.Create("EPath");
            // Here the two sheets are passed as output values, not wired. Only the second sheet
            // has a screw, at (2100, 100).
            ePath.SetInput("Sheet", Host.Sheet(1, Host.Region(0, 0), Boards.Board(600, 400, 18)).Output("Sheet")[0],
                Host.Sheet(2, Host.Region(2000, 0), Boards.Board(300, 200, 18, x: 2000), new Point3d(2100, 100, 0)).Output("Sheet")[0]);
            ePath.Connect("MillingConfig", milling, "MillingConfig");
            ePath.SetInput("AutoNesting", false);
            ePath.Solve();

            Assert.Empty(Host.Errors(ePath));
            var path = Assert.IsType<Path>(Assert.Single(ePath.Output("EPath")));
            // The sheets are sorted before the comparison, so the order of paths in the output is
            // not checked.
            Assert.Equal(new[] { 1, 2 }, path.paths.Select(p => p.sheet).OrderBy(s => s));
            Assert.Equal(2, Assert.Single(path.screws).sheet);
            // The two sheets share one size and give a single bin of that size, priced at 1000.
            var bin = Assert.Single(path.bins);
            Assert.Equal((1820, 910, 1000), (bin.width, bin.depth, bin.price));
            Assert.Equal((5, 24.0, false, true), (path.material.id, path.thickness, path.nesting, path.screw));
        }

        [Theory]
        [InlineData(2, 1200, "Sheet size must be same")]
        [InlineData(1, 1820, "Sheet id must be unique")]
        public void EPath_MismatchedSheetsGiveTheirErrorAndNoPath(int secondId, double secondWidth, string error)
        {
            var board = Boards.Board(600, 400, 18);
            var first = Host.Sheet(1, Host.Region(0, 0), board);
            var second = Host.Sheet(secondId, Host.Region(0, 0, secondWidth), board);
            var ePath = Host.Create("EPath");
            // Connecting "Sheet" twice feeds both sheets into the same input.
            ePath.Connect("Sheet", first, "Sheet");
            ePath.Connect("Sheet", second, "Sheet");
            ePath.Solve();

            Assert.Equal(new[] { error }, Host.Errors(ePath));
            Assert.Empty(ePath.Output("EPath"));
        }
    }
}
