/*
 * Turns an app-internal broadcast whose "type" extra is "notification" into a posted system
 * notification built from its "title" and "text" extras. OnReceive looks up an icon, an optional
 * custom sound and an optional accent color among the app's resources, registers a high-importance
 * channel on O and later, and attaches a pending intent that reopens the app's launch activity.
 */
using System;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidX.Core.Content;

namespace Melbenex.Droid
{
    /// <summary>
    /// Not exported, so only this app can deliver broadcasts to it. Intents of any type other than
    /// "notification", including "canceled", are ignored.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class ScheudueleTask : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {


            if (intent.GetStringExtra("type") != "notification") return;

            // The channel id here comes from the service's Name, not the app name used in
            // JSIUser.notification, so the two paths may post to different channels.
            string channelId = ((Service)Xamarin.Forms.Application.Current.Resources["MelbenexService"]).Name;
            int icon = 0;
            try
            {
                // The first nonzero id wins, checked in order: "icon_mono", "icon", then
                // "ic_launcher". A lookup that throws is swallowed and leaves the id at 0.
                icon = HelperPlatform.GetResourceId(A.Helper, "mipmap", "icon_mono") != 0 ? HelperPlatform.GetResourceId(A.Helper, "mipmap", "icon_mono") : HelperPlatform.GetResourceId(A.Helper, "mipmap", "icon") != 0 ? HelperPlatform.GetResourceId(A.Helper, "mipmap", "icon") : HelperPlatform.GetResourceId(A.Helper, "mipmap", "ic_launcher");

            }
            catch { }

            // Without any icon the receiver throws instead of posting, because a notification
            // needs a small icon.
            if (icon == 0)
            {
                throw new Exception("No Icon Found");
            }

            NotificationManager notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            AndroidX.Core.App.NotificationCompat.Builder builder = new AndroidX.Core.App.NotificationCompat.Builder(Application.Context, channelId)
               .SetContentTitle(intent.GetStringExtra("title"))
               .SetContentText(intent.GetStringExtra("text"));

            // The uri is built every time but used only when the raw "notification" resource
            // exists.
            Android.Net.Uri sound = Android.Net.Uri.Parse("android.resource://" + Application.Context.PackageName + "/raw/notification");
            if (HelperPlatform.GetResourceId(A.Helper, "raw", "notification") != 0)
            {
                builder.SetSound(sound);
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                builder.SetVisibility((int)NotificationVisibility.Public);
            }
            // With a custom sound only vibration stays default, so the system sound does not
            // replace it. Without one the flags are Sound | Vibrate.
            builder.SetDefaults((HelperPlatform.GetResourceId(A.Helper, "raw", "notification") != 0 ? 0 : (int)NotificationDefaults.Sound) | (int)NotificationDefaults.Vibrate);
            builder.SetSmallIcon(icon);
            try
            {
                // Color lookup failures are ignored, and the notification is then posted
                // uncolored.
                if (HelperPlatform.GetResourceId(A.Helper, "color", "notification") != 0)
                {
                    builder.SetColorized(true);
                    builder.SetColor(AndroidX.Core.Content.ContextCompat.GetColor(Application.Context, HelperPlatform.GetResourceId(A.Helper, "color", "notification")));
                }
            }
            catch { }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // The channel's name equals its id. For an id that already exists, Android keeps
                // the sound and importance fixed when the channel was first created.
                NotificationChannel mChannel = new NotificationChannel(channelId, channelId, Android.App.NotificationImportance.High);
                mChannel.LockscreenVisibility = NotificationVisibility.Public;
                if (HelperPlatform.GetResourceId(A.Helper, "raw", "notification") != 0)
                {
                    // Alarm usage plays the channel sound through the alarm stream.
                    AudioAttributes audioAttributes = new AudioAttributes.Builder()
                    .SetUsage(AudioUsageKind.Alarm)
                    .Build();
                    mChannel.SetSound(sound, audioAttributes);
                }
                notificationManager.CreateNotificationChannel(mChannel);
                builder.SetChannelId(channelId);
            }

            Intent launchIntent = Application.Context.PackageManager.GetLaunchIntentForPackage(Application.Context.PackageName);
            launchIntent.AddFlags(ActivityFlags.ClearTop);
            // Request code 1 with UpdateCurrent makes every notification share one pending intent.
            // Android S and later require a mutability flag, hence Immutable.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, 1, launchIntent, Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent : PendingIntentFlags.UpdateCurrent);
            builder.SetContentIntent(pendingIntent);
            // The id is a fresh timestamp, so repeating alarms stack up as separate notifications.
            notificationManager.Notify(A.Helper.GetTimestamp(), builder.Build());
        }


    }
}
