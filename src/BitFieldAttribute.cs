using System;
using UnityEngine;

/// <summary>
/// Shows a [Flags] enum field in the inspector as a set of check boxes; it changes nothing in play.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class BitFieldAttribute : PropertyAttribute
{
	public readonly Type EnumType;

	public BitFieldAttribute(Type enumType)
	{
		EnumType = enumType;
	}
}
