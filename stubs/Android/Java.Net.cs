// Stand-in for Mono.Android's Java.Net namespace: no proxy is ever configured.
using System.Collections.Generic;

namespace Java.Net
{
    public class URI : Java.Lang.Object
    {
        /// <summary>
        /// The string is neither kept nor parsed here, so a malformed one raises nothing, unlike
        /// Java, which throws URISyntaxException.
        /// </summary>
        public URI(string str)
        {
        }
    }

    public abstract class SocketAddress : Java.Lang.Object
    {
    }

    public class InetSocketAddress : SocketAddress
    {
        public string HostString { get; set; }
        public int Port { get; set; }
    }

    public class Proxy : Java.Lang.Object
    {
        public enum Type
        {
            Direct,
            Http,
            Socks
        }

        public Type InvokeType() => Type.Direct;

        public SocketAddress Address() => null;
    }

    public abstract class ProxySelector : Java.Lang.Object
    {
        public static ProxySelector Default { get; } = new DirectProxySelector();

        public abstract IList<Proxy> Select(URI uri);

        private sealed class DirectProxySelector : ProxySelector
        {
            public override IList<Proxy> Select(URI uri) => new List<Proxy> { new Proxy() };
        }
    }
}
