/*
 * Android helpers shared across the app: view id generation, Google Play Services checks, resource
 * lookups that depend on API level, soft-keyboard detection, one-shot layout listeners and several
 * ways to open URLs. Keyboard detection attaches a global layout listener that compares the
 * window's visible frame with the root view height and reports only changes. External links pass
 * through GetOpenableUrl, which rewrites the app's own scheme to a website address, then through a
 * chooser that leaves this app out. The only shared mutable state is the view id counter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using AndroidApp = Android.App.Application;
using Uri = Android.Net.Uri;
using IxsaZo.Android.Activities;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using Java.Util.Concurrent.Atomic;

namespace IxsaZo.Android.Support
{
	public static class Util
	{
		private const int GooglePlayServicesUpdateRequestCode = 4042;
		private static readonly Logger logger = LogManager.GetLogger("Util");

		/// <summary>
		/// Fallback id source for API levels below 18, starting at 1.
		/// </summary>
		private static readonly AtomicInteger NextGeneratedId = new AtomicInteger(1);

		public class KeyboardVisibilityChangedEventArgs : EventArgs
		{
			public KeyboardVisibilityChangedEventArgs (bool shown)
			{
				KeyboardIsVisible = shown;
			}

			public bool KeyboardIsVisible { get; private set; }
		}

		private class KeyboardLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
		{
			/// <summary>
			/// Smallest height gap, in dp, that counts as a keyboard: 100, or 148 on Lollipop and
			/// later.
			/// </summary>
			private readonly int estimatedKeyboardHeightDp = 100 + ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop ? 48 : 0);
			private readonly Context context;
			private readonly View rootView;
			private readonly Action<bool> visibilityChangeAction;
			private readonly Rect displayFrameRect = new Rect();
			private bool wasOpened;

			public KeyboardLayoutListener (Context context, View rootView, Action<bool> visibilityChangeAction)
			{
				this.context = context;
				this.rootView = rootView;
				this.visibilityChangeAction = visibilityChangeAction;
			}

			public void OnGlobalLayout ()
			{
				int estimatedKeyboardHeightPx = (int)(context.Resources.DisplayMetrics.Density * estimatedKeyboardHeightDp);

				rootView.GetWindowVisibleDisplayFrame (displayFrameRect);
				// Compares the covered part of the root view with the threshold; for example
				// density 2 on Lollipop gives 296 px.
				bool isShown = rootView.RootView.Height - (displayFrameRect.Bottom - displayFrameRect.Top) >= estimatedKeyboardHeightPx;

				// Only changes are reported, so repeated layouts in the same keyboard state stay
				// silent. The starting state is hidden.
				if (isShown == wasOpened) {
					return;
				}

				wasOpened = isShown;
				visibilityChangeAction (isShown);
			}
		}

		private class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
		{
			private readonly Action onGlobalLayout;

			public GlobalLayoutListener (Action onGlobalLayout)
			{
				this.onGlobalLayout = onGlobalLayout;
			}

			public void OnGlobalLayout ()
			{
				onGlobalLayout ();
			}
		}

		public static int GenerateViewId()
		{
			// API 18 and later use the platform generator.
			if ((int)Build.VERSION.SdkInt >= 18) {
				return View.GenerateViewId();
			}

			int result;
			int newValue;
			// Compare-and-set loop: if another thread moved the counter between Get and
			// CompareAndSet, it retries with the fresh value.
			do {
				result = NextGeneratedId.Get();
				newValue = result + 1;
				// Ids stay within 1 to 0x00FFFFFF; after the top value, the counter goes back to
				// 1.
				if (newValue > 0x00FFFFFF) {
					newValue = 1;
				}
			} while (!NextGeneratedId.CompareAndSet(result, newValue));

			return result;
		}

		public static bool EnsureGooglePlayServices(Activity activity)
		{
			int result = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(activity);
			// Only user-resolvable errors show the update dialog and return false; success and
			// unresolvable errors both return true.
			if (result != ConnectionResult.Success && GoogleApiAvailability.Instance.IsUserResolvableError(result)) {
				GoogleApiAvailability.Instance.GetErrorDialog(activity, result, GooglePlayServicesUpdateRequestCode)?.Show();
				return false;
			}

			return true;
		}

		public static bool IsGooglePlayServicesAvailable(Context context)
		{
			int result = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
			// Same rule as EnsureGooglePlayServices but with no dialog: it returns false only for
			// user-resolvable errors.
			return result == ConnectionResult.Success || !GoogleApiAvailability.Instance.IsUserResolvableError(result);
		}

		public static Drawable GetDrawable(int resId, Context context)
		{
			// The themed overload needs API 21; older levels use the unthemed call.
			return (int)Build.VERSION.SdkInt < 21
				? context.Resources.GetDrawable(resId)
				: context.Resources.GetDrawable(resId, context.Theme);
		}

		public static global::Android.Graphics.Color GetColor(int resId, Context context)
		{
			// The themed color lookup needs API 23.
			return (int)Build.VERSION.SdkInt < 23
				? context.Resources.GetColor(resId)
				: context.Resources.GetColor(resId, context.Theme);
		}

		public static void AddKeyboardStateListener(this Context context, View rootView,
		                                            EventHandler<KeyboardVisibilityChangedEventArgs> listener)
		{
			// The listener is never removed, and the sender passed to the handler is the context.
			rootView.ViewTreeObserver
			        .AddOnGlobalLayoutListener(new KeyboardLayoutListener(context,
			                                                              rootView,
			                                                              shown =>
			                                                              	listener(context,
			                                                              	         new
			                                                              	         	KeyboardVisibilityChangedEventArgs(
			                                                              	         		shown))));
		}

		public static void CloseKeyboard(View focusedView)
		{
			((InputMethodManager)focusedView.Context.GetSystemService(Context.InputMethodService))
				.HideSoftInputFromWindow(focusedView.WindowToken, HideSoftInputFlags.None);
		}

		public static void AddOnNextLayoutChangeListener(this View view, EventHandler listener)
		{
			EventHandler<View.LayoutChangeEventArgs> listenerWrapper = null;

			// The wrapper removes itself after its first call, so the listener fires once. It is
			// declared null first so that the delegate can refer to itself.
			listenerWrapper = delegate (object sender, View.LayoutChangeEventArgs args) {
				listener(sender, args);
				view.LayoutChange -= listenerWrapper;
			};

			view.LayoutChange += listenerWrapper;
		}


		public static bool Go(this System.Uri uri)
		{
			return Application.Instance.UrlInterpreter.OpenUrl(uri);
		}

		public static void OpenUrlInWebView(Context context, string url, bool backAlwaysCloses = false)
		{
			Intent openWebViewIntent = new Intent(context, typeof(WebViewActivity));
			openWebViewIntent.PutExtra("WebViewActivity.ExtraUrl", url);
			openWebViewIntent.PutExtra("WebViewActivity.ExtraBackAlwaysCloses", backAlwaysCloses);
			context.StartActivity(openWebViewIntent);
		}

		public static bool TryOpenUrlInExternalBrowser(Context context, string url)
		{
			// GetOpenableUrl returns null when parsing throws.
			Uri uri = GetOpenableUrl(url);
			Intent intent = new Intent(Intent.ActionView, uri);
			intent.SetFlags(ActivityFlags.NewTask);
			IList<ResolveInfo> resInfo = Application.Instance.PackageManager
				.QueryIntentActivities(intent, 0);
			var intentList = new List<Intent>();

			foreach (ResolveInfo info in resInfo) {
				// This app's own activities are skipped so that the link leaves the app.
				if (info.ActivityInfo.PackageName == Config.Instance.PackageId) {
					continue;
				}

				intent.SetComponent(new ComponentName(info.ActivityInfo.PackageName, info.ActivityInfo.Name));
				intentList.Add(new LabeledIntent(intent,
				                                 info.ActivityInfo.PackageName,
				                                 info.LoadLabel(Application.Instance.PackageManager),
				                                 info.Icon));
			}

			if (intentList.Count == 0) {
				logger.Debug("There is no available activities to handle path. Back to default option.");
				return false;
			}

			try {
				// The last candidate becomes the chooser target and the rest are offered as
				// initial intents; with one candidate that list is empty.
				Intent chooserIntent = Intent.CreateChooser(intentList[intentList.Count - 1], "Open With:");
				chooserIntent.PutExtra(Intent.ExtraInitialIntents, (IParcelable[])intentList.GetRange(0, intentList.Count - 1).ToArray());
				chooserIntent.SetFlags(ActivityFlags.NewTask);
				context.StartActivity(chooserIntent);
				return true;
			} catch (ActivityNotFoundException e) {
				logger.WarnException("Couldn't launch activity to handle path.", e);
			}

			return false;
		}

		[CanBeNull]
		private static Uri GetOpenableUrl(string url)
		{
			try {
				Uri uri = Uri.Parse(url);
				// A link in the app's own scheme becomes WebsiteUri with its authority appended;
				// links in other schemes pass through unchanged.
				return uri.Scheme == Config.Instance.AppBaseUri.Scheme
					? Uri.Parse(Config.Instance.WebsiteUri + uri.Authority)
					: uri;
			} catch (Exception e) {
				logger.WarnException("Bad URL, can't parse it.", e);
			}

			return null;
		}

		public static void OpenUrlInBrowser(Context context, string url)
		{
			context.StartActivity(new Intent(Intent.ActionView, Uri.Parse(url)));
		}

		public static async Task<bool> AskToEnableShowReminder()
		{
			try {
				return (bool)await DialogManager.Instance.LaunchAndWaitForResult(DialogManager.DialogType.TurnOnEventReminders);
			} catch (OperationCanceledException) {
				return false;
			}
		}
	}
}
