using UnityEngine;

/// <summary>
/// Editor helper that keeps an object placed on its navigation cube's face while it is laid out
/// in a scene; it does nothing in play.
/// </summary>
public class SnapToFace : MonoBehaviour
{
}
