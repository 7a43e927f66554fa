/*
 * Provides a shared base for the app's AppCompat activities. The two-argument OnCreate sets the
 * layout, looks up the no-internet banner, and subscribes to property changes on the Android
 * application and the shared app object; OnDestroy removes those subscriptions. Network changes
 * reported by the app object toggle the banner. While offline, menu selections are swallowed and
 * the banner label shakes. A generic notification dialog is shown from OnResume or when its
 * application flag turns true. ExitApp stops playback and ads and closes the task, and an activity
 * that receives ExitCode from a child calls ExitApp in turn, so the exit passes back through the
 * stack.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using IxsaZo.Android.Ads;
using IxsaZo.Android.Playback;
using IxsaZo.Android.Services;
using IxsaZo.Logging;
using Java.Lang;
using Xamarin.Facebook.Login;
using AlertDialog = Android.App.AlertDialog;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V4.Content.Res;
using Android.Util;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace IxsaZo.Android.Activities
{
	[Activity]
	public abstract class BaseActivity : AppCompatActivity
    {
		/// <summary>
		/// Result code a child sets when the app is exiting; OnActivityResult treats it as a
		/// request to exit this activity too.
		/// </summary>
		protected const int ExitCode = 2;
        /// <summary>
        /// Shared by all instances and loaded on first use by InitEditTextFont.
        /// </summary>
        private static Typeface regularTypeface;
        private ProgressDialog progressDialog;
        private string toolbarTitle;
	    /// <summary>
	    /// True while the generic notification dialog is up; ShowGenericNotification sets it and
	    /// the dialog's continue button clears it.
	    /// </summary>
	    private bool genericNotificationShown;

        protected BaseActivity() { }
    
	    protected BaseActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

	    /// <summary>
	    /// Created in OnCreate and cancelled in OnDestroy, so work tied to this token stops when
	    /// the activity is destroyed.
	    /// </summary>
	    public CancellationTokenSource ManualCts { get; private set; } = null;

        public bool AvailableNetwork { get; protected set; }

        public Toolbar Toolbar { get; protected set; } = null;

		/// <summary>
		/// Write-only, and skips the action bar update when the value is unchanged. It needs
		/// SupportActionBar, so set it only after InitActionBar.
		/// </summary>
		public string ToolbarTitle
        {
            set
            {
                if (toolbarTitle == value)
                {
                    return;
                }
                
                toolbarTitle = value;

                SupportActionBar.Title = toolbarTitle;
            }
        }

        protected LinearLayout NoInternetLayout { get; private set; }

        protected TextView NoInternetLabel { get; private set; }

	    protected Application AndroidApp { get; private set; } = null;
        protected IxsaZoApplication App { get; private set; } = null;
        protected GoogleCaster GoogleCaster => (ApplicationContext as Application)?.App.AudioPlayer.GoogleCaster as GoogleCaster;

        private int ToolbarHeight => Resources.GetDimensionPixelSize(Resource.Dimension.action_bar_size);

        /// <summary>
        /// Resolves the theme's actionBarSize attribute to pixels. If the theme lacks the
        /// attribute, it falls back to the toolbar's current height, or 0 without a toolbar.
        /// </summary>
        private int ActionBarSize
        {
            get
            {
                var tv = new TypedValue();
                if (Theme.ResolveAttribute(Resource.Attribute.actionBarSize, tv, true))
                {
                    return TypedValue.ComplexToDimensionPixelSize(tv.Data, Resources.DisplayMetrics);
                }

                return Toolbar?.Height ?? 0;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.exit_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // While offline, every menu item is consumed here with the shake feedback, so the base
            // handling never runs.
            if (!AvailableNetwork)
            {
                ShowInternetError();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public void ExitApp()
        {
            var appContext = (Application) ApplicationContext;

            StopPlaybackService();
            appContext.App.AudioPlayer.Stop();
			GoogleCaster?.Teardown();

			var controller = appContext.InterstitialAdDispatcher.GoogleImaManager.AudioAdController;
            if (controller.AudioAdPlaying)
            {
                controller.TogglePlayback();
            }

            // On Lollipop and later this result is replaced by ExitCode below; on older versions
            // it stays as the result delivered to the caller.
            SetResult(Result.Ok, Intent);

#pragma warning disable CS0618 
            // Finishing with ExitCode lets the calling activity exit in turn through
            // OnActivityResult, and FinishAndRemoveTask also drops the task from recents.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                SetResult((Result) ExitCode);
                FinishAndRemoveTask();
                return;
            }

			// Older versions restart MainActivity with the exit action in a cleared new task,
			// which replaces the whole stack.
			var intent = new Intent(this, typeof(MainActivity));
			intent.SetAction("com.ixsazo.di.MainActivity.ActionExit");
			intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask | ActivityFlags.NoAnimation | ActivityFlags.ExcludeFromRecents);
            StartActivity(intent);
#pragma warning restore CS0618
        }

        public void ShowProgressDialog()
        {
            if (progressDialog == null)
            {
                progressDialog = new ProgressDialog(this);
                progressDialog.SetMessage(GetString(Resource.String.loading_text));
                progressDialog.Indeterminate = true;
            }
            
            // The dialog is built once and reused, because HideProgressDialog only hides it.
            progressDialog.Show();
        }

        public void HideProgressDialog()
        {
            if (progressDialog?.IsShowing ?? false)
            {
                progressDialog.Hide();
            }
        }

        public virtual void ShowInternetError()
        {
            if (NoInternetLabel == null || NoInternetLayout == null)
            {
                return;
            }

            // Resetting the offset first keeps repeated taps from adding up. The cycle
            // interpolator moves the label back and forth five times over 420 ms around a 20 px
            // shift.
            NoInternetLabel.TranslationX = 0;
            var interpolator = new CycleInterpolator(5);

            NoInternetLabel.Animate().SetDuration(420).TranslationXBy(20).SetInterpolator(interpolator);
        }

        public virtual void FinishCurrentFragment()
        {
            OnBackPressed();
        }

        /// <summary>
        /// Finds the overflow menu button by searching the action bar view for the support
        /// library's overflow content description. Returns null when there is no action bar view or
        /// no match.
        /// </summary>
        public View GetOverflowMenuIconView()
        {
            var decorView = Window.DecorView.FindViewById(Resource.Id.action_bar) as ViewGroup;
            var moreDescription = Resources.GetString(Resource.String.abc_action_menu_overflow_description);

            if (decorView == null)
            {
                return null;
            }

            return FindViewFromText(decorView, moreDescription, FindViewsWith.ContentDescription);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ManualCts = new CancellationTokenSource();
        }

        /// <summary>
        /// Setup entry point for subclasses that have a layout. The banner views, app references
        /// and property subscriptions exist only after this overload, so InitActionBar and network
        /// handling depend on it.
        /// </summary>
        protected void OnCreate(Bundle savedInstanceState, int layoutResourceId)
        {
            base.OnCreate(savedInstanceState);

            ManualCts = new CancellationTokenSource();
            
            SetContentView(layoutResourceId);

            AndroidApp = (Application) ApplicationContext;
            App = IxsaZoApplication.Instance;

            NoInternetLayout = FindViewById<LinearLayout>(Resource.Id.noInternetLayout);
            NoInternetLabel = FindViewById<TextView>(Resource.Id.noInternetLabel);

            // Starts out online; the banner changes only once the app object reports a network
            // change.
            AvailableNetwork = true;
            
		    AndroidApp.PropertyChanged += AndroidAppOnPropertyChanged;
            App.PropertyChanged += AppOnPropertyChanged;

		    // Shows the dialog again only when this instance has already marked it as shown.
		    if (genericNotificationShown)
		    {
			    ShowGenericNotification();
		    }
        }

	    protected override void OnResume()
	    {
		    base.OnResume();

		    // Shows the notification when its flag is true and it isn't already up. It is skipped
		    // when there is a signed-in session with a pending update or rating request.
		    if (!genericNotificationShown)
		    {
			    if (AndroidApp.ShouldShowGenericNotification != null && AndroidApp.ShouldShowGenericNotification.Value)
				{
					if (App.MemberSession != null)
					{
						if (App.UpdateRequired || AndroidApp.ShouldRequestRating)
						{
							return;
						}
					}

					ShowGenericNotification();
			    }
			}
		}

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A child activity finished with ExitCode, so this one exits as well.
            if ((int) resultCode == ExitCode)
            {
                ExitApp();
                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {
            // Cancelled first so pending work tied to the token stops before teardown.
            ManualCts.Cancel();
            base.OnDestroy();

            // Unsubscribing keeps the long-lived application objects from holding this activity
            // and calling into it after destruction.
            AndroidApp.PropertyChanged -= AndroidAppOnPropertyChanged;
            App.PropertyChanged -= AppOnPropertyChanged;

            HideProgressDialog();
        }

        protected void StopPlaybackService()
        {
			// Asks the playback service to exit by starting it with the exit action, rather than
			// stopping it directly.
			var intent = new Intent(this, typeof(PlaybackService));
            intent.SetAction("com.ixsaZo.PlaybackService.EXIT");
            StartService(intent);
        }

        protected void InitEditTextFont(params EditText[] fields)
        {
            if (regularTypeface == null)
            {
                regularTypeface = ResourcesCompat.GetFont(this, Resource.Font.DINNextRound);
            }

            foreach (var field in fields)
            {
                field.SetTypeface(regularTypeface, TypefaceStyle.Normal);
            }
        }

        /// <summary>
        /// Call after the layout is set. When the layout has no action_bar toolbar, the remaining
        /// steps run on whatever SupportActionBar is already in place.
        /// </summary>
        protected void InitActionBar(bool back = true, bool hideIcon = false)
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.action_bar);

            if (Toolbar != null)
            {
                SetSupportActionBar(Toolbar);

                if (back)
                {
                    Toolbar.SetNavigationIcon(Resource.Mipmap.back);
                }

                AdjustToolbarHeight(Toolbar);
            }

            SupportActionBar.Show();

            SupportActionBar.SetDisplayShowHomeEnabled(!hideIcon);
            SupportActionBar.SetDisplayHomeAsUpEnabled(!hideIcon);
            SupportActionBar.SetHomeButtonEnabled(!hideIcon);

            // Caches the current title so that a later ToolbarTitle write with the same value is
            // skipped.
            ToolbarTitle = SupportActionBar.Title;
        }

        protected void AdjustToolbarHeight(Toolbar toolbar)
        {
            // Posted so it runs after layout. The height always becomes the theme size. When the
            // theme's bar is taller than the dimension, equal negative top and bottom margins
            // split the difference: 64 and 56 px give 8, so the margins are -4.
            toolbar.Post(() =>
            {
                var layoutParams = toolbar.LayoutParameters;
                layoutParams.Height = ActionBarSize;

                var difSize = ActionBarSize - ToolbarHeight;
                if (difSize > 0)
                {
                    var margin = difSize / -2;

                    (layoutParams as LinearLayout.LayoutParams)?.SetMargins(0, margin, 0, margin);
                    (layoutParams as RelativeLayout.LayoutParams)?.SetMargins(0, margin, 0, margin);
				}

                toolbar.LayoutParameters = layoutParams;
            });
        }

        /// <summary>
        /// Does nothing when the state is unchanged; otherwise it shows the banner while offline
        /// and hides it when online. Needs the banner found by the two-argument OnCreate.
        /// </summary>
        protected virtual void ToggleInternetAvailable(bool available)
        {
            if (AvailableNetwork == available)
            {
                return;
            }

            AvailableNetwork = available;

            NoInternetLayout.Visibility = available ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant whose content description or
        /// TextView text contains the string, as the flags select. The parent itself is not
        /// checked.
        /// </summary>
        private static View FindViewFromText(ViewGroup parent, string text, FindViewsWith viewFindFlags)
        {
            for (var i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);

                if (viewFindFlags.HasFlag(FindViewsWith.ContentDescription) && child.ContentDescription != null && child.ContentDescription.Contains(text))
                {
                    return child;
                }

                if (viewFindFlags.HasFlag(FindViewsWith.Text))
                {
                    if (child is TextView textView && textView.Text != null && textView.Text.Contains(text))
                    {
                        return child;
                    }
                }

                if (child is ViewGroup childParent)
                {
                    var found = FindViewFromText(childParent, text, viewFindFlags);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

	    private void ShowGenericNotification()
	    {
		    var alert = KeyPassthroughAlertDialog.Create(this);

		    // Continue clears both the application flag and this instance's shown state, so the
		    // dialog can appear again later.
		    EventHandler<DialogClickEventArgs> onContinueButtonPressed = (s, args) =>
		    {
			    AndroidApp.ShouldShowGenericNotification = false;
			    genericNotificationShown = false;
		    };

			alert.SetTitle(Resource.String.app_request_notification_title);
			alert.SetMessage(App.GenericNotification);
			alert.SetButton((int)DialogButtonType.Positive, Resources.GetString(Resource.String.app_request_review_button), onContinueButtonPressed);
			// Not cancelable, so the button is the only way to close it.
			alert.SetCancelable(false);
			alert.Show();

		    genericNotificationShown = true;
	    }

	    /// <summary>
	    /// Reacts only to the notification flag becoming true; a false or null value leaves any
	    /// open dialog alone.
	    /// </summary>
	    private void AndroidAppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(AndroidApp.ShouldShowGenericNotification):
                    if (AndroidApp.ShouldShowGenericNotification != null && AndroidApp.ShouldShowGenericNotification.Value)
                    {
                        ShowGenericNotification();
                    }
                    break;
            }
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(App.ActiveNetworkType):
                    // Any network type other than Unavailable counts as online.
                    ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
                    break;
            }
        }

        /// <summary>
        /// Alert dialog using the app's dialog theme that hands key events to the owning activity
        /// first.
        /// </summary>
        protected class KeyPassthroughAlertDialog : AlertDialog
        {
            private readonly Activity activity;

            protected KeyPassthroughAlertDialog(Activity activity) : base(activity, Resource.Style.AlertDialogTheme)
            {
                this.activity = activity;
            }

            /// <summary>
            /// Hides AlertDialog's Create so callers get this subclass.
            /// </summary>
            public static new KeyPassthroughAlertDialog Create(Activity activity)
            {
                return new KeyPassthroughAlertDialog(activity);
            }

            // the base class swallows the keypress, we pass it to the activity instead
            public override bool DispatchKeyEvent(KeyEvent e)
            {
                // The dialog's own handling runs only when the activity doesn't consume the key.
                return activity.DispatchKeyEvent(e) || base.DispatchKeyEvent(e);
            }
        }
    }
}
