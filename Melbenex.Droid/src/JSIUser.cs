/*
 * Handles user-facing features for the web view: runtime permissions, toasts, immediate and
 * scheduled notifications, and the activity's fullscreen flag. A permission request registers its
 * callback with HelperPlatform and passes the returned request code to the system. Notifications
 * use the app name, fetched through the web view's JSI Enviorement module, as their channel.
 * Scheduling stores each alarm's request code in the JSI Ini store under
 * "Notification_scheuduele_" plus the id. Cancelling reads that code back to rebuild a matching
 * PendingIntent, so both methods must target the same component.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using Android.App;
using Android.Gms.Ads;
using Android.Gms.Ads.Rewarded;
using Android.OS;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using Android.Content.PM;
using Android.Provider;
using Android.Net;
using AndroidX.Core.App;
using Android.Content;
using Android.Views;
using Android.Text;
using Android.Widget;
using Android.Media;

namespace Melbenex.Droid
{
    public class JSIUser : JSIModule
    {

        public JSIUser(IWebView webView) : base(webView)
        {
        }


        // Permission

        public void Permission_request(string permission, JavascriptCallback callback=null)
        {
            // The value returned by AddRequestPermissionCallback serves as the request code;
            // callback may be null.
            AndroidX.Core.App.ActivityCompat.RequestPermissions(A.App, new string[] { permission }, HelperPlatform.AddRequestPermissionCallback(A.Helper, callback));
        }

        public bool Permission_check(string permission) 
        {
            return AndroidX.Core.Content.ContextCompat.CheckSelfPermission(Android.App.Application.Context, permission) == Permission.Granted;
        }

        public void Permissions_request(string[] permissions, JavascriptCallback callback = null)
        {
            AndroidX.Core.App.ActivityCompat.RequestPermissions(A.App, permissions, HelperPlatform.AddRequestPermissionCallback(A.Helper, callback));
        }

        public IDictionary<string, bool> Permissions_check(string[] permissions)
        {
            IDictionary<string, bool> data = new Dictionary<string, bool>();
            foreach (var p in permissions)
            {
                // Dictionary.Add throws on a repeated key, so the array must hold distinct
                // permission names. Each value is the current grant state.
                data.Add(p, AndroidX.Core.Content.ContextCompat.CheckSelfPermission(Android.App.Application.Context, p) == Permission.Granted);
            }
            return data;
        }

        // Notification

        public void toast(string text)
        {
            Toast.MakeText(Application.Context, text, ToastLength.Short).Show();
        }

        public void notification(string title, string text, int id = -1)
        {
            // The app name serves as both the channel id and the visible channel name.
            string channelId = webView.JSI.Invoke("Enviorement", "App_name", null, false);

            int icon = 0;
            try
            {
                // Icon preference is icon_mono, then icon, then ic_launcher, with a result of 0
                // meaning missing. If all are missing or a lookup throws, the method throws.
                icon = HelperPlatform.GetResourceId(A.Helper, "mipmap", "icon_mono") != 0 ? HelperPlatform.GetResourceId(A.Helper, "mipmap", "icon_mono") : HelperPlatform.GetResourceId(A.Helper, "mipmap", "icon") != 0 ? HelperPlatform.GetResourceId(A.Helper, "mipmap", "icon") : HelperPlatform.GetResourceId(A.Helper, "mipmap", "ic_launcher");

            }
            catch { }

            if(icon == 0)
            {
                throw new Exception("No Icon Found");
            }

            NotificationManager notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            AndroidX.Core.App.NotificationCompat.Builder builder = new AndroidX.Core.App.NotificationCompat.Builder(Application.Context, channelId)
               .SetContentTitle(title)
               .SetContentText(text);

            Android.Net.Uri sound = Android.Net.Uri.Parse("android.resource://" + Application.Context.PackageName + "/raw/notification");
            // The custom sound is attached only when a raw resource named notification exists.
            if (HelperPlatform.GetResourceId(A.Helper, "raw", "notification")!=0)
            {
                builder.SetSound(sound);
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                builder.SetVisibility((int)NotificationVisibility.Public);
            }
            // The default sound is requested only when there is no custom sound, and vibration is
            // requested in every case. For example, with no raw resource the flags are
            // Sound|Vibrate.
            builder.SetDefaults((HelperPlatform.GetResourceId(A.Helper, "raw", "notification") != 0 ? 0 : (int)NotificationDefaults.Sound) | (int)NotificationDefaults.Vibrate);
            builder.SetSmallIcon(icon);


            // Colorizing is optional: any failure while resolving the color leaves the
            // notification uncolored.
            try { 
                 if(HelperPlatform.GetResourceId(A.Helper, "color", "notification") != 0)
                {
                        builder.SetColorized(true);
                        builder.SetColor(AndroidX.Core.Content.ContextCompat.GetColor(Application.Context, HelperPlatform.GetResourceId(A.Helper, "color", "notification")));
                }
            }
            catch { }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // On Android 8.0+ the channel controls importance and sound, so the custom sound
                // is attached to it with alarm usage. Creating a channel that already exists keeps
                // the settings it already has.
                NotificationChannel mChannel = new NotificationChannel(channelId, channelId, Android.App.NotificationImportance.High);
                mChannel.LockscreenVisibility = NotificationVisibility.Public;
                if (HelperPlatform.GetResourceId(A.Helper, "raw", "notification") != 0)
                {
                    AudioAttributes audioAttributes = new AudioAttributes.Builder()
                    .SetUsage(AudioUsageKind.Alarm)
                    .Build();
                    mChannel.SetSound(sound, audioAttributes);
                }
                notificationManager.CreateNotificationChannel(mChannel);
                builder.SetChannelId(channelId);
            }

            Intent intent = Application.Context.PackageManager.GetLaunchIntentForPackage(Application.Context.PackageName);
            // ClearTop brings the launch activity forward and drops any activities above it.
            intent.AddFlags(ActivityFlags.ClearTop);
            // Request code 1 with UpdateCurrent means every notification shares one tap intent,
            // which keeps working for the earlier ones.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, 1, intent, Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent : PendingIntentFlags.UpdateCurrent);
            builder.SetContentIntent(pendingIntent);
            // Without an explicit id a timestamp is used, so separate calls show separate
            // notifications unless their timestamps match.
            notificationManager.Notify(id != -1 ? id : A.Helper.GetTimestamp(), builder.Build());
                 
        }

        public void Notification_scheuduele(int secondsFromNow, string title, string text, bool repeat = false, string id = "default")
        {
            Intent myIntent = new Intent(Application.Context, Java.Lang.Class.FromType(typeof(ScheudueleTask)));
            myIntent.AddFlags(ActivityFlags.NewTask);
            myIntent.PutExtra("type", "notification");
            myIntent.PutExtra("title", title);
            myIntent.PutExtra("text", text);
            // Any alarm already stored under the same id is cancelled first, so scheduling
            // replaces it instead of adding a second one.
            Notification_cancel(id);
            // The timestamp becomes the PendingIntent request code and is stored, so
            // Notification_cancel can rebuild an equal PendingIntent.
            int code = A.Helper.GetTimestamp();
            webView.JSI.Invoke("Ini", "set", new object[] { "Notification_scheuduele_" + id, code });
            PendingIntent p = PendingIntent.GetBroadcast(Application.Context, code, myIntent, PendingIntentFlags.Immutable);
            AlarmManager alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
            if (!repeat)
            {
                // ElapsedRealtimeWakeup counts time since boot, including sleep, and wakes the
                // device. For example, secondsFromNow 60 fires about 60000 ms later, and the L
                // suffix makes the product a long.
                alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + secondsFromNow * 1000L, p);
            }
            else
            {
                // The delay is reused as the repeat interval, e.g. 3600 fires roughly hourly;
                // inexact timing lets the system batch the alarm with others.
                alarmManager.SetInexactRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + secondsFromNow * 1000L, secondsFromNow * 1000, p);
            }
        }

        public void Notification_cancel(string id = "default")
        {
            object code = webView.JSI.Invoke("Ini", "get", new object[] { "Notification_scheuduele_" + id });
            // No stored code means nothing is scheduled under this id.
            if (code == null) return;
            webView.JSI.Invoke("Ini", "set", new object[] { "Notification_scheuduele_" + id, null });

            Intent myIntent = new Intent(Application.Context, Java.Lang.Class.FromType(typeof(ScheudueleTask)));
            myIntent.AddFlags(ActivityFlags.NewTask);
            myIntent.PutExtra("type", "canceled");
            myIntent.PutExtra("title", "");
            myIntent.PutExtra("text", "");
            // The extras differ from the scheduled intent, but PendingIntent matching ignores
            // extras, so the same component and request code find the alarm. The dynamic cast
            // converts whatever numeric type the store returns to int.
            PendingIntent p = PendingIntent.GetBroadcast(Application.Context, (int)(dynamic)code, myIntent, PendingIntentFlags.Immutable);
            AlarmManager alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
            alarmManager.Cancel(p);
        }



        // full screen status

        public bool FullScreen_getStatus()
        {
            // Without a current activity there is no window, so this reports not fullscreen.
            if (A.App == null) return false;
            return A.App.Window.Attributes.Flags.HasFlag(WindowManagerFlags.Fullscreen);
        }

        public void FullScreen_set(bool set)
        {
            // Toggles the fullscreen window flag on the current activity; does nothing when there
            // is no activity.
            if (A.App == null) return;
            if (set)
            {
                A.App.Window.AddFlags(WindowManagerFlags.Fullscreen);
            }
            else
            {
                A.App.Window.ClearFlags(WindowManagerFlags.Fullscreen);
            }
        }



    }


}
