// Stand-in for the outside nesting web service and its result storage: request and result JSON shapes.
// Request keys follow what the NestingJson component sends; result keys follow what
// ShowNestingResultComponent reads.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NestingService
{
    public sealed class Point2
    {
        [JsonProperty("x")] public double X { get; set; }
        [JsonProperty("y")] public double Y { get; set; }

        public Point2() { }
        public Point2(double x, double y) { X = x; Y = y; }
    }

    public sealed class BinSpec
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("width")] public double Width { get; set; }
        [JsonProperty("height")] public double Height { get; set; }
    }

    public sealed class PartOutline
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("points")] public List<Point2> Points { get; set; } = new List<Point2>();
    }

    public sealed class NestingRequestConfig
    {
        // generations, population, spacing and rectpack are accepted and not used.
        [JsonProperty("rotationSteps")] public int RotationSteps { get; set; } = 1;
    }

    public sealed class NestingRequest
    {
        [JsonProperty("bins")] public List<BinSpec> Bins { get; set; }
        [JsonProperty("parts")] public List<PartOutline> Parts { get; set; }
        [JsonProperty("config")] public NestingRequestConfig Config { get; set; }
    }

    public sealed class Placement
    {
        [JsonProperty("bin")] public int Bin { get; set; }
        [JsonProperty("part")] public int Part { get; set; }
        /// <summary>Added after turning the part's points about the origin.</summary>
        [JsonProperty("position")] public Point2 Position { get; set; }
        /// <summary>Counter-clockwise, radians, about the origin.</summary>
        [JsonProperty("rotation")] public double Rotation { get; set; }
    }

    public sealed class NestingResult
    {
        [JsonProperty("bins")] public List<BinSpec> Bins { get; set; } = new List<BinSpec>();
        [JsonProperty("placements")] public List<Placement> Placements { get; set; } = new List<Placement>();
        [JsonProperty("placed")] public List<PartOutline> Placed { get; set; } = new List<PartOutline>();
        [JsonProperty("unplaced")] public List<PartOutline> Unplaced { get; set; } = new List<PartOutline>();
    }
}
