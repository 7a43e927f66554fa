/*
 * A checkable follow toggle built as a RelativeLayout that centers a horizontal row holding a
 * checkmark image and then a text label. Construction first reads text styling and checkmark
 * spacing from XML attributes, then builds the subviews from those values, then hooks clicks. Each
 * click flips Checked. Its setter refreshes the drawable state so backgrounds can react to
 * state_checked, swaps the label text and checkmark visibility, and raises CheckedChange. Setting
 * Checked to its current value does nothing and raises no event.
 */
using System;
using System.Collections.Generic;
using IxsaZo.Android.Support;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Button = Android.Widget.Button;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.FollowButton")]
    [UsedImplicitly]
    public sealed class FollowButton : RelativeLayout
    {
        /// <summary>
        /// These values are read once in LoadAttributes and used only while SetupSubviews builds
        /// the subviews, so later attribute changes do not reach the label.
        /// </summary>
        private int aTextSize;
        private Color aTextColor;
        private bool aTextAllCaps;
        private int aCheckmarkPadding;
        private Typeface aFontPath;

        private LinearLayout linearLayout;
        private readonly Logger logger = LogManager.GetLogger("FollowButton");
        private TextView label;
        private ImageView checkMarkImageView;
        private bool isChecked;

        /// <summary>
        /// Raised after the subviews are updated, carrying the new checked value in
        /// CompoundButton's argument type.
        /// </summary>
        public event EventHandler<global::Android.Widget.CompoundButton.CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                {
                    return;
                }

                isChecked = value;

                // RefreshDrawableState calls OnCreateDrawableState again, which adds or drops
                // state_checked, so state-list backgrounds follow the new value. The views are
                // updated before listeners are told.
                RefreshDrawableState();
                UpdateViews();
                CheckedChange?.Invoke(this, new global::Android.Widget.CompoundButton.CheckedChangeEventArgs(isChecked));
            }
        }

        private static readonly int[] StateCheckable = {global::Android.Resource.Attribute.StateChecked};

        protected override int[] OnCreateDrawableState(int extraSpace)
        {
            // One extra slot is requested so there is room to merge state_checked into the array.
            var drawableState = base.OnCreateDrawableState(extraSpace + 1);

            if (isChecked)
            {
                MergeDrawableStates(drawableState, StateCheckable);
            }

            return drawableState;
        }

        public FollowButton(Context context) : base(context)
        {
            Initialize(context);
        }

        public FollowButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public FollowButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize(context, attrs);
        }

        public FollowButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize(context, attrs);
        }

        /// <summary>
        /// Used when wrapping an existing Java instance. It runs no setup, so the label and
        /// checkmark fields stay unset.
        /// </summary>
        private FollowButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Attributes must be loaded before SetupSubviews reads them, and the click handler is
        /// attached last. The constructors pass only context and attrs, so both style arguments are
        /// always 0 here.
        /// </summary>
        private void Initialize(Context context, IAttributeSet attrs = null, int defStyleAttrs = 0, int defStyleRes = 0)
        {
            LoadAttributes(context, attrs, defStyleAttrs, defStyleRes);
            SetupSubviews();
            Click += OnClick;
        }

        private void LoadAttributes(Context context, IAttributeSet attrs, int defStyleAttrs, int defStyleRes)
        {
            var attrsToLoad = new List<int>
            {
                global::Android.Resource.Attribute.TextColor,
                global::Android.Resource.Attribute.TextSize,
                global::Android.Resource.Attribute.TextAllCaps,
                Resource.Attribute.fontPath
            };
            attrsToLoad.AddRange(Resource.Styleable.FollowButton);

            // ObtainStyledAttributes expects attribute ids in ascending order. After sorting, each
            // value is found by looking up its id's new position with IndexOf.
            attrsToLoad.Sort();

            var typedArray = Context.Theme.ObtainStyledAttributes(attrs, attrsToLoad.ToArray(), defStyleAttrs, defStyleRes);

            try
            {
                // Absent attributes fall back to 0 or false. For checkmarkPadding the fallback is
                // the follow_button_checkmark_padding dimension.
                aTextColor = typedArray.GetColor(attrsToLoad.IndexOf(global::Android.Resource.Attribute.TextColor), 0);
                aTextSize = typedArray.GetDimensionPixelSize(attrsToLoad.IndexOf(global::Android.Resource.Attribute.TextSize), 0);
                aTextAllCaps = typedArray.GetBoolean(attrsToLoad.IndexOf(global::Android.Resource.Attribute.TextAllCaps), false);
                aCheckmarkPadding = typedArray.GetDimensionPixelSize(
                    attrsToLoad.IndexOf(Resource.Attribute.checkmarkPadding),
                    Resources.GetDimensionPixelSize(Resource.Dimension.follow_button_checkmark_padding));
                aFontPath = typedArray.GetFontCompat(context, attrsToLoad.IndexOf(Resource.Attribute.fontPath));
            }
            finally
            {
                // Recycle runs even when a read throws, so the TypedArray is always returned.
                typedArray.Recycle();
            }
        }

        private void SetupSubviews()
        {
            linearLayout = new LinearLayout(Context)
                           {
                               Orientation = global::Android.Widget.Orientation.Horizontal
                           };

            linearLayout.SetGravity(GravityFlags.CenterVertical);

            var linearLayoutParams = new RelativeLayout.LayoutParams(
                LayoutParams.WrapContent,
                LayoutParams.WrapContent);

            linearLayoutParams.AddRule(LayoutRules.CenterInParent);

            linearLayout.LayoutParameters = linearLayoutParams;

            label = new TextView(Context)
                    {
                        Id = Resource.Id.text
                    };
            label.SetText(Resource.String.follow_button_not_following_text);
            label.SetAllCaps(aTextAllCaps);

            // Each style override is applied only when set: a null font, a zero text size or a
            // zero (fully transparent) color leaves the TextView's own default.
            if (aFontPath != null)
            {
                label.SetTypeface(aFontPath, TypefaceStyle.Normal);
            }

            if (aTextSize != 0)
            {
                // The size was read in pixels by GetDimensionPixelSize, so it is applied as Px to
                // avoid scaling it a second time.
                label.SetTextSize(ComplexUnitType.Px, aTextSize);
            }
            if (aTextColor.ToArgb() != 0)
            {
                label.SetTextColor(aTextColor);
            }

            var labelLayoutParams = new LinearLayout.LayoutParams(
                LayoutParams.WrapContent,
                LayoutParams.WrapContent);

            label.LayoutParameters = labelLayoutParams;

            // The checkmark starts as Gone rather than Invisible, so an unchecked button reserves
            // no space for it and the label stays centered.
            checkMarkImageView = new ImageView(Context)
                                 {
                                     Visibility = ViewStates.Gone
                                 };

            checkMarkImageView.SetImageResource(Resource.Drawable.ic_check_24dp);

            var checkMarkLayoutParams = new LinearLayout.LayoutParams(
                LayoutParams.WrapContent,
                LayoutParams.WrapContent);

            // The right margin is the gap between the checkmark and the label that follows it.
            checkMarkLayoutParams.RightMargin = aCheckmarkPadding;

            checkMarkImageView.LayoutParameters = checkMarkLayoutParams;

            linearLayout.AddView(checkMarkImageView);
            linearLayout.AddView(label);

            AddView(linearLayout);
        }

        private void UpdateViews()
        {
            // This reads the Checked property, so it must run after isChecked has been assigned.
            checkMarkImageView.Visibility = Checked ? ViewStates.Visible : ViewStates.Gone;
            label.SetText(Checked ? Resource.String.follow_button_following_text : Resource.String.follow_button_not_following_text);
        }

        private void OnClick(object sender, EventArgs e)
        {
            // The toggle goes through the setter, so a click both updates the views and raises
            // CheckedChange.
            Checked = !Checked;
        }
    }
}
