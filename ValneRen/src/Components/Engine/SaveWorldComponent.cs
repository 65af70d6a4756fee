/*
 * Turns each input Brep into a flat panel in a WorldOperator and saves all panels as one JSON
 * file, but only when the boolean input is true. Each Brep is copied, its face domains are
 * normalized, and its largest planar face is taken as the bottom. The copy is then moved so that
 * this face lies on world XY. Its outer loop, hole loops and horizontal pocket faces are written
 * as 2D polylines scaled by UNIT. Finally, the inverse placement is split into a translation and
 * XYZ Euler angles and stored on the panel. Breps with no usable planar bottom are skipped.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using VelleNor.Engine;
using Rhino;
using System.Linq;

namespace ValneRen.Components.Engine
{
    /// <summary>
    /// Axis orders that GetEulerFromRotationMat can decompose into; SolveInstance only uses XYZ.
    /// </summary>
    public enum RotOrder
    {
        XYZ,
        XZY,
        YXZ,
        YZX,
        ZXY,
        ZYX
    }

    public class SaveWorldComponent : GH_Component
    {
        /// <summary>
        /// Every coordinate, thickness and depth is divided by this before it reaches the
        /// WorldOperator; for example, 250 model units become 2.5.
        /// </summary>
        private const int UNIT = 100;
        public SaveWorldComponent()
            : base("SaveWorld", "SaveWorld",
                    "",
                    "TalvidorTools", "Engine")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "Brep", "", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Button", "Button", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var breps = new List<Brep>();
            var button = false;
            DA.GetDataList("Brep", breps);
            DA.GetData("Button", ref button);

            // Nothing is built or saved unless the button input is true.
            if ( !button ) return;
            var op = new WorldOperator();

            // Copies: the board is laid flat in place below, and the input Breps must stay where they are.
            foreach (var brep in breps.Select(b => b?.DuplicateBrep()))
            {
                if (brep == null) continue;

                // uvドメインを正規化する。
                this.NormalizeBrepFaceDomain(brep);


                // 1. 底面を見つけて XY 平面と合わせる
                // 1.1. Brep の底面を探す
                BrepFace bottomFace = this.GetBottomFace(brep);

                // 1.2. XY平面と合わせる
                Plane basePlane;
                // A brep with no planar face leaves bottomFace null and is skipped like one whose
                // bottom face gives no plane.
                if (bottomFace == null || !bottomFace.TryGetPlane(out basePlane)) continue;

                // Evaluating at (0.5, 0.5) gives the middle of the face's parameter space, because
                // NormalizeBrepFaceDomain set both domains to [0,1].
                basePlane.Origin = bottomFace.PointAt(0.5, 0.5);
                Plane targetPlane = Plane.WorldXY;

                // If the body lies on the side opposite the plane normal, the target normal is
                // flipped so the body still ends up at positive Z. For example, a normal of
                // (0,0,-1) with the center 5 above the face gives a dot product of -5, so the
                // target becomes -Z.
                Point3d brepCenter = brep.GetBoundingBox(true).Center;
                if (basePlane.Normal * (brepCenter - basePlane.Origin) < 0)
                {
                    targetPlane = new Plane(targetPlane.Origin, -targetPlane.Normal);
                }
                // This maps the bottom plane onto XY. transformBack later reverses it to recover
                // the original placement.
                Transform transform = Transform.PlaneToPlane(basePlane, targetPlane);
                brep.Transform(transform);

                // バウンディングボックスを計算

                BoundingBox bbox = brep.GetBoundingBox(true);

                // 2. Brep の表面を２Dにして Talvidor パネルに突っ込む
                // 2.0. 輪郭線もろもろ
                Curve bottomOuterLoop = bottomFace.OuterLoop.To3dCurve();
                // The first loop is dropped because the outer loop is taken separately above; the
                // remaining loops become holes.
                var bottomHoleLoops = bottomFace.Loops.Select(loop => loop.To3dCurve()).Skip(1);
                // Pockets are faces whose normal is within about 2.6 degrees of ±Z, excluding the
                // bottom and any face at top height. Depth is measured down from the top: with
                // Max.Z = 20 and a face at Z = 12, the depth is 8, which is written as 0.08. The
                // query is lazy and only runs in the foreach below.
                var pocketFaces = brep.Faces
                         .Where(face => Math.Abs(face.NormalAt(0.5, 0.5) * Vector3d.ZAxis) > 0.999)
                         .Where(face => face != bottomFace)
                         .Where(face => Math.Abs(bbox.Max.Z - face.PointAt(0.5, 0.5).Z) > 0.01)
                         .Select(face => (curve: face.OuterLoop.To3dCurve(), depth: Math.Abs(bbox.Max.Z - face.PointAt(0.5, 0.5).Z))); // depthを含むタプル

                // 2.1. 底面書き込み前の準備
                var bboxZLen = bbox.Diagonal.Z;
                // Panel thickness is the Z extent of the flattened Brep; for example, 18 gives
                // 0.18.
                var panelIndex = op.CreatePanel(bboxZLen / UNIT);

                // Tolerances come from the active Rhino document and control how finely curves are
                // turned into polylines.
                double angleTolerance = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
                double pointTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

                // 2.2. 底面をパネルへ書き込み
                double[] xys = bottomOuterLoop.ToPolyline(pointTolerance, angleTolerance, 0.1, 10000).ToPolyline()
                                    .SelectMany(pt => new double[] { pt.X / UNIT, pt.Y / UNIT })
                                    .ToArray();
                // Each polyline is created, registered with the panel, and only then given a line
                // type, since the type call needs both indices.
                var polyIndex = op.CreatePolyline2d(xys);
                op.RegistPolylineToPanel(panelIndex, polyIndex);
                op.SetLineType_Outer(panelIndex, polyIndex);

                foreach (var curve in bottomHoleLoops)
                {
                    double[] xys2 = curve.ToPolyline(pointTolerance, angleTolerance, 0.1, 10000).ToPolyline()
                                        .SelectMany(pt => new double[] { pt.X / UNIT, pt.Y / UNIT })
                                        .ToArray();
                    uint poly2Index = op.CreatePolyline2d(xys2);
                    op.RegistPolylineToPanel(panelIndex, poly2Index);
                    // Inner loops of the bottom face are marked as holes, not as outer boundaries.
                    op.SetLineType_Hole(panelIndex, poly2Index);
                }
                foreach (var (curve, depth) in pocketFaces)
                {
                    double[] xys2 = curve.ToPolyline(pointTolerance, angleTolerance, 0.1, 10000).ToPolyline()
                                        .SelectMany(pt => new double[] { pt.X / UNIT, pt.Y / UNIT })
                                        .ToArray();
                    uint polyIndx = op.CreatePolyline2d(xys2);
                    op.RegistPolylineToPanel(panelIndex, polyIndx);
                    // Pocket depth is scaled by UNIT like the coordinates.
                    op.SetLineType_Pocket(panelIndex, polyIndx, depth / UNIT);
                }

                // 2.3. パネルメッシュを作る
                op.CreatePanelMesh(panelIndex);


                // 2.4. ポリラインを非表示にする
                op.SetVisibleForPolylinesInPanel(panelIndex, false);

                // 3. Talvidor パネルを3Dに戻して配置する
                // 3.1. 平面を合致させていく
                Transform transformBack = Transform.PlaneToPlane(targetPlane, basePlane);

                // 3.2. 配置先からトランスフォームの値を取り出す（平行移動、回転移動）
                Vector3d translation = new Vector3d();
                Transform rotation = new Transform();
                // The rigid transform is split into translation and rotation with a tolerance of
                // 0.01; the call's return value is not checked.
                transformBack.DecomposeRigid(out translation, out rotation, 0.01);

                // ロール・ピッチ・ヨー算出
                var euler = GetEulerFromRotationMat(rotation, RotOrder.XYZ);

                // 3.3. Talvidor パネルに配置を反映させる
                op.SetPanelPosition(panelIndex, translation.X / UNIT, translation.Y / UNIT, translation.Z / UNIT);
                op.SetPanelRotation(panelIndex, euler.X, euler.Y, euler.Z);

            } // foreach (var brep in breps)

            // 保存: world_gh.json in the Downloads folder of the user running Rhino
            op.Save(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "world_gh.json"));
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this GUID, so changing it breaks existing
            // definitions that use it.
            get { return new Guid("4A1CB6B3-0F96-4412-AA6A-22607A342AD8"); }
        }




        /// <summary>
        /// Forces every face's U and V domains to [0,1], so that the parameter (0.5, 0.5) means the
        /// same thing on every face.
        /// </summary>
        void NormalizeBrepFaceDomain(Rhino.Geometry.Brep brep)
        {
            foreach (Rhino.Geometry.BrepFace face in brep.Faces)
            {
                // 0,1 ドメインに正規化
                face.SetDomain(0, new Interval(0, 1));
                face.SetDomain(1, new Interval(0, 1));
            }
        }

        /// <summary>
        /// Returns the planar face with the largest area; on a tie the first one wins, and the
        /// result is null if no face is planar.
        /// </summary>
        BrepFace GetBottomFace(Brep brep)
        {
            var faces = brep.Faces;
            double area = 0;
            BrepFace resultFace = null;
            foreach (var face in faces)
            {
                var _area = AreaMassProperties.Compute(face).Area;
                if (face.IsPlanar() && _area > area)
                {
                    area = _area;
                    resultFace = face;
                }
            }
            return resultFace;
        }

        // 回転行列 -> XYZオイラー

        /// <summary>
        /// 回転行列からオイラー角度を求める(rad)
        /// </summary>
        /// <param name="rotation">回転行列</param>
        /// <param name="order">回転変換適用順=回転軸</param>
        Vector3d GetEulerFromRotationMat(Transform rotation, RotOrder order)
        {
            // The mNN names are 1-based aliases for Transform's 0-based rotation entries.
            double m11 = rotation.M00; double m12 = rotation.M01; double m13 = rotation.M02;
            double m21 = rotation.M10; double m22 = rotation.M11; double m23 = rotation.M12;
            double m31 = rotation.M20; double m32 = rotation.M21; double m33 = rotation.M22;

            Vector3d euler = new Vector3d();
            switch (order)
            {
                // Y comes from asin(m13). Near ±90 degrees, X and Z rotate about the same axis, so
                // Z is set to 0 and all of that rotation goes into X. For the identity matrix, m13
                // = 0, so X, Y and Z are all 0.
                case RotOrder.XYZ:
                    euler.Y = Math.Asin(m13);
                    if (Math.Abs(m13) < 0.99999)
                    {
                        euler.X = Math.Atan2(-m23, m33);
                        euler.Z = Math.Atan2(-m12, m11);
                    }
                    else
                    {
                        euler.X = Math.Atan2(m32, m22);
                        euler.Z = 0.0;
                    }
                    break;
                case RotOrder.YXZ:
                    euler.X = Math.Asin(-m23);
                    if (Math.Abs(m23) < 0.99999)
                    {
                        euler.Y = Math.Atan2(m13, m33);
                        euler.Z = Math.Atan2(m21, m22);
                    }
                    else
                    {
                        euler.Y = Math.Atan2(-m31, m11);
                        euler.Z = 0.0;
                    }
                    break;
                case RotOrder.ZXY:
                    euler.X = Math.Asin(m32);
                    if (Math.Abs(m32) < 0.99999)
                    {
                        euler.Y = Math.Atan2(-m31, m33);
                        euler.Z = Math.Atan2(-m12, m22);
                    }
                    else
                    {
                        euler.Y = 0.0;
                        euler.Z = Math.Atan2(m21, m11);
                    }
                    break;
                case RotOrder.ZYX:
                    euler.Y = Math.Asin(-m31);
                    if (Math.Abs(m31) < 0.99999)
                    {
                        euler.X = Math.Atan2(m32, m33);
                        euler.Z = Math.Atan2(m21, m11);
                    }
                    else
                    {
                        euler.X = 0;
                        euler.Z = Math.Atan2(-m12, m22);
                    }
                    break;
                case RotOrder.YZX:
                    euler.Z = Math.Asin(m21);
                    if (Math.Abs(m21) < 0.99999)
                    {
                        euler.X = Math.Atan2(-m23, m22);
                        euler.Y = Math.Atan2(-m31, m11);
                    }
                    else
                    {
                        euler.X = 0;
                        euler.Y = Math.Atan2(m13, m33);
                    }
                    break;
                case RotOrder.XZY:
                    euler.Z = Math.Asin(-m12);
                    if (Math.Abs(m12) < 0.99999)
                    {
                        euler.X = Math.Atan2(m32, m22);
                        euler.Y = Math.Atan2(m13, m11);
                    }
                    else
                    {
                        euler.X = Math.Atan2(-m23, m33);
                        euler.Y = 0.0;
                    }
                    break;
                // Every RotOrder value has its own case, so only an out-of-range cast reaches this
                // branch and gets a zero vector.
                default:
                    break;
            }

            // The components hold the angles about each axis in radians.
            return euler;
        }
    }
}
