/*
 * Feeds a list of upcoming events to the shared show-list adapter by supplying the cell layout,
 * item count, stable ids, and the show and click data at each position. Reads use
 * ElementAtOrDefault and null-conditional access, so a null list or an out-of-range position
 * yields a null show and id -1 instead of throwing.
 */
using IxsaZo.Api;
using IxsaZo.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace IxsaZo.Android.Adapters
{
    public class UpcomingEventsAdapter : ShowsAdapter
    {
        private readonly Context context;
        private List<UpcomingEvent> upcomingEvents;
 
        public UpcomingEventsAdapter(Context context, IShowInfoProxy infoProxy, bool showChannelNames = true) : base(context, infoProxy, showChannelNames)
        {
            this.context = context;
        }

        protected override int CellLayout => Resource.Layout.UpcomingEventItem;

        public List<UpcomingEvent> UpcomingEvents
        {
            get => upcomingEvents;
            set
            {
                // Assigning the same list instance, or null while already null, returns without a
                // refresh. Any other value is stored, and NotifyDataSetChanged is posted to the UI
                // thread when the context is an Activity.
                if (upcomingEvents == value && (upcomingEvents?.SequenceEqual(value) ?? value == null))
                {
                    return;
                }

                upcomingEvents = value;
                (context as Activity)?.RunOnUiThread(NotifyDataSetChanged);
            }
        }

        public override int ItemCount => UpcomingEvents?.Count ?? 0;

        public override long GetItemId(int position)
        {
            return upcomingEvents?.ElementAtOrDefault(position)?.Event?.Id ?? -1;
        }

        protected override ShowClickEventArgs GetClickArgs(int position)
        {
            // The upcoming event itself is passed along with the show and position, so click
            // handlers can reach event data beyond the show.
            return new ShowClickEventArgs(GetShowAtPosition(position), position, upcomingEvents?.ElementAtOrDefault(position));
        }

        protected override IxsaZoAPI.Show GetShowAtPosition(int position)
        {
            return upcomingEvents?.ElementAtOrDefault(position)?.Event?.Show;
        }
    }
}
