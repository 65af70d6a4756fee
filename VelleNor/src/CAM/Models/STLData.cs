using Newtonsoft.Json;

namespace VelleNor.CAM.Models
{
    /// <summary>
    /// STLデータを格納するクラス
    /// </summary>
    public class STLData
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty("id")]
        public int id { get; set; }

        /// <summary>
        /// データ
        /// </summary>
        [JsonProperty("data")]
        public string data { get; set; }

        /// <summary>
        /// STLDataオブジェクトを初期化するコンストラクタ
        /// </summary>
        /// <param name="_id">STLデータのID</param>
        /// <param name="_data">STLデータ</param>
        public STLData(int _id, string _data)
        {
            // Both values are stored as given. Nothing here checks that id is unique or that data
            // holds STL content.
            id = _id;
            data = _data;
        }
    }
}
