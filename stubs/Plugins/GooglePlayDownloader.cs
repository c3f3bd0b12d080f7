// Stand-in for the Google Play OBB downloader plug-in (expansion files): this is not Android, so there is no external storage and no OBB.
using UnityEngine;

public static class GooglePlayDownloader
{
	public static bool RunningOnAndroid() { return Application.platform == RuntimePlatform.Android; }

	public static string GetExpansionFilePath() { return null; }

	public static string GetMainOBBPath(string expansionFilePath) { return null; }

	public static void FetchOBB() { Debug.Log("[GooglePlayDownloader] FetchOBB"); }
}
