using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Fragments;
using IxsaZo.Android.Support;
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
            service.Host.Launch();
            RunHost();
            main = service.Host.Top<MainActivity>();
        }

        /// <summary>
        /// Leaves the app as the tests find it, and fails a test in which the main thread crashed.
        /// </summary>
        public Task DisposeAsync()
        {
            Looper.MainLooper.Invoke(() => main.FinishAffinity());
            RunHost();
            Assert.Empty(Looper.MainLooper.UncaughtExceptions.Skip(crashes));
            return Task.CompletedTask;
        }

        [Fact]
        public async Task TheHubsTabsListThePopularAndAllChannelsAndTheStyles()
        {
            var hub = Assert.IsType<ChannelsNavigatorFragment>(main.ActiveFragment);
            var pages = hub.ChildFragmentManager.Fragments;
            Assert.Equal(new[] { typeof(ChannelsListFragment), typeof(ChannelsListFragment), typeof(StylesListFragment), typeof(FavoritesListFragment) }, pages.Select(page => page.GetType()));
            Assert.All(pages, page => Assert.True(page.IsResumed));

            await ServiceFixture.Eventually(() => Looper.MainLooper.Invoke(() => Rows(pages[0]) > 0 && Rows(pages[1]) > Rows(pages[0]) && Rows(pages[2]) > 0));
        }

        [Theory]
        [InlineData(NavResourceHelper.KeyTracks, typeof(TracksFragment))]
        [InlineData(NavResourceHelper.KeyPremium, typeof(PremiumFragment))]
        [InlineData(NavResourceHelper.KeySettings, typeof(SettingsFragment))]
        public void ADrawerEntryOpensItsScreenAndBackReturnsToTheHub(string key, Type screen)
        {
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
            service.Host.Launch("https://www.station.example" + link);
            RunHost();
            AssertShown(screen);

            for (var back = 0; back < backs; back++) Back();
            AssertShown(typeof(ChannelsNavigatorFragment));
        }

        private void AssertShown(Type screen)
        {
            var shown = Looper.MainLooper.Invoke(() => main.ActiveFragment);
            Assert.IsType(screen, shown);
            Assert.True(shown.IsResumed);
            Assert.Same(main.FindViewById<ViewGroup>(Resource.Id.root_content), shown.View.Parent);
        }

        private void Back()
        {
            Looper.MainLooper.Invoke(() => main.OnBackPressed());
            RunHost();
        }

        private void RunHost() => service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(300));

        private static int Rows(Fragment page) => Descendants(page.View).Sum(view => (view as RecyclerView ?? (ViewGroup)(view as ListView))?.ChildCount ?? 0);

        private static System.Collections.Generic.IEnumerable<View> Children(ViewGroup group) => Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt);

        private static System.Collections.Generic.IEnumerable<View> Descendants(View view) =>
            new[] { view }.Concat(view is ViewGroup group ? Children(group).SelectMany(Descendants) : Enumerable.Empty<View>());
    }
}
