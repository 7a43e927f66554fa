/*
 * Shows a contact-support form whose name, email and feedback fields feed ContactUsViewModel, and
 * sends the feedback through an email app chosen by the user. The fragment passes itself to the
 * view model as its feedback adapter. SubmitFeedback builds one send intent per installed mail
 * app, each with the same subject, body and attached log file, and opens a chooser. It returns a
 * task that a static TaskCompletionSource completes later, either from OnActivityResult or at once
 * as Failed when launching fails. ClickedSend drives the flow: it validates, shows a blocking
 * overlay, awaits the result and then shows a dialog whose OK button closes the fragment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using IxsaZo.Api;
using IxsaZo.Android.Activities;
using IxsaZo.ContactSupport;
using IxsaZo.Logging;
using static IxsaZo.Support.FlurryHelper;
using IxsaZo.ViewModels;
using Java.IO;

namespace IxsaZo.Android.Fragments
{
    public class ContactFormFragment : ContentFragment, ISubmitFeedbackAdapter
    {
        /// <summary>
        /// Request code for the chooser; OnActivityResult only reacts to this value.
        /// </summary>
        private const int SendEmailResultCode = 1;
        /// <summary>
        /// Static, so it is shared by all instances; a new submission cancels any pending one
        /// before replacing it.
        /// </summary>
        private static TaskCompletionSource<SubmitFeedbackResult> sendEmailTCS;
        /// <summary>
        /// FileProvider authority used to turn the log file into a content URI; it must match the
        /// provider declared for the package.
        /// </summary>
        private readonly string fileProviderAuthority = Config.Instance.PackageId + ".fileprovider";
        private readonly string incomingSubject;
        private readonly Logger logger = LogManager.GetLogger(nameof(ContactFormFragment));
        private readonly string extraText;
        private string title;
        private EditText userNameText;
        private EditText userEmailText;
        private EditText feedbackText;
        private ImageView emailIndicator;
        private IMenuItem sendMenuItem;
        private RelativeLayout overlay;
        private ContactUsViewModel contactUsViewModel;
        private View currentFocusView;
        private bool availableNetwork;

        public ContactFormFragment() :
            base(Resource.Layout.fragment_contact_us, null)
        {
            incomingSubject = null;
            extraText = null;
        }

        public ContactFormFragment(string incomingSubject, string extraText = null) :
            base(Resource.Layout.fragment_contact_us, null)
        {
            this.incomingSubject = incomingSubject;
            this.extraText = extraText;
        }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                if (OurActivity?.Toolbar != null)
                    OurActivity.ToolbarTitle = title;
            }
        }

        protected BaseActivity OurActivity => Activity as BaseActivity;
        /// <summary>
        /// Null when the Application is not of the Application type this code expects, so callers
        /// use ?. before reaching the session or network state.
        /// </summary>
        protected IxsaZoApplication App => (Activity.Application as Application)?.App;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The retained instance keeps incomingSubject and extraText across configuration
            // changes, since they are only set through the constructor.
            RetainInstance = true;
            HasOptionsMenu = true;

            OpenScreenEvent.LogEvent(AccountScreens.ContactSupport);


            // Called in OnCreate so the policy is in place before any intent carrying a file is
            // built.
            SetStrictModeForUriExposure();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            contactUsViewModel = new ContactUsViewModel(this);
            contactUsViewModel.PropertyChanged += OnViewModelPropertyChanged;

            userNameText = FindViewById<EditText>(Resource.Id.contactus_name_value);
            userEmailText = FindViewById<EditText>(Resource.Id.contactus_email_value);
            feedbackText = FindViewById<EditText>(Resource.Id.contactus_feedback_value);

            overlay = FindViewById<RelativeLayout>(Resource.Id.contactus_overlay);
            emailIndicator = FindViewById<ImageView>(Resource.Id.contactus_email_indicator);

            userNameText.FocusChange += EditFocusChange;
            userEmailText.FocusChange += EditFocusChange;
            userEmailText.TextChanged += EmailTextChanged;
            feedbackText.FocusChange += EditFocusChange;
            feedbackText.TextChanged += FeedbackChanged;

            FindViewById<TextView>(Resource.Id.contactus_name_title).Click += (s, a) => userNameText.RequestFocus();
            FindViewById<TextView>(Resource.Id.contactus_email_title).Click += (s, a) => userEmailText.RequestFocus();
            FindViewById<TextView>(Resource.Id.contactus_feedback_title).Click += (s, a) => feedbackText.RequestFocus();

            emailIndicator.Visibility = ViewStates.Invisible;

            // Prefills the form from the signed-in member; the full name is filled only when both
            // first and last names are present.
            var member = App?.MemberSession?.Member;
            if (member != null)
            {
                userEmailText.Text = member.Email ?? string.Empty;
                // The indicator is shown only when the member has a non-empty Email.
                if (!string.IsNullOrEmpty(member.Email))
                    emailIndicator.Visibility = ViewStates.Visible;

                if (member.FirstName != null && member.LastName != null)
                    userNameText.Text = member.FirstName + " " + member.LastName;
            }

            return RootView;
        }

        public override void OnResume()
        {
            base.OnResume();

            Title = Resources.GetString(Resource.String.contactus_title);
            UpdateSendButton();
            // Runs on each resume, so focus returns to the first useful field after the user comes
            // back from the mail app.
            HandleResumeKeyboard();
            // Any network type other than Unavailable enables the fields; when App is null the
            // comparison is true, so the form stays enabled.
            ToggleInternetAvailable(App?.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);

            // Hides the drawer indicator while the form is open; OnDestroy turns it back on
            // together with the navigation toggle.
            if (OurActivity is MainActivity main)
                main.DrawerIndicatorEnabled = false;
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            logger.Info($"RequestCode:{requestCode}, ResultCode:{resultCode}");
            // Any result for this request code, whatever resultCode is, completes the pending task
            // as Sent; TrySetResult ignores a task that was already completed or canceled.
            if (requestCode == SendEmailResultCode)
                sendEmailTCS?.TrySetResult(new SubmitFeedbackResult
                {
                    Result = FeedbackResponseResult.Sent
                });
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clears items contributed by others before inflating, so only the form's send item is
            // shown.
            menu.Clear();
            inflater.Inflate(Resource.Menu.menu_form_letter, menu);
            sendMenuItem = menu.FindItem(Resource.Id.menu_contactus_send);
            // sendMenuItem is null until this runs, so this call brings the button in line with
            // the current form state.
            UpdateSendButton();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_contactus_send)
            {
                ClickedSend();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnDestroyView()
        {
            contactUsViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            if (OurActivity is MainActivity main)
            {
                main.ShowNavigationToggle = true;
                main.DrawerIndicatorEnabled = true;
            }

            base.OnDestroy();
        }

        public void ToggleInternetAvailable(bool available)
        {
            availableNetwork = available;
            userNameText.Enabled = available;
            userEmailText.Enabled = available;
            feedbackText.Enabled = available;
        }

        /// <summary>
        /// The body starts from the view model's feedback text, then appends member and device
        /// details and, if set, the extra text.
        /// </summary>
        public Task<SubmitFeedbackResult> SubmitFeedback(string userName, string userEmail, string userFeedback)
        {
            sendEmailTCS?.TrySetCanceled();
            sendEmailTCS = new TaskCompletionSource<SubmitFeedbackResult>();

            var body = contactUsViewModel.UserFeedback;
            body += CreateExtraUserInfo();
            if (extraText != null)
            {
                body += "\n\nExtra info: " + extraText;
            }
            var subject = CreateSubject();

            // This mailto SENDTO intent serves only to find which apps handle email; the intents
            // actually launched are SEND intents built by CreateLogDataIntent.
            var intent = new Intent(Intent.ActionSendto, global::Android.Net.Uri.FromParts("mailto", Config.Instance.SupportEmailAddress, null));
            intent.PutExtra(Intent.ExtraSubject, subject);

            // Created once and attached to every app's intent; null means the mail is sent without
            // an attachment.
            var logFile = CreateLogFile();

            var appList = Activity.PackageManager.QueryIntentActivities(intent, 0);
            var intents = new List<Intent>();
            foreach (var resolveInfo in appList)
            {
                var emailIntent = CreateLogDataIntent(subject, body, logFile);
                emailIntent.SetComponent(new ComponentName(resolveInfo.ActivityInfo.PackageName, resolveInfo.ActivityInfo.Name));
                intents.Add(new global::Android.Content.PM.LabeledIntent(emailIntent, resolveInfo.ActivityInfo.PackageName, resolveInfo.LoadLabel(Activity.PackageManager), resolveInfo.Icon));
            }

            try
            {
                var title = Resources.GetString(Resource.String.contact_form_activity_chooser_title);
                // The last labeled intent is the chooser's main target and the rest are offered as
                // initial intents; with three apps, the third is the target and the first two are
                // extras. With no apps, indexing at -1 throws and the general catch completes the
                // task as Failed.
                var chooser = Intent.CreateChooser(intents[intents.Count - 1], title);
                intents.RemoveAt(intents.Count - 1);
                chooser.PutExtra(Intent.ExtraInitialIntents, intents.ToArray());
                StartActivityForResult(chooser, SendEmailResultCode);
            }
            catch (ActivityNotFoundException error)
            {
                logger.WarnException("Couldn't launch email activity", error);
                sendEmailTCS.TrySetResult(new SubmitFeedbackResult
                {
                    Result = FeedbackResponseResult.Failed
                });
            }
            catch (Exception)
            {
                sendEmailTCS.TrySetResult(new SubmitFeedbackResult
                {
                    Result = FeedbackResponseResult.Failed
                });
            }

            // The task may already be complete here (Failed) or be completed later by
            // OnActivityResult, or canceled by a newer submission.
            return sendEmailTCS.Task;
        }

        public override bool OnBackPressed()
        {
            CloseKeyboard();
            return base.OnBackPressed();
        }

        private static void SetStrictModeForUriExposure()
        {
            if ((int)Build.VERSION.SdkInt >= 24)
            {
                StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().PenaltyDeathOnFileUriExposure().Build());
            }
        }

        /// <summary>
        /// A visible overlay means a submission is in progress, so no keyboard is raised. Otherwise
        /// focus goes to the email field when it is empty and to the feedback field when it is not.
        /// </summary>
        private void HandleResumeKeyboard()
        {
            if (overlay.Visibility != ViewStates.Visible)
            {
                if (userEmailText.Text.Length == 0)
                {
                    userEmailText.RequestFocus();
                    InputMethodManager.FromContext(Activity).ShowSoftInput(userEmailText, ShowFlags.Implicit);
                }
                else
                {
                    feedbackText.RequestFocus();
                    InputMethodManager.FromContext(Activity).ShowSoftInput(feedbackText, ShowFlags.Implicit);
                }
            }
        }

        /// <summary>
        /// The message/rfc822 type makes mail apps accept the intent, and the read-permission flag
        /// lets the chosen app open the attached content URI.
        /// </summary>
        private Intent CreateLogDataIntent(string subject, string feedback, global::Java.IO.File logFile)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraEmail, new [] {Config.Instance.SupportEmailAddress});
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.PutExtra(Intent.ExtraText, feedback);

            if (logFile != null)
            {
                var fileUri = FileProvider.GetUriForFile(Context, fileProviderAuthority, logFile);
                intent.PutExtra(Intent.ExtraStream, fileUri);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            }
            return intent;
        }

        /// <summary>
        /// The email indicator first appears after the email field loses focus. The last focused
        /// field is remembered so CloseKeyboard can hide the keyboard from it.
        /// </summary>
        void EditFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                if (((View)sender).Id == userEmailText.Id)
                    emailIndicator.Visibility = ViewStates.Visible;
            }
            else
            {
                currentFocusView = (View)sender;
            }
        }

        void EmailTextChanged(object sender, TextChangedEventArgs e)
        {
            contactUsViewModel.UserEmail = userEmailText.Text;
        }

        void FeedbackChanged(object sender, TextChangedEventArgs e)
        {
            contactUsViewModel.UserFeedback = feedbackText.Text;
        }

        /// <summary>
        /// Posted to the UI thread so it works from any thread; nothing happens when the fragment
        /// has no Activity.
        /// </summary>
        void UpdateEmailValidIndicator()
        {
            Activity?.RunOnUiThread(() =>
            {
                emailIndicator.SetImageDrawable(Support.Util.GetDrawable(
                    contactUsViewModel.UserEmailIsValid
                        ? Resource.Drawable.checkmark_green
                        : Resource.Drawable.x_red, Activity));
            });
        }

        /// <summary>
        /// A disabled button keeps its icon at alpha 55 of 255, about 22% opacity; the null checks
        /// cover the time before the menu exists.
        /// </summary>
        void UpdateSendButton()
        {
            Activity?.RunOnUiThread(() =>
            {
                if (contactUsViewModel.IsFormValid)
                {
                    sendMenuItem?.SetEnabled(true);
                    sendMenuItem?.Icon?.SetAlpha(255);
                }
                else
                {
                    sendMenuItem?.SetEnabled(false);
                    sendMenuItem?.Icon?.SetAlpha(55);
                }
            });
        }

        void ClickedCancel()
        {
            CloseKeyboard();
            OurActivity.FinishCurrentFragment();
        }

        /// <summary>
        /// async void, so the fragment may be detached by the time the result arrives. The default
        /// texts are the success ones and are replaced for canceled or failed results.
        /// </summary>
        async void ClickedSend()
        {
            if (!contactUsViewModel.IsFormValid)
                return;

            if (!availableNetwork)
            {
                OurActivity.ShowInternetError();
                return;
            }

            CloseKeyboard();
            // The overlay covers the form while the mail app is open and also suppresses the
            // keyboard in HandleResumeKeyboard on return.
            overlay.Visibility = ViewStates.Visible;

            var titleString = GetString(Resource.String.contactus_success_titletext);
            var bodyString = GetString(Resource.String.contactus_success_bodytext);

            var result = await contactUsViewModel.SubmitFeedback();
            if (result.IsCanceled)
            {
                titleString = GetString(Resource.String.contactus_canceled_titletext);
                bodyString = GetString(Resource.String.contactus_canceled_bodytext);
            }
            else if (!result.IsSuccess)
            {
                titleString = GetString(Resource.String.contactus_failed_titletext);
                bodyString = GetString(Resource.String.contactus_failed_bodytext);
            }

            // The dialog is shown 100 ms after the result arrives instead of at once.
            const int delayForReceivingInput = 100;
            overlay.PostDelayed(() =>
            {
                var builder = new AlertDialog.Builder(Activity, Resource.Style.AppThemeDialog);

                builder.SetTitle(titleString)
                    .SetMessage(bodyString)
                    .SetPositiveButton(Resource.String.general_ok, (sender, args) =>
                    {
                        ClickedCancel();
                        ((global::Android.App.Dialog)sender).Dismiss();
                    })
                    .Show();
            }, delayForReceivingInput);
        }

        void CloseKeyboard()
        {
            if (currentFocusView != null)
            {
                currentFocusView.ClearFocus();
                Support.Util.CloseKeyboard(currentFocusView);
            }
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case nameof(ContactUsViewModel.UserEmailIsValid):
                    UpdateEmailValidIndicator();
                    return;

                case nameof(ContactUsViewModel.IsFormValid):
                    UpdateSendButton();
                    return;
            }
        }

        private string CreateExtraUserInfo()
        {
            var memberId = App?.MemberSession?.Member?.Id;
            var deviceInfo = Build.Manufacturer + " " + Build.Model;
            var osVersion = Build.VERSION.Release;
            var userInfo = "Name:" + contactUsViewModel.UserName + ", Email:" + contactUsViewModel.UserEmail;
            var body = $"\n\n{userInfo}\n\n{deviceInfo} running Android {osVersion}, Member Id: {memberId?.ToString() ?? "Unknown"}";
            return body;
        }

        private string CreateSubject()
        {
            var packageInfo = Activity.Application.PackageManager.GetPackageInfo(Activity.Application.PackageName, 0);
            var appVersionName = packageInfo.VersionName;
            var versionCode = $".{packageInfo.VersionCode}";
            var cleanVersionName = appVersionName.Replace(versionCode, string.Empty);
            var subject = $"{contactUsViewModel.UserEmail} - Android {Config.Instance.NetworkName} {cleanVersionName} - {incomingSubject}";
            return subject;
        }

        /// <summary>
        /// Writes the current log text into a new file under the app's files/logs directory, named
        /// by the current tick count. Any failure, including an unwritable directory, returns null
        /// so the mail goes out without an attachment.
        /// </summary>
        private global::Java.IO.File CreateLogFile()
        {
            try
            {
                var directory = new global::Java.IO.File(Context.FilesDir, "logs");
                if (!directory.Exists())
                    directory.Mkdirs();
                if (!directory.CanWrite())
                {
                    logger.Warn("Cannot write log file to path.");
                    return null;
                }

                var logFilePath = new global::Java.IO.File(directory, $"Log-{DateTime.Now.Ticks}.txt");
                var logMessages = LogfileWriter.GetLog();
                logFilePath.CreateNewFile();

                var bufferedWriter = new BufferedWriter(new FileWriter(logFilePath, true));
                bufferedWriter.Write(logMessages);
                bufferedWriter.Close();

                return logFilePath;
            }
            catch (Exception e)
            {
                logger.ErrorException("Ironic, error creating a log file...", e);
                return null;
            }
        }
    }
}
