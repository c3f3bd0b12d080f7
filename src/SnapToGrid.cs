using UnityEngine;

/// <summary>
/// A MonoBehavior that enables snapping to an axis aligned grid
/// </summary>
[ExecuteInEditMode]
public class SnapToGrid : MonoBehaviour
{
}
