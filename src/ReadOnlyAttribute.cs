using UnityEngine;

/// <summary>
/// Attribute on variable should be listed in editor but not editable (useful for Debug)
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
