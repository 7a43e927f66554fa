/*
 * Paged data loader: start and finish events, loading flags, item count, and an item's page and
 * its position on that page.
 */
using System;

namespace IxsaZo.Support
{
    public interface IDataLoader<T> where T:new()
    {
        event EventHandler<DataLoadEventArgs> DataFinishedLoading;
        event EventHandler<DataLoadEventArgs> DataStartedLoading;

        bool Loading { get; }
        bool IsLoadingDataToPrepend { get; }
        int ItemCount { get; }

        int GetIndexOnPageOf(T item);
        int GetPageOf(T item);
    }
}
