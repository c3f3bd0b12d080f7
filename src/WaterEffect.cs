using UnityEngine;

/// <summary>
/// Marks a water surface that shows ripples; the animation-event receivers gather them at start.
/// </summary>
public class WaterEffect : MonoBehaviour
{
}
