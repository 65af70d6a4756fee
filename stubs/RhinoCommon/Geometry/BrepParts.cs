// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Surface, BrepFace, BrepLoop, BrepEdge.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.BrepKernel;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>A surface; in this stand-in every surface is a planar Brep face.</summary>
    public abstract class Surface : GeometryBase
    {
        /// <summary>Surface normal at (u, v).</summary>
        public abstract Vector3d NormalAt(double u, double v);

        /// <summary>Surface point at (u, v).</summary>
        public abstract Point3d PointAt(double u, double v);

        /// <summary>Tangent frame at (u, v): X along u, Y along v, Z the normal.</summary>
        public abstract bool FrameAt(double u, double v, out Plane frame);

        public abstract bool IsPlanar();

        public abstract bool TryGetPlane(out Plane plane);

        /// <summary>Reparametrises direction 0 (u) or 1 (v) to the interval.</summary>
        public abstract bool SetDomain(int direction, Interval domain);
    }

    /// <summary>
    /// A planar face of a Brep: an outer loop and hole loops in one plane. The face is a live view of its
    /// Brep: transforming the Brep moves this very object. Loops are stored without a repeated closing
    /// point; the outer loop winds counter-clockwise about the face normal, holes clockwise.
    /// </summary>
    /// <remarks>
    /// Normal convention, as in Rhino: NormalAt/FrameAt/TryGetPlane give the surface normal, and
    /// OrientationIsReversed tells whether the face's own normal is the opposite of it. A stand-in face's
    /// surface is built from its outer loop, so the two agree (false): the normal is the loop's winding
    /// normal, outward on a solid built with outward windings.
    /// </remarks>
    public class BrepFace : Surface
    {
        internal Brep owner;
        internal int index;
        internal List<List<V3>> loops;
        internal Frame frame;
        internal Interval? domainU, domainV;
        private BrepLoopList loopList;

        internal BrepFace(List<V3> outer, IEnumerable<List<V3>> holes)
        {
            loops = new List<List<V3>> { new List<V3>(outer) };
            frame = Frame.FromLoop(outer);
            foreach (var h in holes)
            {
                if (h == null || h.Count < 3) continue;
                var hole = new List<V3>(h);
                if (V3.Dot(Poly.Newell(hole), frame.N) > 0) hole.Reverse();
                loops.Add(hole);
            }
        }

        internal BrepFace Copy()
        {
            var f = (BrepFace)MemberwiseClone();
            f.loops = loops.Select(l => new List<V3>(l)).ToList();
            f.owner = null;
            f.loopList = null;
            return f;
        }

        internal List<V3> Outer => loops[0];

        internal IEnumerable<List<V3>> Holes => loops.Skip(1);

        /// <summary>Index of this face in its Brep's face list.</summary>
        public int FaceIndex => index;

        /// <summary>The Brep this face belongs to.</summary>
        public Brep Brep => owner;

        /// <summary>See the class remarks: false, the face normal is NormalAt.</summary>
        public bool OrientationIsReversed => false;

        public BrepLoop OuterLoop => Loops[0];

        /// <summary>Outer loop first, then the holes.</summary>
        public BrepLoopList Loops => loopList ??= new BrepLoopList(this);

        // ---- parametrisation: the face's bounding rectangle in its plane ----

        internal void Extents(out double x0, out double x1, out double y0, out double y1)
        {
            x0 = y0 = double.MaxValue; x1 = y1 = double.MinValue;
            foreach (var p in Outer)
            {
                P2 l = frame.Local(p);
                x0 = Math.Min(x0, l.X); x1 = Math.Max(x1, l.X);
                y0 = Math.Min(y0, l.Y); y1 = Math.Max(y1, l.Y);
            }
            if (x0 > x1) { x0 = x1 = y0 = y1 = 0; }
        }

        internal Interval Domain(int direction)
        {
            Extents(out double x0, out double x1, out double y0, out double y1);
            if (direction == 0) return domainU ?? new Interval(x0, x1);
            return domainV ?? new Interval(y0, y1);
        }

        private static double Map(double t, Interval dom, double lo, double hi)
        {
            double len = dom.T1 - dom.T0;
            if (Math.Abs(len) < 1e-300) return lo;
            return lo + (t - dom.T0) / len * (hi - lo);
        }

        internal V3 LocalToWorldUV(double u, double v)
        {
            Extents(out double x0, out double x1, out double y0, out double y1);
            double x = Map(u, Domain(0), x0, x1);
            double y = Map(v, Domain(1), y0, y1);
            return frame.World(x, y);
        }

        internal void WorldToUV(V3 p, out double u, out double v)
        {
            Extents(out double x0, out double x1, out double y0, out double y1);
            P2 l = frame.Local(p);
            Interval du = Domain(0), dv = Domain(1);
            u = Math.Abs(x1 - x0) < 1e-300 ? du.T0 : du.T0 + (l.X - x0) / (x1 - x0) * (du.T1 - du.T0);
            v = Math.Abs(y1 - y0) < 1e-300 ? dv.T0 : dv.T0 + (l.Y - y0) / (y1 - y0) * (dv.T1 - dv.T0);
        }

        public override Vector3d NormalAt(double u, double v) => frame.N.V;

        public override Point3d PointAt(double u, double v) => LocalToWorldUV(u, v).P;

        public override bool FrameAt(double u, double v, out Plane frame)
        {
            frame = new Plane(LocalToWorldUV(u, v).P, this.frame.X.V, this.frame.Y.V);
            return frame.ZAxis.Length > 0;
        }

        /// <summary>True when every loop vertex lies in the face plane (within a small relative tolerance).</summary>
        public override bool IsPlanar()
        {
            Extents(out double x0, out double x1, out double y0, out double y1);
            double size = Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0));
            double tol = 1e-6 + 1e-9 * size;
            if (frame.N.Length == 0) return false;
            return loops.All(l => l.All(p => Math.Abs(frame.Height(p)) <= Math.Max(tol, 1e-4)));
        }

        public override bool TryGetPlane(out Plane plane)
        {
            plane = frame.ToPlane();
            return IsPlanar();
        }

        public override bool SetDomain(int direction, Interval domain)
        {
            if (!(domain.T1 > domain.T0) || (direction != 0 && direction != 1)) return false;
            if (direction == 0) domainU = domain; else domainV = domain;
            return true;
        }

        // ---- geometry base ----

        internal override IEnumerable<Point3d> GetAllPoints() => loops.SelectMany(l => l).Select(p => p.P).ToList();

        /// <summary>A copy of this face (owned by a new single-face Brep).</summary>
        public override GeometryBase Duplicate()
        {
            var b = Brep.FromFaces(new[] { Copy() }, owner?.tolerance ?? Brep.DefaultTolerance);
            return b.faces[0];
        }

        /// <summary>Transforms this face in place (and so the Brep it belongs to).</summary>
        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < loops.Count; i++)
                for (int k = 0; k < loops[i].Count; k++)
                    loops[i][k] = V3.Of(xform.Apply(loops[i][k].P));
            V3 o = V3.Of(xform.Apply(frame.O.P));
            V3 x = V3.Of(xform.ApplyVector(frame.X.V));
            V3 n = Poly.Newell(Outer).Unit;
            if (n.Length == 0) n = V3.Of(xform.ApplyVector(frame.N.V)).Unit;
            x = (x - n * V3.Dot(x, n)).Unit;
            var f = x.Length == 0 ? Frame.FromNormal(o, n, Outer) : new Frame(o, x, V3.Cross(n, x).Unit, n);
            frame = f;
            return true;
        }

        /// <summary>Reverses the face: loops run the other way and the normal flips.</summary>
        internal void Flip()
        {
            foreach (var l in loops) l.Reverse();
            V3 n = -frame.N;
            frame = new Frame(frame.O, frame.X, V3.Cross(n, frame.X).Unit, n);
        }

        internal List<P2> Local(List<V3> loop) => frame.Local(loop);

        /// <summary>Area (holes subtracted) and area centroid.</summary>
        internal double AreaCentroid(out V3 centroid)
        {
            P2 c0 = Poly.Centroid(Local(Outer), out double a0);
            double area = Math.Abs(a0);
            double sx = c0.X * area, sy = c0.Y * area;
            foreach (var h in Holes)
            {
                P2 ch = Poly.Centroid(Local(h), out double ah);
                ah = Math.Abs(ah);
                area -= ah;
                sx -= ch.X * ah;
                sy -= ch.Y * ah;
            }
            centroid = Math.Abs(area) > 1e-300 ? frame.World(sx / area, sy / area) : frame.World(c0);
            return area;
        }

        /// <summary>Closest point of the face region to p.</summary>
        internal V3 ClosestPoint(V3 p)
        {
            P2 l = frame.Local(p);
            var outer = Local(Outer);
            var holes = Holes.Select(h => (IList<P2>)Local(h)).ToList();
            if (Poly.InRegion(l, outer, holes, 0)) return frame.World(l);
            V3 best = Outer[0];
            double bd = double.MaxValue;
            foreach (var loop in loops)
            {
                for (int i = 0; i < loop.Count; i++)
                {
                    V3 q = Poly.ClosestOnSegment(p, loop[i], loop[(i + 1) % loop.Count]);
                    double d = V3.Dist(p, q);
                    if (d < bd) { bd = d; best = q; }
                }
            }
            return best;
        }

        /// <summary>True when p (near the plane) lies in the face region, boundary within tol.</summary>
        internal bool Contains(V3 p, double tol)
        {
            if (Math.Abs(frame.Height(p)) > tol) return false;
            return Poly.InRegion(frame.Local(p), Local(Outer), Holes.Select(h => (IList<P2>)Local(h)), tol);
        }

        /// <summary>Directed segments of all loops.</summary>
        internal IEnumerable<Seg> Segments(int faceId)
        {
            for (int li = 0; li < loops.Count; li++)
            {
                var l = loops[li];
                for (int i = 0; i < l.Count; i++)
                    yield return new Seg(l[i], l[(i + 1) % l.Count], faceId, li);
            }
        }
    }

    /// <summary>A loop (outer boundary or hole) of a Brep face; a live view of the face's vertices.</summary>
    public class BrepLoop : GeometryBase
    {
        internal readonly BrepFace face;
        internal readonly int loopIndex;

        internal BrepLoop(BrepFace face, int loopIndex)
        {
            this.face = face;
            this.loopIndex = loopIndex;
        }

        internal List<V3> Points => face.loops[loopIndex];

        /// <summary>The loop as a closed polyline (first point repeated at the end).</summary>
        public Curve To3dCurve()
        {
            var pts = Points.Select(p => p.P).ToList();
            if (pts.Count > 0) pts.Add(pts[0]);
            return new PolylineCurve(pts);
        }

        internal override IEnumerable<Point3d> GetAllPoints() => Points.Select(p => p.P).ToList();

        /// <summary>A copy: the same loop of a copy of the face.</summary>
        public override GeometryBase Duplicate()
        {
            var f = (BrepFace)face.Duplicate();
            return f.Loops.ElementAt(loopIndex);
        }

        /// <summary>Moves this loop's vertices in place.</summary>
        public override bool Transform(Transform xform)
        {
            var l = Points;
            for (int k = 0; k < l.Count; k++) l[k] = V3.Of(xform.Apply(l[k].P));
            return true;
        }
    }

    /// <summary>An edge of a Brep: a straight segment between two vertices.</summary>
    public class BrepEdge : Curve
    {
        internal BrepEdge(Point3d from, Point3d to) : base(new[] { from, to })
        {
        }
    }
}
