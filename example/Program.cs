// The Android host's part: installs WikiJump.Droid on the stand-in, launches it, and turns each
// line of standard input into a prompt from the page or an action of the device's user.
using Android;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

// The manifest is read from the running program's own folder, and the assembly of the activity is
// the one that gets installed.
Host.Install(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"), typeof(WikiJump.Droid.MainActivity).Assembly);
Host.Launch();
Host.Idle(30000);

string line;
while ((line = Console.ReadLine()) != null)
{
    // Only the first space splits the line: "!battery 80 true ac" gives the command "!battery",
    // rest "80 true ac" and values ["80","true","ac"].
    var words = line.Trim().Split(' ', 2);
    var rest = words.Length > 1 ? words[1] : "";
    var values = rest.Split(' ');
    try
    {
        switch (words[0])
        {
            case "":
                break;
            case "!back":
                Host.Back();
                break;
            case "!pause":
                Host.Pause();
                break;
            case "!resume":
                Host.Resume();
                break;
            case "!tap":
                Host.Tap(rest);
                break;
            case "!job":
                Host.RunJobs();
                break;
            case "!service":
                // If no service page is running, this throws, and the catch below prints it like
                // any other failure.
                Call(Host.WebView(true) ?? throw new InvalidOperationException("No service page is running"), rest);
                break;
            case "!battery":
                // The level is a percent, so 80 becomes 0.8; the power source name is matched
                // without regard to case.
                Battery.Set(double.Parse(values[0]) / 100, bool.Parse(values[1]) ? BatteryState.Charging : BatteryState.Discharging, Enum.Parse<BatteryPowerSource>(values[2], true));
                break;
            case "!accelerometer":
                Accelerometer.Report(float.Parse(values[0]), float.Parse(values[1]), float.Parse(values[2]));
                break;
            case "!shake":
                Accelerometer.Shake();
                break;
            case "!location":
                // Invariant culture keeps the dot as the decimal separator whatever the machine's
                // locale, so "48.5 2.3" parses the same everywhere.
                Android.Locations.LocationManager.LastKnown = new Android.Locations.Location { Latitude = double.Parse(values[0], CultureInfo.InvariantCulture), Longitude = double.Parse(values[1], CultureInfo.InvariantCulture) };
                break;
            case "!prompt":
                Prompt(Host.WebView(false), rest, "");
                break;
            default:
                // Any other line is treated as a call on the app's page, written as "Module_method
                // [json]".
                Call(Host.WebView(false), line.Trim());
                break;
        }
    }
    catch (Exception e)
    {
        // A bad line, such as one with a missing or unparsable value, is printed here and the loop
        // goes on.
        Host.Print("host", e.GetType().Name + ": " + e.Message);
    }
    Host.Idle(30000);
}

Host.Idle(30000);

/// <summary> The page calls prompt("Melbenex:Module_method", "[json]") </summary>
static void Call(Android.Webkit.WebView page, string call)
{
    var words = call.Split(' ', 2);
    // For "Module_method [1,2]", the page's prompt gets "Melbenex:Module_method" and "[1,2]"; with
    // no argument, the default value is empty.
    Prompt(page, "Melbenex:" + words[0], words.Length > 1 ? words[1] : "");
}

/// <summary> The page calls prompt(message, defaultValue); the answer is printed when it comes </summary>
static void Prompt(Android.Webkit.WebView page, string message, string defaultValue)
{
    Task<string> answer = page.Prompt(message, defaultValue);
    // ExecuteSynchronously prints on whatever thread completes the answer; a null answer is shown
    // as "null".
    answer.ContinueWith(done => Host.Print("answer", done.Result ?? "null"), TaskContinuationOptions.ExecuteSynchronously);
}
