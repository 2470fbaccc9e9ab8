/*
 * Exposes device features to the web view's callers through Xamarin.Essentials: sharing text or
 * files, keeping the screen on, vibration, the flashlight and the accelerometer. The vibration,
 * flashlight and accelerometer methods catch platform exceptions and turn them into a silent no-op
 * or a false result, so the exceptions never reach the caller. Flashlight_set is the one method
 * with two ways of reporting: an immediate return value, or a JavascriptCallback invoked once the
 * asynchronous toggle ends. The accelerometer methods are static and act on the single
 * process-wide Xamarin.Essentials sensor rather than on this instance.
 */
using Melbenex;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Melbenex
{
    public class JSIUser : JSIModule
    {
        public JSIUser(IWebView webView) : base(webView) { }

        public void Share_text(string text, string title = "") {
            Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareTextRequest { Text = text, Title = title });
        }
        public void Share_file(string file, string title = "")
        {
            Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest { Title = title, File = new Xamarin.Essentials.ShareFile(file) });
        }

        public void Permission_request(string permission, JavascriptCallback callback = null) {
            callback?.Invoke(true);
        }
        public bool Permission_check(string permission) {
            return true;
        }

        public void Permissions_request(string[] permissions, JavascriptCallback callback = null)
        {
        }
        public IDictionary<string, bool> Permissions_check(string[] permissions)
        {
            IDictionary<string, bool> permissionsStatus = new Dictionary<string, bool>();
            foreach (string permission in permissions) {
                permissionsStatus.Add(permission, true);
            }
            return permissionsStatus;
        }

        public void toast(string text) {
        }

        public void notification(string title, string text, int id = -1) {
        }
        
        public void Notification_scheuduele(int secondsFromNow, string title, string text, bool repeat = false, string id = "default") {
        }
        
        public void Notification_cancel(string id = "default") {
        }

        public bool FullScreen_getStatus() {
            return false;
        }
        public void FullScreen_set(bool set) {
        }

        public bool ScreenOn_getStatus() {
            return Xamarin.Essentials.DeviceDisplay.KeepScreenOn;
        }
        public void ScreenOn_active(bool keep) {
            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = keep;
        }

        /// <summary>
        /// A value of -1 selects the platform's default vibration length, and any other value is
        /// passed on as milliseconds. Exceptions, for example on a device without a vibrator, are
        /// swallowed.
        /// </summary>
        public void vibrate(double milis = -1) {
            try
            {
                if (milis == -1) Xamarin.Essentials.Vibration.Vibrate();
                else Xamarin.Essentials.Vibration.Vibrate(milis);
            } catch { }
        }

        public void Vibrate_cancel() {
            try
            {
                Xamarin.Essentials.Vibration.Cancel();
            } catch { }
        }


        /// <summary>
        /// With a callback, the work is handed to A.Helper.RunOnSafeThread and the method returns
        /// false at once, which says nothing about success; the real outcome, true or false,
        /// arrives through the callback. Without a callback, the result is whatever
        /// A.Helper.RunOnAwaitedTask yields from the same toggle.
        /// </summary>
        public bool Flashlight_set(bool setStatus, JavascriptCallback callback = null)
        {
            if (callback != null) {
                A.Helper.RunOnSafeThread(async () => {
                    bool result = true;
                    try
                    {
                        if (setStatus) await Xamarin.Essentials.Flashlight.TurnOnAsync();
                        else await Xamarin.Essentials.Flashlight.TurnOffAsync();
                    } catch (Exception) {
                        result = false;
                    }
                    callback?.Invoke(result);
                });
                return false;
            }

            return A.Helper.RunOnAwaitedTask(async () => {
                try
                {
                    if (setStatus) await Xamarin.Essentials.Flashlight.TurnOnAsync();
                    else await Xamarin.Essentials.Flashlight.TurnOffAsync();
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            });
        }

        public static bool Accelerometer_isMonitoring() {
            try {
                return Xamarin.Essentials.Accelerometer.IsMonitoring;
            } catch (Exception) { }
            return false;
        }
        /// <summary>
        /// speed maps 1 to UI, 2 to Game, 3 to Fastest and any other value to Default. Start runs
        /// only when the sensor is not yet monitoring and Stop only when it is, so a repeated call
        /// is a no-op. The speed is ignored while the sensor already runs, so a caller must stop it
        /// first to change the speed. True means no exception was thrown.
        /// </summary>
        public static bool Accelerometer_monitoring(bool monitoring = true, int speed = 0) {
            try
            {
                if (monitoring && !Xamarin.Essentials.Accelerometer.IsMonitoring) Xamarin.Essentials.Accelerometer.Start(
                    speed == 1 ? Xamarin.Essentials.SensorSpeed.UI : speed == 2 ? Xamarin.Essentials.SensorSpeed.Game : speed == 3 ? Xamarin.Essentials.SensorSpeed.Fastest : Xamarin.Essentials.SensorSpeed.Default
                );
                if (!monitoring && Xamarin.Essentials.Accelerometer.IsMonitoring) Xamarin.Essentials.Accelerometer.Stop();
                return true;
            }
            catch (Exception) { }

            return false;
        }
    }
}
