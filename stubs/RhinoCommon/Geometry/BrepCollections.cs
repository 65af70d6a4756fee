// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: the Brep face, edge, surface and loop lists.
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Collections
{
    /// <summary>The faces of a Brep. Enumeration yields the Brep's own face objects, the same ones each time.</summary>
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        private readonly Brep brep;

        internal BrepFaceList(Brep brep) { this.brep = brep; }

        public int Count => brep.faces.Count;

        public BrepFace this[int index] => brep.faces[index];

        /// <summary>A new single-face Brep holding a copy of face <paramref name="faceIndex"/>; null for a bad index. This Brep is left as it is.</summary>
        public Brep ExtractFace(int faceIndex)
        {
            if (faceIndex < 0 || faceIndex >= brep.faces.Count) return null;
            return Brep.FromFaces(new[] { brep.faces[faceIndex].Copy() }, brep.tolerance);
        }

        public IEnumerator<BrepFace> GetEnumerator()
        {
            // A snapshot, so that a caller may change the Brep while enumerating.
            return new List<BrepFace>(brep.faces).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The distinct edges of a Brep (an edge shared by two faces is listed once).</summary>
    public class BrepEdgeList
    {
        private readonly List<BrepEdge> edges;

        internal BrepEdgeList(List<BrepEdge> edges) { this.edges = edges; }

        public int Count => edges.Count;

        public BrepEdge this[int index] => edges[index];
    }

    /// <summary>The surfaces of a Brep: surface i is face i.</summary>
    public class BrepSurfaceList
    {
        private readonly Brep brep;

        internal BrepSurfaceList(Brep brep) { this.brep = brep; }

        public Surface this[int index] => brep.faces[index];
    }

    /// <summary>The loops of a face, outer loop first (a face keeps the loops it was made with).</summary>
    public class BrepLoopList : IEnumerable<BrepLoop>
    {
        private readonly List<BrepLoop> loops = new List<BrepLoop>();

        internal BrepLoopList(BrepFace face)
        {
            for (int i = 0; i < face.loops.Count; i++) loops.Add(new BrepLoop(face, i));
        }

        internal BrepLoop this[int index] => loops[index];

        public IEnumerator<BrepLoop> GetEnumerator() => loops.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
