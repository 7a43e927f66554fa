// Replacement for the vendored Tests.ThirdParty.Crc32: hands on to System.IO.Hashing's CRC-32 (IEEE).
namespace Tests.ThirdParty
{
    public class Crc32
    {
        public uint CrcValue { get; private set; }

        public byte[] ComputeHash(byte[] buffer)
        {
            CrcValue = System.IO.Hashing.Crc32.HashToUInt32(buffer);
            return System.BitConverter.GetBytes(CrcValue);
        }
    }
}
