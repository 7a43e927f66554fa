/*
 * Filters candidate VAST ads so the same ad id is not repeated within a block or replayed too
 * soon. PlayingAd records when each id last played. FrequencyCapPotentialAds removes an ad from
 * the candidate document in place when its id is already in the accepted block, appeared earlier
 * in the same batch, or was played less than AdRepeatCap ago. An hourly timer prunes expired play
 * times, and lastSeenTime is locked because that timer runs on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using IxsaZo.Support;

namespace IxsaZo.Ads.VAST
{
	public class VASTFrequencyCapper
	{
		public TimeSpan AdRepeatCap { private get; set; }
	    private Timer cleanupTimer;
		/// <summary>
		/// Maps an ad id to the time it last started playing.
		/// </summary>
		private readonly Dictionary<string, DateTimeOffset> lastSeenTime = new Dictionary<string, DateTimeOffset>();

	    public VASTFrequencyCapper(TimeSpan adRepeatCap)
	    {
	        AdRepeatCap = adRepeatCap;
	        cleanupTimer = new Timer(Cleanup, null, TimeSpan.FromHours(1), TimeSpan.FromHours(1));
	    }

        public void Dispose()
        {
            cleanupTimer?.Dispose();
            cleanupTimer = null;
        }

        public void FrequencyCapPotentialAds(XmlDocument previousAcceptedAds, XmlDocument potentialAds, DateTimeOffset currentTime)
		{
            // Input that is not VAST leaves potentialAds untouched.
            if (potentialAds == null || !VASTProcessor.IsVastDocument(potentialAds) ||
                previousAcceptedAds != null && !VASTProcessor.IsVastDocument(previousAcceptedAds))
                return;

            var acceptedAds = new List<XmlNode>();
			var removedAds = new List<XmlNode>();

			foreach(XmlNode ad in VASTProcessor.GetAllAdNodes(potentialAds) )
			{
				// Within a batch the first ad with a given id is kept and later ones with the same
				// id are removed.
				if(PreviousAcceptedAdsContainsAd(previousAcceptedAds, ad) || AcceptedAdsContainsAd(acceptedAds, ad) || LastSeenContainsAd( ad, currentTime ) )
				{
					removedAds.Add(ad);
					continue;
				}
				acceptedAds.Add(ad);
			}

			var xmlRoot = potentialAds.SelectSingleNode("/VAST");
			// Removal waits until the scan ends so the node list is not changed while it is being
			// enumerated.
			foreach(XmlNode ad in removedAds)
			{
				xmlRoot.RemoveChild(ad);
			}
		}

		public void FrequencyCapPotentialAds(XmlDocument previousAcceptedAds, XmlDocument potentialAds)
		{
			FrequencyCapPotentialAds(previousAcceptedAds, potentialAds, DateTimeOffset.UtcNow);
		}

		public void PlayingAd(string adId)
		{
			PlayingAd(adId, DateTimeOffset.UtcNow);
		}

		public void PlayingAd(string adId, DateTimeOffset currentTime)
		{
			lock (lastSeenTime)
				lastSeenTime[adId] = currentTime;
		}

		private void Cleanup(object state)
		{
            var currentTime = DateTimeOffset.UtcNow;
		    // Removing entries here only frees memory, because entries at or past the cap already
		    // fail the check in LastSeenContainsAd.
		    lock (lastSeenTime)
		    foreach (var adId in lastSeenTime
		        .Where( keyValuePair => currentTime - keyValuePair.Value >= AdRepeatCap )
		        .Select( keyValuePair => keyValuePair.Key )
		        .ToArray() )
		    {
		        lastSeenTime.Remove( adId );
		    }
		}

		private bool PreviousAcceptedAdsContainsAd(XmlDocument previousAcceptedAds, XmlNode adNode)
		{
			if (previousAcceptedAds == null)
				return false;

			return VASTProcessor.GetAdNodesForID(previousAcceptedAds, adNode.GetId()).Count > 0;
		}

		private bool AcceptedAdsContainsAd(List<XmlNode> acceptedAds, XmlNode adNode)
		{
			return acceptedAds.Any(x => x.GetId() == adNode.GetId());
		}

		private bool LastSeenContainsAd( XmlNode adNode, DateTimeOffset currentTime )
		{
		    var adId = adNode.GetId();
		    lock( lastSeenTime )
		    if( lastSeenTime.ContainsKey( adId ) )
		    {
                var lastSeenAdAt = lastSeenTime[adId];
		        // With a 30-minute cap, an ad played 20 minutes ago gives 20 < 30 and is capped;
		        // one played exactly 30 minutes ago is allowed again.
		        return currentTime - lastSeenAdAt < AdRepeatCap;
		    }
			return false;
		}

	}
}
