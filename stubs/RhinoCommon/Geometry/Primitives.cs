// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Interval, Line, Rectangle3d, ComponentIndex, ControlPoint.
using System;

namespace Rhino.Geometry
{
    /// <summary>A number range T0..T1 (value type).</summary>
    public struct Interval
    {
        private double _t0;
        private double _t1;

        public Interval(double t0, double t1)
        {
            _t0 = t0;
            _t1 = t1;
        }

        public double T0 => _t0;

        public double T1 => _t1;

        public double Min => Math.Min(_t0, _t1);

        public double Max => Math.Max(_t0, _t1);

        /// <summary>T1 − T0, negative for a decreasing interval.</summary>
        public double Length => _t1 - _t0;

        internal double Mid => 0.5 * (_t0 + _t1);

        /// <summary>True when a sorts after b, as RhinoCommon sorts intervals: by T0, then by T1.</summary>
        public static bool operator >(Interval a, Interval b) => a._t0 > b._t0 || (a._t0 == b._t0 && a._t1 > b._t1);

        /// <summary>True when a sorts before b.</summary>
        public static bool operator <(Interval a, Interval b) => b > a;
    }

    /// <summary>A straight segment From → To (value type).</summary>
    public struct Line
    {
        private Point3d _from;
        private Point3d _to;

        public Line(Point3d from, Point3d to)
        {
            _from = from;
            _to = to;
        }

        internal Point3d From => _from;

        internal Point3d To => _to;
    }

    /// <summary>A rectangle in a plane, spanning two intervals of plane coordinates (value type).</summary>
    public struct Rectangle3d
    {
        private Plane _plane;
        private Interval _x;
        private Interval _y;

        public Rectangle3d(Plane plane, Interval width, Interval height)
        {
            _plane = plane;
            _x = width;
            _y = height;
        }

        /// <summary>Closed degree-1 outline of 5 points, counter-clockwise in the plane.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            double x0 = _x.Min, x1 = _x.Max, y0 = _y.Min, y1 = _y.Max;
            var p0 = _plane.FromLocal(x0, y0, 0);
            var pts = new[]
            {
                p0,
                _plane.FromLocal(x1, y0, 0),
                _plane.FromLocal(x1, y1, 0),
                _plane.FromLocal(x0, y1, 0),
                p0,
            };
            return new NurbsCurve(pts);
        }
    }

    /// <summary>Which part of a Brep or other geometry something refers to (value type; the callers only receive it, nothing reads it).</summary>
    public struct ComponentIndex
    {
    }

    /// <summary>A control point of a NurbsCurve (value type).</summary>
    public struct ControlPoint
    {
        private Point3d _location;

        internal ControlPoint(Point3d location)
        {
            _location = location;
        }

        public Point3d Location => _location;
    }
}
