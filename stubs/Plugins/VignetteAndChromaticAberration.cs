// Stand-in for the Standard Assets image effect VignetteAndChromaticAberration: a camera component that cinematic cameras copy (nothing is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class VignetteAndChromaticAberration : MonoBehaviour { }
}
