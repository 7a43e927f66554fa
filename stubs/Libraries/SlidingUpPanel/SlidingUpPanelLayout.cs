// Stand-in for AndroidSlidingUpPanel's Xamarin binding (Com.Sothree.Slidinguppanel): a plain view group
// that keeps the panel state it is given and raises PanelStateChanged when it changes; touch starts enabled.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Com.Sothree.Slidinguppanel
{
    public class SlidingUpPanelLayout : ViewGroup
    {
        private PanelState panelState = PanelState.Collapsed;

        public SlidingUpPanelLayout(Context context) : base(context) { }
        public SlidingUpPanelLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool TouchEnabled { get; set; } = true;

        public event EventHandler<PanelSlideEventArgs> PanelSlide;
        public event EventHandler<PanelStateChangedEventArgs> PanelStateChanged;

        public PanelState GetPanelState() => panelState;
        /// <summary>
        /// The new state is set and PanelStateChanged is raised at once, with no slide animation
        /// and no PanelSlide events, unlike the library, which animates the panel through a
        /// dragging state.
        /// </summary>
        public void SetPanelState(PanelState state)
        {
            if (state == panelState) return;
            var previous = panelState;
            panelState = state;
            PanelStateChanged?.Invoke(this, new PanelStateChangedEventArgs(this, previous, state));
        }
        public void SetDragView(View dragView) { }

        public sealed class PanelState : Java.Lang.Object
        {
            public static PanelState Expanded { get; } = new PanelState("EXPANDED");
            public static PanelState Collapsed { get; } = new PanelState("COLLAPSED");
            public static PanelState Hidden { get; } = new PanelState("HIDDEN");

            private readonly string name;
            private PanelState(string name) { this.name = name; }
            public override string ToString() => name;
        }

        public class PanelSlideEventArgs : EventArgs
        {
            public PanelSlideEventArgs(View p0, float p1) { P0 = p0; P1 = p1; }
            public View P0 { get; }
            public float P1 { get; }
        }

        public class PanelStateChangedEventArgs : EventArgs
        {
            public PanelStateChangedEventArgs(View p0, PanelState p1, PanelState p2) { P0 = p0; P1 = p1; P2 = p2; }
            public View P0 { get; }
            public PanelState P1 { get; }
            public PanelState P2 { get; }
        }
    }
}
