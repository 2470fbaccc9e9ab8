using Android;
using Melbenex.Droid;
using Newtonsoft.Json;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace Melbenex.Tests
{
    public class AndroidTests
    {
        readonly JSI jsi = Phone.WebView.JSI;
        /// <summary>
        /// xUnit builds a new instance for each test, so this mark is taken as each test starts,
        /// and checks given it look only at output printed from then on.
        /// </summary>
        readonly int mark = Phone.Mark();

        /// <summary>
        /// Arguments go in as one JSON array, as the page passes them, and the answer comes back as
        /// JSON text: strings quoted, booleans as "true" or "false".
        /// </summary>
        string Call(string path, params object[] arguments) => jsi.Invoke(path, JsonConvert.SerializeObject(arguments));

        [Fact]
        public async Task App_starts_navigates_and_answers_a_page_prompt()
        {
            // Startup ran before any test, so these checks read the whole output and not the
            // output after the mark.
            Assert.Contains("[navigate] https://start.example/", Host.Output);
            // start.example is a reserved name that never resolves, so the first load fails and
            // the app shows its connection error dialog.
            Assert.Contains("[dialog] Connection Error: Please, retry in a few minutes. [Retry] [Exit]", Host.Output);
            // A prompt whose message starts with "Melbenex:" is routed to a native module, with
            // the JSON argument array as its default value; the MD5 of "abc" is
            // 900150983cd24fb0d6963f7d28e17f72.
            Assert.Equal("\"900150983cd24fb0d6963f7d28e17f72\"", await Host.WebView(false).Prompt("Melbenex:Crypt_MD5_hash", "[\"abc\"]"));
        }

        [Fact]
        public async Task Other_prompts_open_a_dialog()
        {
            // Without the prefix the prompt goes to a dialog, and Ok confirms the default value,
            // so "Ann" comes back.
            var answer = Host.WebView(false).Prompt("Your name?", "Ann");
            Assert.True(Phone.Printed(mark, "[dialog] Your name? [Ok] [Cancel]"));
            Host.Tap("Ok");
            Assert.Equal("Ann", await answer);
        }

        [Fact]
        public void Android_modules_answer_before_the_shared_ones()
        {
            Assert.StartsWith("\"" + Host.Storage, Call("Enviorement_Path_data"));
            Assert.Matches("^\"[0-9a-f]{32}\"$", Call("Enviorement_aid"));
            // 33 is the level the stub's Build.VERSION.SdkInt always reports.
            Assert.Contains("\"sdk\":33", Call("Enviorement_System_info"));
            Assert.Equal("[]", Call("Disk_Drives_list"));
            // LastKnown is static, so this position stays set for every later test in the run; the
            // answer joins the two values with ";".
            Android.Locations.LocationManager.LastKnown = new Android.Locations.Location { Latitude = 38.7223, Longitude = -9.1393 };
            Assert.Equal("\"38.7223;-9.1393\"", Call("Enviorement_GPS_lastKnown"));

            var picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (var image = new Image<Rgba32>(2, 2))
                image.SaveAsPng(picture);
            Assert.Equal("true", Call("Media_save", picture, "Trips"));
            // The copy lands under the stub's storage folder, in sdcard/Pictures/<album>/, with
            // the source's file name and bytes.
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(Path.Combine(Host.Storage, "sdcard", "Pictures", "Trips", Path.GetFileName(picture))));
            // Opening with FileShare.None throws IOException if Media_save left a handle open on
            // the source file.
            using (File.Open(picture, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }

            // The page's local scheme serves the app's data folder alone
            var page = JsonConvert.DeserializeObject<string>(Call("Enviorement_Path_data")) + "page.html";
            File.WriteAllText(page, "<p>local</p>");
            Call("Base_link", "local://" + page);
            Assert.True(Phone.Printed(mark, "[loaded] local://" + page));
            // The picture lies in the temp folder, outside the data folder, so its load has to
            // fail.
            Call("Base_link", "local://" + picture);
            Assert.True(Phone.Printed(mark, "[load error] local://" + picture));
            Host.Idle();
            Host.Tap("Exit");
        }

        [Fact]
        public void Platform_wake_lock_and_shortcut()
        {
            Call("Platform_Droid_WakeLock_acquire", true);
            Assert.Equal("true", Call("Platform_Droid_WakeLock_getStatus"));
            // Passing false releases the lock taken just above.
            Call("Platform_Droid_WakeLock_acquire", false);
            Assert.Equal("false", Call("Platform_Droid_WakeLock_getStatus"));
            Assert.Equal("true", Call("Platform_Droid_createShortcut"));
            Assert.True(Phone.Printed(mark, "[shortcut] wikijump"));
        }

        [Fact]
        public void User_permissions_flashlight_toast_and_notifications()
        {
            // The flashlight cannot be switched on before the camera permission is granted.
            Assert.Equal("false", Call("User_Flashlight_set", true));
            Call("User_Permissions_request", new[] { "android.permission.CAMERA", "android.permission.READ_CONTACTS" }, "function (granted){ permitted(granted); }");
            // The stub grants only what the manifest declares, so CAMERA comes back true and
            // READ_CONTACTS false; the result reaches the page as JSON inside a script string,
            // hence the escaped quotes.
            Assert.True(Phone.Printed(mark, "android.permission.CAMERA\\\":true,\\\"android.permission.READ_CONTACTS\\\":false"));
            Assert.Equal("true", Call("User_Permission_check", "android.permission.CAMERA"));
            Assert.Equal("true", Call("User_Flashlight_set", true));

            // A permission request still waiting keeps its id when an earlier one is answered
            var callback = new JavascriptCallback(Phone.WebView, "function (granted){ }");
            var first = A.Helper.AddRequestPermissionCallback(callback);
            var waiting = A.Helper.AddRequestPermissionCallback(callback);
            HelperPlatform.OnRequestPermissionsResult(first, new string[0], new Android.Content.PM.Permission[0]);
            var next = A.Helper.AddRequestPermissionCallback(callback);
            Assert.NotEqual(waiting, next);
            // Answering every request leaves no callback waiting when later tests run.
            HelperPlatform.OnRequestPermissionsResult(waiting, new string[0], new Android.Content.PM.Permission[0]);
            HelperPlatform.OnRequestPermissionsResult(next, new string[0], new Android.Content.PM.Permission[0]);

            Call("User_toast", "hello");
            Assert.True(Phone.Printed(mark, "[toast] hello"));
            Call("User_notification", "Title", "Text", 7);
            Assert.True(Phone.Printed(mark, "[notification] #7 Title: Text (channel WikiJump, icon " + WikiJump.Droid.Resource.Mipmap.icon + ")"));

            Call("User_Notification_scheuduele", 60, "Later", "never", false, "later");
            Call("User_Notification_cancel", "later");
            // The first notification is cancelled before it fires; the second is expected to be
            // delivered while the check waits.
            Assert.True(Phone.Printed(mark, "[alarm] cancelled #"));
            Call("User_Notification_scheuduele", 1, "Soon", "delivered", false, "soon");
            Assert.True(Phone.Printed(mark, "Soon: delivered (channel WikiJump"));
        }

        [Fact]
        public void Admob_formats_load_show_and_banner()
        {
            Call("Admob_init", "app");
            Call("Admob_Interstitial_load", "unit", "function (ok, code){ interstitialLoaded(ok, code); }");
            Assert.True(Phone.Printed(mark, "interstitialLoaded(ok, code); }(true, null);"));
            Assert.Equal("true", Call("Admob_Interstitial_isLoaded"));
            Call("Admob_Interstitial_show", "function (shown){ interstitialClosed(shown); }");
            Assert.True(Phone.Printed(mark, "interstitialClosed(shown); }(true);"));
            Assert.Equal("false", Call("Admob_Interstitial_isLoaded"));

            Call("Admob_Rewarded_load", "unit", "function (ok, code){ rewardedLoaded(ok, code); }");
            Assert.True(Phone.Printed(mark, "rewardedLoaded(ok, code); }(true, null);"));
            Call("Admob_Rewarded_show", "function (shown, rewarded){ rewardedClosed(shown, rewarded); }");
            Assert.True(Phone.Printed(mark, "rewardedClosed(shown, rewarded); }(true, true);"));

            Call("Admob_RewardedInterstitial_load", "unit", "function (ok, code){ bothLoaded(ok, code); }");
            Assert.True(Phone.Printed(mark, "bothLoaded(ok, code); }(true, null);"));
            Call("Admob_RewardedInterstitial_show", "function (shown, rewarded){ bothClosed(shown, rewarded); }");
            Assert.True(Phone.Printed(mark, "bothClosed(shown, rewarded); }(true, true);"));
            // The show callback must not run a second time reporting a failed show.
            Assert.False(Phone.Printed(mark, "bothClosed(shown, rewarded); }(false, true);", 200));

            Call("Admob_consentInformation", true, "function (ok, status){ consentLoaded(ok, status); }", "function (ok, status){ consentPresented(ok, status); }");
            Assert.True(Phone.Printed(mark, "consentLoaded(ok, status); }(true, 0);"));
            Assert.True(Phone.Printed(mark, "consentPresented(ok, status); }(true, 3);"));

            Call("Admob_Banner_show", "banner-unit", "top");
            Assert.True(Phone.Printed(mark, "banner 411x50 loaded banner-unit"));
            Host.Idle();
            // Host.Run reads the Forms views through the host, not from the test thread.
            Assert.True(Host.Run(() => Phone.Page.FindByName<StackLayout>("adview_top").IsVisible));
            Assert.False(Host.Run(() => Phone.Page.FindByName<StackLayout>("bannerview_top").Children.OfType<AdmobBannerView>().Single().isLoading));
            Call("Admob_Banner_hide", "bannerview_top");
            Host.Idle();
            Assert.False(Host.Run(() => Phone.Page.FindByName<StackLayout>("adview_top").IsVisible));

            // An empty unit id fails the load, and the bottom banner must then stay hidden.
            Call("Admob_Banner_show", "", "bottom");
            Assert.True(Phone.Printed(mark, "failed: no unit id"));
            Host.Idle();
            Assert.False(Host.Run(() => Phone.Page.FindByName<StackLayout>("bannerview_bottom").IsVisible));
        }

        [Fact]
        public async Task Background_job_shows_its_page_and_ends()
        {
            // 10800000 ms is three hours between runs of the job.
            Assert.Contains("[job] scheduled #1 Melbenex.Droid.MelbenexJob every 10800000 ms", Host.Output);
            Host.RunJobs();
            Assert.True(Phone.Printed(mark, "[service navigate] " + Melbenex.Service.GetUri()));

            Call("Base_serviceVisibility", true);
            // Without the overlay permission, asking for visibility opens the settings screen
            // instead of a window, because the stub's CanDrawOverlays reads Host.Granted.
            Assert.True(Phone.Printed(mark, "[activity] start android.settings.action.MANAGE_OVERLAY_PERMISSION"));
            Host.Grant("android.permission.SYSTEM_ALERT_WINDOW");
            Call("Base_serviceVisibility", true);
            Assert.True(Phone.Printed(mark, "[window] shown CustomWebView"));

            await Host.WebView(true).Prompt("Melbenex:Platform_Droid_jobComplete", "");
            Assert.True(Phone.Printed(mark, "[window] removed CustomWebView"));
            Assert.True(Phone.Printed(mark, "[job] finished #1"));
            Assert.Null(HelperPlatform.Job);
            var ended = Phone.Mark();
            A.Log(LogLevel.INFO, "Tests", "after the job");
            // Once the job has finished, logs reach the activity's page: the stub prefixes
            // "service " only to output from views whose context is not an activity.
            Assert.True(Phone.Printed(ended, "[script] window.dispatchEvent(new CustomEvent(\"Melbenex.log\", { detail: {\"origin\":\"Native\",\"level\":0,\"source\":\"Tests\",\"text\":\"after the job\""));
            Assert.False(Phone.Printed(ended, "[service script]", 300));

            var service = Phone.Mark();
            // After the job has ended, asking for visibility starts the service before it shows
            // its window.
            Call("Base_serviceVisibility", true);
            Assert.True(Phone.Printed(service, "[service] started Melbenex.Droid.MelbenexService"));
            Assert.True(Phone.Printed(service, "[window] shown CustomWebView"));
        }
    }
}
