/*
 * Keeps the standard divider offsets but returns early for heading and trending-artists header
 * views, leaving outRect untouched so no divider space is reserved for them.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

namespace IxsaZo.Android.UI
{
	public class HeaderAwareDividerDecoration : DividerItemDecoration
	{
		public HeaderAwareDividerDecoration(Context context, int orientation)
			: base(context, orientation)
		{
		}

		public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
		{
			if (view.Id == Resource.Id.heading_label || view.Id == Resource.Id.trending_artists_header)
			{
				return;
			}
			base.GetItemOffsets(outRect, view, parent, state);
		}
	}
}
