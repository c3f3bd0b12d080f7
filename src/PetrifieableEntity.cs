/*
 * Turns an entity to stone after a successful use attempt whose key requirement contains the earth
 * element key, and later restores it. Petrify places the separate PetrifiedEntity on the cell
 * beyond this entity's face, freezes both animators on the same frame and dissolves to the
 * petrified texture. After the dissolve, the petrified object takes over the cube face and this
 * object is deactivated. PetrifiedEntity receives the turn count and Restore, which swaps back and
 * dissolves out before animation resumes. OnInnerTurn holds the inner turn open while petrifying.
 * Only the petrified flag is saved.
 */
using System.Collections;
using UnityEngine;

public class PetrifieableEntity : MonoBehaviour, LevelController.ILevelEntity
{
	[Tooltip("Petrified Texture")]
	[SerializeField]
	protected Texture2D m_PetrifiedTexture;

	[Tooltip("Transform to enable when petrified")]
	[SerializeField]
	protected PetrifiedEntity m_PetrifiedEntity;

	[Tooltip("The GameObject that is activated when the entity is petrified. You can attach VFX and SFX on it.")]
	[SerializeField]
	protected GameObject m_OnPetrifyFX;

	protected bool m_IsPetrifying = false;
	public bool IsPetrifying { get { return m_IsPetrifying; } }

	protected bool m_IsPetrified = false;
	public bool IsPetrified { get { return m_IsPetrified; } }

	[Tooltip("How many turns should this entity to be petrified")]
	[SerializeField]
	protected int m_HowManyTurnsPetrified = 3;

	[SerializeField]
	[Tooltip("The speed in restore percentage per second, for the restoration process (i.e. a speed of 1 means the whole process finish in 1 second. Speed of 2 means it will finish in half a second).")]
	protected float m_RestoreSpeed = 1.0F;

	private void OnUseAttempt(UsableEntity.UseAttemptParam useAttemptParam)
	{
		if (useAttemptParam.useable != null
			&& useAttemptParam.hasSucceeded
			&& useAttemptParam.useable.DoesKeyRequirementContains(MonoSingleton<GlobalParameters>.Instance.EarthElementKey))
		{
			Petrify();
		}
	}

	protected void SyncAnimation(GameObject src, GameObject dst)
	{
		Animator srcAnimator = src.GetComponentInChildren<Animator>();
		Animator dstAnimator = dst.GetComponentInChildren<Animator>();
		// Normalized time of layer 0's current state. For example, 0.25 makes the target start a
		// quarter of the way in, and both animators are then frozen at speed 0.
		float progress = srcAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		dstAnimator.Play(0, 0, progress);
		srcAnimator.speed = 0;
		dstAnimator.speed = 0;
	}

	protected void PetrifyAfterDissolve()
	{
		// The petrified object joins the face before this entity leaves it and is deactivated.
		NavigationCube.GetCubeFaceOwningEntity(gameObject).AddEntity(m_PetrifiedEntity.gameObject, true, false, true);
		m_PetrifiedEntity.gameObject.SetActive(true);

		NavigationCube.RemoveEntityFromItsCurrentFace(gameObject, true, true);
		gameObject.SetActive(false);

		m_IsPetrified = true;
		m_IsPetrifying = false;

		m_PetrifiedEntity.StartPetrify(m_HowManyTurnsPetrified, Restore);
		// Reports the inner turn that OnInnerTurn left unfinished while petrifying.
		MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurn);
	}

	protected void Petrify()
	{
		m_IsPetrifying = true;
		NavigationCube.Face face = NavigationCube.GetCubeFaceOwningEntity(gameObject);
		// The petrified object is placed on the grid cell just beyond the owning face, converted
		// to world space.
		Vector3 pos = NavigationCube.ConvertGridPositionToWorld(face.GetGridPositionAwayFromFace());

		m_PetrifiedEntity.transform.position = pos;
		m_PetrifiedEntity.transform.rotation = transform.rotation;

		SyncAnimation(gameObject, m_PetrifiedEntity.gameObject);

		if (m_OnPetrifyFX != null)
		{
			m_OnPetrifyFX.SetActive(true);
		}

		StartCoroutine(WaitForDissolve(gameObject, 0.0F, 1.0F, m_PetrifiedTexture, PetrifyAfterDissolve));
		// Calls OnPetrified on this GameObject's components and does not fail when none has it.
		SendMessage("OnPetrified", SendMessageOptions.DontRequireReceiver);
	}

	protected delegate void AfterDissolveCallback();

	private IEnumerator WaitForDissolve(GameObject obj, float from, float to, Texture2D targetTexture, AfterDissolveCallback callback)
	{
		SyncAnimation(gameObject, obj);
		DissolveEntity dissolve = obj.GetComponentInChildren<DissolveEntity>();
		// Without a DissolveEntity, the callback runs right away, inside the StartCoroutine call.
		if (dissolve)
		{
			if (targetTexture)
			{
				dissolve.DissolveTargetTex = targetTexture;
			}

			dissolve.CurrentDissolveStep = from;
			dissolve.DissolveTo(from, to, true);

			// Polls once per frame until the dissolve ends, then clears the target texture.
			while (dissolve.IsDissolving)
			{
				yield return null;
			}

			dissolve.DissolveTargetTex = null;
		}

		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// percent is the dissolve step to resume from; for example, 0.4 dissolves from 0.4 back down
	/// to 0.
	/// </summary>
	protected void Restore(float percent)
	{
		NavigationCube.Face face = NavigationCube.GetCubeFaceOwningEntity(m_PetrifiedEntity.gameObject);
		Vector3 pos = face.GetWorldPositionAwayFromFace();
		transform.position = pos;
		transform.rotation = m_PetrifiedEntity.transform.rotation;

		if (m_OnPetrifyFX != null) {
			m_OnPetrifyFX.SetActive(false);
		}

		// This entity is added to the face before the petrified object is removed from it.
		face.AddEntity(gameObject, true, false, true);

		// Reactivated before StartCoroutine, since Unity cannot start a coroutine on an inactive
		// GameObject.
		gameObject.SetActive(true);

		NavigationCube.RemoveEntityFromItsCurrentFace(m_PetrifiedEntity.gameObject, true, true);
		m_PetrifiedEntity.gameObject.SetActive(false);

		StartCoroutine(WaitForDissolve(gameObject, percent, 0.0F, m_PetrifiedTexture, RestoreAfterDissolve));
	}

	protected void RestoreAfterDissolve()
	{
		// Undoes the speed 0 set by SyncAnimation.
		GetComponentInChildren<Animator>().speed = 1;

		m_IsPetrified = false;

		PlayerController player = PlayerController.OptionnalInstance;
		if (player != null)
			player.PleaseStartAnInnerTurnWhenPossible();

		m_PetrifiedEntity.FinishTurnAndUnRegisterDelegate();
	}

	public void OnInnerTurn()
	{
		// While petrifying, the inner turn stays open until PetrifyAfterDissolve reports it.
		if (!m_IsPetrifying)
		{
			MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurn);
		}
	}

	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		return new LevelController.StateData
		{
			{ "isPetrified", m_IsPetrified },
		};
	}

	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurn);

		if (m_OnPetrifyFX != null)
		{
			m_OnPetrifyFX.SetActive(false);
		}

		// A petrified entity loads inactive, and any interrupted petrification is cleared.
		m_IsPetrified = (bool)stateData["isPetrified"];
		gameObject.SetActive(!m_IsPetrified);
		m_IsPetrifying = false;

		Animator animator = GetComponentInChildren<Animator>();
		if (animator != null)
		{
			// Resets the animator speed, which a saved freeze could otherwise leave at 0.
			animator.speed = 1;
		}
	}
}
