// Stand-in for the image-effect blur that the menu transition camera carries and switches on and off (nothing is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurEffect : MonoBehaviour { }
}
