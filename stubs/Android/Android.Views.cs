// Stand-in for Mono.Android's Android.Views namespace, plain bodies. LayoutInflater builds the app's
// layouts from Resources/layout, and FindViewById finds a view in a view's tree (null for an id the
// tree lacks); a view group gives its children layout params of its own kind; MenuInflater fills
// menus from Resources/menu; Post and PostDelayed queue their action on the main thread; an
// activity's window and window manager are plain objects; the window keeps the flags added to its
// attributes until they are cleared; a touch dispatched to a view raises Touch.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Top = 48,
        Bottom = 80,
        Center = 17,
        Start = 8388611,
        End = 8388613
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 2,
        NotFocusable = 8,
        NotTouchModal = 32,
        KeepScreenOn = 128
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648
    }

    public enum FocusSearchDirection
    {
        Backward = 1,
        Forward = 2
    }

    public enum Keycode
    {
        Headsethook = 79,
        Search = 84,
        MediaPlayPause = 85,
        MediaStop = 86,
        MediaNext = 87,
        MediaPrevious = 88,
        MediaRewind = 89,
        MediaFastForward = 90,
        MediaPlay = 126,
        MediaPause = 127
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    [Flags]
    public enum FindViewsWith
    {
        Text = 1,
        ContentDescription = 2
    }

    public interface IMenu : IJavaObject
    {
        void Clear();
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        Drawable Icon { get; }
        bool IsChecked { get; }
        bool IsVisible { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool CollapseActionView();
        bool ExpandActionView();
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetTitle(int title);
        IMenuItem SetTitle(string title);
        IMenuItem SetVisible(bool visible);
    }

    public interface IContextMenu : IMenu
    {
    }

    public interface IContextMenuContextMenuInfo : IJavaObject
    {
    }

    public interface IViewParent : IJavaObject
    {
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Neither fills its argument, so a DisplayMetrics keeps its defaults and a Point its
        /// values; Android writes the display's metrics and size into them.
        /// </summary>
        public void GetMetrics(DisplayMetrics outMetrics) { }
        public void GetSize(Point outSize) { }
    }

    /// <summary>
    /// A menu as MenuInflater fills it from the app's Resources/menu.
    /// </summary>
    internal sealed class PlainMenu : Java.Lang.Object, IContextMenu
    {
        private readonly List<PlainMenuItem> items = new List<PlainMenuItem>();
        public void Add(PlainMenuItem item) { lock (items) items.Add(item); }
        public void Clear() { lock (items) items.Clear(); }
        public IMenuItem FindItem(int id) { lock (items) return items.Find(item => item.ItemId == id); }
        public int Size() { lock (items) return items.Count; }
        public IMenuItem GetItem(int index) { lock (items) return items[index]; }
    }

    internal sealed class PlainMenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Context context;
        public PlainMenuItem(Context context, int id) { this.context = context; ItemId = id; }
        public int ItemId { get; }
        public string Title { get; private set; }
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
        public View ActionView { get; set; }
        public ActionProvider ActionProvider { get; set; }
        /// <summary>
        /// Icon is always null, and SetEnabled and SetIcon below change nothing, where Android's
        /// menu item keeps them.
        /// </summary>
        public Drawable Icon => null;
        public bool IsChecked { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsActionViewExpanded { get; private set; }
        public Android.Support.V4.View.MenuItemCompat.IOnActionExpandListener ExpandListener { get; set; }
        public bool CollapseActionView()
        {
            if (!IsActionViewExpanded || ExpandListener?.OnMenuItemActionCollapse(this) == false) return false;
            IsActionViewExpanded = false;
            return true;
        }
        public bool ExpandActionView()
        {
            if (IsActionViewExpanded || ActionView == null || ExpandListener?.OnMenuItemActionExpand(this) == false) return false;
            IsActionViewExpanded = true;
            return true;
        }
        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public IMenuItem SetEnabled(bool enabled) => this;
        public IMenuItem SetIcon(int iconRes) => this;
        public IMenuItem SetTitle(int title) { Title = context.Resources.GetString(title); return this; }
        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
    }

    /// <summary>
    /// Fills a menu with the items of a menu file of the app's Resources/menu: their ids, titles,
    /// visibility, and their action view or provider made from its class.
    /// </summary>
    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context context;

        public MenuInflater(Context context) { this.context = context; }

        public virtual void Inflate(int menuRes, IMenu menu)
        {
            var file = ResourceTable.File(menuRes);
            // Only a PlainMenu is filled; another menu, or an id with no file, is left as it was,
            // where Android throws Resources.NotFoundException for a missing menu resource.
            if (file == null || !(menu is PlainMenu plain)) return;
            foreach (var element in System.Xml.Linq.XDocument.Load(file).Descendants("item"))
            {
                string Attribute(string name) => element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
                var item = new PlainMenuItem(context, ResourceTable.Reference(Attribute("id")));
                var title = Attribute("title");
                var titleId = ResourceTable.Reference(title);
                item.SetTitle(titleId != 0 ? context.Resources.GetString(titleId) : title);
                item.SetVisible(Attribute("visible") != "false");
                if (Attribute("actionViewClass") is string viewClass)
                    item.ActionView = (View)Activator.CreateInstance(JavaTypes.Find(viewClass), context);
                if (Attribute("actionProviderClass") is string providerClass)
                    item.ActionProvider = (ActionProvider)Activator.CreateInstance(JavaTypes.Find(providerClass), context);
                plain.Add(item);
            }
        }
    }

    public class KeyEvent : Java.Lang.Object, IParcelable
    {
        public int DescribeContents() => 0;
        public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags) { }
        public KeyEvent([GeneratedEnum] KeyEventActions action, [GeneratedEnum] Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        /// <summary>
        /// Only the action is kept; the times, coordinates and meta state are dropped, so GetX and
        /// GetY give 0 where Android gives the position passed here.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState) => new MotionEvent { Action = action };
        public MotionEventActions Action { get; private set; }
        public float GetX() => 0;
        public float GetY() => 0;
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
        public event EventHandler ScrollChanged;

        /// <summary>
        /// The listener is not kept, and GlobalLayout and ScrollChanged are never raised, since no
        /// layout pass runs here.
        /// </summary>
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { }

        public interface IOnGlobalLayoutListener : IJavaObject
        {
            void OnGlobalLayout();
        }
    }

    public class TouchDelegate : Java.Lang.Object
    {
        public TouchDelegate(Rect bounds, View delegateView) { }
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        /// <summary>
        /// Each call returns the same animator and changes nothing: TranslationXBy leaves the
        /// view's TranslationX as it was, where Android animates it by the amount.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator SetInterpolator(Android.Animation.ITimeInterpolator interpolator) => this;
        public ViewPropertyAnimator TranslationXBy(float value) => this;
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public GravityFlags Gravity { get; set; }
        public WindowManagerFlags Flags { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        /// <summary>
        /// Flags are not copied and 0 is returned, where Android copies the flags too and returns a
        /// mask of the fields it changed.
        /// </summary>
        public int CopyFrom(WindowManagerLayoutParams o) { Gravity = o.Gravity; X = o.X; Y = o.Y; Width = o.Width; Height = o.Height; return 0; }
    }

    public abstract class Window : Java.Lang.Object
    {
        public abstract View DecorView { get; }
        public virtual WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
        public abstract void SetBackgroundDrawable(Drawable drawable);
        public abstract void SetSoftInputMode(SoftInput mode);
    }

    /// <summary>
    /// The window an activity or dialog hands out: it keeps its attributes and its decor view, whose
    /// content frame holds the content view.
    /// </summary>
    internal sealed class PlainWindow : Window, IWindowManager
    {
        private readonly Android.Widget.FrameLayout decorView;
        public PlainWindow(Context context)
        {
            decorView = new Android.Widget.FrameLayout(context);
            Content = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            decorView.AddView(Content);
        }
        public override View DecorView => decorView;

        /// <summary>
        /// The frame that holds the activity's or dialog's content view.
        /// </summary>
        public Android.Widget.FrameLayout Content { get; }

        public void SetContentView(View view)
        {
            Content.RemoveAllViews();
            if (view != null) Content.AddView(view);
        }
        public Display DefaultDisplay { get; } = new Display();
        public override void SetBackgroundDrawable(Drawable drawable) { }
        public override void SetSoftInputMode(SoftInput mode) { }
    }

    public abstract class ActionProvider : Java.Lang.Object
    {
        protected ActionProvider(Context context) { }
    }

    public abstract class AbsSavedState : Java.Lang.Object, IParcelable
    {
        protected AbsSavedState() { }
        protected AbsSavedState(IParcelable superState) { SuperState = superState; }
        public IParcelable SuperState { get; }
        protected AbsSavedState(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual int DescribeContents() => 0;
        public virtual void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) { }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        public ContextThemeWrapper(Context @base, int themeResId) : base(@base) { }
        protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class View : Java.Lang.Object
    {
        private readonly Dictionary<int, Java.Lang.Object> tags = new Dictionary<int, Java.Lang.Object>();
        private static int lastGeneratedId;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Resources Resources => Context?.Resources;
        public virtual ViewStates Visibility { get; set; }
        public virtual int Id { get; set; }
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual float Alpha { get; set; } = 1f;
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Selected { get; set; }
        public virtual bool Clickable { get; set; }
        public virtual bool ClipToOutline { get; set; }
        public virtual bool Focusable { get; set; }
        public virtual bool HasFocus { get; }
        public virtual bool SoundEffectsEnabled { get; set; }
        public virtual string ContentDescription { get; set; }
        /// <summary>
        /// A new view already has margin layout params of wrap_content, where Android's has none
        /// until it is added to a group or given some.
        /// </summary>
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public virtual float ScaleX { get; set; } = 1f;
        public virtual float ScaleY { get; set; } = 1f;
        public virtual float TranslationX { get; set; }
        public virtual float TranslationY { get; set; }
        public virtual TouchDelegate TouchDelegate { get; set; }
        /// <summary>
        /// Nothing sets these, so size, measured size and position stay 0, and Measure below
        /// records nothing; Android fills them in its measure and layout passes.
        /// </summary>
        public int Width { get; }
        public int Height { get; }
        public int MeasuredWidth { get; }
        public int MeasuredHeight { get; }
        public int Top { get; }
        public int Bottom { get; }
        public int PaddingTop { get; private set; }
        public int PaddingBottom { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingRight { get; private set; }
        public virtual int ScrollY { get; }
        public IViewParent Parent { get; internal set; }
        public View RootView => Parent is View parent ? parent.RootView : this;
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public IBinder WindowToken => null;
        protected virtual int SuggestedMinimumHeight => 0;
        protected virtual int LeftPaddingOffset => 0;
        protected virtual int RightPaddingOffset => 0;
        protected virtual int TopPaddingOffset => 0;
        protected virtual int BottomPaddingOffset => 0;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>
        /// The view with the id in this view's tree (itself first, then its children's trees in
        /// order); null if there is none.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);
        public View FindViewById(int id) => FindViewTraversal(id);
        internal virtual View FindViewTraversal(int id) => id != 0 && Id == id ? this : null;

        public bool Post(Action action) { Looper.MainLooper.Enqueue(this, action, 0); return true; }
        public bool RemoveCallbacks(Action action) { Looper.MainLooper.Remove(this, action); return true; }
        public virtual void ForceLayout() { }
        public bool PostDelayed(Action action, long delayMillis) { Looper.MainLooper.Enqueue(this, action, delayMillis); return true; }

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);
        /// <summary>
        /// Counts up from 1 with no upper bound; Android wraps back to 1 to keep generated ids
        /// below the range of resource ids.
        /// </summary>
        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref lastGeneratedId);

        private IOnClickListener clickListener;
        private IOnLongClickListener longClickListener;
        public virtual void SetOnClickListener(IOnClickListener l) => clickListener = l;

        /// <summary>
        /// A tap: the view's own action (a check box toggles), then its click listener and Click.
        /// </summary>
        public bool PerformClick()
        {
            OnClickAction();
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return clickListener != null || Click != null;
        }
        internal virtual void OnClickAction() { }
        public virtual void SetOnLongClickListener(IOnLongClickListener l) => longClickListener = l;

        /// <summary>
        /// A long press: the long-click listener, then LongClick.
        /// </summary>
        public bool PerformLongClick()
        {
            var handled = longClickListener?.OnLongClick(this) ?? false;
            var args = new LongClickEventArgs(false);
            LongClick?.Invoke(this, args);
            return handled || args.Handled;
        }
        public virtual void SetBackgroundColor(Color color) { }
        public virtual void SetBackgroundResource(int resid) { }
        public virtual void SetBackgroundDrawable(Drawable background) { }
        public virtual void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public virtual void SetMinimumHeight(int minHeight) { }
        /// <summary>
        /// Any key is taken, where Android throws IllegalArgumentException for a key that is not a
        /// resource id.
        /// </summary>
        public virtual void SetTag(int key, Java.Lang.Object tag) => tags[key] = tag;
        public virtual Java.Lang.Object GetTag(int key) => tags.TryGetValue(key, out var tag) ? tag : null;
        public virtual void RequestLayout() { }
        public virtual void Invalidate() { }
        public virtual void ClearFocus() { }
        /// <summary>
        /// Focus is never taken: both overloads return false and HasFocus stays false.
        /// </summary>
        public bool RequestFocus() => false;
        public bool RequestFocus(FocusSearchDirection direction) => false;
        public virtual void ClearAnimation() { }
        public virtual void StartAnimation(Android.Views.Animations.Animation animation) { }
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator();
        public virtual void AnnounceForAccessibility(string text) { }
        public virtual void RefreshDrawableState() { }
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }
        public virtual void GetHitRect(Rect outRect) { }
        public virtual void GetLocationOnScreen(int[] location) { }
        public virtual void GetWindowVisibleDisplayFrame(Rect outRect) { }
        /// <summary>
        /// The base states come back unchanged; Android copies the additional states into them.
        /// </summary>
        protected static int[] MergeDrawableStates(int[] baseState, int[] additionalState) => baseState;

        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }

        /// <summary>
        /// True while the view is in a shown window's tree (an activity's after it first resumed,
        /// a dialog's while it shows).
        /// </summary>
        public bool IsAttachedToWindow { get; private set; }

        internal virtual void DispatchAttachedToWindow()
        {
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            OnDetachedFromWindow();
            IsAttachedToWindow = false;
        }
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// A touch: Touch (its handlers handle it unless they say otherwise), else OnTouchEvent.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Touch handlers run even when Enabled is false; Android skips a disabled view's touch
            // listener.
            var args = new TouchEventArgs(true, e);
            Touch?.Invoke(this, args);
            return Touch != null && args.Handled || OnTouchEvent(e);
        }
        protected virtual IParcelable OnSaveInstanceState() => null;
        protected virtual void OnRestoreInstanceState(IParcelable state) { }
        /// <summary>
        /// Only extraSpace zero slots, without the view's current states (pressed, enabled and so
        /// on) that Android puts ahead of them.
        /// </summary>
        protected virtual int[] OnCreateDrawableState(int extraSpace) => new int[extraSpace];
        protected virtual bool SetFrame(int left, int top, int right, int bottom) => false;

        public static class MeasureSpec
        {
            /// <summary>
            /// The size is not masked to its low 30 bits as Android does, so a negative or large
            /// size runs into the mode bits: MakeMeasureSpec(-1, Exactly) gives -1 here, where
            /// Android gives 0x7FFFFFFF.
            /// </summary>
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => size | (int)mode;
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener : IJavaObject
        {
            bool OnLongClick(View v);
        }

        public interface IOnCreateContextMenuListener : IJavaObject
        {
            void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            { Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom; }
            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }

        public class BaseSavedState : AbsSavedState
        {
            public BaseSavedState(IParcelable superState) : base(superState) { }
            public BaseSavedState(Parcel source) { }
            protected BaseSavedState(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> views = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => views.Count;
        public View GetChildAt(int index) => index >= 0 && index < views.Count ? views[index] : null;

        /// <summary>
        /// Adds the child, its layout params made this group's kind if they are not.
        /// </summary>
        public virtual void AddView(View child)
        {
            // A child that already has a parent is added again without a check and its Parent
            // becomes this group, where Android throws IllegalStateException.
            var layoutParams = child.LayoutParameters;
            if (layoutParams == null || !CheckLayoutParams(layoutParams)) child.LayoutParameters = GenerateLayoutParams(layoutParams ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent));
            views.Add(child);
            child.Parent = this;
            if (IsAttachedToWindow) child.DispatchAttachedToWindow();
        }
        public virtual void RemoveView(View view)
        {
            if (!views.Remove(view)) return;
            view.Parent = null;
            if (view.IsAttachedToWindow) view.DispatchDetachedFromWindow();
        }
        public virtual void RemoveAllViews()
        {
            foreach (var view in views.ToArray()) RemoveView(view);
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var view in views.ToArray()) view.DispatchAttachedToWindow();
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var view in views.ToArray()) view.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }

        /// <summary>
        /// Layout params of this group's kind, of the given ones' size.
        /// </summary>
        protected internal virtual LayoutParams GenerateLayoutParams(LayoutParams p) => new MarginLayoutParams(p.Width, p.Height);
        protected internal virtual bool CheckLayoutParams(LayoutParams p) => p is MarginLayoutParams;

        internal override View FindViewTraversal(int id)
        {
            var found = base.FindViewTraversal(id);
            for (var index = 0; found == null && index < views.Count; index++) found = views[index].FindViewTraversal(id);
            return found;
        }
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    /// <summary>
    /// Builds a layout of the app's Resources/layout: each element a view of the named type (the
    /// app's own views by their registered names, Android's and the libraries' by their Java names),
    /// made with its (Context, IAttributeSet) constructor, or (Context); with its id, text and
    /// visibility, its size in the layout params of its parent's kind, nested as written.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly string[] Prefixes = { "android.widget.", "android.view.", "android.webkit." };

        public LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => From(context);

        public virtual LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var file = ResourceTable.File(resource) ?? throw new Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            var element = System.Xml.Linq.XDocument.Load(file).Root;
            var view = Create(element, root);
            if (root == null) return view;
            if (!attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        private View Create(System.Xml.Linq.XElement element, ViewGroup parent)
        {
            string Attribute(string name) => element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
            var name = element.Name.LocalName;
            var type = name.Contains('.') ? JavaTypes.Find(name) : Prefixes.Select(prefix => JavaTypes.Find(prefix + name)).FirstOrDefault(found => found != null);
            if (type == null) throw new InflateException("Binary XML file: Error inflating class " + name);
            var attributes = new XmlAttributeSet(element);
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) != null
                ? Activator.CreateInstance(type, Context, attributes)
                : Activator.CreateInstance(type, Context));
            // Only the id, size, visibility and a TextView's text are set from the element;
            // margins, padding and other attributes are not, where Android passes every attribute
            // to the view through the attribute set.
            view.Id = ResourceTable.Reference(Attribute("id"));
            var width = Size(Attribute("layout_width"));
            var height = Size(Attribute("layout_height"));
            var layoutParams = new ViewGroup.MarginLayoutParams(width, height);
            view.LayoutParameters = parent != null ? parent.GenerateLayoutParams(layoutParams) : layoutParams;
            view.Visibility = Attribute("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => view.Visibility };
            if (view is Android.Widget.TextView text && Attribute("text") is string value)
            {
                var textId = ResourceTable.Reference(value);
                text.Text = textId != 0 ? Context.Resources.GetString(textId) : value;
            }
            if (view is ViewGroup group)
                foreach (var child in element.Elements()) group.AddView(Create(child, group));
            return view;
        }

        private int Size(string size)
        {
            switch (size)
            {
                case null:
                case "wrap_content": return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent": return ViewGroup.LayoutParams.MatchParent;
                default:
                    var id = ResourceTable.Reference(size);
                    // Units are dropped: "16dp" gives 16 and "1.5sp" gives 1 (truncated), where
                    // Android scales dp and sp by the display density.
                    return id != 0 ? Context.Resources.GetDimensionPixelSize(id) : (int)float.Parse(System.Text.RegularExpressions.Regex.Match(size, @"^-?[\d.]+").Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The attributes a layout gives a view.
        /// </summary>
        private sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            public XmlAttributeSet(System.Xml.Linq.XElement element) { Element = element; }
            public System.Xml.Linq.XElement Element { get; }
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }
}
