/*
 * Shows a full-height dialog of tappable tag chips, filtered by a text field, and returns the
 * tapped tag together with a result ordering. The options constructor packs the tag names and the
 * ordering into the fragment arguments. OnCreateDialog unpacks them, builds one chip per tag and
 * records each chip in viewMap against its Tag. Typing hides chips whose names share no word with
 * the query. Tapping a chip sets DialogResult and dismisses the dialog, while the close button
 * marks it as canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using Apmem;
using IxsaZo.Annotations;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using static IxsaZo.Support.FlurryHelper;
using EditText = Android.Widget.EditText;

namespace IxsaZo.Android.UI
{
    public class TagSelectDialogFragment : BaseDialogFragment, View.IOnClickListener
    {
        /// <summary>
        /// Input for the options constructor; only the tag names and the ordering are carried into
        /// the dialog.
        /// </summary>
        public class Options
        {
            public Options(List<Tag> tags, ResultOrdering order)
            {
                AvailableTags = tags;
                Order         = order;
            }

            public List<Tag>        AvailableTags { get; }
            public ResultOrdering   Order         { get; }
        }

        /// <summary>
        /// Result handed back through DialogResult: the tapped tag plus the ordering the dialog was
        /// opened with, passed through unchanged.
        /// </summary>
        public class TagSelection
        {
            public TagSelection(Tag tag, ResultOrdering order)
            {
                Tag   = tag;
                Order = order;
            }

            public Tag Tag { get; }
            public ResultOrdering Order { get; }
        }

        private const string ItemsListKey = "TagSelectDialogFragment.ItemsList";
        private const string OrderKey     = "TagSelectDialogFragment.Order";
        private readonly Logger logger = LogManager.GetLogger("TagSelectDialogFragment");

        /// <summary>
        /// Tags rebuilt from the stored names, so each carries only Name and no other Tag data from
        /// Options.
        /// </summary>
        private List<Tag>                 items;
        private ResultOrdering            resultOrdering;
        /// <summary>
        /// Maps each chip view to its tag; OnClick and the text filter both rely on it holding
        /// every chip created in OnCreateDialog.
        /// </summary>
        private Dictionary<View, Tag>     viewMap;
        private AlertDialog               dialog;
        private TextInputLayout           textInputLayout;

        /// <summary>
        /// Used when the fragment is created without options; OnCreateDialog then reads whatever
        /// Arguments or saved state holds.
        /// </summary>
        [UsedImplicitly]
        public TagSelectDialogFragment() : base("TagSelectDialogFragment", DialogManager.DialogType.TagSelect)
        {
        }

        public TagSelectDialogFragment(Options options) : base("TagSelectDialogFragment", DialogManager.DialogType.TagSelect)
        {
            // Only the names and the enum as an int are stored, because the bundle holds plain
            // values rather than Tag objects.
            Arguments = Arguments ?? new Bundle();
            Arguments.PutStringArrayList(ItemsListKey, options.AvailableTags.Select(t => t.Name).ToList());
            Arguments.PutInt(OrderKey, (int) options.Order);
        }
        
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Arguments take precedence over saved state, both for the list and for the ordering
            // below.
            var itemsList = Arguments.GetStringArrayList(ItemsListKey) ??
                            savedInstanceState?.GetStringArrayList(ItemsListKey);
            
            if (itemsList != null)
            {
                items = itemsList.Select(rT => new Tag {Name = rT}).ToList();
            }

            // Ordering falls back from Arguments to saved state, then to PopularityDescending when
            // neither has the key.
            if (Arguments.ContainsKey(OrderKey))
            {
                resultOrdering = (ResultOrdering)Arguments.GetInt(OrderKey);
            }
            else if (savedInstanceState != null && savedInstanceState.ContainsKey(OrderKey))
            {
                resultOrdering = (ResultOrdering)savedInstanceState.GetInt(OrderKey);
            }
            else
            {
                resultOrdering = ResultOrdering.PopularityDescending;
            }

            View view = LayoutInflater.From(MainActivity).Inflate(Resource.Layout.dialog_tag_select, null);

            EditText tagTextField = view.FindViewById<EditText>(Resource.Id.EditText_Tag);
            textInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.TextInputLayout_Tag);
            
            tagTextField.TextChanged += OnTagTextFieldTextChanged;

            // The close button cancels rather than dismisses, so CancelEvent fires and
            // DialogCanceled is set.
            view.FindViewById<ImageButton>(Resource.Id.ImageButton_CloseDialog).Click               += (s, a) => dialog.Cancel();
            
            ViewGroup tagContainer = view.FindViewById<ViewGroup>(Resource.Id.LinearLayout_TagFlowContainer);

            viewMap = new Dictionary<View, Tag>();

            items.ForEach(tag =>
            {
                TextView tagView = CreateTagView(tag.Name);

                // The fragment itself is the click listener for every chip; OnClick tells the
                // chips apart through viewMap.
                tagView.SetOnClickListener(this);
                
                viewMap.Add(tagView, tag);
                
                tagContainer.AddView(tagView);
            });
            
            dialog = new AlertDialog.Builder(MainActivity, Resource.Style.RoundDialog).SetView(view).Create();
   
            // Window attributes are copied, given full height and assigned back to the window,
            // because changing the copy alone does not affect the window.
            WindowManagerLayoutParams p = new WindowManagerLayoutParams();
            p.CopyFrom(dialog.Window.Attributes);
            p.Height = WindowManagerLayoutParams.MatchParent;
 
            dialog.CancelEvent += (s, a) => DialogCanceled = true;
            
            dialog.Window.Attributes = p;

            OpenScreenEvent.LogEvent(PlaylistsScreens.FilterTags);
            
            return dialog;
        }

        /// <summary>
        /// Looks the tapped view up in viewMap; a view that is not in the map is logged and
        /// ignored, which leaves DialogResult unset and the dialog open.
        /// </summary>
        public void OnClick(View v)
        {
            if (!viewMap.ContainsKey(v))
            {
                logger.Warn("Clicked a view that isn't handled by this class, shouldn't be subscribed.");
                
                return;
            }

            DialogResult = new TagSelection(viewMap[v], resultOrdering);
            
            dialog.Dismiss();
        }
        
        private void OnTagTextFieldFocusChange(object sender, View.FocusChangeEventArgs args)
        {
            TextView tagTextField = (TextView) sender;

            textInputLayout.Hint = MainActivity.Resources.GetString(args.HasFocus ? Resource.String.add_progress_search_hint : Resource.String.add_progress_hint);

            if (!args.HasFocus)
            {
               tagTextField.Hint = MainActivity.Resources.GetString(Resource.String.add_progress_hint);
            }
        }

        /// <summary>
        /// Filters chips with a case-insensitive substring match on any one word. For example, "
        /// Rock   POP " becomes "rock pop" and then the words rock and pop, so tags named Pop Rock
        /// or Rocksteady stay visible while Jazz is hidden. An empty or whitespace-only query shows
        /// every chip.
        /// </summary>
        private void OnTagTextFieldTextChanged(object sender, global::Android.Text.TextChangedEventArgs args)
        {
            string searchTerm = args.Text.ToString().ToLower().Trim();
            
            // Collapsing runs of whitespace keeps Split from producing empty words, and an empty
            // word would match every label.
            searchTerm = Regex.Replace(searchTerm, @"\s{2,}", " ");
            
            string[] searchTermWords = searchTerm.Split(' ');

            if (string.IsNullOrEmpty(searchTerm))
            {
                viewMap.ToList().ForEach(pair => pair.Key.Visibility = ViewStates.Visible);
                
                return;
            }

            List<Tag> tagsToDisplay = items.FindAll(tag =>
            {
                string label = tag.Name.ToLower();
                return searchTermWords.Any(w => label.Contains(w));
            });

            viewMap.ToList().ForEach(pair =>
            {
                View viewObj = pair.Key;
                Tag tagObj = pair.Value;
                // Visibility is decided by name, so chips whose tags share a name are shown or
                // hidden together.
                viewObj.Visibility = tagsToDisplay.Any(p => p.Name.Equals(tagObj.Name)) ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        /// <summary>
        /// Builds one chip with right and bottom margins, which space it from its neighbours inside
        /// the FlowLayout container.
        /// </summary>
        private TextView CreateTagView(string label)
        {
            int horizMargin = MainActivity.Resources.GetDimensionPixelSize(Resource.Dimension.playlist_tag_horiz_padding);
            int vertMargin = MainActivity.Resources.GetDimensionPixelSize(Resource.Dimension.playlist_tag_vert_padding);
                
            FlowLayout.LayoutParams layoutParams = new FlowLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) {RightMargin = horizMargin, BottomMargin = vertMargin};

            var tagView = new TextView(MainActivity)
            {
                Text             = label,
                Gravity          = GravityFlags.CenterVertical | GravityFlags.Left,
                LayoutParameters = layoutParams
            };

            var tagFontSize  = MainActivity.Resources.GetDimension(Resource.Dimension.medium_text_size_sm);
            var tagTextColor = Support.Util.GetColor(Resource.Color.primaryText_dark, MainActivity);

            tagView.SetTypeface(ResourcesCompat.GetFont(MainActivity, Resource.Font.chemnitz_std), TypefaceStyle.Normal); 
            // GetDimension already returns the size in pixels, so it is applied as Px to avoid
            // scaling it a second time.
            tagView.SetTextSize(ComplexUnitType.Px, tagFontSize);
            tagView.SetTextColor(tagTextColor);

            tagView.SetBackgroundResource(Resource.Drawable.tag_background_dark);

            return tagView;
        }       
    }
}
