// Stand-in for Android.App: the application, activities, services and jobs, alarms that fire on
// timers into their receiver, and what the device shows (notifications, dialogs), printed.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; set; }
        public static SynchronizationContext SynchronizationContext { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
    }

    /// <summary> Declares a service: only a declared service runs </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    public class Activity : Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public bool IsResumed { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() => IsResumed = true;
        protected virtual void OnPause() => IsResumed = false;
        /// <summary>
        /// Back only prints here; the platform's default finishes the activity.
        /// </summary>
        public virtual void OnBackPressed() => Host.Print("activity", "back");
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal void Create()
        {
            // Create goes straight from OnCreate to OnResume, with no OnStart step in between as
            // there is on the platform.
            OnCreate(null);
            OnResume();
        }

        internal void Pause() => OnPause();
        internal void Resume() => OnResume();
    }

    public enum Importance { Foreground = 100, Visible = 200, Cached = 400 }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
            public string ProcessName { get; set; }
        }

        /// <summary> This app's one process, foreground while its activity is resumed </summary>
        public IList<RunningAppProcessInfo> RunningAppProcesses => new List<RunningAppProcessInfo>
        {
            new RunningAppProcessInfo { ProcessName = Host.PackageName, Importance = Host.Activity?.IsResumed == true ? Importance.Foreground : Importance.Cached }
        };
    }

    public enum NotificationImportance { High = 4 }

    public enum NotificationVisibility { Public = 1 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2 }

    public class Notification : Java.Lang.Object
    {
        public string Title, Text, ChannelId;
        public int Icon;
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) => Id = id;

        public string Id { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes attributes) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Channels are not kept here, so Notify prints even for an unknown channel id, where the
        /// platform needs a registered channel to show the notification.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }

        public void Notify(int id, Notification notification)
            => Host.Print("notification", "#" + id + " " + notification.Title + ": " + notification.Text + " (channel " + notification.ChannelId + ", icon " + notification.Icon + ")");
    }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000, UpdateCurrent = 0x8000000 }

    public class PendingIntent : Java.Lang.Object
    {
        public int RequestCode { get; private set; }
        public Intent Intent { get; private set; }

        /// <summary>
        /// The flags are ignored here, and Send broadcasts even this activity intent, where the
        /// platform would start the activity.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent { RequestCode = requestCode, Intent = intent };

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent { RequestCode = requestCode, Intent = intent };

        /// <summary> Sends the intent: a broadcast reaches its receiver </summary>
        public void Send() => Application.Context.SendBroadcast(Intent);
    }

    public enum AlarmType { ElapsedRealtimeWakeup = 2 }

    /// <summary> Alarms fire on timers; one of the same receiver and request code replaces another </summary>
    public class AlarmManager : Java.Lang.Object
    {
        /// <summary>
        /// Alarms are matched only by receiver class and request code; the platform also compares
        /// the intent's action, data and categories.
        /// </summary>
        readonly Dictionary<(Type, int), Timer> alarms = new Dictionary<(Type, int), Timer>();

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
            => Schedule(triggerAtMillis, Timeout.Infinite, operation);

        /// <summary>
        /// The alarm type is ignored here, and the timer fires at the exact time and interval,
        /// where the platform may batch inexact alarms.
        /// </summary>
        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
            => Schedule(triggerAtMillis, intervalMillis, operation);

        public void Cancel(PendingIntent operation)
        {
            lock (alarms)
                if (alarms.Remove((operation.Intent.Component, operation.RequestCode), out var timer))
                {
                    timer.Dispose();
                    Host.Print("alarm", "cancelled #" + operation.RequestCode);
                }
        }

        void Schedule(long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Cancel(operation);
            var delay = Math.Max(0, triggerAtMillis - SystemClock.ElapsedRealtime());
            lock (alarms)
                alarms[(operation.Intent.Component, operation.RequestCode)] = new Timer(_ => operation.Send(), null, delay, intervalMillis);
            Host.Print("alarm", "#" + operation.RequestCode + " in " + delay + " ms" + (intervalMillis > 0 ? ", every " + intervalMillis + " ms" : ""));
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        string title, message;
        readonly List<(string text, EventHandler<DialogClickEventArgs> handler)> buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();

        public void SetCanceledOnTouchOutside(bool cancel) { }

        public void Show()
        {
            Host.Dialog = this;
            Host.Print("dialog", title + (string.IsNullOrEmpty(message) ? "" : ": " + message) + " " + string.Join(" ", buttons.Select(b => "[" + b.text + "]")));
        }

        internal void Press(string text)
        {
            var button = buttons.FirstOrDefault(b => b.text == text);
            if (button.text == null)
                throw new ArgumentException("The dialog has no button " + text);
            Host.Dialog = null;
            Host.Print("dialog", "tapped " + text);
            button.handler?.Invoke(this, new DialogClickEventArgs());
        }

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title)
            {
                dialog.title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.message = message;
                return this;
            }

            /// <summary>
            /// The custom view is dropped here, so the printed dialog shows only its title, message
            /// and buttons.
            /// </summary>
            public Builder SetView(Android.Views.View view) => this;

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons.Add((text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons.Add((text, handler));
                return this;
            }

            public AlertDialog Create() => dialog;
        }
    }

    public enum StartCommandFlags { None = 0 }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    public abstract class Service : Context
    {
        static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();
        int startId;

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;
        public abstract IBinder OnBind(Intent intent);

        internal static void Start(Intent intent)
        {
            if (!running.TryGetValue(intent.Component, out var service))
            {
                running[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component);
                Host.Print("service", "started " + intent.Component.FullName);
                service.OnCreate();
            }
            service.OnStartCommand(intent, StartCommandFlags.None, ++service.startId);
        }
    }
}

namespace Android.App.Job
{
    public enum BackoffPolicy { Linear = 0 }

    public class JobInfo : Java.Lang.Object
    {
        public int Id { get; private set; }
        public Type Service { get; private set; }
        public long IntervalMillis { get; private set; }
        public PersistableBundle Extras { get; private set; } = new PersistableBundle();

        /// <summary> The system runs the job: its service is made and started with the job's parameters </summary>
        internal void Start()
        {
            Host.Print("job", "start #" + Id + " " + Service.FullName);
            ((JobService)Activator.CreateInstance(Service)).OnStartJob(new JobParameters(this));
        }

        public class Builder
        {
            readonly JobInfo info = new JobInfo();

            public Builder(int jobId, ComponentName service)
            {
                info.Id = jobId;
                info.Service = service.Type;
            }

            /// <summary>
            /// Persistence is ignored here; jobs live only in this process's Jobs table.
            /// </summary>
            public Builder SetPersisted(bool persisted) => this;

            public Builder SetPeriodic(long intervalMillis)
            {
                info.IntervalMillis = intervalMillis;
                return this;
            }

            public Builder SetBackoffCriteria(long initialBackoffMillis, BackoffPolicy policy) => this;

            public Builder SetExtras(PersistableBundle extras)
            {
                info.Extras = extras;
                return this;
            }

            public JobInfo Build() => info;
        }
    }

    public class JobParameters : Java.Lang.Object
    {
        public JobParameters(JobInfo job)
        {
            JobId = job.Id;
            Extras = job.Extras;
        }

        public int JobId { get; }
        public PersistableBundle Extras { get; }
    }

    /// <summary>
    /// Keeps the scheduled jobs for the host to run; an id scheduled again replaces its job. A job's
    /// service must be declared requiring android.permission.BIND_JOB_SERVICE.
    /// </summary>
    public class JobScheduler : Java.Lang.Object
    {
        public static readonly Dictionary<int, JobInfo> Jobs = new Dictionary<int, JobInfo>();

        public int Schedule(JobInfo job)
        {
            if (job.Service.GetCustomAttribute<ServiceAttribute>()?.Permission != "android.permission.BIND_JOB_SERVICE")
                throw new ArgumentException("Scheduled service " + job.Service.FullName + " does not require android.permission.BIND_JOB_SERVICE permission");
            lock (Jobs)
                Jobs[job.Id] = job;
            Host.Print("job", "scheduled #" + job.Id + " " + job.Service.FullName + " every " + job.IntervalMillis + " ms");
            return 1;
        }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters args);
        public abstract bool OnStopJob(JobParameters args);

        public override IBinder OnBind(Intent intent) => null;

        /// <summary>
        /// This only prints; wantsReschedule is ignored.
        /// </summary>
        public void JobFinished(JobParameters args, bool wantsReschedule) => Host.Print("job", "finished #" + args.JobId);
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs { }
}
