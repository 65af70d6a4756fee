/*
 * Turns each input Brep into a flat outline for nesting. The Brep is aligned on a copy when Align
 * is true. Its outline is the bottom face's first outline, or the single edge of a Brep that has
 * no faces. That curve is then replaced by its XY bounding rectangle, passed through as is, or
 * resampled into a polyline by RebuildCurve. RebuildCurve can call GetMaximumDeviation to offset
 * the polyline by its largest sampled gap from the source. NestingGeometries gets every non-null
 * Brep, and NestingCurves gets exactly one entry for each of them, null where no outline was
 * found.
 */
using VelleNor.Engine;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace ValneRen.Components.Nesting
{
    public class BuildNestingCurveComponent : GH_Component
    {
        public BuildNestingCurveComponent() : base("BuildNestingCurve", "BuildNestCrv", "BuildCurveForNesting", "TalvidorTools", "Nesting") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            //Input
            pManager.AddBrepParameter("Geometries", "Geometries", "", GH_ParamAccess.list);
            // MaxSegments is both a threshold and a target: curves with fewer points than this
            // pass through unchanged, and larger ones are resampled to this many points, never
            // fewer than 3.
            pManager.AddIntegerParameter("MaxSegments", "S", "", GH_ParamAccess.item, 20);
            pManager.AddBooleanParameter("Offset", "O", "Offset Rebuilt Curve", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Align", "A", "Align Geometries", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("UseBBox", "BBox", "Use Bounding Box", GH_ParamAccess.item, true);
            // Every input except Geometries is optional, so the registered defaults apply when
            // these are left unconnected.
            Params.Input[1].Optional = true;
            Params.Input[2].Optional = true;
            Params.Input[3].Optional = true;
            Params.Input[4].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("NestingCurves", "NC", "Rebuilt Curves for Nesting", GH_ParamAccess.list);
            // Holds the aligned copies when Align is true and the input Breps otherwise, index for
            // index with NestingCurves.
            pManager.AddBrepParameter("NestingGeometries", "NG", "Rebuilt Curves for Nesting", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int maxSegments = 20;
            bool offsetCurve = false;
            bool align = false;
            bool useBBox = true;
            List<Brep> _brp = new List<Brep>();
            List<Curve> _crvs = new List<Curve>();
            List<Brep> _ngs = new List<Brep>();

            //InPut
            DA.GetDataList("Geometries", _brp);
            DA.GetData("MaxSegments", ref maxSegments);
            DA.GetData("Offset", ref offsetCurve);
            DA.GetData("Align", ref align);
            DA.GetData("UseBBox", ref useBBox);

            foreach (Brep geometry in _brp)
            {
                // Null entries add nothing to either output, so output indices can shift relative
                // to the input list.
                if (geometry == null)
                    continue;

                Brep _geo = geometry;
                if (align)
                {
                    // A copy is aligned, so the input Brep stays where it is.
                    BrepAlignment _align = new BrepAlignment(geometry.DuplicateBrep());
                    _geo = _align.AlignBrep();
                }
                _ngs.Add(_geo);
                Curve curve = null;

                // Checking if bottom surface exist if not checking edge exist.
                if (_geo.Faces.Count > 0)
                {
                    // A null bottom still leaves the Brep in NestingGeometries, paired with a null
                    // curve.
                    Brep bottom = BrepAlignment.GetBottomSurface(_geo);
                    if (bottom == null)
                    {
                        _crvs.Add(null);
                        continue;
                    }

                    List<Curve> outlines = BrepAlignment.GetCurvesFromBrep(bottom, false, true);
                    if (outlines.Count == 0)
                    {
                        _crvs.Add(null);
                        continue;
                    }
                    // Only the first outline is used; any others are dropped.
                    curve = outlines[0];
                }

                // A Brep with no faces and exactly one edge uses that edge as its outline; any
                // other face-less Brep keeps a null curve.
                if (_geo.Faces.Count == 0 && _geo.Edges.Count == 1)
                {
                    curve = _geo.Edges[0].DuplicateCurve();
                }

                // Rebuilding curve if condition are met
                if (curve == null)
                {
                    _crvs.Add(null);
                }
                else if (useBBox)
                {
                    // UseBBox wins over every rule below, so MaxSegments and Offset have no effect
                    // while it is true.
                    _crvs.Add(GetBBoxCurve(curve));
                }
                else if (curve.Degree == 1)
                {
                    // Degree-1 curves are already polygonal and pass through whatever their point
                    // count.
                    _crvs.Add(curve);
                }
                else if (curve is PolylineCurve curve_pl)
                {
                    if (curve_pl.PointCount < maxSegments)
                    {
                        _crvs.Add(curve_pl);
                    }
                    else
                    {
                        _crvs.Add(RebuildPolylineCurve(curve_pl));
                    }
                }
                else if (curve is NurbsCurve curve_nb)
                {
                    // With the default of 20, a NURBS curve with 12 control points is kept, while
                    // one with 40 becomes a 20-point polyline.
                    if (curve_nb.Points.Count < maxSegments)
                    {
                        _crvs.Add(curve_nb);
                    }
                    else
                    {
                        _crvs.Add(this.RebuildCurve(curve_nb, maxSegments, offsetCurve));
                    }
                }
                else if (curve is PolyCurve _polyCrv)
                {
                    // Only NurbsCurve segments add to the count. Segments of other curve types add
                    // nothing, so a PolyCurve made of them can pass through without being rebuilt.
                    int count = 0;
                    for (int i = 0; i < _polyCrv.SegmentCount; i++)
                    {
                        if (_polyCrv.SegmentCurve(i) is NurbsCurve nbCrv)
                        {
                            count += nbCrv.Points.Count;
                        }
                    }

                    if (count < maxSegments)
                    {
                        _crvs.Add(_polyCrv);
                        continue;
                    }
                    else
                    {
                        Curve _rebPolCrv = RebuildCurve(curve, maxSegments, offsetCurve);
                        _crvs.Add(_rebPolCrv);
                    }
                }
                else
                {
                    // Any other curve type, such as an ArcCurve, is always resampled regardless of
                    // its size.
                    _crvs.Add(this.RebuildCurve(curve, maxSegments, offsetCurve));
                }
            }

            DA.SetDataList("NestingCurves", _crvs);
            DA.SetDataList("NestingGeometries", _ngs);
        }

        //<<Rebuilding curve functions>>
        private Curve RebuildCurve(Curve curve, int segmentCount, bool offsetCurve)
        {
            // Closing within 0.0001 first makes the first and last samples meet. MakeClosed
            // changes the passed curve itself.
            if (!curve.IsClosed && curve.IsClosable(0.0001))
            {
                curve.MakeClosed(0.0001);
            }
            Interval domain = curve.Domain;

            // Create new polyline curve
            List<Point3d> _newPoints = new List<Point3d>();
            // A segmentCount below 3 is raised to 3.
            int numSegments = segmentCount < 3 ? 3 : segmentCount;
            for (int i = 0; i < numSegments; i++)
            {
                // Samples are evenly spaced in parameter, not arc length, and include both ends.
                // With domain [0, 10] and 5 points, t is 0, 2.5, 5, 7.5 and 10.
                double t = domain.T0 + i * (domain.T1 - domain.T0) / (numSegments - 1);
                Point3d point = curve.PointAt(t);
                _newPoints.Add(point);
            }
            Curve polylineCurve = new PolylineCurve(_newPoints);

            if (curve != null && offsetCurve)
            {
                if (!polylineCurve.IsClosed && polylineCurve.IsClosable(0.0001))
                    polylineCurve.MakeClosed(0.0001);

                double maxDeviation = GetMaximumDeviation(curve, polylineCurve, numSegments);
                // Flipping the sign for clockwise loops keeps the offset on the same side relative
                // to the loop for either orientation.
                if (polylineCurve.ClosedCurveOrientation(Plane.WorldXY) == Rhino.Geometry.CurveOrientation.Clockwise)
                    maxDeviation = -maxDeviation;

                // The offset is made in world XY with sharp corners and a tolerance of 1. Only the
                // first result is kept, and the polyline without offset is returned when nothing
                // comes back.
                Curve[] offsetCurveArr = polylineCurve.Offset(Plane.WorldXY, maxDeviation, 1, CurveOffsetCornerStyle.Sharp);
                if (offsetCurveArr != null && offsetCurveArr.Count() > 0)
                {
                    polylineCurve = offsetCurveArr[0];
                }
            }

            return polylineCurve;
        }
        /// <summary>
        /// Samples both curves at the fractions i/segmentCount of their own domains and returns the
        /// largest point distance between each pair. With segmentCount 4 it checks 0, 0.25, 0.5 and
        /// 0.75. Points are matched by parameter fraction, not by closest point.
        /// </summary>
        private double GetMaximumDeviation(Curve originalCurve, Curve rebuiltCurve, int segmentCount)
        {
            // calulation max deviation from curve
            double maxDeviation = 0.0;
            Interval originalDomain = originalCurve.Domain;
            Interval rebuiltDomain = rebuiltCurve.Domain;

            if (originalCurve == null || rebuiltCurve == null)
                return 0;

            for (int i = 0; i < segmentCount; i++)
            {
                double t1 = originalDomain.T0 + i * (originalDomain.T1 - originalDomain.T0) / segmentCount;
                double t2 = rebuiltDomain.T0 + i * (rebuiltDomain.T1 - rebuiltDomain.T0) / segmentCount;

                Point3d pt1 = originalCurve.PointAt(t1);
                Point3d pt2 = rebuiltCurve.PointAt(t2);

                double distance = pt1.DistanceTo(pt2);
                if (distance > maxDeviation)
                {
                    maxDeviation = distance;
                }
            }
            return maxDeviation;
        }
        private Curve RebuildPolylineCurve(PolylineCurve polylineCurve)
        {
            return polylineCurve;
        }
        /// <summary>
        /// Returns the axis-aligned XY rectangle with every corner at Z = 0; for min (0,0,5) and max
        /// (10,4,5) the corners are (0,0,0), (10,0,0), (10,4,0) and (0,4,0).
        /// </summary>
        private Curve GetBBoxCurve(Curve curve)
        {
            // With accurate set to false the box is computed quickly and can be larger than the
            // tight box.
            BoundingBox _bBox = curve.GetBoundingBox(false);
            Point3d _min = _bBox.Min;
            Point3d _max = _bBox.Max;

            Point3d[] rectPoint = new Point3d[4]
            {
            new Point3d(_min.X, _min.Y, 0),
            new Point3d(_max.X, _min.Y, 0),
            new Point3d(_max.X, _max.Y, 0),
            new Point3d(_min.X, _max.Y, 0)
            };

            Polyline _rect = new Polyline(rectPoint);
            // Repeating the first corner closes the rectangle: five points, four sides.
            _rect.Add(rectPoint[0]);

            Curve _rectCrv = _rect.ToNurbsCurve();
            return _rectCrv;

        }
        public override System.Guid ComponentGuid => new System.Guid("a046e7fe-dcca-43d2-aec3-2c355643b88b");
    }
}
