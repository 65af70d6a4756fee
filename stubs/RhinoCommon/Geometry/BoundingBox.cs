// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: BoundingBox.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>A world axis-aligned box given by its corners (value type).</summary>
    public struct BoundingBox
    {
        private Point3d _min;
        private Point3d _max;

        public BoundingBox(Point3d min, Point3d max)
        {
            _min = min;
            _max = max;
        }

        /// <summary>Smallest axis-aligned box containing the points; not valid when there are none.</summary>
        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            if (points == null) return;
            foreach (var p in points) Union(p);
        }

        /// <summary>The empty box (not valid; Union with a point makes it that point).</summary>
        internal static BoundingBox Empty => new BoundingBox(Point3d.Unset, Point3d.Unset);

        public Point3d Min => _min;

        public Point3d Max => _max;

        /// <summary>Midpoint of Min and Max.</summary>
        public Point3d Center => Point3d.Mid(_min, _max);

        /// <summary>Max − Min.</summary>
        public Vector3d Diagonal => _max - _min;

        /// <summary>True when both corners are set and Min ≤ Max on every axis.</summary>
        public bool IsValid =>
            _min.IsValid && _max.IsValid &&
            _min.X <= _max.X && _min.Y <= _max.Y && _min.Z <= _max.Z;

        /// <summary>Grows the box to contain the point.</summary>
        internal void Union(Point3d p)
        {
            if (!p.IsValid) return;
            if (!_min.IsValid || !_max.IsValid)
            {
                _min = p;
                _max = p;
                return;
            }
            _min = new Point3d(Math.Min(_min.X, p.X), Math.Min(_min.Y, p.Y), Math.Min(_min.Z, p.Z));
            _max = new Point3d(Math.Max(_max.X, p.X), Math.Max(_max.Y, p.Y), Math.Max(_max.Z, p.Z));
        }

        public override string ToString() => "Min=" + _min + " Max=" + _max;
    }
}
