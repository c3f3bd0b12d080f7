// Stand-in for the engine's Random: a seeded generator (fixed seed, reseeded on EngineHost.Reset).
namespace UnityEngine
{
	public static class Random
	{
		internal const int DefaultSeed = 12345;
		static System.Random s_Rng = new System.Random(DefaultSeed);

		public static void InitState(int seed) { s_Rng = new System.Random(seed); }
		public static float value { get { return (float)s_Rng.NextDouble(); } }
		public static float Range(float min, float max) { return min + (float)s_Rng.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : s_Rng.Next(min, max); }
	}
}
