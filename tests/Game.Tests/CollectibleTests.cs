// Tests of job 16 (collectibles, the memories gallery and outfits) through the host's boot and level scenes.
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class CollectibleTests : GameTest
	{
		/// <summary>
		/// A click-command prefix: the home page button's name (PLAY, OUTFITS, MEMORIES) is
		/// appended to it.
		/// </summary>
		const string Home = "click HomePage/UI_MainPage/MainMenuCanvas/Button/";
		/// <summary>
		/// A format string: {0} takes the page name (Outfits or Memories), and a cell name is
		/// appended, as string.Format(Grid, "Outfits") + "1".
		/// </summary>
		const string Grid = "GameMenus/Canvas/Pages/{0}/Viewport/Content/Grid/";
		/// <summary>
		/// The save-state string expected once the forest memory is picked; the replay test also
		/// seeds PlayerPrefs with it.
		/// </summary>
		const string Saved = "W1_W2_0_MEMORY_FRAGMENT_0_Memory_Forest_Memory_Forest";

		// Boot, world map, the first level, its intro done.
		static HostSession PlayFirstLevel(HostSession s = null)
		{
			// With no session passed, a new one boots.
			s ??= HostSession.Start();
			// The 5-second boot wait runs only while the home page is not shown yet, so a session
			// already back on the home page goes straight to PLAY.
			if (HostSession.Find("HomePage", false) == null) s.Execute("run 5");
			Run(s, Home + "PLAY", "run 2", "tap 0 0 0", "run 8");
			return s;
		}

		/// <summary>
		/// Active counts a null from Find(path, false) as not shown; Text finds its object with
		/// Find(path, true) and reads the first Text under it, inactive ones included.
		/// </summary>
		static bool Active(string path) => HostSession.Find(path, false) != null;
		static string Text(string path) => HostSession.Find(path, true).GetComponentInChildren<Text>(true).text;
		static bool InputOn => MonoSingleton<InputManager>.Instance.IsGameplayInputEnabled;

		[Fact]
		public void Job16_PickedMemoryIsSavedCountedShownInTheGallery_AndAChosenOutfitIsWorn()
		{
			var s = PlayFirstLevel();
			// The unlock notice shows on this first play; the second play checks that it is gone.
			Assert.True(Active("HUD/NewOutfitUnlocked"));
			Run(s, "tap 2 0 2", "run 2");
			// While the item's name and description are shown, gameplay input stays off until the
			// next tap.
			Assert.False(InputOn);
			Assert.Equal("The Forest Lantern", Text("HUD/ExplorationItemText/Name"));
			Assert.Equal("A small lantern that once lit the way home.", Text("HUD/ExplorationItemText/Description"));
			Run(s, "tap 1 0 0", "run 1");
			Assert.True(InputOn);
			Assert.False(Active("Section0/Memory_Forest"));
			// After the pick, the save state holds just this one item's string.
			Assert.Equal(Saved, PlayerPrefs.GetString("ExplorationItemsSaveState"));

			Run(s, "click HUD/MainMenuButton", "run 4", Home + "PLAY", "run 2");
			// The world map counts one of the level's two items as found.
			Assert.Equal("1/2", Text("WorldMap/World1/Levels/Level_W01_L01/Canvas/ItemsCount"));
			// Back to the home page, then the Outfits page, where a touch on the grid cell named 1
			// chooses the outfit and saves it as the current skin.
			Run(s, "click WorldMap/Canvas/BackButton", "run 2", Home + "OUTFITS", "run 2",
				"touch " + string.Format(Grid, "Outfits") + "1", "run 2");
			Assert.Equal("Explorer", Text("GameMenus/Canvas/Pages/Outfits/ItemTitle"));
			Assert.Equal("Explorer", PlayerPrefs.GetString("PlayerCurrentSkin"));
			Run(s, "click GameMenus/Canvas/BackButton", "run 2");

			// The same session plays the level again, so the chosen skin must be worn from the
			// saved choice.
			PlayFirstLevel(s);
			var player = GameObject.FindWithTag("Player").GetComponent<SkinController>();
			Assert.Equal("Explorer", player.CurrentSkinTableEntry.SkinName);
			Assert.False(Active("HUD/NewOutfitUnlocked"));
		}

		// The gem behind lianas: a tap is refused while they stand; the companion's fire (from the brazier) burns
		// them out a turn later, their vines hidden by their fight skill, and the next tap picks the gem.
		[Fact]
		public void ItemBehindLianas_IsNotPicked_UntilTheCompanionsFireBurnedThemOut()
		{
			var s = PlayFirstLevel();
			// With the lianas standing, the tap leaves the gem in place, input on and nothing
			// saved.
			Run(s, "tap 0 0 2", "run 2");
			Assert.True(Active("Section0/LianasHideout/Gem_Lianas"));
			Assert.True(InputOn);
			Assert.Equal("", PlayerPrefs.GetString("ExplorationItemsSaveState"));

			// The companion is called to follow, takes fire at the brazier, then is sent to the
			// lianas.
			Run(s, "tap 1 0 1", "run 2", "click HUD/CallButton", "run 3", "click Section0/Cube_0_0_0/FireBrazier/Icon", "run 3",
				"click Section0/Cube_0_0_2/Lianas/Icon", "run 3");
			Assert.True(HostSession.Find("Section0/Cube_0_0_2/Lianas", true).GetComponent<BurnableEntity>().IsBurning());
			// The player's next step gives the fire its turn to burn the lianas out.
			Run(s, "tap 2 0 1", "run 2");
			Assert.False(Active("Section0/Cube_0_0_2/Lianas/Vines"));

			Run(s, "tap 0 0 2", "run 2");
			Assert.Equal("The Lianas Gem", Text("HUD/ExplorationItemText/Name"));
			Run(s, "tap 2 0 1", "run 1");
			Assert.False(Active("Section0/LianasHideout/Gem_Lianas"));
			// A new session, so only the gem's string is saved.
			Assert.Equal("W1_W2_0_GEM_0_Gem_Lianas_Gem_Lianas", PlayerPrefs.GetString("ExplorationItemsSaveState"));
		}

		[Fact]
		public void SavedItem_StaysGoneOnReplay_AndItsMemoryIsUnlocked_TheOtherLocked()
		{
			var s = HostSession.Start();
			// The save state is set before the boot wait, so the level starts with the memory
			// already taken.
			Run(s, "prefs ExplorationItemsSaveState " + Saved, "run 5");
			PlayFirstLevel(s);
			Assert.False(Active("Section0/Memory_Forest"));

			Run(s, "click HUD/MainMenuButton", "run 4", Home + "MEMORIES", "run 2");
			var grid = string.Format(Grid, "Memories");
			// The page's title shows the first entry, which is unlocked.
			Assert.Equal("The Forest Lantern", Text("GameMenus/Canvas/Pages/Memories/ItemTitle"));
			Assert.False(Active(grid + "0/LockedIcon"));
			Assert.True(Active(grid + "0/Representation"));
			// The second cell stays locked: its icon shows and its representation is hidden.
			Assert.True(Active(grid + "1/LockedIcon"));
			Assert.False(Active(grid + "1/Representation"));
		}
	}
}
