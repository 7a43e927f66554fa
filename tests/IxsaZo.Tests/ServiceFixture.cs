using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Api;
using IxsaZo.Support;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxsaZo.Tests
{
    [CollectionDefinition(Name)]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
        public const string Name = "Service";
    }

    /// <summary>
    /// The replacement streaming service on a free loopback port, and the app pointed at it and
    /// started the way the host starts it (examples/Start): its Application and OnCreate.
    /// </summary>
    public sealed class ServiceFixture : IAsyncLifetime
    {
        public const string SeedEmail = "listener@example.com";
        public const string SeedPassword = "listen123";

        private static int members;

        public WebApplication Server { get; private set; }
        public string BaseUrl { get; private set; }
        public IxsaZoApplication App { get; private set; }
        public IxsaZo.Start.Host Host { get; private set; }

        public async Task InitializeAsync()
        {
            var appData = Path.Combine(AppContext.BaseDirectory, "app-data");
            if (Directory.Exists(appData)) Directory.Delete(appData, true);

            Server = await IxsaZo.Server.Program.StartAsync();
            BaseUrl = IxsaZo.Server.Program.Address(Server);
            Environment.SetEnvironmentVariable(IxsaZoAPI.BaseUrlEnvironmentVariable, BaseUrl);
            Host = new IxsaZo.Start.Host(_ => { });
            Host.StartApplication();
            App = IxsaZoApplication.Instance;
            await App.WaitForReady().WaitAsync(TimeSpan.FromSeconds(60));
        }

        public Task DisposeAsync() => Task.CompletedTask;

        /// <summary>
        /// Signs a new member up and in, so that a test starts from an account of its own.
        /// </summary>
        public async Task<IxsaZoAPI.MemberSession> SignInNewMember()
        {
            var email = $"member{Interlocked.Increment(ref members)}.{Guid.NewGuid():N}@example.com";
            await App.Api.RegisterAccount(null, null, email, "secret123", "secret123", "mobile", CancellationToken.None);
            var session = await App.Api.AuthenticateMemberSession(email, "secret123", CancellationToken.None);
            await SignIn(session);
            return session;
        }

        /// <summary>
        /// Sets the session and waits until the app has loaded what belongs to the member (its last
        /// step is the products on sale to them).
        /// </summary>
        public async Task SignIn(IxsaZoAPI.MemberSession session)
        {
            var loaded = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            void OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
            {
                if (args.PropertyName == nameof(IxsaZoApplication.ExistingInAppProducts)) loaded.TrySetResult(true);
            }
            App.PropertyChanged += OnChanged;
            try
            {
                // On the main thread, as the login screen sets it.
                global::Android.OS.Looper.MainLooper.Invoke(() => App.MemberSession = session);
                await loaded.Task.WaitAsync(TimeSpan.FromSeconds(20));
            }
            finally
            {
                App.PropertyChanged -= OnChanged;
            }
        }

        /// <summary>
        /// The member answers the privacy notice, so that it does not come first on the main screen.
        /// </summary>
        public async Task Consented()
        {
            await App.Api.PutDataPreferences(new IxsaZoAPI.DataPreferences { PersonalizeAds = true });
            await App.RefreshDataPreferencesAsync(CancellationToken.None);
        }

        /// <summary>
        /// Starts the program again, as its next start would: the host (examples/Start) starts the
        /// app anew on the files this one keeps (its settings saved first, as the app saves them),
        /// against the same service. Returns what it printed.
        /// </summary>
        public async Task<string> StartAgain()
        {
            await SettingsStorage.ApplicationSettings.Save();
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll"))
            {
                RedirectStandardOutput = true,
                Environment = { [IxsaZoAPI.BaseUrlEnvironmentVariable] = BaseUrl }
            };
            using (var started = Process.Start(start))
            {
                var printed = await started.StandardOutput.ReadToEndAsync();
                await started.WaitForExitAsync();
                return printed;
            }
        }

        public async Task<string> Get(string path)
        {
            using (var client = new HttpClient())
            {
                return await client.GetStringAsync(BaseUrl + path);
            }
        }

        /// <summary>
        /// A view and every view in its tree, in order.
        /// </summary>
        public static IEnumerable<global::Android.Views.View> Descendants(global::Android.Views.View view) =>
            new[] { view }.Concat(view is global::Android.Views.ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).SelectMany(Descendants) : Enumerable.Empty<global::Android.Views.View>());

        /// <summary>
        /// The view is visible and so is every view it lies in.
        /// </summary>
        public static bool Shown(global::Android.Views.View view) =>
            view?.Visibility == global::Android.Views.ViewStates.Visible && (!(view.Parent is global::Android.Views.View parent) || Shown(parent));

        public static async Task Eventually(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until) throw new TimeoutException("The condition did not come true in time.");
                await Task.Delay(50);
            }
        }
    }
}
