using System.Linq;
using UnityEngine;

/// <summary>
/// The use icon shown over a usable (crafting table, control panel, hover plate, target). It is
/// shown while its user can use the usable, and a tap on it (its button calls ClickMe) sends that
/// user to use it.
/// </summary>
[RequireComponent(typeof(UsableEntity))]
public class UseIconButton : MonoBehaviour
{
	/// <summary>
	/// Who the icon commands. Scenes store the value as a number: append new values at the end.
	/// </summary>
	public enum IconType
	{
		COMPANION,
		PLAYER,
		BIG_JUMP
	}

	/********************* Variables / Objects *********************/

	// Protected

	[SerializeField]
	[Tooltip("Who uses the usable when the icon is tapped: the companion, the player, or both by a big jump to the linked hover plate.")]
	protected IconType m_IconType = IconType.COMPANION;

	[SerializeField]
	[Tooltip("The icon shown over the usable while it can be used.")]
	protected GameObject m_Icon = null;

	// Runtime

	private static bool s_HasAnIconBeenUsedThisTurn;
	private static int s_ReleaseReadFrame = -1;
	private bool m_WasOutsideTurn;
	private bool m_IsHiddenUntilNextTurn;

	/********************* Getters & Setters *********************/

	public IconType IconTypeValue
	{
		get { return m_IconType; }
	}

	/// <summary>
	/// Set when a tap went to an icon or a HUD button, so the same tap does not also move the
	/// player. It belongs to that touch: it reads false again once no finger is down, or after
	/// the frame in which that touch was read as released.
	/// </summary>
	public static bool HasAnIconBeenUsedThisTurn
	{
		get
		{
			if (s_HasAnIconBeenUsedThisTurn && (Input.touchCount == 0 || (s_ReleaseReadFrame >= 0 && s_ReleaseReadFrame < Time.frameCount)))
			{
				s_HasAnIconBeenUsedThisTurn = false;
			}
			if (s_HasAnIconBeenUsedThisTurn && s_ReleaseReadFrame < 0 && Input.GetTouch(0).phase == TouchPhase.Ended)
			{
				s_ReleaseReadFrame = Time.frameCount;
			}
			return s_HasAnIconBeenUsedThisTurn;
		}
		set
		{
			s_HasAnIconBeenUsedThisTurn = value;
			s_ReleaseReadFrame = -1;
		}
	}

	/********************* Methods *********************/

	/// <summary>
	/// Called on level restart.
	/// </summary>
	public static void ResetRuntime()
	{
		HasAnIconBeenUsedThisTurn = false;
	}

	/// <summary>
	/// Shows each icon whose user can use its usable now, and hides the others.
	/// </summary>
	public static void UpdateVisibilityOutsideTurn()
	{
		foreach (UseIconButton iconButton in FindObjectsOfType<UseIconButton>())
		{
			iconButton.SetIconVisible(iconButton.CanBeUsedNow());
		}
	}

	/// <summary>
	/// Sends the icon's user to use the usable (the companion hacks a control panel), and hides the
	/// icon until the next wait for the player's move.
	/// </summary>
	public void ClickMe()
	{
		HasAnIconBeenUsedThisTurn = true;
		SetIconVisible(false);
		m_IsHiddenUntilNextTurn = true;

		NavigationCube.Face useableFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
		CompanionEntity companion = CompanionEntity.OptionnalInstance;
		PlayerController player = PlayerController.OptionnalInstance;
		UsableEntity useable = GetUsable(m_IconType == IconType.PLAYER ? (player != null ? player.gameObject : null) : (companion != null ? companion.gameObject : null));
		switch (m_IconType)
		{
			case IconType.COMPANION:
				if (companion != null && GetComponent<ControlPanel>() != null)
				{
					companion.CommandHack(useable);
				}
				else if (companion != null)
				{
					companion.CommandUse(useable, useableFace, useable.UseTransformAnchor);
				}
				break;
			case IconType.PLAYER:
				if (player != null)
				{
					player.CommandUse(useable, useableFace);
				}
				break;
			case IconType.BIG_JUMP:
				HoverPlate hoverPlate = GetComponent<HoverPlate>();
				if (player != null && hoverPlate != null && hoverPlate.LinkedHoverPlate != null)
				{
					player.CommandBigJump(NavigationCube.GetCubeFaceOwningEntity(hoverPlate.LinkedHoverPlate.gameObject));
				}
				break;
		}
	}

	private void Start()
	{
		SetIconVisible(CanBeUsedNow());
	}

	/// <summary>
	/// Outside a turn (the player's think, no inner turn running) the icon follows whether its user
	/// can use the usable; once tapped it stays hidden until that wait begins again.
	/// </summary>
	private void Update()
	{
		TurnManager turnManager = MonoSingleton<TurnManager>.Instance;
		bool isOutsideTurn = turnManager != null && turnManager.IsPlayerThinkingPhase && !turnManager.IsInnerPhase;
		if (isOutsideTurn && !m_WasOutsideTurn)
		{
			m_IsHiddenUntilNextTurn = false;
		}
		if (isOutsideTurn && !m_IsHiddenUntilNextTurn)
		{
			SetIconVisible(CanBeUsedNow());
		}
		m_WasOutsideTurn = isOutsideTurn;
	}

	/// <summary>
	/// The companion's icons (big jump included) need it to follow the player and to have the
	/// ability that the usable asks for.
	/// </summary>
	protected bool CanBeUsedNow()
	{
		if (m_IconType == IconType.PLAYER)
		{
			PlayerController player = PlayerController.OptionnalInstance;
			return player != null && GetComponents<UsableEntity>().Any(useable => useable.CanBeUsed(player.gameObject, true));
		}

		CompanionEntity companion = CompanionEntity.OptionnalInstance;
		return companion != null && companion.IsFollowing() && GetComponents<UsableEntity>().Any(useable => useable.CanBeUsed(companion.gameObject, true));
	}

	/// <summary>
	/// The usable that the user can use now, as the player's tap picks it (an object may hold one
	/// usable per element, such as a burnable's fire and water); else the first one.
	/// </summary>
	protected UsableEntity GetUsable(GameObject user)
	{
		UsableEntity[] useables = GetComponents<UsableEntity>();
		foreach (UsableEntity useable in useables)
		{
			if (user != null && useable.CanBeUsed(user, true))
			{
				return useable;
			}
		}
		return useables[0];
	}

	protected void SetIconVisible(bool isVisible)
	{
		if (m_Icon != null)
		{
			m_Icon.SetActive(isVisible);
		}
	}
}
