/*
 * Shows the member's account settings screen and lets the member edit them. An AccountViewModel is
 * created in OnCreate, and OnCreateView binds the views to it and fills them once through
 * PopulateAccountInfo. After that, single rows refresh whenever the view model raises
 * PropertyChanged. Switches write straight back to the view model or the Application object, and
 * the equalizer switch first asks for confirmation while audio is active. Avatar changes start a
 * camera or gallery activity; OnActivityResult decodes the image, rotates it by its EXIF
 * orientation, stores it as a JPEG in isolated storage and hands the new URI to the view model.
 * The scroll position and the pending camera file path survive through the saved instance state.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Support;
using IxsaZo.ViewModels;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using File = Java.IO.File;
using Logger = IxsaZo.Logging.Logger;
using Mode = IxsaZo.Playback.AudioPlayer.PlaybackMode;
using Orientation = Android.Media.Orientation;

namespace IxsaZo.Android.Fragments
{
    public class AccountFragment : ContentFragment
    {
        /// <summary>
        /// Request codes passed to StartActivityForResult. OnActivityResult tells camera and
        /// gallery results apart by these values, so the two must stay distinct.
        /// </summary>
        public const int AvatarGallerySelectRequestCode = 1;
        public const int AvatarTakePhotoRequestCode = 2;

        /// <summary>
        /// Bundle keys written in OnSaveInstanceState and read back in OnActivityCreated; both
        /// places must use the same key.
        /// </summary>
        const string ScrollViewPositionKey = "AccountFragment.ScrollViewPosition";
        const string AvatarFilePathKey = "AccountFragment.AvatarFilePath";

        /// <summary>
        /// These are static, so every instance of this fragment shares them. TakeNewAvatarPhoto
        /// sets both, and OnActivityResult reads avatarFile after the camera returns, possibly in a
        /// newly created fragment instance.
        /// </summary>
        static File photoDir;
        static File avatarFile;

        readonly Logger logger = Logging.LogManager.GetLogger("AccountFragment");

        Application androidApp;
        ScrollView scrollView;

        RelativeLayout avatarPopupMenuRelativeLayout;
        ImageView avatarImageView;

        TextView firstNameTextView;
        ProgressBar firstNameProgressBar;

        TextView lastNameTextView;
        ProgressBar lastNameProgressBar;

        TextView emailTextView;
        ProgressBar emailProgressBar;

        TextView accountTypeTextView;
        ProgressBar accountTypeProgressBar;

        RelativeLayout accountTypeButton;

        TextView cellQualityTextView;
        ProgressBar cellQualityProgressBar;

        TextView wifiQualityTextView;
        ProgressBar wifiQualityProgressBar;

        RelativeLayout cellQualityRelativeLayout;
        RelativeLayout wifiQualityRelativeLayout;

        Switch autoLockScreenSwitch;

        RelativeLayout inboxRelativeLayout;

        Switch pushNotificationsSwitch;

        RelativeLayout contactSupportRelativeLayout;

        LinearLayout navigationSectionLinearLayout;
        Switch openPlayerOnTuneInSwitch;
        Switch enableThirdPartyEqSwitch;
        RelativeLayout exitAppRelativeLayout;
        RelativeLayout logOutRelativeLayout;

        AccountViewModel viewModel;

        TextView editAvatarTextView;
        PopupMenu avatarPopupMenu;
        /// <summary>
        /// Pixel size read from a dimension resource in OnCreateView. It bounds both the width and
        /// the height whenever an avatar image is decoded.
        /// </summary>
        int avatarSize;

        /// <summary>
        /// The equalizer dialog's cancel button sets this just before it flips the switch back. The
        /// CheckedChange raised by that flip is then consumed here instead of opening the dialog a
        /// second time.
        /// </summary>
        bool skipNextEqCheckedChanged;

        /// <summary>
        /// Counts taps on the build version label. It reaches 5 on the fifth tap and is then parked
        /// at -1.
        /// </summary>
        int easterEggCounter;

        public AccountFragment()
            : base(Resource.Layout.AccountFragment, "account")
        {
        }

        /// <summary>
        /// Used by the Xamarin runtime when it wraps an existing Java object; it only forwards the
        /// handle.
        /// </summary>
        public AccountFragment(IntPtr a, JniHandleOwnership b) : base(a, b)
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetHasOptionsMenu(true);

            Title = Resources.GetString(Resource.String.account_title);

            // The cast gives access to App, PushEnabled and EnableThirdPartyEqualizers, which are
            // used throughout this fragment.
            androidApp = (Application)MainActivity.Application;

            // The view model follows the fragment's lifetime: it is created here and disposed in
            // OnDestroy. The PropertyChanged subscription follows the shorter lifetime of the
            // view.
            viewModel = new AccountViewModel(androidApp.App);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            viewModel.Dispose();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Read before PopulateAccountInfo runs, because that method decodes the stored avatar
            // at this size.
            avatarSize = Resources.GetDimensionPixelSize(Resource.Dimension.user_avatar_edit_size);

            scrollView = this.FindViewById<ScrollView>(Resource.Id.scrollView1);

            avatarImageView = this.FindViewById<ImageView>(Resource.Id.avatarImageView);

            firstNameTextView = this.FindViewById<TextView>(Resource.Id.firstNameTextView);
            firstNameProgressBar = this.FindViewById<ProgressBar>(Resource.Id.firstNameProgressBar);

            lastNameTextView = this.FindViewById<TextView>(Resource.Id.lastNameTextView);
            lastNameProgressBar = this.FindViewById<ProgressBar>(Resource.Id.lastNameProgressBar);

            emailTextView = this.FindViewById<TextView>(Resource.Id.emailTextView);
            emailProgressBar = this.FindViewById<ProgressBar>(Resource.Id.emailProgressBar);

            accountTypeTextView = this.FindViewById<TextView>(Resource.Id.accountTypeTextView);
            accountTypeProgressBar = this.FindViewById<ProgressBar>(Resource.Id.accountTypeProgressBar);
            accountTypeButton = this.FindViewById<RelativeLayout>(Resource.Id.accountTypeButton);

            cellQualityTextView = this.FindViewById<TextView>(Resource.Id.cellQualityTextView);
            cellQualityProgressBar = this.FindViewById<ProgressBar>(Resource.Id.cellQualityProgressBar);

            wifiQualityTextView = this.FindViewById<TextView>(Resource.Id.wifiQualityTextView);
            wifiQualityProgressBar = this.FindViewById<ProgressBar>(Resource.Id.wifiQualityProgressBar);

            cellQualityRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.cellQualityRelativeLayout);
            wifiQualityRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.wifiQualityRelativeLayout);

            autoLockScreenSwitch = this.FindViewById<Switch>(Resource.Id.autoLockScreenSwitch);
            
            inboxRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.inboxRelativeLayout);
            
            pushNotificationsSwitch = this.FindViewById<Switch>(Resource.Id.pushNotificationsSwitch);
            
            contactSupportRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.contactSupportLayout);

            var buildVersionTextView = this.FindViewById<TextView>(Resource.Id.buildVersion);

            navigationSectionLinearLayout = this.FindViewById<LinearLayout>(Resource.Id.navigationSectionLinearLayout);
            openPlayerOnTuneInSwitch = this.FindViewById<Switch>(Resource.Id.openPlayerOnTuneInSwitch);
            enableThirdPartyEqSwitch = this.FindViewById<Switch>(Resource.Id.enableThirdPartyEqSwitch);
            exitAppRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.exitAppRelativeLayout);
            logOutRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.logOutRelativeLayout);

            editAvatarTextView = this.FindViewById<TextView>(Resource.Id.editAvatarTextView);
            avatarPopupMenuRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.avatarPopupMenuRelativeLayout);

            // The popup is anchored to its own layout rather than to the image. Both the avatar
            // image and the edit label open it.
            avatarPopupMenu = new PopupMenu(Activity, avatarPopupMenuRelativeLayout);
            avatarPopupMenu.Inflate(Resource.Menu.account_avatar_popup_menu);
            avatarPopupMenu.MenuItemClick += AvatarMenuOnItemClicked;

            // Subscribed before the initial fill so that later changes reach the views;
            // OnDestroyView removes it again.
            viewModel.PropertyChanged += ViewModelOnPropertyChanged;

            // The navigation options show only when MemberIsPremium is true. A null value, meaning
            // the tier is not known yet, hides them just like false. UpdatePropertyView repeats
            // this rule when the value changes.
            navigationSectionLinearLayout.Visibility = viewModel.MemberIsPremium == true
                ? ViewStates.Visible
                : ViewStates.Gone;

            PopulateAccountInfo();

            // Each switch gets its starting Checked value before its CheckedChange handler is
            // attached, so these assignments do not write back. The auto-lock switch shows the
            // inverse of KeepScreenOn: checked means the screen may lock.
            autoLockScreenSwitch.Checked = !viewModel.KeepScreenOn;

            pushNotificationsSwitch.Checked = androidApp.PushEnabled;

            avatarImageView.Click += (sender, args) => avatarPopupMenu.Show();
            editAvatarTextView.Click += (sender, args) => avatarPopupMenu.Show();

            openPlayerOnTuneInSwitch.Checked = viewModel.OpenPlayerOnTuneIn;
            openPlayerOnTuneInSwitch.CheckedChange += (sender, args) =>
            {
                viewModel.OpenPlayerOnTuneIn = openPlayerOnTuneInSwitch.Checked;
            };

            // Tapping the account type row navigates to the premium screen.
            accountTypeButton.Click += (sender, args) => MainActivity.NavigateTo("premium");
            accountTypeButton.AddTouchFeedback(Activity, Resource.Attribute.selectableItemBackground, Resource.Drawable.bg_cell_dark_touch);

            // Each quality row opens stream-set selection for its own network type.
            cellQualityRelativeLayout.Click += (sender, args) => Util.Go(Route.SpecificStreamset(IxsaZoApplication.NetworkType.Cellular));
            cellQualityRelativeLayout.AddTouchFeedback(Activity, Resource.Attribute.selectableItemBackground, Resource.Drawable.bg_cell_dark_touch);

            wifiQualityRelativeLayout.Click += (sender, args) => Util.Go(Route.SpecificStreamset(IxsaZoApplication.NetworkType.WiFi));

            autoLockScreenSwitch.CheckedChange += (sender, e) =>
            {
                // Inverts again, so the stored KeepScreenOn stays the opposite of the switch.
                viewModel.KeepScreenOn = !autoLockScreenSwitch.Checked;
            };

            pushNotificationsSwitch.CheckedChange += (sender, e) =>
            {
                // Logs the choice, then passes it to the Application, which holds the push opt-in
                // state.
                var newCheckStatus = pushNotificationsSwitch.Checked;

                logger.Info("New push notification status: {0}", newCheckStatus ? "opt-in" : "opt-out");

                androidApp.PushEnabled = newCheckStatus;
            };

            // Seeded from the Application before the handler is attached, so this starting value
            // skips the confirmation logic.
            enableThirdPartyEqSwitch.Checked = androidApp.EnableThirdPartyEqualizers;
            enableThirdPartyEqSwitch.CheckedChange += EnableThirdPartyEqSwitchOnCheckedChange;

            wifiQualityRelativeLayout.AddTouchFeedback(Activity, Resource.Attribute.selectableItemBackground, Resource.Drawable.bg_cell_dark_touch);

            logOutRelativeLayout.Click += (sender, e) => viewModel.Logout();
            logOutRelativeLayout.AddTouchFeedback(Activity, Resource.Attribute.selectableItemBackground, Resource.Drawable.bg_cell_dark_touch);

            exitAppRelativeLayout.Click += (sender, e) =>
            {
                // The cast requires the hosting activity to derive from BaseActivity; any other
                // host throws InvalidCastException here.
                var activity = (BaseActivity)Activity;
                activity.ExitApp();
            };
            exitAppRelativeLayout.AddTouchFeedback(Activity, Resource.Attribute.selectableItemBackground, Resource.Drawable.bg_cell_dark_touch);

            contactSupportRelativeLayout.Click += (sender, e) => Util.Go(Route.Support);
            contactSupportRelativeLayout.AddTouchFeedback(Activity, Resource.Attribute.selectableItemBackground, Resource.Drawable.bg_cell_dark_touch);

            var app = Activity.Application;
            // Flags value 0 requests only the basic package info, which is enough for the version
            // name and code.
            var appInfo = app.PackageManager.GetPackageInfo(app.PackageName, 0);
            var displayVersionName = appInfo.VersionName.Replace(string.Format(".{0}", appInfo.VersionCode), string.Empty);

            buildVersionTextView.Text = string.Format("Version: {0} ({1})",
                displayVersionName,
                appInfo.VersionCode
            );

            // The pre-increment makes the fifth tap the first to pass: taps one to four leave the
            // counter at 1 to 4 and return.
            buildVersionTextView.Click += (sender, args) =>
            {
                // -1 means the easter egg toast was already shown.
                if (easterEggCounter == -1 || ++easterEggCounter < 5)
                    return;

                // Set before the toast so that later taps hit the -1 check. The counter is a
                // field, so the toast appears once per fragment instance, even when the view is
                // recreated.
                easterEggCounter = -1;

                Toast.MakeText(Activity, "The easter egg you are looking for is not here. Go SEARCH for it elsewhere.", ToastLength.Long).Show();
            };

            inboxRelativeLayout.Click += (sender, args) => 
            {
            };
            inboxRelativeLayout.AddTouchFeedback(Activity, Resource.Attribute.selectableItemBackground, Resource.Drawable.bg_cell_dark_touch);

            return RootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Pairs with the subscription in OnCreateView. The view model outlives the view, so
            // without this it would keep updating detached views, and a recreated view would add a
            // second handler.
            viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // scrollView stays null until OnCreateView has run, for example when state is saved
            // for a fragment that never built its view.
            if (scrollView != null)
            {
                outState.PutInt(ScrollViewPositionKey, scrollView.ScrollY);
            }

            // The camera's photo path outlives a process that the system ends while the camera
            // app is in front.
            outState.PutString(AvatarFilePathKey, avatarFile?.Path);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Restored here because this runs after OnCreateView, when scrollView exists. The ?.
            // and == true together skip a null bundle on first creation.
            if (savedInstanceState?.ContainsKey(ScrollViewPositionKey) == true)
            {
                scrollView.ScrollTo(0, savedInstanceState.GetInt(ScrollViewPositionKey));
            }

            // The pattern match checks for a null bundle and a missing path at once. In either
            // case any avatarFile already set in this process stays untouched.
            if (savedInstanceState?.GetString(AvatarFilePathKey) is string avatarFilePath)
            {
                avatarFile = new File(avatarFilePath);
            }
        }

        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Stays null when the request code is unknown or the user cancelled; the null check
            // below then makes the call a no-op.
            Bitmap avatarBitmap = null;

            if (requestCode.Equals(AvatarGallerySelectRequestCode) && resultCode.Equals(Result.Ok))
            {
                // Gallery images are loaded at full size through the content resolver, unlike the
                // bounded camera decode. The EXIF orientation is then read from the path of the
                // returned URI.
                avatarBitmap = MediaStore.Images.Media.GetBitmap(Activity.ContentResolver, data.Data);
                avatarBitmap = RotateAvatar(data.Data.Path, avatarBitmap);
            }
            else if (requestCode.Equals(AvatarTakePhotoRequestCode) && resultCode.Equals(Result.Ok))
            {
                // Camera: avatarFile was set in TakeNewAvatarPhoto, or restored from the saved state
                // if the process was ended while the camera app was in front. The decode is bounded
                // to avatarSize on both sides.
                avatarBitmap = BitmapUtil.MemorySafeBitmapDecode(avatarFile.Path, avatarSize, avatarSize);
                avatarBitmap = RotateAvatar(avatarFile.Path, avatarBitmap);
                // The camera's output file is deleted once decoded; the lasting copy is the one
                // UpdateAvatar stores.
                avatarFile.Delete();
            }

            if (avatarBitmap == null)
                return;

            UpdateAvatar(avatarBitmap);
        }

        /// <summary>
        /// Maps the EXIF orientation tag to degrees clockwise. A missing tag defaults to Normal,
        /// and any value other than the three rotations, including the mirrored ones, gives 0, so
        /// such images are left unturned.
        /// </summary>
        static int GetImageRotation(string imagePath)
        {
            var exif = new ExifInterface(imagePath);
            var orientation = (Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Normal);

            switch (orientation)
            {
                case Orientation.Rotate90:
                    return 90;
                case Orientation.Rotate180:
                    return 180;
                case Orientation.Rotate270:
                    return 270;
            }

            return 0;
        }

        /// <summary>
        /// Writes to a temporary name first and only then replaces the old file. If Compress
        /// throws, the previous avatar is left in place rather than a partial file. The returned
        /// URI is the same on every call.
        /// </summary>
        static System.Uri StoreAvatar(Bitmap avatar)
        {
            using (var storage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var file = storage.CreateFile("local-profile.jpg~"))
                {
                    // JPEG quality 85, on a scale of 0 to 100.
                    avatar.Compress(Bitmap.CompressFormat.Jpeg, 85, file);
                }

                // IsolatedStorageFile.MoveFile will not overwrite an existing file, so the old
                // avatar is deleted first.
                if (storage.FileExists("local-profile.jpg"))
                {
                    storage.DeleteFile("local-profile.jpg");
                }

                storage.MoveFile("local-profile.jpg~", "local-profile.jpg");
            }

            return new System.Uri("isostore:local-profile.jpg");
        }

        void EnableThirdPartyEqSwitchOnCheckedChange(object checkedChangeSender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Consumes the flag set by the cancel button, so only that one programmatic flip is
            // ignored.
            if (skipNextEqCheckedChanged)
            {
                skipNextEqCheckedChanged = false;
                return;
            }

            var audioPlayer = androidApp.App.AudioPlayer;

            // Only a stopped player in Live mode takes the change without asking. Any other state
            // or mode brings up the dialog.
            if (audioPlayer.State != Playback.AudioPlayer.PlaybackState.Stopped || audioPlayer.Mode != Mode.Live)
            {
                // Show confirmation because we need to stop the audio player...
                var builder = new AlertDialog.Builder(Activity, Resource.Style.NoFrameDialog);

                builder.SetPositiveButton(Resource.String.ok, (sender, args) =>
                {
                    // By the time OK is pressed the switch has already flipped, so Checked holds
                    // the member's new choice.
                    androidApp.EnableThirdPartyEqualizers = enableThirdPartyEqSwitch.Checked;
                });
                builder.SetNegativeButton(Resource.String.cancel, (sender, args) =>
                {
                    // Set before flipping the switch back, because that flip raises CheckedChange
                    // again and would otherwise reopen this dialog.
                    skipNextEqCheckedChanged = true;
                    enableThirdPartyEqSwitch.Checked = !enableThirdPartyEqSwitch.Checked;
                });
                builder.SetMessage(Resource.String.confirm_third_party_eq_change);

                var dlg = builder.Create();
                dlg.Show();
            }
            else
            {
                androidApp.EnableThirdPartyEqualizers = enableThirdPartyEqSwitch.Checked;
            }
        }

        void AvatarMenuOnItemClicked(object sender, PopupMenu.MenuItemClickEventArgs args)
        {
            // Items come from account_avatar_popup_menu; any other item ID is ignored.
            switch (args.Item.ItemId)
            {
                case Resource.Id.avatarMenuTakePhoto:
                    // Only Java.IO.IOException is caught and logged, which leaves the avatar
                    // unchanged; other exceptions propagate.
                    try
                    {
                        TakeNewAvatarPhoto();
                    }
                    catch (Java.IO.IOException ex)
                    {
                        logger.ErrorException("Couldn't take avatar photo because of an IOException", ex);
                    }
                    break;
                case Resource.Id.avatarMenuBrowsePhoto:
                    SelectAvatarPhotoFromGallery();
                    break;
            }
        }

        /// <summary>
        /// Maps a view-model property name to its text view and progress bar. It then shows either
        /// the bar, when the value is null and assumeLoadingIfNull is set, or the text. Names with
        /// no matching case are logged at debug level and ignored. ViewModelOnPropertyChanged
        /// always passes false, so a value that turns null later shows as blank text, not as
        /// loading.
        /// </summary>
        void UpdatePropertyView(string propertyName, bool assumeLoadingIfNull)
        {
            ProgressBar progressBar = null;
            TextView textView = null;
            string textToSet = null;

            switch (propertyName)
            {
                case nameof(viewModel.MemberFirstName):
                    textView = firstNameTextView;
                    progressBar = firstNameProgressBar;
                    textToSet = viewModel.MemberFirstName;
                    break;
                case nameof(viewModel.MemberLastName):
                    textView = lastNameTextView;
                    progressBar = lastNameProgressBar;
                    textToSet = viewModel.MemberLastName;
                    break;
                case nameof(viewModel.MemberEmail):
                    textView = emailTextView;
                    progressBar = emailProgressBar;
                    textToSet = viewModel.MemberEmail;
                    break;
                // Besides the tier text, this case toggles the navigation section. A null value
                // leaves textToSet null, so the progress bar shows while the tier is unknown.
                case nameof(viewModel.MemberIsPremium):
                    navigationSectionLinearLayout.Visibility = viewModel.MemberIsPremium == true
                        ? ViewStates.Visible
                        : ViewStates.Gone;

                    textView = accountTypeTextView;
                    progressBar = accountTypeProgressBar;

                    if (viewModel.MemberIsPremium.HasValue)
                    {
                        textToSet = viewModel.MemberIsPremium.Value
                                    ? Resources.GetString(Resource.String.account_tier_premium)
                                    : Resources.GetString(Resource.String.account_tier_free);
                    }
                    break;
                case nameof(viewModel.CellularStreamSet):
                    textView = cellQualityTextView;
                    progressBar = cellQualityProgressBar;
                    // A null stream set leaves textToSet null and falls to the visibility rule
                    // below; the WiFi case works the same way.
                    if (viewModel.CellularStreamSet != null)
                    {
                        textToSet = viewModel.CellularStreamSet.Description;
                    }
                    break;
                case nameof(viewModel.WiFiStreamSet):
                    textView = wifiQualityTextView;
                    progressBar = wifiQualityProgressBar;
                    if (viewModel.WiFiStreamSet != null)
                    {
                        textToSet = viewModel.WiFiStreamSet.Description;
                    }
                    break;
            }

            if (progressBar == null || textView == null)
            {
                logger.Debug("Update PropertyView called with unknown propertyName \"{0}", propertyName);

                return;
            }

            // For example, PopulateAccountInfo passes true for the email, so a null email shows
            // the progress bar. It passes false for the first name, so a null first name shows an
            // empty text.
            if (assumeLoadingIfNull && textToSet == null)
            {
                progressBar.Visibility = ViewStates.Visible;
                textView.Visibility = ViewStates.Gone;
            }
            else
            {
                progressBar.Visibility = ViewStates.Gone;
                textView.Visibility = ViewStates.Visible;
            }

            // Text is set in both branches, so a row that is loading also holds an empty string
            // until its value arrives.
            textView.Text = textToSet ?? string.Empty;
        }

        /// <summary>
        /// Sets the avatar and each row once, in the order listed. First and last names pass false,
        /// so a missing name shows blank; the other rows pass true and show progress bars until
        /// their values arrive.
        /// </summary>
        void PopulateAccountInfo()
        {
            // Without a stored avatar URI, the image view keeps whatever image the layout gives
            // it.
            if (viewModel.MemberAvatarUri != null)
            {
                avatarImageView.SetImageBitmap(BitmapUtil.ImageFromLocalUri(viewModel.MemberAvatarUri, avatarSize, avatarSize));
            }

            UpdatePropertyView(nameof(viewModel.MemberFirstName), false);
            UpdatePropertyView(nameof(viewModel.MemberLastName), false);
            UpdatePropertyView(nameof(viewModel.MemberEmail), true);
            UpdatePropertyView(nameof(viewModel.MemberIsPremium), true);
            UpdatePropertyView(nameof(viewModel.CellularStreamSet), true);
            UpdatePropertyView(nameof(viewModel.WiFiStreamSet), true);
            UpdatePropertyView(nameof(viewModel.CellularDataUsage), true);
            UpdatePropertyView(nameof(viewModel.WiFiDataUsage), true);
        }

        void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            UpdatePropertyView(args.PropertyName, false);
        }

        void TakeNewAvatarPhoto()
        {
            // The folder is a subfolder of the public Pictures directory, named by
            // Config.Instance.NetworkKey. Mkdirs also creates any missing parent folders.
            photoDir = new File(global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryPictures), Config.Instance.NetworkKey);

            if (!photoDir.Exists())
            {
                photoDir.Mkdirs();
            }

            var intent = new Intent(MediaStore.ActionImageCapture);

            // The file name is fixed, so each capture overwrites the previous one. With
            // ExtraOutput set, the camera app writes the full image to this file URI instead of
            // returning it in the result.
            avatarFile = new File(photoDir, "member_avatar.jpg");
            intent.PutExtra(MediaStore.ExtraOutput, global::Android.Net.Uri.FromFile(avatarFile));

            // The static avatarFile must be set before this call, because OnActivityResult reads
            // it when the camera returns.
            StartActivityForResult(intent, AvatarTakePhotoRequestCode);
        }

        void SelectAvatarPhotoFromGallery()
        {
            // Picks from external image media; the chosen image's content URI comes back in the
            // result Intent's Data.
            var photoSelectIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);

            StartActivityForResult(photoSelectIntent, AvatarGallerySelectRequestCode);
        }

        /// <summary>
        /// Returns a new bitmap turned clockwise by the image's EXIF rotation, or the input bitmap
        /// itself when the rotation is 0. For a 90 degree turn, a 400x300 input gives a 300x400
        /// result.
        /// </summary>
        Bitmap RotateAvatar(string imagePath, Bitmap avatarBitmap)
        {
            var rotation = GetImageRotation(imagePath);
            Bitmap rotatedBitmap = null;

            logger.Debug("Found rotation of {0} degrees in avatar{1}.", rotation, rotation == 0 ? string.Empty : "rotating");

            if (rotation != 0)
            {
                var matrix = new Matrix();

                // An empty Matrix plus PreRotate gives a pure rotation about the origin;
                // CreateBitmap then sizes the output to fit the rotated bounds.
                matrix.PreRotate(rotation);

                rotatedBitmap = Bitmap.CreateBitmap(avatarBitmap, 0, 0, avatarBitmap.Width, avatarBitmap.Height, matrix, false);
            }

            return rotatedBitmap ?? avatarBitmap;
        }

        /// <summary>
        /// Stores the bitmap first, then reloads it from the stored file at avatarSize. The view
        /// thus shows the same decoded copy that PopulateAccountInfo will load next time. The view
        /// model receives the URI only after the file exists.
        /// </summary>
        void UpdateAvatar(Bitmap newAvatar)
        {
            var avatarUri = StoreAvatar(newAvatar);

            avatarImageView.SetImageBitmap(BitmapUtil.ImageFromLocalUri(avatarUri, avatarSize, avatarSize));

            viewModel.MemberAvatarUri = avatarUri;
        }
    }
}
