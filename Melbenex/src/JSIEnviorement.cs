/*
 * Answers scripts' questions about the running environment: platform, app, folder paths, time,
 * locale, device and display, notch, location, battery and network. Most methods read a static
 * source directly, such as A's global state, System.Environment or Xamarin.Essentials. They return
 * a plain value or a dictionary, and the class keeps no state of its own. Path_data calls back
 * through the webView's JSI to get the app name. Path_app and Path_data create their folders when
 * these are missing, and the notch methods return fixed values.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;
using Xamarin.Essentials;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Microsoft.Data.Sqlite;

namespace Melbenex
{
  public class JSIEnviorement : JSIModule
  {
    public JSIEnviorement(IWebView webView) : base(webView){}
		
		// -----------------------------------
    // Platform

    public bool jsi() { return true; }
    public string aid() { return null; }
    public string platform() { return A.Platform; }
    /// <summary>
    /// Uses the same letters that isPlatform in JSIBase tests for: Tizen and GTK both map to 'l'.
    /// An unknown platform gives 'x', which no case returns.
    /// </summary>
    public char platformc ()
    {
		  switch (A.Platform)
		  {
				case "Android": return 'a';
				case "iOS": return 'i';
				case "UWP": return 'u';
				case "Win": return 'w';
				case "Tizen": return 'l';
				case "GTK": return 'l';
				case "macOS": return 'm';
			}
			return 'x';
		}
		public bool isDebug() { return A.IsDebug; }
    public bool isXamarinForms() { return A.IsXamarinForms; }
    public bool isService() { return webView.JSI.IsService; }
    /// <summary>
    /// True while A.App is set, which A.Init does with the platform's application.
    /// </summary>
    public bool isRunning() { return A.App != null; }
		
    // -----------------------------------
    // App
	
    public float Melbenex_version() { return A.Version; }
    /// <summary>
    /// The name comes from the Service object kept in the application resources under
    /// "MelbenexService". A missing entry throws.
    /// </summary>
    public string App_name() { return ((Service)Application.Current.Resources["MelbenexService"]).Name; }

    public int App_version()
    {
      // Only the major part of the entry assembly's version is returned: 2.3.1 gives 2.
      return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major;
    }

    // -----------------------------------
    // Paths (start by getting the current separator on the platform)

    public string Path_separator()
    {
      return "" + Path.DirectorySeparatorChar;
    }

    public string Path_app ()
    {
      // The folder is created when missing, so the returned path exists.
      string apppath = AppDomain.CurrentDomain.BaseDirectory;
      if (!Directory.Exists (apppath)) Directory.CreateDirectory (apppath);

      return apppath;
    }

    public string Path_data ()
    {
      // The app name is fetched through the webView's JSI dispatch, the same route a script call
      // takes. The result is LocalApplicationData, then the name, each followed by the separator,
      // and the folder is created on first use.
      string datapath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + webView.JSI.Invoke("Enviorement", "App_name", null, false) + Path.DirectorySeparatorChar;
      if (!Directory.Exists (datapath)) Directory.CreateDirectory (datapath);
	  
      return datapath;
    }
	
    public string Path_temp()
    {
      return Path.GetTempPath();
    }
    
    public string Path_pictures()
    {
      // Like the other folder paths, this ends in the separator, so a script can append a file
      // name directly.
      return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + Path.DirectorySeparatorChar;
    }

    public string Path_videos()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + Path.DirectorySeparatorChar;
    }

    public string Path_music()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + Path.DirectorySeparatorChar;
    }

    public string Path_documents()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar;
    }

    public string Path_downloads()
    {
      // Downloads is built under the user profile instead of coming from a special folder.
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads") + Path.DirectorySeparatorChar;
    }

    // -----------------------------------
    // Date/Time

    public int Time_stamp()
    {
      // Counts seconds from the Unix epoch using the local clock, so it differs from Time_stampUTC
      // by the zone offset.
      return (int) (DateTime.Now.Subtract (new DateTime (1970, 1, 1))).TotalSeconds;
    }
    public double Time_milistamp()
    {
      // The milliseconds are appended as three digits to the seconds: 100 seconds and 7 ms give
      // "100007", which is parsed as 100007.
      return double.Parse(((int) (DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds).ToString() + DateTimeOffset.Now.Millisecond.ToString().PadLeft(3, '0'));
    }
    public int Time_stampUTC(bool milis = false)
    {
      // Whole seconds since the epoch by the UTC clock, truncated.
      return (int) DateTime.UtcNow.Subtract(new DateTime(1970,1,1)).TotalSeconds;
    }
    public double Time_milistampUTC()
    {
      // Joins the digits the same way as Time_milistamp, on UTC seconds. The millisecond part is
      // the same on either clock.
      return double.Parse(((int) DateTime.UtcNow.Subtract(new DateTime(1970,1,1)).TotalSeconds).ToString() + DateTimeOffset.Now.Millisecond.ToString().PadLeft(3, '0'));
    }

    public int Time_zoneOffset()
    {
      // Seconds east of UTC at this moment, so daylight saving is included: a zone three hours
      // behind gives -10800.
      return (int) TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds;
    }

    // -----------------------------------
    // System

    public string System_locale()
    {
      // The language in lower case is joined to the region code from RegionInfo, which is upper
      // case: "pt_BR".
      var ci = System.Globalization.CultureInfo.InstalledUICulture;
      var region = System.Globalization.RegionInfo.CurrentRegion;
      return ci.TwoLetterISOLanguageName.ToLower() + "_" + region.TwoLetterISORegionName;
    }
    public string System_language()
    {
      var ci = System.Globalization.CultureInfo.InstalledUICulture;
      return ci.TwoLetterISOLanguageName.ToLower();
    }
    public string System_country()
    {
      var region = System.Globalization.RegionInfo.CurrentRegion;
      // Unlike System_locale, this returns the country in lower case: "br".
      return region.TwoLetterISORegionName.ToString().ToLower();
    }

    public bool System_rooted()
    {
      return false;
    }

    public bool System_haveApp(string app)
    {
      return false;
    }
	
    public string System_osVersion()
    {
	    return Environment.OSVersion.ToString().
		    Replace ("Windows","").Replace("windows","").
        		Replace ("Microsoft","").Replace("microsoft","").
	        	Replace ("NT","").Replace("nt","").
		        Replace ("Unix","").Replace("unix","").
		        Replace("  ", " ").Replace("  "," ").Trim();
    }

    public IDictionary<string, object> System_info()
    {
      Dictionary<string, object> dict = new Dictionary<string, object>();
      dict.Add("name", DeviceInfo.Name);
      
      dict.Add("manufacturer", DeviceInfo.Manufacturer);
      dict.Add("model", DeviceInfo.Model);

      dict.Add("version", DeviceInfo.VersionString);

      return dict;
    }
    public IDictionary<string, object> System_screenInfo()
    {
      var di = DeviceDisplay.MainDisplayInfo;
      Dictionary<string, object> dict = new Dictionary<string, object>();
      dict.Add("width", di.Width);
      dict.Add("height", di.Height);
      dict.Add("density", di.Density);
      // The dpi follows Android's 160-per-density scale: a density of 2.75 gives 440.
      dict.Add("dpi", (int)(di.Density * 160));
      dict.Add("rotation", di.Rotation);
      dict.Add("orientation", di.Orientation);

      return dict;
    }

    /// <summary>
    /// Any idiom other than Phone or Tablet, such as TV or Watch, is reported as "Desktop".
    /// </summary>
    public string Device_type() { return Device.Idiom == TargetIdiom.Phone ? "Phone" : (Device.Idiom == TargetIdiom.Tablet ? "Tablet" : "Desktop"); }

    public string Device_orientation()
    {
      return DeviceDisplay.MainDisplayInfo.Orientation.ToString();
    }
		
    public int Device_rotation()
    {
      // An unknown rotation falls through to 0.
      switch (DeviceDisplay.MainDisplayInfo.Rotation)
      {
        case DisplayRotation.Rotation0:
          return 0;
        case DisplayRotation.Rotation90:
          return 90;
        case DisplayRotation.Rotation180:
          return 180;
        case DisplayRotation.Rotation270:
          return 270;
      }
      return 0;
    }
		
    // -----------------------------------
    // Notch
	
    public bool Notch_safe()
    {
      // The notch methods describe a device without a notch: safe, no notch, size 0, position -1
      // and zero safe areas.
      return true;
    }
    public bool Notch_exists()
    {
      return false;
    }
    public float Notch_size()
    {
      return 0f;
    }
    public int Notch_position()
    {
      return -1;
    }
    public float Notch_safeArea(int counterClockPossition)
    {	
      return 0f;
    }
    /// <summary>
    /// Static, unlike the rest of this class, with zero for every side.
    /// </summary>
    public static Dictionary<string, float> Notch_safeAreas()
    {
	    return new Dictionary<string, float>{{"top", 0f},{"right", 0f},{"bottom",0f},{"left",0f}};
    }

    // -----------------------------------
    // GPS
	
    public string GPS_lastKnown()
    {
		// This call is started on the UI thread and not awaited, and its result is dropped.
		A.Helper.RunOnMainThread(() => {
			Geolocation.GetLastKnownLocationAsync();
		});

		// The lookup runs on a pool thread while the calling thread waits for it. Any exception,
		// or no known location, gives null.
		Location location = A.Helper.RunOnAwaitedTask(async () => {
			try { return await Geolocation.GetLastKnownLocationAsync(); }
			catch { return null; }
		});
	
	    if(location != null) {
	        // The numbers are formatted with the current culture, so the decimal separator may be
	        // a comma, giving "-23,5;-46,6".
	        return location.Latitude.ToString() + ";" + location.Longitude.ToString();
	    } 
      else {
            return null;
      }
    }

    // -----------------------------------
    // Battery

    public int Battery_level()
    {
      // ChargeLevel runs from 0 to 1 and the result is truncated: 0.876 gives 87.
      return (int) (Battery.ChargeLevel * 100);
    }
    public bool Battery_charging()
    {
      // Full, discharging and unknown states all give false.
      return Battery.State == BatteryState.Charging;
    }
    public string Battery_source()
    {
      // Returns the enum name, such as "Battery" or "AC".
      return Battery.PowerSource.ToString();
    }
	
    // -----------------------------------
    // Network

    public bool Network_internet()
    {
      // Only full internet access counts, so limited or local access gives false.
      return Connectivity.NetworkAccess == NetworkAccess.Internet;
    }
    public string Network_source()
    {
	    var connectionProfiles = Connectivity.ConnectionProfiles;
	    // The first profile's name, such as "WiFi", or null when none is active.
	    return (connectionProfiles.Count () > 0 ? connectionProfiles.First().ToString() : null);
    }

    public bool Network_isCellular()
    {
	    // True whenever a cellular profile is present, even alongside WiFi.
	    if (!Connectivity.ConnectionProfiles.Contains (ConnectionProfile.Cellular))
	    {
		return false;
	    }
	    return true;
    }
	
  }
}
