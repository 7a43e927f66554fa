/*
 * Turns ad events from the Google IMA SDK into HTTP GET requests against the tracking URLs held in
 * an IVASTModel. Log events are written to the logger, progress events are dropped, and every
 * other event is resolved to a list of URLs. That list can include impression and custom-click
 * URLs plus the URLs stored under both a mapped event name and the SDK's own event type name. Each
 * URL gets its AD_MT macro filled with the playback time in milliseconds and a version suffix
 * appended. The URLs are then requested in parallel through the shared DFPRequestManager client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using IxsaZo.Ads.VAST;
using IxsaZo.Logging;
using Com.Google.Ads.Interactivemedia.V3.Api;
using Com.Google.Ads.Interactivemedia.V3.Api.Player;
using Java.Lang;

namespace IxsaZo.Android.Ads.CustomVastAds
{
	/// <summary>
	/// Plugs into the ImaSdk, which will raise IAdEvents for tracking, and manages how those IAdEvents are converted into
	/// tracking urls that get hit.
	/// </summary>
	public class AdsEventTrackingReporter : Java.Lang.Object, IAdEventAdEventListener
	{
		public const string CustomEventCreativeView = "creativeview";

		/// <summary>
		/// Appended to each tracking URL after Uri.EscapeDataString has escaped the whole string.
		/// </summary>
		private static string versionInfo = "sdkv=h.3.37.1/n.android." + Config.Instance.GoogleImaSdkVersion + "/" + Config.Instance.PackageId;

		/// <summary>
		/// Maps SDK event types to the event names used to look up tracking URLs in the model;
		/// types not listed are found only by their Name() in HitTrackingUrlsAsync.
		/// </summary>
		private static Dictionary<AdEventAdEventType, string> AdEnumsToEventNames = new Dictionary<AdEventAdEventType, string>()
			{
				{ AdEventAdEventType.Started, "start" },
				{ AdEventAdEventType.Paused, "pause" },
				{ AdEventAdEventType.Resumed, "resume" },
				{ AdEventAdEventType.Completed, "complete" },
				{ AdEventAdEventType.Skipped, "skip" },
				{ AdEventAdEventType.AdProgress, "progress" }
			};

		readonly Logger logger = LogManager.GetLogger("AdsEventTrackingReporter");
		/// <summary>
		/// Only the constructor that takes a model sets this, and every tracking lookup reads it.
		/// </summary>
		private IVASTModel model;

		public AdsEventTrackingReporter()
		{ }

		// Using this constructor for testing.
		public AdsEventTrackingReporter(IVASTModel model)
		{
			this.model = model;
		}

		#region  --  IAdEventAdEventListener Impl --

		public void OnAdEvent(IAdEvent adEvent, VideoProgressUpdate adProgress)
		{

			// Log events carry diagnostic key/value data, one pair per line, and never produce
			// tracking hits.
			if (adEvent.Type == AdEventAdEventType.Log)
			{
				var kvps = adEvent.AdData?.Select(kvp => kvp.Key + ": " + kvp.Value);
				string allData = string.Join(Environment.NewLine, kvps ?? Enumerable.Empty<string>());
				logger.Info("AdEvent Log Data:" + allData);

				return;
			}

			if (adEvent.Type == AdEventAdEventType.AdProgress)
				return;

			HitTrackingUrlsAsync(adEvent, adProgress);
		}

		
		public void OnAdEvent(IAdEvent adEvent)
		{
			// Without progress information the time offset resolves to 0.
			OnAdEvent(adEvent, VideoProgressUpdate.VideoTimeNotReady);
		}

		/// <summary>
		/// This must stay public for iOS binding.
		/// </summary>
		/// <param name="adId"></param>
		/// <param name="adEventName"></param>
		public void OnAdEvent(string adId, string adEventName, VideoProgressUpdate adProgress)
		{
			HitTrackingUrlsAsync(adId, adEventName, adProgress);
		}

		#endregion

		
		private static IList<string> DecorateTrackingUrls(IList<string> inputUrls, System.Collections.Generic.Dictionary<string, string> variables) 
		{
			// Every [KEY] placeholder is replaced with its value, and the escaped versionInfo is
			// appended once per variable; callers pass only AD_MT, so each URL gets one suffix.
			return inputUrls.Select(url =>
			{
				foreach (var kvp in variables)
				{
					url = url.Replace("[" + kvp.Key + "]", kvp.Value);		
					url = url + "&" + System.Uri.EscapeDataString(versionInfo);
				}
				return url;
			}).ToList();
		}

		private void HitTrackingUrlsAsync(string adId, string adEventName, VideoProgressUpdate adProgress)
		{
			var trackingUrls = model.GetTrackingUrls(adId, adEventName);
			// Seconds become whole milliseconds, e.g. CurrentTime 12.345 gives 12345;
			// VideoTimeNotReady gives 0.
			var timeOffset = adProgress == VideoProgressUpdate.VideoTimeNotReady ? 0 : (int)(adProgress.CurrentTime * 1000);// DFP expects milliseconds

			trackingUrls = DecorateTrackingUrls(trackingUrls, new System.Collections.Generic.Dictionary<string, string>()
						{
							{ "AD_MT", timeOffset.ToString() }
						});



			if (trackingUrls != null && trackingUrls.Count > 0)
			{
				logger.Info($"What do ya know, found {trackingUrls?.Count} '{adEventName}' URLs... (string event type)");
				HitTrackingUrlsAsync(trackingUrls);
			}
			else
				logger.Warn("Could not find any URLS for event '" + adEventName + "' (string event type)");
		}

		private void HitTrackingUrlsAsync(IAdEvent adEvent, VideoProgressUpdate adProgress)
		{
			var trackingUrls = new List<string>();
			var adId = adEvent?.Ad?.AdId;

			// A Started event also counts as the impression, so impression URLs are fired together
			// with the "start" tracking URLs.
			if (adEvent.Type == AdEventAdEventType.Started)
			{
				var impressions = model.GetImpressionUrls(adId);
				logger.Info($"Adding {impressions?.Count} 'Impression' URLs...");
				trackingUrls.AddRange(impressions);
			}
			else if (adEvent.Type == AdEventAdEventType.Clicked)
			{
				var urls = model.GetLinearCustomClickUrls(adEvent?.Ad?.AdId);
				logger.Info($"Adding {urls?.Count} 'CustomClick' URLs...");
				trackingUrls.AddRange(urls);
			}

			string eventName;
			if (AdEnumsToEventNames.TryGetValue(adEvent.Type, out eventName))
			{
				var urls = model.GetTrackingUrls(adId, eventName);
				if (urls != null && urls.Count() > 0)
				{
					logger.Info($"What do ya know, found {urls?.Count} '{eventName}' URLs...");
					trackingUrls.AddRange(urls);
				}
			}

			// A second lookup uses the SDK's own name for the event type, so URLs stored under
			// either naming are all collected into one list.
			var aEName = adEvent.Type?.Name();
			trackingUrls.AddRange(model.GetTrackingUrls(adId, aEName));

			var timeOffset = adProgress == VideoProgressUpdate.VideoTimeNotReady ? 0 : (int)(adProgress.CurrentTime * 1000);// DFP expects milliseconds
			var decoratedTrackingUrls = DecorateTrackingUrls(trackingUrls, new System.Collections.Generic.Dictionary<string, string>()
						{
							{ "AD_MT", timeOffset.ToString() }
						});


			if (decoratedTrackingUrls.Count > 0)
			{
				logger.Info($"Hitting {decoratedTrackingUrls.Count} URLS for event '{aEName}'...");
				HitTrackingUrlsAsync(decoratedTrackingUrls);
			}
			else
				logger.Warn("Could not find URLS for event '" + aEName + "'.");
		}

		private void HitTrackingUrlsAsync(IList<string> trackingUrls)
		{
			// Each URL is requested independently, and failures are handled per URL inside
			// HitUrlAsync.
			Parallel.ForEach(trackingUrls, async url => await HitUrlAsync(url));
		}

		/// <summary>
		/// Never throws: any failure is logged and turned into a synthetic BadRequest response.
		/// </summary>
		private async Task<HttpResponseMessage> HitUrlAsync(string url)
		{
			try
			{
				var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
				// The same SDK referrer that DFPRequestManager is given is sent with each tracking
				// hit.
				request.Headers.Referrer = new Uri(DFPRequestManager.DfpSdkReferrer);

				var response = await DFPRequestManager.HttpClient.SendAsync(request);
				logger.Debug(string.Format("Hitting tracking URL:[{0}] returned code:{1}", url, response?.StatusCode));
				return response;
			}
			catch (System.Exception e)
			{
				logger.ErrorException($"Something went wrong hitting tracking url [{url}].", e);
				return new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest);
			}
		}
	}
}
