/*
 * Tracks play time, deaths and restarts for the level the player is progressing through, and
 * reports them as Unity Analytics custom events. Times and counters live in PlayerPrefs and are
 * saved on every write, so they persist across sessions. An in-memory level start time marks a
 * running timer, and DateTime.MinValue means stopped. Entering starts the timer; pausing, leaving
 * and quitting fold the elapsed time into the saved level time; focusing restarts it. Finishing a
 * level adds that time to world and total time, sends its events, and resets the level time and
 * counters.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

using System;

public class AnalyticsManager : Singleton<AnalyticsManager>
{
	/// <summary>
	/// Each property reads its PlayerPrefs key, which gives 0 when unset, and saves on every set,
	/// so a `+=` on it costs one read and one disk save.
	/// </summary>
	public float	TotalPlayTimeInSeconds
	{
		get
		{
			return PlayerPrefs.GetFloat(PREF_TOTAL_PLAY_TIME);
		}
		set
		{
			PlayerPrefs.SetFloat(PREF_TOTAL_PLAY_TIME, value);
			PlayerPrefs.Save();
		}
	}
	public float	WorldPlayTimeInSeconds
	{
		get
		{
			return PlayerPrefs.GetFloat(PREF_WORLD_PLAY_TIME);
		}
		set
		{
			PlayerPrefs.SetFloat(PREF_WORLD_PLAY_TIME, value);
			PlayerPrefs.Save();
		}
	}
	public float	LevelPlayTimeInSeconds
	{
		get
		{
			return PlayerPrefs.GetFloat(PREF_LEVEL_PLAY_TIME);
		}
		set
		{
			PlayerPrefs.SetFloat(PREF_LEVEL_PLAY_TIME, value);
			PlayerPrefs.Save();
		}
	}
	public int		DieTimes
	{
		get
		{
			return PlayerPrefs.GetInt(PREF_DIE_TIMES);
		}
		set
		{
			PlayerPrefs.SetInt(PREF_DIE_TIMES, value);
			PlayerPrefs.Save();
		}
	}
	public int		RestartTimes
	{
		get
		{
			return PlayerPrefs.GetInt(PREF_RESTART_TIMES);
		}
		set
		{
			PlayerPrefs.SetInt(PREF_RESTART_TIMES, value);
			PlayerPrefs.Save();
		}
	}
	public int NewLevelFinishCount
	{
		get
		{
			return PlayerPrefs.GetInt(PREF_NEW_LEVEL_FINISH_COUNT, 0);
		}
		set
		{
			PlayerPrefs.SetInt(PREF_NEW_LEVEL_FINISH_COUNT, value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Adds the seconds since m_LevelStartTime to the saved level time, then stops the timer.
	/// Callers check IsInLevel first, because with the timer stopped the difference would be
	/// measured from DateTime.MinValue.
	/// </summary>
	void UpdateLevelPlayTime()
	{
		float levelPlayTime = (float) DateTime.Now.Subtract(m_LevelStartTime).TotalSeconds;
		LevelPlayTimeInSeconds += levelPlayTime;

		m_LevelStartTime = DateTime.MinValue;
	}

	bool IsInLevel()
	{
		return m_LevelStartTime != DateTime.MinValue;
	}

	/// <summary>
	/// Separates the level the player is progressing on from replays of earlier levels or later
	/// levels played ahead; timing and counters only apply to the progression level.
	/// </summary>
	bool IsCurrentProgressionLevel()
	{
		return TimelineManager.Instance.CurrentProgression.LevelIndex == m_LevelIndex;
	}

	/// <summary>
	/// Builds a multi-line text of the in-memory state followed by the saved values.
	/// </summary>
	string AnalyticsInformation()
	{
		return "temp value\nlevel index: " + m_LevelIndex
		+ "\nlevel start time: " + m_LevelStartTime
		+ "\nwatch gallery start time: " + m_WatchGalleryStartTime
		+ "\n\nsaved value"
		+ "\nlevel play time: " + LevelPlayTimeInSeconds
		+ "\nworld play time: " + WorldPlayTimeInSeconds
		+ "\ntotal play time: " + TotalPlayTimeInSeconds
		+ "\ndie times: " + DieTimes
		+ "\nrestart times: " + RestartTimes;
	}

	static string EVENT_FINISH_GAME_TIME = "FinishGameTime";
	/// <summary>
	/// The {0:00} format pads the level index to two digits, so level 3 gives "FinishLevel03" and
	/// level 12 gives "FinishLevel12".
	/// </summary>
	static string EVENT_FINISH_LEVEL_FORMAT = "FinishLevel{0:00}";
	static string EVENT_FINISH_WORLD_FORMAT = "FinishWorld{0:00}";
	static string EVENT_RESTART_LEVEL_FORMAT = "RestartLevel{0:00}";
	static string EVENT_FINISH_LEVEL_CINEMATIC_FORMAT = "FinishLevel{0:00}Cinematic";
	static string EVENT_WATCH_GALLERY_FIRST_TIME = "WatchGalleryFirstTime";
	static string EVENT_WATCH_GALLERY = "WatchGallery";
	static string EVENT_CHANGE_MUSIC_VOLUME = "ChangeMusicVolume";
	static string EVENT_REPLAY_LEVEL_FORMAT = "ReplayLevel{0:00}";

	static string PARAM_TOTAL_GAME_PLAY_TIME = "total_game_play_time";
	static string PARAM_WORLD_PLAY_TIME = "world_play_time";
	static string PARAM_LEVEL_PLAY_TIME = "level_play_time";
	static string PARAM_MUSIC_VOLUME = "music_volume";
	static string PARAM_WATCH_TIME = "watch_time";
	static string PARAM_IS_SKIPPED = "is_skipped";
	static string PARAM_RESTART_TIMES_CATEGORY = "restart_times_category";
	static string PARAM_RESTART_TIMES = "restart_times";
	static string PARAM_DIE_TIMES_CATEGORY = "die_times_category";
	static string PARAM_DIE_TIMES = "die_times";


	static string PREF_FIRST_PLAY = "FirstPlay";
	static string PREF_FIRST_ENTER_GALLERY = "FirstEnterGallery";
	static string PREF_TOTAL_PLAY_TIME = "TotalPlayTime";
	static string PREF_WORLD_PLAY_TIME = "WorldPlayTime";
	static string PREF_LEVEL_PLAY_TIME = "LevelPlayTime";
	static string PREF_DIE_TIMES = "DieTimes";
	static string PREF_RESTART_TIMES = "RestartTimes";
	static string PREF_NEW_LEVEL_FINISH_COUNT = "NewLevelFinishCount";

	/// <summary>
	/// DateTime.MinValue is the stopped-timer sentinel that IsInLevel and LogExitGallery test
	/// against.
	/// </summary>
	DateTime 	m_LevelStartTime = DateTime.MinValue;
	DateTime	m_WatchGalleryStartTime = DateTime.MinValue;
	
	/// <summary>
	/// Stays -1 until LogEnterLevel runs, which the replay branch of LogFinishLevel checks before
	/// sending an event.
	/// </summary>
	int 		m_LevelIndex = -1;
	/// <summary>
	/// Records that a pause stopped a running level timer, so LogApplicationFocused knows to
	/// restart it even though IsInLevel is now false.
	/// </summary>
	bool		m_PausedInLevel = false;
	/// <summary>
	/// These dictionaries are reused across calls, with their keys overwritten before each send.
	/// </summary>
	Dictionary<string, object> m_FinishGameTimeParams = new Dictionary<string, object>();
	Dictionary<string, object> m_FinishLevelParams = new Dictionary<string, object>();
	Dictionary<string, object> m_FinishWorldParams = new Dictionary<string, object>();
	Dictionary<string, object> m_RestartLevelParams = new Dictionary<string, object>();
	Dictionary<string, object> m_ToggleMusicParams = new Dictionary<string, object>();
	Dictionary<string, object> m_CinematicSkipParams = new Dictionary<string, object>();
	Dictionary<string, object> m_WatchGalleryParams = new Dictionary<string, object>();

	public void LogEnterLevel(int levelIndex)
	{
		m_LevelIndex = levelIndex;

		// The index is stored even for non-progression levels, but the timer starts only for the
		// progression level.
		if(IsCurrentProgressionLevel())
		{
			m_LevelStartTime = DateTime.Now;
		}
	}
	
	public void LogFinishLevel()
	{
		// Joueur peut push niveau 12 en avance et finir ce niveau, dans ce cas pas de log
		if (IsCurrentProgressionLevel())
		{
			// Level time must be folded in before it is added to world and total time and reset
			// below. For example, a level time of 30 s with a world time of 100 s yields 130 s of
			// world time.
			if (IsInLevel())
				UpdateLevelPlayTime();

			TotalPlayTimeInSeconds += LevelPlayTimeInSeconds;
			WorldPlayTimeInSeconds += LevelPlayTimeInSeconds;

			if (TimelineManager.Instance.IsGameFinished())
			{
				m_FinishGameTimeParams[PARAM_TOTAL_GAME_PLAY_TIME] = TotalPlayTimeInSeconds;
				Analytics.CustomEvent(EVENT_FINISH_GAME_TIME, m_FinishGameTimeParams);
			}

			m_FinishLevelParams[PARAM_LEVEL_PLAY_TIME] = LevelPlayTimeInSeconds;
			string finishLevelEventName = string.Format(EVENT_FINISH_LEVEL_FORMAT, m_LevelIndex);
			Analytics.CustomEvent(finishLevelEventName, m_FinishLevelParams);


			// Cleared only after the finish events have been sent with the value.
			LevelPlayTimeInSeconds = 0;

			NewLevelFinishCount = NewLevelFinishCount + 1;

			m_RestartLevelParams[PARAM_DIE_TIMES] = DieTimes;
			m_RestartLevelParams[PARAM_RESTART_TIMES] = RestartTimes;
			// The category values turn counts into labels, so 3 deaths give "D3" and 0 restarts
			// give "R0".
			m_RestartLevelParams[PARAM_DIE_TIMES_CATEGORY] = "D" + DieTimes;
			m_RestartLevelParams[PARAM_RESTART_TIMES_CATEGORY] = "R" + RestartTimes;
			Analytics.CustomEvent(string.Format(EVENT_RESTART_LEVEL_FORMAT, m_LevelIndex), m_RestartLevelParams);

			// Counters reset only after the restart event has reported them for this level.
			DieTimes = 0;
			RestartTimes = 0;
		}
		else if (m_LevelIndex < TimelineManager.Instance.CurrentProgression.LevelIndex)
		{
			// Pour partager si il étais en train d'aller dans des levels précédent
			if (m_LevelIndex != -1)
				Analytics.CustomEvent(string.Format(EVENT_REPLAY_LEVEL_FORMAT, m_LevelIndex));
		}
	}

	public void LogFinishWorld()
	{
		// This sends the stored world time, then resets it for the next world.
		m_FinishWorldParams[PARAM_WORLD_PLAY_TIME] = WorldPlayTimeInSeconds;

		// The world event is numbered by m_LevelIndex, the last level entered.
		string finishWorldEvenName = string.Format(EVENT_FINISH_WORLD_FORMAT, m_LevelIndex);
		Analytics.CustomEvent(finishWorldEvenName, m_FinishWorldParams);
		WorldPlayTimeInSeconds = 0;
	}

	public void LogLeaveLevel()
	{
		if (IsCurrentProgressionLevel())
		{
			// Leaving stops the timer and clears the pause flag, so a later focus does not restart
			// timing outside the level.
			if (IsInLevel())
				UpdateLevelPlayTime();
			m_PausedInLevel = false;

			// Leaving the progression level is counted the same way as an explicit restart.
			RestartTimes += 1;
		}
	}

	public void LogRestartLevel()
	{
		if (IsCurrentProgressionLevel())
		{
			RestartTimes += 1;
		}
	}

	public void LogPlayerDie()
	{
		if (IsCurrentProgressionLevel())
		{
			DieTimes += 1;
		}

	}

	public void LogToggleMusic(bool isMusicOn)
	{
		m_ToggleMusicParams[PARAM_MUSIC_VOLUME] = isMusicOn ? "NotMute" : "Mute";
		Analytics.CustomEvent(EVENT_CHANGE_MUSIC_VOLUME, m_ToggleMusicParams);
	}

	public void LogCinematicSkip(bool isSkipped)
	{
		m_CinematicSkipParams[PARAM_IS_SKIPPED] = isSkipped;
		Analytics.CustomEvent(string.Format(EVENT_FINISH_LEVEL_CINEMATIC_FORMAT, m_LevelIndex), m_CinematicSkipParams);
	}

	public void LogEnterGallery()
	{
		// The key's presence makes the first-time event fire once per install.
		if (!PlayerPrefs.HasKey(PREF_FIRST_ENTER_GALLERY))
		{
			Analytics.CustomEvent(EVENT_WATCH_GALLERY_FIRST_TIME);
			PlayerPrefs.SetInt(PREF_FIRST_ENTER_GALLERY, 1);
			PlayerPrefs.Save();
		}

		m_WatchGalleryStartTime = DateTime.Now;
	}
	public void LogExitGallery()
	{
		// MinValue means the gallery was never entered.
		if (m_WatchGalleryStartTime != DateTime.MinValue)
		{
			// Reports the seconds since LogEnterGallery. For example, entering 90 s earlier sends
			// 90.
			m_WatchGalleryParams[PARAM_WATCH_TIME] = (float)DateTime.Now.Subtract(m_WatchGalleryStartTime).TotalSeconds;
			Analytics.CustomEvent(EVENT_WATCH_GALLERY, m_WatchGalleryParams);
		}		
	}

	public void LogApplicationStarted()
	{
		// start of game
		if (!PlayerPrefs.HasKey(PREF_FIRST_PLAY))
		{
			PlayerPrefs.SetInt(PREF_FIRST_PLAY, 1);
			PlayerPrefs.Save();

			// Runs only on the first launch, when the FirstPlay key is absent, so saved times and
			// counters start from 0.
			TotalPlayTimeInSeconds = 0;
			LevelPlayTimeInSeconds = 0;
			WorldPlayTimeInSeconds = 0;
			DieTimes = 0;
			RestartTimes = 0;
		}
	}

	public void LogApplicatoinPaused()
	{
		// Only a running timer on the progression level is stopped and flagged here.
		if (IsInLevel() && IsCurrentProgressionLevel())
		{
			m_PausedInLevel = true;
			UpdateLevelPlayTime();
		}
	}

	public void LogApplicationFocused()
	{
		// Resumes timing while the timer is running or after a pause stopped it inside a level.
		if ((IsInLevel() || m_PausedInLevel) && IsCurrentProgressionLevel())
		{
			// Restarting from now leaves the time spent paused out of the level time.
			m_LevelStartTime = DateTime.Now;
		}
		m_PausedInLevel = false;
	}

	public void LogApplicatoinQuit()
	{
		// Saves the elapsed time on quit, so a later session adds to it instead of losing it.
		if (IsInLevel() && IsCurrentProgressionLevel())
		{
			UpdateLevelPlayTime();
		}
	}
}
