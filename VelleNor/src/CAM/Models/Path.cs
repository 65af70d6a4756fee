/*
 * Root object of the JSON document. It gathers the per-part path items, screws, bins, material
 * settings, thickness, finish and two flags, with property names fixed by JsonProperty attributes.
 * The main constructor stamps a fresh PluginInfo, while the copy constructor and Clone carry every
 * reference over, so a clone shares all lists and settings objects with its source.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelleNor.CAM.Models
{
    /// <summary>
    /// パス情報を格納するクラス
    /// </summary>
    public class Path: ICloneable
    {
        /// <summary>
        /// プラグイン情報
        /// </summary>
        [JsonProperty("plugin")]
        public PluginInfo plugin { get; set; }
        
        /// <summary>
        /// パス情報のリスト
        /// </summary>
        [JsonProperty("paths")]
        public List<PathItem> paths { get; set; }
        
        /// <summary>
        /// スクリュー情報のリスト
        /// </summary>
        [JsonProperty("screws")]
        public List<Screw> screws { get; set; }

        /// <summary>
        /// ビン情報のリスト
        /// </summary>
        [JsonProperty("bins")]
        public List<Bin> bins { get; set; }

        /// <summary>
        /// 材料設定
        /// </summary>
        [JsonProperty("material")]
        public MillingConfig material { get; set; }

        /// <summary>
        /// 材料の厚さ
        /// </summary>
        [JsonProperty("thickness")]
        public double thickness { get; set; }

        /// <summary>
        /// 仕上げ設定
        /// </summary>
        [JsonProperty("finish")]
        public Finish finish { get; set; }

        /// <summary>
        /// ネスティング設定
        /// </summary>
        [JsonProperty("nesting")]
        public bool nesting { get; set; }

        /// <summary>
        /// スクリュー設定
        /// </summary>
        [JsonProperty("screw")]
        public bool screw { get; set; }

        /// <summary>
        /// パス情報を初期化するコンストラクタ
        /// </summary>
        /// <param name="_paths">パス情報のリスト</param>
        /// <param name="_bins">ビンのリスト</param>
        /// <param name="_material">ミリング設定</param>
        /// <param name="_thickness">厚さ</param>
        public Path(List<PathItem> _paths, List<Bin> _bins, MillingConfig _material, double _thickness, List<Screw> _screws, Finish _finish, bool _nesting, bool _screw)
        {
            paths = _paths;
            bins = _bins;
            material = _material;
            thickness = _thickness;
            // plugin is not a constructor parameter; every Path built through this constructor
            // gets a new PluginInfo.
            plugin = new PluginInfo();
            screws = _screws;
            finish = _finish;
            nesting = _nesting;
            screw = _screw;
        }

        /// <summary>
        /// Copies references only: paths, bins, screws, material, finish and plugin are the same
        /// objects as in the source, so editing a list through either Path changes both.
        /// </summary>
        public Path(Path path)
        {
            paths = path.paths;
            bins = path.bins;
            material = path.material;
            thickness = path.thickness;
            plugin = path.plugin;
            screws = path.screws;
            finish = path.finish;
            nesting = path.nesting;
            screw = path.screw;
        }

        /// <summary>
        /// Shallow copy through the copy constructor; it returns object as ICloneable requires, so
        /// callers cast back to Path.
        /// </summary>
        public object Clone()
        {
            return new Path(this);
        }

    }
}
