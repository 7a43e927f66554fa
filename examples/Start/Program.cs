// examples/Start: starts the app the way Android would, on the stand-in (Host.cs), and prints each
// step. Usage: Start [--sign-in EMAIL PASSWORD] [LINK]
// The app finds the streaming service at IXSAZO_API_BASE_URL. With --sign-in, the user's part is
// played where the app waits for it: on the tour, "listen"; on the login screen, the e-mail and
// password typed and "log in". A LINK is handed to the launcher activity as a deep link is.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Widget;
using IxsaZo.Android.Activities;

namespace IxsaZo.Start
{
    public static class Program
    {
        private static readonly TimeSpan Quiet = TimeSpan.FromSeconds(5);

        public static int Main(string[] args)
        {
            var arguments = new List<string>(args);
            string email = null, password = null;
            var signIn = arguments.IndexOf("--sign-in");
            if (signIn >= 0)
            {
                email = arguments[signIn + 1];
                password = arguments[signIn + 2];
                arguments.RemoveRange(signIn, 3);
            }

            var host = new Host(Console.WriteLine);
            host.StartApplication();
            host.Launch(arguments.FirstOrDefault());
            host.RunStartedIntents(Quiet);

            if (email != null && host.Top<TourFragmentActivity>() is TourFragmentActivity tour)
            {
                Console.WriteLine("user: taps \"listen\" on the tour");
                Looper.MainLooper.Invoke(() => tour.FindViewById<Button>(Resource.Id.listenBtn).PerformClick());
                host.RunStartedIntents(Quiet);
            }

            if (email != null && host.Top<LoginActivity>() is LoginActivity login)
            {
                Console.WriteLine($"user: types {email} and the password, taps \"log in\"");
                Looper.MainLooper.Invoke(() =>
                {
                    login.FindViewById<EditText>(Resource.Id.loginEmail).Text = email;
                    login.FindViewById<EditText>(Resource.Id.loginPassword).Text = password;
                    login.FindViewById<Button>(Resource.Id.login).PerformClick();
                });
                host.RunStartedIntents(Quiet);
            }

            var onScreen = host.Top<global::Android.App.Activity>();
            var screen = Looper.MainLooper.Invoke(() => (onScreen as MainActivity)?.ActiveFragment);
            Console.WriteLine("host: the app is idle; on screen: " + (onScreen?.GetType().Name ?? "nothing") + (screen == null ? "" : $" ({screen.Key})"));
            foreach (var page in Looper.MainLooper.Invoke(() => screen?.ChildFragmentManager.Fragments.ToList() ?? new List<global::Android.Support.V4.App.Fragment>()))
                Console.WriteLine($"host: {screen.Key} shows {page.GetType().Name} with {Looper.MainLooper.Invoke(() => Rows(page.View))} rows");
            return 0;
        }

        /// <summary>
        /// The rows that the lists in a view's tree show.
        /// </summary>
        private static int Rows(global::Android.Views.View view) => view switch
        {
            global::Android.Support.V7.Widget.RecyclerView list => list.ChildCount,
            ListView list => list.ChildCount,
            global::Android.Views.ViewGroup group => Enumerable.Range(0, group.ChildCount).Sum(index => Rows(group.GetChildAt(index))),
            _ => 0
        };
    }
}
