/*
 * Routes transport commands either to a playing audio ad or to the shared audio player. Most
 * methods first check AdManager.AnyAudioAdPlaying and, while an ad plays, send the command to the
 * ad controller instead; Next and Previous skip that check. Both collaborators are fetched from
 * the application singleton on each access.
 */
using System;
using IxsaZo.Api;
using IxsaZo.Playback;

namespace IxsaZo.Android.Playback
{
    public class TransportControlHelper
    {
        AudioPlayer AudioPlayer
        {
            get { return IxsaZoApplication.Instance.AudioPlayer; }
        }

        IxsaZo.Ads.AdManager AdManager
        {
            get { return IxsaZoApplication.Instance.AdManager; }
        }

        public void StopPlayback()
        {
            if (AdManager.AnyAudioAdPlaying)
            {
                AdManager.AudioAdController.StopPlayback();
            }
            else
            {
                AudioPlayer.Stop();
            }
        }

        public void Play()
        {
            if (AdManager.AnyAudioAdPlaying)
            {
                AdManager.AudioAdController.TogglePlayback();
            }
            else
            {
                AudioPlayer.Play();
            }
        }

        /// <summary>
        /// While an ad plays, the ad is toggled and the requested channel is not started. Otherwise
        /// the channel is looked up by id in AllChannels; a null list or no match falls back to
        /// Play. The popular filter is passed along, or null when it is absent.
        /// </summary>
        public void PlayChannelById(long id, AudioPlayer.ChannelListContext channelListContext)
        {
            if (AdManager.AnyAudioAdPlaying)
            {
                AdManager.AudioAdController.TogglePlayback();
            }
            else
            {
                var app = IxsaZoApplication.Instance;
                var channel = app.AllChannels?.Find(c => c.Id == id);

                if (channel != null)
                {
                    AudioPlayer.PlayChannel(channel, channelListContext, app.ChannelFilters?.Find(cf => cf.Key == "popular"));
                }
                else
                {
                    Play();
                }
            }
        }

        public void PlayChannelByQuery(string query)
        {
            if (AdManager.AnyAudioAdPlaying)
            {
                AdManager.AudioAdController.TogglePlayback();
            }
            else
            {
                // The match ignores case, and the query must contain the channel name; the first
                // channel in list order wins, so the query "play jazz now" picks a channel named
                // "Jazz".
                var channel = IxsaZoApplication.Instance.AllChannels?.Find(c => query.ToLower().Contains(c.Name.ToLower()));

                if (channel != null)
                {
                    AudioPlayer.PlayChannel(channel);
                }
                else
                {
                    Play();
                }
            }
        }

        /// <summary>
        /// Returns false only when no ad is playing and the player has no item.
        /// </summary>
        public bool TogglePlayback()
        {
            if (AdManager.AnyAudioAdPlaying)
            {
                AdManager.AudioAdController.TogglePlayback();
                return true;
            }
            else if (AudioPlayer.HasPlaybackItem)
            {
                AudioPlayer.TogglePlayback();
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Next()
        {
            AudioPlayer.Next();
        }

        public void Previous()
        {
            AudioPlayer.Previous();
        }
    }
}
