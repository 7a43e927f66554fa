/*
 * Intro tour: a ViewPager with one fragment per Config TourLayouts layout id, and a row of dot
 * buttons that both follow and drive the page. The login and create-account buttons start
 * LoginActivity or SignupMethodsActivity for a result. A "requestreset" extra opens LoginActivity
 * at once with the reset code. On return, ExitCode exits the app. Otherwise, once a session
 * exists, it opens PremiumUpsellTourActivity for new users or MainActivity for others, forwards
 * the launch extras, and clears the task. The pages seen are counted and logged when the activity
 * is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Support;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using IxsaZo.Support;
using ActivityResult = Android.App.Result;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;

namespace IxsaZo.Android.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Label = "@string/network_name")]
    public class TourFragmentActivity : BaseActivity
    {
        public const string NewUserFlag = "TourFragmentActivity.NewUser";
        public const string RequestResetKey = "requestreset";

        /// <summary>
        /// All three launches share this request code, and OnActivityResult does not tell them
        /// apart.
        /// </summary>
        private const int ActivityRequestCode = 0;

        /// <summary>
        /// The dot at index i stands for page i.
        /// </summary>
        private readonly List<ImageButton> dots = new List<ImageButton>();

        private ViewPager pager;
        private Bundle savedBundle;

        private LinearLayout buttonLayout;

        /// <summary>
        /// Distinct page indices the user has seen; only the count is logged.
        /// </summary>
        private HashSet<int> viewedScreens;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState, Resource.Layout.TourFragmentLayout);

            pager = FindViewById<ViewPager>(Resource.Id.pager);
            buttonLayout = FindViewById<LinearLayout>(Resource.Id.buttonLayout);
            pager.Adapter = new TourPagerAdapter(SupportFragmentManager);

            var layouts = Config.Instance.TourLayouts;

            var dotLayout = FindViewById<LinearLayout>(Resource.Id.dotLayout);
            for (int i = 0; i < layouts.Length; i++)
            {
                // Every dot but the last gets a right margin; with three layouts, dots 0 and 1
                // have one and dot 2 does not.
                var dot = CreatePagerDot(i, i < layouts.Length - 1);
                dotLayout.AddView(dot);
                dots.Add(dot);
            }

            var listenBtn = FindViewById<Button>(Resource.Id.listenBtn);
            var createAccountBtn = FindViewById<Button>(Resource.Id.createAccountBtn);

            pager.PageSelected += (s, args) =>
            {
                SelectDot(args.Position);
            };
            listenBtn.Click += (s, a) =>
            {
                var loginIntent = new Intent(this, typeof(LoginActivity));
                StartActivityForResult(loginIntent, ActivityRequestCode);
            };
            createAccountBtn.Click += (s, a) =>
            {
                var loginIntent = new Intent(this, typeof(SignupMethodsActivity));
                StartActivityForResult(loginIntent, ActivityRequestCode);
            };

            if (Intent == null)
            {
                return;
            }
            var resetCode = Intent.GetStringExtra(RequestResetKey);
            // A non-null reset code opens LoginActivity without animation and passes the code
            // under the same key.
            if (resetCode != null)
            {
                var resetIntent = new Intent(this, typeof(LoginActivity));
                resetIntent.SetFlags(ActivityFlags.NoAnimation);
                var loginBundle = new Bundle();
                loginBundle.PutString(RequestResetKey, resetCode);
                resetIntent.PutExtras(loginBundle);
                StartActivityForResult(resetIntent, ActivityRequestCode);
            }
            // The launch extras are kept so they can be forwarded to the screen opened after
            // sign-in.
            savedBundle = Intent.Extras;

            // Page 0 counts as seen before any swipe.
            viewedScreens = new HashSet<int> { 0 };
            FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.IntroScreens.Welcome);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            dots.Clear();

            LogViewedScreenEvent();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] ActivityResult resultCode,
                                                 Intent data)
        {
            // ExitCode is inherited from the base class. FinishAffinity closes the activities in
            // this task before ExitApp runs.
            if (resultCode == (ActivityResult)ExitCode)
            {
                // From legacy login
                FinishAffinity();
                ExitApp();
                return;
            }

            // With no session, for example after the user backs out of login, the tour stays open.
            if (App.MemberSession == null)
            {
                return;
            }

            // data is null when the child returns nothing, and the flag then defaults to false.
            var isNewUser = data?.GetBooleanExtra(NewUserFlag, false) ?? false;

            var availableTracksOnListenIntent = new Intent(this, isNewUser ? typeof(PremiumUpsellTourActivity) : typeof(MainActivity));

            // The extras and the new-user flag are added only when launch extras were saved;
            // otherwise the destination gets neither.
            if (savedBundle != null)
            {
                availableTracksOnListenIntent.PutExtras(savedBundle);
                availableTracksOnListenIntent.PutExtra(NewUserFlag, isNewUser);
            }

            StartActivity(availableTracksOnListenIntent);
            // FinishAffinity removes the tour and the activities below it in the task, so back
            // from the destination does not return here.
            FinishAffinity();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
        }

        protected override void ToggleInternetAvailable(bool available)
        {
            base.ToggleInternetAvailable(available);
            // The buttons are hidden offline, so no login or sign-up can start.
            buttonLayout.Visibility = available ? ViewStates.Visible : ViewStates.Gone;
        }

        private ImageButton CreatePagerDot(int index, bool hasMargin)
        {
            var size = Resources.GetDimensionPixelSize(Resource.Dimension.TourDotSize);
            var isSelected = index == 0;
            var rightMargin = hasMargin ? Resources.GetDimensionPixelSize(Resource.Dimension.TourDotMargin) : 0;
            var dot = new ImageButton(this)
            {
                LayoutParameters = new LinearLayout.LayoutParams(size, size)
                {
                    RightMargin = rightMargin,
                    Weight = 0,
                },
            };
            dot.SetImageResource(isSelected ? Resource.Drawable.ic_carousel_on : Resource.Drawable.ic_carousel_off);
            // Removing the background leaves only the dot drawable visible.
            dot.SetBackgroundResource(0);
            dot.SetScaleType(ImageView.ScaleType.CenterInside);
            // Each lambda captures its own index, so a tap scrolls to that dot's page.
            dot.Click += (s, e) => { pager.SetCurrentItem(index, true); };
            return dot;
        }

        private void SelectDot(int index)
        {
            foreach (var value in dots)
            {
                var button = value;
                // This compares references, so only the dot at index shows the "on" image. The
                // index must be within the range of dots.
                button.SetImageResource(button == dots[index] ? Resource.Drawable.ic_carousel_on : Resource.Drawable.ic_carousel_off);
            }

            viewedScreens.Add(index);
        }

        private void LogViewedScreenEvent()
        {
            FlurryHelper.TourStepViewedEvent.LogEvent(viewedScreens.Count, Config.Instance.TourLayouts.Length);
        }

        private class TourPagerAdapter : FragmentPagerAdapter
        {
            private readonly BaseFragment[] fragments;

            public TourPagerAdapter(FragmentManager fragmentManager) : base(fragmentManager)
            {
                // Fragments are created once per adapter, and GetItem hands back the same instance
                // for a position.
                fragments = Config.Instance.TourLayouts.Select(layoutId => new BaseFragment(layoutId)).ToArray();
            }

            public override int Count => fragments.Length;

            public override Fragment GetItem(int position)
            {
                return fragments[position];
            }
        }

        /// <summary>
        /// The layout id is saved into Arguments on pause and read back in OnCreate, so a fragment
        /// rebuilt through the parameterless constructor still knows its layout. The field is used
        /// as the default for GetInt.
        /// </summary>
        private class BaseFragment : Fragment
        {
            private const string LayoutKey = "TourFragmentActivity.BaseFragment.layout";
            private int layout;

            [UsedImplicitly]
            public BaseFragment()
            {
                // Guarantees Arguments is non-null before OnCreate and OnPause read and write it.
                Arguments = Arguments ?? new Bundle();
            }

            public BaseFragment(int layout)
            {
                this.layout = layout;
                Arguments = Arguments ?? new Bundle();
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                layout = Arguments.GetInt(LayoutKey, layout);
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                return inflater.Inflate(layout, container, false);
            }

            public override void OnPause()
            {
                base.OnPause();
                Arguments.PutInt(LayoutKey, layout);
            }
        }
    }
}
