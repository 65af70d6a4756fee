using Newtonsoft.Json;

namespace VelleNor.CAM.Models
{
    /// <summary>
    /// プラグイン情報を格納するクラス
    /// </summary>
    public class PluginInfo
    {
        /// <summary>
        /// バージョン情報
        /// </summary>
        public string version { get; set; }
        
        /// <summary>
        /// プラットフォーム情報
        /// </summary>
        public string platform { get; set; }

        /// <summary>
        /// PluginInfoを初期化するコンストラクタ
        /// </summary>
        public PluginInfo()
        {
            // Every Path built by its main constructor sends these fixed strings. Changing them
            // here changes what the receiver sees for all output.
            this.version = "3.4.2";
            this.platform = "Rhinoceros";
        }
    }
}
