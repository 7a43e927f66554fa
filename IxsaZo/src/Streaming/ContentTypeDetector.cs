/*
 * Decides whether a byte stream is AAC in ADTS framing or MPEG audio by stepping two separate
 * state machines over each byte, while keeping a copy of every byte received. ProcessBuffer
 * appends the caller's chunk to a growing store, checks the size limit, then feeds the chunk's
 * bytes one at a time to both detectors. Each detector cycles through syncing, header and body
 * states, and it counts only frames that follow each other with no gap. When exactly one detector
 * reports a match, AudioFormat and AudioData are set. If both match on the same byte, both are
 * replaced. Callers keep passing chunks until ProcessBuffer returns true or throws.
 */
using System;
using System.IO;
using IxsaZo.Logging;
using static IxsaZo.Streaming.AudioParser;

namespace IxsaZo.Streaming
{
    /// <summary>
    /// Buffers incoming bytes and runs AAC (ADTS) and MP3 detectors side by side. The first
    /// detector to see RequiredFrames frames back to back decides the format.
    /// </summary>
    public class ContentTypeDetector
    {
        readonly Logger logger = LogManager.GetLogger("ContentTypeDetector");
        /// <summary>
        /// These two fields are not readonly because an ambiguous match replaces both detectors
        /// with fresh instances partway through a buffer.
        /// </summary>
        private  AACDetector aacDetector = new AACDetector();
        private  MP3Detector mp3Detector = new MP3Detector();
        /// <summary>
        /// This grows with every call and is never trimmed, and its length is what the search limit
        /// is measured against.
        /// </summary>
        readonly MemoryStream storedBytes = new MemoryStream();

        /// <summary>
        /// A frame body longer than this is treated as a bad header, and the detector goes back to
        /// syncing.
        /// </summary>
        const int MaxFrameSize = 32767;
        /// <summary>
        /// This is how many complete, back-to-back frames a detector must pass before its next sync
        /// word counts as a match.
        /// </summary>
        const int RequiredFrames = 4;
        /// <summary>
        /// Five maximum-size frames: 5 * 32767 = 163835 bytes.
        /// </summary>
        const int MaxSearchSize = 163835;

        public ContentTypeDetector()
        {
            // AudioFormat stays Unknown and AudioData stays null until ProcessBuffer returns true.
            AudioFormat = AudioFormat.Unknown;
        }

        public AudioFormat AudioFormat { get; private set; }
        public byte[] AudioData { get; private set; }

        /// <summary>
        /// Returns true once the format is known. AudioData then holds every byte passed in so far,
        /// including any leading junk. The size limit is checked before the new buffer is scanned,
        /// so the buffer that crosses it is never searched.
        /// </summary>
        public bool ProcessBuffer(byte[] buffer)
        {
            // The whole chunk is stored before it is scanned, so when a match comes partway
            // through, AudioData still holds the rest of this chunk.
            storedBytes.Write(buffer,0,buffer.Length);

            // For example, with 4096-byte chunks, 39 chunks make 159744 bytes and pass, while the
            // 40th brings the total to 163840 and throws.
            if (storedBytes.Length > MaxSearchSize)
                    throw new Exception(string.Format("Couldn't find MP3 or AAC frames before hitting parse limit of {0} bytes.", MaxSearchSize));

            // Detector state carries over between calls, so a frame may span two buffers.
            foreach (var b in buffer)
            {
                var aacSynced = aacDetector.ProcessByte(b);
                var mpegSynced = mp3Detector.ProcessByte(b);

                // A match on the same byte is ambiguous, so both detectors start over. An ADTS
                // sync word also passes the MP3 mask, since 0xF0 & 0xE0 == 0xE0. Bytes already
                // stored are kept.
                if (aacSynced && mpegSynced)
                {
                    logger.Debug("Both AAC & MP3 detected, redetecting");
                    // The new detectors count bytes from zero again, so a later
                    // JunkLeaderByteCount is measured from this point and not from the start of
                    // storedBytes.
                    aacDetector = new AACDetector();
                    mp3Detector = new MP3Detector();
                }
                else if (aacSynced || mpegSynced)
                {
                    int junkBytes;

                    // Only one detector can be true here, because the both-true case was handled
                    // above.
                    if (aacSynced)
                    {
                        AudioFormat = AudioFormat.AAC;
                        junkBytes = aacDetector.JunkLeaderByteCount;
                    }
                    else
                    {
                        AudioFormat = AudioFormat.MP3;
                        junkBytes = mp3Detector.JunkLeaderByteCount;
                    }

                    // The junk count is only logged, and AudioData is not trimmed by it.
                    logger.Debug("Found {0} (after {1} bytes of garbage)", AudioFormat, junkBytes);
                    AudioData = storedBytes.ToArray();
                    return true;
                }
            }

            // storedBytes.Length is a long, so the product cannot overflow. For example, 81920
            // stored bytes give 8192000 / 163835 = 50%.
            logger.Debug("Detecting audio format.. {0}%", (storedBytes.Length * 100) / MaxSearchSize);
            return false;
        }

        /// <summary>
        /// ADTS frames start with a 12-bit sync word 0xFFF followed by a 7-byte header.
        /// </summary>
        class AACDetector
        {
            const int AdtsHeaderSize = 7;
            const byte SyncWordH = 0xFF;
            const byte SyncWordL = 0xF0;

            readonly Logger logger = LogManager.GetLogger("ContentTypeDetector.AACDetector");
            readonly byte[] header = new byte[AdtsHeaderSize];

            /// <summary>
            /// syncH is set when the previous byte was 0xFF and the current byte may complete the
            /// sync word.
            /// </summary>
            bool syncH;
            /// <summary>
            /// This counts the complete frames in the current unbroken run.
            /// </summary>
            int framesFound;
            /// <summary>
            /// This is the number of header bytes filled so far.
            /// </summary>
            int read;
            /// <summary>
            /// It is left at its default, Syncing, the first member of State.
            /// </summary>
            State state;
            /// <summary>
            /// These are the body bytes still to skip in the current frame.
            /// </summary>
            int frameToRead;
            int leadBytes;
            /// <summary>
            /// This counts every byte this instance has seen in any state, and leadBytes is copied
            /// from it.
            /// </summary>
            int totalRead;

            public AACDetector()
            {
                logger.Debug("Syncing (need {0})", RequiredFrames);
            }

            public int JunkLeaderByteCount
            {
                get { return leadBytes; }
            }

            /// <summary>
            /// Returns true on the sync word that follows RequiredFrames complete frames, so a
            /// match needs four whole frames plus the start of a fifth.
            /// </summary>
            public bool ProcessByte(byte inputByte)
            {
                totalRead++;

                switch (state)
                {
                    case State.Syncing:

                        if (!syncH)
                        {
                            syncH = inputByte == SyncWordH;
                            if (syncH)
                            {
                                header[0] = (byte)(inputByte & 0xFF);
                            }
                            else
                            {
                                framesFound = 0;
                                // leadBytes counts every byte up to and including the last one
                                // that broke sync.
                                leadBytes = totalRead;
                            }
                        }
                        else
                        {
                            // This checks the top four bits of the second byte, so 0xF1 passes and
                            // 0xE1 fails. A second 0xFF also passes, so a run of 0xFF bytes is
                            // taken as a sync word and left to the frame length check.
                            if ((inputByte & SyncWordL) == SyncWordL)
                            {
                                header[1] = (byte)(inputByte & 0xFF);
                                state = State.ReadingHeader;
                                // Two of the seven header bytes are already in place.
                                read = 2;
                                syncH = false;

                                if (framesFound == RequiredFrames)
                                {
                                    logger.Debug("Synced ({0}/{1})", framesFound, RequiredFrames);
                                    return true;
                                }

                                logger.Debug("Reading header ({0}/{1})", framesFound, RequiredFrames);
                            }
                            else
                            {
                                // This is logged only when a run of frames is actually lost.
                                if (framesFound > 0)
                                {
                                    logger.Debug("Sync failed, starting over");
                                }

                                framesFound = 0;
                                leadBytes = totalRead;
                                syncH = inputByte == SyncWordH;
                                if (syncH)
                                {
                                    header[0] = (byte)(inputByte & 0xFF);
                                }
                            }
                        }
                        break;

                    case State.ReadingHeader:
                        // read runs from 2 to 6 here, filling header[2] through header[6].
                        header[read] = (byte)(inputByte & 0xFF);
                        read += 1;

                        if (read == AdtsHeaderSize)
                        {
                            // The 13-bit frame_length takes the low 2 bits of header[3], all of
                            // header[4] and the top 3 bits of header[5], and it includes the
                            // header. For example, 0, 0x20 and 0x1F give 256, leaving a 249-byte
                            // body.
                            frameToRead = (((header[3] & 0xFF) & 0x3)   << 11 |
                                           ((header[4] & 0xFF))         << 3  |
                                           ((header[5] & 0xFF) >> 5 & 0x7)    ) - AdtsHeaderSize;

                            // A frame_length of 7 or less leaves no body and is rejected. The
                            // bytes already taken for the header are not rescanned for a sync
                            // word, and searching resumes with the next byte.
                            if (frameToRead <= 0 || frameToRead > MaxFrameSize)
                            {
                                logger.Debug("Header parsing failed, re-syncing");
                                framesFound = 0;
                                state = State.Syncing;
                                leadBytes = totalRead;
                            }
                            else
                            {
                                // framesFound is not increased until the whole body has been
                                // skipped.
                                state = State.ReadingBody;
                                logger.Debug("Reading body ({0}/{1}) {2} bytes", framesFound, RequiredFrames, frameToRead);
                            }
                        }
                        break;

                    case State.ReadingBody:
                        // After the last body byte, the very next byte must begin a sync word, so
                        // frames count only when they are contiguous.
                        frameToRead -= 1;
                        if (frameToRead == 0)
                        {
                            state = State.Syncing;
                            // For example, a 256-byte frame counts here after its 2 sync bytes, 5
                            // more header bytes and 249 body bytes.
                            framesFound += 1;

                            // Once the count is reached nothing is logged here, and the match is
                            // reported on the following sync word.
                            if (framesFound != RequiredFrames)
                            {
                                logger.Debug("Syncing ({0}/{1})", framesFound, RequiredFrames);
                            }
                        }
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Same state machine for MPEG audio: 11-bit sync word 0xFFE, a 4-byte header, and the
        /// frame length taken from MP3AudioFrame.
        /// </summary>
        class MP3Detector
        {
            const int MpegHeaderSize = 4;
            const byte SyncWordH = 0xFF;
            const byte SyncWordL = 0xE0;

            readonly Logger logger = LogManager.GetLogger("ContentTypeDetector.MP3Detector");
            readonly byte[] header = new byte[MpegHeaderSize];
            /// <summary>
            /// One parser instance is reused for every header this detector checks.
            /// </summary>
            readonly MP3AudioFrame mp3AudioFrame = new MP3AudioFrame();

            bool syncH=false;
            int framesFound=0;
            int read=0;
            State state=State.Syncing;
            int frameToRead=0;
            int leadBytes=0;
            int totalRead=0;

            public MP3Detector()
            {
                logger.Debug("Syncing (need {0})", RequiredFrames);
            }

            public int JunkLeaderByteCount
            {
                get { return leadBytes; }
            }

            public bool ProcessByte(byte inputByte)
            {
                totalRead++;

                switch (state)
                {
                    case State.Syncing:

                        if (!syncH)
                        {
                            syncH = inputByte == SyncWordH;
                            if (syncH)
                            {
                                header[0] = (byte)(inputByte & 0xFF);
                            }
                            else
                            {
                                framesFound = 0;
                                leadBytes = totalRead;
                            }
                        }
                        else
                        {
                            // This checks the top three bits of the second byte, so 0xFB passes
                            // and 0xDB fails.
                            if ((inputByte & SyncWordL) == SyncWordL)
                            {
                                header[1] = (byte)(inputByte & 0xFF);
                                state = State.ReadingHeader;
                                read = 2;
                                syncH = false;

                                if (framesFound == RequiredFrames)
                                {
                                    logger.Debug("Synced ({0}/{1})", framesFound, RequiredFrames);
                                    return true;
                                }

                                logger.Debug("Reading header ({0}/{1})", framesFound, RequiredFrames);
                            }
                            else
                            {
                                if (framesFound > 0)
                                {
                                    logger.Debug("Sync failed, starting over");
                                }

                                framesFound = 0;
                                leadBytes = totalRead;
                                syncH = inputByte == SyncWordH;
                                if (syncH)
                                {
                                    header[0] = (byte)(inputByte & 0xFF);
                                }
                            }
                        }
                        break;

                    case State.ReadingHeader:
                        header[read] = (byte)(inputByte & 0xFF);
                        read += 1;

                        if (read == MpegHeaderSize)
                        {
                            // MP3AudioFrame decides whether the four bytes form a valid header. A
                            // rejected header sends the detector back to syncing with the next
                            // byte, and the header bytes are not rescanned.
                            if (mp3AudioFrame.ParseHeader(header, 0, MpegHeaderSize))
                            {
                                // Length includes the 4 header bytes, so only the remainder is
                                // skipped as body.
                                frameToRead = mp3AudioFrame.Length - MpegHeaderSize;

                                if (frameToRead < 0 || frameToRead > MaxFrameSize)
                                {
                                    logger.Debug("Header parsing failed, re-syncing");
                                    framesFound = 0;
                                    state = State.Syncing;
                                }
                                else
                                {
                                    state = State.ReadingBody;
                                    logger.Debug("Reading body ({0}/{1}) {2} bytes", framesFound, RequiredFrames, frameToRead);
                                }
                            }
                            else
                            {
                                logger.Debug("Header parsing failed, re-syncing");
                                framesFound = 0;
                                state = State.Syncing;
                            }
                        }

                        break;

                    case State.ReadingBody:
                        
                        // This counts contiguous frames in the same way as the AAC body state.
                        frameToRead -= 1;
                        if (frameToRead == 0)
                        {
                            state =State.Syncing;
                            framesFound += 1;

                            if (framesFound != RequiredFrames)
                            {
                                logger.Debug("Syncing ({0}/{1})", framesFound, RequiredFrames);
                            }
                        }

                        break;
                }

                return false;
            }
        }

        /// <summary>
        /// Shared by both detectors.
        /// </summary>
        enum State
        {
            /// <summary>
            /// Syncing must stay the first member, because AACDetector leaves its state field at
            /// the default value.
            /// </summary>
            Syncing, ReadingHeader, ReadingBody
        }
    }
}
