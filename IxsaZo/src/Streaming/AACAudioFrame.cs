/*
 * Parses a 7-byte AAC frame header to fill in the sample rate, channel count, frame length, bit
 * rate and duration for the AudioFrame base. It can also rebuild a 2-byte decoder configuration
 * from the parsed fields. ParseHeader rejects the frame as soon as any field falls outside its
 * table's valid range. It must succeed before AudioSpecificConfig is read, because until then
 * channelsIndex is 0 and that property throws.
 */
using System;
using System.Linq;

namespace IxsaZo.Streaming
{
	public class AACAudioFrame : AudioFrame
	{
		private const int SyncValue = 0xFFF;
		private const int SamplesPerBlock = 1024;

		private static readonly byte[] SyncBytes = {
			0xFF,
			0xF0
		};

		private static readonly int[] SampleRateTable = {
			96000,
			88200,
			64000,
			48000,
			44100,
			32000,
			24000,
			22050,
			16000,
			12000,
			11025,
			8000,
			7350,
			0,
			0,
			-1
		};

		private static readonly int[] NumberOfChannelsTable = {
			0,
			1,
			2,
			3,
			4,
			5,
			6,
			8,
			0,
			0,
			0,
			0,
			0,
			0,
			0,
			0
		};

		private int objectType;
		private int channelsIndex;
		private int sampleRateIndex;

		public AACAudioFrame() : base()
		{
		}

		public override int HeaderSize { get { return 7; } }
		public override byte[] SyncWord { get { return SyncBytes; } }
		public override string FormatName { get { return "AAC"; } }

		public byte[] AudioSpecificConfig
		{
			get
			{
				if (channelsIndex == 0)
					throw new NotImplementedException("PCE based channel configs not supported");

				var result = new byte[2];
				// Packs 5 bits of object type, 4 bits of sample-rate index and 4 bits of channel
				// index. For example, object type 2, index 4 and channels 2 give the bytes 0x12
				// 0x10.
				result [0] = (byte)((objectType & 0x1F) << 3 | ((sampleRateIndex >> 1) & 0x07));
				result [1] = (byte)((sampleRateIndex & 0x1) << 7 | (channelsIndex & 0xF) << 3);
				return result;
			}
		}

		public override bool ParseHeader (byte[] buffer, int offset, int length)
		{
			var bytes = buffer.Skip (offset).Take (HeaderSize).ToArray ();

			var syncWord = MediaParsers.BitTools.MaskBits (bytes, 0, 12);
			if (syncWord != SyncValue)
				return false;
			
			// The 2-bit field holds the object type minus one, so a field value of 1 gives 2.
			this.objectType = MediaParsers.BitTools.MaskBits (bytes, 16, 2) + 1;
			this.sampleRateIndex = MediaParsers.BitTools.MaskBits (bytes, 18, 4);
			if (sampleRateIndex < 0 || sampleRateIndex > 15)
				return false;

			SampleRate = SampleRateTable [sampleRateIndex];
			if ((SampleRate) <= 0)
				return false;

			this.channelsIndex = MediaParsers.BitTools.MaskBits (bytes, 23, 3);
			if (channelsIndex < 1 || channelsIndex > 7)
				return false;

			NumberOfChannels = NumberOfChannelsTable [channelsIndex];
			if (NumberOfChannels < 1)
				return false;
			
			Length = MediaParsers.BitTools.MaskBits (bytes, 30, 13);
			var numFrames = MediaParsers.BitTools.MaskBits (bytes, 54, 2) + 1;

			// Example: a length of 371 bytes at 44100 Hz with one block gives 371*8*44100/1024 =
			// 127821 bit/s, and a duration of 10,000,000*1024/44100 = 232199 ticks, about 23 ms.
			BitRate = Length * 8 * SampleRate / (numFrames * SamplesPerBlock);
			Duration = new TimeSpan (TimeSpan.TicksPerSecond * numFrames * SamplesPerBlock / SampleRate);

			return true;
		}
	}
}
