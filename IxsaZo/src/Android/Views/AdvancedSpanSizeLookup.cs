/*
 * Tells a GridLayoutManager that positions the channel list adapter reports as headers span the
 * full row, while every other item takes a single span.
 */
using Rivets;
using Android.Support.V7.Widget;

namespace IxsaZo.Android.Views
{
    public class AdvancedSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        private readonly Adapters.ChannelListAdapter adapter;
        private readonly int spanCount;

        public AdvancedSpanSizeLookup(Adapters.ChannelListAdapter adapter, int spanCount)
        {
            this.adapter = adapter;
            this.spanCount = spanCount;
        }

        public override int GetSpanSize(int position)
        {
            // With spanCount 3, a header returns 3 and fills its row, while an ordinary item
            // returns 1.
            return adapter.IsHeader(position) ? spanCount : 1;
        }
    }
}
