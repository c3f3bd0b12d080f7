/*
 * Sets the colours of its renderer's material: each public setter passes its serialized property
 * name and r, g, b to SetColor, which builds an opaque colour (alpha 1 from Color's three-argument
 * constructor).
 */
using UnityEngine;

/// <summary>
/// Sets the eye, skin and hair colours of its renderer's material (an outfit's customisable
/// parts).
/// </summary>
[RequireComponent(typeof(Renderer))]
public class CustomColors : MonoBehaviour
{
	/********************* Variables / Objects *********************/

	// Protected

	[SerializeField]
	[Tooltip("Material colour property of the eyes.")]
	protected string m_EyeColorProperty = "_EyeColor";

	[SerializeField]
	[Tooltip("Material colour property of the skin.")]
	protected string m_SkinColorProperty = "_SkinColor";

	[SerializeField]
	[Tooltip("Material colour property of the hair.")]
	protected string m_HairColorProperty = "_HairColor";

	/********************* Methods *********************/

	public void SetEyeColor(float r, float g, float b)
	{
		SetColor(m_EyeColorProperty, r, g, b);
	}

	public void SetSkinColor(float r, float g, float b)
	{
		SetColor(m_SkinColorProperty, r, g, b);
	}

	public void SetHairColor(float r, float g, float b)
	{
		SetColor(m_HairColorProperty, r, g, b);
	}

	protected void SetColor(string property, float r, float g, float b)
	{
		// Reading Renderer.material gives this renderer its own material copy, so the colour
		// changes only this object and not others sharing the material.
		GetComponent<Renderer>().material.SetColor(property, new Color(r, g, b));
	}
}
