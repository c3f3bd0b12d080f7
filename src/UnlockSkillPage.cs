using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The page that presents a companion ability just unlocked at a crafting table. It stays active,
/// and callers wait on it, until its close button calls Close.
/// </summary>
public class UnlockSkillPage : MonoSingleton<UnlockSkillPage>
{
	/********************* Variables / Objects *********************/

	// Protected

	[SerializeField]
	[Tooltip("One picture and text per ability, indexed by CompanionAbilityController.Ability; only the shown ability's entry is active.")]
	protected List<GameObject> m_AbilityContents = new List<GameObject>();

	/********************* Methods *********************/

	/// <summary>
	/// The page is authored active so that it registers; it hides until shown.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		gameObject.SetActive(false);
	}

	public void Show(CompanionAbilityController.Ability ability)
	{
		for (int i = 0; i < m_AbilityContents.Count; ++i)
		{
			if (m_AbilityContents[i] != null)
			{
				m_AbilityContents[i].SetActive(i == (int)ability);
			}
		}
		gameObject.SetActive(true);
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
