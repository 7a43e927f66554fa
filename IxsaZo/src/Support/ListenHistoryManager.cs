using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;

namespace IxsaZo.Support
{
    public class ListenHistoryManager
    {
        // How many tracks we keep per channel
        public const int MaxRecentTracksPerChannel = 12;
        
        // Events to notify when remote data has arrived
        public class ListenHistoryArgs : EventArgs
        {
            public long ChannelId { get; }
            
            public List<IxsaZoAPI.TrackMetadata> ChannelHistory { get; }

            public ListenHistoryArgs(long channelId, List<IxsaZoAPI.TrackMetadata> channelHistory)
            {
                ChannelId = channelId;
                ChannelHistory = new List<IxsaZoAPI.TrackMetadata>(channelHistory);
            }
        }

        public event EventHandler<ListenHistoryArgs> RemoteTrackHistoryUpdated;

        private readonly Logger logger = LogManager.GetLogger("ListenHistoryManager");
        private readonly IxsaZoApplication app;
        
        private IxsaZoAPI.Channel currentRequestChannel;
        private CancellationTokenSource apiRequestCts;

        // Store of what a member has listened to, per channel
        private Dictionary<long, List<IxsaZoAPI.TrackMetadata>> channelHistory
            = new Dictionary<long, List<IxsaZoAPI.TrackMetadata>>();
        
        public ListenHistoryManager(IxsaZoApplication app)
        {
            this.app = app;
        }

        private CancellationTokenSource trackUpdateVotingCts = new CancellationTokenSource();

        // This should always return instantly based on cached data.
        // If we don't have any cached data a request is made to the server for full history
        [CanBeNull]
        public List<IxsaZoAPI.TrackMetadata> GetChannelHistory(IxsaZoAPI.Channel channel)
        {
            // A missing key, not an empty list, marks a channel as never loaded, so an empty
            // server reply still counts as cached and is not fetched again.
            if (!channelHistory.ContainsKey(channel.Id))
            {
                RequestListeningHistoryFromServer(channel);
                return null;
            }

            return channelHistory[channel.Id];
        }

        // Add a recently played track
        public void AddTrackToLocalChannelHistory([NotNull] IxsaZoAPI.Channel channel,
                                                  [NotNull] IxsaZoAPI.TrackMetadata track)
        {
            List<IxsaZoAPI.TrackMetadata> history = GetChannelHistory(channel);

            // Null means nothing was cached; GetChannelHistory has also started a server fetch,
            // whose result is merged into this list when it arrives.
            if (history == null)
            {
                history = new List<IxsaZoAPI.TrackMetadata>();
                channelHistory.Add(channel.Id, history);
            }
            
            // As we now include not-played tracks, we may already have this track, unless the timestamp changed
            history.RemoveAll(oldTrack => oldTrack.TrackId == track.TrackId);
            history.Add(track);

            if (history.Count > MaxRecentTracksPerChannel)
            {
                // The list is kept in insertion order, so the oldest entries are at the front;
                // with 14 tracks the first 2 are dropped, leaving 12.
                history.RemoveRange(0, history.Count - MaxRecentTracksPerChannel);
            }
        }
        
        public void ClearChannelHistory()
        {
            CancelApiRequest();
            // The cancelled fetch no longer counts as in progress, so its channel can be fetched
            // anew.
            currentRequestChannel = null;
            // A new dictionary replaces the old one, so a fetch finishing later merges into the
            // new store rather than the cleared one.
            channelHistory = new Dictionary<long, List<IxsaZoAPI.TrackMetadata>>();
        }

        public void RefreshTrackHistory(IxsaZoAPI.Channel channel)
        {
            ClearChannelHistory();

            if (channel != null)
            {
                RequestListeningHistoryFromServer(channel);
            }
        }
        
        private async void RequestListeningHistoryFromServer(IxsaZoAPI.Channel channel)
        {
            if (app.MemberSession?.Key == null)
            {
                logger.Error("No Member session key, unable to request listening history.");
                return;
            }

            // A second call for the channel already being fetched returns early, so only one
            // request per channel is in flight at a time.
            if (channel.Equals(currentRequestChannel))
            {
                // Already running a request for this channel
                logger.Info("RequestListeningHistoryFromServer: Already have a request in progress for channel: {0}" +
                            ", aborting.", channel.Name);
                return;
            }

            currentRequestChannel = channel;
            
            // Starting a request for a new channel cancels any earlier one, so only the latest
            // channel's result is merged.
            CancelApiRequest();
            var requestCts = apiRequestCts = new CancellationTokenSource();
            
            try
            {
                var trackList = await BackgroundableOperation.Perform(async token =>
                {
                   return await IxsaZoAPI.DefaultRetryPolicy
                       .ExecuteAsync(() =>
                           app.Api.GetListeningHistoryForChannel(app.MemberSession.Key, channel.Id.ToString(), token));
                }, requestCts.Token);
                
                // Merge and event run after the await; the history passed to listeners is a copy
                // made by ListenHistoryArgs, so later edits to the cache do not change it.
                MergeServerAndLocalList(trackList, channel.Id);
                
                RemoteTrackHistoryUpdated?.Invoke(this, new ListenHistoryArgs(channel.Id, GetChannelHistory(channel)));
            }
            catch (OperationCanceledException)
            {
                // safe to ignore
            }
            catch (Exception exception)
            {
                logger.ErrorException("Error while downloading the listening history from the server", exception);
            }
            finally
            {
                // Clearing currentRequestChannel lets later calls for the same channel fetch
                // again; a request started since, of any channel, is left running.
                if (channel.Equals(currentRequestChannel) && (apiRequestCts == null || apiRequestCts == requestCts))
                {
                    CancelApiRequest();
                    currentRequestChannel = null;
                }
            }
        }

        private void MergeServerAndLocalList(List<IxsaZoAPI.TrackMetadata> serverList, long channelId)
        {
            // A null server reply is treated as empty, so the channel still becomes cached.
            serverList = serverList ?? new List<IxsaZoAPI.TrackMetadata>();
            
            if (!channelHistory.ContainsKey(channelId))
            {
                // No data at all, use server data
                channelHistory[channelId] = serverList;
                return;
            }
            
            var mergedList = channelHistory[channelId];

            // Merge
            foreach (var track in serverList)
            {
                // Remove old version of track if that differs
                mergedList.RemoveAll(oldTrack => oldTrack.TrackId == track.TrackId);
                
                mergedList.Add(track);
            }

            // Sort and trim the size by dropping old entries
            mergedList = mergedList.OrderBy(track => track.Started).ToList();
            
            if (mergedList.Count > MaxRecentTracksPerChannel)
            {
                mergedList.RemoveRange(0, mergedList.Count - MaxRecentTracksPerChannel);
            }

            channelHistory[channelId] = mergedList;
        }
        
        private void CancelApiRequest()
        {
            if (apiRequestCts != null && !apiRequestCts.IsCancellationRequested)
            {
                apiRequestCts.Cancel();
            }

            apiRequestCts = null;
        }        
    }
}
