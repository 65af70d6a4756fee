// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: internal geometry helpers behind Brep (planar faces, loops, clipping).
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace Rhino.Geometry.BrepKernel
{
    /// <summary>Plain 3D vector/point arithmetic used by the Brep code.</summary>
    internal struct V3
    {
        public double X, Y, Z;

        public V3(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static V3 Of(Point3d p) => new V3(p.X, p.Y, p.Z);
        public static V3 Of(Vector3d v) => new V3(v.X, v.Y, v.Z);
        public Point3d P => new Point3d(X, Y, Z);
        public Vector3d V => new Vector3d(X, Y, Z);

        public static V3 operator +(V3 a, V3 b) => new V3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V3 operator -(V3 a, V3 b) => new V3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V3 operator -(V3 a) => new V3(-a.X, -a.Y, -a.Z);
        public static V3 operator *(V3 a, double t) => new V3(a.X * t, a.Y * t, a.Z * t);
        public static double Dot(V3 a, V3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static V3 Cross(V3 a, V3 b) => new V3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public V3 Unit { get { double l = Length; return l > 1e-300 ? this * (1.0 / l) : new V3(0, 0, 0); } }
        public static double Dist(V3 a, V3 b) => (a - b).Length;
        public static V3 Lerp(V3 a, V3 b, double t) => a + (b - a) * t;
    }

    internal struct P2
    {
        public double X, Y;
        public P2(double x, double y) { X = x; Y = y; }
        public static P2 operator +(P2 a, P2 b) => new P2(a.X + b.X, a.Y + b.Y);
        public static P2 operator -(P2 a, P2 b) => new P2(a.X - b.X, a.Y - b.Y);
        public static P2 operator *(P2 a, double t) => new P2(a.X * t, a.Y * t);
        public static double Cross(P2 a, P2 b) => a.X * b.Y - a.Y * b.X;
        public static double Dot(P2 a, P2 b) => a.X * b.X + a.Y * b.Y;
        public double Length => Math.Sqrt(X * X + Y * Y);
    }

    /// <summary>An orthonormal frame: origin O, axes X, Y and normal N = X × Y.</summary>
    internal struct Frame
    {
        public V3 O, X, Y, N;

        public Frame(V3 o, V3 x, V3 y, V3 n) { O = o; X = x; Y = y; N = n; }

        /// <summary>Frame whose normal is the winding normal of the loop and whose X is its first edge.</summary>
        public static Frame FromLoop(IList<V3> loop)
        {
            V3 n = Poly.Newell(loop).Unit;
            V3 o = loop.Count > 0 ? loop[0] : new V3();
            return FromNormal(o, n, loop);
        }

        public static Frame FromNormal(V3 o, V3 n, IList<V3> loop)
        {
            V3 x = new V3();
            if (loop != null)
            {
                for (int i = 0; i < loop.Count; i++)
                {
                    V3 e = loop[(i + 1) % loop.Count] - loop[i];
                    e = e - n * V3.Dot(e, n);
                    if (e.Length > 1e-9) { x = e.Unit; break; }
                }
            }
            if (x.Length == 0)
            {
                V3 seed = Math.Abs(n.X) < 0.9 ? new V3(1, 0, 0) : new V3(0, 1, 0);
                x = (seed - n * V3.Dot(seed, n)).Unit;
            }
            V3 y = V3.Cross(n, x).Unit;
            return new Frame(o, x, y, n);
        }

        public P2 Local(V3 p) { V3 d = p - O; return new P2(V3.Dot(d, X), V3.Dot(d, Y)); }
        public double Height(V3 p) => V3.Dot(p - O, N);
        public V3 World(P2 p) => O + X * p.X + Y * p.Y;
        public V3 World(double x, double y) => O + X * x + Y * y;
        public List<P2> Local(IEnumerable<V3> pts) => pts.Select(Local).ToList();
        public Plane ToPlane() => new Plane(O.P, X.V, Y.V);
    }

    /// <summary>A directed straight segment of a face loop.</summary>
    internal struct Seg
    {
        public V3 A, B;
        public int Face, Loop;
        public Seg(V3 a, V3 b, int face, int loop) { A = a; B = b; Face = face; Loop = loop; }
        public double Length => V3.Dist(A, B);
    }

    internal static class Poly
    {
        /// <summary>Newell's area vector: direction = winding normal, length = twice the area.</summary>
        public static V3 Newell(IList<V3> pts)
        {
            double x = 0, y = 0, z = 0;
            int n = pts.Count;
            for (int i = 0; i < n; i++)
            {
                V3 a = pts[i], b = pts[(i + 1) % n];
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new V3(x, y, z);
        }

        /// <summary>Drops the repeated closing point and consecutive duplicates.</summary>
        public static List<V3> Clean(IEnumerable<V3> pts, double tol)
        {
            var res = new List<V3>();
            foreach (var p in pts)
            {
                if (res.Count == 0 || V3.Dist(res[res.Count - 1], p) > tol) res.Add(p);
            }
            while (res.Count > 1 && V3.Dist(res[0], res[res.Count - 1]) <= tol) res.RemoveAt(res.Count - 1);
            return res;
        }

        /// <summary>Removes vertices lying on the straight line between their neighbours (within tol).</summary>
        public static List<V3> RemoveCollinear(List<V3> pts, double tol)
        {
            var res = new List<V3>(pts);
            bool changed = true;
            while (changed && res.Count > 3)
            {
                changed = false;
                for (int i = 0; i < res.Count && res.Count > 3; i++)
                {
                    V3 a = res[(i - 1 + res.Count) % res.Count], b = res[i], c = res[(i + 1) % res.Count];
                    V3 ac = c - a;
                    double l = ac.Length;
                    if (l < 1e-12) continue;
                    double t = V3.Dot(b - a, ac) / (l * l);
                    if (t <= 0 || t >= 1) continue;
                    double d = V3.Dist(a + ac * t, b);
                    if (d <= tol)
                    {
                        res.RemoveAt(i);
                        changed = true;
                        i--;
                    }
                }
            }
            return res;
        }

        public static double SignedArea(IList<P2> pts)
        {
            double a = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                P2 p = pts[i], q = pts[(i + 1) % pts.Count];
                a += p.X * q.Y - q.X * p.Y;
            }
            return a * 0.5;
        }

        /// <summary>Area centroid of a simple polygon (any winding); falls back to the vertex mean.</summary>
        public static P2 Centroid(IList<P2> pts, out double signedArea)
        {
            double a = 0, cx = 0, cy = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                P2 p = pts[i], q = pts[(i + 1) % pts.Count];
                double c = p.X * q.Y - q.X * p.Y;
                a += c;
                cx += (p.X + q.X) * c;
                cy += (p.Y + q.Y) * c;
            }
            signedArea = a * 0.5;
            if (Math.Abs(a) < 1e-300)
            {
                double mx = 0, my = 0;
                foreach (var p in pts) { mx += p.X; my += p.Y; }
                int n = Math.Max(1, pts.Count);
                return new P2(mx / n, my / n);
            }
            return new P2(cx / (3 * a), cy / (3 * a));
        }

        public static double DistToSegment(P2 p, P2 a, P2 b)
        {
            P2 ab = b - a;
            double l2 = P2.Dot(ab, ab);
            double t = l2 > 0 ? Math.Max(0, Math.Min(1, P2.Dot(p - a, ab) / l2)) : 0;
            return (a + ab * t - p).Length;
        }

        /// <summary>1 inside, 0 on the boundary (within tol), -1 outside.</summary>
        public static int PointInPolygon(P2 p, IList<P2> poly, double tol)
        {
            int n = poly.Count;
            bool inside = false;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                P2 a = poly[j], b = poly[i];
                if (DistToSegment(p, a, b) <= tol) return 0;
                if ((b.Y > p.Y) != (a.Y > p.Y))
                {
                    double x = (a.X - b.X) * (p.Y - b.Y) / (a.Y - b.Y) + b.X;
                    if (p.X < x) inside = !inside;
                }
            }
            return inside ? 1 : -1;
        }

        /// <summary>True when p lies in the region (outer minus holes), boundary included within tol.</summary>
        public static bool InRegion(P2 p, IList<P2> outer, IEnumerable<IList<P2>> holes, double tol)
        {
            int r = PointInPolygon(p, outer, tol);
            if (r < 0) return false;
            if (r == 0) return true;
            foreach (var h in holes)
            {
                int rh = PointInPolygon(p, h, tol);
                if (rh == 0) return true;
                if (rh > 0) return false;
            }
            return true;
        }

        public static V3 ClosestOnSegment(V3 p, V3 a, V3 b)
        {
            V3 ab = b - a;
            double l2 = V3.Dot(ab, ab);
            if (l2 <= 0) return a;
            double t = Math.Max(0, Math.Min(1, V3.Dot(p - a, ab) / l2));
            return a + ab * t;
        }

        /// <summary>
        /// Parameter intervals (along d from o, d a unit vector) covered by segments of others collinear
        /// with the segment s, intersected with [0, |s|].
        /// </summary>
        public static List<(double, double)> Covered(Seg s, IEnumerable<Seg> others, double tol)
        {
            var res = new List<(double, double)>();
            double len = s.Length;
            if (len <= 1e-12) return res;
            V3 d = (s.B - s.A) * (1.0 / len);
            foreach (var t in others)
            {
                if (!OnLine(t.A, s.A, d, tol) || !OnLine(t.B, s.A, d, tol)) continue;
                double ta = V3.Dot(t.A - s.A, d), tb = V3.Dot(t.B - s.A, d);
                double lo = Math.Max(0, Math.Min(ta, tb)), hi = Math.Min(len, Math.Max(ta, tb));
                if (hi - lo > tol) res.Add((lo, hi));
            }
            return res;
        }

        static bool OnLine(V3 p, V3 o, V3 d, double tol)
        {
            V3 v = p - o;
            V3 perp = v - d * V3.Dot(v, d);
            return perp.Length <= tol;
        }

        /// <summary>[0, len] minus the union of the intervals; pieces longer than tol.</summary>
        public static List<(double, double)> Uncovered(double len, List<(double, double)> covered, double tol)
        {
            var res = new List<(double, double)>();
            var sorted = covered.OrderBy(c => c.Item1).ToList();
            double cur = 0;
            foreach (var (lo, hi) in sorted)
            {
                if (lo - cur > tol) res.Add((cur, lo));
                cur = Math.Max(cur, hi);
            }
            if (len - cur > tol) res.Add((cur, len));
            return res;
        }

        /// <summary>
        /// Chains directed segments end to start (reversing a segment when only that matches) into
        /// polylines. Closed chains come back without a repeated closing point and closed = true.
        /// </summary>
        public static List<(List<V3> pts, bool closed)> Chain(List<(V3 a, V3 b)> segs, double tol)
        {
            var result = new List<(List<V3>, bool)>();
            var used = new bool[segs.Count];
            for (int s = 0; s < segs.Count; s++)
            {
                if (used[s]) continue;
                used[s] = true;
                var pts = new List<V3> { segs[s].a, segs[s].b };
                bool closed = false;
                // Extend forwards, then backwards.
                for (int pass = 0; pass < 2 && !closed; pass++)
                {
                    bool grown = true;
                    while (grown)
                    {
                        grown = false;
                        V3 end = pass == 0 ? pts[pts.Count - 1] : pts[0];
                        int best = -1; bool rev = false;
                        for (int k = 0; k < segs.Count && best < 0; k++)
                        {
                            if (used[k]) continue;
                            // Forwards the next segment should start at the end; backwards it should end at the start.
                            double dDirect = pass == 0 ? V3.Dist(segs[k].a, end) : V3.Dist(segs[k].b, end);
                            if (dDirect <= tol) best = k;
                        }
                        for (int k = 0; k < segs.Count && best < 0; k++)
                        {
                            if (used[k]) continue;
                            double dRev = pass == 0 ? V3.Dist(segs[k].b, end) : V3.Dist(segs[k].a, end);
                            if (dRev <= tol) { best = k; rev = true; }
                        }
                        if (best < 0) break;
                        used[best] = true;
                        var (a, b) = segs[best];
                        if (rev) { var t = a; a = b; b = t; }
                        if (pass == 0) pts.Add(b); else pts.Insert(0, a);
                        grown = true;
                        if (V3.Dist(pts[0], pts[pts.Count - 1]) <= tol && pts.Count > 3)
                        {
                            closed = true;
                            break;
                        }
                    }
                }
                if (closed || (pts.Count > 3 && V3.Dist(pts[0], pts[pts.Count - 1]) <= tol))
                {
                    pts.RemoveAt(pts.Count - 1);
                    closed = true;
                }
                result.Add((pts, closed));
            }
            return result;
        }

        /// <summary>
        /// Sorts closed loops lying in one plane into faces: a loop inside an odd number of other loops is
        /// a hole of the smallest loop containing it. Returns (outer, holes) lists.
        /// </summary>
        public static List<(List<V3> outer, List<List<V3>> holes)> Nest(List<List<V3>> loops, Frame frame, double tol)
        {
            int n = loops.Count;
            var loc = loops.Select(l => frame.Local(l)).ToList();
            var area = loc.Select(l => Math.Abs(SignedArea(l))).ToList();
            var inside = new bool[n, n]; // inside[i, j]: loop i lies inside loop j
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    if (i == j || area[i] >= area[j]) continue;
                    inside[i, j] = LoopInside(loc[i], loc[j], tol);
                }
            }
            var depth = new int[n];
            for (int i = 0; i < n; i++) for (int j = 0; j < n; j++) if (inside[i, j]) depth[i]++;
            var res = new List<(List<V3>, List<List<V3>>)>();
            var index = new Dictionary<int, int>();
            foreach (int i in Enumerable.Range(0, n).Where(k => depth[k] % 2 == 0).OrderByDescending(k => area[k]))
            {
                index[i] = res.Count;
                res.Add((loops[i], new List<List<V3>>()));
            }
            for (int i = 0; i < n; i++)
            {
                if (depth[i] % 2 == 0) continue;
                int parent = -1;
                for (int j = 0; j < n; j++)
                {
                    if (inside[i, j] && depth[j] == depth[i] - 1 && (parent < 0 || area[j] < area[parent])) parent = j;
                }
                if (parent >= 0) res[index[parent]].Item2.Add(loops[i]);
            }
            return res;
        }

        /// <summary>Loop a lies inside loop b: no test point of a (vertices, edge midpoints) is outside b and one is strictly inside.</summary>
        static bool LoopInside(List<P2> a, List<P2> b, double tol)
        {
            bool anyInside = false;
            for (int k = 0; k < a.Count; k++)
            {
                P2 p = a[k], m = (a[k] + a[(k + 1) % a.Count]) * 0.5;
                int r1 = PointInPolygon(p, b, tol), r2 = PointInPolygon(m, b, tol);
                if (r1 < 0 || r2 < 0) return false;
                if (r1 > 0 || r2 > 0) anyInside = true;
            }
            if (!anyInside)
            {
                // Every test point lies on b's boundary: decide with the centroid.
                P2 c = Centroid(a, out _);
                return PointInPolygon(c, b, tol) > 0;
            }
            return true;
        }

        // ---- Clipper2 bridges (coordinates in a face frame) ----

        public const int ClipPrecision = 6;

        public static PathD ToPath(IEnumerable<P2> pts)
        {
            var path = new PathD();
            foreach (var p in pts) path.Add(new PointD(p.X, p.Y));
            return path;
        }

        /// <summary>Outer/hole regions of a Clipper poly tree (outer with its direct holes; islands recurse).</summary>
        public static List<(List<P2> outer, List<List<P2>> holes)> Regions(PolyTreeD tree)
        {
            var res = new List<(List<P2>, List<List<P2>>)>();
            CollectOuters(tree, res);
            return res;
        }

        static void CollectOuters(PolyPathD node, List<(List<P2>, List<List<P2>>)> res)
        {
            for (int i = 0; i < node.Count; i++)
            {
                var child = node[i];
                var outer = child.Polygon.Select(p => new P2(p.x, p.y)).ToList();
                var holes = new List<List<P2>>();
                for (int k = 0; k < child.Count; k++)
                {
                    var hole = child[k];
                    holes.Add(hole.Polygon.Select(p => new P2(p.x, p.y)).ToList());
                    CollectOuters(hole, res);
                }
                if (outer.Count >= 3) res.Add((outer, holes.Where(h => h.Count >= 3).ToList()));
            }
        }
    }
}
