// Stand-in for the Android device and system around an installed app: one main looper thread,
// the installed package (from its manifest), the running activity and services, and what the
// device shows, printed as it happens. The host program drives it through this class.
using Android.App;
using Android.Content;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Android
{
    public static class Host
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread looper;
        static int pending;

        public static readonly List<string> Output = new List<string>();
        public static readonly HashSet<string> Declared = new HashSet<string>(), Granted = new HashSet<string>();

        /// <summary> Permissions granted only through a request (dangerous), or from the system settings (the overlay) </summary>
        static readonly string[] requested = { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION",
            "android.permission.CAMERA", "android.permission.POST_NOTIFICATIONS", "android.permission.SYSTEM_ALERT_WINDOW" };

        public static string PackageName, Storage;
        public static int VersionCode;
        public static Assembly App;
        public static Activity Activity;
        public static AlertDialog Dialog;

        static Host()
        {
            Application.SynchronizationContext = new LooperContext();
            looper = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(Application.SynchronizationContext);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Print("crash", e.ToString()); }
                    Interlocked.Decrement(ref pending);
                }
            }) { IsBackground = true, Name = "main" };
            looper.Start();
        }

        public static bool OnMainThread => Thread.CurrentThread == looper;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        /// <summary> Work under way off the main thread (a page load) that Idle waits for too </summary>
        internal static void Hold() => Interlocked.Increment(ref pending);

        internal static void Release() => Interlocked.Decrement(ref pending);

        /// <summary> Runs the work on the main thread and waits for it </summary>
        public static T Run<T>(Func<T> work)
        {
            if (OnMainThread)
                return work();
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Run(Action work) => Run(() => { work(); return true; });

        /// <summary> Waits until the main thread has nothing left to run (at most the timeout) </summary>
        public static void Idle(int milliseconds = 5000)
        {
            for (var waited = 0; waited < milliseconds && Volatile.Read(ref pending) > 0; waited += 10)
                Thread.Sleep(10);
        }

        public static void Print(string kind, string text)
        {
            var line = "[" + kind + "] " + text;
            lock (Output)
                Output.Add(line);
            Console.WriteLine(line);
        }

        /// <summary> Installs the app: its manifest gives the package, version and permissions; the normal ones are granted </summary>
        public static void Install(string manifestPath, Assembly app)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(manifestPath).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionCode = (int?)manifest.Attribute(android + "versionCode") ?? 1;
            foreach (var permission in manifest.Elements("uses-permission"))
                Declared.Add((string)permission.Attribute(android + "name"));
            Granted.UnionWith(Declared.Except(requested));
            Xamarin.Essentials.Flashlight.CameraGranted = () => Granted.Contains("android.permission.CAMERA");
            App = app;
            Storage = Path.Combine(Path.GetTempPath(), "android-" + PackageName);
            Directory.CreateDirectory(Storage);
            Application.Context = new Application();
            Print("install", PackageName);
        }

        /// <summary> The app's launcher activity </summary>
        public static Type Launcher => App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary> Starts the launcher activity, as tapping the app's icon does </summary>
        public static Activity Launch()
        {
            var type = Launcher;
            return Run(() =>
            {
                Activity = (Activity)Activator.CreateInstance(type);
                Print("activity", "start " + type.FullName);
                Activity.Create();
                return Activity;
            });
        }

        public static void Back() => Run(() => Activity.OnBackPressed());

        public static void Pause() => Run(() => Activity.Pause());

        public static void Resume() => Run(() => Activity.Resume());

        /// <summary> Presses the button of that text on the dialog shown </summary>
        public static void Tap(string button) => Run(() => (Dialog ?? throw new InvalidOperationException("No dialog is shown")).Press(button));

        /// <summary> The user allows a permission from the system settings </summary>
        public static void Grant(string permission) => Granted.Add(permission);

        /// <summary> Runs the scheduled jobs, as the system does when their time comes </summary>
        public static void RunJobs() => Run(() =>
        {
            foreach (var job in Android.App.Job.JobScheduler.Jobs.Values.ToList())
                job.Start();
        });

        /// <summary> The web view that belongs to a context of that kind (the activity's, or a service's) </summary>
        public static Android.Webkit.WebView WebView(bool service)
        {
            lock (Android.Webkit.WebView.All)
                return Android.Webkit.WebView.All.LastOrDefault(w => (w.Context is Activity) != service);
        }

        class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        }
    }
}
