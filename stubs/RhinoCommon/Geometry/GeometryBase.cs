// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: GeometryBase.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>Base of every geometry object: copy, transform in place, bounding boxes.</summary>
    public abstract class GeometryBase
    {
        /// <summary>Deep copy.</summary>
        public abstract GeometryBase Duplicate();

        /// <summary>Transforms this object in place.</summary>
        public abstract bool Transform(Transform xform);

        /// <summary>Moves this object in place.</summary>
        public bool Translate(Vector3d translationVector)
        {
            return Transform(Rhino.Geometry.Transform.Translation(translationVector));
        }

        /// <summary>Every point that defines the geometry (for bounding boxes).</summary>
        internal abstract IEnumerable<Point3d> GetAllPoints();

        /// <summary>World axis-aligned box of the geometry.</summary>
        public BoundingBox GetBoundingBox(bool accurate)
        {
            return new BoundingBox(GetAllPoints());
        }

        /// <summary>
        /// Box aligned to <paramref name="plane"/>: <paramref name="worldBox"/> is that box in world
        /// space; the answer is the bounding box in plane coordinates.
        /// </summary>
        public BoundingBox GetBoundingBox(Plane plane, out Box worldBox)
        {
            var local = BoundingBox.Empty;
            foreach (var p in GetAllPoints())
            {
                if (!p.IsValid) continue;
                local.Union(plane.ToLocal(p));
            }
            if (!local.IsValid || !plane.IsValid)
            {
                worldBox = new Box();
                return local;
            }
            worldBox = new Box(plane,
                new Interval(local.Min.X, local.Max.X),
                new Interval(local.Min.Y, local.Max.Y),
                new Interval(local.Min.Z, local.Max.Z));
            return local;
        }
    }
}
