using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ValneRen.Tests.Helpers
{
    /// <summary>Geometry helpers shared by the nesting tests.</summary>
    public static class Nest
    {
        /// <summary>Moves a flat board so its XY plane becomes one tilted by tilt° about its X axis, turned spin° about Z, at the point.</summary>
        public static Brep Tilt(Brep b, double tilt, double spin, Point3d at)
        {
            double t = tilt * Math.PI / 180, s = spin * Math.PI / 180;
            var x = new Vector3d(Math.Cos(s), Math.Sin(s), 0);
            var y = new Vector3d(-Math.Sin(s) * Math.Cos(t), Math.Cos(s) * Math.Cos(t), Math.Sin(t));
            b.Transform(Transform.PlaneToPlane(Plane.WorldXY, new Plane(at, x, y)));
            return b;
        }

        /// <summary>A closed polyline through the points on z = 0.</summary>
        public static PolylineCurve Loop(params double[] xy)
        {
            var pts = new List<Point3d>();
            for (int i = 0; i < xy.Length; i += 2) pts.Add(new Point3d(xy[i], xy[i + 1], 0));
            pts.Add(pts[0]);
            return new PolylineCurve(pts);
        }

        public static PolylineCurve Rect(double x, double y, double w, double d, bool clockwise = false) =>
            clockwise ? Loop(x, y, x, y + d, x + w, y + d, x + w, y) : Loop(x, y, x + w, y, x + w, y + d, x, y + d);

        /// <summary>Sizes of a box, smallest first.</summary>
        public static double[] Sizes(BoundingBox b) => new[] { b.Max.X - b.Min.X, b.Max.Y - b.Min.Y, b.Max.Z - b.Min.Z };

        /// <summary>Min X, Y, Z then max X, Y, Z.</summary>
        public static double[] Extent(BoundingBox b) => new[] { b.Min.X, b.Min.Y, b.Min.Z, b.Max.X, b.Max.Y, b.Max.Z };

        public static double[] Sorted(params double[] v) => v.OrderBy(x => x).ToArray();

        public static void Near(double expected, double actual, double tol = 1e-6) =>
            Xunit.Assert.True(Math.Abs(expected - actual) <= tol, $"expected {expected}, got {actual}");

        public static void Near(double[] expected, double[] actual, double tol = 1e-6)
        {
            Xunit.Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++) Near(expected[i], actual[i], tol);
        }
    }
}
