// Stand-in for Android.OS, Android.Provider, Android.Net, Android.Locations, Android.Media,
// Android.Graphics, Android.Text, Android.Views, Android.Widget and AndroidX.Core: the device's
// build, bundles, wake locks, settings, media store columns, views and windows, toasts.
using Android.App;
using Android.Content;
using Android.Content.PM;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Android.OS
{
    public enum BuildVersionCodes { Lollipop = 21, M = 23, O = 26, P = 28, Q = 29, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always 33 (Tiramisu) here; Android reports the level of the device it runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }

        public static string Manufacturer => "Stand-in";
        public static string Brand => "Stand-in";
        public static string Model => "Stand-in device";
        public static string Device => System.Environment.MachineName;
        public static string Hardware => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();
        public static string Tags => "release-keys";
    }

    public interface IBinder { }

    public class BaseBundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;
    }

    public class Bundle : BaseBundle { }

    public class PersistableBundle : BaseBundle { }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            Host.Print("process", "killed");
            // The pid is ignored and the whole host process exits, whereas Android kills only the
            // process with that id.
            System.Environment.Exit(0);
        }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1 }

    public class PowerManager : Java.Lang.Object
    {
        /// <summary>
        /// The flags are ignored here; every lock behaves the same.
        /// </summary>
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock(tag);

        public class WakeLock : Java.Lang.Object
        {
            readonly string tag;

            public WakeLock(string tag) => this.tag = tag;

            public bool IsHeld { get; private set; }

            public void Acquire()
            {
                IsHeld = true;
                Host.Print("wake lock", "acquired " + tag);
            }

            /// <summary>
            /// IsHeld is a plain flag here, so one Release undoes any number of Acquire calls,
            /// while Android's wake locks count acquisitions by default and throw when released
            /// more often than acquired.
            /// </summary>
            public void Release()
            {
                IsHeld = false;
                Host.Print("wake lock", "released " + tag);
            }
        }
    }

    public static class SystemClock
    {
        static readonly Stopwatch boot = Stopwatch.StartNew();

        public static long ElapsedRealtime() => boot.ElapsedMilliseconds;
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures", DirectoryMovies = "Movies", DirectoryMusic = "Music",
            DirectoryDocuments = "Documents", DirectoryDownloads = "Download";
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageOverlayPermission = "android.settings.action.MANAGE_OVERLAY_PERMISSION";

        public static bool CanDrawOverlays(Context context) => Host.Granted.Contains("android.permission.SYSTEM_ALERT_WINDOW");

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary> The device's id for this app: the same on every run of this machine </summary>
            public static string GetString(ContentResolver resolver, string name)
                => BitConverter.ToString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName + Host.PackageName)), 0, 8).Replace("-", "");
        }
    }

    public static class MediaStore
    {
        public static class IMediaColumns
        {
            public const string DateTaken = "datetaken", MimeType = "mime_type", DisplayName = "_display_name", Title = "title";
        }

        public static class MediaColumns
        {
            public const string IsPending = "is_pending", RelativePath = "relative_path";
        }

        public static class Images
        {
            public static class Media
            {
                public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media");
            }

            public static class ImageColumns
            {
                public const string Album = "album";
            }
        }

        public static class Audio
        {
            public static class Media
            {
                public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public static class Downloads
        {
            public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/downloads");
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly System.Uri uri;

        /// <summary>
        /// System.Uri throws on text that is not an absolute URI; Android's Uri.Parse accepts any
        /// string without checking it.
        /// </summary>
        Uri(string text) => uri = new System.Uri(text);

        public static Uri Parse(string text) => new Uri(text);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Path => uri.AbsolutePath;

        public override string ToString() => uri.OriginalString;
    }
}

namespace Android.Locations
{
    public enum Accuracy { Coarse = 2 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary> The device has no position fix until the host gives one </summary>
    public class LocationManager : Java.Lang.Object
    {
        public static Location LastKnown;

        public string GetBestProvider(Criteria criteria, bool enabledOnly) => "network";

        public Location GetLastKnownLocation(string provider) => LastKnown;
    }
}

namespace Android.Media
{
    public enum AudioUsageKind { Alarm = 4 }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder
        {
            public Builder SetUsage(AudioUsageKind usage) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object { }
}

namespace Android.Graphics.Drawables
{
    public class Icon : Java.Lang.Object
    {
        public static Icon CreateWithResource(Context context, int resourceId) => new Icon();
    }
}

namespace Android.Text
{
    public enum InputTypes { ClassText = 1 }
}

namespace Android.Views
{
    public enum OverScrollMode { Never = 2 }

    [Flags]
    public enum WindowManagerFlags { NotFocusable = 0x8, Fullscreen = 0x400 }

    public enum WindowManagerTypes { ApplicationOverlay = 2038 }

    public class MotionEvent : Java.Lang.Object { }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
        public OverScrollMode OverScrollMode { get; set; }
    }

    public class ViewGroup : View
    {
        public readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public void AddView(View child) => Children.Add(child);
        public void RemoveView(View child) => Children.Remove(child);
        public void RequestDisallowInterceptTouchEvent(bool disallow) { }
        public virtual bool OnInterceptTouchEvent(MotionEvent e) => false;

        public class LayoutParams : Java.Lang.Object { }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() { }

        public WindowManagerLayoutParams(WindowManagerTypes type, WindowManagerFlags flags) => Flags = flags;

        public WindowManagerFlags Flags { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public void AddFlags(WindowManagerFlags flags)
        {
            Attributes.Flags |= flags;
            Host.Print("window", "flags " + Attributes.Flags);
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Attributes.Flags &= ~flags;
            Host.Print("window", "flags " + Attributes.Flags);
        }
    }

    public interface IWindowManager
    {
        void AddView(View view, ViewGroup.LayoutParams parameters);
        void RemoveView(View view);
    }

    /// <summary> Windows over other apps: printed as they are added and removed </summary>
    public class WindowManager : Java.Lang.Object, IWindowManager
    {
        public void AddView(View view, ViewGroup.LayoutParams parameters) => Host.Print("window", "shown " + view.GetType().Name);

        public void RemoveView(View view) => Host.Print("window", "removed " + view.GetType().Name);
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0 }

    public class Toast : Java.Lang.Object
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Host.Print("toast", text);
    }

    public class EditText : Android.Views.View
    {
        public EditText(Context context) : base(context) { }

        public Android.Text.InputTypes InputType { get; set; }
        public string Text { get; set; }
        public void SetLines(int lines) { }
        public void SetMaxLines(int maxLines) { }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
            => context.PackageManager.CheckPermission(permission, context.PackageName);

        /// <summary>
        /// Always throws here; Android returns the colour of the resource.
        /// </summary>
        public static int GetColor(Context context, int id) => throw new NotSupportedException("The stand-in holds no colour values");
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// The user allows what the manifest declares; Android refuses the rest. The answer comes
        /// back to the activity later, on the main thread.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Android.Host.Print("permissions", "asked " + string.Join(", ", permissions));
            var results = new Permission[permissions.Length];
            for (int i = 0; i < permissions.Length; i++)
            {
                if (Android.Host.Declared.Contains(permissions[i]))
                    Android.Host.Granted.Add(permissions[i]);
                results[i] = Android.Host.Granted.Contains(permissions[i]) ? Permission.Granted : Permission.Denied;
            }
            Android.Host.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }

    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) => notification.ChannelId = channelId;

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.Icon = icon;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                notification.ChannelId = channelId;
                return this;
            }

            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetVisibility(int visibility) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetColorized(bool colorized) => this;
            public Builder SetColor(int color) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;

            public Notification Build() => notification;
        }
    }
}
