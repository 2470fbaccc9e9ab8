/*
 * Answers environment queries for the web view by reading Application.Context and Build directly,
 * so most members are static. Only aid and the root and package checks need an instance, and aid
 * keeps its result in a field after the first call. The media path methods create their folder
 * under the first app-specific external files directory before returning it. Several lookups
 * swallow exceptions and return false, 0 or null instead. The root heuristic chains four
 * independent probes, and the first one that reports root decides the result.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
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
using System.Linq;

namespace Melbenex.Droid
{



    public class JSIEnviorement : JSIModule
    {
        /// <summary>
        /// Cache for aid(): null until the first call, then holds the 32-character lowercase hex
        /// digest.
        /// </summary>
        public string Aid;

        public JSIEnviorement(IWebView webView) : base(webView)
        {

        }

        public string aid()
        {
            if(Aid != null) return Aid;

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Lowercases the Android ID, encodes it as UTF-8 and hashes it with MD5 to 16 bytes.
            // BitConverter formats those bytes as "AB-CD-...", so the dashes are stripped and the
            // text lowercased, giving 32 hex characters.
            Aid = BitConverter.ToString(md5.ComputeHash(new UTF8Encoding().GetBytes(Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId).ToLower()))).Replace("-", "").ToLower();
            md5.Dispose();
            return Aid;
        }

        public static bool isRunning()
        {
            ActivityManager activityManager = (ActivityManager)Application.Context.GetSystemService(Context.ActivityService);
            IList<ActivityManager.RunningAppProcessInfo> procInfos = activityManager.RunningAppProcesses;
            // RunningAppProcesses returns null when there is no process info, which is treated as
            // not running.
            if (procInfos == null) return false;

            foreach (ActivityManager.RunningAppProcessInfo processInfo in procInfos)
            {
                // Only Foreground and Visible importance count; a background or cached entry does
                // not, so false comes back unless some other entry qualifies.
                if (processInfo.Importance == Importance.Foreground || processInfo.Importance == Importance.Visible)
                {
                    return true;
                }
            }

            return false;
        }


        public static int App_version()
        {
            try
            {
                // LongVersionCode exists from API 28 (P), and older versions use the int
                // VersionCode. The long is cast to int, keeping its low 32 bits.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
                {
                    return (int)Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).LongVersionCode;

                }
                else
                {
                    return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionCode;

                }
            }
            catch
            {
                // Any exception, such as a failed package lookup, reports version 0.
                return 0;
            }
        }

        public static string Path_app()
        {
            // Returns the app's private data directory with a trailing slash, so callers can
            // append file names directly.
            return Application.Context.PackageManager.GetApplicationInfo(Application.Context.PackageName, 0).DataDir + "/";
        }

        public static string Path_data()
        {
            return Application.Context.FilesDir.AbsolutePath.ToString() + "/";
        }

        public static string Path_temp()
        {
            return Application.Context.CacheDir.AbsolutePath.ToString() + "/";
        }


        /// <summary>
        /// Creates the Pictures folder under the first app-specific external files directory,
        /// ignoring any error, then returns its path with a trailing slash. The video, music,
        /// documents and downloads methods below follow the same pattern.
        /// </summary>
        public static string Path_pictures()
        {
            try
            {
                Directory.CreateDirectory(Application.Context.GetExternalFilesDirs(null)[0].AbsolutePath + "/" + Android.OS.Environment.DirectoryPictures);
            }catch { }
            
            return Application.Context.GetExternalFilesDirs(null)[0].AbsolutePath + "/" + Android.OS.Environment.DirectoryPictures + "/";
        }

        public static string Path_videos()
        {
            try
            {
                Directory.CreateDirectory(Application.Context.GetExternalFilesDirs(null)[0].AbsolutePath + "/" + Android.OS.Environment.DirectoryMovies);
            }
            catch { }

            return Application.Context.GetExternalFilesDirs(null)[0].AbsolutePath + "/" + Android.OS.Environment.DirectoryMovies + "/";
        }

        public static string Path_music()
        {
            try
            {
                Directory.CreateDirectory(Application.Context.GetExternalFilesDirs(null)[0].AbsolutePath + "/" + Android.OS.Environment.DirectoryMusic);
            }
            catch { }

            return Application.Context.GetExternalFilesDirs(null)[0].AbsolutePath + "/" + Android.OS.Environment.DirectoryMusic + "/";
        }

        public static string Path_documents()
        {
            try
            {
                Directory.CreateDirectory(Application.Context.GetExternalFilesDirs(null)[0].AbsolutePath + "/" + Android.OS.Environment.DirectoryDocuments);
            }
            catch { }
            return Application.Context.GetExternalFilesDirs(null)[0].AbsolutePath + "/" + Android.OS.Environment.DirectoryDocuments + "/";
        }

        public static string Path_downloads()
        {
            try
            {
                Directory.CreateDirectory(Application.Context.GetExternalFilesDirs(null)[0].AbsolutePath + "/" + Android.OS.Environment.DirectoryDownloads);
            }
            catch { }
            return Application.Context.GetExternalFilesDirs(null)[0].AbsolutePath + "/" + Android.OS.Environment.DirectoryDownloads + "/";
        }

        public bool System_rooted()
        {
            // Short-circuit OR: the package check runs first, and later probes are skipped as soon
            // as one reports root.
            return CheckRootByPackage() || CheckRootByFolders() || CheckRootByPath() || CheckRootByTags();
        }

        public bool System_haveApp(string app)
        {
            return CheckIfPackageIsInstalled(app);
        }

        public static string System_osVersion()
        {
            // Returns the enum name of the SDK level rather than its number, e.g. a device on API
            // 29 yields "Q".
            return Build.VERSION.SdkInt.ToString();
        }

        public static IDictionary<string, Object> System_info()
        {
            Dictionary<string, Object> objdata = new Dictionary<string, object>();
            objdata.Add("name", DeviceInfo.Name);
            objdata.Add("manufacturer", Build.Manufacturer);
            objdata.Add("brand", Build.Brand);
            objdata.Add("model", Build.Model);
            objdata.Add("device", Build.Device);
            objdata.Add("hardware", Build.Hardware);
            // sdk is stored as the BuildVersionCodes enum value, not as a string like most other
            // entries.
            objdata.Add("sdk", Build.VERSION.SdkInt);
            objdata.Add("release", Build.VERSION.Release);
            objdata.Add("version", DeviceInfo.VersionString);
            return objdata;
        }


        public static string GPS_lastKnown()
        {
            try
            {
                Android.Locations.LocationManager locationManager = (Android.Locations.LocationManager)Application.Context.GetSystemService(Context.LocationService);
                var criteriaForLocationService = new Android.Locations.Criteria
                {
                    Accuracy = Android.Locations.Accuracy.Coarse
                };
                // With enabledOnly true, GetBestProvider picks among enabled providers that match
                // coarse accuracy. If none fits, the following lookup fails, and the catch below
                // turns that into a null result.
                var recommendedProvider = locationManager.GetBestProvider(criteriaForLocationService, true);
                var userLocation = locationManager.GetLastKnownLocation(recommendedProvider);
                if(userLocation != null)
                {
                   // Joins latitude and longitude with ';' and turns commas into dots, so a
                   // decimal-comma locale gives "48.85;2.35" instead of "48,85;2,35".
                   return (userLocation.Latitude.ToString() + ";" + userLocation.Longitude.ToString()).Replace(",",".");
                }
            }
            catch { }

            return null;
        }

        bool CheckIfPackageIsInstalled(string packageName)
        {
            try
            {
                // GetApplicationInfo throws when the package is not found, so reaching the next
                // line means the package is installed.
                Application.Context.PackageManager.GetApplicationInfo(packageName, 0);
                return true;
            }
            catch { }
            return false;
        }


        bool CheckRootByTags()
        {
            var tags = Android.OS.Build.Tags;
            // "test-keys" in the build tags marks a build signed with test keys; a null tag string
            // counts as not rooted.
            return (tags == null) ? false : tags.Contains("test-keys");
        }

        bool CheckRootByPackage()
        {

            // Check SuperSu app
            return CheckIfPackageIsInstalled("eu.chainfire.supersu");
        }

        bool CheckRootByFolders()
        {
            // Known su binary and Superuser.apk locations; a hit on any one of them, as a
            // directory or as a file, marks the device rooted.
            string[] paths = {"/system/app/Superuser.apk", "/sbin/su", "/system/bin/su", "/system/xbin/su",
                               "/data/local/xbin/su", "/data/local/bin/su", "/system/sd/xbin/su",
                               "/system/bin/failsafe/su", "/data/local/su", "/su/bin/su"};
            bool rooted = false;

            // Each path is probed first as a directory, then as a file. Exceptions from either
            // probe are ignored, and the loop stops at the first hit.
            for (int i = 0; i < paths.Length; i++)
            {

                // Check if folder exists
                try { if (System.IO.Directory.Exists(paths[i])) { rooted = true; break; } }
                catch { };

                // Check if file exists
                try { if (System.IO.File.Exists(paths[i])) { rooted = true; break; } }
                catch { };
            }

            return rooted;
        }


        bool CheckRootByPath()
        {

            // Splits PATH on ':' and looks for an su file in each entry, e.g. "/sbin:/system/bin"
            // checks "/sbin/su" and then "/system/bin/su".
            String[] places = Java.Lang.JavaSystem.Getenv("PATH").Split(':');

            foreach (var where in places)
            {
                try
                {
                    if (System.IO.File.Exists(where + "/su"))
                    {
                        return true;
                    }
                }
                catch { };
            }

            return false;
        }


    }



}
