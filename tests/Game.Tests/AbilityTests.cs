// Tests of job 12 (the companion's keys and abilities) on the lab level Lab_Abilities: the use icons send the
// companion to take an elemental cube (HUD counter) and fire, then to light a bush whose fire spreads.
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AbilityTests : GameTest
	{
		const string Shrine = "Section0/Cube_1_0_0/CubeShrine", Brazier = "Section0/Cube_3_0_1/FireBrazier";
		const string Bush = "Section0/Cube_2_0_2/Bush", Bush2 = "Section0/Cube_1_0_2/Bush2";

		static GameObject Find(string path) { return HostSession.Find(path, true); }
		static LockKeysOwner CompanionKeys() { return GameObject.FindGameObjectWithTag("Companion").GetComponent<LockKeysOwner>(); }

		// The level started, the player stepped once and called the companion back to follow.
		static HostSession StartFollowed()
		{
			var s = HostSession.Start("Lab_Abilities");
			Run(s, "run 8", "tap 1 0 1", "run 2", "click HUD/CallButton", "run 3");
			return s;
		}

		[Fact]
		public void Job12_IconsSendTheCompanion_ForACubeAndFire_ThenTheBushBurnsAndSpreads()
		{
			var s = StartFollowed();
			Run(s, "click " + Shrine + "/Icon", "run 3");
			Assert.True(Find("HUD/CubesCounter/fireCubeIcon").activeSelf);
			Assert.True(CompanionKeys().HasKey("fireCube"));
			Assert.Null(HostSession.Find(Shrine, false));	// its one cube given, the shrine is gone

			Run(s, "click " + Brazier + "/Icon", "run 3");
			Assert.True(CompanionKeys().HasKey("fire"));
			Run(s, "click " + Bush + "/Icon", "run 3");
			Assert.True(Find(Bush).GetComponent<BurnableEntity>().IsBurning());
			Assert.False(CompanionKeys().HasKey("fire"));	// the charge is spent

			// A turn later the fire has spread to the bush beside it.
			Run(s, "tap 0 0 1", "run 2");
			Assert.True(Find(Bush2).GetComponent<BurnableEntity>().IsBurning());
		}

		[Fact]
		public void Icons_StayHidden_WhileTheCompanionWaits_OrLacksTheElement()
		{
			var s = HostSession.Start("Lab_Abilities");
			Run(s, "run 8", "tap 1 0 1", "run 2");
			Assert.False(Find(Shrine + "/Icon").activeSelf);	// the companion still waits at the start

			Run(s, "click HUD/CallButton", "run 3");
			Assert.True(Find(Shrine + "/Icon").activeSelf);
			Assert.False(Find(Bush + "/Icon").activeSelf);	// no fire yet
			Assert.False(Find(Bush).GetComponent<UsableEntity>().CanBeUsed(CompanionKeys().gameObject));
		}

		[Fact]
		public void CraftingTable_StaysClosed_SinceEveryAbilityCountsAsUnlocked()
		{
			var s = StartFollowed();
			Run(s, "click " + Shrine + "/Icon", "run 3");
			var table = Find("Section0/Cube_2_0_0/CraftingTable");
			Assert.False(table.GetComponent<UsableEntity>().CanBeUsed(CompanionKeys().gameObject));
			Assert.False(table.transform.Find("Icon").gameObject.activeSelf);
		}
	}
}
