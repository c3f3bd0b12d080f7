using System;
using UnityEngine;

/// <summary>
/// Attirbute for property whose value is a tag
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class TagSelectorAttribute : PropertyAttribute
{
}
