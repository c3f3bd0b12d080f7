// Tests of job 10 (lasers, mirrors, tunnels, crystals, receivers, tripwire, leak, laser boss) through the host's Lab_Lasers level.
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LaserTests : GameTest
	{
		/// <summary>
		/// Takes the first component of type T whose object has exactly this name; First throws
		/// when none matches, so a missing object fails the test at this call.
		/// </summary>
		static T Find<T>(string name) where T : Component => Object.FindObjectsOfType<T>().First(c => c.name == name);
		/// <summary>
		/// Keeps only the beams that have an owner source with this name and skips ownerless ones;
		/// an empty array means that source shoots nothing.
		/// </summary>
		static LaserBeam[] Beams(string source) => Object.FindObjectsOfType<LaserBeam>().Where(b => b.OwnerLaserSource != null && b.OwnerLaserSource.name == source).ToArray();

		/// <summary>
		/// Runs 8 seconds after loading the lab level, so every test's first tap comes after that
		/// wait.
		/// </summary>
		static HostSession Start()
		{
			var s = HostSession.Start("Lab_Lasers");
			s.Execute("run 8");
			return s;
		}

		[Fact]
		public void Job10_BeamsFollowTunnelAndMirror_CrystalSums_ReceiverSwitchesASource_LeakRestarts_MirrorRetraces()
		{
			var s = Start();
			var output = Run(s, "tap 2 0 1", "run 2", "tap 0 0 4", "run 1.5", "lasers");
			// Any "-0" in the printed line becomes "0", so the expected text matches whichever
			// sign of zero the beam's direction prints with.
			Assert.Contains("beam of LaserSourceA from (4, 4) dir (0, -1) power 1 length 6.1: 4,1,3 4,1,2 4,1,1", output.Replace("-0", "0"));
			// This beam of B starts at x 8 with power 2; in the single-beam test below the same
			// beam has power 1.
			Assert.Contains(Beams("LaserSourceB"), b => b.StartWorldPosition.x == 8 && b.PowerLevel == 2);
			// Source C shoots only because a receiver got enough power; the next line checks that
			// the tripwire is no longer harmful.
			Assert.True(Find<LaserSource>("LaserSourceC").IsShooting);
			Assert.False(Find<FightAndDeathSkill>("BeamTripwire").IsHarmfull);
			Assert.Contains("boss LaserBoss at grid (5, 0): beam down 3, hits the ground at (10, 1.1, 0)", output);

			// The leak, reached by C's beam, restarts the section: every source is off again.
			s.Execute("run 6");
			// Checks every LaserSource in the scene, so any source still shooting after the
			// restart fails the test.
			Assert.DoesNotContain(Object.FindObjectsOfType<LaserSource>(), l => l.IsShooting);

			// A quarter turn of the mirror sends A's beam north instead of into the crystal.
			Run(s, "tap 0 0 4", "run 2", "tap 4 0 4", "run 2");
			// Single throws if A has no beam starting at x 8, or more than one, so this line also
			// checks that exactly one such beam exists.
			var turned = Beams("LaserSourceA").Single(b => b.StartWorldPosition.x == 8);
			// Compares within 0.001 instead of exact equality, so small float error in the turned
			// direction still passes.
			Assert.True(Vector3.Distance(new Vector3(0, 0, 1), turned.Direction) < 0.001f);
			// With A's beam sent north, B no longer shoots at all.
			Assert.Empty(Beams("LaserSourceB"));

			// Its beam reaches the exit receiver, which has no event sender: its LevelSectionEnder ends the section.
			Assert.Contains("current Section1", Run(s, "run 4"));
		}

		[Fact]
		public void WalkingIntoABeam_KillsThePlayer_ByLaser()
		{
			var s = Start();
			// Five taps walk the player cube by cube along z from 1 to 4, with waits between them,
			// into A's beam.
			Run(s, "tap 0 0 4", "run 2", "tap 1 0 1", "run 1.5", "tap 1 0 2", "run 1.5", "tap 1 0 3", "run 1.5", "tap 1 0 4", "run 2");
			var skill = GameObject.FindWithTag("Player").GetComponent<FightAndDeathSkill>();
			Assert.False(skill.IsAlive);
			// The death may be on the action before the move or after it; this takes whichever one
			// has DIE as its action this turn.
			var death = skill.ActionBeforeMove.ActionForThisTurn == FightAndDeathSkill.ActionType.DIE ? skill.ActionBeforeMove : skill.ActionAfterMove;
			Assert.Equal(FightAndDeathSkill.DeathType.KILLED_BY_LASER, death.DeathType);
		}

		[Fact]
		public void PushingTheBlockIntoABeam_ReTracesIt_ToEndAtTheBlock()
		{
			var s = Start();
			Run(s, "tap 2 0 1", "run 2", "tap 1 0 1", "run 1.5", "tap 1 0 2", "run 1.5", "tap 2 0 2", "run 1.5", "tap 2 0 3", "run 1.5", "tap 3 0 3", "run 1.5");
			// Before the push, B's beam is 4.1 long and crosses two cubes.
			Assert.Contains("beam of LaserSourceB from (2, 1) dir (1, 0) power 1 length 4.1: 3,1,1 4,1,1", Run(s, "lasers"));
			var output = Run(s, "swipe 3 0 3 3 0 2", "run 3", "lasers");
			// A "\n" is added after the output, so the match must end right after "3,1,1"; a
			// longer cube list would not pass.
			Assert.Contains("beam of LaserSourceB from (2, 1) dir (1, 0) power 1 length 2: 3,1,1\n", output + "\n");
		}

		[Fact]
		public void OneBeamIntoTheCrystal_IsBelowTheReceiversPower_SoNoEvent()
		{
			var s = Start();
			// Only the first tap is made, so just one beam reaches the crystal.
			Run(s, "tap 2 0 1", "run 3");
			Assert.Contains(Beams("LaserSourceB"), b => b.StartWorldPosition.x == 8 && b.PowerLevel == 1);
			Assert.False(Find<LaserSource>("LaserSourceC").IsShooting);
			// The tripwire stays harmful because the receiver got no event.
			Assert.True(Find<FightAndDeathSkill>("BeamTripwire").IsHarmfull);
		}

		[Fact]
		public void HarmfulTripwire_KillsThePlayerOnItsTurn()
		{
			var s = Start();
			// The second tap leads the player onto the tripwire, which is still harmful because no
			// receiver has fired.
			Run(s, "tap 1 0 1", "run 1.5", "tap 1 0 0", "run 1");
			Assert.False(GameObject.FindWithTag("Player").GetComponent<FightAndDeathSkill>().IsAlive);
		}
	}
}
