using VelleNor.CAM.Models;
using Rhino.Geometry;

namespace VelleNor.CAM.Elements
{
    /// <summary>
    /// メッシュ形状の部材を表すクラス
    /// </summary>
    public class MeshElement
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MeshElement()
        {
        }
    }
}
