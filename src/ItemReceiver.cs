/*
 * Attaches an item mesh from a MeshLender to a chosen transform, plays an optional receive FX, and
 * spins that transform every frame.
 */
using UnityEngine;

public class ItemReceiver : MonoBehaviour
{
	[SerializeField]
	[Tooltip("The transform that will receive the item, i.e. to which the item mesh will be attached")]
	private Transform m_ItemAttachTransform;
	[Tooltip("FX that will be played when this receiver receive the item. Use Non looping FX please.")]
	[SerializeField] protected ParticleSystem m_OnReceiveItemFX;
	[SerializeField] [Tooltip("Rotation speed (in degree/s) in the 3 world axis, for the item once attached")]
	private Vector3 m_ItemRotationSpeed = Vector3.zero;

	/// <summary>
	/// Scaled by Time.deltaTime so the speed is in degrees per second on each world axis; a zero
	/// vector skips the rotation.
	/// </summary>
	private void Update()
	{
		if ( m_ItemRotationSpeed != Vector3.zero)
		{ 
			m_ItemAttachTransform.Rotate( m_ItemRotationSpeed * Time.deltaTime );
		}
	}

	public void	TakeItemFromMeshLender( MeshLender lender, int attachProxyTransformId = -1, float smoothTime = 0f )
	{
        lender.AttachMeshTo(m_ItemAttachTransform, attachProxyTransformId, smoothTime);
        lender.UpdateVisualAfterBeingAttachedToItemReceiver();

		if( m_OnReceiveItemFX != null )
			m_OnReceiveItemFX.Play();
	}
}
