/*
 * Builds the account screen. It shows the user's name and toggles sections between premium and
 * free layouts. Its rows navigate to other screens through MainActivity.NavigateTo. It also lists
 * four sister apps: each app's info icon expands or collapses a description, and its header or
 * button opens the app or its store page. The view model is created and subscribed in OnCreate and
 * unsubscribed in OnDestroy, while views are looked up in OnCreateView and wired in OnViewCreated,
 * so the handlers depend on that lifecycle order. Button captions are refreshed on every resume,
 * and the two Animation subclasses at the end drive a description body's height frame by frame.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.Graphics.Drawable;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Android.ViewModels;
using Color = Android.Graphics.Color;
using Uri = Android.Net.Uri;

namespace IxsaZo.Android.Fragments
{
    public class MyAccountFragment : ContentFragment
    {
        /// <summary>
        /// Package ids of the sister apps; each is used both to ask PackageManager for a launch
        /// intent and to build the store URLs in OpenStore.
        /// </summary>
        private const string JazzRadioAppId = "com.ixsazo.jr";
        private const string ClassicalRadioAppId = "com.ixsazo.cr";
        private const string RadioTunesAppId = "com.ixsazo.sky";
        private const string RockRadioAppId = "com.ixsazo.rr";

        private TextView userLabel;

        private ViewGroup premiumUserHeader;
        private ViewGroup ourOtherApps;
        private ViewGroup myPlan;

        private View navFollowedPlaylists;
        private View navFollowedShows;
        private View navLikes;
        private View navSettings;
        private View navPremium;

        private View jazzRadioHeader;
        private ImageView jazzRadioInfo;
        private ViewGroup jazzRadioBody;
        private Button jazzRadioGetButton;

        private View classicalRadioHeader;
        private ImageView classicalRadioInfo;
        private ViewGroup classicalRadioBody;
        private Button classicalRadioGetButton;

        private View radioTunesHeader;
        private ImageView radioTunesInfo;
        private ViewGroup radioTunesBody;
        private Button radioTunesGetButton;

        private View rockRadioHeader;
        private ImageView rockRadioInfo;
        private ViewGroup rockRadioBody;
        private Button rockRadioGetButton;

        private TextView freeMissOutGreatFeaturesLabel;

        private MyAccountViewModel viewModel;

        protected override int? CustomThemeResId => Resource.Style.Theme_Default_MyAccount;

        /// <summary>
        /// Constructor used by the Xamarin runtime when it wraps an already existing Java-side
        /// instance of this fragment.
        /// </summary>
        public MyAccountFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public MyAccountFragment() : base(Resource.Layout.my_account, "my-account")
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Title = Resources.GetString(Resource.String.my_account);

            // The view model lives as long as the fragment instance, not its view, so a recreated
            // view reads current values in OnViewCreated and later changes arrive through
            // OnViewModelPropertyChanged.
            viewModel = new MyAccountViewModel(new MyAccountViewModel.DataProvider(IxsaZoApplication.Instance));
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Removing the handler stops the view model from calling back into this fragment once
            // it is destroyed.
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Every view field below is filled here, and OnViewCreated, OnResume and the
            // property-change handler all dereference them, so those must run after this method.
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            userLabel = view.FindViewById<TextView>(Resource.Id.userName);

            premiumUserHeader = view.FindViewById<ViewGroup>(Resource.Id.premiumUserHeader);
            ourOtherApps = view.FindViewById<ViewGroup>(Resource.Id.ourOtherApps);
            myPlan = view.FindViewById<ViewGroup>(Resource.Id.myPlan);

            navFollowedPlaylists = view.FindViewById(Resource.Id.navFollowedPlaylists);
            navFollowedShows = view.FindViewById(Resource.Id.navFollowedShows);
            navLikes = view.FindViewById(Resource.Id.navLikes);
            navSettings = view.FindViewById(Resource.Id.navSettings);
            navPremium = view.FindViewById(Resource.Id.navPremium);
    
            jazzRadioHeader = view.FindViewById(Resource.Id.jazzRadioHeader);
            jazzRadioInfo = view.FindViewById<ImageView>(Resource.Id.jazzRadioInfo);
            jazzRadioBody = view.FindViewById<ViewGroup>(Resource.Id.jazzRadioBody);
            jazzRadioGetButton = view.FindViewById<Button>(Resource.Id.jazzRadioGetButton);

            classicalRadioHeader = view.FindViewById(Resource.Id.classicalRadioHeader);
            classicalRadioInfo = view.FindViewById<ImageView>(Resource.Id.classicalRadioInfo);
            classicalRadioBody = view.FindViewById<ViewGroup>(Resource.Id.classicalRadioBody);
            classicalRadioGetButton = view.FindViewById<Button>(Resource.Id.classicalRadioGetButton);

            radioTunesHeader = view.FindViewById(Resource.Id.radioTunesHeader);
            radioTunesInfo = view.FindViewById<ImageView>(Resource.Id.radioTunesInfo);
            radioTunesBody = view.FindViewById<ViewGroup>(Resource.Id.radioTunesBody);
            radioTunesGetButton = view.FindViewById<Button>(Resource.Id.radioTunesGetButton);

            rockRadioHeader = view.FindViewById(Resource.Id.rockRadioHeader);
            rockRadioInfo = view.FindViewById<ImageView>(Resource.Id.rockRadioInfo);
            rockRadioBody = view.FindViewById<ViewGroup>(Resource.Id.rockRadioBody);
            rockRadioGetButton = view.FindViewById<Button>(Resource.Id.rockRadioGetButton);

            freeMissOutGreatFeaturesLabel = view.FindViewById<TextView>(Resource.Id.freeMissOutGreatFeatures);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Seeds the label once; later name changes are applied in OnViewModelPropertyChanged.
            userLabel.Text = viewModel.Name;

            // Each navigation row casts Activity to MainActivity, so these handlers work only
            // while the fragment is hosted by that activity.
            navFollowedPlaylists.Click += (sender, args) => ((MainActivity) Activity).NavigateTo("followed-playlists");
            navFollowedShows.Click += (sender, args) => ((MainActivity) Activity).NavigateTo("followed-shows");
            navLikes.Click += (sender, args) => ((MainActivity)Activity).NavigateTo("tracks");
            navSettings.Click += (sender, args) => ((MainActivity) Activity).NavigateTo("settings");
            navPremium.Click += (sender, args) => ((MainActivity) Activity).NavigateTo("premium");

            // The info icon of each app toggles that app's description body and swaps the icon
            // itself.
            jazzRadioInfo.Click += (sender, args) => ToggleBody(jazzRadioBody, jazzRadioInfo);
            classicalRadioInfo.Click += (sender, args) => ToggleBody(classicalRadioBody, classicalRadioInfo);
            radioTunesInfo.Click += (sender, args) => ToggleBody(radioTunesBody, radioTunesInfo);
            rockRadioInfo.Click += (sender, args) => ToggleBody(rockRadioBody, rockRadioInfo);

            // The header and the Get button of an app lead to the same action, launching the app
            // or falling back to its store page.
            jazzRadioHeader.Click += (sender, args) => OpenAppOrStore(JazzRadioAppId);
            classicalRadioHeader.Click += (sender, args) => OpenAppOrStore(ClassicalRadioAppId);
            radioTunesHeader.Click += (sender, args) => OpenAppOrStore(RadioTunesAppId);
            rockRadioHeader.Click += (sender, args) => OpenAppOrStore(RockRadioAppId);
            
            jazzRadioGetButton.Click += (sender, args) => OpenAppOrStore(JazzRadioAppId);
            classicalRadioGetButton.Click += (sender, args) => OpenAppOrStore(ClassicalRadioAppId);
            radioTunesGetButton.Click += (sender, args) => OpenAppOrStore(RadioTunesAppId);
            rockRadioGetButton.Click += (sender, args) => OpenAppOrStore(RockRadioAppId);

            // Premium visibility is set once here and afterwards kept current by
            // OnViewModelPropertyChanged.
            UpdateFreeListenerLabel();
            UpdateVisibilityForPremium();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Captions are recomputed on each resume because an app can be installed or removed
            // while this screen is in the background, for example after following the store link.
            UpdateButtonCaptions();
        }

        private void UpdateButtonCaptions()
        {
            // An app counts as installed only if PackageManager returns a launch intent for it,
            // the same test OpenAppOrStore uses to decide between launching and the store.
            jazzRadioGetButton.SetText(IsAppInstalled(JazzRadioAppId) ? Resource.String.open : Resource.String.get);
            classicalRadioGetButton.SetText(IsAppInstalled(ClassicalRadioAppId) ? Resource.String.open : Resource.String.get);
            radioTunesGetButton.SetText(IsAppInstalled(RadioTunesAppId) ? Resource.String.open : Resource.String.get);
            rockRadioGetButton.SetText(IsAppInstalled(RockRadioAppId) ? Resource.String.open : Resource.String.get);
        }

        private void UpdateFreeListenerLabel()
        {
            var allText = Resources.GetString(Resource.String.free_listener_miss_out);
            var orangeText = Resources.GetString(Resource.String.great_features);

            // The highlighted phrase must appear verbatim inside the full sentence, and ordinal
            // comparison means case must match too; for example a sentence containing the phrase
            // at index 16 with phrase length 14 colours characters 16 through 29.
            var index = allText.IndexOf(orangeText, StringComparison.Ordinal);
            var color = ContextCompat.GetColor(Context, Resource.Color.orange);

            var text = new SpannableString(allText);
            // ExclusiveExclusive keeps the colour from spreading to text inserted at either end of
            // the span.
            text.SetSpan(new ForegroundColorSpan(new Color(color)), index, index + orangeText.Length, SpanTypes.ExclusiveExclusive);

            freeMissOutGreatFeaturesLabel.SetText(text, TextView.BufferType.Spannable);
        }

        private void UpdateVisibilityForPremium()
        {
            // Premium users see their header and the other-apps list with the plan section hidden;
            // free users see only the plan section.
            premiumUserHeader.Visibility = viewModel.IsPremium ? ViewStates.Visible : ViewStates.Gone;
            ourOtherApps.Visibility = viewModel.IsPremium ? ViewStates.Visible : ViewStates.Gone;
            myPlan.Visibility = viewModel.IsPremium ? ViewStates.Gone : ViewStates.Visible;
        }

        private void ToggleBody(ViewGroup body, ImageView infoButton)
        {
            // The body's current visibility decides the direction: expanding shows the close icon,
            // collapsing restores the info icon.
            if (body.Visibility == ViewStates.Visible)
            {
                infoButton.SetImageDrawable(VectorDrawableCompat.Create(Resources, Resource.Drawable.ic_info_30dp, Activity.Theme));
                CollapseBody(body);
            }
            else
            {
                infoButton.SetImageDrawable(VectorDrawableCompat.Create(Resources, Resource.Drawable.ic_close, Activity.Theme));
                ExpandBody(body);
            }
        }

        private static void ExpandBody(ViewGroup body)
        {
            // Measures the body at its parent's exact width with unlimited height to learn its
            // natural height while it may still be Gone.
            var widthSpec = View.MeasureSpec.MakeMeasureSpec(((View) body.Parent).Width, MeasureSpecMode.Exactly);
            var heightSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

            body.Measure(widthSpec, heightSpec);

            var targetHeight = body.MeasuredHeight;

            // The height drops to one pixel before the body becomes visible, so it does not appear
            // at full height before the animation's first frame.
            body.LayoutParameters.Height = 1;
            body.Visibility = ViewStates.Visible;

            // Duration is the height in density-independent pixels used as milliseconds, e.g. 300
            // px at density 2.0 gives 150 ms, so taller bodies animate longer at the same speed.
            body.StartAnimation(new ExpandAnimation(body, targetHeight)
            {
                Duration = (long)(targetHeight / body.Context.Resources.DisplayMetrics.Density)
            });
        }

        private static void CollapseBody(ViewGroup body)
        {
            // The collapse starts from the height measured in the last layout pass.
            var initialHeight = body.MeasuredHeight;

            body.StartAnimation(new CollapseAnimation(body, initialHeight)
            {
                Duration = (long)(initialHeight / body.Context.Resources.DisplayMetrics.Density)
            });
        }

        private bool IsAppInstalled(string appId)
        {
            return Activity.PackageManager.GetLaunchIntentForPackage(appId) != null;
        }

        private void OpenAppOrStore(string appId)
        {
            try
            {
                // A null launch intent means the package is missing or has no launchable activity,
                // and both cases go to the store.
                var intent = Activity.PackageManager.GetLaunchIntentForPackage(appId);

                if (intent != null)
                {
                    StartActivity(intent);
                }
                else
                {
                    OpenStore(appId);
                }
            }
            catch (PackageManager.NameNotFoundException)
            {
                // A lookup failure is handled like an app that is not installed.
                OpenStore(appId);
            }
        }

        private void OpenStore(string appId)
        {
            try
            {
                // The market scheme is handled by an installed store app; if no activity accepts
                // it, the web store page is opened instead, and that second attempt is not
                // guarded.
                StartActivity(new Intent(Intent.ActionView, Uri.Parse("market://details?id=" + appId)));
            }
            catch (ActivityNotFoundException)
            {
                StartActivity(new Intent(Intent.ActionView, Uri.Parse("https://play.google.com/store/apps/details?id=" + appId)));
            } 
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only the two properties shown here update the screen; other property changes are
            // ignored.
            switch (propertyChangedEventArgs.PropertyName)
            {
                case nameof(viewModel.IsPremium):
                    UpdateVisibilityForPremium();
                    break;
                case nameof(viewModel.Name):
                    userLabel.Text = viewModel.Name;
                    break;
            }
        }
    }

    /// <summary>
    /// Grows a body from a small height to a given target height, one layout pass per animation
    /// frame.
    /// </summary>
    internal class ExpandAnimation : Animation
    {
        private readonly ViewGroup body;
        private readonly int targetHeight;

        public ExpandAnimation(ViewGroup body, int targetHeight)
        {
            this.body = body;
            this.targetHeight = targetHeight;
        }

        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            base.ApplyTransformation(interpolatedTime, t);

            // Height follows the interpolated fraction, e.g. target 200 at 0.25 gives 50; at the
            // end it switches to WrapContent so later content changes resize the body naturally.
            body.LayoutParameters.Height = interpolatedTime == 1 ? ViewGroup.LayoutParams.WrapContent : (int)(targetHeight * interpolatedTime);
            body.RequestLayout();
        }

        /// <summary>
        /// Returning true tells the animation framework that this animation changes the view's
        /// layout bounds.
        /// </summary>
        public override bool WillChangeBounds()
        {
            return true;
        }
    }

    /// <summary>
    /// Shrinks a body from its starting height to nothing and then hides it.
    /// </summary>
    internal class CollapseAnimation : Animation
    {
        private readonly ViewGroup body;
        private readonly int initialHeight;

        public CollapseAnimation(ViewGroup body, int initialHeight)
        {
            this.body = body;
            this.initialHeight = initialHeight;
        }

        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            base.ApplyTransformation(interpolatedTime, t);

            // On the final frame the body becomes Gone instead of having height zero; ExpandBody
            // resets the height before showing it again.
            if (interpolatedTime == 1)
            {
                body.Visibility = ViewStates.Gone;
            }
            else
            {
                // Remaining height is the start minus the elapsed share, e.g. 200 at 0.4 gives 200
                // - 80 = 120.
                body.LayoutParameters.Height = initialHeight - (int)(initialHeight * interpolatedTime);
                body.RequestLayout();
            }
        }

        public override bool WillChangeBounds()
        {
            return true;
        }
    }
}
