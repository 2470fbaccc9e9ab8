/*
 * Android side of the shared Helper. Init starts the runtime, primes the service URI and then
 * schedules a recurring background job. RunOnMainThread posts work to the main synchronization
 * context. A static registry maps generated request codes to permission callbacks;
 * AddRequestPermissionCallback fills it and OnRequestPermissionsResult consumes it. The remaining
 * helpers query the app name, foreground state, resource ids, overlay permission and manifest
 * metadata.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.App;
using Android.Provider;
using Android.Content.PM;
using Android.App.Job;
using Android.Gms.Ads;
using Android.Views;
using Android.Media;
using Xamarin.Essentials;
using AndroidX.Core.Content;

namespace Melbenex.Droid
{
	public static partial class HelperPlatform
	{
		/// <summary>
		/// JobSchedule returns early while A.App is null, so it must run after A.Init.
		/// </summary>
		public static void Init (this Helper helper, Activity app = null)
		{
			A.Init (app, "Android");
			ServiceInit ();
			JobSchedule ();
		}

		public static void ServiceInit ()
		{
			Service.GetUri (); // init uri
		}

		public static void JobSchedule ()
		{
			if (A.App == null) {
				return;
			}
			if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop) {
				return;
			} // SDK 21 and above
			if (Melbenex.Service.GetUri () == null) {
				return;
			} // return, there is no set uri
			// Job id 1 is fixed, so each new schedule replaces the earlier one. 10800000 ms is a
			// 3-hour period, and the linear backoff starts at 3600000 ms, which is 1 hour. The job
			// is persisted across reboots and gets the URI as the "Url" extra.
			A.Helper.RunOnSafeThread (() => {
				ComponentName service = new ComponentName (Application.Context, Java.Lang.Class.FromType (typeof(MelbenexJob)));
				JobInfo.Builder builder = new JobInfo.Builder (1, service);
				builder.SetPersisted (true);
				builder.SetPeriodic (10800000);
				builder.SetBackoffCriteria (3600000, BackoffPolicy.Linear);
				PersistableBundle data = new PersistableBundle ();
				data.PutString ("Url", Service.GetUri ());
				builder.SetExtras (data);
				JobInfo jobInfo = builder.Build ();
				JobScheduler scheduler = (JobScheduler)Application.Context.GetSystemService ("jobscheduler");
				scheduler.Schedule (jobInfo);
			});
		}
	}

	public static partial class HelperPlatform
	{
		public static MelbenexJob Job;
	}

	public static partial class HelperPlatform
	{
		public static void RunOnMainThread (this Helper helper, System.Threading.SendOrPostCallback run)
		{
			// Post is asynchronous, so this returns before run executes; run receives a null
			// state.
			Application.SynchronizationContext.Post (run, null);
		}
	}

	public static partial class HelperPlatform
	{
		/// <summary>
		/// An entry stays until a permission result arrives with its code; a request that is never
		/// answered leaves it in place.
		/// </summary>
		private static IDictionary<int, JavascriptCallback> RequestPermissionsResultCallbacks = new Dictionary<int, JavascriptCallback> ();
		/// <summary>
		/// Returns 1 for a null callback. Otherwise the id joins count+1 with four timestamp
		/// digits: count 2 and timestamp "9876543210" give "3" + "5432" = 35432. The timestamp
		/// string needs at least eight characters, and an id still registered moves the first part
		/// up until the id is free.
		/// </summary>
		public static int AddRequestPermissionCallback (this Helper helper, JavascriptCallback callback)
		{
			if (callback == null) {
				return 1;
			}
			int cbid = int.Parse ((RequestPermissionsResultCallbacks.Count + 1).ToString () + A.Helper.GetTimestamp ().ToString ().Substring (4, 4));
			while (RequestPermissionsResultCallbacks.ContainsKey (cbid)) {
				// For example, if 35432 is taken, the id becomes 45432, then 55432, and so on.
				cbid += 10000;
			}
			RequestPermissionsResultCallbacks.Add (cbid, callback);
			return cbid;
		}

		public static void OnRequestPermissionsResult (int requestCode, string[] permissions, Permission[] grantResults)
		{
			// Request codes not made by AddRequestPermissionCallback are ignored.
			if (!RequestPermissionsResultCallbacks.ContainsKey (requestCode)) {
				return;
			}
			IDictionary<string, bool> results = new Dictionary<string, bool> ();
			foreach (string permission in permissions) {
				// Results come from the current permission state, not from grantResults. A
				// permission listed twice makes Add throw ArgumentException.
				results.Add (permission, ContextCompat.CheckSelfPermission (Application.Context, permission) == Permission.Granted);
			}
			// The entry is removed only after the callback returns, so a throwing callback leaves
			// it registered.
			RequestPermissionsResultCallbacks [requestCode].Invoke (results);
			RequestPermissionsResultCallbacks.Remove (requestCode);
		}

		public static string AppName (this Helper helper)
		{
			string packageName = Application.Context.PackageName;
			// Keeps the text after the last dot: "org.sample.game" gives "game". A name with no
			// dot, or whose only dot is the first character, is returned whole.
			return packageName.IndexOf ('.') > 0 ? packageName.Substring (packageName.LastIndexOf (".") + 1) : packageName;
		}

		public static bool AppIsRunning (this Helper helper)
		{
			ActivityManager activityManager = (ActivityManager)Application.Context.GetSystemService (Context.ActivityService);
			IList<ActivityManager.RunningAppProcessInfo> list = activityManager.RunningAppProcesses;
			if (list == null) {
				return false;
			}
			string packageName = Application.Context.PackageName;
			foreach (var item in list) {
				// Only a process named exactly as the package and marked foreground counts; a null
				// process list gives false.
				if (item.Importance == Importance.Foreground && item.ProcessName.Equals (packageName)) {
					return true;
				}
			}
			return false;
		}

		public static int GetResourceId (this Helper helper, string type, string resource)
		{
			// Android returns 0 when no resource of that type and name exists.
			return Application.Context.ApplicationContext.Resources.GetIdentifier (resource, type, Application.Context.PackageName);
		}

		public static bool HaveOverlayPermission (this Helper helper)
		{
			// From API 23 (M), overlay permission is a special setting checked through
			// CanDrawOverlays; older versions use the normal permission check.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M) {
				return Settings.CanDrawOverlays (Application.Context);
			}
			Permission permission = Application.Context.PackageManager.CheckPermission ("android.permission.SYSTEM_ALERT_WINDOW", Application.Context.PackageName);
			return permission == Permission.Granted;
		}

		public static string GetManifestValue (this Helper helper, string key)
		{
			ApplicationInfo applicationInfo = Application.Context.PackageManager.GetApplicationInfo (Application.Context.PackageName, PackageInfoFlags.MetaData);
			// Missing app info, metadata or key gives null. Found values are turned into text, so
			// numbers and booleans come back as strings.
			if (applicationInfo == null || applicationInfo.MetaData == null || !applicationInfo.MetaData.ContainsKey (key)) {
				return null;
			}
			return applicationInfo.MetaData.Get (key).ToString ();
		}
	}

}
