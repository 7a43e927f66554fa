/*
 * Reports, read-only, whether a car system is connected.
 */
namespace IxsaZo.Playback
{
    public interface ICarConnectionDetector
    {
        bool CarSystemConnected
        {
            get;
        }
    }
}
