/*
 * Records where one part landed: the bin id, part and sub-part ids, the offset added to its
 * corners, and a 0 or 90 degree turn.
 */
using VelleNor.CAM.Models;
using Newtonsoft.Json;

namespace ValneRen.RectPack
{
    public struct Placement
    {
        [JsonProperty("bin")]
        public int Bin { get; set; }

        [JsonProperty("part")]
        public int Part { get; set; }
        public int SubPart { get; set; }


        [JsonProperty("position")]
        public Coord2d Position { get; set; }

        [JsonProperty("rotation")]
        public double Rotation { get; set; }

    }
}
