using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts the exploration items collected and placed in each level. The collected ones come from
/// the PlayerPrefs that ExplorationItemData writes: the list of picked items under
/// EXPLO_ITEM_SAVE_KEY, and one counter per level and item type keyed
/// "(world)_(level in world)_(type)". Levels are the entries of TimelineManager's list; a level's
/// world is the number in its name (TimelineManager.GetWorldIndexFromLevelName).
/// </summary>
public class ExplorationItemManager : MonoSingleton<ExplorationItemManager>
{
	/// <summary>
	/// A level as the item saves name it: its item world and its rank among that world's levels.
	/// </summary>
	public struct WorldLevelIndexesPair
	{
		public ExplorationItemData.ExplorationItemWorldType WorldType;
		public int LevelIndexRelativeToWorld;
	}

	/// <summary>
	/// A number of items of each type.
	/// </summary>
	[Serializable]
	public class ItemsCount
	{
		public int Gems;
		public int MemoryFragments;

		public int Total
		{
			get { return Gems + MemoryFragments; }
		}
	}

	public class LevelItemsCollectionProgress
	{
		public ItemsCount NumCollected = new ItemsCount();
		public ItemsCount NumRequired = new ItemsCount();
	}

	/********************* Variables / Objects *********************/

	// Protected

	[SerializeField]
	[Tooltip("Items placed in each level, in the order of TimelineManager's level list.")]
	protected List<ItemsCount> m_ItemsPlacedPerLevel = new List<ItemsCount>();

	/********************* Methods *********************/

	/// <summary>
	/// Worlds 1 and 2 share W1_W2, worlds 3 to 8 have their own, any other name gives All. An
	/// index outside the level list gives All and the index itself.
	/// </summary>
	public WorldLevelIndexesPair GetWorldLevelIndexesPairFromLevelGlobalIndex(int levelGlobalIndex)
	{
		List<string> levels = TimelineManager.Instance.LevelsList;
		if (levelGlobalIndex < 0 || levelGlobalIndex >= levels.Count)
		{
			return new WorldLevelIndexesPair { WorldType = ExplorationItemData.ExplorationItemWorldType.All, LevelIndexRelativeToWorld = levelGlobalIndex };
		}

		ExplorationItemData.ExplorationItemWorldType worldType = GetWorldType(levels[levelGlobalIndex]);
		int levelIndexInWorld = 0;
		for (int i = 0; i < levelGlobalIndex; ++i)
		{
			if (GetWorldType(levels[i]) == worldType)
			{
				++levelIndexInWorld;
			}
		}
		return new WorldLevelIndexesPair { WorldType = worldType, LevelIndexRelativeToWorld = levelIndexInWorld };
	}

	/// <summary>
	/// Collected items from the per-level counters, placed items from m_ItemsPlacedPerLevel. An
	/// unknown level (a button with index -1) counts nothing.
	/// </summary>
	public LevelItemsCollectionProgress GetItemsPerLevelGlobalIndex(int levelGlobalIndex)
	{
		LevelItemsCollectionProgress progress = new LevelItemsCollectionProgress();
		if (levelGlobalIndex < 0 || TimelineManager.Instance == null || levelGlobalIndex >= TimelineManager.Instance.LevelsList.Count)
		{
			return progress;
		}

		WorldLevelIndexesPair level = GetWorldLevelIndexesPairFromLevelGlobalIndex(levelGlobalIndex);
		progress.NumCollected.Gems = PlayerPrefs.GetInt(ExplorationItemData.GetExplorationItemPlayerPrefsKeyForOneLevel(level, ExplorationItemData.ExplorationItemDataType.GEM), 0);
		progress.NumCollected.MemoryFragments = PlayerPrefs.GetInt(ExplorationItemData.GetExplorationItemPlayerPrefsKeyForOneLevel(level, ExplorationItemData.ExplorationItemDataType.MEMORY_FRAGMENT), 0);
		if (levelGlobalIndex < m_ItemsPlacedPerLevel.Count)
		{
			progress.NumRequired = m_ItemsPlacedPerLevel[levelGlobalIndex];
		}
		return progress;
	}

	/// <summary>
	/// Rewrites every level's counters from the list of picked items, which is what the counters
	/// are kept from.
	/// </summary>
	public void RebuildExplorationItemCollected()
	{
		if (TimelineManager.Instance == null)
		{
			return;
		}

		string[] pickedItems = PlayerPrefs.GetString(ExplorationItemData.EXPLO_ITEM_SAVE_KEY, string.Empty).Split(';');
		for (int levelIndex = 0; levelIndex < TimelineManager.Instance.LevelsList.Count; ++levelIndex)
		{
			WorldLevelIndexesPair level = GetWorldLevelIndexesPairFromLevelGlobalIndex(levelIndex);
			foreach (ExplorationItemData.ExplorationItemDataType itemType in Enum.GetValues(typeof(ExplorationItemData.ExplorationItemDataType)))
			{
				// A picked item's key starts with its level's counter key and '_', so "W3_1_GEM_"
				// does not match the items of level "W3_10".
				string levelKey = ExplorationItemData.GetExplorationItemPlayerPrefsKeyForOneLevel(level, itemType);
				int count = 0;
				foreach (string pickedItem in pickedItems)
				{
					if (pickedItem.StartsWith(levelKey + "_"))
					{
						++count;
					}
				}
				PlayerPrefs.SetInt(levelKey, count);
			}
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Forgets every picked item, and sets the counters back to zero.
	/// </summary>
	public void ResetSaveState()
	{
		PlayerPrefs.SetString(ExplorationItemData.EXPLO_ITEM_SAVE_KEY, string.Empty);
		RebuildExplorationItemCollected();
		PlayerPrefs.Save();
	}

	protected static ExplorationItemData.ExplorationItemWorldType GetWorldType(string levelName)
	{
		int world = TimelineManager.GetWorldIndexFromLevelName(levelName, 0);
		if (world == 1 || world == 2)
		{
			return ExplorationItemData.ExplorationItemWorldType.W1_W2;
		}
		if (world >= 3 && world <= 8)
		{
			return (ExplorationItemData.ExplorationItemWorldType)(world - 2);
		}
		return ExplorationItemData.ExplorationItemWorldType.All;
	}
}
