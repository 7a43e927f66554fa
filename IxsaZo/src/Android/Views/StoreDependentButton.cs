/*
 * A Button whose text is picked by StoreDependentStringProvider from two strings, one per store,
 * supplied in XML. Init reads both strings from the view's styleable attributes and sets Text.
 * Setting either property later recomputes Text at once, so the visible text follows a change to
 * one variant.
 */
using IxsaZo.Android.Support;
using IxsaZo.Annotations;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.StoreDependentButton")]
    [UsedImplicitly]
    public class StoreDependentButton : Button
    {
        protected StoreDependentButton(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// No attributes are read here, so Text stays as given until AndroidText or AmazonText is
        /// set.
        /// </summary>
        public StoreDependentButton(Context context) : base(context)
        {
        }

        public StoreDependentButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context, attrs);
        }

        public StoreDependentButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init(context, attrs);
        }

        public StoreDependentButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init(context, attrs);
        }

        private string androidText;

        public string AndroidText
        {
            get { return androidText;}
            set
            {
                androidText = value;
                Text = CurrentStoreText;
            }
        }

        private string amazonText;
        public string AmazonText
        {
            get { return amazonText; }
            set
            {
                amazonText = value;
                Text = CurrentStoreText;
            }
        }

        /// <summary>
        /// Both variants are passed to the shared provider instance, and its choice is what the
        /// button shows.
        /// </summary>
        public string CurrentStoreText => StoreDependentStringProvider.Instance.ProvideString(androidText, AmazonText);

        void Init(Context context, IAttributeSet attrs)
        {
			if (attrs == null)
				return;
            
            var attrArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.StoreDependentButton,0,0);
            // The indices are positions in the StoreDependentButton styleable array: 0 gives the
            // Amazon text and 1 the Android text. A missing attribute reads as null.
            amazonText = attrArray.GetString(0);
            androidText = attrArray.GetString(1);
			attrArray.Recycle();
            Text = CurrentStoreText;
        }
    }
}
