/*
 * Represents one stock sheet: its id, its size and origin taken from the bounding box of a region
 * curve, and the elements and screws placed on it. ToPathItem asks each element for its outer,
 * inner, pocket and digging paths relative to the sheet origin. It then wraps them in PathItems
 * tagged with the sheet id. The copy constructor, and therefore Clone, shares the element, screw
 * and digging lists with the source sheet.
 */
using VelleNor.CAM.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;


namespace VelleNor.CAM.Models
{
    /// <summary>
    /// シート情報を格納するクラス
    /// </summary>
    public class Sheet:ICloneable
    {
        /// <summary>
        /// シートの識別子
        /// </summary>
        public int id {get;private set;}

        /// <summary>
        /// シートのX方向のサイズ
        /// </summary>
        public int xSize { get; private set; }

        /// <summary>
        /// シートのY方向のサイズ
        /// </summary>
        public int ySize { get; private set; }

        /// <summary>
        /// 部材の配列
        /// </summary>
        private readonly List<IElement> elements = new List<IElement>();

        /// <summary>
        /// スクリューの配列
        /// </summary>
        private readonly List<Screw> screws = new List<Screw>();

        /// <summary>
        /// 掘り込みの配列
        /// </summary>
        private readonly List<Curve> digging = new List<Curve>();

        /// <summary>
        /// シートの原点(部材の原点)
        /// </summary>
        private Point3d position;

        /// <summary>
        /// Sheetクラスの初期化
        /// </summary>
        /// <param name="_id">シートの識別子</param>
        /// <param name="_region">シートを表す曲線</param>
        public Sheet(int _id, Curve _region)
        {
            id = _id;
            // Order does not matter here, since both calls read the region's bounding box
            // independently.
            SetPosition(_region);
            SetSize(_region);
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="sheet">コピー元のシート</param>
        public Sheet(Sheet sheet)
        {
            id = sheet.id;
            xSize = sheet.xSize;
            ySize = sheet.ySize;
            position = sheet.position;
            // The lists are shared, not copied: adding an element or screw to the copy also adds
            // it to the original.
            elements = sheet.elements;
            screws = sheet.screws;
            digging = sheet.digging;
        }

        /// <summary>
        /// シートのサイズを設定
        /// </summary>
        /// <param name="_region">シートを表す曲線</param>
        private void SetSize(Curve _region)
        {
            BoundingBox box = _region.GetBoundingBox(true);
            double x = box.Diagonal.X;
            double y = box.Diagonal.Y;
            // Casting truncates toward zero, so a 1219.8 by 2439.6 box gives 1219 by 2439.
            xSize = (int)x;
            ySize = (int)y;
        }

        /// <summary>
        /// シートの原点座標を設定
        /// </summary>
        /// <param name="_region">シートを表す曲線</param>
        private void SetPosition(Curve _region)
        {
            BoundingBox box = _region.GetBoundingBox(true);
            // Every element path is measured from this minimum corner, including Z for digging
            // paths.
            position = box.Min;
        }

        /// <summary>
        /// シートの原点座標を返す
        /// </summary>
        /// <returns>シートの原点座標</returns>
        public Point3d GetSheetPosition()
        {
            return position;
        }

        /// <summary>
        /// 部材を追加
        /// </summary>
        /// <param name="element">追加する部材</param>
        public void AddElement(IElement element)
        {
            elements.Add(element);
        }

        /// <summary>
        /// スクリューを追加
        /// </summary>
        /// <param name="screw">追加するスクリュー</param>
        public void AddScrew(Screw screw)
        {
            // The passed screw is changed in place to carry this sheet's id before it is stored.
            screw.sheet = id;
            screws.Add(screw);
        }

        /// <summary>
        /// スクリューの一覧を返す
        /// </summary>
        /// <returns>スクリューの一覧</returns>
        public List<Screw> GetScrews()
        {
            // A new list is returned, so callers can add or remove entries without affecting the
            // sheet, but the Screw objects themselves are shared.
            return new List<Screw>(screws);
        }

        /// <summary>
        /// シート情報をPathItemに変換
        /// </summary>
        /// <returns>シート情報を含むPathItemのリスト</returns>
        public List<PathItem> ToPathItem()
        {
            string name = "";
            string label = "";
            int num = 1;
            // One zeroed array, font size 70 and num 1 are shared by every PathItem built here,
            // and name and label stay empty.
            double[] start_point = new double[3];
            double font_size = 70.0;
            double font_angle = 0.0;
            List<PathItem> paths = new List<PathItem>();
            foreach (IElement element in elements)
            {
                PathItem path = new PathItem(name, label, num, start_point, font_size, font_angle, id);
                // A null from these getters is replaced by an empty list; the digging paths below
                // are used exactly as returned.
                List<Coord2d> exPath = element.GetOuterPath(position) ?? new List<Coord2d>();
                List<List<Coord2d>> inPaths = element.GetInnerPaths(position) ?? new List<List<Coord2d>>();
                List<PocketPath> pockets = element.GetPocketPaths(position) ?? new List<PocketPath>();
                List<double> deepnesses = new List<double>();

                if (pockets.Count > 0)
                {
                    // Depths are copied in pocket order, so po_deepness[i] is the depth of
                    // pocket[i].
                    deepnesses = pockets.Select(p => p.deepness).ToList();
                }

                List<List<Coord3d>> singlePaths3d = element.GetDiggingPaths(position);

                path.ex_path = exPath;
                path.in_paths = inPaths;
                path.pocket = pockets;
                path.po_deepness = deepnesses;
                path.single_3d = singlePaths3d;
                paths.Add(path);
            }
            return paths;
        }

        /// <summary>
        /// オブジェクトのコピーを作成
        /// </summary>
        /// <returns>コピーされたオブジェクト</returns>
        public object Clone()
        {
            return new Sheet(this);
        }
    }
}
