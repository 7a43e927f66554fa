/*
 * Shows a horizontally swipeable row of date tiles that shrinks into a single full-date line with
 * previous and next arrows as an external scroll position changes. Callers assign Dates and
 * SelectedDate, feed ScrollPosition from their own scrolling content, and listen to
 * PropertyChanged. Every data change runs UpdateData, which builds the child views on demand
 * through SetupLayout and then refreshes the tiles, the month and the collapsed text. Height
 * changes flow from ScrollPosition through CalculateState to LayoutStateUpdate, which animates the
 * height with HeightAnimation and cross-fades the expanded and collapsed layouts. Swipes are read
 * in OnInterceptTouchEvent, which shifts the tiles with TranslateTiles and slides them back with
 * SlideAnimation once a new date is picked. The layout is rebuilt after attachment and on width
 * changes, because tile widths derive from the current width.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using IxsaZo.Annotations;
using static IxsaZo.Android.Support.ExtensionMethods;

namespace IxsaZo.Android.Views
{
    /// <summary>
    /// Registered under a Java name so layout XML can inflate it. The two child layouts are stacked
    /// at full size, and only one stays visible once a height change finishes.
    /// </summary>
    [Register("ixsazo.DatePagerView")]
    [IxsaZo.Annotations.UsedImplicitly]
    public sealed class DatePagerView : RelativeLayout, INotifyPropertyChanged
    {
        /// <summary>
        /// Which child layout is shown; Collapsed also means the view is at aCollapsedHeight.
        /// </summary>
        private enum State
        {
            Expanded = 0,
            Collapsed
        }

        /// <summary>
        /// Direction of the last scroll move that passed the threshold in ScrollPosition; Unknown
        /// until the first such move.
        /// </summary>
        private enum ScrollDirection
        {
            Unknown = 0,
            Up,
            Down
        }

        /// <summary>
        /// Bundle keys written by GetStateBundle and read by RestoreState.
        /// </summary>
        private const string CachedCurrentStateKey = "DatePagerView.CachedCurrentState";
        private const string CachedScrollPositionKey = "DatePagerView.CachedScrollPosition";
        private const string CachedLastScrollDirectionKey = "DatePagerView.CachedLastScrollDirection";
        private const string CachedAnchorScrollPositionKey = "DatePagerView.CachedAnchorScrollPosition";
        /// <summary>
        /// Scaled to pixels in the constructor and used both as the scroll hysteresis and as the
        /// minimum horizontal drag before a swipe starts.
        /// </summary>
        private const int ScrollThresholdDp = 20;
        /// <summary>
        /// Extra vertical room added to a tile's height beyond its two text sizes.
        /// </summary>
        private const int TilePaddingDp = 7;

        private readonly int tileHeight;
        private readonly int scrollThreshold;
        private readonly RelativeLayout collapsedRelativeLayout;
        private readonly RelativeLayout expandedRelativeLayout;
        private readonly List<TileTextView> tileViews;
        /// <summary>
        /// Date shown by each visible tile, read by DateClicked; placeholder tiles have no entry,
        /// so tapping them does nothing.
        /// </summary>
        private readonly Dictionary<TileTextView, DateTimeOffset> tileDates;
        private readonly Context context;
        private Typeface aTypeface;
        private int aCollapsedHeight;
        private int aLeftPaddleDrawable;
        private int aLeftPaddleSelectedDrawable;
        private int aRightPaddleDrawable;
        private int aRightPaddleSelectedDrawable;
        private int aCollapsedTextSize;
        private Color aCollapsedTextColor;
        private int aPaddleHorizontalMargin;
        private int aNumberOfDateTiles;
        private int aExpandedHorizontalPadding;
        private int aTileBottomPadding;
        private int aMonthMarginTop;
        private int aExpandedHeight;
        private int aMonthTextSize;
        private Color aMonthTextColor;
        private Color aActiveTextColor;
        private int aActiveDateTextSize;
        private int aActiveDayTextSize;
        private Color aInactiveTextColor;
        private int aInactiveDateTextSize;
        private int aInactiveDayTextSize;
        private int aIndicatorLineHeight;
        private Color aIndicatorLineColor;
        private RelativeLayout nextArrowRelativeLayout;
        private TextView fullDateTextView;
        private RelativeLayout previousArrowRelativeLayout;
        private View indicatorLineView;
        private TextView monthTextView;
        private List<DateTimeOffset> dates;
        private DateTimeOffset selectedDate;
        /// <summary>
        /// Last scroll position accepted by ScrollPosition. A small move against the current
        /// direction is dropped and not stored here.
        /// </summary>
        private int scrollPosition;
        private ScrollDirection lastScrollDirection;
        /// <summary>
        /// Scroll position where the current direction began; CalculateState measures the height
        /// change from here.
        /// </summary>
        private int anchorScrollPosition;
        private int availableHorizontalSpace;
        /// <summary>
        /// Set by CalculateDimensions; stays zero until then.
        /// </summary>
        private int tileWidth;
        /// <summary>
        /// Width used for tile layout: the display width at first, then each new width from
        /// OnSizeChanged. At zero, tiles and the indicator are not laid out.
        /// </summary>
        private int pixelWidth;
        /// <summary>
        /// Residual horizontal offset that the release slide starts from.
        /// </summary>
        private int oldDragOffset;
        private State currentState;
        /// <summary>
        /// Target height. CalculateState snaps it to either aCollapsedHeight or aExpandedHeight
        /// before animating toward it.
        /// </summary>
        private int intermediateHeight;
        /// <summary>
        /// Set by SetupLayout once the children exist and cleared by ResetLayout, so the children
        /// are built once per reset rather than on every update.
        /// </summary>
        private bool layoutReady;
        /// <summary>
        /// X coordinate of the Down event of the current gesture.
        /// </summary>
        private int swipeStartX;
        /// <summary>
        /// True once the drag has passed scrollThreshold during the gesture.
        /// </summary>
        private bool swipeStarted;
        private bool alwaysCollapsed;
        /// <summary>
        /// AlwaysCollapsed recalculates the state immediately only while this is true.
        /// </summary>
        private bool isAttachedToWindow;

        public DatePagerView(Context context, IAttributeSet attributes) :
            base(context, attributes)
        {
            this.context = context;

            // Attributes must be read first, because tileHeight below and the default date count
            // depend on them.
            LoadAttributes(attributes);

            var displayScale = Resources.DisplayMetrics.Density;
            scrollThreshold = (int) (displayScale * ScrollThresholdDp);
            // Example at density 2 with a 14 px day size and a 24 px date size: 14 + 24 + 2 * 7 =
            // 52 px.
            tileHeight = (int) (aActiveDayTextSize + aActiveDateTextSize + displayScale * TilePaddingDp);

            // Forces the view's own height to the expanded height whatever the XML gave, so the
            // view starts expanded.
            var layoutParams = LayoutParameters ?? new LayoutParams(context, attributes);
            layoutParams.Height = aExpandedHeight;
            LayoutParameters = layoutParams;

            // Both child layouts fill the view and are centered, so they overlap and are switched
            // by visibility and alpha.
            var childLayoutParams =
                new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            childLayoutParams.AddRule(LayoutRules.CenterInParent);
            collapsedRelativeLayout = new RelativeLayout(context) { LayoutParameters = childLayoutParams };
            expandedRelativeLayout = new RelativeLayout(context) { LayoutParameters = childLayoutParams };
            AddView(collapsedRelativeLayout);
            AddView(expandedRelativeLayout);

            tileViews = new List<TileTextView>();
            tileDates = new Dictionary<TileTextView, DateTimeOffset>();

            currentState = DefaultExpandedState;
            pixelWidth = Resources.DisplayMetrics.WidthPixels;
            intermediateHeight = aExpandedHeight;

            // Setting SelectedDate before Dates lets the Dates setter find today in the list and
            // keep it. Both assignments run UpdateData, which builds the children while tileWidth
            // is still zero; they are rebuilt after attachment.
            SelectedDate = new DateTimeOffset(DateTime.Today);

            var temporaryDates = new List<DateTimeOffset>();
            // The default range covers the centre tile and the tiles to its right. With 5 tiles,
            // Math.Ceiling(2.5) = 3 days, today through two days ahead, which GetDisplayedDates
            // shows as two blanks, today and two later days.
            for (var i = 0; i < Math.Ceiling(aNumberOfDateTiles / 2.0); i++)
                temporaryDates.Add(new DateTimeOffset(DateTime.Today).AddDays(i));

            Dates = temporaryDates;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// While detached, only the flag is stored; OnAttachedToWindow applies it through
        /// CalculateState.
        /// </summary>
        public bool AlwaysCollapsed
        {
            get { return alwaysCollapsed; }
            set
            {
                alwaysCollapsed = value;
                if (isAttachedToWindow)
                    CalculateState();
            }
        }

        /// <summary>
        /// Copies and normalizes the given dates into the view's own list, so later edits to the
        /// caller's list are not seen. Assigning the instance already held, such as the one
        /// returned by the getter, is ignored, so edits made to it are not displayed until a
        /// different list is assigned.
        /// </summary>
        public List<DateTimeOffset> Dates
        {
            get { return dates; }
            set
            {
                if (Equals(value, dates))
                    return;

                if (dates == null)
                    dates = new List<DateTimeOffset>();
                else
                    dates.Clear();

                value.ForEach(d => dates.Add(CleanDate(d)));

                // Keeps the selection inside the range. A selected date before the first entry
                // moves to the first, and one after the last moves to the last. One that falls
                // between entries but is missing stays as it is. The list must be non-empty and is
                // treated as ascending, since only its first and last entries are compared.
                if (dates.FindAll(d => d.Equals(SelectedDate)).Count == 0)
                {
                    if (DateTimeOffset.Compare(SelectedDate, dates[0]) < 0)
                        SelectedDate = dates[0];
                    else if (DateTimeOffset.Compare(SelectedDate, dates[dates.Count - 1]) > 0)
                        SelectedDate = dates[dates.Count - 1];
                }

                UpdateData();

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The date is stored at midnight with zero offset, so values on the same calendar day with
        /// different times or offsets compare equal and raise no PropertyChanged. The date need not
        /// be in Dates; GetDisplayedDates still centers it.
        /// </summary>
        public DateTimeOffset SelectedDate
        {
            get { return selectedDate; }
            set
            {
                if (CleanDate(value).Equals(selectedDate))
                    return;

                var newValue = CleanDate(value);
                selectedDate = newValue;

                UpdateData();

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Feed it the scroll offset of the content this view sits above. A move that continues the
        /// last direction is taken as it is. A move the other way, or the first move, must exceed
        /// scrollThreshold from the stored position before it counts, and the stored position then
        /// becomes the anchor. Example with a 40 px threshold, direction Up and position 500: 520
        /// is dropped, while 550 sets direction Down, anchor 500 and position 550.
        /// </summary>
        public int ScrollPosition
        {
            private get { return scrollPosition; }
            set
            {
                var oldPosition = scrollPosition;
                if (value > scrollPosition)
                {
                    if (lastScrollDirection == ScrollDirection.Down)
                        scrollPosition = value;
                    else
                    {
                        if (value - scrollPosition > scrollThreshold)
                        {
                            lastScrollDirection = ScrollDirection.Down;
                            anchorScrollPosition = scrollPosition;
                            scrollPosition = value;
                        }
                    }
                }
                else if (value < scrollPosition)
                {
                    if (lastScrollDirection == ScrollDirection.Up)
                        scrollPosition = value;
                    else
                    {
                        if (scrollPosition - value > scrollThreshold)
                        {
                            lastScrollDirection = ScrollDirection.Up;
                            anchorScrollPosition = scrollPosition;
                            scrollPosition = value;
                        }
                    }
                }

                // CalculateState runs only for accepted moves, so dropped moves never change the
                // height.
                if (scrollPosition != oldPosition)
                    CalculateState();
            }
        }

        internal DateTimeFormatInfo DateFormatting
        {
            // Read on every use, so text follows whatever culture is current at each update.
            get { return CultureInfo.CurrentCulture.DateTimeFormat; }
        }

        /// <summary>
        /// In the constructor AlwaysCollapsed has not been set yet, so this yields Expanded there.
        /// </summary>
        private State DefaultExpandedState
        {
            get { return AlwaysCollapsed ? State.Collapsed : State.Expanded; }
        }

        /// <summary>
        /// Tracks horizontal swipes over the tile row while expanded but never intercepts: every
        /// path returns false, so the tiles still get their clicks. Down, Cancel and Up without a
        /// swipe reach the reset after the switch, which puts the tiles back at offset zero. Move
        /// and a finished swipe return early, so their offset or slide is kept.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (currentState != State.Expanded)
                return false;

            switch (ev.Action)
            {
                case MotionEventActions.Down:
                {
                    swipeStartX = (int) ev.GetX();
                    break;
                }

                case MotionEventActions.Move:
                {
                    // Once the drag passes scrollThreshold, the swipe stays active for the rest of
                    // the gesture, even if the finger comes back.
                    var initialOffset = (int) ev.GetX() - swipeStartX;
                    if (Math.Abs(initialOffset) > scrollThreshold || swipeStarted)
                    {
                        swipeStarted = true;
                        var offset = (int) (initialOffset / Resources.DisplayMetrics.Density);
                        // Previews which tile will become selected. More than 2.5 tile widths
                        // means two steps and more than one width means one step; dragging right
                        // (positive offset) steps toward earlier tiles. Example with 5 tiles 200
                        // px wide: a drag of +300 gives step -1, so tile 1 is highlighted instead
                        // of tile 2.
                        var animateValue = Math.Abs(initialOffset) > tileWidth * 2.5 ? 2
                            : Math.Abs(initialOffset) > tileWidth ? 1
                            : 0;
                        animateValue = animateValue * (initialOffset > 0 ? -1 : 1);
                        var selectedIndex = (int) Math.Floor((decimal) aNumberOfDateTiles / 2) + animateValue;
                        // Only visible tiles are highlighted; a placeholder slot leaves the
                        // previous highlight in place.
                        if (selectedIndex >= 0 && selectedIndex < aNumberOfDateTiles &&
                            tileViews[selectedIndex].Visibility != ViewStates.Invisible)
                        {
                            for (var i = 0; i < aNumberOfDateTiles; i++)
                                tileViews[i].Active = i == selectedIndex;
                        }

                        // The tiles follow the drag, which is divided by the display density
                        // first.
                        TranslateTiles(offset);
                    }
                    return false;
                }

                case MotionEventActions.Up:
                {
                    var initialOffset = (int) ev.GetX() - swipeStartX;
                    if (swipeStarted)
                    {
                        oldDragOffset = initialOffset;
                        // A drag shorter than one tile width changes no date and just slides back.
                        if (Math.Abs(initialOffset) >= tileWidth)
                        {
                            var animateValue = Math.Abs(initialOffset) > tileWidth * 2.5 ? 2 : 1;
                            animateValue = animateValue * (initialOffset > 0 ? -1 : 1);
                            var currentIndex = dates.FindIndex(d => d.Equals(SelectedDate));
                            // At the first or last date in the drag direction, the gesture is
                            // dropped and the tiles snap back through the reset after the switch.
                            if ((currentIndex == 0 && animateValue < 0) ||
                                (currentIndex == dates.Count - 1 && animateValue > 0))
                                break; // edge case where we can't move further
                            // A two-step move that would pass an end is cut to one step; for
                            // example, from index 1 a step of -2 becomes -1.
                            if (currentIndex + animateValue >= dates.Count || currentIndex + animateValue < 0)
                                animateValue += animateValue < 0 ? 1 : -1;
                            // The new dates are bound to the tiles right away, so the row is
                            // shifted back by the steps taken to stay under the finger. Example: a
                            // drag of +500 px with step -2, tile width 200 and density 1 gives 500
                            // - 400 = 100, and the slide then runs from that residual offset to
                            // zero.
                            oldDragOffset = initialOffset + animateValue * (int) (tileWidth * Resources.DisplayMetrics.Density);
                            // Writes the field directly, which skips the setter's notification;
                            // PropertyChanged for SelectedDate is raised when the slide ends
                            // instead.
                            selectedDate = dates[currentIndex + animateValue];
                            UpdateData();
                            swipeStarted = false;
                        }
                        var todayOffset = (int)(oldDragOffset / Resources.DisplayMetrics.Density);
                        TranslateTiles(todayOffset);
                        // Slides the tiles to offset 0 over 0.3 seconds, slowing toward the end.
                        var animation = new SlideAnimation(this, todayOffset, 0)
                        {
                            Interpolator = new DecelerateInterpolator(),
                            Duration = (long) TimeSpan.FromSeconds(0.3).TotalMilliseconds
                        };
                        animation.AnimationEnd += (sender, args) => OnPropertyChanged("SelectedDate");
                        StartAnimation(animation);
                        return false;
                    }
                    break;
                }

                // An aborted swipe puts the tiles straight back without animation.
                case MotionEventActions.Cancel:
                {
                    if (swipeStarted)
                    {
                        TranslateTiles(0);
                        swipeStarted = false;
                    }
                    break;
                }
            }

            TranslateTiles(0);
            swipeStarted = false;
            return false;
        }

        /// <summary>
        /// Saves only the scroll-driven state; the dates and the selection are left to the caller.
        /// </summary>
        public Bundle GetStateBundle()
        {
            var state = new Bundle();
            state.PutInt(CachedCurrentStateKey, (int) currentState);
            state.PutInt(CachedScrollPositionKey, scrollPosition);
            state.PutInt(CachedLastScrollDirectionKey, (int) lastScrollDirection);
            state.PutInt(CachedAnchorScrollPositionKey, anchorScrollPosition);
            return state;
        }

        /// <summary>
        /// Derives the state from the saved scroll fields rather than reading the saved state
        /// value. It is collapsed when AlwaysCollapsed is set, or when the position is past the
        /// expanded height and the last direction was not Up. LayoutStateUpdate then builds the
        /// layout and moves to the matching height.
        /// </summary>
        public void RestoreState([NotNull] Bundle oldState)
        {
            scrollPosition = oldState.GetInt(CachedScrollPositionKey, 0);
            lastScrollDirection = (ScrollDirection)oldState.GetInt(CachedLastScrollDirectionKey, (int)ScrollDirection.Unknown);
            anchorScrollPosition = oldState.GetInt(CachedAnchorScrollPositionKey, 0);
            currentState = AlwaysCollapsed || (scrollPosition > aExpandedHeight && lastScrollDirection != ScrollDirection.Up) ? State.Collapsed : State.Expanded;
            intermediateHeight = currentState == State.Collapsed ? aCollapsedHeight : aExpandedHeight;
            LayoutStateUpdate();
        }

        /// <summary>
        /// Places every tile at its slot plus the offset. Example with a width of 1080, padding 40
        /// and a tile width of 200: at offset 0, tile 2 gets a left margin of 440 and a right
        /// margin of 1080 - 640 = 440.
        /// </summary>
        internal void TranslateTiles(int offset)
        {
            var index = 0;
            foreach (var tileView in tileViews)
            {
                var tile = (View) tileView;
                var position = index * tileWidth + aExpandedHorizontalPadding;
                var layoutParams = (LayoutParams) tile.LayoutParameters;
                layoutParams.LeftMargin = position + offset;
                // Together with the AlignParentLeft set in CreateTileView, this pins both edges.
                // The right margin is chosen so the tile still spans tileWidth when the offset
                // pushes it past an edge of the view.
                layoutParams.AddRule(LayoutRules.AlignParentRight);
                layoutParams.RightMargin = pixelWidth - (position + offset + tileWidth);
                tile.LayoutParameters = layoutParams;
                index++;
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            isAttachedToWindow = true;

            // Posted to the message queue so it runs after the attach call returns. It sizes the
            // tiles, drops the children built earlier, applies the scroll state, and builds and
            // shows the layout.
            Post(() =>
                 {
                     CalculateDimensions();
                     ResetLayout();
                     CalculateState();
                     LayoutStateUpdate();
                 });
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            isAttachedToWindow = false;
        }

        protected override void OnSizeChanged(int w, int h, int oldW, int oldH)
        {
            base.OnSizeChanged(w, h, oldW, oldH);

            // Only width changes rebuild. HeightAnimation changes the height on every frame, and
            // returning here keeps those frames from resetting the layout.
            if (w == pixelWidth)
                return;

            pixelWidth = w;
            // Starts again from the expanded height; CalculateState then collapses the view if
            // AlwaysCollapsed or the scroll fields call for it.
            intermediateHeight = aExpandedHeight;
            CalculateDimensions();
            ResetLayout();
            CalculateState();
            LayoutStateUpdate();
        }

        private static DateTimeOffset CleanDate(DateTimeOffset d)
        {
            // Keeps only the calendar day: a value at 18:30 with a +02:00 offset becomes midnight
            // of the same day at offset zero.
            return new DateTimeOffset(d.Year, d.Month, d.Day, 0, 0, 0, TimeSpan.Zero);
        }

        /// <summary>
        /// Every attribute defaults to 0 except the tile count, which defaults to 5. The typed
        /// array is recycled even if a read throws.
        /// </summary>
        private void LoadAttributes(IAttributeSet attributes)
        {
            var ta = context.Theme.ObtainStyledAttributes(attributes, Resource.Styleable.DatePagerView, 0, 0);
            try
            {
                aTypeface = ta.GetFontCompat(context, Resource.Styleable.DatePagerView_dpf_fontFamily);
                aCollapsedHeight = ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_collapsedHeight, 0);
                aLeftPaddleDrawable =
                    ta.GetResourceId(Resource.Styleable.DatePagerView_dpf_leftPaddleDrawable, 0);
                aLeftPaddleSelectedDrawable =
                    ta.GetResourceId(Resource.Styleable.DatePagerView_dpf_leftPaddleSelectedDrawable, 0);
                aRightPaddleDrawable =
                    ta.GetResourceId(Resource.Styleable.DatePagerView_dpf_rightPaddleDrawable, 0);
                aRightPaddleSelectedDrawable =
                    ta.GetResourceId(Resource.Styleable.DatePagerView_dpf_rightPaddleSelectedDrawable, 0);
                aCollapsedTextSize =
                    ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_collapsedTextSize, 0);
                aCollapsedTextColor =
                    ta.GetColor(Resource.Styleable.DatePagerView_dpf_collapsedTextColor, 0);
                aPaddleHorizontalMargin =
                    ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_paddleHorizontalMargin, 0);
                aNumberOfDateTiles =
                    ta.GetInt(Resource.Styleable.DatePagerView_dpf_numDateTiles, 5);
                aExpandedHeight =
                    ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_expandedHeight, 0);
                aExpandedHorizontalPadding =
                    ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_expandedHorizontalPadding, 0);
                aTileBottomPadding =
                    ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_tileBottomPadding, 0);
                aMonthMarginTop =
                    ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_monthMarginTop, 0);
                aMonthTextSize = ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_monthTextSize, 0);
                aMonthTextColor = ta.GetColor(Resource.Styleable.DatePagerView_dpf_monthTextColor, 0);
                aActiveTextColor = ta.GetColor(Resource.Styleable.DatePagerView_dpf_activeTextColor, 0);
                aActiveDateTextSize = ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_activeDateTextSize, 0);
                aActiveDayTextSize = ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_activeDayTextSize, 0);
                aInactiveTextColor = ta.GetColor(Resource.Styleable.DatePagerView_dpf_inactiveTextColor, 0);
                aInactiveDateTextSize = ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_inactiveDateTextSize, 0);
                aInactiveDayTextSize = ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_inactiveDayTextSize, 0);
                aIndicatorLineHeight = ta.GetDimensionPixelSize(Resource.Styleable.DatePagerView_dpf_indicatorLineHeight, 0);
                aIndicatorLineColor = ta.GetColor(Resource.Styleable.DatePagerView_dpf_indicatorLineColor, 0);
            }
            finally
            {
                ta.Recycle();
            }
        }

        private void CalculateDimensions()
        {
            // Example: a width of 1080 with a padding of 40 leaves 1000, so 5 tiles get 200 each.
            // Any remainder from the integer division is left unused.
            availableHorizontalSpace = pixelWidth - aExpandedHorizontalPadding * 2;
            tileWidth = availableHorizontalSpace / aNumberOfDateTiles;
        }

        /// <summary>
        /// Turns the distance scrolled since the anchor into a height, then snaps to the nearer
        /// end. Scrolling Down takes off the distance beyond the threshold, and scrolling Up adds
        /// it. Example with heights 100 and 300, threshold 40 and anchor 500: at 600 the height is
        /// 300 - 100 + 40 = 240, above the midpoint of 200, so the view stays expanded; at 650 it
        /// is 190, so the view collapses. AlwaysCollapsed forces the collapsed height.
        /// </summary>
        private void CalculateState()
        {
            var oldHeight = intermediateHeight;
            var height = AlwaysCollapsed ? aCollapsedHeight : oldHeight + (anchorScrollPosition - ScrollPosition + scrollThreshold *
                (lastScrollDirection == ScrollDirection.Down ? 1 : lastScrollDirection == ScrollDirection.Up ? -1 : 0));
            if (scrollPosition == 0)
                intermediateHeight = aExpandedHeight;
            intermediateHeight = Math.Max(aCollapsedHeight, Math.Min(aExpandedHeight, height));

            // An unchanged clamped height needs no work; this also covers further scrolling once
            // the view is fully collapsed or fully expanded.
            if (intermediateHeight == oldHeight)
                return;

            // Snaps to whichever end is closer, using the midpoint between the two heights.
            intermediateHeight = intermediateHeight > aCollapsedHeight + (aExpandedHeight - aCollapsedHeight) / 2f
                ? aExpandedHeight
                : aCollapsedHeight;

            currentState = (AlwaysCollapsed || (intermediateHeight == aCollapsedHeight) ?
                State.Collapsed : State.Expanded);

            LayoutStateUpdate();
        }

        /// <summary>
        /// Clears all children and their references so the next SetupLayout builds them again at
        /// current sizes. UpdateData calls SetupLayout first, so it rebuilds before touching them.
        /// </summary>
        private void ResetLayout()
        {
            expandedRelativeLayout.RemoveAllViews();
            collapsedRelativeLayout.RemoveAllViews();

            monthTextView = null;
            indicatorLineView = null;

            tileViews.Clear();
            tileDates.Clear();

            if (previousArrowRelativeLayout != null)
            {
                previousArrowRelativeLayout.RemoveAllViews();
                previousArrowRelativeLayout = null;
            }

            if (nextArrowRelativeLayout != null)
            {
                nextArrowRelativeLayout.RemoveAllViews();
                nextArrowRelativeLayout = null;
            }

            fullDateTextView = null;

            layoutReady = false;
        }

        /// <summary>
        /// Order matters: LayoutCollapsed creates fullDateTextView before CreateArrowNav refers to
        /// its id.
        /// </summary>
        private void SetupLayout()
        {
            if (layoutReady)
                return;

            LayoutTiles();
            LayoutIndicatorLine();
            LayoutMonth();
            LayoutCollapsed();
            layoutReady = true;
        }

        /// <summary>
        /// When the view already has the target height, visibility is finalized at once. Otherwise
        /// any animation on this view, including a tile slide, is cleared, and a 150 ms
        /// HeightAnimation cross-fades the layouts and finalizes when it ends. UpdateData runs in
        /// both cases so the collapsed arrows follow the new currentState.
        /// </summary>
        private void LayoutStateUpdate()
        {
            SetupLayout();
            if (LayoutParameters.Height == intermediateHeight)
            {
                LayoutStateFinalize();
                UpdateData();
                return;
            }
            ClearAnimation();
            var heightAnimation = new HeightAnimation(this, intermediateHeight)
            {
                Duration = 150
            };
            heightAnimation.AnimationEnd += (sender, args) => LayoutStateFinalize();
            StartAnimation(heightAnimation);
            UpdateData();
        }

        /// <summary>
        /// After a cross-fade leaves the alphas partial, this hides the other layout and restores
        /// full alpha on the shown one.
        /// </summary>
        private void LayoutStateFinalize()
        {
            switch (currentState)
            {
                case State.Expanded:
                    collapsedRelativeLayout.Visibility = ViewStates.Gone;
                    expandedRelativeLayout.Visibility = ViewStates.Visible;
                    expandedRelativeLayout.Alpha = 1;
                    break;
                case State.Collapsed:
                    expandedRelativeLayout.Visibility = ViewStates.Gone;
                    collapsedRelativeLayout.Visibility = ViewStates.Visible;
                    collapsedRelativeLayout.Alpha = 1;
                    break;
            }
        }

        /// <summary>
        /// Needs pixelWidth. Tiles are placed left to right in tileWidth steps from the padding,
        /// and the tile at index count / 2 starts active (index 2 of 5, or index 2 of 4).
        /// </summary>
        private void LayoutTiles()
        {
            if (pixelWidth == 0)
                return;

            foreach (var textView in tileViews)
                expandedRelativeLayout.RemoveView(textView);
            tileViews.Clear();
            tileDates.Clear();

            var horizontalOffset = 0;
            for (var i = 0; i <= aNumberOfDateTiles - 1; i++)
            {
                var activeTile = (i == aNumberOfDateTiles / 2);
                var tile = CreateTileView(activeTile, aExpandedHorizontalPadding + horizontalOffset);
                horizontalOffset += tileWidth;
                tileViews.Add(tile);
                expandedRelativeLayout.AddView(tile);
            }
        }

        private TileTextView CreateTileView(bool active, int leftMargin)
        {
            // Tiles start with a MinValue date and receive real dates from UpdateTiles.
            var currentTile = new TileTextView(context, this, DateTimeOffset.MinValue,
                aActiveTextColor, aInactiveTextColor, aActiveDateTextSize,
                aInactiveDateTextSize, aActiveDayTextSize,
                aInactiveDayTextSize, active);
            // Reduces the line spacing by TilePaddingDp raw pixels to pull the day number and the
            // weekday closer together.
            currentTile.SetLineSpacing(-TilePaddingDp, 1);
            currentTile.SetText("0", TextView.BufferType.Normal);
            currentTile.Gravity = GravityFlags.Center;
            currentTile.SetWidth(tileWidth);
            currentTile.SetHeight(tileHeight);
            if (aTypeface != null)
                currentTile.SetTypeface(aTypeface, TypefaceStyle.Normal);

            var tileLayoutParams = new LayoutParams(tileWidth, tileHeight)
            {
                LeftMargin = leftMargin,
                BottomMargin = aTileBottomPadding
            };
            tileLayoutParams.AddRule(LayoutRules.AlignParentLeft);
            tileLayoutParams.AddRule(LayoutRules.AlignParentBottom);
            currentTile.LayoutParameters = tileLayoutParams;
            currentTile.Click += DateClicked;

            return currentTile;
        }

        /// <summary>
        /// A bar one tile wide, centered at the bottom; it stays fixed while TranslateTiles moves
        /// the tiles under it.
        /// </summary>
        private void LayoutIndicatorLine()
        {
            if (pixelWidth == 0)
                return;

            var indicatorLineLayoutParams = new LayoutParams(tileWidth, aIndicatorLineHeight);
            indicatorLineLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            indicatorLineLayoutParams.AddRule(LayoutRules.AlignParentBottom);
            indicatorLineView = new View(context) { LayoutParameters = indicatorLineLayoutParams };
            indicatorLineView.SetBackgroundColor(aIndicatorLineColor);
            expandedRelativeLayout.AddView(indicatorLineView);
        }

        /// <summary>
        /// Month label at the top center; UpdateMonth sets its text.
        /// </summary>
        private void LayoutMonth()
        {
            var monthLayoutParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
            {
                TopMargin = aMonthMarginTop
            };
            monthLayoutParams.AddRule(LayoutRules.AlignParentTop);
            monthLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            monthTextView = new TextView(context) { LayoutParameters = monthLayoutParams };
            monthTextView.SetTypeface(aTypeface, TypefaceStyle.Normal);
            monthTextView.SetTextColor(aMonthTextColor);
            monthTextView.SetTextSize(ComplexUnitType.Px, aMonthTextSize);
            expandedRelativeLayout.AddView(monthTextView);
        }

        /// <summary>
        /// The full date is centered, and the arrow areas are placed on either side of it by id.
        /// </summary>
        private void LayoutCollapsed()
        {
            var fullDateLayoutParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            fullDateLayoutParams.AddRule(LayoutRules.CenterInParent);
            fullDateTextView = new TextView(context)
            {
                Id = Support.Util.GenerateViewId(),
                LayoutParameters = fullDateLayoutParams
            };
            fullDateTextView.SetTypeface(aTypeface, TypefaceStyle.Normal);
            fullDateTextView.SetTextColor(aCollapsedTextColor);
            fullDateTextView.SetTextSize(ComplexUnitType.Px, aCollapsedTextSize);
            collapsedRelativeLayout.AddView(fullDateTextView);

            previousArrowRelativeLayout = CreateArrowNav(true);
            collapsedRelativeLayout.AddView(previousArrowRelativeLayout);

            nextArrowRelativeLayout = CreateArrowNav(false);
            collapsedRelativeLayout.AddView(nextArrowRelativeLayout);
        }

        /// <summary>
        /// Each arrow area spans from its side of the view to the full date text over the whole
        /// height, giving a large touch target. Its image sits on the side facing the date text.
        /// </summary>
        private RelativeLayout CreateArrowNav(bool isPrevious)
        {
            var navLayoutParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
            navLayoutParams.AddRule(isPrevious ? LayoutRules.LeftOf : LayoutRules.RightOf, fullDateTextView.Id);
            navLayoutParams.AddRule(isPrevious ? LayoutRules.AlignParentLeft : LayoutRules.AlignParentRight);
            var navRelativeLayout = new RelativeLayout(context);
            if (isPrevious)
            {
                navLayoutParams.RightMargin = aPaddleHorizontalMargin;
                navRelativeLayout.Click += PreviousClicked;
            }
            else
            {
                navLayoutParams.LeftMargin = aPaddleHorizontalMargin;
                navRelativeLayout.Click += NextClicked;
            }
            navRelativeLayout.LayoutParameters = navLayoutParams;

            var arrowLayoutParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            arrowLayoutParams.AddRule(LayoutRules.CenterVertical);
            arrowLayoutParams.AddRule(isPrevious ? LayoutRules.AlignParentRight : LayoutRules.AlignParentLeft);
            var arrowImageView = new ImageView(context)
            {
                LayoutParameters = arrowLayoutParams
            };
            arrowImageView.SetImageResource(isPrevious ?
                aLeftPaddleDrawable :
                aRightPaddleDrawable);
            navRelativeLayout.AddView(arrowImageView);

            // Shows the pressed drawable while held. Handled is left false so the Click event
            // still fires.
            navRelativeLayout.Touch += (sender, args) =>
            {
                switch (args.Event.Action)
                {
                    case MotionEventActions.Down:
                        arrowImageView.SetImageResource(isPrevious ?
                            aLeftPaddleSelectedDrawable :
                            aRightPaddleSelectedDrawable);
                        break;
                    case MotionEventActions.Up:
                        arrowImageView.SetImageResource(isPrevious ?
                            aLeftPaddleDrawable :
                            aRightPaddleDrawable);
                        break;
                }
                args.Handled = false;
            };

            return navRelativeLayout;
        }

        private void UpdateData()
        {
            // SetupLayout runs first because UpdateMonth and UpdateCollapsedView use the month and
            // collapsed views without null checks.
            SetupLayout();
            UpdateTiles();
            UpdateMonth();
            UpdateCollapsedView();
        }

        /// <summary>
        /// Binds the output of GetDisplayedDates to the tiles by position. tileDates is rebuilt so
        /// placeholder slots have no click target.
        /// </summary>
        private void UpdateTiles()
        {
            if (dates == null || pixelWidth == 0)
                return;

            tileDates.Clear();

            var displayedDates = GetDisplayedDates();
            var index = 0;
            foreach (var date in displayedDates)
            {
                var tile = tileViews[index];
                if (date.Equals(DateTimeOffset.MinValue))
                {
                    // Invisible rather than Gone, so the slot keeps its space and the selected
                    // date stays in the middle tile.
                    tile.Visibility = ViewStates.Invisible;
                    index++;
                    continue;
                }
                tile.Visibility = ViewStates.Visible;
                if (tileDates.ContainsKey(tile))
                    tileDates[tile] = date;
                else
                    tileDates.Add(tile, date);
                tile.Date = date;
                tile.Active = index == aNumberOfDateTiles / 2;
                // Requests a new measure, since the text and its size may have changed.
                tile.ForceLayout();

                index++;
            }
        }

        private void UpdateMonth()
        {
            monthTextView.SetText(SelectedDate.ToString("MMMM yyyy", DateFormatting),
                                  TextView.BufferType.Normal);
        }

        private void UpdateCollapsedView()
        {
            // The arrows show only while the view is not expanded, and each hides at the first or
            // last date of the list.
            if (dates != null && dates.Count > 0 && currentState != State.Expanded)
            {
                previousArrowRelativeLayout.Visibility = SelectedDate.Equals(dates[0])
                    ? ViewStates.Gone
                    : ViewStates.Visible;
                nextArrowRelativeLayout.Visibility = SelectedDate.Equals(dates[dates.Count - 1])
                    ? ViewStates.Gone
                    : ViewStates.Visible;
            }
            else
            {
                previousArrowRelativeLayout.Visibility = ViewStates.Gone;
                nextArrowRelativeLayout.Visibility = ViewStates.Gone;
            }
            fullDateTextView.SetText(SelectedDate.ToString("MMMM dd, yyyy", DateFormatting),
                                     TextView.BufferType.Normal);
        }

        /// <summary>
        /// Builds exactly aNumberOfDateTiles slots with the selected date at index (count - 1) / 2.
        /// Earlier dates are kept up to that many, the last ones in list order, and padded at the
        /// front with MinValue. The selected and later dates follow, cut to the tile count and
        /// padded at the end. Example with 5 tiles and ten consecutive days, the second selected:
        /// blank, day 1, day 2, day 3, day 4.
        /// </summary>
        private List<DateTimeOffset> GetDisplayedDates()
        {
            var temporaryDates = new List<DateTimeOffset>();
            temporaryDates.AddRange(dates.FindAll(d => DateTimeOffset.Compare(d, selectedDate) < 0));
            temporaryDates.RemoveRange(0, Math.Max(temporaryDates.Count - (aNumberOfDateTiles - 1) / 2, 0));
            var datesCount = ((aNumberOfDateTiles - 1) / 2) - temporaryDates.Count;
            while (datesCount-- > 0)
                temporaryDates.Insert(0, DateTimeOffset.MinValue);
            temporaryDates.Add(selectedDate);
            temporaryDates.AddRange(dates.FindAll(d => DateTimeOffset.Compare(d, selectedDate) > 0));
            // Trims the tail to the tile count; when the list is shorter, zero items are removed.
            temporaryDates.RemoveRange(Math.Min(temporaryDates.Count - 1, aNumberOfDateTiles),
                                       Math.Max(temporaryDates.Count - aNumberOfDateTiles, 0));
            datesCount = aNumberOfDateTiles - temporaryDates.Count;
            while (datesCount-- > 0)
                temporaryDates.Add(DateTimeOffset.MinValue);
            return temporaryDates;
        }

        /// <summary>
        /// Does nothing at the first date, or when the selection is not in the list and FindIndex
        /// returns -1.
        /// </summary>
        private void PreviousClicked()
        {
            if (dates == null)
                return;
            var selectedIndex = dates.FindIndex(d => d.Equals(SelectedDate));
            if (selectedIndex - 1 < 0)
                return;
            SelectedDate = dates[selectedIndex - 1];
        }

        private void PreviousClicked(object sender, EventArgs e) =>
            PreviousClicked();

        /// <summary>
        /// Does nothing at the last date. If the selection is not in the list, FindIndex gives -1
        /// and the first date is selected.
        /// </summary>
        private void NextClicked()
        {
            if (dates == null)
                return;
            var selectedIndex = dates.FindIndex(d => d.Equals(SelectedDate));
            if (selectedIndex + 1 >= dates.Count)
                return;
            SelectedDate = dates[selectedIndex + 1];
        }

        private void NextClicked(object sender, EventArgs e) =>
            NextClicked();

        /// <summary>
        /// Tiles showing placeholders have no entry, so their clicks are ignored.
        /// </summary>
        private void DateClicked(object sender, EventArgs e)
        {
            if (tileDates.ContainsKey((TileTextView) sender))
                SelectedDate = tileDates[(TileTextView) sender];
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so Dates and SelectedDate report
        /// themselves.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Two-line tile showing the day of month above the weekday name, with sizes and color
        /// switched by the active flag. Its setters redraw only when the value changes.
        /// </summary>
        private class TileTextView : TextView
        {
            private readonly DatePagerView pagerView;
            private readonly Color activeColor;
            private readonly Color inactiveColor;
            private readonly int activeDateTextSize;
            private readonly int inactiveDateTextSize;
            private readonly int activeDayTextSize;
            private readonly int inactiveDayTextSize;
            private DateTimeOffset date;
            private bool active;

            public TileTextView(Context context, DatePagerView pagerView, DateTimeOffset date, Color activeColor,
                Color inactiveColor, int activeDateTextSize, int inactiveDateTextSize, int activeDayTextSize,
                int inactiveDayTextSize, bool active) : base(context)
            {
                this.pagerView = pagerView;
                this.date = date;
                this.activeColor = activeColor;
                this.inactiveColor = inactiveColor;
                this.activeDateTextSize = activeDateTextSize;
                this.inactiveDateTextSize = inactiveDateTextSize;
                this.activeDayTextSize = activeDayTextSize;
                this.inactiveDayTextSize = inactiveDayTextSize;
                this.active = active;

                Update();
            }

            public DateTimeOffset Date
            {
                set
                {
                    if (date == value)
                        return;
                    date = value;
                    Update();
                }
            }

            public bool Active
            {
                set
                {
                    if (active == value)
                        return;
                    active = value;
                    Update();
                }
            }


            private void Update()
            {
                // The base size is the weekday size; the spans below then size each line
                // explicitly.
                SetTextSize(ComplexUnitType.Px, active ? activeDayTextSize : inactiveDayTextSize);
                SetTextColor(active ? activeColor : inactiveColor);
                // The % prefix makes "d" the custom day-of-month specifier; a lone "d" would be
                // the standard short date pattern.
                var dayOfMonth = date.ToString("%d", pagerView.DateFormatting);
                var dayOfWeek = date.ToString("dddd", pagerView.DateFormatting);
                SetText(CreateTileSpannable(dayOfMonth, dayOfWeek), BufferType.Spannable);
            }

            private SpannableStringBuilder CreateTileSpannable(string dayOfMonth, string dayOfWeek)
            {
                var dateString = dayOfMonth + "\n" + dayOfWeek;
                var spannable = new SpannableStringBuilder(dateString);
                // The day-of-month span is ExclusiveInclusive, so text inserted at its end would
                // take the same size.
                AbsoluteSizeSpan dateSpan = new AbsoluteSizeSpan(active ? activeDateTextSize : inactiveDateTextSize);
                AbsoluteSizeSpan daySpan = new AbsoluteSizeSpan(active ? activeDayTextSize : inactiveDayTextSize);
                spannable.SetSpan(dateSpan, 0, dayOfMonth.Length,
                    SpanTypes.ExclusiveInclusive);
                // Locates where the weekday starts, after the newline.
                var weekDayStartIndex = dateString.IndexOf(dayOfWeek, StringComparison.Ordinal);
                spannable.SetSpan(daySpan, weekDayStartIndex, weekDayStartIndex + dayOfWeek.Length,
                    SpanTypes.ExclusiveExclusive);
                return spannable;
            }
        }

        /// <summary>
        /// Moves the tiles by rewriting their margins each frame instead of applying a
        /// transformation. The offset is interpolated linearly from start to end using the
        /// animation's interpolated time.
        /// </summary>
        private class SlideAnimation : Animation
        {
            private readonly DatePagerView pagerView;
            private readonly int startOffset;
            private readonly int endOffset;

            public SlideAnimation(DatePagerView pagerView, int startOffset, int endOffset)
            {
                this.pagerView = pagerView;
                this.startOffset = startOffset;
                this.endOffset = endOffset;
            }

            protected override void ApplyTransformation(float interpolatedTime, Transformation t)
            {
                var newOffset = startOffset + ((endOffset - startOffset)*interpolatedTime);
                pagerView.TranslateTiles((int) newOffset);
            }
        }

        /// <summary>
        /// Animates the pager's layout height from its value at construction to endHeight while
        /// cross-fading. When growing, the expanded layout fades in and the collapsed one fades
        /// out; the reverse happens when shrinking.
        /// </summary>
        private class HeightAnimation : Animation
        {
            private readonly DatePagerView pagerView;
            private readonly int startHeight;
            private readonly int endHeight;
            private readonly bool growing;

            public HeightAnimation(DatePagerView pagerView, int endHeight)
            {
                this.pagerView = pagerView;
                this.endHeight = endHeight;
                startHeight = pagerView.LayoutParameters.Height;
                growing = endHeight >= startHeight;
            }

            /// <summary>
            /// Reports that each frame changes the view's bounds, since the layout height is
            /// resized.
            /// </summary>
            public override bool WillChangeBounds()
            {
                return true;
            }

            protected override void ApplyTransformation(float interpolatedTime, Transformation t)
            {
                // Example going from 300 to 100: at interpolated time 0.5 the height is 200.
                var newHeight = (int) Math.Round(startHeight + (endHeight - startHeight)*interpolatedTime);
                var layoutParams = pagerView.LayoutParameters;
                layoutParams.Height = newHeight;
                pagerView.LayoutParameters = layoutParams;

                pagerView.expandedRelativeLayout.Alpha = growing
                    ? interpolatedTime
                    : 1 - interpolatedTime;
                pagerView.collapsedRelativeLayout.Alpha = growing
                    ? 1 - interpolatedTime
                    : interpolatedTime;
            }
        }
    }
}
