/*
 * Keeps a local list of what the signed-in member follows for one followable type T; the entity
 * type is read from a fresh T. Every member session change reloads the list from the server, in
 * the order the service gives. Follow and Unfollow call the API first and change the local list
 * only after the call succeeds, moving a newly followed item to the front. Readers get copies
 * taken under the list's lock. FollowedItemsUpdate fires after every change to the list, and
 * ItemFollowed or ItemUnfollowed after a successful toggle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;

namespace IxsaZo.Support
{
    /// <summary>
    /// The shows or playlists that the signed-in member follows, kept in step with the server: loaded
    /// when the member session changes, changed by Follow and Unfollow.
    /// </summary>
    public class FollowedItemsModel<T> : INotifyPropertyChanged where T : IFollowable, new()
    {
        public class FollowChangeEventArgs<TItem> : EventArgs
        {
            public FollowChangeEventArgs(TItem item)
            {
                Item = item;
            }

            public TItem Item { get; }
        }

        private readonly IxsaZoApplication app;
        /// <summary>
        /// The new() constraint lets the model build one throwaway T just to read its entity type,
        /// once per model.
        /// </summary>
        private readonly string followableEntityType = new T().FollowableEntityType;
        private readonly Logger logger = LogManager.GetLogger("FollowedItemsModel");
        /// <summary>
        /// This list is also the lock object. The code only changes it in place and never reassigns
        /// it, so every lock uses the same object.
        /// </summary>
        private List<T> followedItems = new List<T>();
        private bool loading;

        public FollowedItemsModel(IxsaZoApplication app)
        {
            this.app = app;
            app.PropertyChanged += AppOnPropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler FollowedItemsUpdate;
        public event EventHandler<FollowChangeEventArgs<T>> ItemFollowed;
        public event EventHandler<FollowChangeEventArgs<T>> ItemUnfollowed;

        public bool Loading
        {
            get => loading;
            private set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (loading == value) return;
                loading = value;
                OnPropertyChanged();
            }
        }

        public bool IsFollowed(T item)
        {
            lock (followedItems)
            {
                // Items are matched by Id, not by reference. A null item counts as not followed.
                return item != null && followedItems.Any(followed => followed.Id == item.Id);
            }
        }

        /// <summary>
        /// By follow date the list stays as the service gives it, most recently followed first.
        /// </summary>
        public List<T> FollowedItemsOrderedBy(IxsaZoAPI.ResultOrdering ordering)
        {
            lock (followedItems)
            {
                // FollowDate keeps the stored order, newest first. NameDescending and
                // ChannelDescending sort descending by ValueToOrderBy, and every other ordering
                // sorts ascending. All branches return a copy, so callers can't change the live
                // list.
                return ordering == IxsaZoAPI.ResultOrdering.FollowDate
                    ? followedItems.ToList()
                    : ordering == IxsaZoAPI.ResultOrdering.NameDescending || ordering == IxsaZoAPI.ResultOrdering.ChannelDescending
                    ? followedItems.OrderByDescending(item => item.ValueToOrderBy(ordering)).ToList()
                    : followedItems.OrderBy(item => item.ValueToOrderBy(ordering)).ToList();
            }
        }

        /// <summary>
        /// Reloads the list from the server; a guest follows nothing.
        /// </summary>
        public async Task<List<T>> FetchFollowedItemsOrderedBy(IxsaZoAPI.ResultOrdering ordering)
        {
            // A guest has its list emptied, which still raises FollowedItemsUpdate, and gets back
            // an empty copy without any server call.
            if (app.MemberSession == null)
            {
                SetFollowedItems(new List<T>());
                return FollowedItemsOrderedBy(ordering);
            }

            // Loading is true only while the fetch runs; the finally block clears it even when the
            // fetch fails.
            Loading = true;
            try
            {
                var items = await BackgroundableOperation.Perform(token =>
                    IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetFollowedItems<T>(followableEntityType, token)), CancellationToken.None);
                // A null result counts as an empty list. If the fetch throws, the previous
                // contents are kept and still returned as a copy.
                SetFollowedItems(items ?? new List<T>());
            }
            catch (Exception e)
            {
                logger.ErrorException($"Couldn't load the followed {followableEntityType}s.", e);
            }
            finally
            {
                Loading = false;
            }

            return FollowedItemsOrderedBy(ordering);
        }

        public Task<AsyncOperationResult<T>> Follow(T item) => ToggleFollowing(item, true);

        public Task<AsyncOperationResult<T>> Unfollow(T item) => ToggleFollowing(item, false);

        public async Task<AsyncOperationResult<T>> ToggleFollowing(T item, bool follow)
        {
            try
            {
                // Uses InteractiveRetryPolicy, where loads use DefaultRetryPolicy. The local list
                // is untouched until this call succeeds.
                await IxsaZoAPI.InteractiveRetryPolicy.ExecuteAsync(() =>
                    follow ? app.Api.Follow(item, CancellationToken.None) : app.Api.Unfollow(item, CancellationToken.None));
            }
            catch (OperationCanceledException e)
            {
                // Cancellation gets its own status, separate from Failure; in both cases the local
                // list stays unchanged.
                return new AsyncOperationResult<T>(AsyncOperationStatus.Cancelled, item, e);
            }
            catch (Exception e)
            {
                return new AsyncOperationResult<T>(AsyncOperationStatus.Failure, item, e);
            }

            lock (followedItems)
            {
                // Removing before inserting prevents duplicates. Following an item that is already
                // followed moves it to the front, and unfollowing one that isn't there changes
                // nothing locally.
                followedItems.RemoveAll(followed => followed.Id == item.Id);
                if (follow)
                {
                    followedItems.Insert(0, item);
                }
            }

            (follow ? ItemFollowed : ItemUnfollowed)?.Invoke(this, new FollowChangeEventArgs<T>(item));
            // Both events are raised outside the lock, after the list has changed. The
            // follow-specific event comes before FollowedItemsUpdate.
            FollowedItemsUpdate?.Invoke(this, EventArgs.Empty);
            return new AsyncOperationResult<T>(AsyncOperationStatus.Success, item);
        }

        private void SetFollowedItems(List<T> items)
        {
            lock (followedItems)
            {
                followedItems.Clear();
                followedItems.AddRange(items);
            }
            // Raised on every set, even when the new contents match the old.
            FollowedItemsUpdate?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// async void handler; FetchFollowedItemsOrderedBy catches fetch errors itself. The ordered
        /// copy it returns is discarded here.
        /// </summary>
        private async void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IxsaZoApplication.MemberSession))
            {
                await FetchFollowedItemsOrderedBy(IxsaZoAPI.ResultOrdering.FollowDate);
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
