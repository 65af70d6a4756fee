// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: AreaMassProperties (area and area centroid).
using System;
using System.Linq;
using Rhino.Geometry.BrepKernel;

namespace Rhino.Geometry
{
    /// <summary>Area and area centroid of faces, Breps and closed planar curves.</summary>
    public class AreaMassProperties
    {
        private AreaMassProperties(double area, Point3d centroid)
        {
            Area = area;
            Centroid = centroid;
        }

        /// <summary>Area centroid.</summary>
        public Point3d Centroid { get; }

        public double Area { get; }

        /// <summary>Total face area of the Brep and the area-weighted centroid of its faces; null without area.</summary>
        public static AreaMassProperties Compute(Brep brep)
        {
            if (brep == null || brep.faces.Count == 0) return null;
            double total = 0;
            V3 sum = new V3();
            foreach (var f in brep.faces)
            {
                double a = f.AreaCentroid(out V3 c);
                total += a;
                sum = sum + c * a;
            }
            if (total <= 1e-300) return null;
            return new AreaMassProperties(total, (sum * (1.0 / total)).P);
        }

        /// <summary>Area (holes subtracted) and centroid of a face; null for other surfaces or no area.</summary>
        public static AreaMassProperties Compute(Surface surface)
        {
            if (!(surface is BrepFace f)) return null;
            double a = f.AreaCentroid(out V3 c);
            if (a <= 1e-300) return null;
            return new AreaMassProperties(a, c.P);
        }

        /// <summary>Area and centroid of the region a closed planar curve bounds; null when open, non-planar or flat.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null) return null;
            var loop = Brep.ClosedLoop(closedPlanarCurve, 1e-6);
            if (loop == null) return null;
            double size = 0;
            foreach (var p in loop) size = Math.Max(size, V3.Dist(p, loop[0]));
            if (!Brep.IsPlanarLoop(loop, Math.Max(1e-4, size * 1e-7))) return null;
            var fr = Frame.FromLoop(loop);
            P2 c = Poly.Centroid(fr.Local(loop), out double a);
            if (Math.Abs(a) <= 1e-300) return null;
            return new AreaMassProperties(Math.Abs(a), fr.World(c).P);
        }
    }
}
