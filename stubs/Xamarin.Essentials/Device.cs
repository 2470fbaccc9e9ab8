// Stand-in for Xamarin.Essentials (the device): only the members the project calls. The state is
// held here and set by the host; a change raises the package's events. What the device would
// show or do (share sheet, launcher, vibration, flashlight) is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Numerics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// State lives in static properties with fixed defaults, and the host changes it through Set,
    /// Report, Shake or the settable properties. Battery and Accelerometer then raise their events
    /// to the app's listeners, but accelerometer readings reach listeners only after Start has been
    /// called.
    /// </summary>
    public enum BatteryState { Charging = 1, Discharging, Full }

    public enum BatteryPowerSource { Unknown, Battery, AC, Usb, Wireless }

    public class BatteryInfoChangedEventArgs : EventArgs
    {
        public BatteryInfoChangedEventArgs(double level, BatteryState state, BatteryPowerSource source)
        {
            ChargeLevel = level;
            State = state;
            PowerSource = source;
        }

        public double ChargeLevel { get; }
        public BatteryState State { get; }
        public BatteryPowerSource PowerSource { get; }
    }

    public static class Battery
    {
        public static double ChargeLevel { get; private set; } = 1;
        public static BatteryState State { get; private set; } = BatteryState.Full;
        public static BatteryPowerSource PowerSource { get; private set; } = BatteryPowerSource.AC;

        public static event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged;

        /// <summary> The host changes the battery; listeners hear of it when anything differs. </summary>
        public static void Set(double level, BatteryState state, BatteryPowerSource source)
        {
            if (level == ChargeLevel && state == State && source == PowerSource)
                return;

            ChargeLevel = level;
            State = state;
            PowerSource = source;
            BatteryInfoChanged?.Invoke(null, new BatteryInfoChangedEventArgs(level, state, source));
        }
    }

    public enum SensorSpeed { Default, UI, Game, Fastest }

    public readonly struct AccelerometerData
    {
        public AccelerometerData(float x, float y, float z) => Acceleration = new Vector3(x, y, z);

        public Vector3 Acceleration { get; }
    }

    public class AccelerometerChangedEventArgs : EventArgs
    {
        public AccelerometerChangedEventArgs(AccelerometerData reading) => Reading = reading;

        public AccelerometerData Reading { get; }
    }

    public static class Accelerometer
    {
        public static bool IsMonitoring { get; private set; }

        public static event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;
        public static event EventHandler ShakeDetected;

        /// <summary>
        /// The speed is ignored, and a second Start while already monitoring leaves it on.
        /// Xamarin.Essentials throws when the sensor is already started. Readings come only from
        /// Report.
        /// </summary>
        public static void Start(SensorSpeed speed) => IsMonitoring = true;

        public static void Stop() => IsMonitoring = false;

        /// <summary> The host reports a reading of the sensor; it is heard only while monitored. </summary>
        public static void Report(float x, float y, float z)
        {
            if (IsMonitoring)
                ReadingChanged?.Invoke(null, new AccelerometerChangedEventArgs(new AccelerometerData(x, y, z)));
        }

        /// <summary> The host shakes the device; it is detected only while monitored. </summary>
        public static void Shake()
        {
            if (IsMonitoring)
                ShakeDetected?.Invoke(null, EventArgs.Empty);
        }
    }

    public static class Launcher
    {
        /// <summary> Throws for a blank address and for one that is not a URI. </summary>
        public static Task<bool> TryOpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            new Uri(uri);
            Console.WriteLine("[launcher] open " + uri);
            return Task.FromResult(true);
        }
    }

    public static class DeviceInfo
    {
        public static string Name { get; set; } = Environment.MachineName;
        public static string Manufacturer { get; set; } = "";
        public static string Model { get; set; } = "";
        /// <summary> The Android release the device runs. </summary>
        public static string VersionString { get; set; } = "13";
    }

    public enum DisplayRotation { Rotation0 = 1, Rotation90, Rotation180, Rotation270 }

    public enum DisplayOrientation { Portrait = 1 }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
            Rotation = rotation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0);

        public static bool KeepScreenOn { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public static class Geolocation
    {
        /// <summary> Set by the host; null while no position is known. </summary>
        public static Location LastKnown { get; set; }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(LastKnown);
    }

    public enum NetworkAccess { Local = 2, Internet = 4 }

    public enum ConnectionProfile { Cellular = 2, Ethernet, WiFi }

    /// <summary> Read from this machine's network interfaces. </summary>
    public static class Connectivity
    {
        static IEnumerable<NetworkInterface> Up => NetworkInterface.GetAllNetworkInterfaces()
            .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        /// <summary>
        /// With no interface up this stub reports Local, unlike Xamarin.Essentials, which reports
        /// None when there is no connection.
        /// </summary>
        public static NetworkAccess NetworkAccess => Up.Any() ? NetworkAccess.Internet : NetworkAccess.Local;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => Up
            .Select(i => i.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi : ConnectionProfile.Ethernet)
            .Distinct().ToList();
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine("[share] " + request.Title + ": " + request.Text);
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine("[share] " + request.Title + ": " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        /// <summary>
        /// No VIBRATE permission is checked here, whereas Xamarin.Essentials on Android throws a
        /// PermissionException when the manifest does not declare it.
        /// </summary>
        public static void Vibrate() => Console.WriteLine("[vibration] on");

        public static void Vibrate(double duration) => Console.WriteLine("[vibration] " + duration + " ms");

        public static void Cancel() => Console.WriteLine("[vibration] off");
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    /// <summary> The flashlight needs the camera permission, which the host tells of. </summary>
    public static class Flashlight
    {
        /// <summary> Set by the host: whether the app holds the camera permission. </summary>
        public static Func<bool> CameraGranted { get; set; } = () => false;

        public static Task TurnOnAsync() => Turn("on");

        public static Task TurnOffAsync() => Turn("off");

        static Task Turn(string state)
        {
            if (!CameraGranted())
                return Task.FromException(new PermissionException("Camera permission was not granted"));
            Console.WriteLine("[flashlight] " + state);
            return Task.CompletedTask;
        }
    }
}
