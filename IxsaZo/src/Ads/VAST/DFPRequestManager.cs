/*
 * Fetches VAST ad documents over HTTP, follows wrapper ads into their nested tags, and gathers a
 * block of ads for the caller. RequestAudioAd drives the retries. Each attempt calls
 * RequestAndUnwrapAds, which fetches through MakeHttpRequest and recurses through wrappers to
 * build one flattened document. The frequency capper then strips repeated or recently played ads,
 * the remaining ads are merged into the block, and the result is reported through RequestSuccess
 * or RequestFailed. The HTTP client, cookie jar and referrer are static and shared by every
 * instance, while cts marks the single request in flight and supplies the token for its HTTP
 * calls.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.Ads.VAST
{
	public class DFPRequestManager
	{
		private const int MaxRetryDfpAttempts = 5;
		private const int MaxVastWrapperLevels = 4;

		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		 
		private static readonly CookieContainer CookieJar = new CookieContainer(); // Note: keep this non-null and non-changing! There's a random issue in Xamarin.Android where the HttpClient gets disposed mysteriously which causes weird IoExceptions.
		/// <summary>
		/// Replaced each time a DFPRequestManager is constructed, so all instances share whichever
		/// client was built last.
		/// </summary>
		private static HttpClient httpClient;
		private readonly VASTFrequencyCapper frequencyCapper;

		private readonly Logger logger = LogManager.GetLogger(nameof(DFPRequestManager));   
		/// <summary>
		/// Non-null only while RequestAudioAd runs; MakeHttpRequest reads its token, so that method
		/// may only be reached from inside a request.
		/// </summary>
		private volatile CancellationTokenSource cts;
		
		public static string DfpSdkReferrer { get; private set; }
		public static HttpClient HttpClient => httpClient;

		public DFPRequestManager(NetworkSettings networkSettings, string userAgent, string dfpSdkReferer)
		{
			InitHttpClient(userAgent, dfpSdkReferer);

			frequencyCapper = new VASTFrequencyCapper(TimeSpan.FromMinutes(30));

			// Not awaited, so requests made before the network settings are ready use the
			// 30-minute default cap.
			SetAdRepeatCapFromNetworkSettings(networkSettings);
		}

		public void PlayingAd(string adId)
		{
			frequencyCapper.PlayingAd(adId);
		}

		public event EventHandler<XmlDocument> RequestSuccess;
		public event EventHandler RequestFailed;

		public async void RequestAudioAd(string adTagUrl, int numberOfAdsInBlock)
		{
			if( cts != null ) // Only allow one request at a time...
				return;

			cts = new CancellationTokenSource();

			// A unique correlator value for each ad request is essential for third party verification. 
			var correlator = GetCurrentUnixTimestampSeconds();
			adTagUrl = $"{adTagUrl}&correlator={correlator}";

			XmlDocument xmlDoc = null;            	

			int attempts = 0;
			// Requests continue until the block holds numberOfAdsInBlock ads or five attempts are
			// used. For example, if 3 ads are needed and the first response yields 2 usable ads, a
			// second request is made and its new ads are appended.
			while( ( xmlDoc == null || VASTProcessor.GetAllAdNodes( xmlDoc ).Count < numberOfAdsInBlock ) &&
			       attempts < MaxRetryDfpAttempts )
			{
				attempts++;

				var result = await RequestAndUnwrapAds( adTagUrl );
				var hasResponse = result.HasResponse;
				var vastXmlDocument = result.VastXmlDocument;

				// A false HasResponse means the top-level tag gave no usable VAST or no ads, so
				// retrying stops; a true one with no document only uses up an attempt.
				if( !hasResponse )
					break;
                
				if( vastXmlDocument != null && VASTProcessor.IsVastDocument( vastXmlDocument ) && VASTProcessor.GetAllAdNodes( vastXmlDocument ).Count > 0 )
				{
					// On the first pass xmlDoc is null, so only duplicates within the new batch
					// and recently played ads are removed; later passes also drop ads already in
					// the block.
					frequencyCapper.FrequencyCapPotentialAds( xmlDoc, vastXmlDocument ); // Modifies vastXmlDocument in place
					if( VASTProcessor.GetAllAdNodes( vastXmlDocument ).Count > 0 )
					{
						if( xmlDoc == null )
						{
							xmlDoc = vastXmlDocument;

							VASTProcessor.LimitNumberOfAds( xmlDoc, numberOfAdsInBlock );
						}
						else
						{
							VASTProcessor.AppendAds( xmlDoc, vastXmlDocument, numberOfAdsInBlock );
						}
					}
				}
			}
            
			VASTProcessor.UpdateAdSequenceValues( xmlDoc );

			if( xmlDoc == null || VASTProcessor.GetAllAdNodes( xmlDoc ).Count == 0 )
			{
				logger.Warn( $"Unable to get any ads after making {attempts} requests" );

				RequestFailed?.Invoke( this, null );
			}
			else
			{ 
				RequestSuccess?.Invoke( this, xmlDoc );
			}

			// Cleared only after an event has fired, so a handler that calls RequestAudioAd again
			// from inside the event returns immediately.
			cts = null;
		}

		/// <summary>
		/// HasResponse false means the requested tag itself gave nothing usable; true with a null
		/// document means a nested wrapper chain failed, and the caller keeps what it already
		/// holds.
		/// </summary>
		private class UnwrapedAdsResponse
		{
			public bool HasResponse { get; }
			public XmlDocument VastXmlDocument { get; }
			
			public UnwrapedAdsResponse( bool hasResponse = false, XmlDocument vastXmlDocument = null )
			{
				HasResponse = hasResponse;
				VastXmlDocument = vastXmlDocument;
			}	
		}
		
		private static void InitHttpClient(string userAgent, string dfpSdkReferrer)
		{
			DfpSdkReferrer = dfpSdkReferrer;
			var nativeHandler = new ModernHttpClient.NativeMessageHandler();
			if( nativeHandler.SupportsAutomaticDecompression )
			{
				nativeHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;   
			}           
			// Every client built here shares the static cookie jar, so cookies set by earlier
			// responses are sent on later requests.
			nativeHandler.CookieContainer = CookieJar;
			httpClient = new HttpClient( new LoggingHttpMessageHandler( nativeHandler, LogManager.GetLogger("DFPRequestManager.HttpClient")) );
			if( !string.IsNullOrEmpty(userAgent) )
			{
				httpClient.DefaultRequestHeaders.Add( "User-Agent", userAgent );
			}
		}

		private static long GetCurrentUnixTimestampSeconds()
		{
			return (long)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
		}

		private async Task<XmlDocument> MakeHttpRequest(string adUri)
		{
			try
			{
				using( var requestMessage = new HttpRequestMessage( HttpMethod.Get, adUri ) )
				{
					// A null or malformed referrer makes this Uri constructor throw, and the
					// general catch below turns that into a null result, as it does for
					// non-success status codes.
					requestMessage.Headers.Referrer = new Uri( DfpSdkReferrer );
					using( var response = await httpClient.SendAsync( requestMessage, cts.Token ) )
					{
						response.EnsureSuccessStatusCode();

						var xmlDoc = new XmlDocument();
						// With no resolver the parser does not fetch external DTDs or entities
						// named in the response.
						xmlDoc.XmlResolver = null;
						xmlDoc.Load( await response.Content.ReadAsStreamAsync() );

						return xmlDoc;
					}
				}
			}
			catch( OperationCanceledException oce )
			{
				logger.Debug( $"Operation cancelled: {oce}" );
			}
			catch( Exception e )
			{
				logger.Warn( $"Exception while making ad request {e}" );
			}

			return null;
		}

		private async Task<UnwrapedAdsResponse> RequestAndUnwrapAds(string url, XmlNode parentAdNode = null, int level = 0)
		{
			// The top tag is level 0. A wrapper at level 3 calls level 4, which returns here with
			// no response, and that failure then collapses every enclosing level into an empty
			// result.
			if( level >= MaxVastWrapperLevels )
				return new UnwrapedAdsResponse();

			var xmlDoc = await MakeHttpRequest( url );
			if( xmlDoc == null || !VASTProcessor.IsVastDocument( xmlDoc ) )
				return new UnwrapedAdsResponse();
			
			VASTProcessor.ModifyVastDocumentForAdProviders( xmlDoc );

			var adNodes = VASTProcessor.GetAllAdNodes( xmlDoc );
			if( adNodes.Count == 0 )
				return new UnwrapedAdsResponse(); // No ads, so (empty) cancel this chain of requests

			// A new root is built because the ads come from several documents; ImportNode copies
			// each one into this document before it is appended.
			var unwrappedDocument = new XmlDocument();
			var unwrappedRoot = unwrappedDocument.CreateElement("VAST");
			unwrappedRoot.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
			unwrappedRoot.SetAttribute("xsi:noNamespaceSchemaLocation", "vast.xsd");
			unwrappedRoot.SetAttribute( "version", "3.0" );
			unwrappedDocument.AppendChild( unwrappedRoot );
            
			foreach( XmlNode adNode in adNodes )
			{
				if( VASTProcessor.IsWrapperWithinAdNode( adNode ) )
				{
					var result = await RequestAndUnwrapAds( VASTProcessor.GetAdTagUriFromAdNode( adNode ), adNode, level + 1 );
					var hasResponse = result.HasResponse;
					var vastXmlDocument = result.VastXmlDocument;

					if( !hasResponse || vastXmlDocument == null || VASTProcessor.GetAllAdNodes( vastXmlDocument ).Count == 0 )
						return new UnwrapedAdsResponse(hasResponse: true); // No ads, so cancel this chain of requests (hasResponse=true to preserve existing ads)

					foreach( XmlNode child in VASTProcessor.GetAllAdNodes( vastXmlDocument ) )
					{
						unwrappedRoot.AppendChild( unwrappedDocument.ImportNode( child, true ) );
					}
				}
				else
				{
					unwrappedRoot.AppendChild( unwrappedDocument.ImportNode( adNode, true ) );
				}
			}

			// Only the top level returns the flattened document itself; nested levels return what
			// MergeVastXML builds from the parent wrapper node and that document.
			if( parentAdNode == null )
			{
				return new UnwrapedAdsResponse(hasResponse: true, vastXmlDocument: unwrappedDocument);
			}

			var replacementDocument = VASTProcessor.MergeVastXML( parentAdNode, unwrappedDocument );
			return new UnwrapedAdsResponse(hasResponse: true, vastXmlDocument: replacementDocument);
		}

		private async void SetAdRepeatCapFromNetworkSettings(NetworkSettings networkSettings)
		{
			await networkSettings.WaitForReady();
			var adRepeatCap = networkSettings.Mobile?.AdRepeatCap;
			if( adRepeatCap.HasValue )
			{
				frequencyCapper.AdRepeatCap = adRepeatCap.Value;
			}
		}
	}
}
