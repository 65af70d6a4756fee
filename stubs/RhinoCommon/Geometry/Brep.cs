// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Brep (a set of planar faces with holes).
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino.Geometry.BrepKernel;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// A boundary representation made of planar faces. Each face is an outer loop and hole loops in one
    /// plane; faces of a solid built with outward windings have outward normals. Edges are shared where
    /// two faces have collinear overlapping loop segments; naked edges are those used by one face only.
    /// </summary>
    public class Brep : GeometryBase
    {
        internal const double DefaultTolerance = 0.001;

        internal readonly List<BrepFace> faces = new List<BrepFace>();

        /// <summary>Distance tolerance the Brep was made with (edge matching).</summary>
        internal double tolerance = DefaultTolerance;

        internal Brep()
        {
        }

        internal static Brep FromFaces(IEnumerable<BrepFace> faces, double tolerance)
        {
            var b = new Brep { tolerance = Math.Max(tolerance, 1e-9) };
            b.faces.AddRange(faces);
            b.Reindex();
            return b;
        }

        internal void Reindex()
        {
            for (int i = 0; i < faces.Count; i++)
            {
                faces[i].owner = this;
                faces[i].index = i;
            }
        }

        private double Tol => Math.Max(tolerance, 1e-9);

        // ---------------------------------------------------------------- lists

        public BrepFaceList Faces => new BrepFaceList(this);

        /// <summary>Each distinct loop segment once (a segment shared by two faces is one edge).</summary>
        public BrepEdgeList Edges
        {
            get
            {
                double tol = Tol;
                var edges = new List<BrepEdge>();
                var seen = new List<(V3 a, V3 b)>();
                for (int i = 0; i < faces.Count; i++)
                {
                    foreach (var s in faces[i].Segments(i))
                    {
                        if (s.Length <= tol) continue;
                        bool dup = seen.Any(e => (V3.Dist(e.a, s.A) <= tol && V3.Dist(e.b, s.B) <= tol) ||
                                                  (V3.Dist(e.a, s.B) <= tol && V3.Dist(e.b, s.A) <= tol));
                        if (dup) continue;
                        seen.Add((s.A, s.B));
                        edges.Add(new BrepEdge(s.A.P, s.B.P));
                    }
                }
                return new BrepEdgeList(edges);
            }
        }

        public BrepSurfaceList Surfaces => new BrepSurfaceList(this);

        // ---------------------------------------------------------------- measures

        /// <summary>Total area of the faces (holes subtracted).</summary>
        public double GetArea() => faces.Sum(f => f.AreaCentroid(out _));

        // ---------------------------------------------------------------- naked edges

        internal struct NakedPiece
        {
            public int Face, Loop;
            public V3 A, B;
        }

        /// <summary>
        /// Parts of loop segments not covered by a collinear segment of another face, in loop order
        /// (direction as in the face loop).
        /// </summary>
        internal List<NakedPiece> NakedPieces(double tol)
        {
            var res = new List<NakedPiece>();
            var all = new List<Seg>();
            var boxes = new List<(V3 lo, V3 hi)>();
            for (int i = 0; i < faces.Count; i++)
            {
                all.AddRange(faces[i].Segments(i));
                boxes.Add(FaceBox(faces[i], tol));
            }
            for (int i = 0; i < faces.Count; i++)
            {
                var near = new List<Seg>();
                for (int j = 0; j < faces.Count; j++)
                {
                    if (j == i || !BoxesTouch(boxes[i], boxes[j])) continue;
                    near.AddRange(all.Where(s => s.Face == j));
                }
                foreach (var s in faces[i].Segments(i))
                {
                    double len = s.Length;
                    if (len <= 1e-12) continue;
                    var free = Poly.Uncovered(len, Poly.Covered(s, near, tol), tol);
                    V3 d = (s.B - s.A) * (1.0 / len);
                    foreach (var (lo, hi) in free)
                    {
                        res.Add(new NakedPiece
                        {
                            Face = i,
                            Loop = s.Loop,
                            A = lo <= 0 ? s.A : s.A + d * lo,
                            B = hi >= len ? s.B : s.A + d * hi
                        });
                    }
                }
            }
            return res;
        }

        private static (V3 lo, V3 hi) FaceBox(BrepFace f, double tol)
        {
            double x0 = double.MaxValue, y0 = double.MaxValue, z0 = double.MaxValue;
            double x1 = double.MinValue, y1 = double.MinValue, z1 = double.MinValue;
            foreach (var p in f.loops.SelectMany(l => l))
            {
                x0 = Math.Min(x0, p.X); y0 = Math.Min(y0, p.Y); z0 = Math.Min(z0, p.Z);
                x1 = Math.Max(x1, p.X); y1 = Math.Max(y1, p.Y); z1 = Math.Max(z1, p.Z);
            }
            return (new V3(x0 - tol, y0 - tol, z0 - tol), new V3(x1 + tol, y1 + tol, z1 + tol));
        }

        private static bool BoxesTouch((V3 lo, V3 hi) a, (V3 lo, V3 hi) b) =>
            a.lo.X <= b.hi.X && b.lo.X <= a.hi.X && a.lo.Y <= b.hi.Y && b.lo.Y <= a.hi.Y && a.lo.Z <= b.hi.Z && b.lo.Z <= a.hi.Z;

        /// <summary>
        /// Copies of the naked edges: those on outer loops (nakedOuter) and/or on hole loops (nakedInner).
        /// Consecutive naked edges of one loop come back as one polyline; a loop that is naked all round
        /// comes back closed.
        /// </summary>
        public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner)
        {
            double tol = Tol;
            var result = new List<Curve>();
            foreach (var group in NakedPieces(tol).GroupBy(p => (p.Face, p.Loop)))
            {
                bool isOuter = group.Key.Loop == 0;
                if ((isOuter && !nakedOuter) || (!isOuter && !nakedInner)) continue;
                var chains = new List<List<V3>>();
                foreach (var p in group)
                {
                    if (chains.Count > 0 && V3.Dist(chains[chains.Count - 1][chains[chains.Count - 1].Count - 1], p.A) <= tol)
                        chains[chains.Count - 1].Add(p.B);
                    else
                        chains.Add(new List<V3> { p.A, p.B });
                }
                if (chains.Count > 1)
                {
                    var last = chains[chains.Count - 1];
                    if (V3.Dist(last[last.Count - 1], chains[0][0]) <= tol)
                    {
                        last.AddRange(chains[0].Skip(1));
                        chains.RemoveAt(0);
                    }
                }
                foreach (var c in chains)
                {
                    if (c.Count > 3 && V3.Dist(c[0], c[c.Count - 1]) <= tol) c[c.Count - 1] = c[0];
                    result.Add(new PolylineCurve(c.Select(v => v.P).ToList()));
                }
            }
            return result.ToArray();
        }

        // ---------------------------------------------------------------- copies and transforms

        /// <summary>An independent deep copy.</summary>
        public Brep DuplicateBrep() => FromFaces(faces.Select(f => f.Copy()), tolerance);

        public override GeometryBase Duplicate() => DuplicateBrep();

        /// <summary>Transforms the Brep in place; its face objects stay the same and move with it.</summary>
        public override bool Transform(Transform xform)
        {
            foreach (var f in faces) f.Transform(xform);
            return true;
        }

        internal override IEnumerable<Point3d> GetAllPoints() => faces.SelectMany(f => f.loops.SelectMany(l => l)).Select(p => p.P).ToList();

        // ---------------------------------------------------------------- closest point

        /// <summary>
        /// Closest point on the faces. normal is the face normal there; s, t the face parameters. With
        /// maximumDistance &gt; 0 a point farther away is not found (false, zero normal).
        /// </summary>
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            closestPoint = testPoint;
            ci = new ComponentIndex();
            s = t = 0;
            normal = Vector3d.Zero;
            V3 p = V3.Of(testPoint);
            BrepFace best = null;
            V3 bestPt = p;
            double bestD = double.MaxValue;
            foreach (var f in faces)
            {
                V3 q = f.ClosestPoint(p);
                double d = V3.Dist(p, q);
                if (d < bestD - 1e-12) { bestD = d; best = f; bestPt = q; }
            }
            if (best == null) return false;
            if (maximumDistance > 0 && bestD > maximumDistance) return false;
            closestPoint = bestPt.P;
            best.WorldToUV(bestPt, out s, out t);
            normal = best.frame.N.V;
            return true;
        }

        // ---------------------------------------------------------------- joining

        /// <summary>True when the faces have collinear loop segments overlapping by more than tol.</summary>
        internal static bool ShareEdge(BrepFace f, BrepFace g, double tol, out bool sameDirection)
        {
            sameDirection = false;
            var gs = g.Segments(1).ToList();
            foreach (var s in f.Segments(0))
            {
                double len = s.Length;
                if (len <= tol) continue;
                foreach (var t in gs)
                {
                    var cov = Poly.Covered(s, new[] { t }, tol);
                    if (cov.Count > 0)
                    {
                        sameDirection = V3.Dot(s.B - s.A, t.B - t.A) > 0;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>The indices 0 … n − 1 in connected groups, where linked(i, j) (i &lt; j) joins i and j.</summary>
        private static List<List<int>> Groups(int n, Func<int, int, bool> linked)
        {
            var parent = Enumerable.Range(0, n).ToArray();
            int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                    if (Find(i) != Find(j) && linked(i, j))
                        parent[Find(i)] = Find(j);
            return Enumerable.Range(0, n).GroupBy(Find).Select(g => g.ToList()).ToList();
        }

        private static List<List<int>> Components(IList<BrepFace> fs, double tol)
        {
            var boxes = fs.Select(f => FaceBox(f, tol)).ToList();
            return Groups(fs.Count, (i, j) => BoxesTouch(boxes[i], boxes[j]) && ShareEdge(fs[i], fs[j], tol, out _));
        }

        /// <summary>
        /// Makes neighbouring faces run their shared edges in opposite directions; a closed result is then
        /// turned so its normals point outward (positive volume).
        /// </summary>
        internal void OrientConsistently(double tol)
        {
            int n = faces.Count;
            if (n == 0) return;
            var boxes = faces.Select(f => FaceBox(f, tol)).ToList();
            var adj = new List<(int j, bool same)>[n];
            for (int i = 0; i < n; i++) adj[i] = new List<(int, bool)>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                    if (BoxesTouch(boxes[i], boxes[j]) && ShareEdge(faces[i], faces[j], tol, out bool same))
                    {
                        adj[i].Add((j, same));
                        adj[j].Add((i, same));
                    }
            var flip = new bool?[n];
            for (int r = 0; r < n; r++)
            {
                if (flip[r].HasValue) continue;
                flip[r] = false;
                var queue = new Queue<int>();
                queue.Enqueue(r);
                while (queue.Count > 0)
                {
                    int i = queue.Dequeue();
                    foreach (var (j, same) in adj[i])
                    {
                        if (flip[j].HasValue) continue;
                        flip[j] = flip[i].Value ^ same;
                        queue.Enqueue(j);
                    }
                }
            }
            for (int i = 0; i < n; i++) if (flip[i] == true) faces[i].Flip();
            if (NakedPieces(tol).Count == 0 && SignedVolume() < 0)
                foreach (var f in faces) f.Flip();
        }

        internal double SignedVolume()
        {
            double v = 0;
            foreach (var f in faces)
            {
                double a = f.AreaCentroid(out V3 c);
                v += a * V3.Dot(f.frame.N, c);
            }
            return v / 3.0;
        }

        /// <summary>
        /// Joins Breps whose faces share edges (within tolerance) into one Brep each; pieces that touch
        /// nothing stay separate. The inputs are not changed.
        /// </summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            if (brepsToJoin == null) return new Brep[0];
            double tol = Math.Max(tolerance, 1e-9);
            var list = brepsToJoin.Where(b => b != null && b.faces.Count > 0).ToList();
            var boxes = list.Select(b => b.faces.Select(f => FaceBox(f, tol)).ToList()).ToList();
            bool Shared(int i, int j)
            {
                for (int a = 0; a < list[i].faces.Count; a++)
                    for (int b = 0; b < list[j].faces.Count; b++)
                        if (BoxesTouch(boxes[i][a], boxes[j][b]) && ShareEdge(list[i].faces[a], list[j].faces[b], tol, out _)) return true;
                return false;
            }
            var result = new List<Brep>();
            foreach (var group in Groups(list.Count, Shared))
            {
                var members = group.Select(k => list[k]).ToList();
                var joined = FromFaces(members.SelectMany(b => b.faces.Select(f => f.Copy())), Math.Max(tol, members.Max(b => b.tolerance)));
                if (members.Count > 1) joined.OrientConsistently(joined.Tol);
                result.Add(joined);
            }
            return result.ToArray();
        }

        // ---------------------------------------------------------------- planar faces from curves

        /// <summary>Loop points of a closed planar curve (no repeated closing point), or null.</summary>
        internal static List<V3> ClosedLoop(Curve c, double tol)
        {
            if (c == null) return null;
            var raw = c.Vertices.Select(V3.Of).ToList();
            if (raw.Count < 3) return null;
            if (V3.Dist(raw[0], raw[raw.Count - 1]) > Math.Max(tol, 1e-9)) return null;
            var pts = Poly.Clean(raw, 1e-9);
            if (pts.Count < 3) return null;
            return pts;
        }

        /// <summary>True when all points lie within tol of the loop's own plane (and the loop encloses an area).</summary>
        internal static bool IsPlanarLoop(List<V3> loop, double tol)
        {
            V3 n = Poly.Newell(loop);
            if (n.Length <= 1e-12) return false;
            var fr = Frame.FromLoop(loop);
            // Measure from the loop's average point so no single vertex sets the plane.
            V3 m = new V3();
            foreach (var p in loop) m = m + p;
            m = m * (1.0 / loop.Count);
            return loop.All(p => Math.Abs(V3.Dot(p - m, fr.N)) <= tol);
        }

        /// <summary>Groups coplanar loops and nests them into (outer, holes) faces.</summary>
        internal static List<BrepFace> FacesFromLoops(List<List<V3>> loops, double tol)
        {
            var groups = new List<(Frame frame, List<List<V3>> loops)>();
            foreach (var l in loops)
            {
                var fr = Frame.FromLoop(l);
                int gi = groups.FindIndex(g => Math.Abs(V3.Dot(g.frame.N, fr.N)) > 1 - 1e-6 &&
                                               l.All(p => Math.Abs(g.frame.Height(p)) <= tol));
                if (gi < 0) groups.Add((fr, new List<List<V3>> { l }));
                else groups[gi].loops.Add(l);
            }
            var faces = new List<BrepFace>();
            foreach (var g in groups)
            {
                foreach (var (outer, holes) in Poly.Nest(g.loops, g.frame, tol))
                    faces.Add(new BrepFace(outer, holes));
            }
            return faces;
        }

        /// <summary>
        /// Planar faces bounded by closed planar curves; a curve inside another in the same plane becomes a
        /// hole of it. One Brep per outer face; the face normal follows its outer curve's winding. Null when
        /// no face can be made.
        /// </summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            if (inputLoops == null) return null;
            double tol = Math.Max(tolerance, 1e-9);
            var loops = new List<List<V3>>();
            foreach (var c in inputLoops)
            {
                var l = ClosedLoop(c, tol);
                if (l != null && IsPlanarLoop(l, tol)) loops.Add(l);
            }
            if (loops.Count == 0) return null;
            var faces = FacesFromLoops(loops, tol);
            if (faces.Count == 0) return null;
            return faces.Select(f => FromFaces(new[] { f }, tol)).ToArray();
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance)
        {
            if (inputLoop == null) return null;
            return CreatePlanarBreps(new[] { inputLoop }, tolerance);
        }

        // ---------------------------------------------------------------- merging coplanar faces

        /// <summary>Merges neighbouring faces that lie in one plane with the same orientation, in place.</summary>
        public bool MergeCoplanarFaces(double tolerance)
        {
            double tol = Math.Max(tolerance, 1e-9);
            bool any = false;
            bool found = true;
            while (found)
            {
                found = false;
                for (int i = 0; i < faces.Count && !found; i++)
                {
                    for (int j = i + 1; j < faces.Count && !found; j++)
                    {
                        BrepFace f = faces[i], g = faces[j];
                        if (V3.Dot(f.frame.N, g.frame.N) < 1 - 1e-6) continue;
                        if (g.loops.Any(l => l.Any(p => Math.Abs(f.frame.Height(p)) > tol))) continue;
                        if (!ShareEdge(f, g, tol, out _)) continue;
                        var merged = UnionInPlane(f, g, tol);
                        if (merged == null || merged.Count != 1) continue;
                        faces[i] = merged[0];
                        faces.RemoveAt(j);
                        found = any = true;
                    }
                }
            }
            Reindex();
            return any;
        }

        private static List<BrepFace> UnionInPlane(BrepFace f, BrepFace g, double tol)
        {
            var fr = f.frame;
            var subject = new PathsD();
            foreach (var l in f.loops.Concat(g.loops)) subject.Add(Poly.ToPath(fr.Local(l)));
            var clipper = new ClipperD(Poly.ClipPrecision);
            clipper.AddSubject(subject);
            var tree = new PolyTreeD();
            if (!clipper.Execute(ClipType.Union, FillRule.NonZero, tree)) return null;
            return RegionsToFaces(Poly.Regions(tree), fr, tol);
        }

        private static List<BrepFace> RegionsToFaces(List<(List<P2> outer, List<List<P2>> holes)> regions, Frame fr, double tol)
        {
            var res = new List<BrepFace>();
            foreach (var (outer2, holes2) in regions)
            {
                if (Math.Abs(Poly.SignedArea(outer2)) <= tol * tol) continue;
                var o = outer2.ToList();
                if (Poly.SignedArea(o) < 0) o.Reverse();
                var outer = Poly.RemoveCollinear(Poly.Clean(o.Select(fr.World), 1e-7), 1e-7);
                var holes = holes2.Where(h => Math.Abs(Poly.SignedArea(h)) > tol * tol)
                                  .Select(h => Poly.RemoveCollinear(Poly.Clean(h.Select(fr.World), 1e-7), 1e-7))
                                  .Where(h => h.Count >= 3).ToList();
                if (outer.Count < 3) continue;
                var face = new BrepFace(outer, holes);
                // Keep the frame's normal (the region was made in it).
                if (V3.Dot(face.frame.N, fr.N) < 0) face.Flip();
                res.Add(face);
            }
            return res;
        }

        // ---------------------------------------------------------------- splitting and capping

        /// <summary>
        /// Splits this Brep by the plane of the planar cutter, where the cutter covers the whole section.
        /// Returns the connected pieces on both sides (open Breps), or an empty array when the cutter does
        /// not cut through.
        /// </summary>
        public Brep[] Split(Brep cutter, double intersectionTolerance)
        {
            double tol = Math.Max(intersectionTolerance, 1e-9);
            if (cutter == null || cutter.faces.Count == 0 || faces.Count == 0) return new Brep[0];
            Frame cut = cutter.faces[0].frame;
            var cutFaces = cutter.faces.Where(cf => Math.Abs(V3.Dot(cf.frame.N, cut.N)) > 1 - 1e-6 &&
                                                    cf.loops.All(l => l.All(p => Math.Abs(cut.Height(p)) <= tol))).ToList();
            double hMin = double.MaxValue, hMax = double.MinValue;
            foreach (var p in faces.SelectMany(f => f.loops.SelectMany(l => l)))
            {
                double h = cut.Height(p);
                hMin = Math.Min(hMin, h);
                hMax = Math.Max(hMax, h);
            }
            if (hMax <= tol || hMin >= -tol) return new Brep[0];

            // The cutter must cover the section, or the cut would stop inside the Brep.
            foreach (var (a, b) in Section(cut, tol))
            {
                foreach (var q in new[] { a, b, V3.Lerp(a, b, 0.5) })
                    if (!cutFaces.Any(cf => cf.Contains(q, tol))) return new Brep[0];
            }

            var pos = new List<BrepFace>();
            var neg = new List<BrepFace>();
            foreach (var f in faces)
            {
                var hs = f.loops.SelectMany(l => l).Select(p => cut.Height(p)).ToList();
                bool above = hs.All(h => h >= -tol), below = hs.All(h => h <= tol);
                if (above && below)
                {
                    // A face lying in the cut plane belongs to the side its material is on.
                    (V3.Dot(f.frame.N, cut.N) > 0 ? neg : pos).Add(f.Copy());
                }
                else if (above) pos.Add(f.Copy());
                else if (below) neg.Add(f.Copy());
                else
                {
                    pos.AddRange(ClipFaceBySide(f, cut, +1, tol));
                    neg.AddRange(ClipFaceBySide(f, cut, -1, tol));
                }
            }
            if (pos.Count == 0 || neg.Count == 0) return new Brep[0];
            var pieces = new List<Brep>();
            foreach (var side in new[] { pos, neg })
                foreach (var comp in Components(side, tol))
                    pieces.Add(FromFaces(comp.Select(k => side[k]), Math.Max(tol, tolerance)));
            return pieces.ToArray();
        }

        /// <summary>The part of a face on one side (+1 / -1) of a plane.</summary>
        private static List<BrepFace> ClipFaceBySide(BrepFace f, Frame cut, int side, double tol)
        {
            Frame fr = f.frame;
            if (!CutLine(fr, cut, out P2 p0, out P2 along)) return new List<BrepFace>();
            // Away from the line towards the given side of the cut: along turned a quarter turn clockwise, times side.
            P2 across = new P2(along.Y * side, -along.X * side);
            double r = 1;
            foreach (var p in f.loops.SelectMany(l => l)) r = Math.Max(r, (fr.Local(p) - p0).Length);
            r = 2 * r + 1;
            var quad = new List<P2> { p0 - along * r, p0 + along * r, p0 + along * r + across * (2 * r), p0 - along * r + across * (2 * r) };
            var clipper = new ClipperD(Poly.ClipPrecision);
            var subject = new PathsD();
            foreach (var l in f.loops) subject.Add(Poly.ToPath(fr.Local(l)));
            clipper.AddSubject(subject);
            clipper.AddClip(Poly.ToPath(quad));
            var tree = new PolyTreeD();
            if (!clipper.Execute(ClipType.Intersection, FillRule.EvenOdd, tree)) return new List<BrepFace>();
            return RegionsToFaces(Poly.Regions(tree), fr, tol);
        }

        /// <summary>
        /// Where the plane meets the plane of frame fr, in fr's coordinates: the line through p0 along the unit
        /// vector dir. False when the two planes are (nearly) parallel.
        /// </summary>
        private static bool CutLine(Frame fr, Frame plane, out P2 p0, out P2 dir)
        {
            p0 = dir = new P2();
            double h0 = plane.Height(fr.O), a = V3.Dot(fr.X, plane.N), b = V3.Dot(fr.Y, plane.N);
            double g2 = a * a + b * b;
            if (g2 < 1e-24) return false;
            double gl = Math.Sqrt(g2);
            p0 = new P2(-h0 * a / g2, -h0 * b / g2);
            dir = new P2(-b / gl, a / gl);
            return true;
        }

        /// <summary>
        /// Closes the open planar boundary loops of this Brep with planar faces. Returns a new Brep, or null
        /// when there is nothing that can be capped.
        /// </summary>
        public Brep CapPlanarHoles(double tolerance)
        {
            double tol = Math.Max(tolerance, 1e-9);
            var naked = NakedPieces(Math.Max(tol, Tol));
            if (naked.Count == 0) return null;
            var chains = Poly.Chain(naked.Select(p => (p.A, p.B)).ToList(), tol);
            var loops = new List<List<V3>>();
            foreach (var (pts, closed) in chains)
            {
                if (!closed) continue;
                var loop = Poly.RemoveCollinear(Poly.Clean(pts, 1e-9), Math.Min(tol, 1e-6));
                // A cap runs its boundary the other way round from the faces it closes.
                loop.Reverse();
                if (loop.Count >= 3 && IsPlanarLoop(loop, tol)) loops.Add(loop);
            }
            if (loops.Count == 0) return null;
            var caps = FacesFromLoops(loops, tol);
            if (caps.Count == 0) return null;
            return FromFaces(faces.Select(f => f.Copy()).Concat(caps), Math.Max(tol, tolerance));
        }

        // ---------------------------------------------------------------- sections (used by Intersection)

        /// <summary>
        /// Intervals of the line p0 + s·dir (face-frame coordinates, dir a unit vector) that lie inside the
        /// face region.
        /// </summary>
        internal static List<(double lo, double hi)> ClipLine(BrepFace f, P2 p0, P2 dir)
        {
            var ts = new List<double>();
            foreach (var loop in f.loops)
            {
                var l = f.frame.Local(loop);
                for (int i = 0; i < l.Count; i++)
                {
                    P2 p = l[i], q = l[(i + 1) % l.Count];
                    double sp = P2.Cross(dir, p - p0), sq = P2.Cross(dir, q - p0);
                    if ((sp > 0) == (sq > 0)) continue;
                    P2 r = p + (q - p) * (sp / (sp - sq));
                    ts.Add(P2.Dot(r - p0, dir));
                }
            }
            ts.Sort();
            var res = new List<(double, double)>();
            for (int i = 0; i + 1 < ts.Count; i += 2) res.Add((ts[i], ts[i + 1]));
            return res;
        }

        /// <summary>Section segments of the non-coplanar faces by a plane.</summary>
        internal List<(V3 a, V3 b)> Section(Frame plane, double tol)
        {
            var segs = new List<(V3, V3)>();
            foreach (var f in faces)
            {
                Frame fr = f.frame;
                V3 dir3 = V3.Cross(fr.N, plane.N);
                if (dir3.Length < 1e-9) continue; // parallel or coplanar
                if (!CutLine(fr, plane, out P2 p0, out P2 dir)) continue;
                foreach (var (lo, hi) in ClipLine(f, p0, dir))
                {
                    if (hi - lo <= tol) continue;
                    segs.Add((fr.World(p0 + dir * lo), fr.World(p0 + dir * hi)));
                }
            }
            return segs;
        }
    }
}
