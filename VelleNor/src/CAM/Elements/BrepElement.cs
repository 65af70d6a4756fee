/*
 * Turns a Brep part into machining contours, expressed relative to a caller-supplied origin. The
 * Brep is split into single-face Breps. Faces whose centre lies within 0.1 of the lowest Z are
 * joined into a bottom surface, whose naked edges give the outer cut and the holes.
 * Near-horizontal faces lying strictly between bottom and top become pockets, each with a depth
 * measured down from the top. Curves added through AddDiggingCurve(s) are kept separately and
 * emitted as 3D point lists. Every boundary goes through ConvertToPolyline, and each public getter
 * recomputes its result from the stored geometry on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelleNor.CAM.Models;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;

namespace VelleNor.CAM.Elements
{
    /// <summary>
    /// Breps形状の部材を表すクラス
    /// </summary>
    public class BrepElement : IElement
    {
        /// <summary>
        /// Solid read by every path getter; faces are always taken from a duplicate of it, so the
        /// getters leave it as it is.
        /// </summary>
        private readonly Brep brep;
        /// <summary>
        /// Curves for 3D digging, stored as given and converted only when GetDiggingPaths runs;
        /// Clone replaces this list with duplicated curves.
        /// </summary>
        private List<Curve> diggingCurves;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_brep">Breps形状の部材</param>
        public BrepElement(Brep _brep)
        {
            brep = _brep;
            diggingCurves = new List<Curve>();
        }

        /// <summary>
        /// 掘り込みカーブを追加する
        /// </summary>
        /// <param name="curve">追加する曲線</param>
        public void AddDiggingCurve(Curve curve)
        {
            // Curves are stored as given, so adding the same curve twice produces two identical
            // digging paths.
            diggingCurves.Add(curve);
        }

        /// <summary>
        /// 掘り込みカーブを複数追加する
        /// </summary>
        /// <param name="curves">追加する曲線のリスト</param>
        public void AddDiggingCurves(List<Curve> curves)
        {
            diggingCurves.AddRange(curves);
        }

        /// <summary>
        /// 内側パスを取得する
        /// </summary>
        /// <param name="origin">配置向きを変更する場合の原点</param>
        /// <returns>内側パスの座標リスト</returns>
        public List<List<Coord2d>> GetInnerPaths(Point3d origin)
        {
            // Holes are taken as the inner naked edges of the joined bottom surface; null means no
            // face of the part lies at its lowest Z.
            Brep bottomSurface = GetBottomSurface(brep);
            if (bottomSurface == null)
            {
                return null;
            }

            // both:false with outside:false requests only inner naked edges, that is, the
            // boundaries of holes in the bottom surface.
            List<PolylineCurve> polylineCurves = GetPolylineCurvesFromBrep(bottomSurface, both:false, outside:false);
            if (polylineCurves.Count == 0)
            {
                return null;
            }
            List<List<Coord2d>> innerPaths = new List<List<Coord2d>>();
            for (int i = 0; i < polylineCurves.Count; i++)
            {
                PolylineCurve curve = polylineCurves[i];
                List<Coord2d> path = new List<Coord2d>();
                for (int j = 0; j < curve.PointCount; j++)
                {
                    Point3d point = curve.Point(j);
                    Coord2d coord = new Coord2d(point.X - origin.X, point.Y - origin.Y);
                    // Only the first point may lie within 0.1 of the start, which drops a closed
                    // polyline's repeated end point; for example
                    // (0,0),(100,0),(100,50),(0,50),(0,0) yields four coordinates.
                    if (j == 0 || point.DistanceTo(curve.Point(0)) >= 0.1)
                    {
                        path.Add(coord);
                    }
                }
                innerPaths.Add(path);
            }
            return innerPaths;
        }

        /// <summary>
        /// 外側パスを取得する
        /// </summary>
        /// <param name="origin">配置向きを変更する場合の原点</param>
        /// <returns>外側パスの座標リスト</returns>
        public List<Coord2d> GetOuterPath(Point3d origin)
        {
            Brep bottomSurface = GetBottomSurface(brep);
            if (bottomSurface == null)
            {
                return null;
            }

            // outside:true selects only outer naked edges; if the bottom surface yields several
            // joined outer loops, only the first is used below.
            List<PolylineCurve> polylineCurves = GetPolylineCurvesFromBrep(bottomSurface, both: false, outside:true);
            if (polylineCurves.Count == 0)
            {
                // Unlike the other getters, this one reports an empty result to the user before
                // returning null.
                Dialogs.ShowMessage("アウトラインを抽出できません。", "エラー");
                return null;
            }
            PolylineCurve outerPolyline = polylineCurves[0];
            List<Coord2d> outerPath = new List<Coord2d>();
            for (int i = 0; i < outerPolyline.PointCount; i++)
            {
                Point3d point = outerPolyline.Point(i);
                Coord2d coord = new Coord2d(point.X - origin.X, point.Y - origin.Y);
                if (i == 0 || point.DistanceTo(outerPolyline.Point(0)) >= 0.1)
                {
                    outerPath.Add(coord);
                }
            }
            return outerPath;
        }

        /// <summary>
        /// ポケットパスを取得する
        /// </summary>
        /// <param name="origin">配置向きを変更する場合の原点</param>
        /// <returns>ポケットパスの情報</returns>
        public List<PocketPath> GetPocketPaths(Point3d origin)
        {
            List<double> topHeights;
            // topHeights is filled in the same order as the returned Breps, so index i pairs a
            // pocket floor with its depth.
            List<Brep> topSurfaces = GetTopSurfaces(brep, out topHeights);
            if (topSurfaces == null)
            {
                return null;
            }
            List<PocketPath> pockets = new List<PocketPath>();

            for (int i = 0; i < topHeights.Count; i++)
            {
                double topHeight = topHeights[i];
                Brep topSurface = topSurfaces[i];
                // Joined floors with an area under 1 square unit are ignored, together with their
                // depth.
                if (topSurface.GetArea() < 1)
                {
                    continue;
                }

                // The pocket outline is the first outer loop of the floor; a floor with no outer
                // loop is skipped.
                List<PolylineCurve> outerPolylineCurves = GetPolylineCurvesFromBrep(topSurface, both: false, outside: true);
                if (outerPolylineCurves.Count == 0)
                {
                    continue;
                }

                PolylineCurve outer = outerPolylineCurves[0];
                List<Coord2d> outerPath = new List<Coord2d>();
                for (int j = 0; j < outer.PointCount; j++)
                {
                    Point3d point = outer.Point(j);
                    Coord2d coord = new Coord2d(point.X - origin.X, point.Y - origin.Y);
                    if (j == 0 || point.DistanceTo(outer.Point(0)) >= 0.1)
                    {
                        outerPath.Add(coord);
                    }
                }

                // Islands inside the pocket floor become in_pocket paths, with the same near-start
                // filtering as the outer loop.
                List<PolylineCurve> polylineCurves = GetPolylineCurvesFromBrep(topSurface, false, false);
                List<List<Coord2d>> innerPaths = new List<List<Coord2d>>();
                for (int j = 0; j < polylineCurves.Count; j++)
                {
                    PolylineCurve curve = polylineCurves[j];
                    List<Coord2d> path = new List<Coord2d>();
                    for (int k = 0; k < curve.PointCount; k++)
                    {
                        Point3d point = curve.Point(k);
                        Coord2d coord = new Coord2d(point.X - origin.X, point.Y - origin.Y);
                        if (k == 0 || point.DistanceTo(curve.Point(0)) >= 0.1)
                        {
                            path.Add(coord);
                        }
                    }
                    innerPaths.Add(path);
                }

                // deepness is the rounded distance from the part's top down to this floor's
                // centroid.
                PocketPath pocketPath = new PocketPath(outerPath, innerPaths, topHeight);
                pockets.Add(pocketPath);
            }
            return pockets;
        }

        /// <summary>
        /// 掘り込みパスを取得する
        /// </summary>
        /// <param name="origin">配置向きを変更する場合の原点</param>
        /// <returns>掘り込みパスの座標情報</returns>
        public List<List<Coord3d>> GetDiggingPaths(Point3d origin)
        {
            List<List<Coord3d>> paths = new List<List<Coord3d>>();
            foreach (Curve curve in diggingCurves)
            {
                // On a conversion error ConvertToPolyline returns an empty PolylineCurve, which
                // the point-count check below then skips.
                PolylineCurve polyline = ConvertToPolyline(curve);
                if (polyline == null)
                {
                    continue;
                }
                if (polyline.PointCount < 2)
                {
                    continue;
                }
                List<Coord3d> path = new List<Coord3d>();
                for (int i = 0; i < polyline.PointCount; i++)
                {
                    Point3d point = polyline.Point(i);
                    // Unlike the 2D getters, Z is shifted by the origin too and no points are
                    // filtered, so a closed curve keeps its repeated end point.
                    Coord3d coord = new Coord3d(point.X - origin.X, point.Y - origin.Y, point.Z - origin.Z);
                    path.Add(coord);
                }
                paths.Add(path);
            }
            return paths;
        }

        /// <summary>
        /// 素材の最下面を取得する
        /// </summary>
        /// <param name="brep">取得元のブレップ</param>
        /// <returns>素材の最下面のブレップ</returns>
        private Brep GetBottomSurface(Brep brep)
        {
            // true requests an accurate box, so the Z comparisons below use the real extents.
            BoundingBox box = brep.GetBoundingBox(true);
            List<Brep> faces = GetBrepFaces(brep);
            List<Brep> bottomSurfaces = new List<Brep>();
            for (int i = 0; i < faces.Count; i++)
            {
                Brep face = faces[i];
                BoundingBox faceBox = face.GetBoundingBox(true);
                // The test uses the centre of each face's box, so a face counts as bottom when
                // that centre's Z is within 0.1 of the part's minimum Z.
                if (Math.Abs(box.Min.Z - faceBox.Center.Z) < 0.1)
                {
                    bottomSurfaces.Add(face);
                }
            }
            if (bottomSurfaces.Count == 0)
            {
                return null;
            }
            // Only the first Brep from the 0.01 join is kept; bottom faces that do not join into
            // it are not used.
            return Brep.JoinBreps(bottomSurfaces, 0.01)[0];
        }


        /// <summary>
        /// 素材の上面を取得する
        /// </summary>
        /// <param name="brep">取得元のブレップ</param>
        /// <param name="topHeights">上面の高さのリスト</param>
        /// <returns>上面のブレップのリスト</returns>
        private List<Brep> GetTopSurfaces(Brep brep, out List<double> topHeights)
        {
            BoundingBox box = brep.GetBoundingBox(true);
            List<Brep> faces = GetBrepFaces(brep);
            topHeights = new List<double>();
            List<Brep> topSurfaces = new List<Brep>();
            for (int i = 0; i < faces.Count; i++)
            {
                Brep face = faces[i];
                BoundingBox faceBox = face.GetBoundingBox(true);
                // A face qualifies as a pocket floor only if its centre is more than 0.1 away from
                // both the lowest and the highest Z of the part.
                var isNotBottom = Math.Abs(box.Min.Z - faceBox.Center.Z) > 0.1;
                // Vector3d.Multiply of two vectors is their dot product; for a unit normal at
                // surface parameter (0.5, 0.5), a value above 0.5 means within 60 degrees of the Z
                // axis, pointing up or down.
                var isHorizontal = Math.Abs(Vector3d.Multiply(face.Surfaces[0].NormalAt(0.5, 0.5), Vector3d.ZAxis)) > 0.5;
                var isNotTop = Math.Abs(box.Max.Z - faceBox.Center.Z) > 0.1;
                if (isHorizontal && isNotTop && isNotBottom)
                {
                    topSurfaces.Add(face);
                }
            }
            if (topSurfaces.Count == 0)
            {
                return null;
            }
            // Adjacent floor faces join into one Brep, so one PocketPath is produced per connected
            // floor region rather than per face.
            List<Brep> joinTopSurfaces = Brep.JoinBreps(topSurfaces, 0.01).ToList();
            foreach (Brep topSurface in joinTopSurfaces)
            {
                Point3d centroid = AreaMassProperties.Compute(topSurface).Centroid;
                // Depth is measured from the part's top and rounded to two decimals. For
                // example, top 18.0 and centroid 5.6789 give 12.3211, which becomes 12.32.
                double topHeight = Math.Round((box.Max.Z - centroid.Z) * 100.0) / 100.0;
                topHeights.Add(topHeight);
            }
            return joinTopSurfaces;
        }

        /// <summary>
        /// ブレップの面を取得
        /// </summary>
        /// <param name="inputBrep">取得するブレップ</param>
        /// <returns>ブレップの面のリスト</returns>
        private List<Brep> GetBrepFaces(Brep inputBrep)
        {
            // Faces are extracted from this duplicate rather than from the Brep passed in.
            Brep duplicated = inputBrep.Duplicate() as Brep;
            Rhino.Geometry.Collections.BrepFaceList faces = duplicated.Faces;
            List<Brep> breps = new List<Brep>();
            try
            {
                foreach (BrepFace face in faces)
                {
                    // If ExtractFace returns null, the face's parent Brep is added in its place.
                    Brep brep = faces.ExtractFace(face.FaceIndex) ?? face.Brep;
                    breps.Add(brep);
                }
            }
            catch (Exception e)
            {
                // On failure the faces gathered up to that point are still returned, so callers
                // may receive a partial list.
                Dialogs.ShowMessage("部材から面を取得できませんでした。\n" + e.ToString(), "エラー");
            }
            return breps;
        }

        /// <summary>
        /// ブレップからポリラインを取得
        /// </summary>
        /// <param name="brep">取得するブレップ</param>
        /// <param name="both">外周と輪郭の両方を取得するかどうか</param>
        /// <param name="outside">外周のみを取得する場合はtrue</param>
        /// <returns>ポリライン</returns>
        private List<PolylineCurve> GetPolylineCurvesFromBrep(Brep brep, bool both, bool outside)
        {
            List<PolylineCurve> polylines = new List<PolylineCurve>();
            try
            {
                Curve[] boundaries;
                // DuplicateNakedEdgeCurves takes (outer, inner): both requests every naked edge,
                // outside requests outer loops only, and the remaining case requests inner loops
                // only.
                if (both)
                {
                    boundaries = brep.DuplicateNakedEdgeCurves(true, true);
                }
                else if (outside)
                {
                    boundaries = brep.DuplicateNakedEdgeCurves(true, false);
                }
                else
                {
                    boundaries = brep.DuplicateNakedEdgeCurves(false, true);
                }
                
                // Edges are joined into loops first, so each loop becomes a single polyline.
                boundaries = Curve.JoinCurves(boundaries);
                foreach (Curve boundary in boundaries)
                {
                    PolylineCurve polylineCurve = ConvertToPolyline(boundary);
                    polylines.Add(polylineCurve);
                }
                // A second join merges polylines that meet end to end into single curves.
                Curve[] joinPolies = Curve.JoinCurves(polylines);
                polylines = new List<PolylineCurve>();
                foreach(Curve curve in joinPolies)
                {
                    polylines.Add(curve as PolylineCurve);
                }
            }
            catch (Exception e)
            {
                // The error is shown and whatever list polylines holds at that moment is returned.
                Dialogs.ShowMessage("サーフェスからポリラインを取得できませんでした。\n" + e.ToString(), "エラー");
            }
            return polylines;
        }

        /// <summary>
        /// 曲線をポリラインに変換
        /// </summary>
        /// <param name="crv">変換する曲線</param>
        /// <returns>ポリライン</returns>
        private PolylineCurve ConvertToPolyline(Curve crv)
        {
            try
            {
                List<Curve> curves = new List<Curve>();
                List<double> discontinuities = new List<double>();
                double t0 = crv.Domain.Min;
                double t1 = crv.Domain.Max;
                bool ret = true;
                // Walks the domain collecting each parameter where the curve is not G-smooth; each
                // hit becomes the new start so the search continues past it, and the loop stops
                // when no more are found.
                while (ret)
                {
                    ret = crv.GetNextDiscontinuity(Continuity.Gsmooth_continuous, t0, t1, out double t);
                    if (!RhinoMath.IsValidDouble(t)) t = 0;
                    if (ret)
                    {
                        t0 = t;
                        discontinuities.Add(t);
                    }
                }
                // Splitting at those parameters makes each piece smooth, so the corners become
                // exact polyline vertices; an empty split result falls back to the whole curve.
                Curve[] split = crv.Split(discontinuities);
                if (split.Length == 0) curves.Add(crv);
                else curves.AddRange(split);
                List<PolylineCurve> pList = new List<PolylineCurve>();
                foreach (Curve curve in curves)
                {
                    // Each piece is approximated within the active document's absolute and angle
                    // tolerances, with segment lengths between 0.1 and 1000.
                    PolylineCurve polylineCurve = curve.ToPolyline(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians, 0.1, 1000);
                    pList.Add(polylineCurve);
                }
                // The pieces are joined again and only the first joined curve is returned.
                Curve[] crvs = Curve.JoinCurves(pList);
                pList = new List<PolylineCurve>();
                foreach (Curve curve in crvs)
                {
                    pList.Add(curve as PolylineCurve);
                }
                return pList[0];
            }
            catch (Exception e)
            {
                Dialogs.ShowMessage("曲線をポリラインに変換できませんでした。\n" + e.ToString(), "エラー");
                // On failure an empty PolylineCurve is returned rather than null, so callers see
                // zero points.
                return new PolylineCurve();
            }
        }

        /// <summary>
        /// オブジェクトのコピーを作成
        /// </summary>
        /// <returns>コピーされたオブジェクト</returns>
        public object Clone()
        {
            // The Brep and each digging curve are duplicated, so the clone shares no geometry with
            // this element; the object initializer can set the private list because it runs inside
            // the class.
            return new BrepElement(brep.DuplicateBrep())
            {
                diggingCurves = diggingCurves.Select(x => x.DuplicateCurve()).ToList()
            };
        }
    }
}
