// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: Point, TextDot, TextEntity.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>A point object (geometry), not a Point3d value.</summary>
    public class Point : GeometryBase
    {
        private Point3d _location;

        internal Point(Point3d location)
        {
            _location = location;
        }

        public Point3d Location => _location;

        public override GeometryBase Duplicate() => new Point(_location);

        public override bool Transform(Transform xform)
        {
            _location = xform.Apply(_location);
            return true;
        }

        internal override IEnumerable<Point3d> GetAllPoints()
        {
            yield return _location;
        }
    }

    /// <summary>A text label at a point.</summary>
    public class TextDot : GeometryBase
    {
        private Point3d _location;

        public TextDot(string text, Point3d location)
        {
            Text = text;
            _location = location;
        }

        public string Text { get; }

        public Point3d Location => _location;

        public override GeometryBase Duplicate() => new TextDot(Text, _location);

        public override bool Transform(Transform xform)
        {
            _location = xform.Apply(_location);
            return true;
        }

        internal override IEnumerable<Point3d> GetAllPoints()
        {
            yield return _location;
        }
    }

    /// <summary>A text placed in a plane.</summary>
    public class TextEntity : GeometryBase
    {
        public TextEntity()
        {
            Plane = Plane.WorldXY;
            TextHeight = 1.0;
            RichText = string.Empty;
        }

        public string RichText { get; set; }

        public double TextHeight { get; set; }

        public Plane Plane { get; set; }

        public override GeometryBase Duplicate()
        {
            return new TextEntity { RichText = RichText, TextHeight = TextHeight, Plane = Plane };
        }

        /// <summary>Moves the plane; a scaling transform scales the text height.</summary>
        public override bool Transform(Transform xform)
        {
            Plane p = Plane;
            double scale = xform.ApplyVector(p.XAxis).Length;
            Plane moved = xform.ApplyPlane(p);
            if (!moved.IsValid) return false;
            Plane = moved;
            if (scale > 0 && RhinoMath.IsValidDouble(scale)) TextHeight *= scale;
            return true;
        }

        /// <summary>The plane origin and the corner one text height up and along the text.</summary>
        internal override IEnumerable<Point3d> GetAllPoints()
        {
            Plane p = Plane;
            yield return p.Origin;
            int n = RichText == null ? 0 : RichText.Length;
            yield return p.FromLocal(TextHeight * 0.6 * n, TextHeight, 0);
        }
    }
}
