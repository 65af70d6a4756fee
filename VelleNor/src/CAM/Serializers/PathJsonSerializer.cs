/*
 * Turns any object into indented JSON text with Json.NET, using JsonProperty names on its members.
 */
using System;
using Newtonsoft.Json;

namespace VelleNor.CAM.Serializers
{
    public class PathJsonSerializer : ISerializer
    {
        public PathJsonSerializer()
        {
        }

        public string Serialize(Object data)
        {
            return JsonConvert.SerializeObject(data, Formatting.Indented);
        }
    }
}
