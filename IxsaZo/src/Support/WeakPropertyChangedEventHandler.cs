/*
 * Subscribes a property-changed handler without keeping the handler's target object alive. It
 * keeps only a weak reference to the target plus a delegate for the handler's method that is not
 * bound to any instance. On each event, the method is called on the target if the target still
 * exists. Once the target has been collected, the unregister callback is called one time with
 * Handler so that the subscription can be removed.
 */
using System;
using System.ComponentModel;

namespace IxsaZo.Support
{
    public class WeakPropertyChangedEventHandler<T> : IWeakPropertyChangedEventHandler where T : class
    {
        private delegate void OpenEventHandler(T @this, object sender, PropertyChangedEventArgs args);

        private readonly WeakReference targetReference;
        private readonly OpenEventHandler openHandler;
        private UnregisterCallback unregisterCallback;

        public WeakPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler, UnregisterCallback unregisterCallback)
        {
            targetReference = new WeakReference(eventHandler.Target);
            // With a null target and an instance method, this creates an open delegate that takes
            // the instance as its first parameter. This means the handler's method must belong to
            // T.
            openHandler = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, eventHandler.Method);
            Handler = Invoke;
            this.unregisterCallback = unregisterCallback;
        }

        public PropertyChangedEventHandler Handler { get; }

        public static implicit operator PropertyChangedEventHandler(WeakPropertyChangedEventHandler<T> weh) => weh.Handler;

        private void Invoke(object sender, PropertyChangedEventArgs e)
        {
            var target = (T)targetReference.Target;
            if (target != null)
            {
                openHandler(target, sender, e);
            }
            else if (unregisterCallback != null)
            {
                unregisterCallback(Handler);
                // Cleared after the first use, so events that still arrive before the removal
                // takes effect don't call the callback again.
                unregisterCallback = null;
            }
        }
    }
}
