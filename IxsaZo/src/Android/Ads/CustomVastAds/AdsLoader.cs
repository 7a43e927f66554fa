/*
 * Loads VAST ads for the IMA-style loader interface, either from XML already in the request or by
 * asking DFPRequestManager to fetch it from the ad tag URL. Both paths end in AdRequestSuccess,
 * which builds a VASTModel and an AdsManager sized from the request's extra parameters, or in
 * AdRequestFailed, which raises a load error through the base class listeners. RequestAds stores
 * the request in a field that these handlers read, so a later call replaces the context used for
 * earlier pending responses.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using Android.Content;
using Android.Util;
using Android.Views;
using IxsaZo.Ads.VAST;
using IxsaZo.Logging;
using Com.Google.Ads.Interactivemedia.V3.Api;
using Java.Lang;

namespace IxsaZo.Android.Ads.CustomVastAds
{
	public class AdsLoader : AdErrorCallbackManager, IAdsLoader
	{
		public const string NumAdsInBlockKey = "NumAdsInBlockKey";
		public const string AdWidthInPixelsKey = "AdWidthInPixelsKey";
		public const string AdHeightInPixelsKey = "AdHeightInPixelsKey";


		private static readonly string DfpSdkReferrer = $"http://imasdk.googleapis.com/native/sdkloader/native_sdk_v3.html?app={Config.Instance.PackageId}&sdk_version=i.{Config.Instance.GoogleImaSdkVersion}&wvr=2";

		private readonly Logger logger = LogManager.GetLogger("AdsLoader");

		private IAdsRequest adRequest;
		readonly DFPRequestManager dfpRequestManager;

		private IList<IAdsLoaderAdsLoadedListener> adLoaderListeners;

		private Context context;

		public AdsLoader(Context context, NetworkSettings networkSettings)
		{
			this.context = context;
			var webView = new global::Android.Webkit.WebView(context);
			// The WebView is created to read the device's browser user agent, which is passed with
			// the referrer to DFPRequestManager.
			dfpRequestManager = new DFPRequestManager(networkSettings, webView.Settings.UserAgentString, DfpSdkReferrer);
			dfpRequestManager.RequestSuccess += AdRequestSuccess;
			dfpRequestManager.RequestFailed += AdRequestFailed;

			adLoaderListeners = new List<IAdsLoaderAdsLoadedListener>();
		}

		[Obsolete("Not currently used.")]
		public ImaSdkSettings Settings =>
			throw new NotImplementedException();

		[Obsolete("Not used with our version of the SDK.")]
		public void ContentComplete()
		{
			throw new NotImplementedException();
		}

		public async void RequestAds(IAdsRequest adRequest)
		{
			this.adRequest = adRequest;

			// Inline XML takes priority over the tag URL; a request with neither does nothing and
			// notifies no one.
			if (!string.IsNullOrEmpty(adRequest.AdsResponse))
			{
				var xmlDocument = new XmlDocument();
				try
				{
					xmlDocument.LoadXml(adRequest.AdsResponse);
					// This call sits inside the try, so an exception raised while building the
					// manager or in a listener is also reported as a load failure.
					AdRequestSuccess(this, xmlDocument);
				}
				catch (System.Exception e)
				{
					logger.ErrorException("Something went wrong loading the ad XML.", e);
					// No event args are sent; the failure handler uses only the stored request.
					AdRequestFailed(this, null);
				}
			}
			else if (!string.IsNullOrEmpty(adRequest.AdTagUrl))
			{
				// The default of 4 is used when the parameter is missing or not a number.
				int numAds;
				if (!int.TryParse(adRequest.GetExtraParameter(NumAdsInBlockKey), out numAds))
					numAds = 4;

				dfpRequestManager.RequestAudioAd(adRequest.AdTagUrl, numAds);
			}
		}

		public void AdRequestSuccess(object sender, XmlDocument xml)
		{
			logger.Debug("Processing response...");
			var vastModel = new VASTModel(xml);
			var adsManager = new AdsManager();

			int adWidthInPixels;
			// A missing or non-numeric width or height leaves the value at 0.
			int.TryParse(adRequest.GetExtraParameter(AdWidthInPixelsKey), out adWidthInPixels);

			int adHeightInPixels;
			int.TryParse(adRequest.GetExtraParameter(AdHeightInPixelsKey), out adHeightInPixels);

			// adRequest is dereferenced unconditionally above, so these null checks never change
			// the outcome here.
			adsManager.Init(vastModel, adRequest?.AdDisplayContainer, adWidthInPixels, adHeightInPixels, context);

			var adsManagerLoadedEvent = new AdsManagerLoadedEvent(
				  adsManager
				, adRequest?.UserRequestContext
				);

			foreach (var listener in adLoaderListeners)
				listener.OnAdsManagerLoaded(adsManagerLoadedEvent);
		}

		public void AdRequestFailed(object sender, EventArgs e)
		{
			logger.Error("There was a problem loading the ad request.");

			var error = new AdErrorEvent(AdError.AdErrorType.Load
					, AdError.AdErrorCode.FailedToRequestAds
					, "AdsLoader failed to load ads."
					, adRequest?.UserRequestContext);

			NotifyAdErrorEventListeners(error);
		}

		[Obsolete("Not used, we are doing linear ads.")]
		public string RequestStream(IStreamRequest streamRequest)
		{
			throw new NotImplementedException();
		}

		public void AddAdsLoadedListener(IAdsLoaderAdsLoadedListener listener)
		{
			// Adding the same listener twice has no effect, so each listener is notified once per
			// load.
			if (!adLoaderListeners.Contains(listener))
			{
				adLoaderListeners.Add(listener);
			}
		}

		public void RemoveAdsLoadedListener(IAdsLoaderAdsLoadedListener listener)
		{
			adLoaderListeners.Remove(listener);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Unsubscribing stops the request manager from calling back into a disposed
				// loader.
				dfpRequestManager.RequestSuccess -= AdRequestSuccess;
				dfpRequestManager.RequestFailed -= AdRequestFailed;
			}
		}

		/// <summary>
		/// Carries only the ads manager; StreamManager is always null because stream requests are
		/// not supported.
		/// </summary>
		private class AdsManagerLoadedEvent : Java.Lang.Object, IAdsManagerLoadedEvent
		{
			public AdsManagerLoadedEvent(IAdsManager adsManager, Java.Lang.Object userRequestContext)
			{
				AdsManager = adsManager;
				StreamManager = null;
				UserRequestContext = userRequestContext;
			}
			public IAdsManager AdsManager { get; }
			public IStreamManager StreamManager { get; }
			public Java.Lang.Object UserRequestContext { get; }
		}
	}
}
