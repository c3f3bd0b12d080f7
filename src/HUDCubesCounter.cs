using System;
using UnityEngine;
using System.Collections.Generic;

public class HUDCubesCounter : MonoBehaviour
{
	[Serializable]
	private struct CubeIcon
	{
		public string Type;
		public GameObject Icon;
	}

	/// <summary>
	/// The cube icons
	/// </summary>
	[SerializeField]
	[Tooltip("References to cube icons")]
	private List<CubeIcon> m_CubeIcons = null;

	/// <summary>
	/// Update the Cubes icons and colors
	/// </summary>
	/// <param name="cubeType">The type of the Cubes</param>
	/// <param name="isAdded">Whether the icon of the given type should be shown; otherwise no cube icon is shown</param>
	public void UpdateCubeIcon(string cubeType, bool isAdded)
	{
		// The counter activates itself on every update, and only the icon matching cubeType stays
		// visible, and only when isAdded; removing hides all icons.
		gameObject.SetActive(true);
		foreach (CubeIcon cube in m_CubeIcons)
		{
			// Type is compared by exact string equality.
			cube.Icon.SetActive(cube.Type == cubeType && isAdded);
		}
	}
}
