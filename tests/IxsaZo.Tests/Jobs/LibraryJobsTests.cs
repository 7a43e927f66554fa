/*
 * Drives the listener's library end to end: votes and the liked list, channel listen history, show
 * details and follows, followed shows in descending order, playlists by popularity and tag, and
 * search. View models and the API are used directly, and their results are polled with
 * ServiceFixture.Eventually. Two tests also launch the main Android screen through the fixture's
 * host and work its views only on the main looper. Open and Close bracket each such screen and
 * fail the test if the main thread threw an uncaught exception in between.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using IxsaZo.Api;
using IxsaZo.Playback;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Xunit;
using Faceted = IxsaZo.Android.Fragments.PlaylistsFragment.FacetedPlaylistsFragment;
using Followed = IxsaZo.Android.Fragments.PlaylistsFragment.FollowedPlaylistsFragment;

namespace IxsaZo.Tests.Jobs
{
    /// <summary>
    /// The listener's library: votes and liked tracks, listen history, shows and their episodes,
    /// follows, playlists.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class LibraryJobsTests
    {
        private readonly ServiceFixture service;

        public LibraryJobsTests(ServiceFixture service)
        {
            this.service = service;
        }

        private IxsaZoApplication App => service.App;

        [Fact]
        public async Task VotesUpDownAndRemovedReachTheAccountAndTheLikedTracksList()
        {
            await service.SignInNewMember();
            var votes = App.TrackVoteManager;
            // Tracks 112 and 113 are fetched with the new member's session key, so the votes below
            // are cast as that member.
            var liked = await App.Api.GetTrack(112, App.MemberSession.Key, "wifi", CancellationToken.None);
            var disliked = await App.Api.GetTrack(113, App.MemberSession.Key, "wifi", CancellationToken.None);

            // True is a like and false a dislike, both cast on channel 5.
            votes.Vote(liked, true, channelId: 5);
            votes.Vote(disliked, false, channelId: 5);
            // The All filter counts both votes, so two means both reached the account.
            await ServiceFixture.Eventually(() =>
                App.Api.GetTrackVotes(IxsaZoAPI.VoteFilter.All).Result.Data.Count == 2);

            // The view model loads after construction; it is polled until loading ends with likes
            // present, and only the up vote may appear among them.
            var likes = new TracksViewModel(App);
            await ServiceFixture.Eventually(() => !likes.Loading && likes.TrackLikes?.Count > 0);
            Assert.Equal(new long[] { 112 }, likes.TrackLikes.Select(v => v.TrackId));

            votes.RemoveVote(liked, channelId: 5);
            await ServiceFixture.Eventually(() =>
                App.Api.GetTrackVotes(IxsaZoAPI.VoteFilter.Likes).Result.Data.Count == 0);
            // No extra wait is used: once the service shows no likes, the view model's list must
            // already be empty.
            Assert.Empty(likes.TrackLikes);
        }

        [Fact]
        public async Task ListenHistoryOfAChannelComesBackOldestFirst()
        {
            await service.SignInNewMember();
            // A channel no other test tunes in to: the player adds its own track to the history of
            // the channel it is on.
            var channel = App.GetChannel("nature-sounds");
            // Tracks 104 then 106 are posted a whole second apart so that their stored times
            // differ.
            await App.Api.PostChannelTrackChangedEvent(channel.Id, 104, CancellationToken.None);
            await Task.Delay(1100); // history keeps whole seconds
            await App.Api.PostChannelTrackChangedEvent(channel.Id, 106, CancellationToken.None);

            // With the history only on the service, the channel's page fetches it and lists it as
            // recently played.
            App.ListenHistoryManager.ClearChannelHistory();
            // Open starts the main screen from a link to the channel's page.
            var main = Open($"https://www.station.example/channels/{channel.Id}");
            var recent = main.ActiveFragment.View.FindViewById<global::Android.Support.V7.Widget.RecyclerView>(Resource.Id.list_view_channel_detail_recently_played);
            // The row count is read on the main looper because the views belong to the main
            // thread; two rows stand for the two posted tracks.
            await ServiceFixture.Eventually(() => Looper.MainLooper.Invoke(() => recent.ChildCount) == 2);
            // History comes back oldest first, so 104 comes before 106.
            Assert.Equal(new long?[] { 104, 106 }, App.ListenHistoryManager.GetChannelHistory(channel).Select(t => t.TrackId));
            Close(main);

            // A refresh while the channel's history is on its way fetches it anew.
            var updated = 0;
            // The counter is raised with Interlocked because the event may fire off the test
            // thread, and only updates for this channel are counted.
            EventHandler<ListenHistoryManager.ListenHistoryArgs> counted = (sender, args) => { if (args.ChannelId == channel.Id) Interlocked.Increment(ref updated); };
            App.ListenHistoryManager.RemoteTrackHistoryUpdated += counted;
            // Clearing, reading and refreshing run in one main-looper call, so the refresh is
            // issued while the read's fetch is still pending. The count must then reach exactly
            // one.
            Looper.MainLooper.Invoke(() =>
            {
                App.ListenHistoryManager.ClearChannelHistory();
                App.ListenHistoryManager.GetChannelHistory(channel);
                App.ListenHistoryManager.RefreshTrackHistory(channel);
            });
            await ServiceFixture.Eventually(() => Volatile.Read(ref updated) == 1, 5);
            // The handler is removed so that it does not outlive the test on the shared App.
            App.ListenHistoryManager.RemoteTrackHistoryUpdated -= counted;
        }

        [Fact]
        public async Task AShowsDetailPagesThroughItsEpisodesAndItIsFollowed()
        {
            await service.SignInNewMember();
            // With one episode per page, ItemCount equals the number of pages loaded so far.
            var detail = new ShowDetailViewModel(App, 2, episodesPerPage: 1);
            await ServiceFixture.Eventually(() => detail.Show != null && !detail.Loading && detail.ItemCount == 1);
            Assert.Equal("Piano Portraits", detail.Show.Name);

            Assert.True(detail.RequestMoreEpisodes());
            await ServiceFixture.Eventually(() => !detail.Loading && detail.ItemCount == 2);
            // After the second page no further request is made, which means show 2 has exactly two
            // episodes.
            Assert.False(detail.RequestMoreEpisodes());
            // The two episodes must carry different track ids.
            Assert.Equal(2, detail.Episodes.Select(e => e.TrackId).Distinct().Count());

            Assert.False(detail.Following);
            Assert.Equal(AsyncOperationStatus.Success, await detail.FollowShow());
            Assert.True(detail.Following);
            // Only show 2 can come back, since the member is new.
            var followed = await App.FollowedShowsModel.FetchFollowedItemsOrderedBy(IxsaZoAPI.ResultOrdering.FollowDate);
            Assert.Equal(new long[] { 2 }, followed.Select(s => s.Id));
        }

        [Theory]
        [InlineData(IxsaZoAPI.ResultOrdering.NameDescending)]
        [InlineData(IxsaZoAPI.ResultOrdering.ChannelDescending)]
        public async Task FollowedShowsInADescendingOrderComeOutZToA(IxsaZoAPI.ResultOrdering order)
        {
            await service.SignInNewMember();
            // The view model is disposed when the test ends.
            using (var followed = new FollowedShowsViewModel(App))
            {
                // The order is set before any follow, so each new follow must be placed in order
                // as it arrives.
                followed.FollowedShowsOrderedBy(order);
                // Piano Portraits (on Calm Piano) first, then Drift Sessions (on Ambient Drift).
                foreach (var show in new long[] { 2, 1 })
                    Assert.Equal(AsyncOperationStatus.Success, (await followed.FollowShow(await App.Api.GetShow(show, null, CancellationToken.None))).Status);

                // Name descending puts "Piano Portraits" before "Drift Sessions" (P after D), and
                // channel descending puts Calm Piano before Ambient Drift (C after A), so both
                // orders give the same list.
                Assert.Equal(new[] { "Piano Portraits", "Drift Sessions" }, followed.FollowedShows.Select(s => s.Name));
            }
        }

        [Fact]
        public async Task PlaylistsAreBrowsedByPopularityAndTagThenFollowed()
        {
            await service.SignInNewMember();
            var navigator = new PlaylistsNavigatorViewModel(App);
            var popular = navigator.PopularPlaylistsViewModel;
            // Polled until loading ends with the three popular playlists, which are then checked
            // in order.
            await ServiceFixture.Eventually(() => !popular.Loading && popular.Playlists?.Count == 3);
            Assert.Equal(new[] { "deep-focus", "sleep-well", "sunday-brunch-jazz" }, popular.Playlists.Select(p => p.Slug));
            Assert.Contains(popular.AvailableTags, t => t.Name == "Jazz");

            // Setting FilterTag reloads the list, which is polled until it narrows to one.
            popular.FilterTag = popular.AvailableTags.First(t => t.Name == "Jazz");
            await ServiceFixture.Eventually(() => !popular.Loading && popular.Playlists?.Count == 1);
            Assert.Equal("sunday-brunch-jazz", popular.Playlists.Single().Slug);

            var sleepWell = await App.Api.GetPlaylistDetail("sleep-well", CancellationToken.None);
            // Follow is not awaited, so the result is polled through FollowedPlaylistsModel.
            popular.Follow(sleepWell);
            await ServiceFixture.Eventually(() => App.FollowedPlaylistsModel.IsFollowed(sleepWell));

            navigator.SelectedTab = PlaylistsNavigatorViewModel.Tabs.Followed;
            var followedTab = navigator.FollowedPlaylistsViewModel;
            // The followed tab loads after being selected, so its list is polled.
            await ServiceFixture.Eventually(() => followedTab.Playlists?.Count == 1);
            Assert.Equal("sleep-well", followedTab.Playlists.Single().Slug);

            popular.Follow(await App.Api.GetPlaylistDetail("sunday-brunch-jazz", CancellationToken.None));
            // The followed tab picks up the second follow without being selected again.
            await ServiceFixture.Eventually(() => followedTab.Playlists?.Count == 2);

            // The followed playlists' screen orders them by follow date, the choice its sort dialog
            // checks; its other choice orders them by name, and the first one back again.
            await service.Consented();
            var main = Open("https://www.station.example/");
            // Navigation runs on the main looper, and the started intents are then given 300 ms to
            // run.
            Looper.MainLooper.Invoke(() => main.NavigateTo(IxsaZo.Android.Support.NavResourceHelper.KeyFollowedPlaylists));
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(300));
            // Page returns the view of the first child fragment of type T under the active
            // fragment; First throws if there is none.
            global::Android.Views.View Page<T>() => main.ActiveFragment.ChildFragmentManager.Fragments.OfType<T>().Cast<global::Android.Support.V4.App.Fragment>().First().View;
            // Shown reads the text of each channel_name_label under that page in view order, on
            // the main looper.
            string[] Shown<T>() => Looper.MainLooper.Invoke(() => ServiceFixture.Descendants(Page<T>())
                .Where(view => view.Id == Resource.Id.channel_name_label).Select(label => ((global::Android.Widget.TextView)label).Text).ToArray());
            global::Android.Widget.RadioButton[] SortChoices()
            {
                // SortChoices opens the sort menu item, takes the most recently shown dialog and
                // returns the radio button of each of its rows.
                Looper.MainLooper.Invoke(() => main.OnMenuItemSelected(0, main.OptionsMenu.FindItem(Resource.Id.menu_playlists_sort)));
                var choices = global::Android.App.Dialog.Shown.Last().FindViewById<global::Android.Widget.ListView>(Resource.Id.choicesList);
                return Looper.MainLooper.Invoke(() => Enumerable.Range(0, choices.ChildCount).Select(row => choices.GetChildAt(row).FindViewById<global::Android.Widget.RadioButton>(Resource.Id.radioButton)).ToArray());
            }
            var sortChoices = SortChoices();
            // Follow-date order lists the newest follow first: Sunday Brunch Jazz was followed
            // after Sleep Well, so it comes first.
            Assert.Equal(main.GetString(Resource.String.DialogSort_FollowDate), sortChoices.Single(button => button.Checked).Text);
            Assert.Equal(new[] { "Sunday Brunch Jazz", "Sleep Well" }, Shown<Followed>());
            // The second choice sorts by name, so Sleep Well comes before Sunday Brunch Jazz.
            Looper.MainLooper.Invoke(() => sortChoices[1].PerformClick());
            await ServiceFixture.Eventually(() => Shown<Followed>().SequenceEqual(new[] { "Sleep Well", "Sunday Brunch Jazz" }));
            // The dialog is opened and read again because SortChoices always takes the latest
            // shown one.
            sortChoices = SortChoices();
            Assert.Equal(main.GetString(Resource.String.DialogSort_Name), sortChoices.Single(button => button.Checked).Text);
            // The first choice brings back the follow-date order.
            Looper.MainLooper.Invoke(() => sortChoices[0].PerformClick());
            await ServiceFixture.Eventually(() => Shown<Followed>().SequenceEqual(new[] { "Sunday Brunch Jazz", "Sleep Well" }));

            // On the playlists' screen, a tag picked in the filter and removed again, five times.
            Looper.MainLooper.Invoke(() => main.NavigateTo(IxsaZo.Android.Support.NavResourceHelper.KeyPlaylists));
            // All three playlists are shown before any tag is picked.
            await ServiceFixture.Eventually(() => Shown<Faceted>().Length == 3);
            for (var pick = 0; pick < 5; pick++)
            {
                // Each pass opens the tag picker and runs started intents briefly. It then clicks
                // "Jazz" in the last shown dialog, waits for one row, removes the tag and waits
                // for three rows again.
                Looper.MainLooper.Invoke(() => ServiceFixture.Descendants(Page<Faceted>()).First(view => view.Id == Resource.Id.change_tag_button).PerformClick());
                service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(10));
                var tags = global::Android.App.Dialog.Shown.Last().FindViewById<global::Android.Views.ViewGroup>(Resource.Id.LinearLayout_TagFlowContainer);
                Looper.MainLooper.Invoke(() => ServiceFixture.Descendants(tags).OfType<global::Android.Widget.TextView>().First(tag => tag.Text == "Jazz").PerformClick());
                await ServiceFixture.Eventually(() => Shown<Faceted>().SequenceEqual(new[] { "Sunday Brunch Jazz" }));
                Looper.MainLooper.Invoke(() => ServiceFixture.Descendants(Page<Faceted>()).First(view => view.Id == Resource.Id.remove_tag_button).PerformClick());
                await ServiceFixture.Eventually(() => Shown<Faceted>().Length == 3);
            }
            Close(main);
        }

        /// <summary>
        /// Opens a link as Android does, and returns the main screen; Close leaves it, failing if
        /// the main thread crashed meanwhile.
        /// </summary>
        private IxsaZo.Android.Activities.MainActivity Open(string link)
        {
            // The number of exceptions seen so far is recorded, and Close skips that many, so only
            // exceptions raised after Open fail the test.
            crashes = Looper.MainLooper.UncaughtExceptions.Count;
            service.Host.Launch(link);
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(300));
            return service.Host.Top<IxsaZo.Android.Activities.MainActivity>();
        }

        /// <summary>
        /// Open writes this field and Close reads it, so calls must pair Open then Close; a second
        /// Open before Close would move the baseline.
        /// </summary>
        private int crashes;

        private void Close(IxsaZo.Android.Activities.MainActivity main)
        {
            // FinishAffinity runs on the main looper and finishes this activity together with the
            // ones below it in its task.
            Looper.MainLooper.Invoke(main.FinishAffinity);
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(10));
            // Only main-thread exceptions raised since the matching Open are considered.
            Assert.Empty(Looper.MainLooper.UncaughtExceptions.Skip(crashes));
        }

        [Fact]
        public async Task SearchGivesAnOverviewOfEachKindThenPagesThroughOne()
        {
            await service.SignInNewMember();
            var search = new SearchViewModel(App, "piano", SearchViewModel.ResultType.All, 1, true, true, true);
            await ServiceFixture.Eventually(() => !search.Loading && search.HasResults);
            // With the All type, a single search fills channels, shows and playlists together.
            Assert.Contains(search.Channels, c => c.Key == "calm-piano");
            Assert.Contains(search.Shows, s => s.Slug == "piano-portraits");
            Assert.Contains(search.Playlists, p => p.Slug == "deep-focus");

            // Changing Filter reloads only playlists, so ItemCount must then equal TotalPlaylists.
            search.Filter = SearchViewModel.ResultType.Playlists;
            await ServiceFixture.Eventually(() => !search.Loading && search.ItemCount > 0);
            Assert.Equal(new[] { "deep-focus" }, search.Playlists.Select(p => p.Slug));
            Assert.Equal(search.TotalPlaylists, search.ItemCount);
        }
    }
}
