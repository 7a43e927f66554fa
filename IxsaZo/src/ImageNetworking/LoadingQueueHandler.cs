using System;
using System.Collections.Generic;
using System.Linq;

using IxsaZo.Support;

namespace IxsaZo.ImageNetworking
{
	/// <summary>
	/// Generalized logic for keeping track of a limited amount of payloads in flight.
	/// </summary>
	public class LoadingQueueHandler<T>
	{
		/// <summary>
		/// A static lock is shared by every handler and every T.
		/// </summary>
		private static readonly object Lock = new object();
		private readonly LinkedList<T> queuedPayload = new LinkedList<T>();
		private readonly HashSet<T> loadingPayload = new HashSet<T>();

		public event Action<T> OnReadyToLoad;

		/// <summary>
		/// Theses will either be queued, or forwarded to the OnReadyToLoad method;
		/// </summary>
		/// <param name="payload"></param>
		/// <param name="fromQueue"></param>
		public void StartLoading(T payload, bool fromQueue = false)
		{
			if (payload == null) return;

			lock (Lock)
			{
				// Preserve the loading payload, if the current loading is from queue, it means that it need loadeding immediately.
				if (this.loadingPayload.Contains(payload))
				{
					if (fromQueue)
					{
						this.queuedPayload.AddFirst(payload);
					}
					else
					{
						this.queuedPayload.AddLast(payload);
					}
				}
				else
				{
					this.loadingPayload.Add(payload);
					// OnReadyToLoad runs inside the lock, so handlers that block also hold up
					// every queue.
					this.OnReadyToLoad?.Invoke(payload);
				}
			}
		}

		public void FinishLoading(T payload)
		{
			T nextPayload;

			lock (Lock)
			{
				// Mark loading finished.
				this.loadingPayload.Remove(payload);

				// No need to proceed if there is nothing to load.
				if (this.queuedPayload.IsNullOrEmpty()) return;

				// There is something.
				nextPayload = this.queuedPayload.Last.Value;
				this.queuedPayload.RemoveLast();
			}

			// Handle them out of scope.
			this.StartLoading(nextPayload, true);
		}

		public void CancelLoadingFor(Predicate<T> predicate)
		{
			lock (Lock)
			{
				// A copy is made first because the list cannot change while it is being
				// enumerated.
				foreach (var item in this.queuedPayload.Where(item => predicate(item)).ToList())
				{
					this.queuedPayload.Remove(item);
				}
			}
		}
	}
}
