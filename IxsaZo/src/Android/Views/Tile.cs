/*
 * Plain data for one tile: its time, its track, and pending and now-playing flags.
 */
using System;
using IxsaZo.Api;

namespace IxsaZo.Android.Views
{
    public class Tile
    {
        public DateTimeOffset Time { get; set; }

        public IxsaZoAPI.Track Track { get; set; }

        public bool Pending { get; set; }

        public bool IsNowPlaying { get; set; }
    }
}
