/*
 * Reports that no car system is ever connected, because the property always returns false.
 */
using IxsaZo.Playback;

namespace IxsaZo.Android
{
    public class CarManager : ICarConnectionDetector
    {
        public bool CarSystemConnected => false;
    }
}
