/*
 * Shows a popup bubble (optional image, title, text, arrow and dismiss button) in a transparent,
 * non-dimming dialog, optionally pointing at an anchor view inside a container area. The
 * constructor inflates the layout, looks up its optional child views and sets up the dialog
 * window. Property setters store a value and route through OnPropertyChanged, which pushes it into
 * the views or the window attributes. Show applies the style and keeps the window invisible; if an
 * anchor or container was set before showing, it posts AdjustPositioning, which sizes and places
 * the window over two layout passes before revealing it. Builder configures one instance and
 * returns it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.Api;
using IxsaZo.Android.ProgressiveImage;
using System.Runtime.CompilerServices;
using IxsaZo.Android.Views;
using Com.Facebook.Imagepipeline.Common;

namespace IxsaZo.Android.UI
{
	public class BubbleMessage
	{
		const double DefaultHorizontalMarginRatio = 0.05;
		const int VerticalOffsetDp = 10;

		readonly Context context;

		Bitmap image;
		string imageUrlTemplate;
		string title;
		string content;
		int arrowXOffset;
		ArrowPositions arrowPosition;
		int xOffset;
		int yOffset;

		View layout;
		View body;
		FrescoProgressiveView imageView;
		TextView titleLabel;
		TextView contentLabel;
		ImageView topArrowImageView;
		ImageView bottomArrowImageView;
		ImageButton dismissButton;
		LayoutInflater inflater;
		BubbleDialog dialog;
		Window dialogWindow;

		GravityFlags gravityFlags;

		int imageSize;
		int arrowSize;

		View containerView;
		BubbleStyle style;
		View anchorView;
		bool dismissOnTap;

		bool adjustPositioningWhenShown;
		bool opened;
		Action tapAction;

		/// <summary>
		/// Inflates the layout with no parent and looks up each child by id; any of them can be
		/// absent from a custom layout, so most later uses check for null first.
		/// </summary>
		BubbleMessage(Context context, int layoutResourceId = Resource.Layout.bubble_message_default_layout)
		{
			this.context = context;

			inflater = LayoutInflater.FromContext(context);
		    layout = inflater.Inflate(layoutResourceId, null);

			body = layout.FindViewById(Resource.Id.Body);
			imageView = layout.FindViewById<FrescoProgressiveView>(Resource.Id.Icon);
			titleLabel = layout.FindViewById<TextView>(Resource.Id.Title);
			contentLabel = layout.FindViewById<TextView>(Resource.Id.Text);
			topArrowImageView = layout.FindViewById<ImageView>(Resource.Id.ArrowTop);
			bottomArrowImageView = layout.FindViewById<ImageView>(Resource.Id.ArrowBottom);
			dismissButton = layout.FindViewById<ImageButton>(Resource.Id.DismissButton);

			if (dismissButton != null)
			{
				dismissButton.Click += DismissButtonOnClick;
			}

			dialog = new BubbleDialog(context, Resource.Style.BubbleDialogStyle);
			dialog.SetContentView(layout);
			dialog.SetCancelable(true);
			// With no dismiss button, a tap outside cancels the bubble; with one, outside cancel
			// is off and NotTouchModal (added below) lets touches outside reach the windows behind
			// instead.
			dialog.SetCanceledOnTouchOutside(dismissButton == null);
			// Back press or outside-tap cancellation raises Dismissed here, while Dismiss() raises
			// it itself.
			dialog.CancelEvent += (sender, args) => Dismissed?.Invoke(this, null);
			// BubbleDialog forces Body and all of its ancestors to wrap their height each time the
			// dialog starts.
			dialog.SetWrapContentView(layout.FindViewById(Resource.Id.Body));

			dialogWindow = dialog.Window;
			// The transparent window background leaves the body's own drawable as the only visible
			// background; DimBehind is cleared so the screen behind is not darkened.
			dialogWindow.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
			dialogWindow.ClearFlags(WindowManagerFlags.DimBehind);
			dialogWindow.ClearFlags(WindowManagerFlags.NotFocusable);

			if (dismissButton != null) dialogWindow.AddFlags(WindowManagerFlags.NotTouchModal);

			imageSize = context.Resources.GetDimensionPixelSize(Resource.Dimension.bubble_message_default_image_size);
			arrowSize = context.Resources.GetDimensionPixelSize(Resource.Dimension.bubble_message_default_arrow_size);

			//Set initial values
			OnPropertyChanged("Image");
			OnPropertyChanged("Title");
			OnPropertyChanged("Content");
			// Pushes the starting field values into the views: title and content are empty, and
			// ArrowPosition None hides both arrows.
			OnPropertyChanged("ArrowPosition");
			OnPropertyChanged("ArrowXOffset");
		}

		// EVENTS

		public event EventHandler Dismissed;


		// PROPERTIES
		public Bitmap Image
		{
			get { return image; }
			set
			{
				// Each setter returns early on an unchanged value, so OnPropertyChanged, which
				// gets the property name through CallerMemberName, runs only on real changes.
				if (Equals(image, value)) return;
				image = value;
				OnPropertyChanged();
			}
		}

		public string ImageUrlTemplate
		{
			get { return imageUrlTemplate; }
			set
			{
				if (imageUrlTemplate == value) return;
				imageUrlTemplate = value;
				OnPropertyChanged();
			}
		}

		public string Title
		{
			get { return title; }
			set
			{
				if (Equals(title, value)) return;
				title = value;
				// Hides the title label when the title is null or whitespace; Show applies the
				// same rule again.
				if (titleLabel != null) titleLabel.Visibility = string.IsNullOrWhiteSpace(title)  ? ViewStates.Gone : ViewStates.Visible;
				OnPropertyChanged();
			}
		}

		public string Content
		{
			get { return content; }
			set
			{
				if (Equals(content, value)) return;
				content = value;
				OnPropertyChanged();
			}
		}

		public GravityFlags ContentGravityFlags
		{
			// Not backed by a field: reads and writes the content label directly, and reads
			// NoGravity when the layout has no content label.
			get { return contentLabel?.Gravity ?? GravityFlags.NoGravity; }
			set { if (contentLabel != null) contentLabel.Gravity = value; }
		}

		public bool ShowDismissButton
		{
			// False when the layout has no dismiss button.
			get { return dismissButton?.Visibility == ViewStates.Visible; }
			set
			{
				if (dismissButton == null) return;

				dismissButton.Visibility = value ? ViewStates.Visible : ViewStates.Gone;

				// A visible button turns off back-press and outside-tap cancellation and makes the
				// window non-touch-modal; hiding it restores cancellation and modal touch
				// handling.
				dialog.SetCancelable(!value);
				dialog.SetCanceledOnTouchOutside(!value);

				if (value)
				{
					dialogWindow.AddFlags(WindowManagerFlags.NotTouchModal);
				}
				else
				{
					dialogWindow.ClearFlags(WindowManagerFlags.NotTouchModal);
				}
			}
		}

		public ArrowPositions ArrowPosition
		{
			get { return arrowPosition; }
			set
			{
				if (arrowPosition == value) return;
				arrowPosition = value;
				OnPropertyChanged();
			}
		}

		public int ArrowXOffset
		{
			get { return arrowXOffset; }
			set
			{
				if (arrowXOffset == value) return;
				arrowXOffset = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Written into the window's layout attributes; AdjustPositioning ORs in Left and Top so
		/// that its X and Y are measured from the top-left corner.
		/// </summary>
		public GravityFlags GravityFlags
		{
			get { return gravityFlags; }
			set
			{
				if (gravityFlags == value) return;
				gravityFlags = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// XOffset and YOffset are written to the window's X and Y; AdjustPositioning later
		/// overwrites those attributes directly without changing these fields.
		/// </summary>
		public int XOffset
		{
			get { return xOffset; }
			set
			{
				if (xOffset == value) return;
				xOffset = value;
				OnPropertyChanged();
			}
		}

		public int YOffset
		{
			get { return yOffset; }
			set
			{
				if (yOffset == value) return;
				yOffset = value;
				OnPropertyChanged();
			}
		}

		public View AnchorView
		{
			private get { return anchorView; }
			set
			{
				if (Equals(anchorView, value)) return;
				// A non-null anchor triggers AdjustPositioning, which only sets a flag if the
				// bubble is not shown yet.
				anchorView = value;
				OnPropertyChanged();
			}
		}

		public View ContainerView
		{
			get { return containerView; }
			set
			{
				if (Equals(containerView, value)) return;
				containerView = value;
				OnPropertyChanged();
			}
		}

		public BubbleStyle Style
		{
			get { return style; }
			set
			{
				if (Equals(style, value)) return;
				style = value;
				OnPropertyChanged();
			}
		}

		public bool DismissOnTap
		{
			get { return dismissOnTap; }
			set
			{
				if (dismissOnTap == value) return;
				dismissOnTap = value;
				OnPropertyChanged();
			}
		}

        public Action TapAction
        {
            get { return tapAction; }
            set
            {
                // The body click handler runs this once and then clears it.
                if (tapAction == value) return;
                tapAction = value;
                OnPropertyChanged();
            }
        }

	    public void Show()
	    {
	        // opened must be true before any AdjustPositioning run, or that run would only set the
	        // flag again.
	        dialog.Show();

	        opened = true;

	        // The window stays invisible until positioning finishes, so the bubble does not flash
	        // at its default place.
	        dialogWindow.DecorView.Visibility = ViewStates.Invisible;

	        // Round corner
	        if (style?.CornerRadiusRes != null)
	        {
	            var cornerRadius = body.Resources.GetDimensionPixelSize(style.CornerRadiusRes.Value);
	            // Eight values are an x and y radius for each of the four corners; the body keeps
	            // this shape filled with the bubble background color.
	            var radiusBackgroundDrawable = new ShapeDrawable(new global::Android.Graphics.Drawables.Shapes.RoundRectShape(
	                new float[] { cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius }, null,
	                null));
	            radiusBackgroundDrawable.Paint.Color = new Color(ContextCompat.GetColor(body.Context, Resource.Color.bubble_message_background_color));
	            body.SetBackgroundDrawable(radiusBackgroundDrawable);
	        }

	        // Line space
	        if (style?.ContentLineSpacingExtraRes != null)
	        {
	            var contentLineSpacingMin = contentLabel.Resources.GetDimensionPixelSize(Resource.Dimension.bubble_message_content_line_spacing_min);
	            var contentLineSpacingExtra = contentLabel.Resources.GetDimensionPixelSize(style.ContentLineSpacingExtraRes.Value);
	            // With a multiplier of 0, the font-height term drops out, so the line height is
	            // the summed pixel value, e.g. 20 + 4 = 24 px.
	            contentLabel.SetLineSpacing(contentLineSpacingMin + contentLineSpacingExtra, 0f);
	        }

	        // Height
	        if (style?.Height != null)
	        {
	            // A pixel Height takes precedence over HeightRes.
	            var height = style.Height.Value;
	            body.LayoutParameters.Height = height;
	        }
	        else if (style?.HeightRes != null)
	        {
	            var height = body.Resources.GetDimensionPixelSize(style.HeightRes.Value);
	            body.LayoutParameters.Height = height;
	        }

	        // Focus title and content label to show it correctly marquee
	        if (titleLabel != null)
	        {
	            titleLabel.Visibility = string.IsNullOrWhiteSpace(title) ? ViewStates.Gone : ViewStates.Visible;
	            // Marquee text scrolls only while its TextView is selected.
	            titleLabel.Selected = true;
	        }
	        if (contentLabel != null)
	        {
	            contentLabel.Selected = true;
	        }

	        // On a tap, the bubble dismisses first if DismissOnTap is set, then TapAction runs and
	        // is cleared, so it fires at most once.
	        body.Click +=
	            (sender, args) =>
	            {
	                if (dismissOnTap) Dismiss();
	                tapAction?.Invoke();
	                tapAction = null;
	            };

	        // When an anchor or container was set before Show, positioning waits until the body
	        // has been laid out; otherwise the window is revealed at its gravity and offsets.
	        if (adjustPositioningWhenShown)
	        {
	            body.Post(() => AdjustPositioning());
	        }
	        else
	        {
	            dialogWindow.DecorView.Visibility = ViewStates.Visible;
	        }
	    }

		public void Hide()
		{
			// Unlike Dismiss, this keeps the dialog for a later Show and does not raise Dismissed.
			dialog.Hide();
		}

		public void Dismiss()
		{
			dialog.Dismiss();

			Dismissed?.Invoke(this, null);
		}

		private void AdjustPositioning()
		{
			// Before Show, this only records that positioning is needed; Show posts it later.
			if (!opened)
			{
				adjustPositioningWhenShown = true;
				return;
			}
			adjustPositioningWhenShown = false;

			var metrics = context.Resources.DisplayMetrics;

			var halfArrowSize = arrowSize/2;

			var activityRect = new Rect();
			((context as Activity)?.Window)?.DecorView.GetWindowVisibleDisplayFrame(activityRect);
			var containerRect = new Rect(activityRect.Left, activityRect.Top, activityRect.Right, activityRect.Bottom);
			if (containerView != null)
			{
				var location = new int[2];
				containerView.GetLocationOnScreen(location);
				// The container's screen position is made relative to the activity frame's
				// top-left, the same origin used for anchorRect below.
				containerRect.Left = location[0] - activityRect.Left;
				containerRect.Top = location[1] - activityRect.Top;
				containerRect.Right = containerRect.Left + containerView.Width;
				containerRect.Bottom = containerRect.Top + containerView.Height;
			}

			// Assigning through the property updates the window gravity, so the wlp.X and wlp.Y
			// set below are offsets from the top-left.
			GravityFlags |= GravityFlags.Left | GravityFlags.Top;

			//Set X Margin and ArrowPosition are different for each case
			Rect anchorRect = null;
			if (anchorView != null)
			{
				var location = new int[2];
				anchorView.GetLocationOnScreen(location);
				anchorRect = new Rect(location[0] - activityRect.Left, location[1] - activityRect.Top, location[0] + anchorView.Width - activityRect.Left, location[1] + anchorView.Height - activityRect.Top);
			}

			// The default side margin is 5% of the frame width, e.g. 54 px on a 1080 px frame.
			var xMargin = DefaultHorizontalMarginRatio * activityRect.Width();
			if (anchorView != null)
			{
				var anchorCenterX = anchorRect.CenterX();
				var left = containerRect.Left + xMargin;
				var right = containerRect.Right - xMargin;
				var arrowLeftPos = anchorCenterX - arrowSize / 2;
				// Narrows the margin when the arrow would fall outside the bubble. Example:
				// arrowSize 40, container from 0, margin 54, anchor centre 60: arrowLeftPos is 40,
				// 54 > 20, so xMargin becomes 20 and the arrow sits 20 px inside the left edge.
				if (left > arrowLeftPos - halfArrowSize)
				{
					xMargin = (arrowLeftPos - halfArrowSize) - containerRect.Left;
				}
				else if (right < arrowLeftPos + halfArrowSize + arrowSize)
				{
					xMargin = containerRect.Right - arrowSize / 2 - halfArrowSize - anchorCenterX;
				}
			}

			var determinedArrowPos = ArrowPositions.None;
			if (anchorView != null)
			{
				// The arrow side is fixed here only when the anchor lies wholly above or wholly
				// below the container's vertical centre; an anchor across the centre is decided
				// after the height is measured.
				if (anchorRect.Bottom < containerRect.CenterY())
				{
					determinedArrowPos = ArrowPositions.Top;
				}
				else if (anchorRect.Top > containerRect.CenterY())
				{
					determinedArrowPos = ArrowPositions.Bottom;
				}
			}

			if (style?.MaxWidthOnLeftRes != null)
			{
				// The MaxWidthOn dimensions move the container edges inward after xMargin is
				// computed, so they reduce the window width and shift X.
				containerRect.Left = containerRect.Left + layout.Resources.GetDimensionPixelSize(style.MaxWidthOnLeftRes.Value);
			}
			if (style?.MaxWidthOnRightRes != null)
			{
				containerRect.Right = containerRect.Right - layout.Resources.GetDimensionPixelSize(style.MaxWidthOnRightRes.Value);
			}

			// Posted so that layout.Height holds the measured height.
			layout.Post(() =>
			{
				var dialogHeight = layout.Height;
				// Converts 10 dp to pixels, e.g. 26 px at density 2.625.
				var verticalMargin = (int)(metrics.Density * VerticalOffsetDp);
				var totalHeightMargin = dialogHeight + verticalMargin;

				//Setting X margin and Width
				var wlp = dialogWindow.Attributes;
				// Example: container width 1080 and xMargin 54 give width 972 and X 54.
				wlp.Width = containerRect.Width() - (int)(xMargin * 2);
				wlp.X = containerRect.Left + (int)xMargin;

				if (anchorView != null && determinedArrowPos == ArrowPositions.None)
				{
					// When no arrow is showing yet, one is about to be shown, so its size is added
					// to the expected height.
					if (ArrowPosition == ArrowPositions.None)
					{
						dialogHeight = dialogHeight + arrowSize;
					}

					// Places the bubble above the anchor (arrow at bottom) if there is room for
					// height plus margin, else below if there is room there, else on the larger
					// side.
					if (anchorRect.Top - containerRect.Top >= totalHeightMargin)
					{
						determinedArrowPos = ArrowPositions.Bottom;
					}
					else if (containerRect.Bottom - anchorRect.Bottom >= totalHeightMargin)
					{
						determinedArrowPos = ArrowPositions.Top;
					}
					else
					{
						determinedArrowPos = (anchorRect.Top - containerRect.Top) > (containerRect.Bottom - anchorRect.Bottom)
							? ArrowPositions.Bottom
							: ArrowPositions.Top;
					}
				}

				if (anchorView != null)
				{
					// Above: the bubble's bottom ends verticalMargin above the anchor; below: its
					// top starts verticalMargin under the anchor.
					wlp.Y = determinedArrowPos == ArrowPositions.Bottom
						? anchorRect.Top - verticalMargin - dialogHeight
						: anchorRect.Bottom + verticalMargin;

					// Makes the arrow offset relative to the bubble's left edge, e.g. anchor
					// centre 500, arrow 40, X 54 gives 426; the setter moves the arrow margins.
					ArrowXOffset = anchorRect.CenterX() - arrowSize / 2 - wlp.X;
				}
				else
				{
					// Without an anchor, the bubble is centred vertically in the container.
					wlp.Y = containerRect.CenterY() - dialogHeight / 2;
				}

				// Keeps the preset arrow position when none was determined.
				ArrowPosition = determinedArrowPos == ArrowPositions.None ? ArrowPosition : determinedArrowPos;

				dialogWindow.Attributes = wlp;

				// A second pass after the arrow and width changes re-layout: if the real height
				// differs from the estimate, Y is recomputed with it before the window is
				// revealed.
				layout.Post(() =>
				{
					if (layout.Height != dialogHeight)
					{
						if (anchorView != null)
						{
							wlp.Y = determinedArrowPos == ArrowPositions.Bottom
													   ? anchorRect.Top - verticalMargin - layout.Height
													   : anchorRect.Bottom + verticalMargin;
						}
						else
						{
							wlp.Y = containerRect.CenterY() - layout.Height / 2;
						}

						dialogWindow.Attributes = wlp;
					}

					dialogWindow.DecorView.Visibility = ViewStates.Visible;
				});
			});
		}

		/// <summary>
		/// Dispatches on the property name; Style, DismissOnTap, TapAction and Image-less layouts
		/// fall through without any view change.
		/// </summary>
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			switch (propertyName)
			{
				case nameof(Image):
					if(imageView == null) return;
					imageView.SetImageBitmap(image);
					imageView.Visibility = image == null ? ViewStates.Gone : ViewStates.Visible;
					break;
				case nameof(ImageUrlTemplate):
					if (imageView == null) return;
					imageView.Visibility = imageUrlTemplate == null ? ViewStates.Gone : ViewStates.Visible;
					if (imageUrlTemplate == null) return;
					// Builds a URL scaled to the configured image size and queues a
					// medium-priority progressive load into the image view.
					var uri = IxsaZoAPI.GetProportionallyScaledImageUri(imageUrlTemplate, imageSize);
					ProgressiveImageDownloader.Instance.QueueImageLoading(uri.AbsoluteUri, Priority.Medium, imageView);
					break;
				case nameof(Title):
					titleLabel?.SetText(title, TextView.BufferType.Normal);
					break;
				case nameof(Content):
					contentLabel?.SetText(content, TextView.BufferType.Normal);
					break;
				case nameof(ArrowPosition):
					if (bottomArrowImageView != null) bottomArrowImageView.Visibility = arrowPosition == ArrowPositions.Bottom ? ViewStates.Visible : ViewStates.Gone;
					if (topArrowImageView != null) topArrowImageView.Visibility = arrowPosition == ArrowPositions.Top ? ViewStates.Visible : ViewStates.Gone;
					break;
				case nameof(ArrowXOffset):
					if (bottomArrowImageView != null)
					{
						// Each arrow's left margin is set to the offset, and its params are
						// reassigned so the view lays out again.
						var bottomArrowLayoutParams = bottomArrowImageView.LayoutParameters as ViewGroup.MarginLayoutParams;
						bottomArrowLayoutParams.SetMargins(arrowXOffset, 0, 0, 0);
						bottomArrowImageView.LayoutParameters = bottomArrowLayoutParams;
					}
					if (topArrowImageView != null)
					{
						var topArrowLayoutParams = topArrowImageView.LayoutParameters as ViewGroup.MarginLayoutParams;
						topArrowLayoutParams.SetMargins(arrowXOffset, 0, 0, 0);
						topArrowImageView.LayoutParameters = topArrowLayoutParams;
					}

					break;
				case nameof(GravityFlags):
					// The window attributes are changed and then assigned back, because the window
					// applies them only on assignment.
					var gravityLayoutParams = dialogWindow.Attributes;
					gravityLayoutParams.Gravity = gravityFlags;
					dialogWindow.Attributes = gravityLayoutParams;
					break;
				case nameof(XOffset):
				case nameof(YOffset):

					var xyLayoutParams = dialogWindow.Attributes;
					xyLayoutParams.X = xOffset;
					xyLayoutParams.Y = yOffset;

					dialogWindow.Attributes = xyLayoutParams;
					break;
				case nameof(AnchorView):
					// Setting a null anchor leaves the current position unchanged.
					if (AnchorView == null) return;

					AdjustPositioning();
					break;
				case nameof(ContainerView):
					if (ContainerView != null) AdjustPositioning();
					break;
			}
		}

		private void DismissButtonOnClick(object sender, EventArgs e)
		{
			Dismiss();
		}

		/// <summary>
		/// A Dialog that, each time it starts, walks from the wrap view up through its parents,
		/// setting each height to WrapContent so that the window frame does not stretch past the
		/// content.
		/// </summary>
		private class BubbleDialog : Dialog
		{
			private View wrapContentView;

			public BubbleDialog(Context context, int themeResId) : base(context, themeResId)
			{
			}

			public void SetWrapContentView(View view)
			{
				wrapContentView = view;
			}

			protected override void OnStart()
			{
				base.OnStart();

				if (wrapContentView != null)
				    ForceWrapContent(wrapContentView);
			}

			void ForceWrapContent(View view)
			{
				// The recursion stops at the first view whose parent is not a View (the root),
				// where it only requests a layout.
				var parent = view.Parent as View;

				if (parent == null)
				{
					view.RequestLayout();
					return;
				}

				// A parent with no layout params gets new ones with MatchParent width before the
				// height is set.
				var layoutp = parent.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				layoutp.Height = ViewGroup.LayoutParams.WrapContent;
				parent.LayoutParameters = layoutp;
				parent.RequestLayout();

				ForceWrapContent(parent);
			}
		}

		/// <summary>
		/// Every setting is nullable, and null leaves the layout's default; the Res members are
		/// resource ids, while Height is in pixels.
		/// </summary>
		public class BubbleStyle
		{
			public int? ContentLineSpacingExtraRes { get; set; }
			public int? CornerRadiusRes { get; set; }

			public int? MaxWidthOnLeftRes { get; set; }
			public int? MaxWidthOnRightRes { get; set; }
			public int? HeightRes { get; set; }
			public int? Height { get; set; }
		}

		/// <summary>
		/// Wraps a single BubbleMessage; each setter applies immediately, and Create and Show both
		/// return that same instance.
		/// </summary>
		public class Builder
		{
			readonly BubbleMessage instance;

			public Builder(Context context, int layoutResourceId = Resource.Layout.bubble_message_default_layout)
			{
				instance = new BubbleMessage(context, layoutResourceId);
			}

			public Builder SetTitle(string title)
			{
				instance.Title = title;
				return this;
			}

			public Builder SetContent(string content)
			{
				instance.Content = content;
				return this;
			}

			public Builder SetShowDismissButton(bool show)
			{
				instance.ShowDismissButton = show;
				return this;
			}

			public Builder SetContentGravityFlags(GravityFlags gravity)
			{
				instance.ContentGravityFlags = gravity;
				return this;
			}

			public Builder SetImage(Bitmap imageBitmap)
			{
				instance.Image = imageBitmap;
				return this;
			}

			public Builder SetImageUrlTemplate(string imageUrlTemplate)
			{
				instance.ImageUrlTemplate = imageUrlTemplate;
				return this;
			}

			//If this be used, arrow will be positioned Up or Down depending on the anchor view location, after Show() method
			public Builder SetArrowPosition(ArrowPositions arrowPosition)
			{
				instance.ArrowPosition = arrowPosition;
				return this;
			}

            public Builder SetArrowXOffset(int xOffset)
            {
                instance.ArrowXOffset = xOffset;
                return this;
            }

			public Builder SetGravityFlags(GravityFlags gravityFlags)
			{
				instance.GravityFlags = gravityFlags;
				return this;
			}

			public Builder SetOffset(int x, int y)
			{
				// Each of the two assignments rewrites both the window's X and Y from the current
				// fields.
				instance.XOffset = x;
				instance.YOffset = y;
				return this;
			}

			public Builder SetAnchorView(View view)
			{
				instance.AnchorView = view;
				return this;
			}

			public Builder SetContainingView(View view)
			{
				instance.ContainerView = view;
				return this;
			}

			public Builder SetBubbleStyle(BubbleStyle style)
			{
				instance.Style = style;
				return this;
			}

			public Builder SetDismissOnTap(bool on)
			{
				instance.DismissOnTap = on;
				return this;
			}

            public Builder SetTapAction(System.Action tapAction)
            {
                instance.TapAction = tapAction;
                return this;
            }

			public BubbleMessage Create()
			{
				return instance;
			}

			public BubbleMessage Show()
			{
				// Shows the bubble and returns the instance so that the caller can dismiss it
				// later.
				instance.Show();
				return instance;
			}
		}

		public enum ArrowPositions
		{
			/// <summary>
			/// None hides both arrow views; Top and Bottom show only the matching one.
			/// </summary>
			None = 0,
			Top,
			Bottom,
		}
	}
}
