using VelleNor.CAM.Models;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace VelleNor.CAM.Elements
{
    
    /// <summary>
    /// シートに配置する要素(パーツ)を表すクラス
    /// </summary>
    public interface IElement: ICloneable
    {
        /// <summary>
        /// 外側パスを取得する
        /// </summary>
        /// <param name="origin">パスの配置を変更する場合の原点</param>
        /// <returns>外側パス</returns>
        List<Coord2d> GetOuterPath(Point3d origin);

        /// <summary>
        /// 内側パスを取得する
        /// </summary>
        /// <param name="origin">パスの配置を変更する場合の原点</param>
        /// <returns>内側パス</returns>
        List<List<Coord2d>> GetInnerPaths(Point3d origin);

        /// <summary>
        /// ポケットパスを取得する
        /// </summary>
        /// <param name="origin">パスの配置を変更する場合の原点</param>
        /// <returns>ポケットパスのリスト</returns>
        List<PocketPath> GetPocketPaths(Point3d origin);

        /// <summary>
        /// 掘り込みパスを取得する
        /// </summary>
        /// <param name="origin">パスの配置を変更する場合の原点</param>
        /// <returns>掘り込みパスのリスト</returns>
        List<List<Coord3d>> GetDiggingPaths(Point3d origin);
    }
}
