/*
 * Exposes a PropertyChanged handler; UnregisterCallback is a delegate that receives such a
 * handler.
 */
using System.ComponentModel;

namespace IxsaZo.Support
{
    public delegate void UnregisterCallback(PropertyChangedEventHandler eventHandler);

    public interface IWeakPropertyChangedEventHandler
    {
        PropertyChangedEventHandler Handler { get; }
    }
}
