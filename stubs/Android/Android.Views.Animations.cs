// Stand-in for Mono.Android's Android.Views.Animations namespace, plain bodies.
using System;
using Android.Runtime;

namespace Android.Views.Animations
{
    public class Transformation : Java.Lang.Object
    {
    }

    public abstract class Animation : Java.Lang.Object
    {
        protected Animation() { }
        protected Animation(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public long Duration { get; set; }
        public IInterpolator Interpolator { get; set; }
        /// <summary>
        /// Never raised, since nothing here runs an animation; Android raises it when one ends.
        /// </summary>
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t) { }
        public virtual bool WillChangeBounds() => false;
    }

    public interface IInterpolator : Android.Animation.ITimeInterpolator
    {
    }

    public class CycleInterpolator : Java.Lang.Object, IInterpolator
    {
        public CycleInterpolator(float cycles) { }
    }

    public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
    }
}
