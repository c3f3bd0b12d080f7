// Stand-in for the store's OBB downloader plug-in (expansion files): the expansion folder is "obb" under the PlayerPrefs
// folder ($GAME_PREFS_DIR); FetchOBB stands in for the store's download and puts the main OBB file there 1.5 seconds later.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static bool RunningOnAndroid() { return Application.platform == RuntimePlatform.Android; }

	public static string GetExpansionFilePath()
	{
		var dir = Environment.GetEnvironmentVariable("GAME_PREFS_DIR");
		return Path.Combine(string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "game-prefs") : dir, "obb");
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return Directory.Exists(expansionFilePath) ? Directory.GetFiles(expansionFilePath, "main.*.obb").FirstOrDefault() : null;
	}

	public static void FetchOBB()
	{
		Debug.Log("[GooglePlayDownloader] FetchOBB");
		new GameObject("OBBDownload").AddComponent<OBBDownload>();
	}

	class OBBDownload : MonoBehaviour
	{
		IEnumerator Start()
		{
			yield return new WaitForSeconds(1.5f);
			Directory.CreateDirectory(GetExpansionFilePath());
			File.WriteAllBytes(Path.Combine(GetExpansionFilePath(), "main.1.obb"), new byte[0]);
			Destroy(gameObject);
		}
	}
}
