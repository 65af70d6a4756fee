/*
 * Holds one part's entry in the output JSON. It carries naming and label settings, plus the part's
 * outer path, hole paths, pockets with their depths, and 3D digging paths. The constructor takes
 * only the scalar fields and gives every list an empty instance, so any list that is never filled
 * serializes as an empty array rather than null. Sheet.ToPathItem builds one item per element and
 * then replaces ex_path, in_paths, pocket, po_deepness and single_3d.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VelleNor.CAM.Models
{
    /// <summary>
    /// パス項目を格納するクラス
    /// </summary>
    public class PathItem
    {
        /// <summary>
        /// パス名
        /// </summary>
        [JsonProperty("name")]
        public string name { get; set; }

        /// <summary>
        /// ラベル
        /// </summary>
        [JsonProperty("label")]
        public string label { get; set; }

        /// <summary>
        /// パス番号
        /// </summary>
        [JsonProperty("num")]
        public int num { get; set; }

        /// <summary>
        /// 開始点
        /// </summary>
        [JsonProperty("start_point")]
        public double[] start_point { get; set; }

        /// <summary>
        /// フォントサイズ
        /// </summary>
        [JsonProperty("font_size")]
        public double font_size { get; set; }

        /// <summary>
        /// フォント角度
        /// </summary>
        [JsonProperty("font_angle")]
        public double font_angle { get; set; }

        /// <summary>
        /// シート番号
        /// </summary>
        [JsonProperty("sheet")]
        public int sheet { get; set; }

        /// <summary>
        /// 外部パス
        /// </summary>
        [JsonProperty("ex_path")]
        public List<Coord2d> ex_path { get; set; }

        /// <summary>
        /// 内部パス
        /// </summary>
        [JsonProperty("in_paths")]
        public List<List<Coord2d>> in_paths { get; set; }

        /// <summary>
        /// ポケットパス一覧
        /// </summary>
        [JsonProperty("pocket")]
        public List<PocketPath> pocket { get; set; }

        /// <summary>
        /// 深さの配列
        /// </summary>
        [JsonProperty("po_deepness")]
        public List<double> po_deepness { get; set; }

        /// <summary>
        /// 単一パスの配列
        /// </summary>
        [JsonProperty("single_paths")]
        public List<List<Coord2d>> single_paths { get; set; }

        /// <summary>
        /// 3Dの単一深さの配列
        /// </summary>
        [JsonProperty("single_deepness")]
        public List<double> single_deepness { get; set; }

        /// <summary>
        /// 3次元座標の配列
        /// </summary>
        [JsonProperty("single_3d")]
        public List<List<Coord3d>> single_3d { get; set; }

        /// <summary>
        /// STLデータのリスト
        /// </summary>
        [JsonProperty("stl")]
        public List<STLData> stl { get; set; }

        /// <summary>
        /// PathItemオブジェクトを初期化するコンストラクタ
        /// </summary>
        /// <param name="_name">パス名</param>
        /// <param name="_label">ラベル</param>
        /// <param name="_num">パス番号</param>
        /// <param name="_start_point">開始点の座標配列</param>
        /// <param name="_font_size">フォントサイズ</param>
        /// <param name="_font_angle">フォント角度</param>
        /// <param name="_sheet">シート番号</param>
        public PathItem(string _name, string _label, int _num, double[] _start_point, double _font_size, double _font_angle, int _sheet)
        {
            this.name = _name;
            this.label = _label;
            this.num = _num;
            // The array is stored as passed, not copied; Sheet.ToPathItem hands the same array to
            // every item it creates, so writing into one item's start_point changes all of them.
            this.start_point = _start_point;
            this.font_size = _font_size;
            this.font_angle = _font_angle;
            this.ex_path = new List<Coord2d>();
            this.in_paths = new List<List<Coord2d>>();
            this.pocket = new List<PocketPath>();
            // Sheet.ToPathItem fills this with each pocket's deepness in pocket order, so index i
            // matches pocket[i].
            this.po_deepness = new List<double>();
            this.single_paths = new List<List<Coord2d>>();
            this.single_deepness = new List<double>();
            // single_3d receives the element's digging paths, while single_paths and
            // single_deepness stay empty as set here when built by Sheet.ToPathItem.
            this.single_3d = new List<List<Coord3d>>();
            this.stl = new List<STLData>();
            // sheet carries the owning Sheet's id, the same value Sheet.AddScrew stamps on screws.
            this.sheet = _sheet;
        }
    }
}
