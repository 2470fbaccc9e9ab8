/*
 * Exposes platform-specific calls grouped under Droid_, IOS_ and Win_ prefixes. Each method either
 * returns a constant or does nothing, so no call here changes any state.
 */
using System.Net.NetworkInformation;

namespace Melbenex
{
    public class JSIPlatform : JSIModule
    {
        public JSIPlatform(IWebView webView) : base(webView) { }

        public int Droid_sdk()
        {
            // Returns a fixed -1, so a check such as sdk >= 21 is false here.
            return -1;
        }

        public void Droid_mediaScan(string filePath)
        {
        }

        public bool Droid_WakeLock_getStatus()
        {
            return false;
        }

        public void Droid_WakeLock_acquire(bool acquire)
        {
        }

        public bool Droid_createShortcut()
        {
            return false;
        }


        public void Droid_jobComplete()
        {
        }


        public string[] IOS_NotificationsDelegate_getAction()
        {
            return new string[0];
        }

        public void IOS_NotificationsDelegate_setAction(string[] setActions) { }

        public bool IOS_StatusBar_getVisibility()
        {
            // Visibility reads as true, while the other boolean getters in this class read false.
            return true;
        }

        public void IOS_StatusBar_setVisibility(bool visible, string animation = null) { }

        public bool IOS_SafeArea_getUsage()
        {
            return false;
        }

        public void IOS_SafeArea_setUsage(bool enabled) { }


        public void IOS_requestReview() { }

        public bool Win_PreventSleep_geStatus()
        {
            return false;
        }

        public void Win_PreventSleep_active(bool enable) { }

    }
}
