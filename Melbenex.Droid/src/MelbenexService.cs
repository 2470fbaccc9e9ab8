using Android.App;
using Android.Content;
using Android.OS;

namespace Melbenex.Droid
{
    /// <summary> Shows or hides a service web view of the app's service Uri while no job runs </summary>
    [Service]
    public class MelbenexService : Android.App.Service
    {
        ServiceWindow window;

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent.GetStringExtra("action") == "visibility")
            {
                if (window == null)
                    window = new ServiceWindow(this, Melbenex.Service.GetUri());
                window.Visibility(intent.GetBooleanExtra("visibility", false));
            }

            return StartCommandResult.Sticky;
        }
    }
}
