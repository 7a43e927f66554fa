/*
 * Adapts Android's default Java ProxySelector to the .NET IWebProxy interface, so .NET HTTP code
 * follows the device's proxy settings. Both methods look only at the first proxy the selector
 * returns; no proxy or a Direct entry means the request goes straight to the host.
 */
using System;
using System.Linq;
using System.Net;
using IxsaZo.Logging;
using Java.Lang;
using Java.Net;

namespace IxsaZo.Support
{
	public class AndroidWebProxy : IWebProxy
	{
		/// <summary>
		/// True when the Java http.proxyHost system property holds a non-blank value.
		/// </summary>
		public static bool NeedsProxy => !string.IsNullOrWhiteSpace( JavaSystem.GetProperty( "http.proxyHost" ) );

		private readonly Logger logger = LogManager.GetLogger( nameof( AndroidWebProxy ) );

		public ICredentials Credentials { get; set; }

		public Uri GetProxy( Uri destination )
		{
			var uri = new URI( destination.AbsoluteUri );
			var selector = ProxySelector.Default;
			var proxies = selector.Select( uri );
			var prox = proxies?.FirstOrDefault();

			if( prox == null || prox.InvokeType() == Proxy.Type.Direct )
			{
				logger.Debug( "No proxy for url '{0}", destination.AbsoluteUri );
				return null;
			}

			var address = prox.Address() as InetSocketAddress;
			var returnValue = address == null
				? null
				: new Uri("http://" + address.HostString + ":" + address.Port.ToString());

			logger.Debug( "Proxy for url '{0}' is '{1}", destination.AbsoluteUri, returnValue );

			return returnValue;
		}

		public bool IsBypassed( Uri host )
		{
			var uri = new URI( host.AbsoluteUri );
			var selector = ProxySelector.Default;
			var proxies = selector.Select( uri );
			var prox = proxies?.FirstOrDefault();

			var returnValue = (prox == null || prox.InvokeType() == Proxy.Type.Direct);
			logger.Debug( "{0} proxy for url '{1}'", returnValue ? "Bypassing" : "Not bypassing", host.AbsoluteUri );

			return returnValue;
		}
	}
}
