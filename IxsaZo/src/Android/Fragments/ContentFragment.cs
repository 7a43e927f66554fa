/*
 * Provides the base fragment for content screens. It inflates a fixed layout resource, optionally
 * through a custom theme, and keeps the resulting root view for FindViewById lookups. Setting
 * Title also pushes the text to the host MainActivity toolbar. Subclasses override the back-press
 * and navigation hooks, which do nothing by default.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using IxsaZo.Android.Activities;


namespace IxsaZo.Android.Fragments
{
    public class ContentFragment : Fragment
    {
        private readonly int layoutResourceId;

        private string title;

        public ContentFragment(int layoutResourceId, string key)
        {
            this.layoutResourceId = layoutResourceId;

            Key = key;
        }

        /// <summary>
        /// Runtime constructor for an existing Java peer; layoutResourceId keeps its default of 0
        /// and Key stays null on this path.
        /// </summary>
        public ContentFragment(IntPtr a, JniHandleOwnership b) : base(a, b)
        {
        }

        public string Key { get; protected set; }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;

                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                if (MainActivity?.Toolbar != null)
                {
                    // The value is always stored, but the toolbar is updated only when the
                    // fragment is attached and the toolbar exists; otherwise the new title is not
                    // shown on it.
                    MainActivity.ToolbarTitle = title;
                }
            }
        }

        /// <summary>
        /// When a subclass returns a style id, OnCreateView inflates through a ContextThemeWrapper
        /// so that style applies to this fragment's views only.
        /// </summary>
        protected virtual int? CustomThemeResId => null;

        protected View RootView { get; set; }

        protected MainActivity MainActivity => (MainActivity)Activity;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var localInflater = inflater;

            if (CustomThemeResId.HasValue)
            {
                var contextThemeWrapper = new ContextThemeWrapper(Activity, CustomThemeResId.Value);
                localInflater = inflater.CloneInContext(contextThemeWrapper);
            }

            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            RootView = localInflater.Inflate(layoutResourceId, container, false);
            return RootView;
        }

        /// <summary>
        /// Returning false means the fragment did not consume the back press.
        /// </summary>
        public virtual bool OnBackPressed()
        {
            return false;
        }

        public virtual void OnMainNavOpened()
        {
        }

        public virtual void OnMainNavClosed()
        {
        }

        /// <summary>
        /// Valid only after OnCreateView has set RootView; before that RootView is null and the
        /// lookup throws.
        /// </summary>
        public T FindViewById<T>(int id) where T : View
        {
            return RootView.FindViewById<T>(id);
        }

        public virtual bool EqualsToFragment(Fragment fragment)
        {
            return Equals(fragment);
        }
    }
}
