/*
 * Produces the output for a sheet collection in one step. The collection builds a Path, the
 * injected serializer turns it into a JSON string, and the injected sender transmits that string.
 * Every call to Send rebuilds the Path from the collection's current sheets.
 */
using System.IO;
using VelleNor.CAM.Models;
using VelleNor.CAM.Senders;
using VelleNor.CAM.Serializers;

namespace VelleNor.CAM.Main
{
    /// <summary>
    /// 送信クラス
    /// </summary>
    public class TalvidorSend
    {
        /// <summary>
        /// シートコレクションオブジェクト
        /// </summary>
        private readonly SheetCollection sheetCollection;

        /// <summary>
        /// シリアライザオブジェクト
        /// </summary>
        private readonly ISerializer serializer;

        /// <summary>
        /// 送信者オブジェクト
        /// </summary>
        private readonly ISender sender;

        /// <summary>
        /// デバッグモードかどうか
        /// </summary>
        private readonly bool isDebug = false;

        /// <summary>
        /// デバッグ出力ファイルのパス
        /// </summary>
        private readonly string debugPath = "{path}/Debug.json";

        /// <summary>
        /// TalvidorSendのコンストラクタ
        /// </summary>
        /// <param name="_sheetCollection">送信するシートコレクション</param>
        /// <param name="_serializer">シリアライズするためのシリアライザ</param>
        /// <param name="_sender">送信するための送信者</param>
        public TalvidorSend(SheetCollection _sheetCollection, ISerializer _serializer, ISender _sender)
        {
            sheetCollection = _sheetCollection;
            serializer = _serializer;
            sender = _sender;
        }

        /// <summary>
        /// シートコレクションをパスに変換し、送信します
        /// </summary>
        public void Send()
        {
            VelleNor.CAM.Models.Path path = sheetCollection.CreatePath();
            string json = serializer.Serialize(path);
            // With isDebug set, the same JSON is first written to debugPath, replacing any
            // existing file, and is then still sent.
            if (isDebug)
            {
                File.WriteAllText(debugPath, json);
            }
            sender.Send(json);
        }
    }
}
