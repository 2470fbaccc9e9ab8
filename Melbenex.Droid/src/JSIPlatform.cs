/*
 * Gives the web view platform controls: the SDK level, a partial wake lock, a media scan
 * broadcast, a home-screen shortcut request and ending the current HelperPlatform.Job. The wake
 * lock belongs to the instance and is created lazily by WakeLockInit, which every wake lock method
 * calls first. The acquire method checks IsHeld before acting, so repeated calls neither stack
 * holds nor release a lock that is not held. The shortcut request uses the pinned-shortcut API on
 * Android 8.0+ and a launcher broadcast on older versions.
 */
using System;
using System.Security.Cryptography;
using System.IO;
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
using Android.Graphics.Drawables;

namespace Melbenex.Droid
{
    public class JSIPlatform : JSIModule
    {
        /// <summary>
        /// Created on first use by WakeLockInit and kept for this instance's lifetime, so the
        /// status and acquire calls act on the same lock.
        /// </summary>
        private PowerManager.WakeLock wakeLock;

        public JSIPlatform(IWebView webView) : base(webView)
        {
        }


        public static int Droid_sdk()
        {
            // Numeric API level, e.g. 29 on Android 10, unlike the enum name that
            // JSIEnviorement.System_osVersion returns.
            return (int)Build.VERSION.SdkInt;
        }

        public bool Droid_WakeLock_getStatus()
        {
            WakeLockInit();
            return wakeLock.IsHeld;
        }

        public void Droid_WakeLock_acquire(bool acquire)
        {
            WakeLockInit();
            if (acquire)
            {
                // Checking IsHeld first keeps the reference-counted lock from being taken twice,
                // which would need two releases to let go.
                if (!wakeLock.IsHeld)
                {
                    wakeLock.Acquire();
                }
            }
            else
            {
                if (wakeLock.IsHeld)
                {
                    wakeLock.Release();
                }
            }
        }

        [Obsolete]
        public static void Droid_mediaScan(string filePath)
        {
            Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
            mediaScanIntent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(filePath)));
            Application.Context.SendBroadcast(mediaScanIntent);
        }



        public static bool Droid_createShortcut()
        {
            Intent viewIntent = new Intent(Application.Context, A.App.GetType());
            viewIntent.SetAction(Intent.ActionMain);
            int icon = 0;
            try
            {
                // Prefers a mipmap named icon and falls back to ic_launcher; if the lookups give 0
                // or throw, the method throws.
                icon = HelperPlatform.GetResourceId(A.Helper, "mipmap", "icon") != 0 ? HelperPlatform.GetResourceId(A.Helper, "mipmap", "icon") : HelperPlatform.GetResourceId(A.Helper, "mipmap", "ic_launcher");

            }
            catch { }

            if (icon == 0)
            {
                throw new Exception("No Icon Found");
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var shortcutManager = (Android.Content.PM.ShortcutManager)Application.Context.GetSystemService(Context.ShortcutService);
                // If the launcher cannot pin shortcuts, nothing is requested and false is
                // returned.
                if (shortcutManager.IsRequestPinShortcutSupported)
                {
                    // A fixed shortcut id, so every request describes the same shortcut.
                    ShortcutInfo.Builder builder = new ShortcutInfo.Builder(Application.Context, "browser-shortcut-");
                    builder.SetIntent(viewIntent);
                    builder.SetIcon(Icon.CreateWithResource(Application.Context, icon));
                    builder.SetShortLabel(HelperPlatform.AppName(A.Helper));

                    // Returns whether the pin request was sent; the user still confirms it in the
                    // launcher.
                    return shortcutManager.RequestPinShortcut(builder.Build(), null);
                }
            }
            else
            {
                // Before Android 8.0 the launcher broadcast is sent only when the install-shortcut
                // permission is granted. "duplicate" false asks the launcher not to add a second
                // copy.
                if (ContextCompat.CheckSelfPermission(Application.Context, "com.android.launcher.permission.INSTALL_SHORTCUT") == Permission.Granted)
                {
                    Intent installShortcutIntent = new Intent("com.android.launcher.action.INSTALL_SHORTCUT");
                    installShortcutIntent.PutExtra(Intent.ExtraShortcutIntent, viewIntent);
                    installShortcutIntent.PutExtra(Intent.ExtraShortcutName, HelperPlatform.AppName(A.Helper));
                    installShortcutIntent.PutExtra("duplicate", false);
                    installShortcutIntent.PutExtra(Intent.ExtraShortcutIconResource, Intent.ShortcutIconResource.FromContext(Application.Context, icon));
                    Application.Context.SendBroadcast(installShortcutIntent);
                    return true;
                }
            }

            return false;
        }

        public static void Droid_jobComplete()
        {
            // With no current job there is nothing to end; otherwise End is called on the main
            // thread.
            if (HelperPlatform.Job == null) return;
           
            HelperPlatform.RunOnMainThread(A.Helper, _ =>
            {
                HelperPlatform.Job.End();
            });
        }

        public static void Droid_installApk(string file)
        {
        }



        private void WakeLockInit()
        {
            if (wakeLock == null)
            {
                PowerManager pm = (PowerManager)Application.Context.GetSystemService(Context.PowerService);
                // A partial lock keeps the CPU running while the screen may turn off; the tag is
                // the package name plus ".WakeLock".
                wakeLock = pm.NewWakeLock(WakeLockFlags.Partial, Application.Context.PackageName + ".WakeLock");
            }
        }

    }


}
