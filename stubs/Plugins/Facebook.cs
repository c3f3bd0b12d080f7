// Stand-in for the Facebook SDK's FB entry points (Facebook.Unity): Init reports success at once and prints; nothing is sent anywhere.
namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		// For the host: each session is a new launch of the app, with the SDK not yet set up.
		public static void ResetForNewLaunch() { IsInitialized = false; }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			UnityEngine.Debug.Log("[FB] Init");
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp()
		{
			UnityEngine.Debug.Log("[FB] ActivateApp");
		}
	}
}
