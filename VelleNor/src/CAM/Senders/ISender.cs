/*
 * Declares a three-value DevType enum and ISender, whose Send method takes one string.
 */
namespace VelleNor.CAM.Senders
{
    public enum DevType
    {
        DEV,
        PROD,
        LAB
    }

    public interface ISender
    {
        void Send(string data);
    }
}
