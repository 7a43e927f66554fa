/*
 * Grid-named view that adds nothing to AdvancedRecyclerView; its three constructors pass straight
 * to the matching base constructors.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using IxsaZo.Annotations;

namespace IxsaZo.Android.Views
{
    /// <summary>
    /// Registered under a fixed Java name so layout XML can inflate it by that name.
    /// </summary>
    [Register("ixsazo.AdvancedGridRecyclerView"), UsedImplicitly]
    public class AdvancedGridRecyclerView : AdvancedRecyclerView
    {
        public AdvancedGridRecyclerView(Context context)
            : base(context)
        {
        }

        public AdvancedGridRecyclerView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public AdvancedGridRecyclerView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }
    }
}
