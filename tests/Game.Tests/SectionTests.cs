// Tests of the entities of a section that is off at level start and of a section shown beside the current one,
// through the host's sections lab (example/LabSections.cs).
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SectionTests : GameTest
	{
		// Section 1 is shown beside section 0: every shown section's connectors get their add/remove events at the
		// restart, so section 0's hidden rock is off the grid and the player walks over its cube; in section 1, off
		// at level start, the plate sends its event when the player steps on it.
		[Fact]
		public void HiddenRockInTheFirstOfTwoShownSectionsIsOffTheGrid_AndAPlateOfTheNextSectionFires()
		{
			var s = HostSession.Start("Lab_Sections");
			Run(s, "run 8", "tap 1 0 1", "run 2", "tap 2 0 1", "run 2");
			Assert.False(NavigationCube.GetCubeFaceOwningEntity(HostSession.Find("Section0/Rock", true)).IsValid);
			Run(s, "tap 3 0 1", "run 2", "tap 4 0 1", "run 6");
			Assert.Equal("Section1", MonoSingleton<LevelController>.Instance.CurrentSection.name);
			Assert.False(HostSession.Find("Section1/Lamp", true).activeSelf);
			Run(s, "tap 11 0 1", "run 3");
			Assert.True(HostSession.Find("Section1/Lamp", true).activeSelf);
		}
	}
}
