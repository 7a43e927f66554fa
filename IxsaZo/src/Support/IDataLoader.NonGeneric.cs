/*
 * Declares a non-generic view of a paged data loader: loading and loaded events, loading flags, an
 * item count, and lookups of an item's page and its index on that page.
 */
using System;
using IxsaZo.Api;

namespace IxsaZo.Support
{
    public interface IDataLoader
    {
        event EventHandler<DataLoadEventArgs> DataLoaded;

        event EventHandler<DataLoadEventArgs> DataLoading;

        bool Loading { get; }

        bool LoadingPrepend { get; }

        int ItemCount { get; }

        int GetIndexOnPageOf(IxsaZoAPI.IPaginateAble item);

        int GetPageOf(IxsaZoAPI.IPaginateAble item);
    }
}
