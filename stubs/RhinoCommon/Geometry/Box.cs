// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Box (a box aligned to a plane).
using System;
using System.Collections.Generic;
using Rhino.Geometry.BrepKernel;

namespace Rhino.Geometry
{
    /// <summary>A box spanning intervals along the axes of a plane (value type; default = empty box).</summary>
    public struct Box
    {
        private Plane plane;
        private Interval x, y, z;

        /// <summary>Box over plane coordinates: x, y, z are the extents along the plane's X, Y and Z axes.</summary>
        internal Box(Plane plane, Interval x, Interval y, Interval z)
        {
            this.plane = plane;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Interval X => x;

        public Interval Y => y;

        private V3 Corner(double u, double v, double w) =>
            V3.Of(plane.Origin) + V3.Of(plane.XAxis) * u + V3.Of(plane.YAxis) * v + V3.Of(plane.ZAxis) * w;

        /// <summary>World-space centre of the box.</summary>
        public Point3d Center => Corner(x.Mid, y.Mid, z.Mid).P;

        /// <summary>Surface area 2(xy + yz + zx).</summary>
        public double Area
        {
            get
            {
                double a = x.Length, b = y.Length, c = z.Length;
                return 2 * (a * b + b * c + c * a);
            }
        }

        /// <summary>A closed six-face Brep of the box with outward normals; null for an empty or flat box.</summary>
        public Brep ToBrep()
        {
            if (V3.Of(plane.XAxis).Length == 0 || V3.Of(plane.YAxis).Length == 0 || V3.Of(plane.ZAxis).Length == 0) return null;
            if (x.Length <= 0 || y.Length <= 0 || z.Length <= 0) return null;
            double[] xs = { x.Min, x.Max };
            double[] ys = { y.Min, y.Max };
            double[] zs = { z.Min, z.Max };
            Box self = this;
            V3 C(int i, int j, int k) => self.Corner(xs[i], ys[j], zs[k]);
            V3 center = Corner(x.Mid, y.Mid, z.Mid);
            var quads = new List<List<V3>>
            {
                new List<V3> { C(0,0,0), C(1,0,0), C(1,1,0), C(0,1,0) },
                new List<V3> { C(0,0,1), C(1,0,1), C(1,1,1), C(0,1,1) },
                new List<V3> { C(0,0,0), C(1,0,0), C(1,0,1), C(0,0,1) },
                new List<V3> { C(0,1,0), C(1,1,0), C(1,1,1), C(0,1,1) },
                new List<V3> { C(0,0,0), C(0,1,0), C(0,1,1), C(0,0,1) },
                new List<V3> { C(1,0,0), C(1,1,0), C(1,1,1), C(1,0,1) },
            };
            var faces = new List<BrepFace>();
            foreach (var q in quads)
            {
                // Wind each side so its normal points away from the centre.
                V3 m = (q[0] + q[1] + q[2] + q[3]) * 0.25;
                if (V3.Dot(Poly.Newell(q), m - center) < 0) q.Reverse();
                faces.Add(new BrepFace(q, new List<V3>[0]));
            }
            double size = Math.Max(x.Length, Math.Max(y.Length, z.Length));
            return Brep.FromFaces(faces, Math.Max(Brep.DefaultTolerance, size * 1e-9));
        }
    }
}
