// Stand-in for the engine's Screen: a fixed portrait screen (1080x1920).
namespace UnityEngine
{
	public static class Screen
	{
		internal static int s_Width = 1080, s_Height = 1920;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
	}
}
