/*
 * Defines the shared shape of a parsed compressed-audio frame. Subclasses supply the header size,
 * the sync pattern and the header parsing, which fill the protected-set stream properties, while
 * equality and hashing depend only on the raw Data bytes.
 */
using System;
using System.Linq;

namespace IxsaZo.Streaming
{
    public abstract class AudioFrame : IEquatable<AudioFrame>
    {
        public abstract int HeaderSize { get; }
        public abstract byte[] SyncWord { get; }
        public abstract string FormatName { get; }

        public int Length { get; protected set; }
        public int NumberOfChannels { get; protected set; }
        public int SampleRate { get; protected set; }
        public int BitRate { get; protected set; }
        public TimeSpan Duration { get; protected set; }

        public byte[] Data { get; set; }
        public int BitRateHint { get; set; }

        /// <summary>
        /// Recomputed from Data on every read, so it always reflects the current bytes.
        /// </summary>
        public uint CRC32 
        { 
            get
            {
                var crc32 = new Tests.ThirdParty.Crc32();
                crc32.ComputeHash(Data);
                return crc32.CrcValue;
            }
        }

        protected AudioFrame()
        {
            // Empty constructor
        }

        public abstract bool ParseHeader(byte[] buffer, int offset, int length);

        /// <summary>
        /// Two frames match when both Data arrays are null or both hold the same bytes; header
        /// fields are ignored.
        /// </summary>
        public bool Equals(AudioFrame other)
        {
            if ( Data != null && other.Data != null )
                return Data.SequenceEqual(other.Data);
            else if ( Data == null && other.Data == null )
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            AudioFrame other = obj as AudioFrame;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Hashes the checksum of Data, so frames with equal content hash alike; null Data hashes
        /// to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (Data != null ? (int) CRC32 : 0);
        }

    }
}
