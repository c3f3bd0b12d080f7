// Host: the memories and outfits pages of GameMenus as the editor saved them: a horizontal Carousel (scroll
// view, one-row grid, title and description labels) and its item prefab (a tappable cell with the model's
// container, the selection highlight, the locked icon, and the equipped icon for outfits).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Scenes
	{
		static void MemoriesPage(GameObject page)
		{
			CarouselOn(page, "MemoryItem", true, item => Kit.Add<MemoriesCarouselItem>(item));
			Kit.Add<MemoriesCarousel>(page);
		}

		static void OutfitsPage(GameObject page)
		{
			CarouselOn(page, "OutfitItem", false, item =>
			{
				var equipped = Kit.Ui("EquippedIcon", item.transform);
				equipped.SetActive(false);
				Label("Label", equipped.transform, "UI_Outfit_Equipped", true);
				Kit.Add<OutfitsCarouselItem>(item, ("m_EquippedIcon", equipped));
			});
			Kit.Add<OutfitsCarousel>(page);
		}

		// The scroll view (a 900-wide viewport, items 240 wide with 20 between), the labels, and the item prefab.
		static Carousel CarouselOn(GameObject page, string itemName, bool withDescription, System.Action<GameObject> itemScripts)
		{
			var scroll = page.AddComponent<ScrollRect>();
			var viewport = Kit.Ui("Viewport", page.transform);
			((RectTransform)viewport.transform).sizeDelta = new Vector2(900, 400);
			var content = Kit.Ui("Content", viewport.transform);
			var gridGo = Kit.Ui("Grid", content.transform);
			((RectTransform)gridGo.transform).sizeDelta = new Vector2(900, 300);
			var grid = gridGo.AddComponent<GridLayoutGroup>();
			grid.cellSize = new Vector2(240, 300);
			grid.spacing = new Vector2(20, 0);
			grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
			grid.constraintCount = 1;
			scroll.viewport = (RectTransform)viewport.transform;
			scroll.content = (RectTransform)content.transform;
			var title = Label("ItemTitle", page.transform, "", false, TitleFont, 44);
			var desc = withDescription ? Label("ItemDescription", page.transform, "", false, MainFont, 28) : null;

			var prefab = EngineHost.CreatePrefab(itemName, go =>
			{
				go.AddComponent<RectTransform>().sizeDelta = new Vector2(240, 300);
				go.AddComponent<BoxCollider>().size = new Vector3(240, 300, 10);
				var container = Kit.Ui("Representation", go.transform);
				var highlight = Kit.Ui("Highlight", go.transform);
				var anim = highlight.AddComponent<Animation>();
				anim.AddClip(EngineHost.CreateClip("Show", 0.3f), "Show");
				anim.AddClip(EngineHost.CreateClip("Hide", 0.3f), "Hide");
				var locked = Kit.Ui("LockedIcon", go.transform);
				locked.AddComponent<Image>();
				Kit.Add<CarouselItem>(go, ("m_ItemRepresentationContainer", container.transform), ("m_SelectedHighlight", highlight), ("m_LockedIcon", locked));
				itemScripts(go);
			});

			return Kit.Add<Carousel>(page, ("m_ItemPrefab", prefab.GetComponent<CarouselItem>()), ("m_ScrollRect", scroll),
				("m_SelectedItemTitleLabel", title), ("m_SelectedItemDescriptionLabel", desc), ("m_Grid", grid));
		}
	}
}
