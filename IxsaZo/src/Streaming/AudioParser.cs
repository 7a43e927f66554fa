/*
 * Turns a stream of byte chunks of any size into whole audio frames, using a four-state machine
 * whose state is kept across calls. Each ParseAudioBytes call first prepends bytes carried over
 * from the previous call. The parser then lets the content detector choose the format, scans for
 * the frame's sync pattern, reads a fixed-size header and copies the body into the frame's Data.
 * Frames reach the callback only after a run of valid headers has marked the stream as synced, and
 * a rejected header sends the parser back to scanning. The partial frame, its byte count and the
 * carried bytes let one frame span any number of calls.
 */
using System;
using System.IO;
using IxsaZo.Logging;

namespace IxsaZo.Streaming
{
    public sealed class AudioParser : IDisposable
    {
        /// <summary>
        /// Number of consecutive valid headers needed before frames are delivered. With 5, the
        /// first four frames are read and dropped, and the fifth is the first one passed to the
        /// callback.
        /// </summary>
        private const int SyncFramesRequired = 5;

        private readonly Logger logger = LogManager.GetLogger("AudioParser");
        private readonly MemoryStream audioDataStream;
        private readonly int bitRateHint;
        private readonly ContentTypeDetector contentTypeDetector = new ContentTypeDetector();

        private AudioFormat audioFormat;
        private ParserState state;
        private AudioFrame nextAudioFrame;
        /// <summary>
        /// Tail bytes from the previous call that could not yet be matched or parsed; they are
        /// prepended to the next input and then cleared.
        /// </summary>
        private byte[] leftovers;
        /// <summary>
        /// Bytes of nextAudioFrame.Data filled so far, header included.
        /// </summary>
        private int frameBytesRead;
        private int syncCount;
        private bool synced;

        public AudioParser(int bitRateHint)
        {
            this.bitRateHint = bitRateHint;
            this.audioDataStream = new MemoryStream(8192);
            // audioFormat still holds its default Unknown here, so this yields null; a real frame
            // is only created once detection succeeds.
            this.nextAudioFrame = this.CreateAudioFrame();
            this.state = ParserState.DetectingAudioType;
            this.synced = false;
            this.syncCount = SyncFramesRequired;
        }

        public void Dispose()
        {
            if ( this.audioDataStream != null )
                this.audioDataStream.Dispose();
        }

        public void ParseAudioBytes(
            byte[] inputBuffer,
            int inputOffset,
            int inputLength,
            Action<AudioFrame> audioFrameDelegate)
        {
            // The working buffer is the leftovers followed by the new input, e.g. 1 carried byte
            // plus 100 input bytes gives 101 bytes.
            var buffer = new byte[inputLength + (this.leftovers != null ? this.leftovers.Length : 0)];
            if ( this.leftovers != null )
            {
                Array.Copy(this.leftovers, buffer, this.leftovers.Length);
                Array.Copy(inputBuffer, inputOffset, buffer, this.leftovers.Length, inputLength);
                this.leftovers = null;
            }
            else
            {
                Array.Copy(inputBuffer, inputOffset, buffer, 0, inputLength);
            }

            int index = 0;
            while ( index < buffer.Length )
            {
                switch ( this.state )
                {
                    case ParserState.DetectingAudioType:
                        // On success the detector's AudioData replaces the buffer and scanning
                        // restarts at 0. Otherwise the whole chunk is consumed and this class
                        // carries nothing over.
                        if ( contentTypeDetector.ProcessBuffer(buffer) )
                        {
                            this.audioFormat = contentTypeDetector.AudioFormat;
                            buffer = contentTypeDetector.AudioData;
                            index = 0;

                            this.nextAudioFrame = this.CreateAudioFrame();
                            this.state = ParserState.Syncing;
                        }
                        else
                        {
                            index = buffer.Length;
                        }
                        break;
                    case ParserState.Syncing:
                        // Here we look for the 11s in a row sync indicator
                        int syncPoint = MediaParsers.BitTools.FindBitPattern(
                            buffer,
                            this.nextAudioFrame.SyncWord,
                            this.nextAudioFrame.SyncWord,
                            index);
                        if ( syncPoint != -1 )
                        {
                            index = syncPoint;
                            this.state = ParserState.ReadingHeader;
                        }
                        else
                        {
                            // No sync was found, so the last SyncWord.Length - 1 bytes are kept,
                            // letting a pattern split across two calls still match. If the buffer
                            // is shorter than that, the negative offset shrinks the count, e.g.
                            // carrying 2 from a 1-byte buffer becomes carrying 1 from offset 0.
                            int carryCount = this.nextAudioFrame.SyncWord.Length - 1;
                            int carryOffset = buffer.Length - carryCount;
                            if ( carryOffset < 0 )
                            {
                                carryCount += carryOffset;
                                carryOffset = 0;
                            }
                            this.leftovers = new byte[carryCount];
                            Array.Copy(buffer, carryOffset, this.leftovers, 0, carryCount);
                            index = buffer.Length;
                        }
                        break;
                    case ParserState.ReadingHeader:
                        // A header needs HeaderSize bytes from index. If fewer remain, they are
                        // carried to the next call and the state stays ReadingHeader.
                        if ( buffer.Length - index >= this.nextAudioFrame.HeaderSize )
                        {
                            // The length check rejects headers whose computed frame size could not
                            // even hold the header itself.
                            if ( this.nextAudioFrame.ParseHeader(buffer, index, buffer.Length - index)
                                && this.nextAudioFrame.Length >= this.nextAudioFrame.HeaderSize )
                            {
                                this.logger.Trace(
                                    "Read frame header (frame is {0} bytes)",
                                    this.nextAudioFrame.Length);
                                if ( !this.synced )
                                {
                                    // Each accepted header counts toward the sync threshold; once
                                    // synced, the count is no longer touched.
                                    --this.syncCount;
                                    if ( this.syncCount <= 0 )
                                    {
                                        this.logger.Trace("Stream Sync Found");
                                        this.synced = true;
                                    }
                                }
                                // Data is sized for the whole frame now, but only the header is
                                // copied here; ReadingData fills the rest, possibly over several
                                // calls.
                                var data = new byte[this.nextAudioFrame.Length];
                                Array.Copy(buffer, index, data, 0, this.nextAudioFrame.HeaderSize);
                                this.nextAudioFrame.Data = data;
                                index += this.nextAudioFrame.HeaderSize;
                                this.frameBytesRead = this.nextAudioFrame.HeaderSize;
                                this.state = ParserState.ReadingData;
                            }
                            else
                            {
                                // After sync, a bad header only returns to scanning and synced
                                // stays true. Before sync, the run of valid headers starts over
                                // from the full count.
                                if ( this.synced )
                                {
                                    this.state = ParserState.Syncing;
                                    this.logger.Debug("Sync mismatch, re-syncing");
                                }
                                else
                                {
                                    this.syncCount = SyncFramesRequired;
                                    this.state = ParserState.Syncing;
                                }
                                // Stepping one byte past the rejected position keeps the scan from
                                // finding the same sync point again.
                                ++index;
                            }
                        }
                        else
                        {
                            int numLeftover = buffer.Length - index;
                            int offset = index;
                            this.leftovers = new byte[numLeftover];
                            Array.Copy(buffer, offset, this.leftovers, 0, numLeftover);
                            index = buffer.Length;
                        }
                        break;
                    case ParserState.ReadingData:
                        // Copies at most what is left of the frame and at most what the buffer
                        // still holds; a short buffer leaves the frame partly filled for the next
                        // call.
                        int remaining = this.nextAudioFrame.Length - this.frameBytesRead;

                        int copyOffset = index;
                        if ( (remaining + copyOffset) > buffer.Length )
                        {
                            remaining = buffer.Length - copyOffset;
                        }
                        Array.Copy(buffer, copyOffset, this.nextAudioFrame.Data, this.frameBytesRead, remaining);
                        this.frameBytesRead += remaining;
                        index += remaining;

                        // A completed frame is replaced by a fresh one, so the delegate receives
                        // an object the parser no longer writes to. The next header is expected
                        // right after this frame, without rescanning.
                        if ( this.frameBytesRead == this.nextAudioFrame.Length )
                        {
                            this.logger.Trace("Read audio frame ({0} bytes)", this.frameBytesRead);
                            if ( this.synced )
                                audioFrameDelegate(this.nextAudioFrame);

                            this.nextAudioFrame = this.CreateAudioFrame();
                            this.state = ParserState.ReadingHeader;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Maps the detected format to a frame type that carries the bit rate hint; Unknown gives
        /// null.
        /// </summary>
        private AudioFrame CreateAudioFrame()
        {
            AudioFrame frame;
            switch (this.audioFormat)
            {
                case AudioFormat.MP3:
                    frame = new MP3AudioFrame();
                    break;
                case AudioFormat.AAC:
                    frame = new AACAudioFrame();
                    break;
                default:
                    return null;
            }
            frame.BitRateHint = this.bitRateHint;
            return frame;
        }

        public enum AudioFormat
        {
            Unknown,
            AAC,
            MP3
        }

        /// <summary>
        /// The usual order is DetectingAudioType, Syncing, ReadingHeader, ReadingData, then back to
        /// ReadingHeader for each frame; a rejected header returns to Syncing.
        /// </summary>
        private enum ParserState
        {
            DetectingAudioType,
            Syncing,
            ReadingHeader,
            ReadingData
        }
    }
}
