/*
 * Every member takes the lock on this buffer, and nested calls such as RemoveNext into RemoveAt
 * re-enter it on the same thread, so the totals, the list and the metadata change together. Each
 * path that inserts or drops a frame goes through AudioFrameAdded or AudioFrameRemoved. These keep
 * the byte and duration totals in step and drop a frame's metadata once no copy of that frame
 * remains; Clear zeroes everything directly instead.
 */
using System;
using System.Collections.Generic;

namespace IxsaZo.Streaming
{
	/// <summary>
	/// A frame buffer which automatically tracks the number of bytes currently buffered. This will
	/// throw an exception if too much data is added in hopes that it will get cleaned up at a
	/// higher level.
	/// </summary>
	public sealed class AudioBuffer : IList<AudioFrame>
	{
		/// <summary>
		/// Metadata is keyed by frame instance and removed once that frame leaves the buffer.
		/// </summary>
		private readonly IDictionary<AudioFrame, string> frameMetadata;
		private readonly IList<AudioFrame> buffer;

		/// <summary>
		/// Checked against the running byte total after each add. With a 1000-byte limit and 900
		/// bytes buffered, a 100-byte frame fits exactly, but a 150-byte frame makes 1050 and
		/// throws.
		/// </summary>
		private readonly long maximumSize;

		private TimeSpan bufferedDuration;
		private long bufferedBytes;

		public AudioBuffer (long maximumSize)
		{
			this.buffer = new List<AudioFrame> ();
			this.frameMetadata = new Dictionary<AudioFrame, string> ();

			this.bufferedDuration = new TimeSpan (0);
			this.bufferedBytes = 0;
			this.maximumSize = maximumSize;
		}

		public TimeSpan BufferedDuration
		{
			get
			{
				lock (this)
				{
					return new TimeSpan (bufferedDuration.Ticks);
				}
			}
		}

		public long BufferedBytes
		{
			get
			{
				lock (this)
				{
					return bufferedBytes;
				}
			}
		}

		public int Count
		{
			get
			{
				lock (this)
				{
					return buffer.Count;
				}
			}
		}

		public bool IsReadOnly
		{
			get
			{
				lock (this)
				{
					return buffer.IsReadOnly;
				}
			}
		}

		public AudioFrame this [int index]
		{
			get
			{
				lock (this)
				{
					return buffer [index];
				}
			}

			set
			{
				lock (this)
				{
					// Reading the old item first lets its totals be subtracted. An out-of-range
					// index is caught here, but the assignment below still throws.
					AudioFrame oldItem = null;
					try
					{
						oldItem = this [index];
					}
					catch (Exception)
					{
					}

					buffer [index] = value;

					// Removal runs after the replacement so that the metadata check sees the new
					// contents.
					if (oldItem != null)
						AudioFrameRemoved (oldItem);

					if (value != null)
						AudioFrameAdded (value);
				}
			}
		}

		public AudioFrame RemoveNext (out string metadata)
		{
			lock (this)
			{
				// Metadata is read before removal because removing the last copy of a frame
				// deletes its entry.
				metadata = null;
				if (buffer.Count > 0)
					frameMetadata.TryGetValue (buffer [0], out metadata);
				var frame = RemoveNext ();

				return frame;
			}
		}

		public AudioFrame RemoveNext ()
		{
			lock (this)
			{
				if (buffer.Count > 0)
				{
					var item = this [0];
					RemoveAt (0);
					return item;
				}

				return null;
			}
		}

		public int IndexOf (AudioFrame item)
		{
			lock (this)
			{
				return buffer.IndexOf (item);
			}
		}

		public void Insert (int index, AudioFrame item)
		{
			lock (this)
			{
				buffer.Insert (index, item);
				AudioFrameAdded (item);
			}
		}

		public void RemoveAt (int index)
		{
			lock (this)
			{
				AudioFrame oldItem = null;
				try
				{
					oldItem = this [index];
				}
				catch (Exception)
				{
				}

				buffer.RemoveAt (index);
				if (oldItem != null)
					AudioFrameRemoved (oldItem);
			}
		}

		public void Add (AudioFrame item, string metadata)
		{
			lock (this)
			{
				Add (item);
				// If Add throws because the buffer is full, the frame stays in the list but no
				// metadata is stored for it.
				if (metadata != null)
					frameMetadata [item] = metadata;
			}
		}

		#region ICollection<AudioFrame> Support

		public void Add (AudioFrame item)
		{
			lock (this)
			{
				buffer.Add (item);
				AudioFrameAdded (item);
			}
		}

		public void Clear ()
		{
			lock (this)
			{
				// Totals are zeroed directly because no per-frame removal runs here; frameMetadata
				// is cleared along with the frames.
				buffer.Clear ();
				frameMetadata.Clear ();
				bufferedBytes = 0;
				bufferedDuration = new TimeSpan (0);
			}
		}

		public bool Contains (AudioFrame item)
		{
			lock (this)
			{
				return buffer.Contains (item);
			}
		}

		public void CopyTo (AudioFrame [] array, int arrayIndex)
		{
			lock (this)
			{
				buffer.CopyTo (array, arrayIndex);
			}
		}

		public bool Remove (AudioFrame item)
		{
			lock (this)
			{
				if (buffer.Remove (item))
				{
					AudioFrameRemoved (item);
					return true;
				}

				return false;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			lock (this)
			{
				// Enumerators walk a copy taken under the lock, so each iteration sees a snapshot
				// that later changes do not disturb.
				return new List<AudioFrame> (buffer).GetEnumerator ();
			}
		}

		IEnumerator<AudioFrame> IEnumerable<AudioFrame>.GetEnumerator ()
		{
			lock (this)
			{
				return new List<AudioFrame> (buffer).GetEnumerator ();
			}
		}

		#endregion

		private void AudioFrameAdded (AudioFrame item)
		{
			lock (this)
			{
				bufferedDuration += item.Duration;
				bufferedBytes += item.Length;

				// The frame and its totals stay in place when this throws, so removing or clearing
				// is left to the caller.
				if (bufferedBytes > maximumSize)
					throw new AudioBufferFullException (string.Format("{0} > {1} bytes", bufferedBytes, maximumSize));
			}
		}

		private void AudioFrameRemoved (AudioFrame item)
		{
			lock (this)
			{
				bufferedDuration -= item.Duration;
				bufferedBytes -= item.Length;
				// Metadata is kept while another reference to the same frame is still in the list.
				if (!buffer.Contains (item))
					frameMetadata.Remove (item);
			}
		}
	}

	public class AudioBufferFullException : Exception
	{
		public AudioBufferFullException (string message) : base (message)
		{
		}
	}
}
