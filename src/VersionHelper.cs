using UnityEngine;

/// <summary>
/// The version shown on the communication page.
/// </summary>
public static class VersionHelper
{
	/// <summary>
	/// The application's version, as the player settings give it (for example "1.2.0").
	/// </summary>
	public static string GetFullVersionString()
	{
		return Application.version;
	}
}
