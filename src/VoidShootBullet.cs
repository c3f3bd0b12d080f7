/*
 * Moves a bullet toward a target transform every frame once ShootBulletAt activates it. On
 * touching a living collider tagged "Enemy", it swaps the bullet effect for the explosion effect
 * and passes the enemy's void-shoot usable to the registered callbacks. It then waits for the
 * explosion particles to stop and resets itself to its parent's origin, inactive.
 */
using System;
using System.Collections;
using UnityEngine;

public class VoidShootBullet : MonoBehaviour
{
	#region VARIABLES
	[Tooltip("The FX object that represent the bullet and that is activated when the bullet is shot.")]
	[SerializeField]
	private GameObject m_BulletVFX;

	[Tooltip("The FX object that is activated when there's an explosion.")]
	[SerializeField]
	private GameObject m_ExplosionVFX;

	private bool m_IsActive;
	private Transform m_Target;

	[SerializeField]
	private float m_BulletSpeed = 1f;

	private Action<UsableEntity> m_OnHit;
	#endregion

	#region UNITY
	private void Awake()
	{
		ResetBulletState();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!other.tag.Equals("Enemy"))
		{
			return;
		}
		// An inactive bullet, whether not yet shot or waiting on its explosion, ignores every
		// contact.
		if (!m_IsActive)
		{
			return; 
		}
		FightAndDeathSkill ennemyState = other.GetComponent<FightAndDeathSkill>();
		if (ennemyState == null || !ennemyState.IsAlive)
		{
			return;
		}
		// Cleared before anything else, so a second overlapping enemy cannot trigger another hit
		// while the explosion plays.
		m_IsActive = false;
		if (m_BulletVFX != null)
		{
			m_BulletVFX.SetActive(false);
		}
		if (m_ExplosionVFX != null)
		{
			m_ExplosionVFX.SetActive(true);
		}
		if (m_OnHit != null)
		{
			UsableEntity[] usables = other.GetComponents<UsableEntity>();
			foreach (UsableEntity usable in usables) // Only trigger the "on hit" event corresponding to the ability we are using
				if (usable.AbilityNeededToUse == CompanionAbilityController.Ability.VOID_SHOOT)
				{
					m_OnHit(usable);
					break;
				}
		}

		// m_IsActive stays false during the wait, so Update leaves the bullet where it exploded
		// until the reset.
		StartCoroutine(WaitForEndOfParticleSystem(m_ExplosionVFX, ResetBulletState));
	}

	private void Update()
	{
		if (!m_IsActive)
		{
			return;
		}

		// Aims one unit above the target's pivot and steps speed times deltaTime each frame; for
		// example, 1 × 0.02 s gives 0.02 units per frame.
		transform.LookAt(m_Target.position + Vector3.up);
		transform.position += transform.forward * m_BulletSpeed * Time.deltaTime;
	}
	#endregion

	#region PUBLIC_METHODS
	public void ShootBulletAt(Transform target, Action<UsableEntity> callbackOnHit)
	{
		if (m_BulletVFX != null)
		{
			m_BulletVFX.SetActive(true);
		}
		m_Target = target;
		// Callbacks are combined with +=, so they add up across shots until ResetBulletState nulls
		// the delegate.
		m_OnHit += callbackOnHit;
		m_IsActive = true;
	}

	public void ResetBulletState()
	{
		if (m_BulletVFX != null)
		{
			m_BulletVFX.SetActive(false);
		}
		if (m_ExplosionVFX != null)
		{
			m_ExplosionVFX.SetActive(false);
		}
		m_Target = null;

		// Returning to a local position of zero puts the bullet back at its parent's origin for
		// the next shot.
		transform.localPosition = Vector3.zero;

		m_IsActive = false;
		m_OnHit = null;
	}
	#endregion

	#region PRIVATE_METHODS
	private IEnumerator WaitForEndOfParticleSystem(GameObject gameObjectHoldingTheParticleSystem, Action callback)
	{
		ParticleSystem particleSystem = gameObjectHoldingTheParticleSystem != null ? gameObjectHoldingTheParticleSystem.GetComponent <ParticleSystem>() : null;
		if (particleSystem != null)
		{
			// Polls once per frame. Without a particle system on the object, the callback runs at
			// once.
			while (particleSystem.isPlaying)
			{
				yield return null;
			}
		}
		callback();
	}
	#endregion
}
