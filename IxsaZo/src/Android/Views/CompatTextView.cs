/*
 * Lets a text view's start, end, left, right, top and bottom compound drawables be set from its
 * own styleable layout attributes. The three constructors that take an attribute set call Init,
 * which reads the drawables in one of two ways depending on the platform version, then applies
 * them to the view. When the platform number is 21 or lower, each drawable is read as a resource
 * ID and loaded through AppCompatResources instead of being read straight from the typed array.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using IxsaZo.Annotations;

namespace IxsaZo.Android.Views
{
    /// <summary>
    /// Used on 5.0 and below they won't respect the drawables in res/values-v21 because they all
    /// point to the same ID resource.
    /// </summary>
    [Register("ixsazo.CompatTextView"), UsedImplicitly]
    public class CompatTextView : TextView
    {
        /// <summary>
        /// Used by the Xamarin runtime to wrap an existing Java peer; no attributes are read here.
        /// </summary>
        protected CompatTextView(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// Built from code with no attribute set, so Init is not called and no compound drawables
        /// are applied.
        /// </summary>
        public CompatTextView(Context context) : base(context) { }


        public CompatTextView(Context context, IAttributeSet attrs) : base(context, attrs) => Init(context, attrs);

        public CompatTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Init(context, attrs);

        public CompatTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) => Init(context, attrs);

        /// <summary>
        /// Reads the six drawables from the attributes, applies them, and recycles the typed array.
        /// </summary>
        private void Init(Context context, IAttributeSet attrs)
        {
            // Without an attribute set there is nothing to read, so the view keeps the base class
            // drawables.
            if (attrs == null)
                return;

            // The typed array must be recycled once all values are read, which happens at the end
            // of this method.
            TypedArray a = context.ObtainStyledAttributes(attrs, Resource.Styleable.CompatTextView);
            Drawable compoundDrawableStart = null;
            Drawable compoundDrawableEnd = null;
            Drawable compoundDrawableLeft = null;
            Drawable compoundDrawableRight = null;
            Drawable compoundDrawableTop = null;
            Drawable compoundDrawableBottom = null;

            // The check is strictly greater than 21, so API level 21 itself takes the resource ID
            // path below.
            if ((int)Build.VERSION.SdkInt > 21)
            {
                // Each drawable uses the same styleable index in both branches: 4 start, 1 end, 2
                // left, 3 right, 5 top, 0 bottom.
                compoundDrawableStart = a.GetDrawable(4);
                compoundDrawableEnd = a.GetDrawable(1);
                compoundDrawableLeft = a.GetDrawable(2);
                compoundDrawableRight = a.GetDrawable(3);
                compoundDrawableTop = a.GetDrawable(5);
                compoundDrawableBottom = a.GetDrawable(0);
            }
            else
            {
                // A value of -1 marks an attribute that is not set, and the drawable then stays
                // null.
                int compoundDrawableStartResId = a.GetResourceId(4, -1);
                int compoundDrawableEndResId = a.GetResourceId(1, -1);
                int compoundDrawableLeftResId = a.GetResourceId(2, -1);
                int compoundDrawableRightResId = a.GetResourceId(3, -1);
                int compoundDrawableTopResId = a.GetResourceId(5, -1);
                int compoundDrawableBottomResId = a.GetResourceId(0, -1);

                // AppCompatResources loads the drawable for the given context, which also handles
                // vector drawables on older platforms.
                if (compoundDrawableStartResId != -1)
                    compoundDrawableStart = global::Android.Support.V7.Content.Res.AppCompatResources.GetDrawable(context, compoundDrawableStartResId);
                if (compoundDrawableEndResId != -1)
                    compoundDrawableEnd = global::Android.Support.V7.Content.Res.AppCompatResources.GetDrawable(context, compoundDrawableEndResId);
                if (compoundDrawableLeftResId != -1)
                    compoundDrawableLeft = global::Android.Support.V7.Content.Res.AppCompatResources.GetDrawable(context, compoundDrawableLeftResId);
                if (compoundDrawableRightResId != -1)
                    compoundDrawableRight = global::Android.Support.V7.Content.Res.AppCompatResources.GetDrawable(context, compoundDrawableRightResId);
                if (compoundDrawableTopResId != -1)
                    compoundDrawableTop = global::Android.Support.V7.Content.Res.AppCompatResources.GetDrawable(context, compoundDrawableTopResId);
                if (compoundDrawableBottomResId != -1)
                    compoundDrawableBottom = global::Android.Support.V7.Content.Res.AppCompatResources.GetDrawable(context, compoundDrawableBottomResId);
            }

            // The absolute pair is applied first and the relative pair second, so start and end
            // replace left and right when both are given; the relative pair is applied only when
            // start or end is given, so otherwise the left and right drawables are kept.
            SetCompoundDrawablesWithIntrinsicBounds(compoundDrawableLeft, compoundDrawableTop, compoundDrawableRight, compoundDrawableBottom);
            if (compoundDrawableStart != null || compoundDrawableEnd != null)
                SetCompoundDrawablesRelativeWithIntrinsicBounds(compoundDrawableStart, compoundDrawableTop, compoundDrawableEnd, compoundDrawableBottom);
            // Recycling last keeps the typed array valid while both branches read from it.
            a.Recycle();
        }
    }
}
