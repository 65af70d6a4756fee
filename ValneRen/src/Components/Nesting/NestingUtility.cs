/*
 * Helpers for a nesting layout on the XY plane. They build sheet rectangles and corner screw
 * points, pick the screws that fall inside a sheet, and offset and rotate outlines. They also
 * split pieces that are too large for a sheet into halves until each half fits. The Brep splitter
 * gets a piece's bottom outline from ConvertBrepToCurve and widens it with OffsetCurve by the
 * spacing before measuring it. The curve splitter uses CloseCurve to turn each open split segment
 * back into a closed outline.
 */
using VelleNor.CAM.Models;
using VelleNor.Engine;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ValneRen.Components.Nesting
{
    public static class NestingUtility
    {
        /// <summary>
        /// The corners run counterclockwise from startPoint, and the first corner is added again so
        /// the polyline is closed. Every Z is set to 0.
        /// </summary>
        public static Curve CreateRectangleCurve(Point3d startPoint, double width, double height)
        {
            Point3d[] points = new Point3d[4]; // 초기화
            points[0] = new Point3d(startPoint.X, startPoint.Y, 0);
            points[1] = new Point3d(startPoint.X + width, startPoint.Y, 0);
            points[2] = new Point3d(startPoint.X + width, startPoint.Y + height, 0);
            points[3] = new Point3d(startPoint.X, startPoint.Y + height, 0);
            var poly = new Polyline(points);
            poly.Add(points[0]);
            return poly.ToNurbsCurve();
        }

        /// <summary>
        /// Each screw is the matching rectangle corner moved inward by clearance on both axes, in
        /// the same corner order. For example, start (0,0), width 100, height 50 and clearance 10
        /// give (10,10), (90,10), (90,40), (10,40).
        /// </summary>
        public static List<Point3d> CreateScrewPoints(Point3d startPoint, double clearance, double width, double height)
        {
            return new List<Point3d>()
            {
                new Point3d(startPoint.X + clearance, startPoint.Y + clearance, 0),
                new Point3d(startPoint.X + width - clearance, startPoint.Y + clearance, 0),
                new Point3d(startPoint.X + width - clearance, startPoint.Y + height - clearance, 0),
                new Point3d(startPoint.X + clearance, startPoint.Y + height - clearance, 0),
            };
        }

        /// <summary>
        /// Strict comparisons leave out screws that lie exactly on a sheet edge. Only X is made
        /// relative to the sheet: start (3000,0) and screw (3010,10) give (10,10), while Y is kept
        /// as it is.
        /// </summary>
        public static List<Coord2d> GetScrewsInThisSheet(List<Point3d> screwPoints, Point3d startPoint, double width, double height)
        {
            var foundScrews = new List<Coord2d>();
            var offset = startPoint.X - Point3d.Origin.X;
            foreach (var screwPt in screwPoints)
            {
                if (screwPt.X > startPoint.X && screwPt.X < (startPoint.X + width) && screwPt.Y > startPoint.Y && screwPt.Y < (startPoint.Y + height))
                {
                    foundScrews.Add(new Coord2d(screwPt.X - offset, screwPt.Y));
                }
            }
            return foundScrews;
        }

        /// <summary>
        /// If the curve is open but closable, it is closed in place, so the caller's curve object
        /// changes.
        /// </summary>
        public static Curve OffsetCurve(Curve curve, double distance)
        {
            double offsetDistance = distance;
            if (curve == null)
                return null;

            if (!curve.IsClosed)
            {
                if (curve.IsClosable(0.0001)) // Adjust tolerance if needed
                {
                    curve.MakeClosed(0.0001); // Adjust tolerance if needed
                }
            }

            // Flipping the sign for clockwise curves makes a given distance offset to the same
            // side of the outline whichever way the outline winds.
            if (curve.ClosedCurveOrientation(Plane.WorldXY) == CurveOrientation.Clockwise)
                offsetDistance = -offsetDistance;

            var offsetCurves = curve.Offset(Plane.WorldXY, offsetDistance, 1.0, CurveOffsetCornerStyle.Round);

            // If the offset gives no result, the curve itself is returned unchanged rather than
            // null.
            return offsetCurves != null && offsetCurves.Count() > 0 ? offsetCurves[0] : curve;
        }

        /// <summary>
        /// The rotation is about the world origin, with the angle in radians, and Z is dropped. An
        /// angle of π/2 maps (1,0) to (0,1).
        /// </summary>
        public static List<Point3d> RotatePoints(List<Point3d> points, double angle)
        {
            double sinTheta = Math.Sin(angle);
            double cosTheta = Math.Cos(angle);

            var rotatedPoints = new List<Point3d>();
            foreach (Point3d p in points)
            {
                rotatedPoints.Add(new Point3d(p.X * cosTheta - p.Y * sinTheta, p.X * sinTheta + p.Y * cosTheta, 0));
            }
            return rotatedPoints;
        }

        /// <summary>
        /// The function returns null when the Brep has no faces, when no bottom surface is found,
        /// or when the bottom surface gives no curves. Otherwise it returns the first curve from
        /// the bottom surface.
        /// </summary>
        public static Curve ConvertBrepToCurve(Brep alignedBrep)
        {
            Curve brepCurve = null; // Initialize to null

            if (alignedBrep.Faces.Count > 0)
            {
                // If the Brep has faces, handle it as a regular 3D object
                var bottomBrep = BrepAlignment.GetBottomSurface(alignedBrep);
                if (bottomBrep == null) return null;

                // Retrieve the curve from the bottom Brep
                List<Curve> curves = BrepAlignment.GetCurvesFromBrep(bottomBrep, false, true);
                if (curves.Count == 0) return null;

                brepCurve = curves[0]; // Directly reference the curve
                if (alignedBrep.Faces.Count == 0 && alignedBrep.Edges.Count == 1)
                {
                    // If no faces are present, treat it as a flat 2D object (surface or curve network)
                    brepCurve = alignedBrep.Edges[0].DuplicateCurve(); // Use the curve directly from the edge
                }

                if (brepCurve == null)
                {
                    return null;
                }
            }

            return brepCurve;
        }

        public static List<Brep> SubDivideBreps(Brep inputBrep, double spacing, double maxWidth, double maxHeight)
        {
            List<Brep> resultBreps = new List<Brep>();
            SubdivideBrepRecursively(inputBrep, spacing, maxWidth, maxHeight, resultBreps);
            return resultBreps;
        }

        /// <summary>
        /// Fitting pieces are appended to result in depth-first order. The measurement uses the
        /// offset outline, so the spacing counts toward the size limits.
        /// </summary>
        static void SubdivideBrepRecursively(Brep b, double spacing, double maxWidth, double maxHeight, List<Brep> result)
        {
            if (b == null)
                return;

            var offsetCrv = NestingUtility.OffsetCurve(ConvertBrepToCurve(b.DuplicateBrep()), spacing);
            // A piece with no bottom outline can be neither measured nor packed, so it is left out.
            if (offsetCrv == null)
                return;

            BoundingBox bounds = offsetCrv.GetBoundingBox(false);
            double width = bounds.Max.X - bounds.Min.X;
            double height = bounds.Max.Y - bounds.Min.Y;

            // A piece is accepted in either orientation. For example, with limits 1200×2400, a
            // 2000×1000 outline fits when turned 90 degrees.
            if ((width <= maxWidth && height <= maxHeight) || (width <= maxHeight && height <= maxWidth))
            {
                // 현재 Brep이 지정된 크기 이내이므로 추가하고 종료
                result.Add(b);
                return;
            }

            // The longer side is halved. A plane with the X axis as its normal cuts across X at
            // the midpoint, and one with the Y axis as its normal cuts across Y.
            bool subdivideHorizontally = width > height;
            double subdivisionPoint = subdivideHorizontally ? (bounds.Min.X + bounds.Max.X) / 2 : (bounds.Min.Y + bounds.Max.Y) / 2;
            Plane cuttingPlane = subdivideHorizontally ? new Plane(new Point3d(subdivisionPoint, (bounds.Min.Y + bounds.Max.Y) / 2, 0), Vector3d.XAxis) : new Plane(new Point3d((bounds.Min.X + bounds.Max.X) / 2, subdivisionPoint, 0), Vector3d.YAxis);

            // The cutter is a square on the cutting plane with half-size twice the span being
            // crossed. With a 1000-wide piece, it reaches ±2000 from the centre.
            double planeSize = (subdivideHorizontally ? height : width) * 2;
            Rectangle3d tempPlane = new Rectangle3d(cuttingPlane, new Interval(-planeSize, planeSize), new Interval(-planeSize, planeSize));

            Brep[] cuttingBreps = Brep.CreatePlanarBreps(new Curve[] { tempPlane.ToNurbsCurve() }, 0.01);
            if (cuttingBreps == null || cuttingBreps.Length == 0)
                return;

            var splitPieces = b.Split(cuttingBreps[0], 0.01);
            if (splitPieces != null && splitPieces.Length > 0)
            {
                List<Brep> splitProcessed = new List<Brep>();

                foreach (var split in splitPieces)
                {
                    // Capping tries to turn each open half back into a closed solid. If capping
                    // fails, the uncapped half is passed on as it is.
                    Brep processedSplit = split.CapPlanarHoles(0.01);
                    if (processedSplit != null)
                    {
                        splitProcessed.Add(processedSplit);
                    }
                    else
                    {
                        splitProcessed.Add(split);
                    }
                }

                foreach (var split in splitProcessed)
                {
                    SubdivideBrepRecursively(split, spacing, maxWidth, maxHeight, result);
                }
            }
            else
            {
                // If the split gives nothing, the whole piece is kept even though it exceeds the
                // limits, which ends the recursion for it.
                result.Add(b);
                return;
            }
        }

        public static List<Curve> SubDivideCurves(Curve inputCurve, double maxWidth, double maxHeight)
        {
            List<Curve> resultCurves = new List<Curve>();
            SubdivideCurvesRecursively(inputCurve, maxWidth, maxHeight, resultCurves);
            return resultCurves;
        }

        /// <summary>
        /// Null and open curves are dropped without adding anything, because bounds and splitting
        /// both assume a closed outline.
        /// </summary>
        static void SubdivideCurvesRecursively(Curve c, double maxWidth, double maxHeight, List<Curve> result)
        {
            if (c == null || !c.IsClosed)
                return;

            BoundingBox bounds = c.GetBoundingBox(false);
            double width = bounds.Max.X - bounds.Min.X;
            double height = bounds.Max.Y - bounds.Min.Y;

            if ((width <= maxWidth && height <= maxHeight) || (width <= maxHeight && height <= maxWidth))
            {
                result.Add(c);
                return;
            }

            bool subdivideVertically = width > height;
            double subdivisionPoint = subdivideVertically
                ? (bounds.Min.X + bounds.Max.X) / 2
                : (bounds.Min.Y + bounds.Max.Y) / 2;

            // The cut line spans exactly the bounding box at the midpoint of the longer side.
            Curve cuttingCurve = new LineCurve(
                subdivideVertically
                    ? new Line(new Point3d(subdivisionPoint, bounds.Min.Y, 0), new Point3d(subdivisionPoint, bounds.Max.Y, 0))
                    : new Line(new Point3d(bounds.Min.X, subdivisionPoint, 0), new Point3d(bounds.Max.X, subdivisionPoint, 0))
            );

            var curveIntersections = Intersection.CurveCurve(c, cuttingCurve, 0.01, 0.01);
            if (curveIntersections.Count > 0)
            {
                var intersectionParameters = new List<double>();
                foreach (IntersectionEvent event_ in curveIntersections)
                {
                    // Only point intersections are used, and each is turned into a parameter on c
                    // so the curve can be split there.
                    if (event_.IsPoint && c.ClosestPoint(event_.PointA, out double param))
                    {
                        intersectionParameters.Add(param);
                    }
                }

                if (intersectionParameters.Count > 0)
                {
                    var splitCurves = c.Split(intersectionParameters);
                    if (splitCurves != null)
                    {
                        foreach (var splitCrv in splitCurves)
                        {
                            var closedSplitCurve = splitCrv;
                            if (!closedSplitCurve.IsClosed)
                            {
                                // Split pieces are open. A piece that cannot be closed, or that
                                // still is not closed afterwards, is dropped.
                                closedSplitCurve = CloseCurve(splitCrv);
                            }
                            if(closedSplitCurve != null && closedSplitCurve.IsClosed)
                            SubdivideCurvesRecursively(closedSplitCurve, maxWidth, maxHeight, result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Near-touching ends (within 0.01) are joined by MakeClosed. Otherwise the piece must be a
        /// polyline, which is closed with a straight segment back to its first point. For half of a
        /// split rectangle, that segment lies along the cut line. Any other curve yields null.
        /// </summary>
        private static Curve CloseCurve(Curve curve)
        {
            if (curve.IsClosed)
                return curve;

            Point3d start = curve.PointAtStart;
            Point3d end = curve.PointAtEnd;

            if (start.DistanceTo(end) < 0.01)
            {
                curve.MakeClosed(0.01);
                if (!curve.IsClosed)
                    return null;
                return curve;
            }

            // Alternative method to close the curve
            if (curve.TryGetPolyline(out Polyline polyline))
            {
                polyline.Add(polyline[0]); // Close the polyline by adding the start point at the end
                return new PolylineCurve(polyline);
            }

            return null;
        }
    }
}
