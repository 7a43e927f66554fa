using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content.Res;
using Android.Support.V4.View;
using Android.Text;
using Android.Text.Format;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Views;
using IxsaZo.Annotations;
using ComponentName = Android.Content.ComponentName;
using Debug = System.Diagnostics.Debug;
using Math = System.Math;
using StringComparison = System.StringComparison;
using Uri = Android.Net.Uri;

namespace IxsaZo.Android.Support
{
  public static class Html
  {
    public static ISpanned FromHtml (string html)
    {
      // API 24 and up takes a mode flag. ModeLegacy keeps the block spacing of the older overload
      // used below.
      if ((int) Build.VERSION.SdkInt >= 24)
        return global::Android.Text.Html.FromHtml (html, FromHtmlOptions.ModeLegacy);

      #pragma warning disable 618
      return global::Android.Text.Html.FromHtml (html);
      #pragma warning restore 618
    }
  }

  public static class ExtensionMethods
  {
    /// <summary>
    /// Method to easily convert Android Action into our silly ViewClickListener
    /// </summary>
    public static ViewClickListener ToViewClickListener (this System.Action clickHandler)
    {
      return new ViewClickListener (clickHandler);
    }

    public static ISpannable LinkifyText (this ISpannable spannable, string fullText, string linkText, EventHandler clickHandler)
    {
      // Only the first ordinal match gets the link, and no link is added when there is no match.
      // An empty linkText matches at 0 and makes a zero-length span.
      var startLink = fullText.IndexOf (linkText, StringComparison.Ordinal);
      if (startLink == -1)
        return spannable;

      var endLink = startLink + linkText.Length;
      var clickSpan = new LinkClickSpan();
      clickSpan.Click += clickHandler;
      spannable.SetSpan (clickSpan, startLink, endLink, SpanTypes.ExclusiveExclusive);
      return spannable;
    } 

    public static ISpannable HighlightText (
        this ISpannable spannable, Context context, string fullText, string highlightedText, int? colorResource = null, int? fontResource = null, TypefaceStyle? style = null)
    {
      if (!colorResource.HasValue && !fontResource.HasValue && !style.HasValue)
        return spannable;

      // Uses culture-sensitive IndexOf, unlike LinkifyText. Only the first occurrence is styled.
      var startHighlight = fullText.IndexOf (highlightedText);

      // Bail early if we can't find it in the first place, this also handles an empty string nicely.
      if (startHighlight == -1)
        return spannable;

      var endHighlight = startHighlight + highlightedText.Length;
      #pragma warning disable 618
      if (colorResource.HasValue)
      {
        var fcSpan = new ForegroundColorSpan (Util.GetColor (colorResource.Value, context));
        spannable.SetSpan (fcSpan, startHighlight, endHighlight, SpanTypes.ExclusiveExclusive);
      }

      if (fontResource.HasValue)
      {
          var fcSpan = new CustomTypefaceSpan(ResourcesCompat.GetFont (context, fontResource.Value));
          spannable.SetSpan (fcSpan, startHighlight, endHighlight, SpanTypes.ExclusiveExclusive);
      }

      if (style.HasValue)
      {
        var ssSpan = new StyleSpan (style.Value);
        spannable.SetSpan (ssSpan, startHighlight, endHighlight, SpanTypes.ExclusiveExclusive);
      }
      #pragma warning restore 618

      return spannable;
    }

    /// <summary>
    /// Returns a URI for the supplied Resource ID. This tends to be of the form :
    /// android.resource://com.ixsazo.di/drawable/pandora_of,
    /// </summary>
    public static Uri GetUriForResource(this Context context, int resId)
    {
      return Uri.Parse (
        "android.resource://" 
        + context.Resources.GetResourcePackageName(resId)   + '/' 
        + context.Resources.GetResourceTypeName(resId)      + '/' 
        + context.Resources.GetResourceEntryName(resId));
    }

    public static string FormatTimeAgo(this DateTimeOffset time)
    {
      // MinValue acts as "no time" and gives null.
      if (time == DateTimeOffset.MinValue)
        return null;

      // Past 7 days it shows an absolute date in the UI culture. Otherwise it shows relative text
      // with second resolution, both sides in Unix milliseconds from UTC ticks.
      return DateTimeOffset.Now - time > TimeSpan.FromDays(7) 
          ? time.ToString("dd MMM yyyy", System.Globalization.CultureInfo.CurrentUICulture) 
          : DateUtils.GetRelativeTimeSpanString (time.UtcTicks / TimeSpan.TicksPerMillisecond, DateTimeOffset.Now.UtcTicks / TimeSpan.TicksPerMillisecond, DateUtils.SecondInMillis);
    }

    public static SpannableString AsDotSeparatedSpannable (this string[] words, Context context, int dotColorResource)
    {
      const string separator = " · ";
      var lineText = new SpannableString(string.Join(separator, words));
      var startAt = 0;
      // Colours only the middle dot of each " · " separator. For words {"ab","c"} the dot spans
      // 3..4, and startAt then moves to 5, where "c" begins.
      for (int i = 0; i < words.Length - 1; i++)
      {
        var start = startAt + words[i].Length;
        // separator.Length - 1 = 2, so the span covers the leading space and the dot but not the
        // trailing space.
        var end = start + separator.Length - 1; // Dropping a space or two from the dot
        lineText.SetSpan(new ForegroundColorSpan(Util.GetColor(dotColorResource, context)), start, end, SpanTypes.ExclusiveExclusive);
        startAt = end + 1;
      }

      return lineText;
    }

    public static int GetScreenWidth (this Activity activity)
    {
      DisplayMetrics displayMetrics = new DisplayMetrics();
      activity.WindowManager.DefaultDisplay.GetMetrics (displayMetrics);
      return displayMetrics.WidthPixels;
    }

    public static int GetScreenHeight (this Activity activity)
    {
      DisplayMetrics displayMetrics = new DisplayMetrics();
      activity.WindowManager.DefaultDisplay.GetMetrics (displayMetrics);
      return displayMetrics.HeightPixels;
    }

    public static float ReadFloat (this global::Android.Content.Res.Resources resources, int floatResource)
    {
      var value = new TypedValue();
      resources.GetValue (floatResource, value, true);
      return value.Float;
    }

    /// <summary>
    /// Retrieves the validity of this thread's hand to a WrapperObject.
    /// </summary>
    /// <param name="objectInQuestion">The Android native object we want to know if we can use safely.</param>
    public static bool IsHandleValid ([CanBeNull] this IJavaObject objectInQuestion)
    {
      return (objectInQuestion != null) && (objectInQuestion.Handle != System.IntPtr.Zero);
    }

    /// <summary>
    /// Method to get the font for a given Typed Array, handling older versiosn of the SDK where this may not work properly for Typed Arrays.
    /// </summary>
    public static Typeface GetFontCompat(this TypedArray typedArray, Context context, int attributeId)
    {
        // Returns null when the attribute is absent. A present non-reference value gives resource
        // ID -1 to GetFont.
        if (!typedArray.HasValue(attributeId))
        {
            return null;
        }
        var resourceId = typedArray.GetResourceId(attributeId, -1);
        // Hail Mary pass, use instead of array.getFont() at first, seems to have more support
        return ResourcesCompat.GetFont(context, resourceId);
    }

    #region Android 4.2 (Jelly Bean MR1) SDK Convenience Methods 
    public static void Show(this RemoteViews views, params int[] viewIds)
    {
      ToggleVisibility(views, viewIds, true);
    }

    public static void Hide(this RemoteViews views, params int[] viewIds)
    {
      ToggleVisibility(views, viewIds, false);
    }

    public static void ApplyText (this RemoteViews views, string text, params int[] viewIds)
    {
      foreach (var viewId in viewIds)
        views.SetTextViewText (viewId, text);
    }

    public static void SetOnClickPendingIntent(this RemoteViews views, PendingIntent pendingIntent, params int[] viewIds)
    {
      foreach (var viewId in viewIds)
        views.SetOnClickPendingIntent(viewId, pendingIntent);
    }

    public static void AddTouchFeedback (
        this View view, Context context, 
        int normalColorResource = 2131099777, 
        int selectedColorResource = 2131099789)
    {
        view.Touch += (sender, e) =>
        {
            var v = (View) sender;
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    v.SetBackgroundColor (Util.GetColor (selectedColorResource, context));
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    v.SetBackgroundColor (Util.GetColor (normalColorResource, context));
                    break;
            }

            // Leaving the event unhandled lets normal click handling still run after the colour
            // change.
            e.Handled = false;
        };
    }

    private static void ToggleVisibility (RemoteViews views, int[] viewIds, bool visible)
    {
      foreach (var viewId in viewIds)
        views.SetViewVisibility (viewId, visible ? ViewStates.Visible : ViewStates.Gone);
    }

    public static void CloseKeyboard(this EditText editText)
    {
      var inputMethodManager = (global::Android.Views.InputMethods.InputMethodManager)editText.Context.GetSystemService(Context.InputMethodService);
      inputMethodManager?.HideSoftInputFromWindow(editText.WindowToken, 0);
    }

    /// <summary>
    /// Expand's a view's clickable area with an upper-bound on how much to expand, in Pixel.
    /// Use the resources method of resources.readFloat to get dp conversions 
    /// for Float Resources into pixel values, as this method takes those values/
    /// </summary>
    /// <param name="viewToExpand"></param>
    /// <param name="pixelIncrease"></param>
    public static void ExpandClickableArea(this View viewToExpand, int pixelIncrease)
    {
      // http://stackoverflow.com/questions/18500286/how-to-increase-the-clickable-area-of-a-widget
      // ... There's a nice article about this... "Fitt's Law"
      var parentRootView = viewToExpand.Parent as View;

      // Posting delays the hit rect until after layout, when it holds real bounds. A view with no
      // View parent gets nothing.
      parentRootView?.Post(() =>
      {
          var rect = new Rect();
          viewToExpand.GetHitRect(rect);

          // Android guarantees it never passes in -E values here, per:
          // http://developer.android.com/reference/android/graphics/Rect.html#sec_rect_creation
          rect.Top     -= pixelIncrease;
          rect.Bottom  += pixelIncrease;
          rect.Left    -= pixelIncrease;
          rect.Right   += pixelIncrease;

          var delegate1 = new TouchDelegate(rect, viewToExpand);
          // Replaces any touch delegate the parent already had. A parent holds only one, so only
          // one child per parent can be expanded.
          parentRootView.TouchDelegate = delegate1;
      });
    }
    #endregion
  }
}
