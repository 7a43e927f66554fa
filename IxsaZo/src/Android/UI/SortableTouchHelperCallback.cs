/*
 * Item touch callback that lets a RecyclerView's rows be dragged up or down to reorder a
 * SortableChannelListAdapter, and signals when a drag ends; swiping is turned off.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using IxsaZo.Android.Adapters;
using IxsaZo.Support;

namespace IxsaZo.Android.UI
{
    public class SortableTouchHelperCallback : ItemTouchHelper.SimpleCallback
    {
        public event Action OnDraggingFinished;

        /// <summary>
        /// Drag directions are up and down; the zero swipe flags are why OnSwiped does nothing.
        /// </summary>
        public SortableTouchHelperCallback() : base(ItemTouchHelper.Up | ItemTouchHelper.Down, 0)
        {
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder source, RecyclerView.ViewHolder target)
        {
            // Rows of different view types can't be dropped onto each other, so the move is
            // refused.
            if (source.ItemViewType != target.ItemViewType)
            {
                return false;
            }

            // get the adapter
            SortableChannelListAdapter adapter = (SortableChannelListAdapter)recyclerView.GetAdapter();

            // compute the positions we are going to - decide if we should swap and move the other number
            int from = source.AdapterPosition.Clamp(0, adapter.ItemCount - 1);
            // Both positions are passed through Clamp with 0 and ItemCount - 1 as bounds before
            // the adapter moves the item.
            int to = target.AdapterPosition.Clamp(0, adapter.ItemCount - 1);

            adapter.MoveItems(from, to);

            return true;
        }

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, [GeneratedEnum] int direction)
        {
        }

        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            base.ClearView(recyclerView, viewHolder);

            // ClearView runs when the item touch helper finishes with a row, so subscribers learn
            // that the drag has ended.
            OnDraggingFinished?.Invoke();
        }
    }
}
