// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Plane.
using System;

namespace Rhino.Geometry
{
    /// <summary>An origin and an orthonormal frame X, Y, Z (value type).</summary>
    public struct Plane
    {
        private Point3d _origin;
        private Vector3d _x;
        private Vector3d _y;
        private Vector3d _z;

        /// <summary>ZAxis = the unit normal; X and Y an orthonormal pair perpendicular to it.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            _origin = origin;
            _z = normal.Unit();
            if (_z.SquareLength == 0)
            {
                _x = Vector3d.Zero;
                _y = Vector3d.Zero;
                return;
            }
            // X is world X projected into the plane, or world Y when the normal is close to world X.
            Vector3d seed = Math.Abs(_z.X) < 0.9 ? Vector3d.XAxis : Vector3d.YAxis;
            _x = Vector3d.Subtract(seed, _z * Vector3d.Multiply(seed, _z)).Unit();
            _y = Vector3d.Cross(_z, _x).Unit();
        }

        /// <summary>XAxis = unit xDirection, YAxis = yDirection made perpendicular to it, ZAxis = X × Y.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            _origin = origin;
            _x = xDirection.Unit();
            Vector3d y = Vector3d.Subtract(yDirection, _x * Vector3d.Multiply(yDirection, _x));
            _y = y.Unit();
            if (_x.SquareLength == 0 || _y.SquareLength == 0 || y.Length <= 1e-12 * Math.Max(1.0, yDirection.Length))
            {
                _x = Vector3d.Zero;
                _y = Vector3d.Zero;
                _z = Vector3d.Zero;
                return;
            }
            _z = Vector3d.Cross(_x, _y).Unit();
        }

        internal Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            _origin = origin;
            _x = xAxis;
            _y = yAxis;
            _z = zAxis;
        }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);

        public Point3d Origin
        {
            get => _origin;
            set => _origin = value;
        }

        public Vector3d XAxis => _x;

        public Vector3d YAxis => _y;

        public Vector3d ZAxis => _z;

        /// <summary>Same as ZAxis.</summary>
        public Vector3d Normal => _z;

        internal bool IsValid => _z.SquareLength > 0 && _x.SquareLength > 0 && _y.SquareLength > 0;

        /// <summary>Rotates the axes in place about <paramref name="axis"/> through the origin.</summary>
        public bool Rotate(double angleRadians, Vector3d axis)
        {
            Vector3d x = _x, y = _y, z = _z;
            // Vector3d.Rotate refuses a bad angle or a zero axis whatever the vector, so x answers for all three.
            if (!x.Rotate(angleRadians, axis)) return false;
            y.Rotate(angleRadians, axis);
            z.Rotate(angleRadians, axis);
            _x = x;
            _y = y;
            _z = z;
            return true;
        }

        /// <summary>Coordinates of a world point along X, Y, Z from the origin.</summary>
        internal Point3d ToLocal(Point3d worldPoint)
        {
            Vector3d d = worldPoint - _origin;
            return new Point3d(Vector3d.Multiply(d, _x), Vector3d.Multiply(d, _y), Vector3d.Multiply(d, _z));
        }

        /// <summary>World point at plane coordinates (x, y, z).</summary>
        internal Point3d FromLocal(double x, double y, double z)
        {
            return new Point3d(
                _origin.X + _x.X * x + _y.X * y + _z.X * z,
                _origin.Y + _x.Y * x + _y.Y * y + _z.Y * z,
                _origin.Z + _x.Z * x + _y.Z * y + _z.Z * z);
        }

        /// <summary>Signed distance of a point from the plane along Z.</summary>
        internal double DistanceTo(Point3d p) => Vector3d.Multiply(p - _origin, _z);
    }
}
