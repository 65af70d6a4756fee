/*
 * Holds a part as the four corners of its axis-aligned bounds, plus rounded width and height that
 * drive sorting and fit tests. A part can be built from a curve, a bounding box or a corner list.
 * Rotate90 turns the corners and builds a new part that keeps id and subId.
 */
using ValneRen.Components.Nesting;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ValneRen.RectPack
{
    public class RectPart
    {
        public int id { get; set; }
        public int subId { get; set; }

        public List<Point3d> points { get; set; } = new List<Point3d>();

        public double width { get; set; }
        public double height { get; set; }
        public double rotation { get; set; }

        public RectPart(int _id, Curve curve, int _subId = 0)
        {
            id = _id;
            subId = _subId;

            // These are world-aligned bounds. If the box is invalid, points stay empty and width
            // and height stay zero, so the part has zero area.
            BoundingBox bbox = curve.GetBoundingBox(true);

            // Only check for null box.
            if (bbox.IsValid)
            {
                points = new List<Point3d>
                {
                    bbox.Min,
                    new Point3d(bbox.Max.X, bbox.Min.Y, bbox.Min.Z),
                    new Point3d(bbox.Max.X, bbox.Max.Y, bbox.Min.Z),
                    new Point3d(bbox.Min.X, bbox.Max.Y, bbox.Min.Z)
                };

                // Rounding to six decimals stops tiny floating noise from failing the <= fit
                // checks; for example, 10.0000000001 becomes 10.
                width = Math.Round(bbox.Max.X - bbox.Min.X, 6);
                height = Math.Round(bbox.Max.Y - bbox.Min.Y, 6);
            }

            rotation = 0;
        }
        public RectPart(int _id, BoundingBox bbox, int _subId)
        {
            id = _id;
            subId = _subId;

            points = new List<Point3d>
                {
                    bbox.Min,
                    new Point3d(bbox.Max.X, bbox.Min.Y, bbox.Min.Z),
                    new Point3d(bbox.Max.X, bbox.Max.Y, bbox.Min.Z),
                    new Point3d(bbox.Min.X, bbox.Max.Y, bbox.Min.Z)
                };

            width = Math.Round(bbox.Max.X - bbox.Min.X, 6);
            height = Math.Round(bbox.Max.Y - bbox.Min.Y, 6);

            rotation = 0;
        }

        public RectPart(int _id, List<Point3d> _points, int _subId, double _rotation)
        {
            id = _id;
            subId = _subId;
            points = _points;

            // Width and height are measured from the given corners, so after a quarter turn they
            // come out swapped.
            BoundingBox bbox = new BoundingBox(_points);
            width = Math.Round(bbox.Max.X - bbox.Min.X, 6);
            height = Math.Round(bbox.Max.Y - bbox.Min.Y, 6);
            rotation = _rotation;
        }

        public double Area()
        {
            return width * height;
        }

        public RectPart Rotate90()
        {
            // The corners turn by pi/2 radians. The new part always records rotation 90, even if
            // this one was already turned.
            List<Point3d> rotatedPoints = NestingUtility.RotatePoints(points, Math.PI / 2d);
            return new RectPart(id, rotatedPoints, subId, 90);
        }


        public BoundingBox GetBounds()
        {
            // The bounds are rebuilt from the current corners on each call. RectBin subtracts Min
            // from the chosen skyline point to get the placement offset.
            return new BoundingBox(points);
        }
    }
}
