/*
 * Decodes a four-byte MPEG audio frame header into version, layer, bit rate, sample rate, channel
 * count, frame length and duration. ParseHeader reads each bit field in turn and rejects the
 * header as soon as a field is reserved or out of range. The Compute helpers then turn the stored
 * indexes into values through the lookup tables. Later steps depend on earlier ones: bit rate
 * needs version and layer, and frame size and duration need bit rate and sample rate. Properties
 * set before a rejection keep their values.
 */
using System;
using System.Linq;
using MediaParsers;

namespace IxsaZo.Streaming
{
    public class MP3AudioFrame : AudioFrame
    {
        /// <summary>
        /// The header's first 11 bits must all be set; SyncBytes holds the same leading bits as
        /// bytes for the parser's scan.
        /// </summary>
        private const int SyncValue = 0x7ff;
        private static readonly byte[] SyncBytes = { 0xFF, 0xe0 };

        /// <summary>
        /// Rows are version 1 layers 1, 2 and 3, then versions 2/3 layer 1, then versions 2/3
        /// layers 2 and 3. The column is the bit rate index, and values are multiplied by 1000 when
        /// read.
        /// </summary>
        private static readonly int[,] BitrateTable =
        {
            { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
            { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
            { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },
            { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
            { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
        };

        /// <summary>
        /// Rows are versions 1, 2 and 3 and the column is the sample rate index, so index 3 falls
        /// outside the table and is rejected.
        /// </summary>
        private static readonly int[,] SamplingRateTable = 
        {
            { 44100, 48000, 32000 },
            { 22050, 24000, 16000 },
            { 11025, 12000, 8000 },
        };

        public override int HeaderSize
        {
            get { return 4; }
        }

        public override byte[] SyncWord
        {
            get { return SyncBytes; }
        }

        public override string FormatName
        {
            get { return "MP3"; }
        }

        public int Version { get; private set; }
        public int Layer { get; private set; }
        public int BitRateIndex { get; private set; }
        public int SampleRateIndex { get; private set; }
        public int Padding { get; private set; }

        public override bool ParseHeader(byte[] buffer, int offset, int length)
        {
            // Works on a copy of the four header bytes starting at offset.
            var headerBuffer = buffer.Skip(offset).Take(this.HeaderSize).ToArray();

            if (BitTools.MaskBits(headerBuffer, 0, 11) != SyncValue)
                return false;

            this.Version = ParseVersion(headerBuffer);
            if (this.Version < 0)
                return false;

            this.Layer = ParseLayer(headerBuffer);
            if (this.Layer < 0)
                return false;

            this.BitRateIndex = BitTools.MaskBits(headerBuffer, 16, 4);
            // Index 15 has no table column. Index 0 passes here but maps to 0 and then fails the
            // bit rate check.
            if (this.BitRateIndex >= 15)
                return false;

            this.SampleRateIndex = BitTools.MaskBits(headerBuffer, 20, 2);

            this.Padding = BitTools.MaskBits(headerBuffer, 22, 1);

            this.BitRate = this.ComputeBitRate();
            if (this.BitRate <= 0)
                return false;

            this.SampleRate = this.ComputeSampleRate();
            if (this.SampleRate < 0)
                return false;

            this.NumberOfChannels = ParseChannels(headerBuffer);
            if (this.NumberOfChannels < 0)
                return false;

            this.Length = this.ComputeFrameSize();
            if (this.Length < this.HeaderSize)
                return false;

            // Duration is in 100 ns ticks, e.g. 1152 samples at 44100 Hz gives 11520000000 / 44100
            // = 261224 ticks, about 26.1 ms.
            this.Duration = new TimeSpan(10000000L * this.ComputeSamplesPerFrame() / this.SampleRate);

            return true;
        }

        private static int ParseVersion(byte[] frameHeader)
        {
            // In the two-bit version field, 3 is version 1, 2 is version 2, 0 is version 3, and 1
            // is rejected.
            switch (BitTools.MaskBits(frameHeader, 11, 2))
            {
                case 3:
                    return 1;
                case 2:
                    return 2;
                case 0:
                    return 3;
            }
            return -1;
        }

        private static int ParseLayer(byte[] frameHeader)
        {
            // The two-bit layer field maps 3, 2 and 1 to layers 1, 2 and 3; 0 is rejected.
            switch (BitTools.MaskBits(frameHeader, 13, 2))
            {
                case 3:
                    return 1;
                case 2:
                    return 2;
                case 1:
                    return 3;
            }
            return -1;
        }

        private static int ParseChannels(byte[] frameHeader)
        {
            // Field value 3 means one channel; every other value is treated as two.
            switch (BitTools.MaskBits(frameHeader, 24, 2))
            {
                case 3:
                    return 1;
                case 2:
                    return 2;
                case 1:
                    return 2;
                case 0:
                    return 2;
            }
            return -1;
        }

        /// <summary>
        /// Layer 1 counts four-byte slots, e.g. 32000 bit/s at 44100 Hz gives 12 * 32000 / 44100 =
        /// 8, so (8 + padding) * 4 = 32 or 36 bytes. Layers 2 and 3 use 144 for version 1 or layer
        /// 2 and 72 otherwise, e.g. version 1 layer 3 at 128000 bit/s and 44100 Hz gives 18432000 /
        /// 44100 = 417, plus padding.
        /// </summary>
        private int ComputeFrameSize()
        {
            switch (this.Layer)
            {
                case 1:
                    return ((12 * this.BitRate / this.SampleRate) + this.Padding) * 4;
                case 2:
                case 3:
                    return ((this.Version == 1 || this.Layer == 2 ? 144 : 72) * this.BitRate / this.SampleRate) + this.Padding;
            }  
            return -1; // Invalid layer
        }

        private int ComputeBitRate()
        {
            // An unknown version or layer yields -2, and an index past the row yields -1 through
            // the caught exception; both fail the caller's check.
            try
            {
                switch (this.Version)
                {
                    case 1:
                        switch (this.Layer)
                        {
                            case 1:
                                return BitrateTable[0, this.BitRateIndex] * 1000;
                            case 2:
                                return BitrateTable[1, this.BitRateIndex] * 1000;
                            case 3:
                                return BitrateTable[2, this.BitRateIndex] * 1000;
                            default:
                                return -2;
                        }
                    case 2:
                    case 3:
                        switch (this.Layer)
                        {
                            case 1:
                                return BitrateTable[3, this.BitRateIndex] * 1000;
                            case 2:
                            case 3:
                                return BitrateTable[4, this.BitRateIndex] * 1000;
                            default:
                                return -2;
                        }
                    default:
                        return -2;
                }
            }
            catch (IndexOutOfRangeException)
            {
                return -1; // Invalid bit rate index
            }
        }

        private int ComputeSampleRate()
        {
            // Returns -1 for an unknown version, or for index 3, which lies past the three
            // columns.
            try
            {
                switch (this.Version)
                {
                    case 1:
                        return SamplingRateTable[0, this.SampleRateIndex];
                    case 2:
                        return SamplingRateTable[1, this.SampleRateIndex];
                    case 3:
                        return SamplingRateTable[2, this.SampleRateIndex];
                }
                return -1;
            }
            catch (IndexOutOfRangeException)
            {
                return -1;  // Invalid sampling rate index
            }
        }

        /// <summary>
        /// Samples per frame, used for Duration. ParseHeader has already rejected unknown versions
        /// and layers before calling this, so the -1 fallback is not reached from there.
        /// </summary>
        private long ComputeSamplesPerFrame()
        {
            switch (this.Version)
            {
                case 1:
                    switch (this.Layer)
                    {
                        case 1:
                            return 384;
                        case 2:
                        case 3:
                            return 1152;
                    }
                    break;
                case 2:
                case 3:
                    switch (this.Layer)
                    {
                        case 1:
                            return 384;
                        case 2:
                            return 1152;
                        case 3:
                            return 576;
                    }
                    break;
            }
            return -1;
        }

    }
}
