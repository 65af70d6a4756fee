using Newtonsoft.Json;
using System.Collections.Generic;

namespace VelleNor.CAM.Models
{
    /// <summary>
    /// ポケットパスを格納するクラス
    /// </summary>
    public class PocketPath
    {
        /// <summary>
        /// 外部ポケット
        /// </summary>
        [JsonProperty("ex_pocket")]
        public List<Coord2d> ex_pocket { get; set; }
        
        /// <summary>
        /// 内部ポケット
        /// </summary>
        [JsonProperty("in_pocket")]
        public List<List<Coord2d>> in_pocket { get; set; }
        
        /// <summary>
        /// ポケットの深さ
        /// </summary>
        [JsonProperty("deepness")]
        public double deepness { get; set; }

        /// <summary>
        /// ポケットパスのコンストラクタ
        /// </summary>
        /// <param name="ex_pocket">ポケットの外側パス</param>
        /// <param name="in_pocket">ポケットの内側パス</param>
        /// <param name="deepness">ポケットの深さ</param>
        public PocketPath(List<Coord2d> ex_pocket, List<List<Coord2d>> in_pocket, double deepness)
        {
            // Both lists are kept by reference. BrepElement sets deepness to the distance below
            // the part's top, truncated to two decimals, for example 12.349 becomes 12.34.
            this.ex_pocket = ex_pocket;
            this.in_pocket = in_pocket;
            this.deepness = deepness;
        }
    }
}
