/*
 * Static helpers that open the app's store page, using an itms-apps URL on iOS and a market URL on
 * Android, and log an error on any other platform; IsSupported reports true for exactly those two
 * platforms.
 */
using UnityEngine;

public class RateUsHelper {

    private static readonly string APPLE_STORE_ID = "YOUR_APPLE_STORE_ID";

	private static readonly string FREE_APPLE_STORE_ID = "YOUR_APPLE_STORE_ID";

	private static readonly string ANDROID_PACKAGE_NAME = "YOUR_ANDROID_PACKAGE_NAME";

	private static readonly string FREE_ANDROID_PACKAGE_NAME = "YOUR_FREE_ANDROID_PACKAGE_NAME";

	/// <summary>
	/// Public so RateUs can write the rated-or-never choice under this PlayerPrefs key.
	/// </summary>
	public static readonly string PREF_KEY_RATEDORNEVER = "RatedOrNever";

	public static void RateUs()
    {
		if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
			Application.OpenURL("itms-apps://itunes.apple.com/app/id" + APPLE_STORE_ID);
		}
        else if (Application.platform == RuntimePlatform.Android)
        {
			Application.OpenURL("market://details?id=" + ANDROID_PACKAGE_NAME);
		} else {
			Debug.LogError("Rate Us not supported on this platform");
		}
	}

	/// <summary>
	/// Builds the same URLs from the same identifiers as RateUs, so both open the same store page.
	/// </summary>
	public static void OpenPaidAppPage() 
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Application.OpenURL("itms-apps://itunes.apple.com/app/id" + APPLE_STORE_ID);
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			Application.OpenURL("market://details?id=" + ANDROID_PACKAGE_NAME);
		}
		else
		{
			Debug.LogError("Open Paid App not supported on this platform");
		}
	}

	public static bool IsSupported()
	{
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			return true;
		return false;
	}
}
