/*
 * A LinearLayout of five checkable navigation items, each identified by a string key. Init
 * inflates the layout, finds the items, gives each a vector icon above its text and wires each
 * click to raise OnKeyPressed with that item's key. Clicking only raises the event. The checked
 * state changes only through SelectItem, which clears every item and then checks the one matching
 * the key. The premium item's container can be shown or removed on its own with ShowPremium.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.Graphics.Drawable;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.Support;
using Square.Picasso;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.BottomNavigationView")]
    public class BottomNavigationView : LinearLayout
    {
        private CheckedTextView channelsNavItem;
        private CheckedTextView playlistsNavItem;
        private CheckedTextView showsNavItem;
        private ViewGroup premiumNavItemContainer;
        private CheckedTextView premiumNavItem;
        private CheckedTextView accountNavItem;
        
        public event Action<string> OnKeyPressed;


        /// <summary>
        /// This JNI constructor skips Init, so the item fields stay null on an instance created
        /// this way.
        /// </summary>
        protected BottomNavigationView(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer) { }

        public BottomNavigationView(Context context) : base(context)
        {
            Init();
        }

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public BottomNavigationView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public BottomNavigationView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        public void ShowPremium(bool show)
        {
            // Gone removes the premium slot from layout, so the other items take up its space.
            premiumNavItemContainer.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SelectItem(string key)
        {
            // Every item is cleared first, so an unknown key leaves nothing checked.
            UncheckAll();
            // These keys are the same strings the click handlers send through OnKeyPressed.
            switch (key)
            {
                case "channels-navigator":
                    channelsNavItem.Checked = true;
                    // Sets both the checked and selected flags, the same pair UncheckAll resets.
                    channelsNavItem.Selected = true;
                    break;
                case "playlists":
                    playlistsNavItem.Checked = true;
                    playlistsNavItem.Selected = true;
                    break;
                case "radio-shows":
                    showsNavItem.Checked = true;
                    showsNavItem.Selected = true;
                    break;
                case "premium":
                    premiumNavItem.Checked = true;
                    premiumNavItem.Selected = true;
                    break;
                case "my-account":
                    accountNavItem.Checked = true;
                    accountNavItem.Selected = true;
                    break;
            }
        }

        private void Init()
        {
            // Inflating with this as the parent attaches the items directly to this view before
            // the lookups below.
            LayoutInflater.From(Context).Inflate(Resource.Layout.BottomNavigationView, this);
            channelsNavItem = FindViewById<CheckedTextView>(Resource.Id.channels_navigator);
            playlistsNavItem = FindViewById<CheckedTextView>(Resource.Id.playlists);
            showsNavItem = FindViewById<CheckedTextView>(Resource.Id.radio_shows);
            premiumNavItemContainer = FindViewById<ViewGroup>(Resource.Id.premium_container);
            premiumNavItem = FindViewById<CheckedTextView>(Resource.Id.premium);
            accountNavItem = FindViewById<CheckedTextView>(Resource.Id.my_account);
            SetItemDrawables();
            SetItemClickListeners();

        }

        private void SetItemDrawables()
        {
            // VectorDrawableCompat loads the vector resources. Each item gets its "off" icon
            // variant.
            var channelsDrawable = VectorDrawableCompat.Create(Resources, Resource.Drawable.icon_listening_guide_off, null);
            var playlistsDrawable = VectorDrawableCompat.Create(Resources, Resource.Drawable.icon_playlists_off, null);
            var showsDrawable = VectorDrawableCompat.Create(Resources, Resource.Drawable.icon_radio_shows_off, null);
            var premiumDrawable = VectorDrawableCompat.Create(Resources, Resource.Drawable.icon_premium_off, null);
            var accountDrawable = VectorDrawableCompat.Create(Resources, Resource.Drawable.icon_my_account_off, null);
            // The second argument places each icon above the item's text at its intrinsic size.
            channelsNavItem.SetCompoundDrawablesWithIntrinsicBounds(null, channelsDrawable, null, null);
            playlistsNavItem.SetCompoundDrawablesWithIntrinsicBounds(null, playlistsDrawable, null, null);
            showsNavItem.SetCompoundDrawablesWithIntrinsicBounds(null, showsDrawable, null, null);
            premiumNavItem.SetCompoundDrawablesWithIntrinsicBounds(null, premiumDrawable, null, null);
            accountNavItem.SetCompoundDrawablesWithIntrinsicBounds(null, accountDrawable, null, null);
        }

        private void SetItemClickListeners()
        {
            channelsNavItem.Click += (sender, args) => OnKeyPressed?.Invoke("channels-navigator");
            playlistsNavItem.Click += (sender, args) => OnKeyPressed?.Invoke("playlists");
            showsNavItem.Click += (sender, args) => OnKeyPressed?.Invoke("radio-shows");
            premiumNavItem.Click += (sender, args) => OnKeyPressed?.Invoke("premium");
            accountNavItem.Click += (sender, args) => OnKeyPressed?.Invoke("my-account");
        }

        private void UncheckAll()
        {
            // Walks direct children and expects each item to be a FrameLayout whose first child is
            // the CheckedTextView. A child of any other shape is skipped and keeps its state.
            for (var i = 0; i < ChildCount; i++)
            {
                var node = GetChildAt(i) as FrameLayout;
                var checkedTextView = node?.GetChildAt(0) as CheckedTextView;
                if (checkedTextView == null) continue;
                checkedTextView.Checked = false;
                checkedTextView.Selected = false;
            }
        }
    }
}
