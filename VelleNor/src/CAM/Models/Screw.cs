using Newtonsoft.Json;
using System.Collections.Generic;

namespace VelleNor.CAM.Models
{
    /// <summary>
    /// ねじの情報を格納するクラス
    /// </summary>
    public class Screw
    {
        /// <summary>
        /// ねじのシート
        /// </summary>
        [JsonProperty("sheet")]
        public int sheet { get; set; }
        
        /// <summary>
        /// ねじの位置（2D座標）
        /// </summary>
        [JsonProperty("position")]
        public List<Coord2d> position { get; set; }

        /// <summary>
        /// ねじの初期化
        /// </summary>
        /// <param name="_position">位置情報</param>
        public Screw(List<Coord2d> _position)
        {
            position = _position;
            // -1 marks a screw that is not yet on a sheet. Sheet.AddScrew overwrites it with that
            // sheet's id.
            sheet = -1;
        }
    }
}
