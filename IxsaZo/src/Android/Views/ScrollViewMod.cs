/*
 * A ScrollView that raises ScrollChanged after every scroll position change. It also raises
 * ScrollReachedBottom when the last child's bottom edge, minus the view height, plus ScrollY comes
 * to zero. Both events carry empty EventArgs, so listeners read positions from the view itself.
 */
using System;
using IxsaZo.Annotations;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.ScrollViewMod")]
    [UsedImplicitly]
    public class ScrollViewMod : ScrollView
    {
        #region constructors

        public ScrollViewMod(Context context) : base(context)
        {
        }

        public ScrollViewMod(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ScrollViewMod(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ScrollViewMod(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(
            context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ScrollViewMod(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion

        public event ScrollChangedEventHandler ScrollChanged;

        public delegate void ScrollChangedEventHandler(object sender, EventArgs e);

        public event ScrollReachedBottomEventHandler ScrollReachedBottom;

        public delegate void ScrollReachedBottomEventHandler(object sender, EventArgs e);

        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);

            ScrollChanged?.Invoke(this, new EventArgs());

            // A child's Bottom is in the scroll view's own coordinates and does not change with
            // scrolling. A last child ending at 800 in an 800 px high view meets the check at
            // ScrollY 0. The check runs on every change, so the event can fire repeatedly.
            if (GetChildAt(ChildCount - 1).Bottom - Height + ScrollY == 0)
            {
                ScrollReachedBottom?.Invoke(this, new EventArgs());
            }
        }
    }
}
