/*
 * Lists storage volumes for page scripts: walks DriveInfo.GetDrives, keeps mount paths by prefix,
 * and builds a new list on each call.
 */
using System;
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

namespace Melbenex.Droid
{
    public class JSIDisk : JSIModule
    {

        public JSIDisk(IWebView webView) : base(webView)
        {
        }

    

        /// <summary>
        /// Returns the mounted volumes under /storage/ or /mnt/media_, each ending in exactly one
        /// separator, for example "/storage/emulated/0/". Other mounts are skipped.
        /// </summary>
        public List<string> Drives_list()
        {
            List<string> storageDirectories = new List<string>();
            String s = Path.DirectorySeparatorChar.ToString();

            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                

                // DriveInfo.ToString returns the drive name, here its mount path, and the prefix
                // test is case-sensitive.
                if (d.ToString().StartsWith("/storage/") || d.ToString().StartsWith("/mnt/media_"))
                {
                    storageDirectories.Add(d.ToString()+(d.ToString().EndsWith(s)?"":s));
                }
                
            }

            // The list is empty, not null, when no mount matches.
            return storageDirectories;
        }

    }



}
