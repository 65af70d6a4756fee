/*
 * Stands in for the Grasshopper host for the tests. A static constructor loads the plug-in's
 * assembly once, before the first use of any Host member. Components are then created by name,
 * their runtime messages are read by level, and ready-made sheet regions and solved Sheet
 * components are built.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ValneRen.Tests.Helpers
{
    /// <summary>Plays the host: loads the plug-in once and creates its components by name.</summary>
    internal static class Host
    {
        static Host() => Instances.LoadPlugin(typeof(ValneRenInfo).Assembly);

        public static GH_Component Create(string name) => Instances.CreateComponent(name);

        public static IList<string> Errors(GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Error);
        public static IList<string> Warnings(GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Warning);

        /// <summary>
        /// The region lies on world XY with its corner at (x, y). It defaults to 1820 by 910, the
        /// sheet size the tests expect.
        /// </summary>
        public static Rectangle3d Region(double x, double y, double w = 1820, double d = 910)
            => new Rectangle3d(Plane.WorldXY, new Interval(x, x + w), new Interval(y, y + d));

        /// <summary>A solved Sheet component with one element (the board) on it.</summary>
        public static GH_Component Sheet(int id, Rectangle3d region, Brep board, params Point3d[] screws)
        {
            var sheet = Create("Sheet");
            sheet.SetInput("Id", id);
            sheet.SetInput("Region", region);
            sheet.SetInput("Elements", board);
            // The points are cast to objects so that each screw becomes its own item in the
            // input's argument array.
            sheet.SetInput("Screws", screws.Cast<object>().ToArray());
            sheet.Solve();
            return sheet;
        }
    }
}
