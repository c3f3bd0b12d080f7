// Tests of jobs 12 and 13 on the lab level Lab_Companion: the companion hacks a control panel over its turns;
// the key plate's teleporter key lets the player send the companion to wait and call it back (teleporter);
// the glide carries the player over the gap; lava and poison kill as the matrix says; a completed section
// saves the abilities in PlayerPrefs.
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CompanionTests : GameTest
	{
		const string Panel = "Section0/Cube_2_0_0/ControlPanel";

		static GameObject Find(string path) { return HostSession.Find(path, true); }
		static Vector3 GridOf(string tag) { return NavigationCube.GetCubeFaceOwningEntity(GameObject.FindGameObjectWithTag(tag)).Cube.GridPosition; }

		// The level started, the player on the key plate (1,0,1), the companion called back to follow.
		static HostSession StartOnKeyPlate()
		{
			var s = HostSession.Start("Lab_Companion");
			Run(s, "run 8", "tap 1 0 1", "run 3", "click HUD/CallButton", "run 3");
			return s;
		}

		[Fact]
		public void Job12_TheCompanionHacksThePanel_OneMarkerATurn_AMoveInterrupts_ThenItIsDone()
		{
			var s = StartOnKeyPlate();
			var panel = Find(Panel).GetComponent<ControlPanel>();
			Run(s, "click " + Panel + "/Icon", "run 3");
			Assert.Equal(ControlPanel.ControlPanelState.BEING_HACKED, panel.State);
			Assert.True(Find(Panel + "/Marker0").activeSelf);
			Assert.False(Find(Panel + "/Marker1").activeSelf);
			Assert.True(GameObject.FindGameObjectWithTag("Player").GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("WaitWhileCompanionHack"));

			// A move of the player interrupts the hack; a later one starts again (its start sound again).
			Run(s, "tap 1 0 2", "run 3");
			Assert.Equal(ControlPanel.ControlPanelState.NONE, panel.State);
			Assert.False(Find(Panel + "/Marker0").activeSelf);
			Run(s, "tap 1 0 1", "run 3", "click " + Panel + "/Icon", "run 3", "click " + Panel + "/Icon", "run 3", "click " + Panel + "/Icon", "run 3");
			Assert.Equal(ControlPanel.ControlPanelState.HACK_COMPLETE, panel.State);
			Assert.True(Find(Panel + "/Marker2").activeSelf);
			Assert.True(Find(Panel + "/Hacked").activeSelf);
			Assert.Equal(2, s.Output.FindAll(l => l.StartsWith("audio: HackStart plays")).Count);
		}

		[Fact]
		public void Job12_ThePlateGivesTheTeleporterKey_WaitAndCallTeleportTheCompanion()
		{
			var s = StartOnKeyPlate();
			Assert.True(Find("HUD/WaitButton").activeSelf);
			Run(s, "click HUD/WaitButton", "run 3");
			Assert.True(CompanionEntity.OptionnalInstance.IsWaiting());
			// The key is consumed, and the plate under the player gives another at once (AutomaticKeyDispenser.KeyConsumed).
			Assert.True(GameObject.FindGameObjectWithTag("Player").GetComponent<LockKeysOwner>().HasKey("Teleporter"));
			Run(s, "tap 2 0 1", "run 3", "tap 3 0 1", "run 3");
			Assert.Equal(new Vector3(1, 0, 1), GridOf("Companion"));	// stayed on the plate's cube
			Run(s, "click HUD/CallButton", "run 4");
			Assert.Equal(new Vector3(3, 0, 1), GridOf("Companion"));	// teleported beside the player
			Assert.False(Find("Section0/Cube_1_0_1/KeyPlate/Teleporter/Mesh").activeSelf);	// the teleporter was used
			Assert.False(CompanionEntity.OptionnalInstance.IsWaiting());
		}

		[Fact]
		public void Job12_TheGlideCarriesThePlayerOverTheGap()
		{
			var s = StartOnKeyPlate();
			Run(s, "tap 2 0 1", "run 3", "tap 3 0 1", "run 3", "click Section0/Cube_3_0_1/HoverPlateA/Icon", "run 5");
			Assert.Equal(LabCompanion.HoverB, GridOf("Player"));
			Assert.Equal(LabCompanion.HoverB, GridOf("Companion"));
			// Drawn there too: the player beside the companion on the far plate's top (its side away from the camera).
			Assert.True(Vector3.Distance(new Vector3(10, 1, 2.5f), GameObject.FindGameObjectWithTag("Player").transform.position) < 0.05f);
			Assert.True(Vector3.Distance(new Vector3(10, 1, 1.5f), GameObject.FindGameObjectWithTag("Companion").transform.position) < 0.05f);
		}

		[Fact]
		public void Job13_LavaKillsTheUnitInIt_PoisonKillsThePlayer()
		{
			var s = StartOnKeyPlate();
			Assert.False(Find("Section0/Cube_2_0_2/Unit").GetComponent<FightAndDeathSkill>().IsAlive);
			Run(s, "tap 2 0 1", "run 3", "tap 3 0 1", "run 3", "tap 3 0 2", "run 3");
			Assert.False(GameObject.FindGameObjectWithTag("Player").GetComponent<FightAndDeathSkill>().IsAlive);
		}

		[Fact]
		public void Job12_ACompletedSection_SavesTheAbilitiesInPrefs()
		{
			var s = HostSession.Start("Lab_Companion");
			Run(s, "run 8", "tap 0 0 2", "run 3");
			Assert.Equal(0, PlayerPrefs.GetInt("NONE", 0));
			Run(s, "tap 0 0 3", "run 8");
			Assert.Equal(1, PlayerPrefs.GetInt("NONE", 0));
		}

		// One round of three hacked, the companion left waiting at the panel: the section change saves the panel
		// mid-hack and section 1 (which sees section 0) reloads it with the one marker that was lit.
		[Fact]
		public void Panel_ReloadedMidHack_LightsOnlyTheRoundsDone()
		{
			var s = StartOnKeyPlate();
			Run(s, "click " + Panel + "/Icon", "run 3", "click HUD/WaitButton", "run 3",
				"tap 0 0 1", "run 3", "tap 0 0 2", "run 3", "tap 0 0 3", "run 10");
			Assert.Equal("Section1", Object.FindObjectOfType<LevelController>().CurrentSection.name);
			Assert.Equal(ControlPanel.ControlPanelState.BEING_HACKED, Find(Panel).GetComponent<ControlPanel>().State);
			Assert.True(Find(Panel + "/Marker0").activeSelf);
			Assert.False(Find(Panel + "/Marker1").activeSelf);
		}
	}
}
