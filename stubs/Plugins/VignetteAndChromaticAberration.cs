// Stand-in for the Standard Assets image effect VignetteAndChromaticAberration: a camera component holding its settings (nothing is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class VignetteAndChromaticAberration : MonoBehaviour
	{
		public enum AberrationMode { Simple = 0, Advanced = 1 }

		public AberrationMode mode = AberrationMode.Simple;
		public float intensity = 0.036f;
		public float chromaticAberration = 0.2f;
		public float axialAberration = 0.5f;
		public float blur = 0.0f;
		public float blurSpread = 0.75f;
		public float luminanceDependency = 0.25f;
		public float blurDistance = 2.5f;
	}
}
