/*
 * Declares ISerializer, whose Serialize method turns any object into a string.
 */
namespace VelleNor.CAM.Serializers
{
    public interface ISerializer
    {
        string Serialize(object data);
    }
}
