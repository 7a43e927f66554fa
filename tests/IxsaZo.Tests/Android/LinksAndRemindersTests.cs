/*
 * Drives the running app end to end through the shared service fixture and its host. Links are
 * launched as Android would deliver them, the intents the app starts are run, and each test then
 * checks which screen, dialog, browser intent or tune-in the link led to. Reminder tests follow a
 * show through ShowDetailViewModel, then read the alarms AlarmManager recorded after a saved count
 * and compare them with the app's upcoming subscribed events, each two minutes early. Playlist
 * tests check PlaylistDetailViewModel's follow count and follow state against the service. All
 * tests in the collection share one app, host and static Android lists, so most sign in a fresh
 * member and undo in finally what they changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;
using Android.Content.PM;
using Android.OS;
using IxsaZo.Android.Activities;
using IxsaZo.Android.BroadcastReceivers;
using IxsaZo.Android.Fragments;
using IxsaZo.Android.Services;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using UrbanAirship.Push;
using Xunit;
using AlarmManager = Android.App.AlarmManager;
using NotificationManager = Android.App.NotificationManager;
using AlarmType = Android.App.AlarmType;
using AppIndex = Android.Gms.AppIndexing.AppIndex;

namespace IxsaZo.Tests.Android
{
    /// <summary>
    /// Deep links routed by the running app, show reminders scheduled through the reminder service,
    /// and a playlist's detail screen.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class LinksAndRemindersTests
    {
        /// <summary>
        /// The span handed to the host's RunStartedIntents after each open, push, tap or reminder
        /// change, for acting on the intents the app started.
        /// </summary>
        private static readonly TimeSpan Quiet = TimeSpan.FromSeconds(1);

        private readonly ServiceFixture service;

        public LinksAndRemindersTests(ServiceFixture service)
        {
            this.service = service;
        }

        private IxsaZoApplication App => service.App;

        /// <summary>
        /// A static list that only grows across tests, so each test saves its Count first and looks
        /// only at the intents after it with Skip.
        /// </summary>
        private static IReadOnlyList<Intent> StartedIntents => global::Android.App.Application.StartedIntents;

        /// <summary>
        /// Opens a link as Android does: the launcher activity gets it, then the intents the app
        /// starts are acted on. Returns the main screen.
        /// </summary>
        private MainActivity Open(string link)
        {
            // The launcher activity receives the link; routing it means starting further intents,
            // which take effect only when the host runs them below.
            service.Host.Launch(link);
            service.Host.RunStartedIntents(Quiet);
            // Callers use the returned activity for its ActiveFragment and search box; the same
            // MainActivity is returned for later links in one test.
            return service.Host.Top<MainActivity>();
        }

        /// <summary>
        /// Builds a ResolveInfo as PackageManager.InstalledActivities holds it, naming one activity
        /// by package and class, so tests can make a browser, the app itself or a chat app
        /// resolvable.
        /// </summary>
        private static ResolveInfo Activity(string package, string name) =>
            new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = package, Name = name } };

        /// <summary>
        /// A play link tunes in at once; a channel link with play=true goes through the pre-roll
        /// check first (no ad can be had here, so the tune-in goes ahead without one).
        /// </summary>
        [Theory]
        [InlineData("https://www.station.example/play/ambient-drift", "ambient-drift")]
        [InlineData("example.station://channels/2?play=true", "baroque")]
        public async Task AChannelLinkTunesIn(string link, string channelKey)
        {
            // The two InlineData rows name a channel by key in the path and by numeric id with
            // play=true; the id row expects key baroque, so id 2 and that key must refer to the
            // same channel in the service's data.
            await service.SignInNewMember();
            try
            {
                Open(link);
                // Nothing in this file reports the engine ready, so a started tune-in stays
                // buffering; buffering on the expected channel key shows the link reached the
                // player.
                await ServiceFixture.Eventually(() => App.AudioPlayer.CurrentChannel?.Key == channelKey && App.AudioPlayer.IsBuffering);
            }
            finally
            {
                // Stopped in finally so the shared player is not left tuned in when the wait times
                // out.
                App.AudioPlayer.Stop();
            }
        }

        [Fact]
        public async Task TheTrackOnAirIsIndexedWithItsLink()
        {
            await service.SignInNewMember();
            try
            {
                Open("https://www.station.example/play/calm-piano");
                // StartedAction is the last indexing action the app started; its object name must
                // read artist, space, hyphen, space, title for the track now on air, so the wait
                // also covers the track changing before indexing.
                await ServiceFixture.Eventually(() => App.AudioPlayer.Track != null && AppIndex.StartedAction?.Object.Name == $"{App.AudioPlayer.Track.DisplayArtist} - {App.AudioPlayer.Track.DisplayTitle}");
                // The indexed URL ends with the track id and then the channel key, for example a
                // track with id 101 on calm-piano gives a path ending /tracks/101/calm-piano.
                Assert.EndsWith($"/tracks/{App.AudioPlayer.Track.Id}/calm-piano", AppIndex.StartedAction.Object.Url.ToString());
                Assert.Equal("http://schema.org/ViewAction", AppIndex.StartedAction.Type);
            }
            finally
            {
                App.AudioPlayer.Stop();
            }
        }

        [Fact]
        public async Task APushWithAChannelLinkTunesInWhenItIsOpened()
        {
            await service.SignInNewMember();
            try
            {
                // The push carries the link in its extras under the push library's deep-link key,
                // the only place the app can find it when the push is opened.
                var extras = new Bundle();
                extras.PutString(PushManager.ExtraDeepLink, "https://www.station.example/play/late-jazz");
                // Delivering the push to the application starts the intents that open it; only
                // after the host runs them does the tune-in begin.
                PushManager.Deliver(service.Host.Application, "Late Night Jazz is on now", extras);
                service.Host.RunStartedIntents(Quiet);
                await ServiceFixture.Eventually(() => App.AudioPlayer.CurrentChannel?.Key == "late-jazz" && App.AudioPlayer.IsBuffering);
            }
            finally
            {
                App.AudioPlayer.Stop();
            }
        }

        /// <summary>
        /// The seed member's account is old enough for video ads, so a pre-roll is due; MoPub fills
        /// no interstitial here, and the tune-in goes ahead without one.
        /// </summary>
        [Fact]
        public async Task ADueVideoPrerollThatNoAdFillsLetsTheTuneInGoAhead()
        {
            // The seed member is signed in instead of a fresh one because video prerolls wait for
            // an account to reach a certain age, which a member made seconds ago has not.
            await service.SignIn(await App.Api.AuthenticateMemberSession(ServiceFixture.SeedEmail, ServiceFixture.SeedPassword, CancellationToken.None));
            try
            {
                // The channels page comes first so the app can reach the state where a video
                // preroll is due before the play link arrives.
                Open("https://www.station.example/channels");
                // Waiting here guarantees the following play link goes down the due-preroll path
                // rather than a plain tune-in.
                await ServiceFixture.Eventually(() => App.AdManager.ShouldPlayVideoPreroll);
                Open("example.station://channels/5?play=true");
                // Channel id 5 in the link must resolve to the late-jazz channel; reaching
                // buffering means the preroll step let the tune-in go on.
                await ServiceFixture.Eventually(() => App.AudioPlayer.CurrentChannel?.Key == "late-jazz" && App.AudioPlayer.IsBuffering);
            }
            finally
            {
                App.AudioPlayer.Stop();
                // The seed member's session is cleared on the main looper so the next test does
                // not start signed in as this member.
                Looper.MainLooper.Invoke(() => App.MemberSession = null);
            }
        }

        [Fact]
        public async Task SearchShowAndChannelLinksOpenTheirScreens()
        {
            await service.SignInNewMember();
            // The search link's q parameter, here piano, must land in the search box of the search
            // screen.
            var main = Open("https://www.station.example/search?q=piano");
            Assert.IsType<SearchFragment>(main.ActiveFragment);
            Assert.Equal("piano", main.SearchBoxView.Query);

            Open("https://www.station.example/shows/piano-portraits");
            await ServiceFixture.Eventually(() => main.ActiveFragment is RadioShowDetailFragment);
            // The show's slug in the link is resolved to its numeric id, 2 for piano-portraits,
            // which the detail fragment receives as a long argument.
            Assert.Equal(2, main.ActiveFragment.Arguments.GetLong("RadioShowDetailFragment.ShowId"));

            // Without play=true a channel link opens the channel's page and leaves the player alone.
            Open("example.station://channels/4");
            // The id in the link reaches the channel detail fragment's arguments as an int.
            Assert.Equal(4, Assert.IsType<ChannelDetailFragment>(main.ActiveFragment).Arguments.GetInt("ChannelDetailFragment.channelId"));
            // Passes when nothing is playing too, since a null current channel id differs from 4.
            Assert.NotEqual(4, App.AudioPlayer.CurrentChannel?.Id);
        }

        [Fact]
        public async Task AnEventLinkOpensTheEventPageWithItsShowAndEpisodes()
        {
            await service.SignInNewMember();
            // An upcoming airing of show 2 is picked so the page has a known show name, Piano
            // Portraits, to check.
            var airing = App.UpcomingEvents.First(e => e.Show.Id == 2);
            var main = Open($"https://www.station.example/events/{airing.Id}");
            var page = Assert.IsType<RadioShowEventDetailFragment>(main.ActiveFragment);

            // The page names the show in its header and lists the show's episodes below it.
            await ServiceFixture.Eventually(() => Looper.MainLooper.Invoke(() =>
                page.View.FindViewById<TextView>(Resource.Id.show_name_text_view)?.Text == "Piano Portraits"
                && ServiceFixture.Descendants(page.View).OfType<ListView>().Single().ChildCount > 1));
            // The fragment's title names the show as well, matching the header.
            Assert.Equal("Piano Portraits", page.Title);

            // Another event's page opened over it, Back leaves this one active and shown.
            Open($"https://www.station.example/events/{App.UpcomingEvents.First(e => e.Id != airing.Id).Id}");
            // The second event link made a different fragment active.
            Assert.NotSame(page, main.ActiveFragment);
            // Back is pressed on the main looper, where fragment transactions run.
            Looper.MainLooper.Invoke(main.OnBackPressed);
            // The back-stack pop may start intents that the host has to run before the checks
            // below.
            service.Host.RunStartedIntents(Quiet);
            // Back must bring back the same fragment instance, not a fresh one for the same event.
            Assert.Same(page, main.ActiveFragment);
            // The fragment's view must be attached again inside the root content container, so the
            // page is shown as well as active.
            Assert.Same(main.FindViewById(Resource.Id.root_content), page.View?.Parent);
        }

        [Theory]
        [InlineData("https://www.station.example/member/reset_password/token123", typeof(ResetPasswordActivity), ResetPasswordActivity.TokenKey, "token123")]
        [InlineData("https://www.station.example/member/forgot?fromsocial=facebook", typeof(RequestResetPasswordActivity), RequestResetPasswordActivity.ForSocialLoginExtraKey, "facebook")]
        public async Task AMemberLinkStartsItsPasswordScreen(string link, Type screen, string extra, string value)
        {
            await service.SignInNewMember();
            Open(link);
            // Finds the newest unfinished activity of the expected type; null when none started,
            // which fails the check below.
            var started = service.Host.Activities.LastOrDefault(activity => activity.GetType() == screen && !activity.IsFinishing);
            try
            {
                // The password screen must be on top, not merely started behind the main screen.
                Assert.Same(started, service.Host.Top<global::Android.App.Activity>());
                // The token from the path, or the fromsocial query value, is handed to the screen
                // as a string extra under the screen's own key.
                Assert.Equal(value, started.Intent.GetStringExtra(extra));
            }
            finally
            {
                // Finished even when a check fails so the screen does not stay on top for later
                // tests; started can be null, hence the null-conditional call.
                started?.Finish();
            }
        }

        [Theory]
        [InlineData("https://www.station.example/about-us", "https://www.station.example/about-us")]
        [InlineData("example.station://about-us", "http://www.station.example/about-us")]
        [InlineData("https://www.station.example/play/no-such-channel", "https://www.station.example/play/no-such-channel")]
        [InlineData("https://www.station.example/play", "https://www.station.example/play")]
        public async Task ALinkTheAppCannotRouteOpensInTheBrowserNeverInTheAppItself(string link, string opened)
        {
            await service.SignInNewMember();
            // Both a browser and the app's own launcher are made resolvable, so a view intent for
            // the link could go to either; the test requires the browser.
            var browser = Activity("org.example.browser", "org.example.browser.BrowserActivity");
            var itself = Activity(Config.Instance.PackageId, "com.ixsazo.cr.MainLauncherActivity");
            PackageManager.InstalledActivities.AddRange(new[] { browser, itself });
            try
            {
                var before = StartedIntents.Count;
                Open(link);

                // Single: exactly one view intent may be started for the link, so a second attempt
                // or a retry through the app fails the test.
                var view = StartedIntents.Skip(before).Single(intent => intent.Action == Intent.ActionView);
                // Web links pass through unchanged, even a play link with an unknown channel or no
                // channel at all, while the custom-scheme link is rewritten to an http address on
                // the site.
                Assert.Equal(opened, view.Data.ToString());
                // The view intent is addressed to the browser's package explicitly, so it can
                // never resolve back into the app.
                Assert.Equal("org.example.browser", view.Component.PackageName);
            }
            finally
            {
                // Both entries are removed so later tests see the installed activities as they
                // were.
                PackageManager.InstalledActivities.Remove(browser);
                PackageManager.InstalledActivities.Remove(itself);
            }
        }

        [Fact]
        public async Task ATrackLinkOpensTheTrackDialogAndNothingElse()
        {
            await service.SignInNewMember();
            var browser = Activity("org.example.browser", "org.example.browser.BrowserActivity");
            PackageManager.InstalledActivities.Add(browser);
            // Only uncaught main-looper exceptions after this count belong to this test.
            var crashes = Looper.MainLooper.UncaughtExceptions.Count;
            try
            {
                var before = StartedIntents.Count;
                Open("https://www.station.example/tracks/101");

                // The dialog is found among all dialogs ever shown by its title view; Morning
                // Etude is the title the service gives track 101.
                await ServiceFixture.Eventually(() => global::Android.App.Dialog.Shown.Any(shown => shown.FindViewById<TextView>(Resource.Id.TextView_dt_title)?.Text == "Morning Etude"));
                // Despite the browser being installed, a track link must not be handed on as a
                // view intent.
                Assert.DoesNotContain(StartedIntents.Skip(before), intent => intent.Action == Intent.ActionView);
                // The dialog is dismissed so the count below starts from a clean state.
                Looper.MainLooper.Invoke(() => global::Android.App.Dialog.Shown.Last().Dismiss());
                // A track the service does not know opens nothing and crashes nothing.
                var dialogs = global::Android.App.Dialog.Shown.Count;
                // Track 999 is unknown to the service; even with play=true the link must show no
                // dialog and throw nothing on the main looper.
                Open("https://www.station.example/tracks/999?play=true");
                Assert.Equal(dialogs, global::Android.App.Dialog.Shown.Count);
                Assert.Empty(Looper.MainLooper.UncaughtExceptions.Skip(crashes));
            }
            finally
            {
                PackageManager.InstalledActivities.Remove(browser);
            }
        }

        /// <summary>
        /// The reminder alarms the app set since the given count: the event each is for, and when.
        /// </summary>
        private static List<(int EventId, long At)> RemindersSince(int alarms) => AlarmManager.SetAlarms.Skip(alarms)
            .Where(alarm => alarm.Operation.Intent.Action == ReminderService.ActionNotify)
            .Select(alarm =>
            {
                // Each reminder alarm must name ReminderBroadcastReceiver as its explicit
                // component.
                Assert.Equal(typeof(ReminderBroadcastReceiver).FullName, alarm.Operation.Intent.Component.ClassName);
                // RtcWakeup means a wall-clock trigger time that wakes the device, so a reminder
                // fires while the device sleeps.
                Assert.Equal(AlarmType.RtcWakeup, alarm.Type);
                // A missing event id extra reads as -1, which never matches an expected event;
                // Distinct after this merges an alarm set again for the same event and time into
                // one entry.
                return (alarm.Operation.Intent.GetIntExtra(ReminderService.EventIdKey, -1), alarm.TriggerAtMillis);
            })
            .Distinct().ToList();

        /// <summary>
        /// One entry per upcoming subscribed event: its id and its start minus two minutes in Unix
        /// milliseconds, for example a start of 20:00:00 gives the millisecond value of 19:58:00;
        /// the comparison is ordered, so alarms must be set in this list's order.
        /// </summary>
        private List<(int EventId, long At)> ExpectedReminders() => App.EventReminder.UpcomingSubscribedEvents
            .Select(e => ((int)e.Id, e.StartAt.Value.AddMinutes(-2).ToUnixTimeMilliseconds())).ToList();

        [Fact]
        public async Task AFollowedShowsReminderSetsAnAlarmTwoMinutesBeforeEachUpcomingAiring()
        {
            await service.SignInNewMember();
            // Show 2 is the show with known upcoming airings; its detail must load before it can
            // be followed.
            var detail = new ShowDetailViewModel(App, 2L);
            await ServiceFixture.Eventually(() => detail.Show != null);
            // The show is followed before its reminder is switched on, as the app offers reminders
            // for followed shows.
            Assert.Equal(AsyncOperationStatus.Success, await detail.FollowShow());
            // Alarms set by earlier tests are skipped from here on.
            var alarms = AlarmManager.SetAlarms.Count;
            try
            {
                // Switching the reminder on makes the app start the reminder service; running the
                // host lets it set its alarms.
                detail.ReminderEnabled = true;
                service.Host.RunStartedIntents(Quiet);

                var expected = ExpectedReminders();
                // Without at least one expected reminder the equality below could pass with
                // nothing scheduled.
                Assert.NotEmpty(expected);
                // A new member follows only show 2, so every subscribed event must belong to it.
                Assert.All(App.EventReminder.UpcomingSubscribedEvents, e => Assert.Equal(2, e.Show.Id));
                Assert.Equal(expected, RemindersSince(alarms));
                // The service also sets itself a refresh of the schedule.
                Assert.Contains(AlarmManager.SetAlarms.Skip(alarms), alarm => alarm.Operation.Intent.Action == ReminderService.ActionUpdate);
            }
            finally
            {
                // Undone in reverse order so the shared app keeps no reminder or follow for the
                // next test.
                detail.ReminderEnabled = false;
                await detail.UnfollowShow();
                detail.Dispose();
            }
        }

        [Fact]
        public async Task TwoRemindersFireAtTheirTimeAndEachNotificationTappedOpensItsEventAndTunesIn()
        {
            await service.SignInNewMember();
            var crashes = Looper.MainLooper.UncaughtExceptions.Count;
            var detail = new ShowDetailViewModel(App, 2L);
            await ServiceFixture.Eventually(() => detail.Show != null);
            Assert.Equal(AsyncOperationStatus.Success, await detail.FollowShow());
            // The show's next two airings are moved to start in two minutes and a second or two:
            // their reminders are due at once.
            var airings = App.UpcomingEvents.Where(e => e.Show.Id == 2).OrderBy(e => e.StartAt).Take(2).ToList();
            // Starting two minutes and one or two seconds ahead puts each reminder time one or two
            // seconds from now, one second apart.
            airings[0].StartAt = DateTimeOffset.Now.AddMinutes(2).AddSeconds(1);
            airings[1].StartAt = DateTimeOffset.Now.AddMinutes(2).AddSeconds(2);
            // The host's NotificationManager keeps posted notifications keyed by id, which for
            // reminders is the event id.
            var notifications = (NotificationManager)service.Host.Application.GetSystemService(Context.NotificationService);
            try
            {
                detail.ReminderEnabled = true;
                // The host runs in short slices until both reminder notifications have been
                // posted.
                await ServiceFixture.Eventually(() =>
                {
                    service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(10));
                    return airings.All(airing => notifications.Posted.ContainsKey((int)airing.Id));
                });
                // By the time both are posted the clock has passed the later airing's reminder
                // time.
                Assert.True(DateTimeOffset.Now >= airings[1].StartAt.Value.AddMinutes(-2));

                // Tapped in reverse order so each tap has to open its own event rather than the
                // newest or oldest one.
                foreach (var airing in new[] { airings[1], airings[0] })
                {
                    notifications.Tap((int)airing.Id);
                    // Tapping a reminder removes its notification.
                    Assert.False(notifications.Posted.ContainsKey((int)airing.Id));
                    service.Host.RunStartedIntents(Quiet);
                    // The tap brings MainActivity to the event page, whose argument is the tapped
                    // airing's id.
                    var page = Assert.IsType<RadioShowEventDetailFragment>(service.Host.Top<MainActivity>().ActiveFragment);
                    Assert.Equal(airing.Id, page.Arguments.GetLong("RadioShowEventDetailFragment.EventId"));
                    // The tap also tunes in to the channel the show airs on.
                    await ServiceFixture.Eventually(() => App.AudioPlayer.CurrentChannel?.Id == airing.Show.Channel.Id && App.AudioPlayer.IsBuffering);
                }
            }
            finally
            {
                App.AudioPlayer.Stop();
                detail.ReminderEnabled = false;
                await detail.UnfollowShow();
                detail.Dispose();
                // The main activity and its task are finished so later tests launch fresh.
                Looper.MainLooper.Invoke(() => service.Host.Top<MainActivity>()?.FinishAffinity());
                service.Host.RunStartedIntents(Quiet);
            }
            // Checked after the cleanup so a crash during teardown also fails the test.
            Assert.Empty(Looper.MainLooper.UncaughtExceptions.Skip(crashes));
        }

        [Fact]
        public async Task WithRemindersSwitchedOffNothingIsScheduledUntilTheyAreOnAgain()
        {
            await service.SignInNewMember();
            var detail = new ShowDetailViewModel(App, 2L);
            await ServiceFixture.Eventually(() => detail.Show != null);
            Assert.Equal(AsyncOperationStatus.Success, await detail.FollowShow());
            var alarms = AlarmManager.SetAlarms.Count;
            var intents = StartedIntents.Count;
            try
            {
                // The global switch goes off before the show's reminder is turned on.
                App.EventReminder.IsGlobalShowReminderEnabled = false;
                detail.ReminderEnabled = true;
                service.Host.RunStartedIntents(Quiet);

                // With the global switch off the app lists no subscribed events at all.
                Assert.Empty(App.EventReminder.UpcomingSubscribedEvents);
                // Not even the reminder service is started.
                Assert.DoesNotContain(StartedIntents.Skip(intents), intent => intent.Component?.ClassName == typeof(ReminderService).FullName);
                Assert.Empty(RemindersSince(alarms));

                // Turning the global switch back on alone schedules the show's alarms; the show's
                // own setting is not touched again.
                App.EventReminder.IsGlobalShowReminderEnabled = true;
                service.Host.RunStartedIntents(Quiet);
                Assert.NotEmpty(RemindersSince(alarms));
                Assert.Equal(ExpectedReminders(), RemindersSince(alarms));
            }
            finally
            {
                // The switch is restored even on failure, since it is shared app state.
                App.EventReminder.IsGlobalShowReminderEnabled = true;
                detail.ReminderEnabled = false;
                await detail.UnfollowShow();
                detail.Dispose();
            }
        }

        [Fact]
        public async Task APlaylistsFollowerCountMovesWhenItIsFollowedAndUnfollowed()
        {
            await service.SignInNewMember();
            using (var detail = new PlaylistDetailViewModel(App, "sunday-brunch-jazz"))
            {
                await ServiceFixture.Eventually(() => detail.Playlist != null);
                // The count before following, the base for every check below.
                var followers = detail.Playlist.FollowCount;
                Assert.False(detail.IsFollowing);

                detail.FollowPlaylist();
                // The count rises at once, before the service has answered; IsFollowing changes
                // only later.
                Assert.Equal(followers + 1, detail.Playlist.FollowCount);
                await ServiceFixture.Eventually(() => detail.IsFollowing == true);

                // Following again counts nobody twice; the service counts the new follower too.
                detail.FollowPlaylist();
                // A second follow while already following leaves the count at one more than
                // before.
                Assert.Equal(followers + 1, detail.Playlist.FollowCount);
                // A new view model loads the playlist afresh, so its count and state come from the
                // service.
                using (var reopened = new PlaylistDetailViewModel(App, detail.Playlist.Id))
                {
                    await ServiceFixture.Eventually(() => reopened.Playlist != null);
                    Assert.Equal(followers + 1, reopened.Playlist.FollowCount);
                    Assert.True(reopened.IsFollowing);
                }

                detail.UnfollowPlaylist();
                // Unfollowing puts the count back to its starting value at once.
                Assert.Equal(followers, detail.Playlist.FollowCount);
                await ServiceFixture.Eventually(() => detail.IsFollowing == false);
            }
        }

        [Fact]
        public async Task AFollowTheServiceRefusesPutsTheCountBack()
        {
            // The session is kept so it can be deleted on the service below.
            var session = await service.SignInNewMember();
            try
            {
                using (var detail = new PlaylistDetailViewModel(App, "deep-focus"))
                {
                    await ServiceFixture.Eventually(() => detail.Playlist != null);
                    var followers = detail.Playlist.FollowCount;
                    // The session ends on the service while the app still holds it.
                    await App.Api.DeleteMemberSession(session.Key, session.Member.ApiKey, CancellationToken.None);

                    // Told twice: once when the count goes up, once when it is put back.
                    var told = 0;
                    // Change notifications may come from other threads, hence the interlocked
                    // count.
                    detail.PropertyChanged += (sender, args) =>
                    {
                        if (args.PropertyName == nameof(detail.IsFollowing)) Interlocked.Increment(ref told);
                    };
                    detail.FollowPlaylist();
                    // Volatile.Read pairs with the Interlocked increment so the wait sees the
                    // handler's updates.
                    await ServiceFixture.Eventually(() => Volatile.Read(ref told) == 2);

                    // After the service refuses, the count is back to its starting value and the
                    // playlist is not followed.
                    Assert.Equal(followers, detail.Playlist.FollowCount);
                    Assert.False(detail.IsFollowing);
                }
            }
            finally
            {
                // A new sign-in replaces the session the service no longer knows, so the next test
                // does not inherit it.
                await service.SignInNewMember();
            }
        }

        [Fact]
        public async Task APlaylistsListenHistoryShowsTheLatestTrackFirst()
        {
            await service.SignInNewMember();
            // Playlist 1 gets track 107 and then track 103 as its track changes.
            await App.Api.PostPlaylistTrackChangedEvent(1, 107, CancellationToken.None);
            await Task.Delay(1100); // history keeps whole seconds
            await App.Api.PostPlaylistTrackChangedEvent(1, 103, CancellationToken.None);

            using (var detail = new PlaylistDetailViewModel(App, 1L))
            {
                // The history must hold exactly the two changes posted above.
                await ServiceFixture.Eventually(() => detail.RecentTracks.Count == 2);
                // Playlist id 1 is the deep-focus playlist.
                Assert.Equal("deep-focus", detail.Playlist.Slug);
                // Latest first: 103, posted last, comes before 107.
                Assert.Equal(new long?[] { 103, 107 }, detail.RecentTracks.Select(t => t.TrackId));
            }
        }

        [Fact]
        public async Task APlaylistTheServiceDoesNotKnowShowsTheLoadErrorAndCannotBePlayed()
        {
            await service.SignInNewMember();
            using (var detail = new PlaylistDetailViewModel(App, "no-such-playlist"))
            {
                // Waits for loading to end as well as for the error flag, so the checks below see
                // the final state.
                await ServiceFixture.Eventually(() => detail.ErrorLoadingDetails && !detail.LoadingDetails);
                Assert.Null(detail.Playlist);
                // Follow state stays unknown, null, when nothing loaded.
                Assert.Null(detail.IsFollowing);
                // Play returns false when there is no playlist to play.
                Assert.False(detail.Play());
            }
        }
    }
}
