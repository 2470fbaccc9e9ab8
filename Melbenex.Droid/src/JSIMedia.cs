/*
 * Copies a local file into shared storage through the MediaStore content provider, so it shows up
 * in the image, audio, video or downloads collection. The MIME type, given by the caller or
 * inferred from the extension, picks both the collection and the standard parent folder. Above
 * Android 10 the row is inserted as pending, filled by streaming the file through the content
 * resolver, then marked not pending. On older versions the row is written without that flag. The
 * method returns false when the source file is missing or the insert yields no URI.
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
    public class JSIMedia : JSIModule
    {

        public JSIMedia(IWebView webView) : base(webView)
        {
        }




        public bool save(string fromFile, string storageFolder=null, bool deleteSourceOnEnd = false, string mime = null)
        {
            if (!File.Exists(fromFile)) return false;

            String filename = Path.GetFileName(fromFile);
            String ext = Path.GetExtension(fromFile).ToLower();
            // An explicit mime wins after lowercasing; otherwise the lowercased extension is
            // mapped, e.g. "photo.PNG" gives ".png" and "image/png". Any unlisted extension, such
            // as ".txt", falls back to "image/jpeg".
            mime = mime != null ? mime.ToLower() : ext == ".jpeg" ? "image/jpeg"
                                                    : ext == ".jpg" ? "image/jpg"
                                                    : ext == ".png" ? "image/png"
                                                    : ext == ".gif" ? "image/gif"
                                                    : ext == ".svg" ? "image/svg+xml"
                                                    : ext == ".mp4" ? "video/mp4"
                                                    : ext == ".mpeg" ? "video/mpeg"
                                                    : ext == ".webm" ? "video/webm"
                                                    : ext == ".wav" ? "audio/wav"
                                                    : ext == ".mp3" ? "audio/mp3"
                                                    : ext == ".ogg" ? "audio/ogg"
                                                    : "image/jpeg";

            if (storageFolder != null)
            {
                // storageFolder becomes a relative path under the standard folder for the MIME
                // family, e.g. "MyApp" with video/mp4 becomes "Movies/MyApp". Types other than
                // image, video and audio go under Downloads.
                if (!storageFolder.StartsWith("/")) storageFolder = "/" + storageFolder;
                storageFolder = (mime.StartsWith("image") ? Android.OS.Environment.DirectoryPictures : mime.StartsWith("video") ? Android.OS.Environment.DirectoryMovies : mime.StartsWith("audio") ? Android.OS.Environment.DirectoryMusic : Android.OS.Environment.DirectoryDownloads) + storageFolder;

            }


            ContentValues cv = new ContentValues();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                cv.Put(Android.Provider.MediaStore.IMediaColumns.DateTaken, Java.Lang.JavaSystem.CurrentTimeMillis());
                // IsPending, Album and RelativePath are set only above API 29. On Android 10
                // itself only DateTaken is added, so storageFolder is not applied there.
                if (Build.VERSION.SdkInt > BuildVersionCodes.Q)
                {
                    cv.Put(Android.Provider.MediaStore.MediaColumns.IsPending, 1);
                    if (storageFolder != null)
                    {
                        cv.Put(Android.Provider.MediaStore.Images.ImageColumns.Album, filename);
                        cv.Put(Android.Provider.MediaStore.MediaColumns.RelativePath, storageFolder);
                    }
                }
            }

            cv.Put(Android.Provider.MediaStore.IMediaColumns.MimeType, mime);
            cv.Put(Android.Provider.MediaStore.IMediaColumns.DisplayName, filename);
            cv.Put(Android.Provider.MediaStore.IMediaColumns.Title, filename);

            // The collection URI follows the MIME prefix in the order image, audio, video, and
            // otherwise Downloads. A null result means no row was created.
            Android.Net.Uri imageExternalUri = Android.App.Application.Context.ContentResolver.Insert(mime.StartsWith("image") ? Android.Provider.MediaStore.Images.Media.ExternalContentUri : mime.StartsWith("audio") ? Android.Provider.MediaStore.Audio.Media.ExternalContentUri : mime.StartsWith("video") ? Android.Provider.MediaStore.Video.Media.ExternalContentUri : Android.Provider.MediaStore.Downloads.ExternalContentUri, cv);
            if (imageExternalUri == null) return false;

            
            if(storageFolder != null)
            {
                try
                {
                    Directory.CreateDirectory(imageExternalUri.Path);
                }
                catch { }
            }


            // Streams the source into the new MediaStore row; both streams are disposed before the
            // pending flag is cleared.
            using (FileStream fileStream = System.IO.File.OpenRead(fromFile))
            using (Stream outputStream = Android.App.Application.Context.ContentResolver.OpenOutputStream(imageExternalUri))
                fileStream.CopyTo(outputStream);

            cv.Clear();
            // Setting IsPending to 0 publishes the item to other apps. cv is cleared first so this
            // update touches only that column.
            if (Build.VERSION.SdkInt > BuildVersionCodes.Q) 
            { 
                cv.Put(Android.Provider.MediaStore.MediaColumns.IsPending, 0);
                Android.App.Application.Context.ContentResolver.Update(imageExternalUri, cv, null);
            }

            if (deleteSourceOnEnd)
            {
                try
                {
                    // A failed delete is ignored; the copy has already succeeded, so true is still
                    // returned.
                    File.Delete(fromFile);
                }
                catch { }
            }

            return true;
        }



    }
}
