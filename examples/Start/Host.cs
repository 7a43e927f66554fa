// The host's part of Android for the app on the stand-in: what Android does for an installed app, and
// no more, each call made on the app's main thread (Looper.MainLooper). It creates the app's
// Application and runs its OnCreate, creates the launcher activity with its intent and runs its
// lifecycle through Instrumentation, then acts on each intent the app hands to StartActivity,
// StartService or SendBroadcast: an activity of the app is created and run, the one below it paused
// and stopped and brought back when it finishes (a single-task one that is already there gets the
// intent, those above it finishing), a service is created and started, a receiver of the app gets its
// broadcast (one without a component, to each receiver whose intent filter names its action); a view
// intent for the app's package goes to the launcher activity, which holds the deep-link filters; an
// intent for outside the app (the browser, a share sheet ...) is only printed, and if the app started
// it for a result, the user comes back with back (canceled, no data); Google Play's purchase screen
// answers as its stand-in (BillingService.Purchase) does. Each alarm whose time has come sends its
// pending intent. A service of the app that the app binds is created if need be (anew once it has
// stopped), and its binder handed to the app's connection; so is Google Play billing's binder (its
// stand-in's) for its bind; another bind outside the app is only printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Com.Android.Vending.Billing;

namespace IxsaZo.Start
{
    public sealed class Host
    {
        public const string LauncherActivityName = "com.ixsazo.cr.MainLauncherActivity";

        private static readonly Assembly AppAssembly = typeof(IxsaZo.Android.Application).Assembly;

        private readonly Instrumentation instrumentation = new Instrumentation();
        private readonly Action<string> print;
        private int handledIntents;
        private int handledBindings;
        private int serviceStarts;

        public Host(Action<string> print)
        {
            this.print = print;
        }

        public IxsaZo.Android.Application Application { get; private set; }

        public List<Activity> Activities { get; } = new List<Activity>();

        public List<Service> Services { get; } = new List<Service>();

        public IxsaZo.Android.Application StartApplication()
        {
            handledIntents = global::Android.App.Application.StartedIntents.Count;
            handledBindings = global::Android.App.Application.Bindings.Count;
            print("host: creating the app's Application and running its OnCreate");
            Looper.MainLooper.Invoke(() =>
            {
                Application = new IxsaZo.Android.Application(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
            });
            return Application;
        }

        /// <summary>
        /// Starts the launcher activity, with a link as the intent's data when one is given.
        /// </summary>
        public Activity Launch(string link = null)
        {
            var intent = link == null
                ? new Intent("android.intent.action.MAIN")
                : new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(link));
            intent.Component = new ComponentName(Application, Launcher);
            return Looper.MainLooper.Invoke(() => StartActivity(Launcher, intent));
        }

        /// <summary>
        /// Acts on each intent the app starts and each service it binds, and fires each alarm whose
        /// time has come, until no intent has come for the quiet time.
        /// </summary>
        public void RunStartedIntents(TimeSpan quiet)
        {
            var lastIntentAt = DateTime.UtcNow;
            while (DateTime.UtcNow - lastIntentAt < quiet)
            {
                Looper.MainLooper.Invoke(AlarmManager.FireDue);
                var intents = global::Android.App.Application.StartedIntents;
                var bindings = global::Android.App.Application.Bindings;
                if (handledIntents < intents.Count)
                {
                    var intent = intents[handledIntents++];
                    Looper.MainLooper.Invoke(() => Handle(intent));
                    lastIntentAt = DateTime.UtcNow;
                }
                else if (handledBindings < bindings.Count)
                {
                    var binding = bindings[handledBindings++];
                    Looper.MainLooper.Invoke(() => Bind(binding.Intent, binding.Connection));
                    lastIntentAt = DateTime.UtcNow;
                }
                else if (Looper.MainLooper.Invoke(() => TopActivity() is Activity top && !top.IsResumed))
                {
                    Looper.MainLooper.Invoke(ResumeTop);
                    lastIntentAt = DateTime.UtcNow;
                }
                else
                {
                    Thread.Sleep(50);
                }
            }
        }

        public T Top<T>() where T : Activity => Activities.LastOrDefault(activity => !activity.IsFinishing) as T;

        private void Handle(Intent intent)
        {
            var type = AppType(intent);
            if (type != null && typeof(Activity).IsAssignableFrom(type))
            {
                StartActivity(type, intent);
            }
            else if (type != null && typeof(Service).IsAssignableFrom(type))
            {
                StartService(type, intent);
            }
            else if (type != null && typeof(BroadcastReceiver).IsAssignableFrom(type))
            {
                print($"host: broadcast to {type.Name}{Describe(intent)}");
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application, intent);
            }
            else if (type == null && intent.Action != null && ManifestReceivers.Where(receiver => receiver.GetCustomAttributes<IntentFilterAttribute>().Any(filter => filter.Actions.Contains(intent.Action))).ToList() is { Count: > 0 } receivers)
            {
                foreach (var receiver in receivers)
                {
                    print($"host: broadcast to {receiver.Name}{Describe(intent)}");
                    ((BroadcastReceiver)Activator.CreateInstance(receiver)).OnReceive(Application, intent);
                }
            }
            else if (intent.Action == BillingService.PurchaseAction && intent.Package == "com.android.vending")
            {
                print($"host: Google Play's purchase screen{Describe(intent)}");
                var (resultCode, data) = BillingService.Purchase(intent);
                ReturnFromOutside(intent, resultCode, data);
            }
            else
            {
                print($"host: intent for outside the app:{Describe(intent)}");
                ReturnFromOutside(intent, Result.Canceled, null);
            }
        }

        /// <summary>
        /// The user comes back from an activity outside the app that the app started for a result:
        /// the activity that asked is paused meanwhile and has the result before it resumes.
        /// </summary>
        private void ReturnFromOutside(Intent intent, Result resultCode, Intent data)
        {
            var caller = instrumentation.CallerForResult(intent);
            if (caller == null) return;
            print($"host: back to {caller.GetType().Name} with the result {resultCode}");
            if (caller.IsResumed) instrumentation.CallActivityOnPause(caller);
            instrumentation.CallActivityOnActivityResult(intent, resultCode, data);
            Resume(caller);
        }

        private Activity StartActivity(Type type, Intent intent)
        {
            var top = TopActivity();
            var running = global::Android.App.Activity.Running.LastOrDefault(activity => activity.GetType() == type && !activity.IsFinishing);
            if (running != null && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTask)
            {
                print($"host: new intent for the running {type.Name}{Describe(intent)}");
                foreach (var above in global::Android.App.Activity.Running.SkipWhile(activity => activity != running).Skip(1)) above.Finish();
                if (running.IsResumed) instrumentation.CallActivityOnPause(running);
                instrumentation.CallActivityOnNewIntent(running, intent);
                Resume(running);
                return running;
            }

            print($"host: starting activity {type.Name}{Describe(intent)}");
            if (top != null && top.IsResumed) instrumentation.CallActivityOnPause(top);
            var started = (Activity)Activator.CreateInstance(type);
            started.Intent = intent;
            Activities.Add(started);
            instrumentation.CallActivityOnCreate(started, null);
            Resume(started);
            if (top != null && !top.IsFinishing && !top.IsResumed) instrumentation.CallActivityOnStop(top);
            return started;
        }

        /// <summary>
        /// Brings the activity on top to the front, as Android does when the one above it finishes.
        /// </summary>
        private void ResumeTop()
        {
            var top = TopActivity();
            if (top != null && !top.IsResumed)
            {
                print($"host: back to {top.GetType().Name}");
                Resume(top);
            }
        }

        private void Resume(Activity activity)
        {
            if (activity.IsFinishing) return;
            if (!activity.IsStarted)
            {
                if (activity.IsStopped) instrumentation.CallActivityOnRestart(activity);
                else instrumentation.CallActivityOnStart(activity);
            }
            if (!activity.IsFinishing) instrumentation.CallActivityOnResume(activity);
        }

        private static Activity TopActivity() => global::Android.App.Activity.Running.LastOrDefault(activity => !activity.IsFinishing);

        private void StartService(Type type, Intent intent)
        {
            var service = RunningService(type);
            print($"host: starting service {type.Name}{Describe(intent)}");
            service.PerformStartCommand(intent, 0, ++serviceStarts);
        }

        private void Bind(Intent intent, IServiceConnection connection)
        {
            var type = AppType(intent);
            if (intent.Action == BillingService.BindAction && intent.Package == "com.android.vending")
            {
                print($"host: binding Google Play billing{Describe(intent)}");
                connection.OnServiceConnected(new ComponentName(intent.Package, "InAppBillingService"), BillingService.Binder);
                return;
            }

            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                print($"host: bind to a service outside the app:{Describe(intent)}");
                return;
            }

            var service = RunningService(type);
            print($"host: binding service {type.Name}{Describe(intent)}");
            service.Connect(intent, connection);
        }

        private Service RunningService(Type type)
        {
            Services.RemoveAll(running => running.IsDestroyed);
            var service = Services.FirstOrDefault(running => running.GetType() == type);
            if (service == null)
            {
                print($"host: creating service {type.Name}");
                service = (Service)Activator.CreateInstance(type);
                Services.Add(service);
                service.OnCreate();
            }

            return service;
        }

        private static Type Launcher => AppAssembly.GetTypes().Single(type => type.GetCustomAttribute<ActivityAttribute>()?.Name == LauncherActivityName);

        /// <summary>
        /// The app's receivers that the manifest declares with an intent filter.
        /// </summary>
        private static IEnumerable<Type> ManifestReceivers => AppAssembly.GetTypes().Where(type => typeof(BroadcastReceiver).IsAssignableFrom(type) && type.GetCustomAttribute<BroadcastReceiverAttribute>() != null);

        /// <summary>
        /// The app's class that the intent names, or the launcher for a view intent to the app's
        /// package; null for an intent to outside the app.
        /// </summary>
        private Type AppType(Intent intent) => intent.Component != null ? AppAssembly.GetType(intent.Component.ClassName)
            : intent.Action == Intent.ActionView && intent.Package == Application.PackageName ? Launcher : null;

        private static string Describe(Intent intent)
        {
            var parts = new[] { intent.Action, intent.Data?.ToString(), intent.Extras == null || intent.Extras.KeySet().Count == 0 ? null : "extras: " + string.Join(", ", intent.Extras.KeySet()) };
            var described = string.Join(" ", parts.Where(part => !string.IsNullOrEmpty(part)));
            return described.Length == 0 ? string.Empty : " (" + described + ")";
        }
    }
}
