using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ValneRen.Tests.Helpers
{
    /// <summary>A rectangle on XY: corner (X, Y), size W x D.</summary>
    public class Rect
    {
        public readonly double X, Y, W, D;
        public Rect(double x, double y, double w, double d) { X = x; Y = y; W = w; D = d; }
    }

    /// <summary>
    /// Builds boards as a model would: closed planar outlines wound outward, CreatePlanarBreps,
    /// then JoinBreps. Through holes and pockets (open at the top, floor at `depth` below it);
    /// islands stand on the floor of the pocket around them, up to the top.
    /// </summary>
    public static class Boards
    {
        public static Brep Board(double w, double d, double t, Rect[] holes = null, (Rect rect, double depth)[] pockets = null, double x = 0, double y = 0, Rect[] islands = null)
        {
            // Holes, pockets and islands are given relative to the board's corner.
            holes = (holes ?? new Rect[0]).Select(h => new Rect(h.X + x, h.Y + y, h.W, h.D)).ToArray();
            pockets = (pockets ?? new (Rect, double)[0]).Select(p => (new Rect(p.rect.X + x, p.rect.Y + y, p.rect.W, p.rect.D), p.depth)).ToArray();
            islands = (islands ?? new Rect[0]).Select(i => new Rect(i.X + x, i.Y + y, i.W, i.D)).ToArray();
            var outer = new Rect(x, y, w, d);
            var faces = new List<Brep>();
            void Add(params Curve[] loops) => faces.AddRange(Brep.CreatePlanarBreps(loops, 0.01));

            Add(new[] { Loop(outer, 0, down: true) }.Concat(holes.Select(h => Loop(h, 0, down: false))).ToArray());
            Add(new[] { Loop(outer, t, down: false) }.Concat(holes.Concat(pockets.Select(p => p.rect)).Select(h => Loop(h, t, down: false))).ToArray());
            foreach (var side in Sides(outer, 0, t, inward: false)) Add(side);
            foreach (var hole in holes)
                foreach (var side in Sides(hole, 0, t, inward: true)) Add(side);
            foreach (var (rect, depth) in pockets)
            {
                var inside = islands.Where(i => i.X >= rect.X && i.Y >= rect.Y && i.X + i.W <= rect.X + rect.W && i.Y + i.D <= rect.Y + rect.D).ToArray();
                foreach (var side in Sides(rect, t - depth, t, inward: true)) Add(side);
                Add(new[] { Loop(rect, t - depth, down: false) }.Concat(inside.Select(i => Loop(i, t - depth, down: false))).ToArray());
                foreach (var island in inside)
                {
                    foreach (var side in Sides(island, t - depth, t, inward: false)) Add(side);
                    Add(Loop(island, t, down: false));
                }
            }
            return Brep.JoinBreps(faces, 0.01)[0];
        }

        /// <summary>Closed rectangle at height z, counter-clockwise seen from +Z unless down.</summary>
        public static PolylineCurve Loop(Rect r, double z, bool down)
        {
            var pts = new List<Point3d>
            {
                new Point3d(r.X, r.Y, z), new Point3d(r.X + r.W, r.Y, z),
                new Point3d(r.X + r.W, r.Y + r.D, z), new Point3d(r.X, r.Y + r.D, z),
            };
            if (down) pts.Reverse();
            pts.Add(pts[0]);
            return new PolylineCurve(pts);
        }

        /// <summary>The four walls of a rectangle between z0 and z1, facing out (or in, for holes).</summary>
        private static IEnumerable<PolylineCurve> Sides(Rect r, double z0, double z1, bool inward)
        {
            var c = new[] { new Point3d(r.X, r.Y, 0), new Point3d(r.X + r.W, r.Y, 0), new Point3d(r.X + r.W, r.Y + r.D, 0), new Point3d(r.X, r.Y + r.D, 0) };
            for (int i = 0; i < 4; i++)
            {
                var a = c[i];
                var b = c[(i + 1) % 4];
                // a -> b runs counter-clockwise around the rectangle, so a, b, b+up, a+up faces out.
                var pts = new List<Point3d> { new Point3d(a.X, a.Y, z0), new Point3d(b.X, b.Y, z0), new Point3d(b.X, b.Y, z1), new Point3d(a.X, a.Y, z1) };
                if (inward) pts.Reverse();
                pts.Add(pts[0]);
                yield return new PolylineCurve(pts);
            }
        }
    }
}
