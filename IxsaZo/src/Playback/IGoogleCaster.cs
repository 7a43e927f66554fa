/*
 * Cast track-player provider exposing ReadyToCast, with property change notifications.
 */
using System.ComponentModel;

namespace IxsaZo.Playback
{
    public interface IGoogleCaster : ITrackPlayerProvider, INotifyPropertyChanged
    {
        bool ReadyToCast { get; }
    }
}
