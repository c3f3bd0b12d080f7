// Shared test setting: the engine stand-in is static, so tests run one at a time; each test gets its own PlayerPrefs folder.
using System;
using System.IO;
using System.Linq;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// Base of every test class: xunit makes one per test, so each test starts with empty PlayerPrefs.
	public abstract class GameTest : IDisposable
	{
		readonly string m_PrefsDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

		protected GameTest()
		{
			Directory.CreateDirectory(m_PrefsDir);
			Environment.SetEnvironmentVariable("GAME_PREFS_DIR", m_PrefsDir);
		}

		public void Dispose()
		{
			try { Directory.Delete(m_PrefsDir, true); } catch (IOException) { }
		}

		// Runs command lines and gives back all they printed, one string.
		protected static string Run(HostSession s, params string[] lines) => string.Join("\n", lines.SelectMany(s.Execute));
	}
}
