/*
 * Exposes two calls on a JSIModule bound to a web view: one ends the whole app process at once,
 * and one shows or hides the service's overlay window. The visibility call does nothing unless
 * A.IsDebug is true. Without overlay permission it opens the system settings screen on Android
 * 6.0+ and returns without changing visibility. With permission, an existing HelperPlatform.Job
 * gets the flag directly; otherwise it goes to MelbenexService as intent extras, started on the
 * main thread.
 */
using System.Security.Cryptography;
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
using Android.App.Job;

namespace Melbenex.Droid
{
    public class JSIBase : JSIModule
    {
        public JSIBase(IWebView webView) : base(webView)
        {
        }

        public void exit()
        {
            // Kills the current process by its own PID, so no activity or service lifecycle
            // callbacks run afterwards.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public void serviceVisibility(bool visivility)
        {
            if (!A.IsDebug) return;
           
            if (!HelperPlatform.HaveOverlayPermission(A.Helper))
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    Android.Content.Intent myIntent = new Android.Content.Intent(Android.Provider.Settings.ActionManageOverlayPermission);
                    myIntent.AddFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(myIntent);
                }
                
                
                return;
            }

            if (HelperPlatform.Job != null)
            {
                HelperPlatform.Job.ServiceWindowVisibility(visivility);
            }
            else
            {
                Intent intent = new Android.Content.Intent(Application.Context, typeof(MelbenexService));
                intent.PutExtra("action", "visibility");
                intent.PutExtra("visibility", visivility);
                HelperPlatform.RunOnMainThread(A.Helper, _ =>
                {
                    Application.Context.StartService(intent);
                });
            }
        }



    }



}
