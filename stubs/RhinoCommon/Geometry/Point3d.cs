// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Point3d.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    /// <summary>A point in 3D (value type).</summary>
    public struct Point3d
    {
        private double _x;
        private double _y;
        private double _z;

        public Point3d(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public double X
        {
            get => _x;
            set => _x = value;
        }

        /// <summary>
        /// Y and Z are read-only in this stub, unlike RhinoCommon's Point3d, where all three
        /// coordinates have setters; only X can be assigned here.
        /// </summary>
        public double Y => _y;

        public double Z => _z;

        /// <summary>(0, 0, 0).</summary>
        public static Point3d Origin => new Point3d(0, 0, 0);

        internal static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        internal bool IsValid => RhinoMath.IsValidDouble(_x) && RhinoMath.IsValidDouble(_y) && RhinoMath.IsValidDouble(_z);

        /// <summary>Euclidean distance.</summary>
        public double DistanceTo(Point3d other)
        {
            double dx = other._x - _x, dy = other._y - _y, dz = other._z - _z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a._x - b._x, a._y - b._y, a._z - b._z);

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p._x + v.X, p._y + v.Y, p._z + v.Z);

        /// <summary>Point at parameter s on the segment a-b (s = 0 gives a, s = 1 gives b).</summary>
        internal static Point3d Lerp(Point3d a, Point3d b, double s)
        {
            if (s == 0) return a;
            if (s == 1) return b;
            return new Point3d(a._x + (b._x - a._x) * s, a._y + (b._y - a._y) * s, a._z + (b._z - a._z) * s);
        }

        internal static Point3d Mid(Point3d a, Point3d b) => new Point3d(0.5 * (a._x + b._x), 0.5 * (a._y + b._y), 0.5 * (a._z + b._z));

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", _x, _y, _z);
        }
    }
}
