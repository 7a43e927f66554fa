/*
 * A compact follow toggle built on CompoundButton, so the platform's click handling toggles
 * Checked. The label switches between the following and not-following strings. When checked, the
 * ic_check_16dp drawable is placed at the start side of the text.
 */
using System;
using IxsaZo.Annotations;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.SmallFollowButton")]
    [UsedImplicitly]
    public sealed class SmallFollowButton : CompoundButton
    {
        public SmallFollowButton(Context context) : base(context)
        {
            Initialize(context);
        }

        public SmallFollowButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public SmallFollowButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize(context);
        }

        public SmallFollowButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            // The handler is attached after the base constructor has applied any checked value
            // from XML, so that value raises no event. The SetText below sets the matching label
            // instead.
            CheckedChange += FollowButtonOnCheckedChange;

            Clickable = true;
            SetAllCaps(true);
            Gravity = GravityFlags.Center;
            SetText(Checked ? Resource.String.follow_button_following_text : Resource.String.follow_button_not_following_text);
            CompoundDrawablePadding = context.Resources.GetDimensionPixelSize(Resource.Dimension.follow_button_small_drawable_padding);
        }

        private void FollowButtonOnCheckedChange(object sender, CheckedChangeEventArgs e)
        {
            SetText(Checked ? Resource.String.follow_button_following_text : Resource.String.follow_button_not_following_text);
            // The relative variant places the icon at the start edge, which follows the layout
            // direction. Passing 0 for a slot removes any drawable there.
            SetCompoundDrawablesRelativeWithIntrinsicBounds(Checked ? Resource.Drawable.ic_check_16dp : 0,0,0,0);
        }
    }
}
