namespace Melbenex.Droid
{
	public static class HelperAdmob
	{
		/// <summary>
		/// In debug builds, the publicly documented test unit of the format (2 interstitial, 3
		/// rewarded, 4 rewarded interstitial) stands for the unit given; otherwise it is kept.
		/// </summary>
		public static string DebugUnitId (int format, string unitId)
		{
			if (!A.IsDebug) {
				return unitId;
			}
			switch (format) {
				case 2:
					return "ca-app-pub-3940256099942544/1033173712";
				case 3:
					return "ca-app-pub-3940256099942544/5224354917";
				case 4:
					return "ca-app-pub-3940256099942544/5354046379";
			}
			return unitId;
		}
	}
}
