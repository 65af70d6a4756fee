// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: PolylineCurve, NurbsCurve, PolyCurve, LineCurve, Polyline, NurbsCurvePointList.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A curve of straight segments through its points.</summary>
    public class PolylineCurve : Curve
    {
        /// <summary>Empty (no points).</summary>
        public PolylineCurve() : base()
        {
        }

        /// <summary>Vertices in order; closed only when the first and last points coincide.</summary>
        public PolylineCurve(IEnumerable<Point3d> points) : base(points)
        {
        }

        /// <summary>Number of points, the repeated closing point included.</summary>
        public int PointCount => Vertices.Count;

        public Point3d Point(int index) => Vertices[index];

        /// <summary>The vertices.</summary>
        public Polyline ToPolyline() => new Polyline(Vertices);
    }

    /// <summary>A NURBS curve; here always degree 1, its control points are its vertices.</summary>
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points)
        {
        }

        /// <summary>Control points (a live view).</summary>
        public Rhino.Geometry.Collections.NurbsCurvePointList Points => new Rhino.Geometry.Collections.NurbsCurvePointList(this);

        internal override Curve CreateSimilar(IEnumerable<Point3d> points) => new NurbsCurve(points);
    }

    /// <summary>A straight curve from one point to another.</summary>
    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to })
        {
        }

        public LineCurve(Line line) : this(line.From, line.To)
        {
        }

        internal LineCurve(IEnumerable<Point3d> points) : base(points)
        {
        }

        public override GeometryBase Duplicate() => new LineCurve(Vertices);
    }

    /// <summary>A chain of segment curves joined end to end; its vertices are the segments' vertices in order.</summary>
    public class PolyCurve : Curve
    {
        private enum SegmentKind { Polyline, Nurbs, Line }

        // Segment i starts at vertex _starts[i]; _shared[i] is true when that vertex is also the
        // previous segment's end. Segment i ends where segment i + 1 starts (or one vertex before,
        // when they do not share it), the last one at the last vertex.
        private readonly List<int> _starts = new List<int>();
        private readonly List<bool> _shared = new List<bool>();
        private readonly List<SegmentKind> _kinds = new List<SegmentKind>();

        /// <summary>An empty polycurve; segments are added with Append.</summary>
        public PolyCurve() : base()
        {
        }

        /// <summary>Adds a copy of the curve as the last segment; false for a null or empty curve.</summary>
        public bool Append(Curve curve)
        {
            if (curve == null || curve.Vertices.Count == 0) return false;
            var pts = curve.Vertices;
            bool shared = Vertices.Count > 0 && Vertices[Vertices.Count - 1].DistanceTo(pts[0]) <= CoincidenceTolerance;
            _starts.Add(shared ? Vertices.Count - 1 : Vertices.Count);
            _shared.Add(shared);
            for (int i = shared ? 1 : 0; i < pts.Count; i++) Vertices.Add(pts[i]);
            _kinds.Add(curve is NurbsCurve ? SegmentKind.Nurbs : curve is LineCurve ? SegmentKind.Line : SegmentKind.Polyline);
            return true;
        }

        private PolyCurve(PolyCurve other) : base(other.Vertices)
        {
            _starts.AddRange(other._starts);
            _shared.AddRange(other._shared);
            _kinds.AddRange(other._kinds);
        }

        public int SegmentCount => _starts.Count;

        /// <summary>A copy of the segment as a curve of its own kind.</summary>
        public Curve SegmentCurve(int index)
        {
            if (index < 0 || index >= _starts.Count) return null;
            int a = _starts[index];
            int b = index + 1 < _starts.Count
                ? (_shared[index + 1] ? _starts[index + 1] : _starts[index + 1] - 1)
                : Vertices.Count - 1;
            var pts = new List<Point3d>();
            for (int i = a; i <= b && i < Vertices.Count; i++) pts.Add(Vertices[i]);
            switch (_kinds[index])
            {
                case SegmentKind.Nurbs: return new NurbsCurve(pts);
                case SegmentKind.Line: return new LineCurve(pts);
                default: return new PolylineCurve(pts);
            }
        }

        public override GeometryBase Duplicate() => new PolyCurve(this);
    }

    /// <summary>An ordered list of points.</summary>
    public class Polyline : IEnumerable<Point3d>
    {
        private readonly List<Point3d> _points;

        public Polyline()
        {
            _points = new List<Point3d>();
        }

        public Polyline(IEnumerable<Point3d> collection)
        {
            _points = collection == null ? new List<Point3d>() : new List<Point3d>(collection);
        }

        /// <summary>Appends a point (re-adding point 0 closes the outline).</summary>
        public void Add(Point3d item) => _points.Add(item);

        public Point3d this[int index] => _points[index];

        /// <summary>Degree-1 curve through the points; closed when the first and last coincide.</summary>
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(_points);

        public IEnumerator<Point3d> GetEnumerator() => _points.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Geometry.Collections
{
    /// <summary>The control points of a NurbsCurve (a live view of its vertices).</summary>
    public class NurbsCurvePointList : IEnumerable<ControlPoint>
    {
        private readonly NurbsCurve _curve;

        internal NurbsCurvePointList(NurbsCurve curve)
        {
            _curve = curve;
        }

        public int Count => _curve.Vertices.Count;

        public ControlPoint this[int index] => new ControlPoint(_curve.Vertices[index]);

        public IEnumerator<ControlPoint> GetEnumerator()
        {
            var pts = _curve.Vertices;
            for (int i = 0; i < pts.Count; i++) yield return new ControlPoint(pts[i]);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
