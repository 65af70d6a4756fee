/*
 * Lays a Rhino Brep flat on the world XY plane by finding its main planar face and moving that
 * face onto z = 0. GetBiggestPlanarSurface picks the face: it goes through the faces from largest
 * area down and keeps the first planar one whose inward ray meets an opposite face with a parallel
 * normal. GetBoundingBox tries directions along that face's longest outer boundary and keeps the
 * plane with the smallest box, and orientBrepToXYPlane, reached through AlignBrep, uses that plane
 * to transform the brep in place, while FastOrientToXY maps the face straight to the origin.
 * Several steps read tolerances from RhinoDoc.ActiveDoc, and GetBiggestPlanarSurface merges
 * coplanar faces of the brep it gets, so callers see that change as well. Failures are caught and
 * returned as null, the origin, zero vectors, an empty Box or empty lists instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace VelleNor.Engine
{
    public class BrepAlignment
    {
        /// <summary>
        /// This is the brep given to the constructor; AlignBrep transforms this same object, not a
        /// copy.
        /// </summary>
        Brep brep;
        private List<Brep> planarFaces = new List<Brep> { };
        private List<Brep> nonPlanarFaces = new List<Brep> { };


        public BrepAlignment(Brep _brep)
        {
            brep = _brep;
        }

        /// <summary>
        /// The returned Brep is the constructor's instance after moving it, so the caller's own
        /// reference is moved too.
        /// </summary>
        public Brep AlignBrep()
        {
            // Brepを下向きに置く処理
            orientBrepToXYPlane();

            return brep;
        }
        
        //-------------- Functions ---------------

        /// <summary>
        /// 体をもっとも薄い面が下にくるように移動させる。
        /// </summary>
        private void orientBrepToXYPlane()
        {
            // This is the tolerance for the dot products below: an axis counts as horizontal when
            // its dot product with world Z is within 1e-6.
            double tol = 1e-6;
            // Orient brep
            Vector3d dirX;
            Vector3d dirY;
            // dirX and dirY come from the rotation that gave the smallest box. If that search
            // fails they are both zero, and the brep is left where it is.
            Box boundingBox = BrepAlignment.GetBoundingBox(brep, out dirX, out dirY);
            if (dirX.IsZero) return;
            // If the box is longer in X than in Y, the short side is taken as the reference. dirY
            // is then the old dirX reversed (the new dirX turned 90° about the face normal), so the
            // pair stays perpendicular, in the face's plane and with the same normal.
            if(boundingBox.X.Length > boundingBox.Y.Length)
            {
                (dirX, dirY) = (dirY, -dirX);
            }

            // Create plane for brep orientation
            Point3d center = BrepAlignment.GetFaceCenter(brep);
            // Check if the plane is parallel to XY

            if (Math.Abs((dirX * Vector3d.ZAxis)) <= tol && Math.Abs((dirY * Vector3d.ZAxis)) <= tol)
            {
                // This branch is reached when dirX and dirY are both horizontal, meaning the
                // chosen face already lies parallel to XY, so only a turn about a vertical axis
                // through the face center is applied and the brep keeps its height.
                Vector3d target = Vector3d.XAxis;
                double rad = Vector3d.VectorAngle(dirX, target);
                // VectorAngle is unsigned, so a dirX below world X (negative Y) gets a negative
                // angle. π minus the angle then turns dirX onto -X: 30° gives a 150° rotation,
                // -30° a 210° one.
                if (dirX.Y < 0) rad = -rad;
                rad = Math.PI - rad;
                center = new Point3d(center.X, center.Y, 0);
                // Transform.Rotation with an angle and a point turns about the world Z axis
                // through that point.
                Transform transformRotate = Transform.Rotation(rad, center);
                brep.Transform(transformRotate);
                return;
            }
            // Otherwise the face plane, with its origin at the face center and axes dirX and dirY,
            // is mapped onto a world XY plane at the same X and Y, so the face ends on z = 0
            // without moving sideways. The plane's normal, dirX × dirY, is the turned face normal
            // from GetBoundingBox, so as in FastOrientToXY the material ends above XY.
            Plane p = new Plane(center, dirX, dirY);
            // Create plane for XY plane
            Point3d q = new Point3d(center.X, center.Y, 0);
            // Create transformation
            Transform planeToXY = Transform.PlaneToPlane(p, new Plane(q, Vector3d.XAxis, Vector3d.YAxis));

            // Transform the brep
            brep.Transform(planeToXY);
        }

        /// <summary>
        /// 体の底面を見つける。
        /// </summary>
        /// <param name="brep">底面を見つける体。</param>
        /// <returns>底面。該当しない場合はnull</returns>
        public static Brep GetBottomSurface(Brep brep)
        {
            // This is the tight box of the whole brep; its Min.Z is the brep's lowest point.
            Rhino.Geometry.BoundingBox bbox = brep.GetBoundingBox(true);
            List<Brep> faces = GetBrepFaces(brep);
            List<Brep> bottomSurfaces = new List<Brep>();
            for(int i=0; i<faces.Count; i++)
            {
                Brep face = faces[i];
                Rhino.Geometry.BoundingBox bboxFace = face.GetBoundingBox(true);
                // A face counts as bottom when the center of its box is within 0.1 of the lowest
                // Z. A flat face at the base has a center Z equal to Min.Z, while a wall from z 0
                // to 10 has a center Z of 5 and is left out.
                if (Math.Abs(bbox.Min.Z-bboxFace.Center.Z) < 0.1)
                {
                    bottomSurfaces.Add(face);
                }
            }
            // そもそも底面が取れなかったときの処理
            if (bottomSurfaces.Count == 0)
            {
                return null;
            }


            // The bottom pieces are joined with a 0.01 tolerance and only the first joined brep is
            // returned, so when bottom faces don't touch, just one of them comes back.
            Brep brepBottom = Brep.JoinBreps(bottomSurfaces, 0.01)[0];

            return brepBottom;
        }

        /// <summary>
        /// Brepの最大平面の中心付近の点を求める。
        /// </summary>
        /// <param name="brep">対象のBrep</param>
        /// <returns>中心点。失敗した場合は原点</returns>
        public static Point3d GetFaceCenter(Brep brep)
        {
            try
            {
                Vector3d dirX;
                Vector3d dirY;
                // Only the box is used here, but this call also runs GetBiggestPlanarSurface,
                // which merges coplanar faces of brep.
                Box boundingBox = GetBoundingBox(brep, out dirX, out dirY);

                Brep surface = GetBiggestPlanarSurface(brep);
                surface.Surfaces[0].FrameAt(0.5, 0.5, out Plane frame);
                // The frame at the middle of the face's parameters is turned 90° about its X axis,
                // so the plane now contains the face normal and cuts across the face instead of
                // lying on it.
                frame.Rotate(Math.PI * 0.5, frame.XAxis);
                // Moving the origin to the center of the smallest box makes the cut pass through
                // the middle of the part.
                frame.Origin = boundingBox.Center;
                Intersection.BrepPlane(surface, frame, 0.01, out Curve[] crvs, out Point3d[] _);
                // The cut curves are ordered longest first, and the midpoint of the longest one
                // becomes the center.
                IEnumerable<Rhino.Geometry.Curve> sortedArray = crvs.OrderBy(
                   crv => crv.GetLength()
                    ).Reverse();
                Point3d ctr = new Point3d();
                if (sortedArray.Count() > 0)
                {
                    ctr = sortedArray.First().PointAtNormalizedLength(0.5);
                }
                else
                {
                    // When the plane misses the face, the box center is used instead.
                    ctr = boundingBox.Center;
                }
                return ctr;
            }
            catch (Exception)
            {
                // Any failure, including a null face from GetBiggestPlanarSurface, gives the world
                // origin.
                return Point3d.Origin;
            }

        }

        /// <summary>
        /// 最大平面を取り出す。
        /// </summary>
        /// <param name="inputBrep">面を抽出するBrep</param>
        /// <returns>最大平面</returns>
        public static Brep GetBiggestPlanarSurface(Brep inputBrep)
        {
            // MergeCoplanarFaces below changes inputBrep itself and needs RhinoDoc.ActiveDoc. Any
            // exception, including indexing srfs[0] when the brep has no faces, ends in null.
            try
            {
                // 重なっている平面をくっつける
                inputBrep.MergeCoplanarFaces(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                // Get all surfaces of the brep
                IEnumerable<Brep> faces = GetBrepFaces(inputBrep)
                    .OrderBy(brep => brep.GetArea())
                    .Reverse();
                // The faces are in descending area order and the loop returns the first that
                // passes, so a smaller face is chosen only when all larger ones fail; if none
                // passes, the largest one after the swap below is returned.
                List<Brep> srfs = faces.ToList();

                // 最初の二つが同じようなサイズだと入れ替え作業に移行する。
                if (srfs.Count > 1)
                {
                    // 実環境で検査したところ、
                    // 底面が上面より大きくなるときはAreaが同じになることがあり、この処理が必要だった。
                    double areaDifference = Math.Abs(srfs[0].GetArea()-srfs[1].GetArea());
                    Brep largestSurface = srfs[0];
                    Brep nextSurface = srfs[1];
                    Point3d p1 = Rhino.Geometry.AreaMassProperties.Compute(largestSurface).Centroid;
                    Point3d p2 = Rhino.Geometry.AreaMassProperties.Compute(nextSurface).Centroid;
                    // Example: areas of 100.05 and 100.0 with centroid Z values of 10 and 0 differ
                    // by 0.05, so the face at Z 0 moves to the front; a difference of 0.2 leaves
                    // the order as it is.
                    if (p1.Z > p2.Z)   // 高さ比較
                    {
                        if (areaDifference < 0.1)   // 同じ程度の面積 -> 高さが高い場合 nextSurfaceが表面
                        {
                            srfs[0] = nextSurface;
                            srfs[1] = largestSurface;
                        }
                    }
                }

                // Filter for planar surfaces
                for (int i=0; i<srfs.Count; i++)
                {
                    Brep srf = srfs[i];
                    if (srf.Faces[0].IsPlanar())
                    {
                        // The ray below must start on the face itself, so a point on the face is
                        // used (see GetSurfaceCentroid).
                        Point3d centroid = BrepAlignment.GetSurfaceCentroid(srf);
                        // direction is the normal of the single-face brep at that point; reversed
                        // on the next line, it points to the face's other side.
                        srf.ClosestPoint(centroid, out Point3d cp, out ComponentIndex ci, out double s, out double t, 10, out Vector3d direction);
                        Rhino.Geometry.BrepFace face = srf.Faces[0];
                        direction *= -1;
                        inputBrep.GetBoundingBox(new Plane(centroid, -direction), out Box box);
                        // The ray runs along the reversed normal from 0.1 past the face to 100000,
                        // so the face under test is not hit at its own starting point.
                        Rhino.Geometry.LineCurve lc = new LineCurve(centroid + direction * 0.1, centroid + direction * 100000);
                        Brep boundingBrep = box.ToBrep();
                        if(boundingBrep == null)
                        {
                            continue;
                        }
                        Intersection.CurveBrep(lc, inputBrep, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out Curve[] output, out Point3d[] pts);
                        Intersection.CurveBrep(lc, boundingBrep, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out Curve[] output2, out Point3d[] pts2);

                        // 今までのように最初のを取り出すだけだと、たまに外側にあるデカイのを取り出す。
                        // いまはそれを防ぐために反対方向に射影を飛ばして、交差するかを計算してそれで計算しています。
                        if (pts2.Length == 0 || pts.Length == 0)
                        {
                            // A face is skipped when its ray hits nothing in the brep or nothing
                            // of the aligned box.
                            continue;
                        }
                        // cpDirection is the brep's normal at the first hit on the ray, that is,
                        // at the face across from the tested one.
                        inputBrep.ClosestPoint(pts[0], out cp, out ci, out s, out t, 10, out Vector3d cpDirection);

                        // 反対向きの法線が同じ場合(0.99は余裕持たせた)
                        if (Vector3d.Multiply(direction, cpDirection) > 0.99)
                        {
                            // A dot product above 0.99 means the face across has nearly the same
                            // normal as the reversed one, so the two faces are parallel and point
                            // opposite ways, as on the two sides of a board.
                            return srf;
                        }

                    }
                    else
                    {
                        // A non-planar face is replaced by a flat brep built from its inner and
                        // outer edges as polylines, and that brep is returned only when exactly
                        // one planar piece results.
                        Brep[] planes = Brep.CreatePlanarBreps(GetPolylineCurvesFromBrep(srf, true, true), 0.01);
                        if (planes!=null && planes.Length ==1)
                        {
                            return planes[0];
                        }

                    }
                }

                // 条件に該当するBrepがなかったら
                return srfs[0];
               
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// 面のcentroidを計算する。centroidがnullだったら、bounding boxのcenterを返す。
        /// </summary>
        /// <param name="brep">面</param>
        /// <returns>面のcentroid</returns>
        private static Point3d GetSurfaceCentroid(Brep brep)
        {
            AreaMassProperties massProps = AreaMassProperties.Compute(brep);
            Point3d centroid;
            if (massProps == null)
            {
                centroid = brep.GetBoundingBox(true).Center;
            } else
            {
                centroid = massProps.Centroid;
            }


            // The centroid of a planar face can fall outside the face, as with an L or ring shape,
            // so a point on the face is taken instead.
            if (brep.Faces[0].IsPlanar())
            {
                Vector3d direction = -brep.Faces[0].NormalAt(0.5, 0.5);
                Plane plane = new Plane(centroid, direction);
                // Rebuilding the plane with the normal as its X axis makes the plane contain the
                // normal, so it cuts across the face through the centroid.
                plane = new Plane(centroid, plane.ZAxis, plane.XAxis);
                Intersection.BrepPlane(brep, plane, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out Curve[] resplines, out Point3d[] points);
                if (resplines.Length == 0)
                {
                    return centroid;
                }
                Curve spline = resplines[0];
                // The point lies at a random fraction between 0.1 and 0.9 along the first section
                // curve; NextDouble 0.5 gives 0.5, the middle, so results differ from call to
                // call.
                Random randomobj = new Random();
                centroid = spline.PointAtNormalizedLength((randomobj.NextDouble() * 0.8)+0.1);
            }
            return centroid;
        }

        /// <summary>
        /// Brepから、PolyLineCurveを取り出します。
        /// </summary>
        /// <param name="brep">PolyLineCurveを取り出すBrep</param>
        /// <param name="both">内向き、外向き両方取り出すときに真</param>
        /// <param name="outside">どっちのポリラインを取り出すか</param>
        /// <returns>Brepから取り出されたPolyLineCurveのリスト</returns>
        public static List<Rhino.Geometry.PolylineCurve> GetPolylineCurvesFromBrep(Rhino.Geometry.Brep brep, bool both, bool outside)
        {
            List<Rhino.Geometry.PolylineCurve> polylines = new List<PolylineCurve> { };
            try
            {
                Rhino.Geometry.Curve[] curves;
                // When both is true, outer and inner naked edges are taken whatever outside is;
                // otherwise, outside as true takes only outer edges and false takes only inner
                // ones.
                if (both)
                {
                    curves = brep.DuplicateNakedEdgeCurves(true, true);
                }else if (outside)
                {
                    curves = brep.DuplicateNakedEdgeCurves(true, false);
                } else {
                    curves = brep.DuplicateNakedEdgeCurves(false, true);
                }
                curves = Rhino.Geometry.Curve.JoinCurves(curves);

                foreach (Rhino.Geometry.Curve sidecurve in curves)
                {
                    // Each joined loop becomes one polyline through ConvertToPolyline, which
                    // returns an empty polyline when it fails.
                    Rhino.Geometry.PolylineCurve poly = ConvertToPolyline(sidecurve);
                    polylines.Add(poly);
                }

                Rhino.Geometry.Curve[] joinedCurves = Rhino.Geometry.Curve.JoinCurves(polylines);
                polylines = new List<PolylineCurve> { };
                foreach (Rhino.Geometry.Curve cv in joinedCurves)
                {
                    // The as cast gives null for a joined result that is not a PolylineCurve, and
                    // that null is added to the list.
                    polylines.Add(cv as Rhino.Geometry.PolylineCurve);
                }
            }
            catch (Exception)
            {
                // エラーを吐かない。ポリラインが取れなかったら何もない状態で帰る。
            }
            // If anything throws, the list built up to that point is returned, which may be empty.
            return polylines;
        }
        
        /// <summary>
        /// Brepから、Curveを取り出します。
        /// </summary>
        /// <param name="brep">Curveを取り出すBrep</param>
        /// <param name="both">内向き、外向き両方取り出すときに真</param>
        /// <param name="outside">どっちのカーブを取り出すか</param>
        /// <returns>Brepから取り出されたCurveのリスト</returns>
        public static List<Rhino.Geometry.Curve> GetCurvesFromBrep(Rhino.Geometry.Brep brep, bool both, bool outside)
        {
            List<Rhino.Geometry.Curve> polylines = new List<Rhino.Geometry.Curve> { };
            try
            {
                Rhino.Geometry.Curve[] curves;
                if (both)
                {
                    curves = brep.DuplicateNakedEdgeCurves(true, true);
                }
                else if (outside)
                {
                    curves = brep.DuplicateNakedEdgeCurves(true, false);
                }
                else
                {
                    curves = brep.DuplicateNakedEdgeCurves(false, true);
                }
                curves = Rhino.Geometry.Curve.JoinCurves(curves);
                // The edge selection matches GetPolylineCurvesFromBrep, but the joined curves are
                // kept as they are; an exception before this line leaves the list empty.
                polylines = curves.ToList();
               

            }
            catch (Exception)
            {
                // エラーを吐かない。カーブが取れなかったら何もない状態で帰る。
            }
            return polylines;
        }
        
        /// <summary>
        /// 直線、円弧、スプラインで構成されたCurveをポリラインに変換する。
        /// </summary>
        /// <param name="crv">ポリラインに変換するCurve</param>
        /// <returns>変換後のCurve</returns>
        private static Rhino.Geometry.PolylineCurve ConvertToPolyline(Rhino.Geometry.Curve crv)
        {
            try
            {
                List<Rhino.Geometry.Curve> resCrvs = new List<Rhino.Geometry.Curve> { };

                List<double> conjunction_parameters_list = new List<double> { };
                double p_min = crv.Domain.Min;
                double p_max = crv.Domain.Max;
                bool flag = true;
                double p = 0;

                // 角、直線と円弧のつなぎ目をリストに入れておく。
                while (flag)
                {
                    // Each search runs from p_min to the end of the domain, and a found parameter
                    // becomes the next p_min, so the breaks are collected in order until none is
                    // left.
                    flag = crv.GetNextDiscontinuity(Continuity.Gsmooth_continuous, p_min, p_max, out p);
                    if (!RhinoMath.IsValidDouble(p))
                        { p = 0; }
                    if (flag)
                    {
                        p_min = p;
                        conjunction_parameters_list.Add(p);
                    }
                }

                // リストに登録された点であらかじめBreak処理をかけて細分化する。
                Rhino.Geometry.Curve[] resCrvArray = crv.Split(conjunction_parameters_list);

                // 分割されなかった場合は元のカーブをそのまま使う。
                if (resCrvArray.Length == 0)
                {
                    resCrvs.Add(crv);
                } else
                {
                    resCrvs.AddRange(resCrvArray);
                }


                // 細かく分けた線をポリラインに変換
                List<Rhino.Geometry.PolylineCurve> newCurves = new List<Rhino.Geometry.PolylineCurve> { };
                foreach (Rhino.Geometry.Curve cv in resCrvs)
                {
                    // Each piece is approximated on its own with the document's absolute and angle
                    // tolerances and segment lengths between 0.1 and 1000, so every joint found
                    // above stays a vertex.
                    Rhino.Geometry.PolylineCurve polyCrv = cv.ToPolyline(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians, 0.1, 1000);
                    newCurves.Add(polyCrv);
                }

                // もう一度くっつける
                Rhino.Geometry.Curve[] joinedCurves = Rhino.Geometry.Curve.JoinCurves(newCurves);
                newCurves = new List<Rhino.Geometry.PolylineCurve>{};
                foreach (Rhino.Geometry.Curve c in joinedCurves)
                {
                    newCurves.Add(c as Rhino.Geometry.PolylineCurve);
                }

                // Only the first joined polyline is returned, so if the pieces don't join into
                // one, the others are dropped.
                return newCurves[0];
            }
            catch (Exception)
            {
                // 上プロセスでエラーが出た場合、空のポリラインを返します。
                return new PolylineCurve();
            }
        }

        /// <summary>
        /// Brepから面を抽出する。
        /// </summary>
        /// <param name="inputBrep">面を抽出するBrep</param>
        /// <returns>抽出されたBrepのリスト</returns>
        private static List<Rhino.Geometry.Brep> GetBrepFaces(Rhino.Geometry.Brep inputBrep)
        {
            // The faces come from a duplicate, so whatever ExtractFace does touches the copy and
            // not inputBrep.
            Rhino.Geometry.Collections.BrepFaceList faces = (inputBrep.Duplicate() as Rhino.Geometry.Brep).Faces;
            List<Rhino.Geometry.Brep> breps = new List<Rhino.Geometry.Brep> { };
            try
            {
                foreach (var face in faces)
                {

                    Rhino.Geometry.Brep brep = faces.ExtractFace(face.FaceIndex);
                    if(brep == null)
                    {
                        // When extraction gives null, the whole duplicate brep is added in place
                        // of that face.
                        brep = face.Brep;
                    }
                    breps.Add(brep);
                }
            }
            catch (Exception)
            {
                // On an exception the faces gathered so far are dropped and an empty list is
                // returned.
                return new List<Rhino.Geometry.Brep> { };
            }
            return breps;
        }

        /// <summary>
        /// Unlike orientBrepToXYPlane, this moves the face center to the world origin and does not
        /// search for an in-plane direction.
        /// </summary>
        public static void FastOrientToXY(Rhino.Geometry.Brep brep, Brep srf = null)
        {
            double tol = 1e-6;
            if (srf == null)
            {
                srf = GetBiggestPlanarSurface(brep);
            }
            // Get Surface
            BrepFace face = srf.Faces[0];
            // The plane origin is the center of the face's box, not its area centroid.
            Point3d center = face.GetBoundingBox(true).Center;
            Vector3d normal = face.NormalAt(0.5, 0.5);
            // The surface normal is turned so that it points into the part (on a reversed face it
            // already does). The plane's Z then points into the material, which ends above XY.
            if (!face.OrientationIsReversed) // 内向きだったら反転。
            {
                normal *= -1;
            }
            // Plane(center, normal) picks its own X axis, so this method doesn't set which way the
            // part faces around Z after the transform.
            Plane p = new Plane(center, normal);

            // Check if the plane is parallel to XY
            if (Math.Abs(p.XAxis * Vector3d.ZAxis) <= tol && Math.Abs(p.YAxis * Vector3d.ZAxis) <= tol)
            {
                // A horizontal face leaves the brep where it is, whether its normal points up or
                // down.
                return;
            }

            Point3d q = Point3d.Origin;

            Transform planeToXY = Transform.PlaneToPlane(p, new Plane(q, Vector3d.XAxis, Vector3d.YAxis));

            // Transform the brep
            brep.Transform(planeToXY);
        }

        /// <summary>
        /// 与えられたBrepのbounding boxの面積が最小になるように、XY平面上で回転する。
        /// </summary>
        /// <param name="brep">回転させるBrep</param>
        /// <param name="srf">底面</param>
        /// <returns>
        /// out0: 最も小さかったBox
        /// out1,out2: ベクトルx, y
        /// </returns>
        private static Box GetBoundingBox(Rhino.Geometry.Brep brep, out Vector3d directionX, out Vector3d directionY, Brep srf = null)
        {
            try
            {
                // if it is not supplied
                if (srf == null)
                {
                    srf = GetBiggestPlanarSurface(brep);
                }

                // Compute centroid for future transformations.
                AreaMassProperties massProps = AreaMassProperties.Compute(srf);

                // These are the face's outer naked edges, joined; the longest loop is taken as its
                // outline.
                IEnumerable<Rhino.Geometry.Curve> joinedCurves = Rhino.Geometry.Curve.JoinCurves(srf.DuplicateNakedEdgeCurves(true, false));
                Rhino.Geometry.Curve[] sortedArray = joinedCurves.OrderBy(crv =>
                   crv.GetLength()).Reverse().ToArray();
                // The outline is rebuilt as a degree-1 curve with 10 control points, which gives 9
                // consecutive point pairs, each a candidate X direction along the outline.
                Rhino.Geometry.NurbsCurve longestEdge = sortedArray[0].Rebuild(10, 1, false);

                double minArea = Double.PositiveInfinity;
                Box resBox = new Box();
                Vector3d minDirX = new Vector3d();
                Vector3d minDirY = new Vector3d();
                for (int i=0; i< (longestEdge.Points.Count - 1) ; i++)
                {
                    Point3d pnt = longestEdge.Points[i].Location;
                    Point3d nextPnt = longestEdge.Points[i + 1].Location;
                    Vector3d vecX = new Vector3d(nextPnt - pnt);
                    vecX.Unitize();
                    // dirZ is the face normal turned as in FastOrientToXY, and vecY is vecX turned
                    // 90° about it, so vecX × vecY equals dirZ.
                    Vector3d dirZ = srf.Surfaces[0].NormalAt(0.5, 0.5);
                    if (!srf.Faces[0].OrientationIsReversed)
                    {
                        dirZ *= -1;
                    }
                    Vector3d vecY = new Vector3d(vecX);
                    vecY.Rotate(0.5 * Math.PI, dirZ);
                    // The face's area centroid is the plane origin; it moves the box but doesn't
                    // change its size.
                    Plane plane = new Plane(massProps.Centroid, vecX, vecY);
                    Box tmpBox = GetBoundingBox(brep, plane);
                    // The strict comparison keeps the first of several equal areas.
                    if (minArea > tmpBox.Area)
                    {
                        minArea = tmpBox.Area;
                        resBox = tmpBox;
                        minDirX = vecX;
                        minDirY = vecY;
                    }
                }

                directionX = minDirX;
                directionY = minDirY;


                return resBox;
            }
            catch (Exception)
            {
                // Zero vectors are what orientBrepToXYPlane checks for before it moves anything.
                directionX = Vector3d.Zero;
                directionY = Vector3d.Zero;
                return new Box();
            }
            
        }

        /// <summary>
        /// Brepを指定したplaneで測定したときの長方形Boxを取り出す。
        /// </summary>
        /// <param name="brep">測定対象のBrep</param>
        /// <param name="plane">測定用のPlane</param>
        /// <returns>Box</returns>
        private static Box GetBoundingBox(Rhino.Geometry.Brep brep, Plane plane)
        {
            var box = new Box();
            try
            {
                // The box is expressed in the plane's axes; its bool result is not checked, and an
                // exception leaves the default Box.
                brep.GetBoundingBox(plane, out box);
            } catch (Exception)
            {

            }
            return box;
        }

    }
}
