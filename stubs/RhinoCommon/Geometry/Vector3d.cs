// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Vector3d.
using System;

namespace Rhino.Geometry
{
    /// <summary>A vector in 3D (value type).</summary>
    public struct Vector3d
    {
        private double _x;
        private double _y;
        private double _z;

        public Vector3d(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public Vector3d(Vector3d vector)
        {
            _x = vector._x;
            _y = vector._y;
            _z = vector._z;
        }

        public double X { get => _x; set => _x = value; }
        public double Y { get => _y; set => _y = value; }
        public double Z { get => _z; set => _z = value; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);

        /// <summary>True when all three components are zero.</summary>
        public bool IsZero => _x == 0 && _y == 0 && _z == 0;

        internal double Length => Math.Sqrt(_x * _x + _y * _y + _z * _z);

        internal double SquareLength => _x * _x + _y * _y + _z * _z;

        /// <summary>Dot product.</summary>
        public static double Multiply(Vector3d a, Vector3d b) => a._x * b._x + a._y * b._y + a._z * b._z;

        internal static Vector3d Cross(Vector3d a, Vector3d b)
        {
            return new Vector3d(a._y * b._z - a._z * b._y, a._z * b._x - a._x * b._z, a._x * b._y - a._y * b._x);
        }

        internal static Vector3d Subtract(Vector3d a, Vector3d b) => new Vector3d(a._x - b._x, a._y - b._y, a._z - b._z);

        /// <summary>Unit copy, or the zero vector when this one is zero.</summary>
        internal Vector3d Unit()
        {
            double l = Length;
            if (l <= 0 || double.IsNaN(l)) return Zero;
            return new Vector3d(_x / l, _y / l, _z / l);
        }

        /// <summary>Unsigned angle between the vectors, in radians, in [0, π]. Zero vectors give 0.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double la = a.Length, lb = b.Length;
            if (la <= 0 || lb <= 0) return 0.0;
            // atan2 of |a×b| and a·b is accurate near 0 and π as well.
            double cross = Cross(a, b).Length;
            double dot = Multiply(a, b);
            return Math.Atan2(cross, dot);
        }

        /// <summary>Dot product.</summary>
        public static double operator *(Vector3d a, Vector3d b) => Multiply(a, b);

        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v._x * t, v._y * t, v._z * t);

        public static Vector3d operator -(Vector3d v) => new Vector3d(-v._x, -v._y, -v._z);

        /// <summary>Rotates this vector in place about the axis (right-hand rule).</summary>
        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            if (!RhinoMath.IsValidDouble(angleRadians)) return false;
            Vector3d k = rotationAxis.Unit();
            if (k.SquareLength == 0) return false;
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
            // Rodrigues: v cos + (k × v) sin + k (k·v)(1 − cos)
            Vector3d kxv = Cross(k, this);
            double kv = Multiply(k, this);
            _x = _x * c + kxv._x * s + k._x * kv * (1 - c);
            _y = _y * c + kxv._y * s + k._y * kv * (1 - c);
            _z = _z * c + kxv._z * s + k._z * kv * (1 - c);
            return true;
        }

        /// <summary>Scales this vector to length 1 in place; false (unchanged) for a zero vector.</summary>
        public bool Unitize()
        {
            double l = Length;
            if (l <= 0 || double.IsNaN(l) || double.IsInfinity(l)) return false;
            _x /= l;
            _y /= l;
            _z /= l;
            return true;
        }
    }
}
