/*
 * An EditText that turns a compound drawable on its left or right into a clear button. The icon
 * shows only while the field has text, and releasing a touch inside it empties the field.
 * Initialize subscribes the touch, focus and text handlers and takes the drawable already at the
 * icon location as clearDrawable. ClearIconVisible adds or removes that drawable through
 * SetCompoundDrawables. That method is overridden to re-run InitializeIcon, which sizes the
 * drawable and raises the minimum height to fit it.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.Annotations;
using Object = Java.Lang.Object;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.ClearableEditText"), UsedImplicitly]
    public class ClearableEditText : EditText
    {
        public enum Location
        {
            /// <summary>
            /// The values are indices into GetCompoundDrawables, which returns the left, top, right
            /// and bottom drawables in that order, so Left is 0 and Right is 2.
            /// </summary>
            Left, Right = 2
        }

        private Drawable clearDrawable;
        /// <summary>
        /// When this is null, no slot is used and the clear behaviour is off.
        /// </summary>
        private Location? iconLocation = Location.Right;

        public ClearableEditText(Context context) : base(context)
        {
            Initialize();
        }

        public ClearableEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ClearableEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public ClearableEditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        protected ClearableEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public Location IconLocation
        {
            set
            {
                // Once clearDrawable has been captured, changing the location moves the same
                // drawable rather than picking up the one at the new slot.
                iconLocation = value;
                InitializeIcon();
            }
        }

        [CanBeNull]
        private Drawable DisplayedDrawable => iconLocation == null ? null : GetCompoundDrawables()[(int)iconLocation];

        private bool ClearIconVisible
        {
            set
            {
                var isVisible = DisplayedDrawable != null;
                // Returns early when the slot already matches the requested state, which also
                // prevents a loop through the SetCompoundDrawables override.
                if (value == isVisible) return;

                var compoundDrawables = GetCompoundDrawables();
                var clearIconDrawable = value ? clearDrawable : null;

                // Only the slot at iconLocation changes. The other side and the top and bottom
                // drawables are passed back unchanged.
                var left = iconLocation == Location.Left ? clearIconDrawable : compoundDrawables[0];
                var right = iconLocation == Location.Right ? clearIconDrawable : compoundDrawables[2];
                SetCompoundDrawables(left, compoundDrawables[1], right, compoundDrawables[3]);
            }
        }

        public override void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            base.SetCompoundDrawables(left, top, right, bottom);
            // Any drawable change re-runs InitializeIcon so bounds and minimum height stay in
            // step.
            InitializeIcon();
        }

        private void OnTouch(object sender, TouchEventArgs args)
        {
            if (DisplayedDrawable == null)
            {
                // With no icon showing, touches pass through to normal editing.
                args.Handled = false;
                return;
            }

            // Width 400, PaddingRight 16 and a 48 px icon give minX 336. Adding PaddingLeft 16 and
            // 48 gives maxX 400. On the left the area runs from 0 to PaddingLeft plus the icon
            // width.
            var minX = iconLocation == Location.Left ? 0 : Width - PaddingRight - clearDrawable.IntrinsicWidth;
            var maxX = iconLocation == Location.Right ? minX + PaddingLeft + clearDrawable.IntrinsicWidth : PaddingLeft + clearDrawable.IntrinsicWidth;
            var clearButtonArea = new Rect(minX, 0, maxX, Height);

            if (clearButtonArea.Contains((int)args.Event.GetX(), (int)args.Event.GetY()))
            {
                // Down and Move inside the area are consumed as well, so they never reach the text
                // field, but only Up clears the text.
                if (args.Event.Action == MotionEventActions.Up)
                    Text = string.Empty;
                args.Handled = true;
            }
            else
                args.Handled = false;
        }

        private void Initialize()
        {
            Touch += OnTouch;
            // Focus and text changes both recompute whether the icon should show from the current
            // text.
            FocusChange += (s, a) => { ClearIconVisible = !string.IsNullOrEmpty(Text); };
            TextChanged += (s, a) => { ClearIconVisible = !string.IsNullOrEmpty(Text); };
            InitializeIcon();
        }

        private void InitializeIcon()
        {
            if (clearDrawable == null && iconLocation != null)
                clearDrawable = GetCompoundDrawables()[(int)iconLocation];
            if (clearDrawable == null) return;

            // Explicit bounds are needed because SetCompoundDrawables draws a drawable only at the
            // bounds it already has.
            clearDrawable.SetBounds(0, 0, clearDrawable.IntrinsicWidth, clearDrawable.IntrinsicHeight);
            // Paddings of 8 and 8 around a 48 px icon require a minimum height of 64.
            var minimumHeight = PaddingTop + clearDrawable.IntrinsicHeight + PaddingBottom;
            if (SuggestedMinimumHeight < minimumHeight)
                SetMinimumHeight(minimumHeight);
        }
    }
}
