using UnityEngine;

/// <summary>
/// A cover (a waterfall, lianas) hiding an exploration item: the item can be picked up only once
/// the cover is gone.
/// </summary>
public class GodInteractableWrapper : MonoBehaviour
{
	/********************* Variables / Objects *********************/

	// Protected

	[SerializeField]
	[Tooltip("The waterfall or lianas that hide the item; the item can be picked up once it is destroyed or inactive.")]
	protected GameObject m_Cover = null;

	/********************* Getters & Setters *********************/

	public bool CanPickupCollectible
	{
		get { return m_Cover == null || !m_Cover.activeInHierarchy; }
	}
}
