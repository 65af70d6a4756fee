// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Transform and TransformRigidType.
using System;

namespace Rhino.Geometry
{
    /// <summary>What DecomposeRigid found.</summary>
    public enum TransformRigidType
    {
        RigidReversal = -1,
        NotRigid = 0,
        Rigid = 1,
    }

    /// <summary>
    /// A 4x4 matrix applied to column vectors (p' = M·p); Mrc is row r, column c.
    /// The default value is the zero matrix.
    /// </summary>
    public struct Transform
    {
        private double _m00, _m01, _m02, _m03;
        private double _m10, _m11, _m12, _m13;
        private double _m20, _m21, _m22, _m23;
        private double _m30, _m31, _m32, _m33;

        public double M00 => _m00;
        public double M01 => _m01;
        public double M02 => _m02;
        public double M10 => _m10;
        public double M11 => _m11;
        public double M12 => _m12;
        public double M20 => _m20;
        public double M21 => _m21;
        public double M22 => _m22;

        /// <summary>Entry at row r, column c.</summary>
        internal double this[int r, int c]
        {
            get
            {
                switch (r * 4 + c)
                {
                    case 0: return _m00; case 1: return _m01; case 2: return _m02; case 3: return _m03;
                    case 4: return _m10; case 5: return _m11; case 6: return _m12; case 7: return _m13;
                    case 8: return _m20; case 9: return _m21; case 10: return _m22; case 11: return _m23;
                    case 12: return _m30; case 13: return _m31; case 14: return _m32; case 15: return _m33;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (r * 4 + c)
                {
                    case 0: _m00 = value; break; case 1: _m01 = value; break; case 2: _m02 = value; break; case 3: _m03 = value; break;
                    case 4: _m10 = value; break; case 5: _m11 = value; break; case 6: _m12 = value; break; case 7: _m13 = value; break;
                    case 8: _m20 = value; break; case 9: _m21 = value; break; case 10: _m22 = value; break; case 11: _m23 = value; break;
                    case 12: _m30 = value; break; case 13: _m31 = value; break; case 14: _m32 = value; break; case 15: _m33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        internal static Transform Identity
        {
            get
            {
                var t = new Transform();
                t._m00 = 1; t._m11 = 1; t._m22 = 1; t._m33 = 1;
                return t;
            }
        }

        internal static Transform Translation(Vector3d v)
        {
            var t = Identity;
            t._m03 = v.X; t._m13 = v.Y; t._m23 = v.Z;
            return t;
        }

        /// <summary>a·b: b is applied first, then a.</summary>
        internal static Transform Multiply(Transform a, Transform b)
        {
            var r = new Transform();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i, j] = s;
                }
            }
            return r;
        }

        /// <summary>Frame matrix: maps plane coordinates to world (columns X, Y, Z, origin).</summary>
        private static Transform FromFrame(Plane p)
        {
            var t = Identity;
            Vector3d x = p.XAxis, y = p.YAxis, z = p.ZAxis;
            Point3d o = p.Origin;
            t._m00 = x.X; t._m01 = y.X; t._m02 = z.X; t._m03 = o.X;
            t._m10 = x.Y; t._m11 = y.Y; t._m12 = z.Y; t._m13 = o.Y;
            t._m20 = x.Z; t._m21 = y.Z; t._m22 = z.Z; t._m23 = o.Z;
            return t;
        }

        /// <summary>Maps world to plane coordinates (the inverse of FromFrame for an orthonormal frame).</summary>
        private static Transform ToFrame(Plane p)
        {
            var t = Identity;
            Vector3d x = p.XAxis, y = p.YAxis, z = p.ZAxis;
            Vector3d o = p.Origin - Point3d.Origin;
            t._m00 = x.X; t._m01 = x.Y; t._m02 = x.Z; t._m03 = -Vector3d.Multiply(x, o);
            t._m10 = y.X; t._m11 = y.Y; t._m12 = y.Z; t._m13 = -Vector3d.Multiply(y, o);
            t._m20 = z.X; t._m21 = z.Y; t._m22 = z.Z; t._m23 = -Vector3d.Multiply(z, o);
            return t;
        }

        /// <summary>Rotation about the world Z axis through the centre; positive angles turn counter-clockwise.</summary>
        public static Transform Rotation(double angleRadians, Point3d rotationCenter)
        {
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
            var t = Identity;
            t._m00 = c; t._m01 = -s;
            t._m10 = s; t._m11 = c;
            double cx = rotationCenter.X, cy = rotationCenter.Y;
            t._m03 = cx - (c * cx - s * cy);
            t._m13 = cy - (s * cx + c * cy);
            return t;
        }

        /// <summary>Maps plane0's frame onto plane1's: origin to origin, X to X, Y to Y, Z to Z.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            return Multiply(FromFrame(plane1), ToFrame(plane0));
        }

        /// <summary>
        /// Splits this transform into Translation(translation)·rotation. The answer says whether the
        /// linear part is a rotation (Rigid), a rotation with a mirror (RigidReversal) or neither,
        /// within the tolerance.
        /// </summary>
        public TransformRigidType DecomposeRigid(out Vector3d translation, out Transform rotation, double tolerance)
        {
            translation = new Vector3d(_m03, _m13, _m23);
            rotation = Identity;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    rotation[i, j] = this[i, j];

            if (!RhinoMath.IsValidDouble(tolerance) || tolerance < 0) tolerance = 0;
            if (Math.Abs(_m30) > tolerance || Math.Abs(_m31) > tolerance || Math.Abs(_m32) > tolerance || Math.Abs(_m33 - 1) > tolerance)
                return TransformRigidType.NotRigid;
            // Columns must be orthonormal.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 3; k++) s += this[k, i] * this[k, j];
                    if (Math.Abs(s - (i == j ? 1 : 0)) > tolerance) return TransformRigidType.NotRigid;
                }
            }
            double det = _m00 * (_m11 * _m22 - _m12 * _m21) - _m01 * (_m10 * _m22 - _m12 * _m20) + _m02 * (_m10 * _m21 - _m11 * _m20);
            return det > 0 ? TransformRigidType.Rigid : TransformRigidType.RigidReversal;
        }

        internal Point3d Apply(Point3d p)
        {
            double x = p.X, y = p.Y, z = p.Z;
            double rx = _m00 * x + _m01 * y + _m02 * z + _m03;
            double ry = _m10 * x + _m11 * y + _m12 * z + _m13;
            double rz = _m20 * x + _m21 * y + _m22 * z + _m23;
            double w = _m30 * x + _m31 * y + _m32 * z + _m33;
            if (w != 1 && w != 0)
            {
                rx /= w; ry /= w; rz /= w;
            }
            return new Point3d(rx, ry, rz);
        }

        /// <summary>Applies the linear part only (no translation).</summary>
        internal Vector3d ApplyVector(Vector3d v)
        {
            double x = v.X, y = v.Y, z = v.Z;
            return new Vector3d(
                _m00 * x + _m01 * y + _m02 * z,
                _m10 * x + _m11 * y + _m12 * z,
                _m20 * x + _m21 * y + _m22 * z);
        }

        /// <summary>The plane carried by this transform (origin moved, axes mapped and made orthonormal again).</summary>
        internal Plane ApplyPlane(Plane p)
        {
            Point3d o = Apply(p.Origin);
            Vector3d x = ApplyVector(p.XAxis);
            Vector3d y = ApplyVector(p.YAxis);
            return new Plane(o, x, y);
        }
    }
}
