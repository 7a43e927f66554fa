// Stand-in for Mono.Android's Android.Widget namespace, plain bodies: widgets keep what they are given
// (text, checked state, adapter ...) in auto-properties and draw nothing; a new selection raises
// ItemSelected, and a tap on a clickable span's words its OnClick.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private string text = string.Empty;
        private Java.Lang.ICharSequence formatted;

        /// <summary>
        /// A new text raises TextChanged, as Android's text watchers hear it.
        /// </summary>
        public virtual string Text
        {
            get => text;
            set
            {
                var before = text;
                formatted = null;
                text = value ?? string.Empty;
                // Only a real change of the text raises TextChanged here, while Android's setText
                // notifies its text watchers even when the new text is the same as the old.
                if (before != text) TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(text), 0, before.Length, text.Length));
            }
        }

        /// <summary>
        /// The text with its spans, as it was set.
        /// </summary>
        public Java.Lang.ICharSequence TextFormatted
        {
            get => formatted ?? new Java.Lang.String(Text);
            set { Text = value?.ToString(); formatted = value; }
        }

        /// <summary>
        /// Host side: a tap on the first place where the words stand in the text. With a
        /// LinkMovementMethod, a clickable span there raises its OnClick; false if none does.
        /// </summary>
        public bool TapText(string words)
        {
            var at = Text.IndexOf(words, StringComparison.Ordinal);
            var span = at >= 0 && MovementMethod is Android.Text.Method.LinkMovementMethod ? (formatted as SpannableString)?.ClickableAt(at) : null;
            span?.OnClick(this);
            return span != null;
        }
        public virtual string Hint { get; set; }
        public virtual GravityFlags Gravity { get; set; }
        public virtual int MaxLines { get; private set; }
        public virtual void SetWidth(int pixels) { }
        public virtual void SetHeight(int pixels) { }
        /// <summary>
        /// Always 0 here, unlike Android, which reports the number of laid-out lines.
        /// </summary>
        public virtual int LineCount => 0;
        public virtual int CompoundDrawablePadding { get; set; }
        public virtual Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public virtual Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(int resid) => Text = Context?.Resources?.GetString(resid);
        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => TextFormatted = text;
        public virtual void SetTextColor(Color color) { }
        public virtual void SetTextColor(ColorStateList colors) { }
        public virtual void SetTextSize(ComplexUnitType unit, float size) { }
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) { }
        public virtual void SetLineSpacing(float add, float mult) { }
        public virtual void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public virtual void SetAllCaps(bool allCaps) { }
        public virtual void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) { }
        public virtual void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) { }
        public virtual void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) { }
        public virtual void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) { }
        /// <summary>
        /// Always four nulls here, whatever SetCompoundDrawables was given, unlike Android, which
        /// returns the drawables that were set.
        /// </summary>
        public virtual Drawable[] GetCompoundDrawables() => new Drawable[4];

        public enum BufferType
        {
            Normal,
            Spannable,
            Editable
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Always the text's length here, because SetSelection ignores its index, unlike Android,
        /// which reports where the selection really ends.
        /// </summary>
        public int SelectionEnd => Text?.Length ?? 0;
        public Android.Text.InputTypes InputType { get; set; }
        public void SetSelection(int index) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public abstract class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private bool isChecked;

        /// <summary>
        /// A change of the checked state raises CheckedChange; a click toggles it.
        /// </summary>
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        internal override void OnClickAction() => Checked = !Checked;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        internal override void OnClickAction() => Checked = true;
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }
        public virtual bool Checked { get; set; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Drawable Drawable { get; private set; }
        public virtual Matrix ImageMatrix { get; set; } = new Matrix();

        /// <summary>
        /// The bitmap is dropped here and Drawable stays as it was, unlike Android, which shows the
        /// bitmap through a new drawable; SetImageResource below does the same.
        /// </summary>
        public virtual void SetImageBitmap(Bitmap bm) { }
        public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public virtual void SetImageResource(int resId) { }
        public virtual void SetScaleType(ScaleType scaleType) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static ScaleType CenterInside { get; } = new ScaleType();
            public static ScaleType Matrix { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual int Max { get; set; } = 100;
        /// <summary>
        /// Any value is kept as given here, unlike Android's ProgressBar, which clamps progress to
        /// its range; only SeekBar clamps.
        /// </summary>
        public virtual int Progress { get; set; }
        public virtual Drawable ProgressDrawable { get; set; }
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        public AbsSeekBar(Context context) : base(context) { }
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public override int Progress
        {
            get => base.Progress;
            set => SetProgress(value, false);
        }

        /// <summary>
        /// The thumb moved to the progress, by the user (host side) or in code: a change raises
        /// ProgressChanged.
        /// </summary>
        public void SetProgress(int progress, bool fromUser)
        {
            progress = Math.Max(0, Math.Min(Max, progress));
            if (progress == base.Progress) return;
            base.Progress = progress;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, fromUser));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public class RatingBar : AbsSeekBar
    {
        public RatingBar(Context context) : base(context) { }

        private float rating;

        /// <summary>
        /// A change of the rating raises RatingBarChange.
        /// </summary>
        public virtual float Rating
        {
            get => rating;
            set
            {
                if (rating == value) return;
                rating = value;
                // FromUser is always true here, even for a rating set in code, unlike Android,
                // which reports false for a rating set in code; the rating is also kept apart from
                // Progress and is neither clamped nor snapped to a step.
                RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, value, true));
            }
        }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser) { RatingBar = ratingBar; Rating = rating; FromUser = fromUser; }
            public RatingBar RatingBar { get; }
            public float Rating { get; }
            public bool FromUser { get; }
        }
    }

    public class Space : View
    {
        public Space(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p.Width, p.Height);
        protected internal override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Orientation Orientation { get; set; }
        public virtual void SetGravity(GravityFlags gravity) { }

        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p.Width, p.Height);
        protected internal override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight { get; set; }
        }
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignBaseline = 4,
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignBottom = 8,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p.Width, p.Height);
        protected internal override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(WrapContent, WrapContent) { }
            /// <summary>
            /// Rules are dropped here, both with and without a subject, so a RelativeLayout lays
            /// nothing out by them, unlike Android, which keeps them in the params.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
            public void AddRule(LayoutRules verb, int subject) { }
        }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Scrolling does nothing here, and SmoothScrollTo below is the same, unlike Android, which
        /// moves the content.
        /// </summary>
        public void ScrollTo(int x, int y) { }
        public void SmoothScrollTo(int x, int y) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public abstract class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual View EmptyView { get; set; }
        /// <summary>
        /// Always 0 here, unlike Android, which reports the first row on screen.
        /// </summary>
        public virtual int FirstVisiblePosition => 0;

        /// <summary>
        /// Shows the empty view in place of the list while its adapter is empty.
        /// </summary>
        internal void UpdateEmptyStatus(bool empty)
        {
            if (EmptyView == null) return;
            EmptyView.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
            Visibility = empty ? ViewStates.Gone : ViewStates.Visible;
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public virtual int SelectedItemPosition { get; private set; } = -1;

        /// <summary>
        /// Keeps the position; a change raises ItemSelected on the main thread after the caller's
        /// pass, as Android does at its next layout, and as a user's pick in a spinner does.
        /// </summary>
        public virtual void SetSelection(int position)
        {
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            Post(() => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position)));
        }

        /// <summary>
        /// A tap on the item at the position: raises ItemClick.
        /// </summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public abstract class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context) { }
        public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Never raised here, since this stub never scrolls.
        /// </summary>
        public event EventHandler<ScrollEventArgs> Scroll;

        /// <summary>
        /// The checked state of the item is dropped here, unlike Android, which keeps it for the
        /// choice mode.
        /// </summary>
        public virtual void SetItemChecked(int position, bool value) { }
        public void SetSelectionFromTop(int position, int y) { }

        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            { View = view; FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount; }
            public AbsListView View { get; }
            public int FirstVisibleItem { get; }
            public int VisibleItemCount { get; }
            public int TotalItemCount { get; }
        }

        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p.Width, p.Height);
        protected internal override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    /// <summary>
    /// On the main thread, while in a shown window, after its adapter is set or changes, it makes its rows: its header views,
    /// then a view from the adapter's GetView for each item, then its footer views; with an empty
    /// adapter it shows its empty view instead.
    /// </summary>
    public class ListView : AbsListView
    {
        private readonly List<View> headers = new List<View>();
        private readonly List<View> footers = new List<View>();
        private IListAdapter adapter;
        private bool layoutPending;

        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual IListAdapter Adapter
        {
            get => adapter;
            set
            {
                Rows?.Lists.Remove(this);
                adapter = value;
                Rows?.Lists.Add(this);
                RequestRows();
            }
        }

        public virtual void AddHeaderView(View v) { headers.Add(v); RequestRows(); }

        public class FixedViewInfo : Java.Lang.Object
        {
        }
        public virtual bool RemoveHeaderView(View v) { var removed = headers.Remove(v); RequestRows(); return removed; }
        public virtual void AddFooterView(View v) { footers.Add(v); RequestRows(); }

        private BaseAdapter Rows => (adapter is HeaderViewListAdapter wrapper ? wrapper.WrappedAdapter : adapter) as BaseAdapter;

        internal void RequestRows()
        {
            if (layoutPending || !IsAttachedToWindow) return;
            layoutPending = true;
            Post(MakeRows);
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            RequestRows();
        }

        private void MakeRows()
        {
            layoutPending = false;
            if (!IsAttachedToWindow) return;
            RemoveAllViews();
            foreach (var header in headers) AddView(header);
            if (Rows is BaseAdapter rows)
                for (var position = 0; position < rows.Count; position++) AddView(rows.GetView(position, null, this));
            foreach (var footer in footers) AddView(footer);
            UpdateEmptyStatus(adapter == null || adapter.IsEmpty);
        }
    }

    public abstract class AbsSpinner : AdapterView
    {
        public AbsSpinner(Context context) : base(context) { }
        public virtual ISpinnerAdapter Adapter { get; set; }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
    }

    /// <summary>
    /// Holds the framework's magnifier icon and search plate; a query set raises QueryTextChange, and
    /// QueryTextSubmit when it is submitted.
    /// </summary>
    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
            AddView(new ImageView(context) { Id = ResourceTable.SearchMagIcon });
            AddView(new LinearLayout(context) { Id = ResourceTable.SearchPlate });
        }

        public virtual bool Iconified { get; set; }
        public virtual string Query { get; private set; }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public event EventHandler SearchClick;

        public virtual void SetIconifiedByDefault(bool iconified) { }
        public virtual void SetQuery(string query, bool submit)
        {
            var changed = (query ?? "") != (Query ?? "");
            Query = query;
            if (changed) QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, query ?? ""));
            // A query of only spaces is still submitted here, unlike Android, which submits a
            // query only when its trimmed text is not empty.
            if (submit && !string.IsNullOrEmpty(query)) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, query));
        }
        public virtual void SetSearchableInfo(Java.Lang.Object searchable) { }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        bool IsEmpty { get; }
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract int Count { get; }
        public virtual bool IsEmpty => Count == 0;
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool IsEnabled(int position) => true;
        public virtual int ViewTypeCount => 1;
        internal readonly List<ListView> Lists = new List<ListView>();
        public virtual void NotifyDataSetChanged() { foreach (var list in Lists.ToArray()) list.RequestRows(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => null;
    }

    public class HeaderViewListAdapter : Java.Lang.Object, IListAdapter
    {
        public HeaderViewListAdapter(IList<ListView.FixedViewInfo> headerViewInfos, IList<ListView.FixedViewInfo> footerViewInfos, IListAdapter adapter) { WrappedAdapter = adapter; }
        public IListAdapter WrappedAdapter { get; }
        /// <summary>
        /// Only the wrapped adapter's items are counted here, unlike Android, which also counts the
        /// header and footer views.
        /// </summary>
        public int Count => WrappedAdapter?.Count ?? 0;
        public bool IsEmpty => Count == 0;
    }

    /// <summary>
    /// Makes each row a text view with the item's text.
    /// </summary>
    public class ArrayAdapter : BaseAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) { Context = context; }
        /// <summary>
        /// The objects are dropped here, so Count stays 0, unlike Android, which shows them.
        /// </summary>
        public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects) : this(context, resource) { }

        public Context Context { get; }
        public override int Count => 0;
        public override Java.Lang.Object GetItem(int position) => null;
        public override long GetItemId(int position) => position;
        /// <summary>
        /// A plain TextView is made here, with the resource ignored, unlike Android, which inflates
        /// the resource's layout for each row.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => convertView ?? new TextView(Context) { Id = Android.Resource.Id.Text1, Text = ItemText(position) };
        internal virtual string ItemText(int position) => null;
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        private readonly List<T> items = new List<T>();

        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : this(context, textViewResourceId) { items.AddRange(objects); }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : this(context, resource, objects) { }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, (IList<T>)objects) { }

        public override int Count => items.Count;
        /// <summary>
        /// An out-of-range position gives default here, unlike Android, which throws.
        /// </summary>
        public new T GetItem(int position) => position >= 0 && position < items.Count ? items[position] : default;
        internal override string ItemText(int position) => GetItem(position)?.ToString();
        /// <summary>
        /// Unlike Android's ArrayAdapter, neither AddAll nor Clear notifies the list, so
        /// NotifyDataSetChanged must be called before a ListView remakes its rows.
        /// </summary>
        public virtual void AddAll(ICollection<T> collection) => items.AddRange(collection);
        public virtual void Clear() => items.Clear();
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>
    /// A toast keeps its text; those shown are in Shown, in order (host side).
    /// </summary>
    public class Toast : Java.Lang.Object
    {
        private static readonly List<string> shown = new List<string>();

        public static IReadOnlyList<string> Shown { get { lock (shown) return shown.ToArray(); } }

        public string Text { get; private set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { Text = text };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast { Text = context.Resources.GetString(resId) };
        public virtual void Show() { lock (shown) shown.Add(Text); }
    }

    public class PopupMenu : Java.Lang.Object
    {
        private readonly Context context;

        public PopupMenu(Context context, View anchor) { this.context = context; }

        public IMenu Menu { get; } = new PlainMenu();

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;

        public void Inflate(int menuRes) => new MenuInflater(context).Inflate(menuRes, Menu);
        /// <summary>
        /// Showing and dismissing do nothing here, so MenuItemClick and DismissEvent are never
        /// raised.
        /// </summary>
        public void Show() { }
        public void Dismiss() { }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        public class DismissEventArgs : EventArgs
        {
        }
    }

    /// <summary>
    /// Keeps, by view id, the texts, images (a resource id or a bitmap), visibility and click
    /// intents set on it, so that the host can read what a widget shows.
    /// </summary>
    public class RemoteViews : Java.Lang.Object
    {
        public RemoteViews(string packageName, int layoutId) { LayoutId = layoutId; }
        public int LayoutId { get; }
        public Dictionary<int, string> Texts { get; } = new Dictionary<int, string>();
        public Dictionary<int, object> Images { get; } = new Dictionary<int, object>();
        public Dictionary<int, ViewStates> Visibility { get; } = new Dictionary<int, ViewStates>();
        public Dictionary<int, Android.App.PendingIntent> ClickIntents { get; } = new Dictionary<int, Android.App.PendingIntent>();
        public void SetOnClickPendingIntent(int viewId, Android.App.PendingIntent pendingIntent) => ClickIntents[viewId] = pendingIntent;
        public void SetImageViewResource(int viewId, int srcId) => Images[viewId] = srcId;
        public void SetImageViewBitmap(int viewId, Android.Graphics.Bitmap bitmap) => Images[viewId] = bitmap;
        public void SetTextViewText(int viewId, string text) => Texts[viewId] = text;
        public void SetViewVisibility(int viewId, ViewStates visibility) => Visibility[viewId] = visibility;
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }
}
