// Stand-in for Mono.Android's Android.Text namespaces (Android.Text, .Style), plain bodies: spannable
// text keeps its characters, and a SpannableString its spans; spans draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
    }

    [Flags]
    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34,
        InclusiveExclusive = 17,
        InclusiveInclusive = 18
    }

    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextVariationEmailAddress = 32
    }

    [Flags]
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63
    }

    /// <summary>
    /// Keeps its characters and the spans set on them.
    /// </summary>
    public class SpannableString : Java.Lang.Object, ISpannable
    {
        private readonly string text;
        private readonly List<(Java.Lang.Object What, int Start, int End)> spans = new List<(Java.Lang.Object, int, int)>();
        public SpannableString(string source) { text = source ?? string.Empty; }
        public SpannableString(Java.Lang.ICharSequence source) : this(source?.ToString()) { }
        /// <summary>
        /// Any start and end are kept, even outside the text or reversed, where Android throws
        /// IndexOutOfBoundsException; the flags are dropped.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => spans.Add((what, start, end));
        public override string ToString() => text;

        /// <summary>
        /// The clickable span over the character at the index, or null.
        /// </summary>
        internal Style.ClickableSpan ClickableAt(int index) =>
            spans.Where(span => span.Start <= index && index < span.End).Select(span => span.What).OfType<Style.ClickableSpan>().FirstOrDefault();
    }

    public class SpannableStringBuilder : Java.Lang.Object, ISpannable
    {
        private readonly System.Text.StringBuilder text = new System.Text.StringBuilder();
        public SpannableStringBuilder() { }
        public SpannableStringBuilder(string text) { this.text.Append(text); }
        /// <summary>
        /// The span is dropped, unlike a SpannableString here and on Android, which keeps it.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }
        public override string ToString() => text.ToString();
    }

    public class Html : Java.Lang.Object
    {
        /// <summary>
        /// The markup is not parsed: tags and entities stay in the text as written, where Android
        /// turns them into styled characters.
        /// </summary>
        public static ISpanned FromHtml(string source) => new SpannableString(source);
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => new SpannableString(source);
    }

    public class TextPaint : Android.Graphics.Paint
    {
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public Java.Lang.ICharSequence Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
        public abstract void UpdateDrawState(TextPaint tp);
    }

    public abstract class MetricAffectingSpan : CharacterStyle
    {
        public abstract void UpdateMeasureState(TextPaint p);
    }

    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(int color) { }
        public override void UpdateDrawState(TextPaint ds) { }
    }

    public class StyleSpan : MetricAffectingSpan
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style) { }
        public override void UpdateDrawState(TextPaint ds) { }
        public override void UpdateMeasureState(TextPaint paint) { }
    }

    public class AbsoluteSizeSpan : MetricAffectingSpan
    {
        public AbsoluteSizeSpan(int size) { }
        public override void UpdateDrawState(TextPaint ds) { }
        public override void UpdateMeasureState(TextPaint ds) { }
    }

    public abstract class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(Android.Views.View widget);
        public override void UpdateDrawState(TextPaint ds) { }
    }

    public interface ILineHeightSpan : IJavaObject
    {
        void ChooseHeight(Java.Lang.ICharSequence text, int start, int end, int spanstartv, int lineHeight, Android.Graphics.Paint.FontMetricsInt fm);
    }
}
