using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The outfits page: its Carousel lists the player's and the companion's skins from SkinManager
/// (locked ones dark), the worn one of each character shows its equipped icon, and a click on an
/// unlocked outfit saves it as worn, for SkinController to adopt in the next level. Entering the
/// page marks the new outfits as seen.
/// </summary>
[RequireComponent(typeof(Carousel))]
public class OutfitsCarousel : MonoBehaviour
{
	/********************* Variables / Objects *********************/

	// Runtime

	/// <summary>
	/// The skins shown, in the order of the carousel's items.
	/// </summary>
	private List<SkinManager.SkinTableEntry> m_Entries = new List<SkinManager.SkinTableEntry>();

	/********************* Methods *********************/

	private void OnMenuEnter()
	{
		SkinManager skinManager = MonoSingleton<SkinManager>.Instance;
		m_Entries = skinManager.GetSkinTable(SkinManager.SkinType.Player).Concat(skinManager.GetSkinTable(SkinManager.SkinType.Companion)).ToList();

		Carousel carousel = GetComponent<Carousel>();
		carousel.ItemDataList = m_Entries.Select(arg => new CarouselItem.ItemData {
			WorldRepresentation = Instantiate(arg.SkinObject.gameObject),
			IsLocked = !skinManager.IsUnlocked(arg.SkinName),
			Title = LocalizationManager.GetString("UI_Outfit_" + arg.SkinName),
			Description = string.Empty
		}).ToList();

		foreach (CarouselItem item in carousel.ItemList)
		{
			item.OnClick += Wear;
		}
		UpdateEquippedIcons();

		skinManager.MarkPlayerPrefsNewSkinsAsOld();
	}

	private void Wear(CarouselItem item)
	{
		int index = GetComponent<Carousel>().ItemList.IndexOf(item);
		if (index < 0 || item.ItemDataValue.IsLocked)
		{
			return;
		}

		SkinController.SaveCurrentSkinInPlayerPref(m_Entries[index].SkinName, m_Entries[index].SkinType);
		UpdateEquippedIcons();
	}

	/// <summary>
	/// The worn skin of each character: the saved one, else the one of the main menu, as
	/// SkinController adopts them.
	/// </summary>
	private void UpdateEquippedIcons()
	{
		SkinManager skinManager = MonoSingleton<SkinManager>.Instance;
		IList<CarouselItem> items = GetComponent<Carousel>().ItemList;
		for (int i = 0; i < items.Count; ++i)
		{
			SkinManager.SkinType skinType = m_Entries[i].SkinType;
			SkinManager.SkinTableEntry worn = skinManager.GetSkinTableEntry(SkinController.GetCurrentSkinInPlayerPref(skinType), skinType)
				?? skinManager.GetSkinTableEntryByLevelName(skinType);
			items[i].GetComponent<OutfitsCarouselItem>().IsEquipped = worn == m_Entries[i];
		}
	}
}
