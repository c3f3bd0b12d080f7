// Stand-in for the engine's RenderSettings: the scene's fog switch, recorded.
namespace UnityEngine
{
	public static class RenderSettings
	{
		public static bool fog { get; set; }
	}
}
