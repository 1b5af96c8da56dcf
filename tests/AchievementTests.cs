/*
 * Drives AchievementsManager through its event calls and through a level played with simulated
 * keys and touches, then reads unlocked achievements and stats back through SteamUserStats. Each
 * test starts from World.Boot or LevelTests.Play, so it does not depend on what an earlier test
 * unlocked. The kill test also redirects console output, so it can count the progress notices that
 * the Steam calls print.
 */
using System;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

public class AchievementTests
{
	/// <summary>
	/// Uses the enum member's name as the achievement id and ignores the call's return value, so an
	/// unknown id simply reads as not achieved if the out flag stays false.
	/// </summary>
	internal static bool Achieved(AchievementsManager.EAchievement a)
	{
		bool done;
		SteamUserStats.GetAchievement(a.ToString(), out done);
		return done;
	}

	[Fact]
	public void KillStatsShowProgressAtEachIntervalAndUnlockAtTheirThreshold()
	{
		World.Boot();
		var asteroid = ScriptableObject.CreateInstance<EnemyConfig>();
		asteroid.type = "Asteroid";
		// Console output goes to a buffer so the progress lines printed during the kills can be
		// counted; the finally block puts it back even when an assertion inside throws.
		var log = new StringWriter();
		TextWriter stdout = Console.Out;
		Console.SetOut(log);
		try
		{
			// After 499 kills the achievement must still be locked, and the 500th unlocks it, so
			// the threshold is reached at exactly 500, matching the stat read below.
			for (int i = 0; i < 499; ++i) AchievementsManager.OnEnemyKilled(asteroid);
			Assert.False(Achieved(AchievementsManager.EAchievement.ACH_KILL_X_ASTEROIDS));
			AchievementsManager.OnEnemyKilled(asteroid);
		}
		finally { Console.SetOut(stdout); }
		Assert.True(Achieved(AchievementsManager.EAchievement.ACH_KILL_X_ASTEROIDS));
		int stat;
		SteamUserStats.GetStat("STAT_KILLED_ASTEROIDS", out stat);
		Assert.Equal(500, stat);
		// Lines are split on '\n' only, and StartsWith ignores any trailing '\r', so each notice
		// is counted once; notices for other achievements are not counted.
		Assert.Equal(9, log.ToString().Split('\n').Count(l => l.StartsWith("Steam: IndicateAchievementProgress ACH_KILL_X_ASTEROIDS")));

		// The map menu's debug button resets them.
		Assert.True(AchievementsManager.ResetAllStats());
		Assert.False(Achieved(AchievementsManager.EAchievement.ACH_KILL_X_ASTEROIDS));
	}

	[Fact]
	public void PointsAndMultiplierThresholds()
	{
		World.Boot();
		// Each call is one below its threshold first and then exactly at it, so both thresholds
		// unlock on reaching the value, not only on passing it.
		AchievementsManager.OnPointsAwarded(49999);
		AchievementsManager.OnComboMultiplier(19f);
		Assert.False(Achieved(AchievementsManager.EAchievement.ACH_COMBO_POINTS_X));
		Assert.False(Achieved(AchievementsManager.EAchievement.ACH_COMBO_MULTIPLIER_X));
		AchievementsManager.OnPointsAwarded(50000);
		AchievementsManager.OnComboMultiplier(20f);
		Assert.True(Achieved(AchievementsManager.EAchievement.ACH_COMBO_POINTS_X));
		Assert.True(Achieved(AchievementsManager.EAchievement.ACH_COMBO_MULTIPLIER_X));
	}

	[Fact]
	public void WinningWithLightningOnlyAndNoHitSetsTheirAchievementsAndCountsTheLevelsGoals()
	{
		LevelTests.Play("1_6");
		// The key is held for one frame only, so Input.BeginFrame reports it through GetKeyDown on
		// that frame and releases it before the loop starts.
		Input.SetKey(KeyCode.Alpha2, true);
		Engine.Frame();
		Input.SetKey(KeyCode.Alpha2, false);
		// The 1500-step cap ends the loop if the level never completes; the assertion after it
		// then fails instead of the test hanging.
		for (int f = 0; f < 1500 && LevelTests.Menu() != "LevelCompleteMenu"; ++f)
		{
			enemy target = UnityEngine.Object.FindObjectsOfType<enemy>().FirstOrDefault(e => !e.is_frozen);
			// With no unfrozen enemy on screen, a plain frame is run so the level keeps advancing
			// until one appears or the level ends.
			if (target == null) { Engine.Frame(); continue; }
			Vector3 p = Camera.main.WorldToScreenPoint(target.position3d);
			Program.Touch(p.x, p.y, 20);
		}
		Assert.Equal("LevelCompleteMenu", LevelTests.Menu());
		Assert.True(Achieved(AchievementsManager.EAchievement.ACH_LIGHTNING_ONLY));
		Assert.True(Achieved(AchievementsManager.EAchievement.ACH_TAKE_NO_DAMAGE));
		Assert.False(Achieved(AchievementsManager.EAchievement.ACH_BEAM_ONLY));
		int goals;
		SteamUserStats.GetStat("STAT_GOALS_ACHIEVED", out goals);
		Assert.Equal(3, goals);
		// Any exception thrown during the frames is counted by Engine rather than stopping the
		// run, so this check catches failures the other assertions would miss.
		Assert.Equal(0, Engine.exceptionCount);
	}
}
