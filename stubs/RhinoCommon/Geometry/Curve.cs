// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Curve (every curve here is a polyline).
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino.Geometry.BrepKernel;

namespace Rhino.Geometry
{
    /// <summary>Kinds of continuity a discontinuity search looks for.</summary>
    public enum Continuity
    {
        /// <summary>Corners: vertices where the direction changes.</summary>
        Gsmooth_continuous = 11,
    }

    /// <summary>Winding of a closed planar curve.</summary>
    public enum CurveOrientation
    {
        Undefined = 0,
        Clockwise = -1,
        CounterClockwise = 1,
    }

    /// <summary>How offset corners are filled.</summary>
    public enum CurveOffsetCornerStyle
    {
        Sharp = 1,
        Round = 2,
    }

    /// <summary>
    /// A curve given by its ordered vertices (a closed curve repeats its first point last).
    /// The parameter runs over [0, n − 1]: segment i covers [i, i + 1].
    /// </summary>
    public abstract class Curve : GeometryBase
    {
        /// <summary>Two points closer than this are the same point (closure, joins of exact copies).</summary>
        internal const double CoincidenceTolerance = 1e-9;

        /// <summary>Distance allowed between joined ends in JoinCurves.</summary>
        internal const double JoinTolerance = 1e-5;

        /// <summary>Turning angle (radians) above which a vertex is a corner.</summary>
        internal const double CornerAngleTolerance = 1e-7;

        private readonly List<Point3d> _vertices;

        internal Curve()
        {
            _vertices = new List<Point3d>();
        }

        internal Curve(IEnumerable<Point3d> points)
        {
            _vertices = points == null ? new List<Point3d>() : new List<Point3d>(points);
        }

        /// <summary>Ordered vertices; a closed curve repeats its first point last.</summary>
        internal List<Point3d> Vertices => _vertices;

        /// <summary>A curve of this kind through the points (used for pieces and copies).</summary>
        internal virtual Curve CreateSimilar(IEnumerable<Point3d> points) => new PolylineCurve(points);

        // ------------------------------------------------------------------ GeometryBase

        public override GeometryBase Duplicate() => CreateSimilar(_vertices);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < _vertices.Count; i++) _vertices[i] = xform.Apply(_vertices[i]);
            return true;
        }

        internal override IEnumerable<Point3d> GetAllPoints() => _vertices;

        // ------------------------------------------------------------------ basic queries

        /// <summary>[0, n − 1].</summary>
        public Interval Domain => new Interval(0, Math.Max(0, _vertices.Count - 1));

        /// <summary>Polylines are degree 1.</summary>
        public int Degree => 1;

        /// <summary>True when there are at least three segments and the last point is the first.</summary>
        public bool IsClosed
        {
            get
            {
                int n = _vertices.Count;
                return n >= 4 && _vertices[0].DistanceTo(_vertices[n - 1]) <= CoincidenceTolerance;
            }
        }

        /// <summary>True when the start–end gap is within the tolerance (and the curve has enough points to close).</summary>
        public bool IsClosable(double tolerance)
        {
            if (IsClosed) return true;
            int n = _vertices.Count;
            if (n < 3) return false;
            double gap = _vertices[0].DistanceTo(_vertices[n - 1]);
            if (gap <= CoincidenceTolerance) return n >= 4;
            if (tolerance > 0 && gap > tolerance) return false;
            // The closing move must not swallow the curve.
            return gap < 0.5 * GetLength();
        }

        /// <summary>
        /// Closes the curve in place when the start–end gap is within the tolerance (a tolerance ≤ 0
        /// means no gap limit): the end is moved onto the start, or the start is appended when the
        /// curve has only three points.
        /// </summary>
        public bool MakeClosed(double tolerance)
        {
            if (IsClosed) return true;
            if (!IsClosable(tolerance)) return false;
            int n = _vertices.Count;
            double gap = _vertices[0].DistanceTo(_vertices[n - 1]);
            if (gap <= CoincidenceTolerance || n >= 4)
                _vertices[n - 1] = _vertices[0];
            else
                _vertices.Add(_vertices[0]);
            return IsClosed;
        }

        public Point3d PointAt(double t)
        {
            int n = _vertices.Count;
            if (n == 0) return Point3d.Unset;
            if (n == 1) return _vertices[0];
            if (double.IsNaN(t)) return Point3d.Unset;
            if (t <= 0) return _vertices[0];
            if (t >= n - 1) return _vertices[n - 1];
            int i = (int)Math.Floor(t);
            if (i > n - 2) i = n - 2;
            double s = t - i;
            return Point3d.Lerp(_vertices[i], _vertices[i + 1], s);
        }

        public Point3d PointAtStart => _vertices.Count == 0 ? Point3d.Unset : _vertices[0];

        public Point3d PointAtEnd => _vertices.Count == 0 ? Point3d.Unset : _vertices[_vertices.Count - 1];

        /// <summary>Arc length.</summary>
        public double GetLength()
        {
            double l = 0;
            for (int i = 1; i < _vertices.Count; i++) l += _vertices[i - 1].DistanceTo(_vertices[i]);
            return l;
        }

        /// <summary>Parameter at the given arc length from the start (clamped to the curve).</summary>
        internal double ParameterAtLength(double length)
        {
            int n = _vertices.Count;
            if (n < 2) return 0;
            if (length <= 0) return 0;
            double acc = 0;
            for (int i = 0; i < n - 1; i++)
            {
                double seg = _vertices[i].DistanceTo(_vertices[i + 1]);
                if (acc + seg >= length && seg > 0)
                    return i + Math.Min(1.0, (length - acc) / seg);
                acc += seg;
            }
            return n - 1;
        }

        /// <summary>Point at a fraction (0..1) of the arc length.</summary>
        public Point3d PointAtNormalizedLength(double length)
        {
            if (_vertices.Count < 2) return PointAtStart;
            double s = Math.Max(0.0, Math.Min(1.0, length));
            if (s >= 1.0) return PointAtEnd;
            return PointAt(ParameterAtLength(s * GetLength()));
        }

        // ------------------------------------------------------------------ corners and splitting

        /// <summary>Direction of the nearest non-degenerate segment ending at vertex i (searching back), or zero.</summary>
        private Vector3d DirectionInto(int i, bool wrap)
        {
            int n = _vertices.Count;
            for (int k = 0; k < n; k++)
            {
                int b = i - k, a = b - 1;
                if (a < 0)
                {
                    if (!wrap) break;
                    // Continue from the end of a closed curve (the last point repeats the first).
                    a += n - 1;
                    b = a + 1;
                    if (a < 0) break;
                }
                Vector3d d = _vertices[b] - _vertices[a];
                if (d.Length > CoincidenceTolerance) return d;
            }
            return Vector3d.Zero;
        }

        /// <summary>Direction of the nearest non-degenerate segment starting at vertex i (searching forward), or zero.</summary>
        private Vector3d DirectionOutOf(int i, bool wrap)
        {
            int n = _vertices.Count;
            for (int k = 0; k < n; k++)
            {
                int a = i + k, b = a + 1;
                if (b > n - 1)
                {
                    if (!wrap) break;
                    a -= n - 1;
                    b = a + 1;
                    if (b > n - 1) break;
                }
                Vector3d d = _vertices[b] - _vertices[a];
                if (d.Length > CoincidenceTolerance) return d;
            }
            return Vector3d.Zero;
        }

        /// <summary>True when the direction turns at vertex i.</summary>
        private bool IsCorner(int i, bool closed)
        {
            Vector3d a = DirectionInto(i, closed);
            Vector3d b = DirectionOutOf(i, closed);
            if (a.SquareLength == 0 || b.SquareLength == 0) return false;
            return Vector3d.VectorAngle(a, b) > CornerAngleTolerance;
        }

        /// <summary>
        /// Next parameter in (t0, t1] where the curve is not smooth: interior vertices where the
        /// direction turns, and the seam of a closed curve when it is a corner (reported at the end
        /// parameter). False when there is none.
        /// </summary>
        public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t)
        {
            t = RhinoMath.UnsetValue;
            int n = _vertices.Count;
            if (n < 3 || double.IsNaN(t0) || double.IsNaN(t1) || t1 <= t0) return false;
            bool closed = IsClosed;
            const double eps = 1e-9;
            int first = Math.Max(1, (int)Math.Floor(t0 + eps) + 1);
            for (int i = first; i <= n - 1; i++)
            {
                if (i <= t0 + eps) continue;
                if (i > t1 + eps) break;
                if (i == n - 1)
                {
                    if (closed && IsCorner(0, true))
                    {
                        t = i;
                        return true;
                    }
                    break;
                }
                if (IsCorner(i, closed))
                {
                    t = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Snaps a parameter within a hair of a vertex onto it.</summary>
        private static double Snap(double t)
        {
            double r = Math.Round(t);
            return Math.Abs(t - r) <= 1e-9 ? r : t;
        }

        /// <summary>Points of the part of the curve between parameters a &lt; b.</summary>
        internal List<Point3d> SubPoints(double a, double b)
        {
            var pts = new List<Point3d> { PointAt(a) };
            int start = (int)Math.Floor(a) + 1;
            for (int i = start; i < b && i < _vertices.Count; i++)
            {
                if (i <= a) continue;
                pts.Add(_vertices[i]);
            }
            var end = PointAt(b);
            if (pts[pts.Count - 1].DistanceTo(end) > 0 || pts.Count == 1) pts.Add(end);
            return pts;
        }

        /// <summary>
        /// Pieces between the parameters, in order. An open curve gives k + 1 pieces for k inner
        /// parameters; a closed one gives k pieces, the last wrapping over the seam. Nothing to split
        /// at gives an empty array.
        /// </summary>
        public Curve[] Split(IEnumerable<double> t)
        {
            int n = _vertices.Count;
            if (t == null || n < 2) return new Curve[0];
            double tmax = n - 1;
            bool closed = IsClosed;
            const double eps = 1e-9;
            var ps = new List<double>();
            foreach (var raw in t)
            {
                if (!RhinoMath.IsValidDouble(raw)) continue;
                double p = Snap(raw);
                if (p < -eps || p > tmax + eps) continue;
                if (closed)
                {
                    if (p <= eps || p >= tmax - eps) p = 0;
                }
                else if (p <= eps || p >= tmax - eps) continue;
                ps.Add(p);
            }
            ps.Sort();
            var cuts = new List<double>();
            foreach (var p in ps)
                if (cuts.Count == 0 || p - cuts[cuts.Count - 1] > eps) cuts.Add(p);
            if (cuts.Count == 0) return new Curve[0];

            var pieces = new List<Curve>();
            if (!closed)
            {
                var bounds = new List<double> { 0 };
                bounds.AddRange(cuts);
                bounds.Add(tmax);
                for (int i = 0; i + 1 < bounds.Count; i++)
                    pieces.Add(CreateSimilar(SubPoints(bounds[i], bounds[i + 1])));
                return pieces.ToArray();
            }

            for (int i = 0; i + 1 < cuts.Count; i++)
                pieces.Add(CreateSimilar(SubPoints(cuts[i], cuts[i + 1])));
            // The last piece runs from the last cut over the seam to the first cut.
            double last = cuts[cuts.Count - 1], firstCut = cuts[0];
            var wrap = last < tmax ? SubPoints(last, tmax) : new List<Point3d> { _vertices[n - 1] };
            if (firstCut > 0)
            {
                var head = SubPoints(0, firstCut);
                for (int i = 1; i < head.Count; i++) wrap.Add(head[i]);
            }
            if (wrap.Count >= 2) pieces.Add(CreateSimilar(wrap));
            return pieces.ToArray();
        }

        // ------------------------------------------------------------------ conversions

        /// <summary>
        /// Polyline through the vertices; segments longer than <paramref name="maximumLength"/>
        /// (when positive) are divided evenly. The original vertices are kept exactly.
        /// </summary>
        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            int n = _vertices.Count;
            var pts = new List<Point3d>();
            if (n > 0) pts.Add(_vertices[0]);
            for (int i = 1; i < n; i++)
            {
                Point3d a = _vertices[i - 1], b = _vertices[i];
                double len = a.DistanceTo(b);
                if (maximumLength > 0 && len > maximumLength && RhinoMath.IsValidDouble(len))
                {
                    int parts = (int)Math.Ceiling(len / maximumLength);
                    for (int k = 1; k < parts; k++) pts.Add(Point3d.Lerp(a, b, (double)k / parts));
                }
                pts.Add(b);
            }
            return new PolylineCurve(pts);
        }

        /// <summary>Independent copy.</summary>
        public Curve DuplicateCurve() => (Curve)Duplicate();

        /// <summary>
        /// Degree-1 curve of <paramref name="pointCount"/> points spaced evenly by arc length along
        /// this curve (ends included); null when that cannot be done.
        /// </summary>
        public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents)
        {
            int n = _vertices.Count;
            if (pointCount < 2 || n < 2) return null;
            double length = GetLength();
            if (!(length > 0)) return null;
            var pts = new List<Point3d>(pointCount);
            for (int i = 0; i < pointCount; i++)
            {
                if (i == 0) pts.Add(_vertices[0]);
                else if (i == pointCount - 1) pts.Add(_vertices[n - 1]);
                else pts.Add(PointAt(ParameterAtLength(length * i / (pointCount - 1))));
            }
            return new NurbsCurve(pts);
        }

        /// <summary>Degree-1 NURBS form of this curve.</summary>
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(_vertices);

        /// <summary>True with the vertex list when the curve has at least two points.</summary>
        public bool TryGetPolyline(out Polyline polyline)
        {
            if (_vertices.Count < 2)
            {
                polyline = null;
                return false;
            }
            polyline = new Polyline(_vertices);
            return true;
        }

        // ------------------------------------------------------------------ planarity and orientation

        /// <summary>Twice the signed area of the vertices in plane coordinates (x, y).</summary>
        private static double SignedArea2(IList<Point3d> local)
        {
            double a = 0;
            int n = local.Count;
            for (int i = 0; i < n; i++)
            {
                var p = local[i];
                var q = local[(i + 1) % n];
                a += p.X * q.Y - q.X * p.Y;
            }
            return a;
        }

        /// <summary>Distinct vertices of a closed curve in plane coordinates (closing point dropped).</summary>
        private List<Point3d> LocalRing(Plane plane)
        {
            var ring = new List<Point3d>();
            int n = _vertices.Count;
            int count = IsClosed ? n - 1 : n;
            for (int i = 0; i < count; i++) ring.Add(plane.ToLocal(_vertices[i]));
            return ring;
        }

        /// <summary>
        /// The curve's distinct vertices in plane coordinates and whether they wind counter-clockwise there;
        /// false when they enclose no area (relative to the curve's length).
        /// </summary>
        private bool TryLocalWinding(Plane plane, out List<Point3d> ring, out bool ccw)
        {
            ring = LocalRing(plane);
            double a2 = SignedArea2(ring);
            double len = GetLength();
            ccw = a2 > 0;
            if (!RhinoMath.IsValidDouble(a2) || Math.Abs(a2) <= 1e-12 * Math.Max(1.0, len * len)) return false;
            return true;
        }

        /// <summary>Orientation seen in world XY (looking down world Z).</summary>
        public CurveOrientation ClosedCurveOrientation() => ClosedCurveOrientation(Plane.WorldXY);

        /// <summary>Orientation relative to the plane's normal: the sign of the signed area in plane coordinates.</summary>
        public CurveOrientation ClosedCurveOrientation(Plane upDirection)
        {
            if (!IsClosed || !upDirection.IsValid || !TryLocalWinding(upDirection, out _, out bool ccw))
                return CurveOrientation.Undefined;
            return ccw ? CurveOrientation.CounterClockwise : CurveOrientation.Clockwise;
        }

        /// <summary>Tolerance for planarity tests, relative to the curve's size.</summary>
        private double PlanarTolerance()
        {
            var box = GetBoundingBox(false);
            double size = box.IsValid ? box.Diagonal.Length : 0;
            return 1e-8 * Math.Max(1.0, size);
        }

        /// <summary>A plane containing all vertices (normal from the winding), or false.</summary>
        public bool TryGetPlane(out Plane plane)
        {
            plane = new Plane();
            int n = _vertices.Count;
            if (n < 2) return false;
            Point3d o = _vertices[0];
            // Newell's normal: follows the winding of the vertex loop.
            var normal = Poly.Newell(_vertices.Select(V3.Of).ToList()).V;
            double tol = PlanarTolerance();
            if (normal.Length <= 1e-12 * Math.Max(1.0, GetLength() * GetLength()))
            {
                // No enclosed area: use the largest cross product of two spans from the start.
                Vector3d best = Vector3d.Zero;
                Vector3d span = Vector3d.Zero;
                for (int i = 1; i < n; i++)
                {
                    var d = _vertices[i] - o;
                    if (d.Length > span.Length) span = d;
                }
                if (span.Length <= CoincidenceTolerance) return false;
                for (int i = 1; i < n; i++)
                {
                    var c = Vector3d.Cross(span, _vertices[i] - o);
                    if (c.Length > best.Length) best = c;
                }
                if (best.Length > tol * span.Length)
                {
                    normal = best;
                }
                else
                {
                    // A straight curve: any plane through it; the one whose X runs along it.
                    Vector3d x = span.Unit();
                    Vector3d seed = Math.Abs(x.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis;
                    Vector3d y = Vector3d.Cross(seed, x);
                    plane = new Plane(o, x, y);
                    return plane.IsValid;
                }
            }
            plane = new Plane(o, normal);
            if (!plane.IsValid) return false;
            foreach (var p in _vertices)
                if (Math.Abs(plane.DistanceTo(p)) > tol) return false;
            return true;
        }

        public bool IsPlanar() => TryGetPlane(out _);

        // ------------------------------------------------------------------ closest point

        /// <summary>Parameter of the point on the curve closest to the test point.</summary>
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = RhinoMath.UnsetValue;
            int n = _vertices.Count;
            if (n == 0) return false;
            if (n == 1)
            {
                t = 0;
                return true;
            }
            double best = double.PositiveInfinity;
            for (int i = 0; i < n - 1; i++)
            {
                Point3d a = _vertices[i], b = _vertices[i + 1];
                Vector3d ab = b - a;
                double l2 = ab.SquareLength;
                double s = l2 > 0 ? Vector3d.Multiply(testPoint - a, ab) / l2 : 0;
                if (s < 0) s = 0;
                if (s > 1) s = 1;
                double d = Point3d.Lerp(a, b, s).DistanceTo(testPoint);
                if (d < best)
                {
                    best = d;
                    t = i + s;
                }
            }
            return RhinoMath.IsValidDouble(t);
        }

        // ------------------------------------------------------------------ offset

        /// <summary>
        /// Offset of a closed planar curve in <paramref name="plane"/> (Clipper2 polygon offsetting).
        /// A positive distance grows a counter-clockwise curve and shrinks a clockwise one. Results
        /// are closed polylines at the curve's height above the plane with the input's winding;
        /// null when the offset cannot be made, as RhinoCommon answers a failed offset.
        /// </summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            Curve[] none = null;
            try
            {
                if (!IsClosed || !plane.IsValid || !RhinoMath.IsValidDouble(distance)) return none;
                // IsClosed means four points or more, so the ring has at least three.
                if (!TryLocalWinding(plane, out var ring, out bool ccw)) return none;
                double z = ring.Average(p => p.Z);

                double maxAbs = Math.Abs(distance);
                foreach (var p in ring) maxAbs = Math.Max(maxAbs, Math.Max(Math.Abs(p.X), Math.Abs(p.Y)));
                maxAbs += Math.Abs(distance);
                // Keep scaled coordinates well inside Clipper's integer range.
                int precision = 6;
                while (precision > 0 && maxAbs * Math.Pow(10, precision) > 1e15) precision--;

                var path = new PathD(ring.Count);
                foreach (var p in ring) path.Add(new PointD(p.X, p.Y));
                var paths = new PathsD { path };

                // Clipper grows a polygon for a positive delta whatever its winding.
                double delta = ccw ? distance : -distance;
                JoinType join = cornerStyle == CurveOffsetCornerStyle.Round ? JoinType.Round : JoinType.Miter;
                double arcTolerance = 0;
                if (join == JoinType.Round)
                {
                    double fit = tolerance > 0 ? tolerance : 0.01;
                    arcTolerance = Math.Max(1e-4, Math.Min(fit, Math.Abs(distance) * 0.005));
                }
                // Sharp corners extend the sides to meet (a generous miter limit).
                PathsD result = Clipper.InflatePaths(paths, delta, join, EndType.Polygon, 20.0, precision, arcTolerance);
                if (result == null || result.Count == 0) return none;

                var outs = new List<KeyValuePair<double, Curve>>();
                foreach (var r in result)
                {
                    if (r == null || r.Count < 3) continue;
                    double area = Clipper.Area(r);
                    // Clipper answers outer boundaries with the input's winding and holes with the
                    // opposite one; holes are dropped.
                    if (ccw ? !(area > 0) : !(area < 0)) continue;
                    var pts = new List<Point3d>(r.Count + 1);
                    foreach (var q in r) pts.Add(plane.FromLocal(q.x, q.y, z));
                    pts.Add(pts[0]);
                    outs.Add(new KeyValuePair<double, Curve>(Math.Abs(area), new PolylineCurve(pts)));
                }
                return outs.Count == 0 ? none : outs.OrderByDescending(kv => kv.Key).Select(kv => kv.Value).ToArray();
            }
            catch (Exception)
            {
                return none;
            }
        }

        // ------------------------------------------------------------------ joining

        /// <summary>
        /// Joins curves end to end (reversing pieces as needed) into as few polylines as possible;
        /// a chain whose ends meet becomes a closed curve.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            var pieces = new List<List<Point3d>>();
            if (inputCurves != null)
            {
                foreach (var c in inputCurves)
                {
                    if (c == null || c.Vertices.Count < 2) continue;
                    pieces.Add(new List<Point3d>(c.Vertices));
                }
            }
            var used = new bool[pieces.Count];
            var results = new List<Curve>();
            double tol = JoinTolerance;
            for (int s = 0; s < pieces.Count; s++)
            {
                if (used[s]) continue;
                used[s] = true;
                var chain = new List<Point3d>(pieces[s]);
                bool closed = ChainClosed(chain, tol);
                // Grow at the end, then at the start.
                while (!closed)
                {
                    bool grew = false;
                    Point3d end = chain[chain.Count - 1];
                    for (int k = 0; k < pieces.Count && !grew; k++)
                    {
                        if (used[k]) continue;
                        var p = pieces[k];
                        if (p[0].DistanceTo(end) <= tol)
                        {
                            for (int i = 1; i < p.Count; i++) chain.Add(p[i]);
                            grew = true;
                        }
                        else if (p[p.Count - 1].DistanceTo(end) <= tol)
                        {
                            for (int i = p.Count - 2; i >= 0; i--) chain.Add(p[i]);
                            grew = true;
                        }
                        if (grew) used[k] = true;
                    }
                    if (!grew) break;
                    closed = ChainClosed(chain, tol);
                }
                while (!closed)
                {
                    bool grew = false;
                    Point3d start = chain[0];
                    for (int k = 0; k < pieces.Count && !grew; k++)
                    {
                        if (used[k]) continue;
                        var p = pieces[k];
                        if (p[p.Count - 1].DistanceTo(start) <= tol)
                        {
                            var pre = p.Take(p.Count - 1).ToList();
                            chain.InsertRange(0, pre);
                            grew = true;
                        }
                        else if (p[0].DistanceTo(start) <= tol)
                        {
                            var pre = new List<Point3d>();
                            for (int i = p.Count - 1; i >= 1; i--) pre.Add(p[i]);
                            chain.InsertRange(0, pre);
                            grew = true;
                        }
                        if (grew) used[k] = true;
                    }
                    if (!grew) break;
                    closed = ChainClosed(chain, tol);
                }
                if (closed) chain[chain.Count - 1] = chain[0];
                results.Add(new PolylineCurve(chain));
            }
            return results.ToArray();
        }

        /// <summary>True when the chain's ends meet and it encloses more than a back-and-forth.</summary>
        private static bool ChainClosed(List<Point3d> chain, double tol)
        {
            return chain.Count >= 4 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol;
        }
    }
}
