// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Rhino.Geometry.Intersect (Brep/plane, curve/Brep, curve/curve).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.BrepKernel;

namespace Rhino.Geometry.Intersect
{
    /// <summary>Intersections of polylines and planar-faced Breps.</summary>
    public static class Intersection
    {
        /// <summary>
        /// Section of the Brep by the plane: the cut segments of the faces joined into polylines, plus the
        /// outlines of faces lying in the plane. Points are face vertices touching the plane that lie on no
        /// section curve. Both arrays are empty (never null) when the plane misses.
        /// </summary>
        public static bool BrepPlane(Brep brep, Plane plane, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (brep == null) return false;
            V3 n = V3.Of(plane.ZAxis).Unit;
            if (n.Length == 0) return false;
            double tol = Math.Max(tolerance, 1e-9);
            var fr = Frame.FromNormal(V3.Of(plane.Origin), n, null);

            var coplanar = brep.faces.Where(f => f.loops.All(l => l.All(p => Math.Abs(fr.Height(p)) <= tol))).ToList();
            var segs = brep.Section(fr, tol);
            // Drop cut segments that run along the outline of a face lying in the plane.
            if (coplanar.Count > 0)
            {
                segs = segs.Where(s =>
                {
                    V3 m = V3.Lerp(s.a, s.b, 0.5);
                    return !coplanar.Any(f => f.loops.Any(l => Enumerable.Range(0, l.Count)
                        .Any(i => V3.Dist(Poly.ClosestOnSegment(m, l[i], l[(i + 1) % l.Count]), m) <= tol)));
                }).ToList();
            }
            var curves = new List<Curve>();
            var polylines = new List<List<V3>>();
            foreach (var (pts, closed) in Poly.Chain(segs, tol))
            {
                var list = new List<V3>(pts);
                if (closed) list.Add(list[0]);
                polylines.Add(list);
            }
            foreach (var f in coplanar)
                foreach (var l in f.loops)
                    polylines.Add(l.Concat(new[] { l[0] }).ToList());
            foreach (var pl in polylines) curves.Add(new PolylineCurve(pl.Select(p => p.P).ToList()));

            var points = new List<V3>();
            foreach (var p in brep.faces.SelectMany(f => f.loops.SelectMany(l => l)))
            {
                if (Math.Abs(fr.Height(p)) > tol) continue;
                if (points.Any(q => V3.Dist(q, p) <= tol)) continue;
                bool onCurve = polylines.Any(pl => Enumerable.Range(0, pl.Count - 1)
                    .Any(i => V3.Dist(Poly.ClosestOnSegment(p, pl[i], pl[i + 1]), p) <= tol));
                if (!onCurve) points.Add(p);
            }
            intersectionCurves = curves.ToArray();
            intersectionPoints = points.Select(p => p.P).ToArray();
            return true;
        }

        /// <summary>
        /// Points where the curve passes through the Brep's faces, ordered along the curve; parts of the
        /// curve lying in a face come back as overlap curves. Arrays are never null.
        /// </summary>
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
        {
            overlapCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (curve == null || brep == null) return false;
            double tol = Math.Max(tolerance, 1e-9);
            // Unlike RhinoCommon, which intersects the curve's true shape, this stub reads the
            // curve as straight segments between its vertices and orders hits by segment index
            // plus fraction, not by the curve's own parameter domain. Each overlap it returns is a
            // new two-point polyline, not a piece trimmed from the input curve.
            var v = curve.Vertices.Select(V3.Of).ToList();
            var hits = new List<(double t, V3 p)>();
            var overlaps = new List<(double t0, double t1, V3 a, V3 b)>();
            for (int i = 0; i + 1 < v.Count; i++)
            {
                V3 a = v[i], b = v[i + 1];
                double len = V3.Dist(a, b);
                if (len <= 1e-12) continue;
                V3 d = (b - a) * (1.0 / len);
                foreach (var f in brep.faces)
                {
                    double ha = f.frame.Height(a), hb = f.frame.Height(b);
                    if (Math.Abs(ha) <= tol && Math.Abs(hb) <= tol)
                    {
                        P2 p0 = f.frame.Local(a);
                        P2 dir2 = f.frame.Local(a + d) - p0;
                        double dl = dir2.Length;
                        if (dl < 1e-12) continue;
                        dir2 = dir2 * (1.0 / dl);
                        foreach (var (lo, hi) in Brep.ClipLine(f, p0, dir2))
                        {
                            double s0 = Math.Max(0, lo), s1 = Math.Min(len, hi);
                            if (s1 - s0 > tol) overlaps.Add((i + s0 / len, i + s1 / len, a + d * s0, a + d * s1));
                        }
                        continue;
                    }
                    if ((ha > tol && hb > tol) || (ha < -tol && hb < -tol)) continue;
                    if (Math.Abs(ha - hb) < 1e-300) continue;
                    double t = ha / (ha - hb);
                    t = Math.Max(0, Math.Min(1, t));
                    V3 q = V3.Lerp(a, b, t);
                    if (f.Contains(q, tol)) hits.Add((i + t, q));
                }
            }
            var ordered = new List<(double t, V3 p)>();
            foreach (var h in hits.OrderBy(h => h.t))
            {
                if (ordered.Any(o => V3.Dist(o.p, h.p) <= tol)) continue;
                if (overlaps.Any(o => V3.Dist(Poly.ClosestOnSegment(h.p, o.a, o.b), h.p) <= tol)) continue;
                ordered.Add(h);
            }
            intersectionPoints = ordered.Select(h => h.p.P).ToArray();
            overlapCurves = overlaps.OrderBy(o => o.t0).Select(o => (Curve)new PolylineCurve(new[] { o.a.P, o.b.P })).ToArray();
            return true;
        }

        /// <summary>Intersections of two polylines: crossing points and collinear overlaps, ordered along curveA.</summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            var events = new List<IntersectionEvent>();
            if (curveA == null || curveB == null) return new CurveIntersections(events);
            double tol = Math.Max(tolerance, 1e-12);
            // Both curves are taken as straight segments between their vertices, unlike
            // RhinoCommon, which intersects the true curve shapes. The parameter on curve A is the
            // segment index plus the fraction along that segment, not a parameter in the curve's
            // domain.
            var a = curveA.Vertices.Select(V3.Of).ToList();
            var b = curveB.Vertices.Select(V3.Of).ToList();
            var points = new List<IntersectionEvent>();
            var overlaps = new List<IntersectionEvent>();
            var overlapSegs = new List<(V3 from, V3 to)>();
            for (int i = 0; i + 1 < a.Count; i++)
            {
                V3 a0 = a[i], a1 = a[i + 1], da = a1 - a0;
                double la = da.Length;
                if (la <= 1e-12) continue;
                for (int j = 0; j + 1 < b.Count; j++)
                {
                    V3 b0 = b[j], b1 = b[j + 1], db = b1 - b0;
                    double lb = db.Length;
                    if (lb <= 1e-12) continue;
                    bool parallel = V3.Cross(da, db).Length <= 1e-9 * la * lb;
                    if (parallel)
                    {
                        V3 u = da * (1.0 / la);
                        double offB0 = ((b0 - a0) - u * V3.Dot(b0 - a0, u)).Length;
                        if (offB0 > tol) continue;
                        double s0 = V3.Dot(b0 - a0, u), s1 = V3.Dot(b1 - a0, u);
                        double lo = Math.Max(0, Math.Min(s0, s1)), hi = Math.Min(la, Math.Max(s0, s1));
                        if (hi - lo > Math.Max(overlapTolerance, tol))
                        {
                            overlaps.Add(new IntersectionEvent(false, a0 + u * lo, i + lo / la));
                            overlapSegs.Add((a0 + u * lo, a0 + u * hi));
                        }
                        else if (hi - lo >= -tol)
                        {
                            double s = Math.Max(0, Math.Min(la, 0.5 * (lo + hi)));
                            V3 p = a0 + u * s;
                            points.Add(new IntersectionEvent(true, p, i + s / la));
                        }
                        continue;
                    }
                    SegSeg(a0, a1, b0, b1, out double sa, out double sb);
                    V3 pa = V3.Lerp(a0, a1, sa), pb = V3.Lerp(b0, b1, sb);
                    if (V3.Dist(pa, pb) <= tol) points.Add(new IntersectionEvent(true, pa, i + sa));
                }
            }
            foreach (var o in overlaps) events.Add(o);
            foreach (var p in points.OrderBy(p => p.parameterA))
            {
                if (events.Any(e => e.IsPoint && V3.Dist(e.pointA, p.pointA) <= tol)) continue;
                // A point where a neighbouring segment meets an overlap belongs to the overlap.
                if (overlapSegs.Any(o => V3.Dist(Poly.ClosestOnSegment(p.pointA, o.from, o.to), p.pointA) <= tol)) continue;
                events.Add(p);
            }
            return new CurveIntersections(events.OrderBy(e => e.parameterA).ToList());
        }

        /// <summary>Parameters (0..1) of the closest points of two non-parallel segments.</summary>
        private static void SegSeg(V3 p1, V3 q1, V3 p2, V3 q2, out double s, out double t)
        {
            V3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            double a = V3.Dot(d1, d1), e = V3.Dot(d2, d2), f = V3.Dot(d2, r);
            double c = V3.Dot(d1, r), b = V3.Dot(d1, d2);
            double denom = a * e - b * b;
            s = denom > 1e-300 ? Math.Max(0, Math.Min(1, (b * f - c * e) / denom)) : 0;
            t = (b * s + f) / e;
            if (t < 0) { t = 0; s = Math.Max(0, Math.Min(1, -c / a)); }
            else if (t > 1) { t = 1; s = Math.Max(0, Math.Min(1, (b - c) / a)); }
        }
    }

    /// <summary>The events of a curve/curve intersection, ordered along curve A.</summary>
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;

        internal CurveIntersections(List<IntersectionEvent> events) { this.events = events; }

        public int Count => events.Count;

        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One intersection: a point, or an overlap (then PointA is where the overlap starts on curve A).</summary>
    public class IntersectionEvent
    {
        internal readonly bool isPoint;
        internal readonly V3 pointA;
        /// <summary>
        /// In RhinoCommon, ParameterA is public, and PointB, ParameterB and IsOverlap are also
        /// public. This stub exposes only IsPoint and PointA, and it keeps the parameter internal,
        /// where it is used only for ordering.
        /// </summary>
        internal readonly double parameterA;

        internal IntersectionEvent(bool isPoint, V3 pointA, double parameterA)
        {
            this.isPoint = isPoint;
            this.pointA = pointA;
            this.parameterA = parameterA;
        }

        public bool IsPoint => isPoint;

        public Point3d PointA => pointA.P;
    }
}
