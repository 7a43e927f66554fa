/*
 * Tells DiffUtil how two channel-list snapshots relate. Rows with the same channel Id count as the
 * same item, and their content counts as unchanged while the current track id matches. As a
 * result, a row is rebound only when its now-playing track changes.
 */
using System.Collections.Generic;
using Android.Support.V7.Util;
using IxsaZo.Api;

namespace IxsaZo.Android.UI
{
	public class ChannelListDiffCallback : DiffUtil.Callback
	{
		readonly List<IxsaZoAPI.Channel> oldList;
		readonly List<IxsaZoAPI.Channel> newList;

		public ChannelListDiffCallback(List<IxsaZoAPI.Channel> oldList, List<IxsaZoAPI.Channel> newList)
		{
			this.oldList = oldList;
			this.newList = newList;
		}

		public override int NewListSize => newList.Count;
		public override int OldListSize => oldList.Count;

		public override bool AreItemsTheSame(int oldItemPosition, int newItemPosition)
		{
			return oldList[oldItemPosition].Id == newList[newItemPosition].Id;
		}

		public override bool AreContentsTheSame(int oldItemPosition, int newItemPosition)
		{
			// When both tracks are null, the two null ids compare equal, so the row counts as
			// unchanged.
			return oldList[oldItemPosition].CurrentTrack.Track?.Id == newList[newItemPosition].CurrentTrack.Track?.Id;
		}
	}
}
