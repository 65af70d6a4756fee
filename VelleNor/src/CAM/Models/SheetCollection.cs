/*
 * Holds sheets keyed by their id, together with the job-wide bins, milling config, thickness and
 * finish. CreatePath walks every sheet and concatenates their path items and screws. It wraps them
 * with the shared settings in a Path whose nesting and screw flags are both false. The settings
 * are fixed at construction, and only the set of sheets changes afterwards.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelleNor.CAM.Models
{
    /// <summary>
    /// シートのコレクションを格納するコレクションクラス
    /// </summary>
    public class SheetCollection
    {
        /// <summary>
        /// シートの辞書
        /// </summary>
        private readonly Dictionary<int, Sheet> sheets;

        /// <summary>
        /// ビンの配列
        /// </summary>
        public List<Bin> bins { get; private set; }

        /// <summary>
        /// ミリング設定
        /// </summary>
        public MillingConfig millingConfig { get; private set; }

        /// <summary>
        /// 板の厚み
        /// </summary>
        public double thickness { get; private set; }

        /// <summary>
        /// 仕上げの深さ
        /// </summary>
        public Finish finish { get; private set; }

        /// <summary>
        /// SheetCollectionクラスの初期化
        /// </summary>
        /// <param name="_bin">ビンの配列</param>
        /// <param name="_millingConfig">ミリング設定情報</param>
        /// <param name="_thickness">板の厚み</param>
        /// <param name="_finish">仕上げの深さ</param>
        public SheetCollection(List<Bin> _bin, MillingConfig _millingConfig, double _thickness, Finish _finish)
        {
            sheets = new Dictionary<int, Sheet>();
            bins = _bin;
            millingConfig = _millingConfig;
            thickness = _thickness;
            finish = _finish;
        }

        /// <summary>
        /// シートを追加
        /// </summary>
        /// <param name="sheet">追加するシート</param>
        /// <returns>追加に成功したらtrue、既に存在する場合はfalse</returns>
        public bool AddSheet(Sheet sheet)
        {
            // Ids must be unique; a second sheet with an existing id is rejected and the stored
            // one is kept.
            if (sheets.ContainsKey(sheet.id))
            {
                return false;
            }
            sheets.Add(sheet.id, sheet);
            return true;
        }

        /// <summary>
        /// 指定されたIDのシートを取得
        /// </summary>
        /// <param name="id">取得するシートのID</param>
        /// <returns>指定されたIDのシート</returns>
        public Sheet GetSheet(int id)
        {
            // The indexer throws KeyNotFoundException for an id that was never added.
            return sheets[id];
        }

        /// <summary>
        /// すべてのシートを取得
        /// </summary>
        /// <returns>すべてのシート</returns>
        public List<Sheet> GetSheets()
        {
            // Builds a new list on each call, in the dictionary's enumeration order.
            return sheets.Values.ToList();
        }

        /// <summary>
        /// シートコレクションからPathオブジェクトを作成
        /// </summary>
        /// <returns>シートコレクションから生成されたPathオブジェクト</returns>
        public Path CreatePath()
        {
            List<PathItem> pathItems = new List<PathItem>();
            List<Screw> screws = new List<Screw>();
            // Items and screws are appended sheet by sheet in the dictionary's enumeration order,
            // so each sheet's items stay together.
            foreach (int id in sheets.Keys)
            {
                Sheet sheet = sheets[id];
                List<PathItem> sheetPathItems = sheet.ToPathItem();
                pathItems.AddRange(sheetPathItems);
                screws.AddRange(sheet.GetScrews());
            }
            // bins, millingConfig and finish are passed by reference, so the Path shares them with
            // this collection.
            return new Path(pathItems, bins, millingConfig, thickness, screws, finish, false, false);
        }
    }
}
