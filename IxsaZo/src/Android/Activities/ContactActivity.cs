/*
 * Hosts the contact form fragment below the toolbar and takes an optional subject from the launch
 * intent's SubjectKey extra. Network changes go to both the base banner and the fragment. Back
 * navigation is blocked while offline.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using IxsaZo.Android.Fragments;
using Fragment = Android.Support.V4.App.Fragment;

namespace IxsaZo.Android.Activities
{
    [Activity(LaunchMode = LaunchMode.SingleTask, WindowSoftInputMode = SoftInput.StateAlwaysVisible, ParentActivity = typeof(ResetPasswordActivity))]
    public class ContactActivity : BaseActivity
    {
        public const string SubjectKey = "subject_key";
        /// <summary>
        /// Tag used to find the same fragment again after the activity is recreated.
        /// </summary>
        private const string TagRetainedContactFragment = "ContactFormFragment";

        private int toolbarHeight;
        private int actionBarSize;

        private string subject;
        private ContactFormFragment fragment;

        public ContactActivity() { }
    
	    public ContactActivity(System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public override void OnBackPressed()
        {
            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }
            
            base.OnBackPressed();
        }

        protected override void ToggleInternetAvailable(bool available)
        {
            base.ToggleInternetAvailable(available);
            // Relies on fragment having been set in OnCreate.
            fragment.ToggleInternetAvailable(available);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState, Resource.Layout.activity_contact);
            InitActionBar();

            if (Intent != null)
            {
                OnNewIntent(Intent);
            }

            // Reuses an existing tagged fragment so that recreation doesn't add a second form; a
            // new one is created with the subject only when none exists.
            fragment = SupportFragmentManager.FindFragmentByTag(TagRetainedContactFragment) as ContactFormFragment;

            if (fragment == null)
            {
                fragment = new ContactFormFragment(subject);

                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.formLayout, (Fragment)fragment, TagRetainedContactFragment)
                    .Commit();
            }

            IxsaZo.Support.FlurryHelper.OpenScreenEvent.LogEvent(IxsaZo.Support.FlurryHelper.IntroScreens.ContactSupport);
        }

        /// <summary>
        /// Waits for the app to be ready before reading the subject extra. Because this override is
        /// async void, OnCreate continues without waiting for it.
        /// </summary>
        protected override async void OnNewIntent(Intent intent)
        {
            await App.WaitForReady();

            subject = intent.GetStringExtra(SubjectKey);
        }
    }
}
