/*
 * Builds and starts an Android text-sharing flow in which each target app gets its own message.
 * BuildShareIntents must run first: it stores the context, the sender tag, the default ShareObject
 * and a list of labeled per-app intents in static fields. StartShareActivity later reads that
 * state and, depending on the API level, opens a plain system chooser, the prebuilt chooser with
 * extra initial intents, or a custom AlertDialog list. The chooser's broadcast receiver and the
 * dialog's click handler both send the chosen app to LogFlurryEvent, which turns names into an
 * analytics platform and item. Twitter text is fitted to a character budget separately.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using System;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Android.Util;
using System.Collections;
using System.Linq;
using Android.Graphics;
using System.Collections.Generic;
using IxsaZo.Logging;
using IxsaZo.Support;
using AndroidResource = Android.Resource;
using IxsaZo.Android.CR;
using Android.App;
using Android.Text;
using Android.Widget;
using Android.Views;

namespace IxsaZo.Android.Support
{
    public static class ShareHelper
    {
        public const string TargetFacebook = "facebook";
        public const string TargetTwitter = "twitter";

        /// <summary>
        /// The 280-character budget is checked against message length plus TwitterLinkLength, so a
        /// message fits only if it is at most 257 characters.
        /// </summary>
        private const int MaxLengthTwitter = 280;
        public const int MaxLengthSubject = 100;

        private const int TwitterLinkLength = 23;

        private static readonly Logger logger = LogManager.GetLogger("ShareHelper");

        /// <summary>
        /// These values are matched by substring with Contains, so "mail" also matches any package
        /// or class name that contains those letters.
        /// </summary>
        private static readonly string GmailComponentName = "android.gm";
        private static readonly string GmailInboxComponentName = "android.apps.inbox";
        private static readonly string EmailComponentName = "mail";
        private static readonly string FacebookComponentName = "facebook";
        private static readonly string TwitterComponentName = "twitter";

        /// <summary>
        /// Static state shared by every method here; each BuildShareIntents call overwrites it, and
        /// StartShareActivity uses whatever the last call left.
        /// </summary>
        private static Context context;
        /// <summary>
        /// Assigned only on API 22 and above; on older devices it keeps its previous value or stays
        /// null.
        /// </summary>
        public static Intent ShareIntent { get; private set; }

        private static ArrayList shareIntentsList;
        private static ShareObject shareObject;

        private static string currentSharingSender;
        public const string SharingSenderTrack = "track";
        public const string SharingSenderChannel = "channel";
        public const string SharingSenderShow = "show";
        public const string SharingSenderCurator = "curator";
        public const string SharingSenderPlaylist = "playlist";

        /// <summary>
        /// The builder runs three times: once for the default share, once for Facebook and once for
        /// Twitter (with the Twitter name). The dictionary keys are later matched as substrings of
        /// package names.
        /// </summary>
        public static void BuildShareIntents(ShareObjectBuilder shareObjectBuilder, Context c, string sharingSender)
        {
            var defaultShare = shareObjectBuilder(Config.Instance.NetworkName);
            currentSharingSender = sharingSender;
            context = c;
            var customShares = new Dictionary<string, ShareObject>
            {
                {TargetFacebook, shareObjectBuilder(Config.Instance.NetworkName, TargetFacebook)},
                {TargetTwitter, shareObjectBuilder(Config.Instance.TwitterName, TargetTwitter)}
            };

            BuildShareIntent(defaultShare, customShares);
        }

        /// <summary>
        /// baseIntent is filled in as a side effect of BuildShareIntentsList and then becomes the
        /// chooser's main target. The labeled intents are added as initial intents, so the chooser
        /// lists them as well.
        /// </summary>
        private static void BuildShareIntent(ShareObject defaultShare, Dictionary<string, ShareObject> customShares)
        {
            shareObject = defaultShare;
            Intent baseIntent = new Intent();
            shareIntentsList = BuildShareIntentsList(defaultShare, customShares, baseIntent);
            if ((int)Build.VERSION.SdkInt >= 22)
            {
                // The IntentSender is created here, and a fresh receiver is registered, before the
                // chooser exists, so the pick can be reported back along with the sender tag.
                ShareIntent = Intent.CreateChooser(baseIntent, context.Resources.GetString(Resource.String.dialog_share), ShareChooserBroadcastReceiver.GetIntentSender(context, currentSharingSender));
                // Every element added to the list is a LabeledIntent, so the typed copy succeeds,
                // and array covariance lets it be passed as IParcelable[].
                IParcelable[] parcelables = (LabeledIntent[])shareIntentsList.ToArray(typeof(LabeledIntent));
                ShareIntent.PutExtra(Intent.ExtraInitialIntents, parcelables);
            }
        }

        /// <summary>
        /// Each app that accepts plain-text ACTION_SEND gets its share text. The first app without
        /// a custom share claims baseIntent. Every other app becomes a LabeledIntent. Apps with a
        /// custom share are listed first.
        /// </summary>
        private static ArrayList BuildShareIntentsList(ShareObject defaultShare, Dictionary<string, ShareObject> customShares, Intent baseIntent)
        {
            baseIntent.SetAction(Intent.ActionSend);
            baseIntent.SetType("text/plain");
            var resolvedInfos = context.PackageManager.QueryIntentActivities(baseIntent, 0);
            baseIntent.SetType("message/rfc822");
            var customShareList = new ArrayList();
            var intentsList = new ArrayList();
            var packageManager = context.PackageManager;
            for (int i = 0; i < resolvedInfos.Count; i++)
            {
                bool lastItem = i == resolvedInfos.Count - 1;
                ResolveInfo resolved = resolvedInfos[i];
                string packageName = resolved.ActivityInfo.PackageName;
                // Picks the custom share whose key appears in the package name, with the last
                // match winning; for example, "com.facebook.katana" contains "facebook". When
                // customShares is null, the result is null.
                var customShare = customShares?.Where(share => packageName.Contains(share.Key))
                                    ?.Select(s => s.Value)?.LastOrDefault();
                // This local shadows the static shareObject field; the static field still holds
                // the default share.
                var shareObject = customShare ?? defaultShare;

                // Apps with neither a custom nor a default share object are left out entirely.
                if (shareObject == null)
                {
                    continue;
                }

                // baseIntent is reused only while no package has claimed it, and only for an app
                // without a custom share or for the last resolved app. For example, with
                // [facebook, messaging, twitter], messaging claims it and the other two become
                // labeled intents. With [facebook] alone, facebook claims it because it is last.
                bool useOriginalIntent = baseIntent.Package == null && (customShare == null || lastItem);
                var isEmail = packageName.Contains(GmailComponentName) || packageName.Contains(EmailComponentName);
                // When reusing, the settings below are written into the chooser's main intent
                // itself.
                var targetedShareIntent = useOriginalIntent ? baseIntent : new Intent();
                
                targetedShareIntent.SetComponent(new ComponentName(packageName, resolved.ActivityInfo.Name));
                targetedShareIntent.SetAction(Intent.ActionSend);

                if (isEmail)
                {
                    // Mail targets get the rfc822 type, the disclaimer string appended, and the
                    // text parsed from HTML into styled text.
                    targetedShareIntent.SetType("message/rfc822");
                    var message = shareObject.Message + context.Resources.GetString(Resource.String.share_setttings_disclamer);
                    targetedShareIntent.PutExtra(Intent.ExtraText, Html.FromHtml(message));
                    targetedShareIntent.PutExtra(Intent.ExtraSubject, shareObject.Subject);
                }
                else if (packageName == "com.android.mms")
                {
                    targetedShareIntent.SetType("vnd.android-dir/mms-sms");
                    targetedShareIntent.PutExtra("sms_body", shareObject.Message);
                }
                else
                {
                    targetedShareIntent.SetType("text/plain");
                    targetedShareIntent.PutExtra(Intent.ExtraText, shareObject.Message);
                }

                if (useOriginalIntent)
                {
                    baseIntent.SetPackage(packageName);
                }
                else
                {
                    int icon = packageManager.GetApplicationInfo(packageName, PackageInfoFlags.Activities).Icon;
                    // The package name is passed as the label's source package; the dialog path
                    // reads it back as SourcePackage to build the launch intent.
                    LabeledIntent labeledIntent = new LabeledIntent(targetedShareIntent, packageName, resolved.LoadLabel(packageManager), icon);
                    
                    if (customShare != null)
                    {
                        customShareList.Add(labeledIntent);
                    }
                    else
                    {
                        intentsList.Add(labeledIntent);
                    }
                }
            }

            // Custom-share intents go ahead of the others, so Facebook and Twitter entries lead
            // the list.
            var result = new ArrayList();
            result.AddRange(customShareList);
            result.AddRange(intentsList);

            return result;
        }

        /// <summary>
        /// Needs a prior BuildShareIntents call. On API 29 and above it ignores the prebuilt
        /// intents and receiver and shares only the default message and subject. API 22–28 launches
        /// the prebuilt chooser, and older versions show the custom dialog.
        /// </summary>
        public static void StartShareActivity()
        {
            if ((int)Build.VERSION.SdkInt >= 29)
            {
                var shareIntent = new Intent(Intent.ActionSend);
                shareIntent.SetType("text/plain");
                shareIntent.PutExtra(Intent.ExtraText, shareObject.Message);
                shareIntent.PutExtra(Intent.ExtraSubject, shareObject.Subject);
                shareIntent = Intent.CreateChooser(shareIntent, (string)null);
                context.StartActivity(shareIntent);
            }
            else if ((int)Build.VERSION.SdkInt >= 22)
            {
                context.StartActivity(ShareIntent);
            }
            else
            {
                ShowChooserDialog();
            }
        }

        /// <summary>
        /// Holds the text for one target. Its values are set only in the constructor; Subject is
        /// used only by mail targets and by the API 29 chooser.
        /// </summary>
        public class ShareObject
        {
            public ShareObject(string message, string subject = null)
            {
                Message = message;
                Subject = subject;
            }

            public string Message { get; private set; }
            public string Subject { get; private set; }
        }

        /// <summary>
        /// Reports which app the user picked in the system chooser.
        /// </summary>
        public class ShareChooserBroadcastReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Only one receiver is kept registered; the previous one is unregistered before a new
            /// one is registered.
            /// </summary>
            private static ShareChooserBroadcastReceiver lastRegisteredReceiver;

            private const string SharingObjectExtrasKey = "sharingObject";

            /// <summary>
            /// The action name comes from the type's full name. PendingIntent is created with
            /// request code 0 and UpdateCurrent, so an existing pending intent for the same action
            /// has its extra replaced by the new sender tag.
            /// </summary>
            public static IntentSender GetIntentSender(Context context, string sharingObject)
            {
                var actionKey = typeof(ShareChooserBroadcastReceiver).FullName + "_ACTION";
                if (lastRegisteredReceiver != null)
                {
                    try
                    {
                        context.UnregisterReceiver(lastRegisteredReceiver);
                    }
                    catch (Java.Lang.IllegalArgumentException)
                    {
                        logger.Debug("reciever has been already unregistered!");
                        lastRegisteredReceiver = null;
                    }
                }
                lastRegisteredReceiver = new ShareChooserBroadcastReceiver();
                context.RegisterReceiver(lastRegisteredReceiver, new IntentFilter(actionKey));
                var intent = new Intent(actionKey);
                intent.PutExtra(SharingObjectExtrasKey, sharingObject);
                return PendingIntent.GetBroadcast(context, 0, intent, PendingIntentFlags.UpdateCurrent).IntentSender;
            }

            /// <summary>
            /// The chooser adds the chosen component to the broadcast. Its class name, together
            /// with the sender tag carried in the pending intent, goes to analytics; without a
            /// component nothing is logged.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                ComponentName component = (ComponentName)intent.GetParcelableExtra(Intent.ExtraChosenComponent);
                if (component != null)
                {
                    var sharingObject = intent.Extras.GetString(SharingObjectExtrasKey);
                    LogFlurryEvent(component.ClassName, sharingObject);
                }
            }
        }

        /// <summary>
        /// Shows labeled intents in the pre-22 dialog. The base adapter holds an array copied at
        /// construction, while GetView reads the original list at the same position, so the two
        /// must keep the same order.
        /// </summary>
        public class ChooserDialogArrayAdapter : ArrayAdapter<LabeledIntent>
        {
            private PackageManager packageManager;
            private int textViewResourceId;
            private ArrayList shareIntentsList;

            public ChooserDialogArrayAdapter(Context context, int resource, int textViewResourceId,
                ArrayList shareIntentsList) :
                base(context, resource, textViewResourceId,
                    (LabeledIntent[])shareIntentsList.ToArray(typeof(LabeledIntent)))
            {
                packageManager = context.PackageManager;
                this.textViewResourceId = textViewResourceId;
                this.shareIntentsList = shareIntentsList;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // The base class inflates or recycles the row; the label text, icon and colors
                // below then replace what it set.
                View view = base.GetView(position, convertView, parent);
                try
                {
                    LabeledIntent intent = (LabeledIntent)shareIntentsList[position];
                    string label = intent.LoadLabel(packageManager);
                    Drawable icon = intent.LoadIcon(packageManager);
                    TextView textView = view.FindViewById<TextView>(textViewResourceId);
                    textView.Text = label;
                    textView.SetBackgroundColor(Color.White);
                    textView.SetTextColor(Color.DarkGray);
                    textView.SetCompoundDrawablesWithIntrinsicBounds(icon, null, null, null);
                    // Converts 12 dp to pixels for the current density; for example, a density of
                    // 3.0 gives 36 px.
                    textView.CompoundDrawablePadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 12, Context.Resources.DisplayMetrics);
                }
                catch (PackageManager.NameNotFoundException e)
                {
                    logger.ErrorException("Not found exception", e);
                }
                return view;
            }
        }

        /// <summary>
        /// networkName is inserted into the share text; shareTarget is null for the default share
        /// or TargetFacebook/TargetTwitter for custom ones.
        /// </summary>
        public delegate ShareObject ShareObjectBuilder(string networkName, string shareTarget = null);

        /// <summary>
        /// Uses the same resource and track text for both attempts, so any shortening comes only
        /// from ellipsizing the track text.
        /// </summary>
        public static string BuildTwitterShareMessage(Context context, int preferredMessageResource, string preferredTrackInfo, string additionalInfo1, string additionalInfo2 = null)
        {
            return BuildTwitterShareMessage(context, preferredMessageResource, preferredMessageResource, preferredTrackInfo, preferredTrackInfo, additionalInfo1, additionalInfo2);
        }

        /// <summary>
        /// Tries the preferred text first. If that is over budget, it uses the shorter resource
        /// with shortenedTrackInfo. If that still overflows, it ellipsizes the track text. If the
        /// track text is no longer than the overflow, the message is returned over budget.
        /// </summary>
        public static string BuildTwitterShareMessage(Context context, int preferredMessageResource, int shorterMessageResource, string preferredTrackInfo, string shortenedTrackInfo, string additionalInfo1, string additionalInfo2)
        {
            var message = context.Resources.GetString(preferredMessageResource, preferredTrackInfo, additionalInfo1, additionalInfo2);
            if (message.Length + TwitterLinkLength <= MaxLengthTwitter)
            {
                return message;
            }

            string track = shortenedTrackInfo;
            message = context.Resources.GetString(shorterMessageResource, track, additionalInfo1, additionalInfo2);
            // For example, a 270-character shorter message gives 270 + 23 - 280 = 13; with a
            // 40-character track, Ellipsize is given 40 - 13 - 1 = 26.
            int overflow = message.Length + TwitterLinkLength - MaxLengthTwitter;
            if (overflow > 0 && track.Length > overflow)
            {
                message = context.Resources.GetString(shorterMessageResource, track.Ellipsize(track.Length - overflow - 1, false), additionalInfo1, additionalInfo2);
            }

            return message;
        }

        /// <summary>
        /// Runs only below API 22 and lists shareIntentsList. An empty list shows the
        /// nothing-to-share message instead of a list.
        /// </summary>
        private static void ShowChooserDialog()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(context)
                .SetTitle(Resource.String.dialog_share);

            AlertDialog alertDialog = alert.Create();
            if (shareIntentsList.Count > 0)
            {
                var dialogAdapter = new ChooserDialogArrayAdapter(context, AndroidResource.Layout.SimpleListItem1,
                    AndroidResource.Id.Text1, shareIntentsList);
                ListView listView = new ListView(context);
                listView.Adapter = dialogAdapter;

                listView.ItemClick += (sender, e) =>
                {
                    // Builds a fresh launch intent from the labeled one's type, action, source
                    // package and component class.
                    LabeledIntent intent = dialogAdapter.GetItem(e.Position);
                    Intent startIntent = new Intent();
                    startIntent.SetType(intent.Type);
                    startIntent.SetAction(intent.Action);
                    startIntent.SetClassName(intent.SourcePackage, intent.Component.ClassName);
                    Bundle bundle = intent.Extras;
                    // Every extra is copied back as a character sequence, so the HTML text of mail
                    // targets comes through along with the plain string extras.
                    var extrasMap = bundle.KeySet().ToDictionary(key => key, key => bundle.GetCharSequenceFormatted(key));
                    foreach (var line in extrasMap)
                    {
                        startIntent.PutExtra(line.Key, line.Value);
                    }
                    // No sender is passed, so LogFlurryEvent falls back to currentSharingSender.
                    LogFlurryEvent(intent.SourcePackage, null);
                    context.StartActivity(startIntent);
                    alertDialog.Dismiss();
                };

                alertDialog.SetView(listView);
            }
            else
            {
                alertDialog.SetMessage(context.GetString(Resource.String.nothing_to_share));
            }

            alertDialog.Show();
        }

        /// <summary>
        /// Platforms are tested in order (Facebook, then Twitter, then mail), so a name matching
        /// several gets the first. For example, "com.twitter.android.X" maps to Twitter. An empty
        /// or whitespace name stays Undefined and logs nothing.
        /// </summary>
        private static void LogFlurryEvent(string className, string sharingSender = null)
        {
            FlurryHelper.Platforms platform = FlurryHelper.Platforms.Undefined;
            if (className.Contains(FacebookComponentName))
            {
                platform = FlurryHelper.Platforms.Facebook;
            }
            else if (className.Contains(TwitterComponentName))
            {
                platform = FlurryHelper.Platforms.Twitter;
            }
            else if (className.Contains(EmailComponentName) || className.Contains(GmailComponentName) || className.Contains(GmailInboxComponentName))
            {
                platform = FlurryHelper.Platforms.Email;
            }
            else if (!string.IsNullOrWhiteSpace(className))
            {
                platform = FlurryHelper.Platforms.Other;
            }

            if (platform == FlurryHelper.Platforms.Undefined)
            {
                return;
            }
            // An explicit sender (from the broadcast extra) takes precedence over the static one
            // left by the last build.
            var sender = sharingSender ?? currentSharingSender;
            var item =
                sender == SharingSenderTrack
                    ? FlurryHelper.Items.Track
                    : sender == SharingSenderChannel
                        ? FlurryHelper.Items.Channel
                        : sender == SharingSenderPlaylist
                            ? FlurryHelper.Items.Playlist
                            : sender == SharingSenderCurator
                                ? FlurryHelper.Items.Curator
                                : sender == SharingSenderShow
                                    ? FlurryHelper.Items.Show
                                    : (FlurryHelper.Items?)null;
            // A sender tag that matches none of the known constants logs no event.
            if (item.HasValue)
            {
                FlurryHelper.ShareItemEvent.LogEvent(item.Value, platform);
            }
        }
    }
}
