/*
 * Feeds a five-byte lead-in and then twelve identical MPEG audio frames to AudioParser in 300-byte
 * chunks. It checks that every frame handed to the callback is whole and carries the header's bit
 * rate, sample rate and channel count.
 */
using System.Collections.Generic;
using System.Linq;
using IxsaZo.Streaming;
using Xunit;

namespace IxsaZo.Tests.Core
{
    public class StreamingTests
    {
        // MPEG-1 Layer III, 128 kbps, 44100 Hz, stereo: 417 bytes a frame.
        private static readonly byte[] FrameHeader = { 0xFF, 0xFB, 0x90, 0x64 };

        /// <summary>
        /// Builds count frames of 417 bytes each: the four header bytes followed by 413 copies of
        /// fill.
        /// </summary>
        private static byte[] Frames(int count, byte fill) =>
            Enumerable.Range(0, count).SelectMany(_ => FrameHeader.Concat(Enumerable.Repeat(fill, 413))).ToArray();

        [Fact]
        public void ParserSkipsJunkAndHandsOnWholeMp3FramesAcrossChunks()
        {
            // Five bytes that are no frame come first, so the stream is 5 + 12 × 417 = 5009 bytes,
            // and the loop below makes 17 calls, the last with 209 bytes.
            var stream = new byte[] { 0x49, 0x44, 0x33, 0x00, 0x12 }.Concat(Frames(12, 0x00)).ToArray();
            var frames = new List<AudioFrame>();

            using (var parser = new AudioParser(128))
            {
                // Chunks that cut headers and frame bodies in two.
                for (var offset = 0; offset < stream.Length; offset += 300)
                {
                    parser.ParseAudioBytes(stream, offset, System.Math.Min(300, stream.Length - offset), frames.Add);
                }
            }

            Assert.NotEmpty(frames);
            Assert.All(frames, frame =>
            {
                Assert.Equal(417, frame.Length);
                Assert.Equal(128000, frame.BitRate);
                Assert.Equal(44100, frame.SampleRate);
                Assert.Equal(2, frame.NumberOfChannels);
                Assert.Equal(FrameHeader, frame.Data.Take(4));
            });
        }
    }
}
