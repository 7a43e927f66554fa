using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using IxsaZo.Api;
using IxsaZo.Playback;

namespace IxsaZo.Support
{
    public static class ExtensionMethods
    {
        #region Strings and enums

        /// <summary>
        /// Parses the enum member of that exact name; throws on null or an unknown name.
        /// </summary>
        public static T ToEnum<T>(this string value) where T : struct => (T)Enum.Parse(typeof(T), value);

        /// <summary>
        /// Null when the value names no member of T.
        /// </summary>
        public static T? TryToEnum<T>(this string value) where T : struct =>
            value != null && Enum.TryParse(value, out T result) && Enum.IsDefined(typeof(T), result) ? result : (T?)null;

        /// <summary>
        /// "on_demand" becomes "OnDemand".
        /// </summary>
        public static string ToCamelCase(this string value) =>
            value == null ? null : string.Concat(value.Split('_').Where(part => part.Length > 0)
                .Select(part => char.ToUpperInvariant(part[0]) + part.Substring(1)));

        /// <summary>
        /// "OnDemand" becomes "on_demand".
        /// </summary>
        public static string ToUnderscoreSeparatedLowercase(this string value)
        {
            if (value == null) return null;
            var result = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                if (char.IsUpper(value[i]) && i > 0) result.Append('_');
                result.Append(char.ToLowerInvariant(value[i]));
            }
            return result.ToString();
        }

        #endregion

        #region HTTP

        /// <summary>
        /// Like EnsureSuccessStatusCode, but the exception carries the response, so that callers and
        /// the retry policies can read its status code.
        /// </summary>
        public static void EnsureSuccessStatusCodeIncludingResponse(this HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw new IxsaZoAPI.HttpRequestExceptionWithResponse(
                    $"Response status code does not indicate success: {(int)response.StatusCode} ({response.ReasonPhrase}).", response);
            }
        }

        public static string GetFirstValueOrDefault(this HttpResponseHeaders headers, string name, string defaultValue) =>
            headers.TryGetValues(name, out var values) ? values.FirstOrDefault() ?? defaultValue : defaultValue;

        #endregion

        #region Collections and misc

        /// <summary>
        /// Adds or replaces each entry of source in target; a null source changes nothing.
        /// </summary>
        public static void Merge(this Dictionary<string, string> target, Dictionary<string, string> source)
        {
            if (source == null) return;
            foreach (var pair in source)
            {
                target[pair.Key] = pair.Value;
            }
        }

        public static string FormattedBacktrace(this Exception exception) => exception.ToString();

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items.ToList())
            {
                action(item);
            }
        }

        /// <summary>
        /// Runs the action on the value and hands the value on.
        /// </summary>
        public static T Also<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }

        public static int Clamp(this int value, int min, int max) => Math.Max(min, Math.Min(max, value));

        public static double Clamp(this double value, double min, double max) => Math.Max(min, Math.Min(max, value));

        /// <summary>
        /// Both fall on the same day of the local calendar.
        /// </summary>
        public static bool IsSameDate(this DateTimeOffset value, DateTimeOffset other) =>
            value.ToLocalTime().Date == other.ToLocalTime().Date;

        public static bool IsValidEmail(this string value) =>
            value != null && System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// The text cut to length characters with an ellipsis after them; at a word boundary, the
        /// cut goes back to the last space.
        /// </summary>
        public static string Ellipsize(this string value, int length, bool atWordBoundary)
        {
            if (value == null || value.Length <= length) return value;
            var cut = value.Substring(0, Math.Max(0, length));
            if (atWordBoundary && cut.LastIndexOf(' ') > 0) cut = cut.Substring(0, cut.LastIndexOf(' '));
            return cut.TrimEnd() + "\u2026";
        }

        public static bool HasItems<T>(this IEnumerable<T> items) => items != null && items.Any();

        #endregion

        #region XML and URIs

        public static Uri GetProportionallyScaledImageUri(this string imageUrlTemplate, int width) =>
            IxsaZoAPI.GetProportionallyScaledImageUri(imageUrlTemplate, width);

        public static Uri AddParam(this Uri uri, string name, string value)
        {
            var builder = new UriBuilder(uri);
            var query = builder.Query.TrimStart('?');
            builder.Query = (query.Length > 0 ? query + "&" : string.Empty) + Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value);
            return builder.Uri;
        }

        /// <summary>
        /// Where the uri leads after the redirects its server answers with; the uri itself when it
        /// can't be followed.
        /// </summary>
        public static async Task<Uri> GetRedirectUri(this Uri uri)
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, uri)))
                {
                    return response.RequestMessage?.RequestUri ?? uri;
                }
            }
            catch (Exception)
            {
                return uri;
            }
        }

        public static string ValueOrInnerText(this XmlNode node) => (node?.Value ?? node?.InnerText)?.Trim();

        public static string GetId(this XmlNode adNode) => adNode?.Attributes?["id"]?.Value;

        public static IEnumerable<XmlNode> AsEnumerable(this XmlNodeList nodes) => nodes.Cast<XmlNode>();

        /// <summary>
        /// The query's parameters, unescaped; a repeated name keeps its last value.
        /// </summary>
        public static Dictionary<string, string> DecodeQueryParameters(this Uri uri)
        {
            var parameters = new Dictionary<string, string>();
            foreach (var pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                parameters[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
            }
            return parameters;
        }

        #endregion

        #region Playback

        /// <summary>
        /// The value of the X-Connection-Class header.
        /// </summary>
        public static string ConnectionClassString(this IxsaZoApplication.NetworkType networkType) =>
            networkType == IxsaZoApplication.NetworkType.Cellular ? "cellular" : "wifi";

        /// <summary>
        /// "45 min", or "2 hr 5 min" from an hour on.
        /// </summary>
        public static string FormatAsLongDuration(this TimeSpan time) =>
            time.TotalHours >= 1 ? $"{(int)time.TotalHours} hr {time.Minutes} min" : $"{time.Minutes} min";

        /// <summary>
        /// "4:05", or "1:02:05" from an hour on.
        /// </summary>
        public static string FormatAsPlaybackTime(this TimeSpan time) =>
            time.Hours > 0 || time.Days > 0
                ? $"{(int)time.TotalHours}:{time.Minutes:D2}:{time.Seconds:D2}"
                : $"{time.Minutes}:{time.Seconds:D2}";

        public static bool ConfirmContentExists(this IxsaZoAPI.Track track) => track?.Content != null;

        public static bool CanPlayOnDemand(this IxsaZoAPI.Track track) => track.ConfirmContentExists() && track.Content.Interactive;

        /// <summary>
        /// A track that a radio routine scheduled at a fixed time; it plays live and can't be paused.
        /// </summary>
        public static bool IsScheduled(this IxsaZoAPI.Track track) => (track as TrackWithContext)?.StartsAt != null;

        public static IxsaZoAPI.TrackMetadata ConvertToTrackMetadata(this IxsaZoAPI.Track track, DateTimeOffset startedAt) =>
            new IxsaZoAPI.TrackMetadata
            {
                TrackId = track.Id,
                DisplayArtist = track.DisplayArtist,
                DisplayTitle = track.DisplayTitle,
                Length = track.Length,
                Images = track.Images,
                Votes = track.Votes,
                StartedAt = startedAt,
                Type = "track"
            };

        public static TrackWithContext ConvertToTrackWithContext(this IxsaZoAPI.TrackMetadata metadata, BaseAudioPlayer.PlayerContext context) =>
            new TrackWithContext
            {
                Id = metadata.TrackId ?? 0,
                DisplayArtist = metadata.DisplayArtist,
                DisplayTitle = metadata.DisplayTitle,
                Length = metadata.Length,
                Images = metadata.Images,
                Votes = metadata.Votes,
                Context = context
            };

        #endregion
    }
}

namespace IxsaZo.Streaming
{
    public static class StreamExtensions
    {
        /// <summary>
        /// The next byte of the stream, or -1 at its end.
        /// </summary>
        public static async Task<int> ReadByteAsync(this Stream stream, CancellationToken token)
        {
            var buffer = new byte[1];
            var read = await stream.ReadAsync(buffer, 0, 1, token);
            return read == 0 ? -1 : buffer[0];
        }
    }
}
