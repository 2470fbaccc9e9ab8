// Stand-in for Android.Content and Android.Content.PM: contexts, intents, the package manager
// (the installed package as its manifest declares it) and the media content resolver (files).
using Android.App;
using Android.Content.PM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000 }

    public interface IParcelable { }

    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity", AlarmService = "alarm", NotificationService = "notification",
            PowerService = "power", ShortcutService = "shortcut", LocationService = "location", WindowService = "window";

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            [ActivityService] = new ActivityManager(), [AlarmService] = new AlarmManager(), [NotificationService] = new NotificationManager(),
            [PowerService] = new Android.OS.PowerManager(), [ShortcutService] = new ShortcutManager(), [LocationService] = new Android.Locations.LocationManager(),
            ["jobscheduler"] = new Android.App.Job.JobScheduler(), [WindowService] = new Android.Views.WindowManager(),
        };

        public string PackageName => Host.PackageName;
        public Context ApplicationContext => Application.Context;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Java.IO.File FilesDir => Folder("data", "files");
        public Java.IO.File CacheDir => Folder("data", "cache");

        public Java.IO.File[] GetExternalFilesDirs(string type) => new[] { Folder("sdcard", "Android", "data", PackageName, "files") };

        internal static Java.IO.File Folder(params string[] parts)
        {
            var path = Path.Combine(new[] { Host.Storage }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// An unknown service name makes the indexer throw KeyNotFoundException here, unlike
        /// Android, which returns null.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => services[name];

        /// <summary> Starts the service the intent names (once), and hands it the intent; an undeclared one is not found </summary>
        public ComponentName StartService(Intent intent)
        {
            if (intent.Component.GetCustomAttribute<ServiceAttribute>() == null)
            {
                Host.Print("service", "not found " + intent.Component.FullName);
                return null;
            }
            Host.Post(() => Service.Start(intent));
            return new ComponentName(this, Java.Lang.Class.FromType(intent.Component));
        }

        /// <summary>
        /// Only prints the request, so no activity is created or shown, unlike Android, which
        /// launches it.
        /// </summary>
        public void StartActivity(Intent intent) => Host.Print("activity", "start " + (intent.Component?.FullName ?? intent.Action));

        /// <summary> Delivers the broadcast to the receiver it names; others are printed </summary>
        public void SendBroadcast(Intent intent)
        {
            // Only an explicit intent naming a BroadcastReceiver subclass reaches a receiver, a
            // fresh instance made for each send. Implicit broadcasts reach no receiver here and
            // are only printed, unlike Android, which delivers them to matching registered
            // receivers.
            if (intent.Component != null && typeof(BroadcastReceiver).IsAssignableFrom(intent.Component))
                Host.Post(() => ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(Application.Context, intent));
            else
                Host.Print("broadcast", intent.Action + " " + intent.Data);
        }
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN", ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE",
            ExtraShortcutIntent = "android.intent.extra.shortcut.INTENT", ExtraShortcutName = "android.intent.extra.shortcut.NAME",
            ExtraShortcutIconResource = "android.intent.extra.shortcut.ICON_RESOURCE";

        public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent(string action) => Action = action;

        public Intent(Context context, Type type) => Component = type;

        public Intent(Context context, Java.Lang.Class type) => Component = type.Type;

        public Type Component { get; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        Intent Put(string name, object value)
        {
            Extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var value) ? value as string : null;

        /// <summary>
        /// The value is cast directly, so an extra stored under that name with another type throws
        /// here. Android returns defaultValue when the stored value is not a boolean.
        /// </summary>
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.TryGetValue(name, out var value) ? (bool)value : defaultValue;

        public class ShortcutIconResource : Java.Lang.Object, IParcelable
        {
            public int Id { get; private set; }

            public static ShortcutIconResource FromContext(Context context, int id) => new ShortcutIconResource { Id = id };
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Java.Lang.Class type) => Type = type.Type;

        public Type Type { get; }
    }

    public class IntentSender : Java.Lang.Object { }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class ContentValues : Java.Lang.Object
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Put(string key, string value) => Values[key] = value;
        public void Put(string key, int value) => Values[key] = value;
        public void Put(string key, long value) => Values[key] = value;
        public void Clear() => Values.Clear();
    }

    /// <summary> The media store: each insert is a file under the device's shared storage, written unbuffered </summary>
    public class ContentResolver : Java.Lang.Object
    {
        static readonly Dictionary<string, string> items = new Dictionary<string, string>();

        public Android.Net.Uri Insert(Android.Net.Uri collection, ContentValues values)
        {
            var folder = values.Values.TryGetValue(Android.Provider.MediaStore.MediaColumns.RelativePath, out var relative) ? (string)relative :
                collection == Android.Provider.MediaStore.Images.Media.ExternalContentUri ? Android.OS.Environment.DirectoryPictures :
                collection == Android.Provider.MediaStore.Video.Media.ExternalContentUri ? Android.OS.Environment.DirectoryMovies :
                collection == Android.Provider.MediaStore.Audio.Media.ExternalContentUri ? Android.OS.Environment.DirectoryMusic : Android.OS.Environment.DirectoryDownloads;
            var file = Path.Combine(Context.Folder("sdcard", folder.Trim('/')).AbsolutePath, (string)values.Values[Android.Provider.MediaStore.IMediaColumns.DisplayName]);
            lock (items)
            {
                var uri = Android.Net.Uri.Parse("content://media" + Context.Folder("media").AbsolutePath + "/" + items.Count);
                items[uri.ToString()] = file;
                return uri;
            }
        }

        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            lock (items)
                return new FileStream(items[uri.ToString()], FileMode.Create, FileAccess.Write, FileShare.ReadWrite, 0);
        }

        /// <summary>
        /// Ignores values and where and always reports one row, only printing the file, unlike
        /// Android, which writes the values to the row.
        /// </summary>
        public int Update(Android.Net.Uri uri, ContentValues values, string where)
        {
            lock (items)
                Host.Print("media", "saved " + items[uri.ToString()]);
            return 1;
        }
    }
}

namespace Android.Content.Res
{
    /// <summary> Resource ids come from the installed app's generated Resource class </summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// The package argument is ignored: names are looked up only in the installed app's
        /// Resource class, while Android looks them up in the named package.
        /// </summary>
        public int GetIdentifier(string name, string type, string package)
        {
            var resource = Host.App?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            var kind = resource?.GetNestedType(char.ToUpper(type[0]) + type.Substring(1));
            var field = kind?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field == null ? 0 : (int)field.GetValue(null);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { MetaData = 0x80 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string DataDir { get; set; }
        public Android.OS.Bundle MetaData { get; set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public long LongVersionCode { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Host.PackageName)
                throw new NameNotFoundException(packageName);
            // The flags are ignored and MetaData is always an empty Bundle here. Android fills it
            // from the manifest's meta-data when MetaData is requested, and otherwise leaves it
            // null.
            return new ApplicationInfo { DataDir = Context.Folder("data").AbsolutePath, MetaData = new Android.OS.Bundle() };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            GetApplicationInfo(packageName, flags);
            return new PackageInfo { LongVersionCode = Host.VersionCode, VersionCode = Host.VersionCode };
        }

        /// <summary>
        /// packageName is ignored; the answer comes from the one installed app's grants, while
        /// Android checks the named package.
        /// </summary>
        public Permission CheckPermission(string permission, string packageName)
            => Host.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        public Intent GetLaunchIntentForPackage(string packageName)
            => new Intent(Application.Context, Host.Launcher);
    }

    public class ShortcutInfo : Java.Lang.Object
    {
        public string Id, Label;

        public class Builder
        {
            readonly ShortcutInfo info = new ShortcutInfo();

            public Builder(Context context, string id) => info.Id = id;

            /// <summary>
            /// SetIntent and SetIcon drop their arguments, so the built shortcut carries only its
            /// id and short label.
            /// </summary>
            public Builder SetIntent(Intent intent) => this;
            public Builder SetIcon(Android.Graphics.Drawables.Icon icon) => this;

            public Builder SetShortLabel(string label)
            {
                info.Label = label;
                return this;
            }

            public ShortcutInfo Build() => info;
        }
    }

    public class ShortcutManager : Java.Lang.Object
    {
        public bool IsRequestPinShortcutSupported => true;

        public bool RequestPinShortcut(ShortcutInfo shortcut, IntentSender resultIntent)
        {
            Host.Print("shortcut", shortcut.Label + " (" + shortcut.Id + ")");
            return true;
        }
    }
}
