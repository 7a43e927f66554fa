/*
 * Tests membership in a Bloom filter loaded through data-contract serialization: true means the
 * key may be in the set, and false means it is not.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace IxsaZo.Support
{
	[DataContract]
	public class BloomFilter
	{
		[DataMember(Name = "size")]
		public uint Size { get; set; }

		[DataMember(Name = "hashes")]
		public int Hashes { get; set; }

		[DataMember(Name = "seed")]
		public uint Seed { get; set; }

		private BitArray bits;
		private uint[] bitInts;

		[DataMember(Name = "bits")]
		public uint[] Bits
		{
			get
			{
				return bitInts;
			}
			set
			{
				bitInts = value;
				// Each uint becomes 32 bits in the BitArray, lowest bit first, so bit n lies in
				// word n / 32.
				bits = value == null ? null : new BitArray( value.Select( v => (int)v ).ToArray() );
			}
		}

		public bool Test(string key)
		{
			if (bits == null || Size == 0 || Hashes == 0)
				return false;

			// With Seed 7 and Hashes 2, key "a" hashes "a:7" and "a:8" with CRC-32 over their
			// ASCII bytes; each hash modulo Size picks a bit, and every chosen bit must be set.
			return Enumerable
                .Range(0, Hashes)
				.Select(index => key + ":" + (Seed + index).ToString())
				.Select( seededKey =>
				         {
				             var crc32Hasher = new Tests.ThirdParty.Crc32();
							 crc32Hasher.ComputeHash( Encoding.ASCII.GetBytes( seededKey ) );
	                         return crc32Hasher.CrcValue;
				         } )
				.Select( hash => hash % Size )
				.All(index => bits.Get((int)index));
		}

	}
}
