/*
 * Runs the scheduled job by opening the "Url" extra in a service web view. OnStartJob must come
 * first, since it keeps the parameters and the window that the stop and end paths hide and
 * release.
 */
using Android.App;
using Android.App.Job;

namespace Melbenex.Droid
{
    /// <summary> The periodic job: a service web view opens the job's "Url" until the page ends the job </summary>
    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class MelbenexJob : JobService
    {
        JobParameters parameters;
        ServiceWindow window;

        public override bool OnStartJob(JobParameters args)
        {
            parameters = args;
            HelperPlatform.Job = this;
            window = new ServiceWindow(this, args.Extras.GetString("Url"));
            // True keeps the job open after this method returns, until End calls JobFinished or
            // the system stops the job.
            return true;
        }

        public override bool OnStopJob(JobParameters args)
        {
            window.Visibility(false);
            window.webView.Unrendered();
            HelperPlatform.Job = null;
            return false;
        }

        public void ServiceWindowVisibility(bool visible) => window.Visibility(visible);

        public void End()
        {
            window.Visibility(false);
            window.webView.Unrendered();
            HelperPlatform.Job = null;
            JobFinished(parameters, false);
        }
    }
}
