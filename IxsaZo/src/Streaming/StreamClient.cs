/*
 * Reads an HTTP audio stream with ICY metadata requested, splitting the body into audio chunks and
 * metadata strings raised as events. StartStreaming sends the request and starts a once-per-second
 * timeout watchdog, then ProcessStream reads in a loop until it is stopped or fails. Read errors,
 * end of stream and timeouts are reported through OnError and end the loop. Dispose and the
 * watchdog share one cancellation source to stop pending reads. The audio buffer is reused after
 * each event, so handlers must copy the bytes they want to keep before returning.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using IxsaZo.Logging;
using System.Globalization;
using System.Text;
using System.Threading;

namespace IxsaZo.Streaming
{
    public sealed class StreamClient : IDisposable
    {
        private enum ReaderState
        {
            ReadingAudio,
            ReadingMetadata
        }

        /// <summary>
        /// Audio is delivered in chunks of at most this many bytes.
        /// </summary>
        const int BufferSize = 4096;
        /// <summary>
        /// The first this-many audio bytes are copied into a separate buffer and delivered in one
        /// extra event.
        /// </summary>
        const int ParseSize = 512;

        /// <summary>
        /// Taken from the icy-br response header; 0 when it is missing or not an integer.
        /// </summary>
        public int BitRateHint { get; private set; }

        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

        public event ErrorEventHandler OnError;

        public delegate void MetadataEventHandler(object sender, MetadataEventArgs e);

        public event MetadataEventHandler OnMetadata;

        public delegate void AudioDataEventHandler(object sender, AudioDataEventArgs e);

        public event AudioDataEventHandler OnAudioData;

        public TimeSpan ConnectTimeout { get; set; }

        public TimeSpan ReadTimeout { get; set; }

        readonly Logger logger = LogManager.GetLogger("StreamClient");
        readonly HttpWebRequest request;
        readonly Encoding metadataEncoding;
        /// <summary>
        /// Cancelled by Dispose or by a timeout, which ends pending reads and the watchdog's delay;
        /// Dispose also sets it to null.
        /// </summary>
        CancellationTokenSource cancellationSource;

        bool streaming;
        /// <summary>
        /// Null until the response arrives; its presence makes the watchdog switch from
        /// ConnectTimeout to ReadTimeout.
        /// </summary>
        DateTime? lastRead;
        DateTime connectedAt;
        /// <summary>
        /// Audio bytes between metadata blocks, from icy-metaint; 0 means the body is treated as
        /// pure audio.
        /// </summary>
        int metadataInterval;

        public class ErrorEventArgs : EventArgs
        {
            public Exception Exception { get; set; }
            public bool AuthorizationFailure { get; set; }
        }

        public class MetadataEventArgs : EventArgs
        {
            public string Metadata { get; set; }
        }

        public class AudioDataEventArgs : EventArgs
        {
            public byte[] Buffer { get; set; }
            public int Offset { get; set; }
            public int Length { get; set; }
        }

        public StreamClient(Uri url, string userAgent, long initialBurstBytes)
        {
            ConnectTimeout = TimeSpan.FromSeconds(30);
            ReadTimeout = TimeSpan.FromSeconds(30);

            request = WebRequest.CreateHttp(url);

            if (Support.AndroidWebProxy.NeedsProxy)
            {
                request.Proxy = new Support.AndroidWebProxy();
            }

            // Asks the server to interleave metadata blocks into the body; their spacing then
            // comes back in the icy-metaint header.
            request.Headers["Icy-Metadata"] = "1";
            request.Headers["Initial-Burst"] = initialBurstBytes.ToString(CultureInfo.InvariantCulture);
            request.UserAgent = userAgent;
            // Turns off buffering of the response, so reads return data as it arrives instead of
            // waiting for the end of an endless body.
            request.AllowReadStreamBuffering = false;
            request.AllowAutoRedirect = true;

            // ICY metadata text is decoded as Latin-1.
            metadataEncoding = Encoding.GetEncoding("ISO-8859-1");
            cancellationSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Being async void, it returns to the caller at the first await; failures reach the caller
        /// only through OnError.
        /// </summary>
        public async void StartStreaming()
        {
            streaming = true;
            connectedAt = DateTime.Now;
            // Started before the request so that ConnectTimeout, measured from connectedAt, covers
            // the wait for the response.
            CheckTimeouts();

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)await request.GetResponseAsync();
                // Setting lastRead here makes the watchdog apply ReadTimeout from now on.
                lastRead = connectedAt = DateTime.Now;
            }
            catch (Exception ex)
            {
                logger.Error("Stream Error: {0}", ex.Message);
                var handler = OnError;
                // AuthorizationFailure is true only for a protocol error whose response status is
                // 401 Unauthorized.
                if (handler != null)
                    handler(this, new ErrorEventArgs()
                    {
                        Exception = ex,
                        AuthorizationFailure = (ex is WebException &&
                        (((WebException)ex).Status == WebExceptionStatus.ProtocolError &&
                            ((HttpWebResponse)((WebException)ex).Response).StatusCode == HttpStatusCode.Unauthorized))
                    });
                return;
            }

            await ProcessStream(response);
        }

        /// <summary>
        /// Clearing streaming first makes the loops and TimeoutElapsed stop. Aborting the request
        /// and cancelling the token then end any read that is still pending.
        /// </summary>
        public void Dispose()
        {
            streaming = false;
            request.Abort();
            if (cancellationSource != null)
            {
                cancellationSource.Cancel();
                cancellationSource.Dispose();
                cancellationSource = null;
            }
        }

        /// <summary>
        /// Polls once per second. Before the response, elapsed time is measured from connectedAt
        /// against ConnectTimeout; after it, from the last read against ReadTimeout. For example,
        /// with ReadTimeout 30 s and the last read 31 s ago, TimeoutElapsed runs and polling stops.
        /// </summary>
        async void CheckTimeouts()
        {
            // The token is captured up front because Dispose sets cancellationSource to null.
            var token = cancellationSource.Token;

            while (streaming)
            {
                var timeElapsed = DateTime.Now - (lastRead ?? connectedAt);
                var timeout = lastRead.HasValue ? ReadTimeout : ConnectTimeout;
                if (timeElapsed <= timeout)
                    logger.Trace("No Timeout. {0} seconds elapsed (< {1} seconds)", timeElapsed.TotalSeconds, timeout.TotalSeconds);
                else
                {
                    logger.Error("Timeout. {0} seconds elapsed (> {1} seconds)", timeElapsed.TotalSeconds, timeout.TotalSeconds);
                    TimeoutElapsed();
                    break;
                }

                try
                {
                    // Cancelling the token ends this delay early with TaskCanceledException, which
                    // stops polling.
                    await Task.Delay(1000, token);
                }
                catch (TaskCanceledException) { break; }
            }
        }

        /// <summary>
        /// Does nothing once streaming is false. Otherwise it reports a TimeoutException, then
        /// aborts the request and cancels the token so that ProcessStream's pending read ends.
        /// </summary>
        void TimeoutElapsed()
        {
            if (!streaming) return;
            var handler = OnError;
            if (handler != null)
                handler(this, new ErrorEventArgs() { Exception = new TimeoutException("Stream timeout expired") });
            request.Abort();
            if (cancellationSource != null)
            {
                cancellationSource.Cancel();
            }
        }

        void DataRead()
        {
            lastRead = DateTime.Now;
        }

        async Task ProcessStream(HttpWebResponse response)
        {
            // Captured before reading, since Dispose may set cancellationSource to null while the
            // loop runs.
            var token = cancellationSource.Token;
            var readerState = ReaderState.ReadingAudio;

            using (var stream = response.GetResponseStream())
            {
                if (stream == null)
                {
                    logger.Error("Failed to get Response Stream");
                    return;
                }

                var headers = response.Headers;
                var contentType = headers["Content-Type"];
                var metadataInfo = headers["icy-metaint"];

                // If the header is not an integer, TryParse sets metadataInterval to 0 and
                // metadata handling is off.
                if (!string.IsNullOrEmpty(metadataInfo))
                    int.TryParse(metadataInfo, out metadataInterval);

                logger.Debug("Metadata Interval: {0}", metadataInterval);

                int bitRate;
                BitRateHint = (int.TryParse(headers["icy-br"], out bitRate)) ? bitRate : 0;

                var audioBuffer = new byte[BufferSize];
                var parseBuffer = new byte[ParseSize];
                var parseOffset = 0;

                var bytesRead = 0;
                var audioOffset = 0;

                var metadataBuffer = new byte[255 * 16];
                var metadataOffset = 0;

                var read = 0;
                // Audio bytes left before the next metadata block.
                var toMetadata = metadataInterval;

                while (streaming && !token.IsCancellationRequested)
                {
                    // Limits the read so it stops exactly at the metadata block. For example, with
                    // icy-metaint 16000, after three full 4096-byte buffers toMetadata is 3712, so
                    // count is 3712. Otherwise the read fills whatever space is left in the
                    // buffer.
                    int count = (readerState == ReaderState.ReadingAudio && metadataInterval > 0 && toMetadata < BufferSize)
                        ? Math.Min(toMetadata, BufferSize - bytesRead)
                        : BufferSize - bytesRead;

                    try
                    {
                        // audioOffset and bytesRead both track how full audioBuffer is.
                        read = await stream.ReadAsync(audioBuffer, audioOffset, count, token);
                    }
                    catch (TaskCanceledException tce)
                    {
                        logger.Debug("Data read cancelled...");
                        break;
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Error while attemptin to read stream {0}", ex.Message);
                        var handler = OnError;
                        if (handler != null)
                            handler(this, new ErrorEventArgs()
                            {
                                Exception = ex,
                                AuthorizationFailure = (ex is WebException &&
                                (((WebException)ex).Status == WebExceptionStatus.ProtocolError &&
                                    ((HttpWebResponse)((WebException)ex).Response).StatusCode == HttpStatusCode.Unauthorized))
                            });

                        break;
                    }

                    // Marks activity for the watchdog before the zero-length check, so even the
                    // read that ends the stream counts.
                    DataRead();

                    bytesRead += read;

                    // A zero-byte read means the server closed the body; it is reported as an
                    // EndOfStreamException.
                    if (read == 0) //EOF 
                    {
                        logger.Debug("Unexpected EOF, attempting retry");
                        var handler = OnError;
                        if (handler != null)
                            handler(this, new ErrorEventArgs() { Exception = new EndOfStreamException() });
                        break;
                    }

                    if (readerState == ReaderState.ReadingAudio)
                    {
                        // parseOffset is never reset, so only the stream's first 512 audio bytes
                        // are gathered here and the event fires once. The copy uses audioOffset
                        // before it advances, which is where this read's bytes start.
                        if (parseOffset < ParseSize)
                        {
                            var parseCount = Math.Min(ParseSize - parseOffset, read);
                            Buffer.BlockCopy(audioBuffer, audioOffset, parseBuffer, parseOffset, parseCount);
                            parseOffset += parseCount;

                            if (parseOffset >= ParseSize)
                            {
                                var handler = OnAudioData;
                                if (handler != null)
                                    handler(this, new AudioDataEventArgs()
                                    {
                                        Buffer = parseBuffer,
                                        Offset = 0,
                                        Length = parseOffset
                                    });
                            }
                        }

                        audioOffset += read;
                        toMetadata -= read;

                        // At a metadata boundary, the audio gathered so far is delivered first.
                        // The length byte and the block are then read straight from the stream.
                        if (metadataInterval > 0 && toMetadata == 0)
                        {
                            readerState = ReaderState.ReadingMetadata;

                            if (bytesRead > 0)
                            {
                                var audioHandler = OnAudioData;
                                if (audioHandler != null)
                                    audioHandler(this, new AudioDataEventArgs()
                                    {
                                        Buffer = audioBuffer,
                                        Offset = 0,
                                        Length = bytesRead
                                    });
                            }

                            int metadataLengthByte;
                            try
                            {
                                metadataLengthByte = await stream.ReadByteAsync(token);
                            }
                            catch (OperationCanceledException)
                            {
                                logger.Debug("Data read cancelled...");
                                break;
                            }
                            catch (Exception ex)
                            {
                                logger.Error("Error while attemptin to read stream {0}", ex.Message);
                                var errorHandler = OnError;
                                if (errorHandler != null)
                                    errorHandler(this, new ErrorEventArgs() { Exception = ex });
                                break;
                            }

                            // A negative result from the byte read is treated as end of stream.
                            if (metadataLengthByte < 0)
                            {
                                logger.Debug("Unexpected EOF, attempting retry");
                                var errorHandler = OnError;
                                if (errorHandler != null)
                                    errorHandler(this, new ErrorEventArgs() { Exception = new EndOfStreamException() });
                                break;
                            }
                            // The length byte counts 16-byte units. For example, 2 gives 32 bytes;
                            // the maximum, 255, gives 4080, which is exactly the size of
                            // metadataBuffer.
                            var metadataLength = metadataLengthByte * 16;
                            // Once metadataOffset reaches metadataLength, the requested count is 0
                            // and the read returns 0, which ends the loop. A length of 0 ends it
                            // at once, and any exception also just ends it.
                            while (true)
                            {
                                int metadataRead;

                                try
                                {
                                    metadataRead = await stream.ReadAsync(metadataBuffer, metadataOffset,
                                        metadataLength - metadataOffset, token);

                                    if (metadataRead == 0)
                                        break;
                                }
                                catch //Timeout
                                {
                                    break;
                                }

                                metadataOffset += metadataRead;
                            }

                            logger.Debug("Metadata length: {0}", metadataLength);
                            var metadata = metadataEncoding.GetString(metadataBuffer, 0, metadataLength);

                            // The string is empty only when the length byte was 0, so empty blocks
                            // raise no event.
                            if (metadata.Length > 0)
                            {
                                var handler = OnMetadata;
                                if (handler != null)
                                    handler(this, new MetadataEventArgs() { Metadata = metadata });
                            }

                            // Resets all counters for the next audio segment of icy-metaint bytes.
                            toMetadata = metadataInterval;
                            metadataOffset = 0;
                            readerState = ReaderState.ReadingAudio;
                            audioOffset = 0;
                            bytesRead = 0;
                        }
                        else
                        {
                            // The buffer filled without reaching a metadata block, so it is
                            // delivered and then reused from the start.
                            if (bytesRead == BufferSize)
                            {
                                var handler = OnAudioData;
                                if (handler != null)
                                    handler(this, new AudioDataEventArgs()
                                    {
                                        Buffer = audioBuffer,
                                        Offset = 0,
                                        Length = bytesRead
                                    });

                                audioOffset = 0;
                                bytesRead = 0;
                            }
                        }
                    }
                }
            }
        }
    }
}
