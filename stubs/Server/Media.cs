// Audio and images as the service's CDN and Icecast servers would send them: silent MPEG-1
// Layer III frames (a valid frame whose side info is all zero decodes to silence), with ICY
// metadata interleaved when the request asks for it, and plain one-colour PNG images.
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO.Compression;
using System.IO.Hashing;
using System.Text;

namespace IxsaZo.Server;

public static class Media
{
    const int MetaInt = 8192;
    const double FrameSeconds = 1152 / 44100.0;
    static readonly int[] Bitrates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };

    /// <summary>One mono 44.1 kHz frame at the MPEG bitrate nearest to kbps.</summary>
    static byte[] SilentFrame(int kbps)
    {
        var index = Enumerable.Range(1, Bitrates.Length - 1).MinBy(i => Math.Abs(Bitrates[i] - kbps));
        var frame = new byte[144 * Bitrates[index] * 1000 / 44100];
        frame[0] = 0xFF;
        frame[1] = 0xFB; // MPEG-1, Layer III, no CRC
        frame[2] = (byte)(index << 4); // 44.1 kHz, no padding
        frame[3] = 0xC4; // mono, original
        return frame;
    }

    /// <summary>
    /// Sends silent audio of the given length (endless when null; then paced in real time, as a
    /// live stream is) with "StreamTitle='...';" every MetaInt bytes if the request has
    /// Icy-MetaData: 1.
    /// </summary>
    public static async Task SendAudio(HttpContext context, int kbps, TimeSpan? length, string name, Func<string> title)
    {
        var frame = SilentFrame(kbps);
        var icy = context.Request.Headers["Icy-MetaData"] == "1";
        var response = context.Response;
        response.ContentType = "audio/mpeg";
        response.Headers["icy-name"] = name;
        response.Headers["icy-br"] = kbps.ToString();
        var frames = length.HasValue ? (long)Math.Ceiling(length.Value.TotalSeconds / FrameSeconds) : long.MaxValue;
        if (icy) response.Headers["icy-metaint"] = MetaInt.ToString();
        else if (length.HasValue) response.ContentLength = frames * frame.Length;
        if (HttpMethods.IsHead(context.Request.Method)) return;

        const int FramesPerChunk = 38; // about a second
        var chunk = Enumerable.Repeat(frame, FramesPerChunk).SelectMany(f => f).ToArray();
        var clock = Stopwatch.StartNew();
        var untilMeta = MetaInt;
        var token = context.RequestAborted;
        try
        {
            for (long sent = 0; sent < frames && !token.IsCancellationRequested; sent += FramesPerChunk)
            {
                var bytes = (int)Math.Min(FramesPerChunk, frames - sent) * frame.Length;
                for (var offset = 0; offset < bytes;)
                {
                    var count = icy ? Math.Min(untilMeta, bytes - offset) : bytes - offset;
                    await response.Body.WriteAsync(chunk.AsMemory(offset, count), token);
                    offset += count;
                    if (icy && (untilMeta -= count) == 0)
                    {
                        await response.Body.WriteAsync(Metadata(title()), token);
                        untilMeta = MetaInt;
                    }
                }
                // A live stream runs a few seconds ahead of real time, no more.
                var ahead = (sent + FramesPerChunk) * FrameSeconds - clock.Elapsed.TotalSeconds - 3;
                if (!length.HasValue && ahead > 0) await Task.Delay(TimeSpan.FromSeconds(ahead), token);
            }
        }
        catch (Exception e) when (e is OperationCanceledException or IOException)
        {
            // The listener went away.
        }
    }

    static byte[] Metadata(string title)
    {
        var text = Encoding.UTF8.GetBytes($"StreamTitle='{title.Replace("'", "’")}';");
        var blocks = (text.Length + 15) / 16;
        var metadata = new byte[1 + blocks * 16];
        metadata[0] = (byte)blocks;
        text.CopyTo(metadata, 1);
        return metadata;
    }

    /// <summary>A PNG of one colour, chosen by the image's name.</summary>
    public static byte[] Png(string name, int width, int height)
    {
        var colour = BitConverter.GetBytes(Crc32.HashToUInt32(Encoding.UTF8.GetBytes(name)) | 0x808080);
        var row = new byte[1 + width * 3];
        for (var x = 0; x < width; x++) Array.Copy(colour, 0, row, 1 + x * 3, 3);
        var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, leaveOpen: true))
        {
            for (var y = 0; y < height; y++) zlib.Write(row);
        }

        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8; // bit depth
        header[9] = 2; // RGB
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void Chunk(Stream png, string type, byte[] data)
    {
        var typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var number = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
        png.Write(number);
        png.Write(typeAndData);
        BinaryPrimitives.WriteUInt32BigEndian(number, Crc32.HashToUInt32(typeAndData));
        png.Write(number);
    }
}
