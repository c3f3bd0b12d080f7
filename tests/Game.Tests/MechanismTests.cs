// Tests of job 9 (plates, switches and the mechanisms listening to them) on the Lab_Mechanisms level, and of
// the EventListener rules (any, all with cancel on a second reception, ordered) through EventManager.
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MechanismTests : GameTest
	{
		static Vector3 PlayerGrid() { return NavigationCube.GetCubeFaceOwningEntity(GameObject.FindGameObjectWithTag("Player")).Cube.GridPosition; }
		static GameObject At(string path) { return HostSession.Find(path, true); }

		[Fact]
		public void Job9_SwitchesPlateGateAndBog_ReachTheirListeners_AndARestartPutsThemBack()
		{
			var s = HostSession.Start("Lab_Mechanisms");
			// Switch B is unpowered: using it sends nothing. Switch A: lamp off, power on, turntable a quarter turn.
			Run(s, "run 8", "tap 0 0 2", "run 2", "tap 1 0 2", "run 2", "tap 1 0 2", "run 3", "tap 0 0 2", "run 2", "tap 0 0 2", "run 4");
			Assert.False(At("Section0/Lamp").activeSelf);
			Assert.True(At("Section0/Cube_1_0_2/SwitchB/Power/PowerOn").activeSelf);
			Assert.Equal(90f, At("Section0/Cube_4_0_0/Turntable").transform.eulerAngles.y, 1);
			Assert.False(At("Section0/Banner").activeSelf);
			// Then switch B, powered now: the banner wanted SwitchA then SwitchB.
			Run(s, "tap 1 0 2", "run 2", "tap 1 0 2", "run 4");
			Assert.True(At("Section0/Banner").activeSelf);

			// The closed gate blocks (2,0,1) -> (3,0,1); the plate opens it; it closes again after its turns.
			Run(s, "tap 2 0 2", "run 2", "tap 2 0 1", "run 2", "swipe 2 0 1 3 0 1", "run 2");
			Assert.Equal(new Vector3(2, 0, 1), PlayerGrid());
			Run(s, "tap 1 0 1", "run 3", "tap 2 0 1", "run 2", "tap 3 0 1", "run 2");
			Assert.Equal(new Vector3(3, 0, 1), PlayerGrid());
			Run(s, "tap 3 0 0", "run 2", "swipe 3 0 0 3 0 1", "run 2", "swipe 3 0 1 2 0 1", "run 2");
			Assert.Equal(new Vector3(3, 0, 1), PlayerGrid());

			// The bog holds the player for one turn.
			Run(s, "tap 3 0 0", "run 2", "tap 2 0 0", "run 2", "tap 2 0 1", "run 2");
			Assert.Equal(new Vector3(2, 0, 0), PlayerGrid());
			Run(s, "tap 2 0 1", "run 2");
			Assert.Equal(new Vector3(2, 0, 1), PlayerGrid());

			Run(s, "click HUD/RestartButton", "run 6");
			Assert.Equal(LevelScenes.Start, PlayerGrid());
			Assert.True(At("Section0/Lamp").activeSelf);
			Assert.False(At("Section0/Banner").activeSelf);
			Assert.False(At("Section0/Cube_1_0_2/SwitchB/Power/PowerOn").activeSelf);
			Assert.Equal(0f, At("Section0/Cube_4_0_0/Turntable").transform.eulerAngles.y, 1);
		}

		static NavigationCube.ReachabilityType Top(Vector3 g) { return NavigationCube.GetCubeByGridPosition(g).GetReachabilityByFaceID(NavigationCube.Direction.UP); }

		[Fact]
		public void BlockerToggler_OpensItsFaceForItsTurns_ThenClosesIt()
		{
			var s = HostSession.Start("Lab_Mechanisms");
			Run(s, "run 8", "tap 0 0 2", "run 2");
			Assert.Equal(NavigationCube.ReachabilityType.NOT_REACHABLE, Top(LabMechanisms.Bars));
			// Switch A opens the bars for 4 turns: four steps reach them, the fifth leaves and they close behind.
			Run(s, "tap 0 0 2", "run 3", "tap 1 0 2", "run 2", "tap 2 0 2", "run 2", "tap 3 0 2", "run 2", "tap 4 0 2", "run 2");
			Assert.Equal(LabMechanisms.Bars, PlayerGrid());
			Run(s, "tap 3 0 2", "run 2", "tap 4 0 2", "run 2");
			Assert.Equal(new Vector3(3, 0, 2), PlayerGrid());
			Assert.Equal(NavigationCube.ReachabilityType.NOT_REACHABLE, Top(LabMechanisms.Bars));
		}

		[Fact]
		public void VinesBridge_WateredByTheCompanionThroughItsUseIcon_BecomesReachable()
		{
			var s = HostSession.Start("Lab_Mechanisms");
			Run(s, "run 8", "tap 1 0 1", "run 2", "click HUD/CallButton", "run 3", "click Section0/Cube_1_0_0/Well/Icon", "run 3");
			Assert.True(GameObject.FindGameObjectWithTag("Companion").GetComponent<LockKeysOwner>().HasKey("water"));
			Assert.Equal(NavigationCube.ReachabilityType.NOT_REACHABLE, Top(LabMechanisms.Bridge));
			Run(s, "click Section0/Cube_4_0_1/VinesSeed/Icon", "run 4");
			Assert.Equal(NavigationCube.ReachabilityType.WALK_OR_CLIMB, Top(LabMechanisms.Bridge));
			Run(s, "tap 1 0 2", "run 2", "tap 2 0 2", "run 2", "tap 3 0 2", "run 2", "tap 3 0 3", "run 2");
			Assert.Equal(LabMechanisms.Bridge, PlayerGrid());
		}

		[Fact]
		public void MovingPlatform_ItsPlateMovesItOneNode_CarryingThePlayer()
		{
			var s = HostSession.Start("Lab_Mechanisms");
			Run(s, "run 8", "tap 1 0 1", "run 2", "tap 1 0 2", "run 2", "tap 2 0 2", "run 2", "tap 3 0 2", "run 2", "tap 3 0 1", "run 2", "tap 4 0 1", "run 2", "tap 5 0 1", "run 4");
			Assert.True(Vector3.Distance(new Vector3(10, 0, 6), At("Section0/Platform").transform.position) < 0.01f);
			Assert.True(Vector3.Distance(new Vector3(10, 1, 6), GameObject.FindGameObjectWithTag("Player").transform.position) < 0.01f);
		}

		// A listener on its own object, subscribed to EventManager as a section load does (LoadStateData).
		static List<string> Listen(bool all, bool cancel, bool ordered, params string[] events)
		{
			EngineHost.Reset();
			Singleton<EventManager>.Instance.Reinit();
			var heard = new List<string>();
			var l = Kit.Add<EventListener>(new GameObject("Listener"), ("m_AreAllEventsRequired", all), ("m_ShouldCancelEventIfReceivedASecondTime", cancel),
				("m_IsReceivingOrderRequired", ordered), ("m_EventsToListen", new List<string>(events)));
			l.Register(() => heard.Add("event"), () => heard.Add("alert"));
			l.LoadStateData(null, true);
			return heard;
		}

		static void Send(params string[] events)
		{
			var sender = new GameObject("Sender").AddComponent<EventSender>();
			sender.m_EventsToSend = new List<string>(events);
			sender.SendEvents();
		}

		[Fact]
		public void AllWithCancel_APlateReleaseCancelsItsPress_AndANewPressFiresAgain()
		{
			var heard = Listen(true, true, false, "Plate");
			Send("Plate");
			Assert.Equal(new[] { "alert", "event" }, heard);
			Send("Plate");	// the release
			Assert.Equal(2, heard.Count);
			Send("Plate");
			Assert.Equal(4, heard.Count);
		}

		[Fact]
		public void Ordered_AWrongOrderResets_AndOnlyTheListedOrderFires()
		{
			var heard = Listen(true, false, true, "A", "B");
			Send("B"); Send("A");
			Assert.Empty(heard);
			Send("B");
			Assert.Equal(new[] { "alert", "event" }, heard);
			Send("B");	// a repeat without cancel resets the record
			Send("A"); Send("A");
			Assert.Equal(2, heard.Count);
		}

		[Fact]
		public void Any_FiresOnEachReception_AndNothingOnAnEventNotListened()
		{
			var heard = Listen(false, false, false, "A", "B");
			Send("C");
			Assert.Empty(heard);
			Send("B"); Send("B");
			Assert.Equal(new[] { "alert", "event", "alert", "event" }, heard);
		}
	}
}
