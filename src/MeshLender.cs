/*
 * Lends this object's transform to another parent, optionally taking a proxy transform's local
 * pose and blending to it over time. It restores the original parent and local pose on request or
 * when level state loads. Awake captures the original parent and pose; with no original parent,
 * attaching is refused. At most one blend coroutine runs, because attaching or reattaching stops
 * the current one first. Saving returns null state, and loading reattaches the object and shows
 * the child that is hidden on attachment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static LevelController;

public class MeshLender : MonoBehaviour, ILevelEntity
{
	[Tooltip( "A list of possible transform to add between the new attach bone and the mesh" )]
	[SerializeField]
	private List<Transform> m_AttachProxyTransforms = null;

	[Tooltip( "A optionnal reference to a game object child (such as a VFX) that will be hidden when this mesh lender will be attached to an item receiver." )]
	[SerializeField]
	private GameObject m_ObjectToHideWhenAttachedToItemReceiver = null;

	private Transform m_OriginalParentTransform = null;
	private Vector3 m_OriginalLocalPosition = Vector3.zero;
	private Quaternion m_OriginalLocalRotation = Quaternion.identity;
	private Vector3 m_OriginalLocalScale = Vector3.one;
	private Coroutine m_CurrentBlendingProcess = null;

	private void Awake()
	{
		m_OriginalParentTransform = transform.parent;
		// Without a parent, the original pose stays at its defaults and AttachMeshTo does nothing.
		if( m_OriginalParentTransform != null )
		{
			m_OriginalLocalPosition = transform.localPosition;
			m_OriginalLocalRotation = transform.localRotation;
			m_OriginalLocalScale = transform.localScale;
		}
	}

	public void AttachMeshTo( Transform newParent, int attachProxyTransformId = -1, float smoothTime = 0.0f )
	{
		if( m_OriginalParentTransform == null )
		{
			return;
		}

		if( m_CurrentBlendingProcess != null )
		{
			StopCoroutine( m_CurrentBlendingProcess );
		}

		// Unity keeps the world pose when the parent changes, so a blend starts from where the
		// object already is.
		transform.parent = newParent;

		Vector3 newLocalPos = Vector3.zero;
		Quaternion newLocalRot = Quaternion.identity;
		// Default target: the new parent's origin, no rotation and the original scale.
		Vector3 newLocalScale = m_OriginalLocalScale;

		// Any id outside the list, including the default -1, ignores the proxies.
		if( attachProxyTransformId >= 0 && attachProxyTransformId < m_AttachProxyTransforms.Count )
		{
			Transform t = m_AttachProxyTransforms[ attachProxyTransformId ];
			newLocalPos = t.localPosition;
			newLocalRot = t.localRotation;
			newLocalScale = t.localScale;
		}

		if( smoothTime > 0.0f )
		{
			m_CurrentBlendingProcess = StartCoroutine( BlendTransform( newLocalPos, newLocalRot, newLocalScale, smoothTime ) );
		}
		else
		{
			transform.localPosition = newLocalPos;
			transform.localRotation = newLocalRot;
			transform.localScale = newLocalScale;
		}
	}


	IEnumerator BlendTransform( Vector3 localPosition, Quaternion localRotation, Vector3 localScale, float smoothTime )
	{
		Vector3 positionVelocity = Vector3.zero;
		Quaternion initialRotation = transform.localRotation;
		Vector3 scaleVelocity = Vector3.zero;
		float lerpCurrentTime = 0.0f;
		// The blend lasts four smooth times, so 0.25 gives 1 s. Rotation reaches its target after
		// one smooth time because Quaternion.Lerp clamps t to 1, while SmoothDamp keeps closing in
		// until the end.
		float endTime = 4.0f * smoothTime;
		while( lerpCurrentTime <= endTime )
		{
			lerpCurrentTime += Time.deltaTime;
			transform.localPosition = Vector3.SmoothDamp( transform.localPosition, localPosition, ref positionVelocity, smoothTime );
			transform.localRotation = Quaternion.Lerp( initialRotation, localRotation, smoothTime > 0 ? ( lerpCurrentTime / smoothTime ) : 1.0f );
			transform.localScale = Vector3.SmoothDamp( transform.localScale, localScale, ref scaleVelocity, smoothTime );
			yield return null;
		}

		// Force the final values in case the while loop modified a little bit the values during the very last frame.
		transform.localPosition = localPosition;
		transform.localRotation = localRotation;
		transform.localScale = localScale;
		m_CurrentBlendingProcess = null;
	}

	public bool IsMeshAttachedTo( Transform parent )
	{
		return transform.parent == parent;
	}

	public void ReattachMeshToOriginalParent()
	{
		if( m_CurrentBlendingProcess != null )
		{
			StopCoroutine( m_CurrentBlendingProcess );
			m_CurrentBlendingProcess = null;
		}

		// Restores the exact pose captured in Awake, cancelling any blend midway.
		transform.parent = m_OriginalParentTransform;
		transform.localPosition = m_OriginalLocalPosition;
		transform.localRotation = m_OriginalLocalRotation;
		transform.localScale = m_OriginalLocalScale;
	}

	public void UpdateVisualAfterBeingAttachedToItemReceiver()
	{
		SetVisibilityStateForWhenAttachedToItemReceiver( false );
	}

	private void SetVisibilityStateForWhenAttachedToItemReceiver( bool isVisible )
	{
		if( m_ObjectToHideWhenAttachedToItemReceiver != null )
		{
			m_ObjectToHideWhenAttachedToItemReceiver.SetActive( isVisible );
		}
	}


	#region ILevelEntity implementation

	public StateData SaveStateData( bool isFirstSaveSinceSectionChange )
	{
		return null;
	}

	public void LoadStateData( StateData stateData, bool isCurrentSection )
	{
		ReattachMeshToOriginalParent();
		// Shows again the child that UpdateVisualAfterBeingAttachedToItemReceiver hid.
		SetVisibilityStateForWhenAttachedToItemReceiver( true );
	}

	#endregion
}
