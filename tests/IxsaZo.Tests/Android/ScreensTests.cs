using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Com.Google.Android.Exoplayer2;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Fragments;
using IxsaZo.Android.Support;
using IxsaZo.Android.Views;
using Com.Google.Android.Exoplayer2;
using Xunit;
using Fragment = Android.Support.V4.App.Fragment;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

namespace IxsaZo.Tests.Android
{
    /// <summary>
    /// The main screen as the host runs it for a signed-in member: the channel hub and its tabs, and
    /// the screens that the drawer and the app's links open over it, each left with back.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class ScreensTests : IAsyncLifetime
    {
        private readonly ServiceFixture service;
        private MainActivity main;
        private int crashes;

        public ScreensTests(ServiceFixture service)
        {
            this.service = service;
        }

        public async Task InitializeAsync()
        {
            await service.SignInNewMember();
            crashes = Looper.MainLooper.UncaughtExceptions.Count;
        }

        /// <summary>
        /// The app started from its launcher icon, up to the main screen.
        /// </summary>
        private void Start()
        {
            service.Host.Launch();
            RunHost();
            main = service.Host.Top<MainActivity>();
        }

        /// <summary>
        /// Leaves the app as the tests find it, and fails a test in which the main thread crashed.
        /// </summary>
        public Task DisposeAsync()
        {
            Looper.MainLooper.Invoke(() => main?.FinishAffinity());
            RunHost();
            Assert.Empty(Looper.MainLooper.UncaughtExceptions.Skip(crashes));
            return Task.CompletedTask;
        }

        [Fact]
        public async Task TheHubsTabsListThePopularAndAllChannelsAndTheStyles()
        {
            Start();
            var hub = Assert.IsType<ChannelsNavigatorFragment>(main.ActiveFragment);
            var pages = hub.ChildFragmentManager.Fragments;
            Assert.Equal(new[] { typeof(ChannelsListFragment), typeof(ChannelsListFragment), typeof(StylesListFragment), typeof(FavoritesListFragment) }, pages.Select(page => page.GetType()));
            Assert.All(pages, page => Assert.True(page.IsResumed));

            await ServiceFixture.Eventually(() => Looper.MainLooper.Invoke(() => Rows(pages[0]) > 0 && Rows(pages[1]) > Rows(pages[0]) && Rows(pages[2]) > 0));

            // The Popular tab and a style's list show each channel's track on air, not the placeholder.
            await ServiceFixture.Eventually(() => Looper.MainLooper.Invoke(() => ShowTracks(pages[0])));
            service.Host.Launch("https://www.station.example/style?key=ambient&name=Ambient");
            RunHost();
            var style = main.ActiveFragment;
            await ServiceFixture.Eventually(() => Looper.MainLooper.Invoke(() => Rows(style) > 0 && ShowTracks(style)));
        }

        /// <summary>
        /// The edit item of the favourites shows in the toolbar on the Favourites tab only.
        /// </summary>
        [Fact]
        public async Task TheHubsEditItemShowsOnTheFavouritesTabOnly()
        {
            await service.Consented();
            service.App.ToggleFavorite(service.App.GetChannel("calm-piano"));
            Start();
            var tabs = main.FindViewById<global::Android.Support.Design.Widget.TabLayout>(Resource.Id.channel_list_filters);
            bool EditShows() => Looper.MainLooper.Invoke(() => main.OptionsMenu?.FindItem(Resource.Id.edit_favorites_menu_item)?.IsVisible == true);
            Assert.Equal(3, tabs.SelectedTabPosition);
            Assert.True(EditShows());
            Assert.Equal(main.GetString(Resource.String.edit), main.OptionsMenu.FindItem(Resource.Id.edit_favorites_menu_item).TitleFormatted.ToString());

            foreach (var tab in new[] { 0, 1, 2 })
            {
                Looper.MainLooper.Invoke(() => tabs.GetTabAt(tab).Select());
                RunHost();
                Assert.False(EditShows());
            }
            Looper.MainLooper.Invoke(() => tabs.GetTabAt(3).Select());
            RunHost();
            Assert.True(EditShows());
        }

        /// <summary>
        /// In the edit mode of the favourites, a row dragged by its handle below the next one
        /// changes their order, which "done" stores on the service.
        /// </summary>
        [Fact]
        public async Task FavouritesReorderedByADragAreStoredOnTheService()
        {
            await service.Consented();
            service.App.ToggleFavorite(service.App.GetChannel("calm-piano"));
            service.App.ToggleFavorite(service.App.GetChannel("baroque"));
            var first = service.App.GetChannel("calm-piano").Id;
            var second = service.App.GetChannel("baroque").Id;
            await ServiceFixture.Eventually(() => Favourites().Result.SequenceEqual(new[] { first, second }));
            Start();
            void Edit() => Looper.MainLooper.Invoke(() => main.OnMenuItemSelected(0, main.OptionsMenu.FindItem(Resource.Id.edit_favorites_menu_item)));
            Edit();
            RunHost();

            // Done comes after the time at which the list refreshes again; the refresh neither
            // writes back the old order nor leaves it for the next edit.
            await Task.Delay(TimeSpan.FromSeconds(10.5));
            void DragFirstBelowSecond()
            {
                var list = main.FindViewById<RecyclerView>(Resource.Id.manage_favorites_list);
                Looper.MainLooper.Invoke(() =>
                {
                    list.GetChildAt(0).FindViewById(Resource.Id.dragHandleImageView).DispatchTouchEvent(global::Android.Views.MotionEvent.Obtain(0, 0, global::Android.Views.MotionEventActions.Down, 0, 0, global::Android.Views.MetaKeyStates.None));
                    list.DragTo(1);
                });
                Edit();
            }
            DragFirstBelowSecond();
            await ServiceFixture.Eventually(() => Favourites().Result.SequenceEqual(new[] { second, first }));
            await Task.Delay(500);
            Assert.Equal(new[] { second, first }, service.App.FavoriteChannels.Select(channel => channel.Id));

            Edit();
            RunHost();
            DragFirstBelowSecond();
            await ServiceFixture.Eventually(() => Favourites().Result.SequenceEqual(new[] { first, second }));
        }

        /// <summary>
        /// With a screen of the app resumed the app is active, so it keeps listening to the network
        /// while the player is stopped.
        /// </summary>
        [Fact]
        public async Task WhileTheMainScreenIsOnWiFiComingBackIsNoticedWithThePlayerStopped()
        {
            Start();
            // The player stopped; the engine's part (the ExoPlayer stand-in plays nothing) is to
            // report it idle, which it would not have to if no test had tuned in yet.
            Looper.MainLooper.Invoke(() =>
            {
                service.App.AudioPlayer.Stop();
                if (ExoPlayerFactory.Players.LastOrDefault()?.Listeners.SingleOrDefault() is PlayerDefaultEventListener engine) engine.OnPlayerStateChanged(false, Player.StateIdle);
            });
            await ServiceFixture.Eventually(() => service.App.ApplicationActive && service.App.AudioPlayer.IsIdle);
            try
            {
                global::Android.Net.ConnectivityManager.SetActiveNetwork(null);
                await ServiceFixture.Eventually(() => service.App.IsOffline);
                // The player's offline bar says so.
                await ServiceFixture.Eventually(() => Looper.MainLooper.Invoke(() => ServiceFixture.Shown(main.FindViewById(Resource.Id.none_available_linear_layout))));
                Assert.Equal(main.GetString(Resource.String.player__offline_warning), main.FindViewById<TextView>(Resource.Id.none_available_text_view).Text);
                global::Android.Net.ConnectivityManager.SetActiveNetwork(global::Android.Net.ConnectivityType.Wifi);
                await ServiceFixture.Eventually(() => service.App.ActiveNetworkType == IxsaZoApplication.NetworkType.WiFi);
            }
            finally
            {
                global::Android.Net.ConnectivityManager.SetActiveNetwork(global::Android.Net.ConnectivityType.Ethernet);
            }
        }

        [Theory]
        [InlineData(NavResourceHelper.KeyTracks, typeof(TracksFragment))]
        [InlineData(NavResourceHelper.KeyPremium, typeof(PremiumFragment))]
        [InlineData(NavResourceHelper.KeySettings, typeof(SettingsFragment))]
        public void ADrawerEntryOpensItsScreenAndBackReturnsToTheHub(string key, Type screen)
        {
            Start();
            Looper.MainLooper.Invoke(() =>
            {
                var drawer = main.FindViewById<ListView>(Resource.Id.leftNavigationDrawer);
                var row = drawer.FindViewById(NavResourceHelper.GetId(key));
                drawer.PerformItemClick(row, Children(drawer).ToList().IndexOf(row), row.Id);
            });
            RunHost();
            AssertShown(screen);

            Back();
            AssertShown(typeof(ChannelsNavigatorFragment));
        }

        /// <summary>
        /// A search is first cleared by back, and the plans go back to the premium page, so these
        /// take two.
        /// </summary>
        [Theory]
        [InlineData("/search?q=piano", typeof(SearchFragment), 2)]
        [InlineData("/premium/plans", typeof(PremiumPlansFragment), 2)]
        [InlineData("/account", typeof(SettingsFragment), 1)]
        [InlineData("/account/streamsets/WiFi", typeof(QualitySettingSelectorFragment), 1)]
        [InlineData("/shows/piano-portraits", typeof(RadioShowDetailFragment), 1)]
        [InlineData("/events/1", typeof(RadioShowEventDetailFragment), 1)]
        [InlineData("/my/likes", typeof(TracksFragment), 1)]
        [InlineData("/channels/4", typeof(ChannelDetailFragment), 1)]
        [InlineData("/style?key=ambient&name=Ambient", typeof(ChannelsListFragment), 1)]
        [InlineData("/support", typeof(ContactFormFragment), 1)]
        public void ALinkOpensItsScreenAndBackReturnsToTheHub(string link, Type screen, int backs)
        {
            Start();
            service.Host.Launch("https://www.station.example" + link);
            RunHost();
            AssertShown(screen);

            for (var back = 0; back < backs; back++) Back();
            AssertShown(typeof(ChannelsNavigatorFragment));
        }

        /// <summary>
        /// Every screen the main screen makes by its key opens, those the build hides from the
        /// drawer too.
        /// </summary>
        [Theory]
        [InlineData(NavResourceHelper.KeyRadioShows, typeof(RadioShowsFragment))]
        [InlineData(NavResourceHelper.KeyPlaylists, typeof(PlaylistsFragment))]
        [InlineData(NavResourceHelper.KeyFollowedShows, typeof(FollowedShowsFragment))]
        [InlineData(NavResourceHelper.KeyFollowedPlaylists, typeof(PlaylistsFragment))]
        [InlineData(NavResourceHelper.KeyMyAccount, typeof(MyAccountFragment))]
        [InlineData(NavResourceHelper.KeySearch, typeof(SearchFragment))]
        public void AScreenOpenedByItsKeyShowsAndBackReturnsToTheHub(string key, Type screen)
        {
            Start();
            Looper.MainLooper.Invoke(() => main.NavigateTo(key));
            RunHost();
            AssertShown(screen);

            Back();
            AssertShown(typeof(ChannelsNavigatorFragment));
        }

        [Fact]
        public void ThePlayersSleepTimerButtonAsksForATimeAndSetsTheTimer()
        {
            Start();
            var player = main.SupportFragmentManager.FindFragmentByTag("PlayerFragment");
            Looper.MainLooper.Invoke(() => player.View.FindViewById(Resource.Id.sleep_timer_button_relative_layout).PerformClick());

            var dialog = Assert.IsType<global::Android.App.AlertDialog>(global::Android.App.Dialog.Shown.Last());
            Assert.Equal(main.GetString(Resource.String.set_sleep_timer), dialog.Title);
            Assert.Equal(service.App.SleepTimerManager.SleepTimerOptions.Select(option => option.Value), dialog.Items);
            try
            {
                Looper.MainLooper.Invoke(() => dialog.ListView.PerformItemClick(null, 1, 1));
                Assert.False(dialog.IsShowing);
                var picked = service.App.SleepTimerManager.SleepTimerOptions[1].Key;
                Assert.InRange(service.App.SleepTimerManager.SleepIn, picked - TimeSpan.FromSeconds(5), picked);
            }
            finally
            {
                Looper.MainLooper.Invoke(service.App.SleepTimerManager.DisableSleepTimer);
            }
        }

        /// <summary>
        /// After the days of use that earn it, the main screen asks for a rating; a high one asks
        /// for a review, and "no thanks" there ends the asking.
        /// </summary>
        [Fact]
        public async Task TheRatingNagAsksForARatingThenAReviewAndNoThanksEndsIt()
        {
            await service.Consented();
            service.Host.Application.AppDaysUsed = Config.Instance.RatingNagUsageDays;
            Start();

            var nag = Assert.IsType<global::Android.Support.V7.App.AlertDialog>(global::Android.App.Dialog.Shown.Last());
            Assert.Equal(main.GetString(Resource.String.app_review_prompt_liking), nag.Title);
            Looper.MainLooper.Invoke(() => nag.FindViewById<RatingBar>(Resource.Id.app_review_rating).Rating = 5);
            RunHost();

            var review = Assert.IsType<global::Android.Support.V7.App.AlertDialog>(global::Android.App.Dialog.Shown.Single());
            Assert.Equal(main.GetString(Resource.String.app_review_prompt_review), review.Title);
            Looper.MainLooper.Invoke(() => review.GetButton((int)global::Android.App.DialogButtonType.Negative).PerformClick());
            RunHost();

            Assert.Empty(global::Android.App.Dialog.Shown);
            Assert.False(service.Host.Application.ShouldRequestRating);
        }

        /// <summary>
        /// The followed shows' sort menu asks for an order, and the list follows the one picked.
        /// </summary>
        [Fact]
        public async Task TheFollowedShowsSortDialogReordersTheList()
        {
            await OpenTwoFollowedShows();
            Assert.Equal(new[] { "Drift Sessions", "Piano Portraits" }, ShowNames());

            Looper.MainLooper.Invoke(() => main.OnMenuItemSelected(0, main.OptionsMenu.FindItem(Resource.Id.action_sort)));
            RunHost();
            var choices = global::Android.App.Dialog.Shown.Last().FindViewById<ListView>(Resource.Id.choicesList);
            Looper.MainLooper.Invoke(() => choices.GetChildAt(2).FindViewById(Resource.Id.radioButton).PerformClick());
            await ServiceFixture.Eventually(() => !global::Android.App.Dialog.Shown.Any());
            RunHost();

            Assert.Equal(new[] { "Piano Portraits", "Drift Sessions" }, ShowNames());
        }

        /// <summary>
        /// A curator's page shows the curator above the playlists (whichever of the two loads
        /// first), and a tap on a playlist's art plays it.
        /// </summary>
        [Theory]
        [InlineData("station-editors", "Station Editors", "deep-focus")]
        [InlineData("nadia-brook", "Nadia Brook", "sunday-brunch-jazz")]
        public async Task ACuratorsPageShowsTheCuratorAndItsPlaylistsPlay(string slug, string name, string playlist)
        {
            await service.Consented();
            Start();
            // The build hides the playlists, so no link opens the page; it is opened as its link would.
            Looper.MainLooper.Invoke(() => main.NavigateTo(new CuratorDetailFragment(slug)));
            RunHost();
            var list = main.ActiveFragment.View.FindViewById<RecyclerView>(Resource.Id.list_view);
            await ServiceFixture.Eventually(() => Looper.MainLooper.Invoke(() => list.ChildCount > 1));
            RunHost();
            Assert.Equal(name, Looper.MainLooper.Invoke(() => list.GetChildAt(0).FindViewById<TextView>(Resource.Id.curator_name_label)?.Text));

            var title = service.App.Api.GetCuratorPlaylists(slug, System.Threading.CancellationToken.None).Result.Single(candidate => candidate.Slug == playlist).Name;
            Looper.MainLooper.Invoke(() => Children(list).Single(cell => cell.FindViewById<TextView>(Resource.Id.cell_playlist_title)?.Text == title)
                .FindViewById(Resource.Id.cell_progressive_image_art).PerformClick());
            try
            {
                await ServiceFixture.Eventually(() => { RunHost(); return service.App.AudioPlayer.CurrentPlaylist?.Slug == playlist; });
            }
            finally
            {
                Looper.MainLooper.Invoke(() => service.App.AudioPlayer.Stop());
            }

            // After more curators' pages, a drawer screen: the pages passed through on the way
            // back to the hub load nothing into a page without its view.
            foreach (var other in new[] { "station-editors", "nadia-brook" })
            {
                Looper.MainLooper.Invoke(() => main.NavigateTo(new CuratorDetailFragment(other)));
                RunHost();
            }
            Looper.MainLooper.Invoke(() => main.NavigateTo(NavResourceHelper.KeyRadioShows));
            RunHost();
            await Task.Delay(1000);
            AssertShown(typeof(RadioShowsFragment));
        }

        /// <summary>
        /// The schedule's filter in the toolbar, set to the favourite channels, leaves the events
        /// of those channels only.
        /// </summary>
        [Fact]
        public async Task TheSchedulesFilterKeepsTheEventsOfTheFavouriteChannels()
        {
            await service.Consented();
            service.App.ToggleFavorite(service.App.GetChannel("calm-piano"));
            Start();
            Looper.MainLooper.Invoke(() => main.NavigateTo(NavResourceHelper.KeyRadioShows));
            RunHost();
            string[] Shows() => Looper.MainLooper.Invoke(() => ServiceFixture.Descendants(main.ActiveFragment.View.FindViewById<ListView>(Resource.Id.upcomingShowsList))
                .OfType<TextView>().Select(text => text.Text).Where(text => text == "Drift Sessions" || text == "Piano Portraits").Distinct().OrderBy(text => text).ToArray());
            await ServiceFixture.Eventually(() => { RunHost(); return Shows().Contains("Drift Sessions"); });

            Looper.MainLooper.Invoke(() => main.FindViewById<Spinner>(Resource.Id.spinner_nav).SetSelection(1));
            RunHost();

            // The list is the pager's selected day, which moves to the first day with an event of
            // the filter's channels: near midnight the next airing of Piano Portraits is tomorrow's.
            var day = Looper.MainLooper.Invoke(() => main.ActiveFragment.View.FindViewById<DatePagerView>(Resource.Id.datepager).SelectedDate);
            var pianoOnDay = service.App.UpcomingEvents.Any(e => e.Show.Name == "Piano Portraits" && e.StartAt >= day && e.StartAt < day.AddDays(1));
            Assert.Equal(pianoOnDay ? new[] { "Piano Portraits" } : new string[0], Shows());
        }

        /// <summary>
        /// Follows two shows and opens the followed shows' page.
        /// </summary>
        private async Task OpenTwoFollowedShows()
        {
            foreach (var slug in new[] { "drift-sessions", "piano-portraits" })
                await service.App.FollowedShowsModel.Follow(await service.App.Api.GetShow(slug, service.App.MemberSession.Key, System.Threading.CancellationToken.None));
            await service.Consented();
            Start();
            Looper.MainLooper.Invoke(() => main.NavigateTo(NavResourceHelper.KeyFollowedShows));
            RunHost();
        }

        /// <summary>
        /// A followed show deleted in the edit mode leaves the list and the follows, and the Undo
        /// offered brings it back.
        /// </summary>
        [Fact]
        public async Task DeletingAFollowedShowOffersUndoWhichFollowsItAgain()
        {
            await OpenTwoFollowedShows();
            Looper.MainLooper.Invoke(() => main.OnMenuItemSelected(0, main.OptionsMenu.FindItem(Resource.Id.action_edit)));
            RunHost();

            Looper.MainLooper.Invoke(() => Children(main.ActiveFragment.View.FindViewById<RecyclerView>(Resource.Id.followed_shows_list_view)).First().FindViewById(Resource.Id.showActionButton).PerformClick());
            await ServiceFixture.Eventually(() => service.App.FollowedShowsModel.FollowedItemsOrderedBy(IxsaZo.Api.IxsaZoAPI.ResultOrdering.NameAscending).Count == 1);
            RunHost();
            Assert.Equal(new[] { "Piano Portraits" }, ShowNames());
            var undo = global::Android.Support.Design.Widget.Snackbar.Shown.Last().View;
            Assert.Equal(main.GetString(Resource.String.user_has_unfollowed_format, "Drift Sessions"), undo.FindViewById<TextView>(Resource.Id.snackbar_text).Text);

            Looper.MainLooper.Invoke(() => ServiceFixture.Descendants(undo).OfType<Button>().Single().PerformClick());
            await ServiceFixture.Eventually(() => service.App.FollowedShowsModel.FollowedItemsOrderedBy(IxsaZo.Api.IxsaZoAPI.ResultOrdering.NameAscending).Count == 2);
            RunHost();
            Assert.Equal(new[] { "Drift Sessions", "Piano Portraits" }, ShowNames());
        }

        /// <summary>
        /// A member who has not answered the privacy notice gets it, and "got it" stores the
        /// consent on the service.
        /// </summary>
        [Fact]
        public async Task ThePrivacyNoticeAsksForConsentAndGotItStoresIt()
        {
            Start();

            var notice = Assert.IsType<global::Android.Support.V7.App.AlertDialog>(global::Android.App.Dialog.Shown.Single());
            Assert.Equal(main.GetString(Resource.String.PrivacyDialog_Privacy_Title_Return), notice.FindViewById<TextView>(Resource.Id.headerText).Text);
            Looper.MainLooper.Invoke(() => notice.FindViewById(Resource.Id.gotItButton).PerformClick());

            Assert.False(notice.IsShowing);
            await ServiceFixture.Eventually(() => service.App.DataPreferences?.HasConsented == true);
            Assert.True((await service.App.Api.GetDataPreferences(System.Threading.CancellationToken.None)).PersonalizeAds);
        }

        /// <summary>
        /// The privacy notice's "settings" link closes it and opens the privacy settings.
        /// </summary>
        [Fact]
        public void ThePrivacyNoticesSettingsLinkOpensThePrivacySettings()
        {
            Start();
            var notice = global::Android.App.Dialog.Shown.Single();

            Assert.True(Looper.MainLooper.Invoke(() => notice.FindViewById<TextView>(Resource.Id.bodyLabel).TapText(main.GetString(Resource.String.PrivacyDialog_Privacy))));
            RunHost();

            Assert.False(notice.IsShowing);
            var settings = global::Android.App.Dialog.Shown.Single();
            Looper.MainLooper.Invoke(settings.Dismiss);
            Assert.NotNull(settings.FindViewById(Resource.Id.personalizeAdsYesButton));
        }

        /// <summary>
        /// The menu of the track on air on a channel's page shows the track, and "like" likes it.
        /// </summary>
        [Fact]
        public async Task AChannelsTrackMenuShowsTheTrackOnAirAndLikesIt()
        {
            await service.Consented();
            Start();
            service.Host.Launch("https://www.station.example/channels/4");
            RunHost();
            var page = (ChannelDetailFragment)main.ActiveFragment;
            await ServiceFixture.Eventually(() => service.App.GetChannel("nature-sounds").CurrentTrack?.Track != null);
            RunHost();

            Looper.MainLooper.Invoke(() => page.View.FindViewById(Resource.Id.image_button_channel_detail_track_menu).PerformClick());
            var menu = global::Android.App.Dialog.Shown.Last();
            Assert.Equal(service.App.GetChannel("nature-sounds").CurrentTrack.Track.DisplayTitle, menu.FindViewById<TextView>(Resource.Id.TextView_dt_title).Text);
            Looper.MainLooper.Invoke(() => menu.FindViewById(Resource.Id.TextView_dt_like).PerformClick());

            await ServiceFixture.Eventually(() => menu.FindViewById(Resource.Id.TextView_dt_removeFromMyLikes).Visibility == global::Android.Views.ViewStates.Visible);
        }

        /// <summary>
        /// Logging out in the settings stops at the tour, once, with the session-expired toast, and
        /// the main screen is gone.
        /// </summary>
        [Fact]
        public async Task LoggingOutInTheSettingsLeavesOneTourAndNoMainScreen()
        {
            await service.Consented();
            Start();
            var tours = service.Host.Activities.OfType<TourFragmentActivity>().Count();
            Looper.MainLooper.Invoke(() => main.NavigateTo(NavResourceHelper.KeySettings));
            RunHost();

            Looper.MainLooper.Invoke(() => main.ActiveFragment.View.FindViewById(Resource.Id.log_out).PerformClick());
            await ServiceFixture.Eventually(() => service.App.MemberSession == null);
            RunHost();

            Assert.Equal(tours + 1, service.Host.Activities.OfType<TourFragmentActivity>().Count());
            Assert.IsType<TourFragmentActivity>(service.Host.Top<global::Android.App.Activity>());
            Assert.True(main.IsDestroyed);
            Assert.Equal(main.GetString(Resource.String.session_expired), Toast.Shown.Last());
        }

        /// <summary>
        /// The update prompt that the service's answer raises cannot be dismissed, and its button
        /// opens the app's store page.
        /// </summary>
        [Fact]
        public async Task TheUpdatePromptOpensTheStorePage()
        {
            await service.Consented();
            Start();
            Looper.MainLooper.Invoke(() => DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.RequiredUpdate));
            RunHost();

            var prompt = Assert.IsType<global::Android.Support.V7.App.AlertDialog>(global::Android.App.Dialog.Shown.Last());
            Assert.Equal(main.GetString(Resource.String.app_deprecated_title), prompt.Title);
            Assert.False(prompt.Cancelable);
            Looper.MainLooper.Invoke(() => prompt.GetButton((int)global::Android.App.DialogButtonType.Positive).PerformClick());

            Assert.Equal(Config.Instance.GooglePlayAppStoreUrl, global::Android.App.Application.StartedIntents.Last().Data.ToString());
        }

        [Fact]
        public async Task ThePlayersHeartAddsAndRemovesTheChannelAsAFavouriteOnTheService()
        {
            await service.Consented();
            Start();
            service.Host.Launch("https://www.station.example/play/calm-piano");
            RunHost();
            await ServiceFixture.Eventually(() => service.App.AudioPlayer.CurrentChannel?.Key == "calm-piano");
            var heart = main.SupportFragmentManager.FindFragmentByTag("PlayerFragment").View.FindViewById(Resource.Id.favorite_relative_layout);
            try
            {
                Looper.MainLooper.Invoke(() => heart.PerformClick());
                await ServiceFixture.Eventually(() => Favourites().Result.SequenceEqual(new[] { 1L }));
                Looper.MainLooper.Invoke(() => heart.PerformClick());
                await ServiceFixture.Eventually(() => !Favourites().Result.Any());
            }
            finally
            {
                Looper.MainLooper.Invoke(() => service.App.AudioPlayer.Stop());
            }
        }

        /// <summary>
        /// The heart in a channel cell's long-press menu adds the channel as a favourite, then
        /// removes it, and each toast says what the tap did.
        /// </summary>
        [Fact]
        public async Task TheChannelMenusHeartAddsAndRemovesTheFavouriteAndItsToastSaysWhich()
        {
            await service.Consented();
            Start();
            service.Host.Launch("https://www.station.example/style?key=ambient&name=Ambient");
            RunHost();
            TextView name = null;
            await ServiceFixture.Eventually(() => (name = Looper.MainLooper.Invoke(() => ServiceFixture.Descendants(main.ActiveFragment.View)
                .Select(view => view.FindViewById<TextView>(Resource.Id.channelCellName)).FirstOrDefault(label => !string.IsNullOrEmpty(label?.Text)))) != null);
            var channel = service.App.AllChannels.Single(candidate => candidate.Name == name.Text);
            foreach (var (favourite, message) in new[] { (true, Resource.String.channel_menu_favorited_message), (false, Resource.String.channel_menu_unfavorited_message) })
            {
                Looper.MainLooper.Invoke(() => ((View)name.Parent).PerformLongClick());
                RunHost();
                var menu = global::Android.App.Dialog.Shown.Last();
                Looper.MainLooper.Invoke(() => menu.FindViewById(Resource.Id.favorites_container).PerformClick());
                await ServiceFixture.Eventually(() => Favourites().Result.Contains(channel.Id) == favourite);
                Assert.Equal(main.GetString(message, channel.Name), Toast.Shown.Last());
            }
        }

        /// <summary>
        /// The push switch is stored when the screen is left, and shows as it was left when the
        /// settings open again.
        /// </summary>
        [Fact]
        public async Task TheSettingsSwitchesStoreTheirSettings()
        {
            await service.Consented();
            Start();
            // Push and reminders on: the first toggle turns push off, and the reminders with it.
            service.Host.Application.PushEnabled = true;
            service.App.EventReminder.IsGlobalShowReminderEnabled = true;
            service.Host.Launch("https://www.station.example/account");
            RunHost();
            var settings = main.ActiveFragment.View;
            var openPlayer = service.App.OpenPlayerOnTuneIn;
            var keepScreenOn = service.App.KeepScreenOn;
            var push = service.Host.Application.PushEnabled;

            Looper.MainLooper.Invoke(() =>
            {
                settings.FindViewById(Resource.Id.open_player_on_tune_in_switch).PerformClick();
                settings.FindViewById(Resource.Id.autolock_switch).PerformClick();
                settings.FindViewById(Resource.Id.push_notification).PerformClick();
            });
            try
            {
                Assert.Equal(!openPlayer, service.App.OpenPlayerOnTuneIn);
                Assert.Equal(!keepScreenOn, service.App.KeepScreenOn);
                Assert.False(service.App.EventReminder.IsGlobalShowReminderEnabled);

                Back();
                service.Host.Launch("https://www.station.example/account");
                RunHost();
                Assert.Equal(!push, main.ActiveFragment.View.FindViewById<CompoundButton>(Resource.Id.push_notification).Checked);
                Assert.Equal(!push, UrbanAirship.UAirship.Shared().PushManager.UserNotificationsEnabled);
            }
            finally
            {
                Looper.MainLooper.Invoke(() =>
                {
                    settings = main.ActiveFragment.View;
                    settings.FindViewById(Resource.Id.open_player_on_tune_in_switch).PerformClick();
                    settings.FindViewById(Resource.Id.autolock_switch).PerformClick();
                    if (service.Host.Application.PushEnabled != push) settings.FindViewById(Resource.Id.push_notification).PerformClick();
                });
                Back();
                service.App.EventReminder.IsGlobalShowReminderEnabled = true;
            }
        }

        [Fact]
        public async Task ThePrivacySwitchesStoreTheConsentOnTheService()
        {
            await service.Consented();
            Start();
            service.Host.Launch("https://www.station.example/privacy_settings");
            RunHost();
            var personalizeAds = main.ActiveFragment.View.FindViewById<CompoundButton>(Resource.Id.PrivacySettings_PersonalizeAdsSwitch);
            await ServiceFixture.Eventually(() => personalizeAds.Visibility == global::Android.Views.ViewStates.Visible && personalizeAds.Checked);

            Looper.MainLooper.Invoke(() => personalizeAds.PerformClick());

            await ServiceFixture.Eventually(() => service.App.Api.GetDataPreferences(System.Threading.CancellationToken.None).Result.PersonalizeAds == false);
        }

        [Fact]
        public async Task ASearchTypedInTheToolbarListsItsResults()
        {
            await service.Consented();
            Start();
            // Each search after the last one's screen is closed.
            foreach (var (query, found) in new[] { ("piano", "Calm Piano"), ("jazz", "Late Night Jazz"), ("baroque", "Baroque Mornings") })
            {
                Looper.MainLooper.Invoke(() =>
                {
                    main.OptionsMenu.FindItem(Resource.Id.search).ExpandActionView();
                    main.SearchBoxView.SetQuery(query, true);
                });
                RunHost();

                var search = Assert.IsType<SearchFragment>(main.ActiveFragment);
                await ServiceFixture.Eventually(() => Looper.MainLooper.Invoke(() => ServiceFixture.Descendants(search.View).OfType<TextView>().Any(text => text.Text == found)));
                Back();
                Back();
                AssertShown(typeof(ChannelsNavigatorFragment));
            }
        }

        /// <summary>
        /// The contact form hands its message to the mail apps, with the member's address filled in
        /// and their name in the mail; when the user comes back from the mail app, the form says
        /// that it was sent.
        /// </summary>
        [Fact]
        public async Task TheContactFormHandsTheMessageToTheMailApp()
        {
            await service.SignIn(await service.App.Api.AuthenticateMemberSession(ServiceFixture.SeedEmail, ServiceFixture.SeedPassword, System.Threading.CancellationToken.None));
            await service.Consented();
            var mail = new global::Android.Content.PM.ResolveInfo { ActivityInfo = new global::Android.Content.PM.ActivityInfo { PackageName = "com.example.mail", Name = "com.example.mail.Compose" } };
            global::Android.Content.PM.PackageManager.InstalledActivities.Add(mail);
            try
            {
                Start();
                service.Host.Launch("https://www.station.example/support");
                RunHost();
                var form = main.ActiveFragment.View;
                Assert.Equal(service.App.MemberSession.Member.Email, form.FindViewById<EditText>(Resource.Id.contactus_email_value).Text);
                Assert.False(ServiceFixture.Shown(form.FindViewById(Resource.Id.contactus_overlay)));

                Looper.MainLooper.Invoke(() =>
                {
                    form.FindViewById<EditText>(Resource.Id.contactus_feedback_value).Text = "The rain channel skips.";
                    main.OnMenuItemSelected(0, main.OptionsMenu.FindItem(Resource.Id.menu_contactus_send));
                });

                var sent = global::Android.App.Application.StartedIntents.Last();
                Assert.Equal(global::Android.Content.Intent.ActionSend, sent.Action);
                Assert.Equal("com.example.mail.Compose", sent.Component.ClassName);
                Assert.StartsWith("The rain channel skips.", sent.GetStringExtra(global::Android.Content.Intent.ExtraText));
                Assert.Contains("Name:Lee Stener, Email:" + ServiceFixture.SeedEmail, sent.GetStringExtra(global::Android.Content.Intent.ExtraText));

                RunHost();
                global::Android.Support.V7.App.AlertDialog sentDialog = null;
                await ServiceFixture.Eventually(() => (sentDialog = global::Android.App.Dialog.Shown.OfType<global::Android.Support.V7.App.AlertDialog>().SingleOrDefault(dialog => dialog.Title == main.GetString(Resource.String.contactus_success_titletext))) != null);
                Looper.MainLooper.Invoke(() => sentDialog.GetButton((int)global::Android.App.DialogButtonType.Positive).PerformClick());
                RunHost();
                AssertShown(typeof(ChannelsNavigatorFragment));
            }
            finally
            {
                global::Android.Content.PM.PackageManager.InstalledActivities.Remove(mail);
            }
        }

        /// <summary>
        /// A mid-roll that comes due stops the music and asks; with no interstitial to show (none
        /// fills), the listener goes back to the music.
        /// </summary>
        [Fact]
        public async Task AMidrollsDialogWithNoAdToShowGoesBackToTheMusic()
        {
            await service.Consented();
            Start();
            service.Host.Launch("https://www.station.example/play/calm-piano");
            RunHost();
            await ServiceFixture.Eventually(() => service.App.AudioPlayer.CurrentChannel?.Key == "calm-piano");
            try
            {
                // The app's first tune-in shows a tip about the player, which is answered first.
                var tip = global::Android.App.Dialog.Shown.OfType<global::Android.App.AlertDialog>().SingleOrDefault(shown => shown.Title == main.GetString(Resource.String.open_player_on_tune_in_title));
                Looper.MainLooper.Invoke(() =>
                {
                    service.App.AudioPlayer.Stop();
                    DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.MidrollAd, null);
                    tip?.GetButton((int)global::Android.App.DialogButtonType.Positive).PerformClick();
                });
                RunHost();

                var dialog = global::Android.App.Dialog.Shown.Single();
                Looper.MainLooper.Invoke(() => dialog.FindViewById(Resource.Id.midroll_is_ok).PerformClick());

                Assert.False(dialog.IsShowing);
                await ServiceFixture.Eventually(() => !service.App.AudioPlayer.IsIdle);
            }
            finally
            {
                Looper.MainLooper.Invoke(() => service.App.AudioPlayer.Stop());
            }
        }

        /// <summary>
        /// The player's strip follows each of fourteen tune-ins in a row: the channel and its track.
        /// </summary>
        [Fact]
        public async Task ThePlayersStripFollowsEachOfFourteenTuneIns()
        {
            await service.Consented();
            Start();
            var keys = new[] { "calm-piano", "baroque", "ambient-drift", "nature-sounds", "late-jazz" };
            try
            {
                for (var tuneIn = 0; tuneIn < 14; tuneIn++)
                {
                    var channel = service.App.GetChannel(keys[tuneIn % keys.Length]);
                    service.Host.Launch("https://www.station.example/play/" + channel.Key);
                    await ServiceFixture.Eventually(() =>
                    {
                        RunHost();
                        return ExoPlayerFactory.Players.Last().PlayWhenReady && service.App.AudioPlayer.CurrentChannel?.Key == channel.Key && service.App.AudioPlayer.Track != null;
                    });
                    Looper.MainLooper.Invoke(() => ((PlayerDefaultEventListener)ExoPlayerFactory.Players.Last().Listeners.Single()).OnPlayerStateChanged(true, Com.Google.Android.Exoplayer2.Player.StateReady));
                    await ServiceFixture.Eventually(() => Looper.MainLooper.Invoke(() =>
                        main.FindViewById<TextView>(Resource.Id.title_textview_collapsed).Text == channel.Name
                        && main.FindViewById<TextView>(Resource.Id.artist_textview_collapsed).Text == service.App.AudioPlayer.Track?.TrackTitle));
                }
            }
            finally
            {
                // The app's first tune-in shows a tip about the player.
                var tip = global::Android.App.Dialog.Shown.OfType<global::Android.App.AlertDialog>().SingleOrDefault(shown => shown.Title == main.GetString(Resource.String.open_player_on_tune_in_title));
                Looper.MainLooper.Invoke(() =>
                {
                    tip?.GetButton((int)global::Android.App.DialogButtonType.Positive).PerformClick();
                    service.App.AudioPlayer.Stop();
                });
            }
        }

        /// <summary>
        /// Following a show from one row of the schedule checks the follow button of each of its
        /// rows, and a tap on another of them unfollows it.
        /// </summary>
        [Fact]
        public async Task FollowingAShowFromOneScheduleRowChecksAllItsRowsAndASecondTapUnfollowsIt()
        {
            await service.Consented();
            Start();
            Looper.MainLooper.Invoke(() => main.NavigateTo(NavResourceHelper.KeyRadioShows));
            RunHost();
            var airings = service.App.UpcomingEvents.Where(e => e.Show.Name == "Drift Sessions").ToList();
            var show = airings[0].Show;
            // The day that holds most of its airings, as they are half an hour apart and may
            // straddle midnight.
            Looper.MainLooper.Invoke(() =>
            {
                var pager = main.ActiveFragment.View.FindViewById<DatePagerView>(Resource.Id.datepager);
                pager.SelectedDate = pager.Dates.OrderByDescending(day => airings.Count(e => e.StartAt >= day && e.StartAt < day.AddDays(1))).First();
            });
            RunHost();
            SmallFollowButton[] Buttons() => Looper.MainLooper.Invoke(() => Children(main.ActiveFragment.View.FindViewById<ListView>(Resource.Id.upcomingShowsList))
                .Where(row => row.FindViewById<TextView>(Resource.Id.showTitleLabel)?.Text == show.Name)
                .Select(row => row.FindViewById<SmallFollowButton>(Resource.Id.followShowButton)).ToArray());
            Assert.True(Buttons().Length > 1);

            Looper.MainLooper.Invoke(() => Buttons()[0].PerformClick());
            await ServiceFixture.Eventually(() => service.App.FollowedShowsModel.IsFollowed(show));
            RunHost();
            // No reminders: the prompt that follows a follow is answered no.
            var prompt = global::Android.App.Dialog.Shown.OfType<global::Android.App.AlertDialog>().LastOrDefault();
            Looper.MainLooper.Invoke(() => prompt?.GetButton((int)global::Android.App.DialogButtonType.Negative).PerformClick());
            RunHost();
            Assert.All(Buttons(), button => Assert.True(button.Checked));

            Looper.MainLooper.Invoke(() => Buttons()[1].PerformClick());
            await ServiceFixture.Eventually(() => !service.App.FollowedShowsModel.IsFollowed(show));
            RunHost();
            Assert.All(Buttons(), button => Assert.False(button.Checked));
        }

        /// <summary>
        /// A member whose session the service ended is sent to the tour by the next request that
        /// the service refuses.
        /// </summary>
        [Fact]
        public async Task AMemberWhoseSessionTheServiceEndedIsSentToTheTour()
        {
            await service.Consented();
            Start();
            var session = service.App.MemberSession;
            await service.App.Api.DeleteMemberSession(session.Key, session.Member.ApiKey, System.Threading.CancellationToken.None);

            service.Host.Launch("https://www.station.example/my/likes");
            await ServiceFixture.Eventually(() =>
            {
                RunHost();
                return service.Host.Top<global::Android.App.Activity>() is TourFragmentActivity;
            });
            Assert.Null(service.App.MemberSession);
            Assert.True(main.IsDestroyed);
        }

        private Task<long[]> Favourites() => service.App.Api.GetFavorites(service.App.MemberSession.Member.Id, service.App.MemberSession.Member.ApiKey, System.Threading.CancellationToken.None)
            .ContinueWith(favourites => favourites.Result.Select(favourite => favourite.ChannelId).ToArray());

        private string[] ShowNames() => Looper.MainLooper.Invoke(() =>
            Children(main.ActiveFragment.View.FindViewById<RecyclerView>(Resource.Id.followed_shows_list_view))
                .Select(row => ServiceFixture.Descendants(row).OfType<TextView>().Select(text => text.Text).First(text => text == "Drift Sessions" || text == "Piano Portraits"))
                .ToArray());

        private void AssertShown(Type screen)
        {
            var shown = Looper.MainLooper.Invoke(() => main.ActiveFragment);
            Assert.IsType(screen, shown);
            Assert.True(shown.IsResumed);
            Assert.Same(main.FindViewById<ViewGroup>(Resource.Id.root_content), shown.View.Parent);
            // Online, neither the screen nor the player shows its no-internet layout.
            Assert.All(new[] { Resource.Id.noInternetLayout, Resource.Id.none_available_linear_layout, Resource.Id.overlay }, id => Assert.False(ServiceFixture.Shown(main.FindViewById(id))));
            // No item of its options menu shows blank.
            var menu = main.OptionsMenu;
            Assert.All(Looper.MainLooper.Invoke(() => Enumerable.Range(0, menu.Size()).Select(menu.GetItem).Where(item => item.IsVisible).ToList()),
                item => Assert.False(string.IsNullOrEmpty(item.TitleFormatted?.ToString()), $"item {item.ItemId} shows blank"));
        }

        private void Back()
        {
            Looper.MainLooper.Invoke(() => main.OnBackPressed());
            RunHost();
        }

        private void RunHost() => service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(300));

        private static bool ShowTracks(Fragment page) => ServiceFixture.Descendants(page.View)
            .Where(view => view.Id == Resource.Id.channelCellTrackTitleOverlay).All(placeholder => placeholder.Visibility == global::Android.Views.ViewStates.Gone);

        private static int Rows(Fragment page) => ServiceFixture.Descendants(page.View).Sum(view => (view as RecyclerView ?? (ViewGroup)(view as ListView))?.ChildCount ?? 0);

        private static System.Collections.Generic.IEnumerable<View> Children(ViewGroup group) => Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt);

    }
}
