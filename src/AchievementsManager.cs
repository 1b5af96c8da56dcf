/*
 * Tracks player achievements and stats through the Steamworks API, driven by static hooks that
 * gameplay code calls when levels end, enemies die, combos finish or objects are repelled. Start
 * registers the Steam callbacks, initialises the API and requests the current stats; Update pumps
 * the callbacks, and OnUserStatsReceived sets bInitialised once the reply for this app succeeds.
 * Until then every static setter returns without touching Steam. Kill and repel counts go through
 * IncrementStat, which raises a stat, unlocks its linked achievement at the threshold and
 * otherwise shows progress at fixed intervals. One-off conditions call SetAchievement directly,
 * which stores immediately.
 */
using UnityEngine;
using System.Collections.Generic;
using Steamworks;

// Class to handle all interactions with Steam app settings; achievements and stats in particular
public class AchievementsManager : MonoBehaviour {

	/// <summary>
	/// Local mirror of one achievement; the enum member's name doubles as the Steam API name, and
	/// isAchieved is filled from Steam when stats arrive.
	/// </summary>
	public struct AchievementData {
		public EAchievement achievementID;
		public string name;
		public string description;
		public bool isAchieved;
		public int iconImage;

		public static AchievementData Create(EAchievement achievementID) {
			AchievementData data = new AchievementData ();
			data.achievementID = achievementID;
			data.name = achievementID.ToString();
			data.description = string.Empty;
			data.isAchieved = false;
			data.iconImage = 0;

			return data;
		}
	}

	/// <summary>
	/// Rule tying a stat to the achievement it unlocks: reaching achievementThreshold sets the
	/// achievement, and each crossing of a multiple of progressUpdateInterval shows a progress
	/// notice.
	/// </summary>
	public struct StatData {
		public EStat statID;
		public int achievementThreshold;
		public int progressUpdateInterval;
		public EAchievement associatedAchievementID;

		public static StatData Create(EStat statID, int achievementThreshold, int progressUpdateInterval, EAchievement associatedAchievementID) {
			StatData data = new StatData ();
			data.statID = statID;
			data.achievementThreshold = achievementThreshold;
			data.progressUpdateInterval = progressUpdateInterval;
			data.associatedAchievementID = associatedAchievementID;

			return data;
		}
	}

	// Singleton instance
	public static AchievementsManager Instance;

	// Our Steam app ID
	private AppId_t AppID;

	// The total number of Achievements and Stats in our game for iterating the data arrays
	private int NumAchievements;
	private int NumStats;

	// Did we get the stats and achievement data?
	private bool bInitialised = false;

	/// <summary>
	/// Indexed by the integer value of EAchievement, one entry per enum member, built in Start.
	/// </summary>
	private AchievementData[] AchievementDataArray;
	/// <summary>
	/// IncrementStat indexes this by (int)EStat, so the entries must stay in EStat declaration
	/// order.
	/// </summary>
	private StatData[] StatDataArray;

	/// <summary>
	/// Held in fields so the callback registrations live as long as this component.
	/// </summary>
	private Callback<UserStatsReceived_t> CBUserStatsReceived;
	private Callback<UserStatsStored_t> CBUserStatsStored;
	private Callback<UserAchievementStored_t> CBAchievementStored;

	// Achievement enum ordering needs to match the order of achievement IDs in Steamworks back-end
	public enum EAchievement {
		ACH_COMPLETE_SYSTEM_1,		// BASIC ACH
		ACH_COMPLETE_SYSTEM_2,		// BASIC ACH
		ACH_COMPLETE_SYSTEM_3,		// BASIC ACH
		ACH_ALL_GOALS,				// AWARD ACH
		ACH_TAKE_NO_DAMAGE,			// BASIC ACH
		ACH_LIGHTNING_ONLY,			// BASIC ACH
		ACH_BEAM_ONLY,				// BASIC ACH
		ACH_KILL_X_ASTEROIDS,		// AWARD ACH
		ACH_KILL_X_EVADERS,			// AWARD ACH
		ACH_KILL_X_SPLITTERS,		// AWARD ACH
		ACH_REPEL_X_PROJECTILES,	// AWARD ACH
		ACH_REPEL_X_ENEMIES,		// BASIC ACH
		ACH_COMBO_MULTIPLIER_X,		// BASIC ACH
		ACH_COMBO_POINTS_X,			// BASIC ACH
		ACH_BIG_POINTS				// BASIC ACH
	};

	// Stat enum ordering needs to match the order of stat IDs in Steamworks back-end
	public enum EStat {
		STAT_KILLED_ASTEROIDS,
		STAT_KILLED_EVADERS,
		STAT_KILLED_SPLITTERS,
		STAT_GOALS_ACHIEVED,
		STAT_REPELLED_PROJECTILES
	};

	// PARAMETERS
	public int HighScoreThreshold = 200000;
	public long ComboPointsThreshold = 50000;
	public float ComboMultiplierThreshold = 20.0f;
	public int SimultaneousEnemiesRepelledThreshold = 20;

	/// <summary>
	/// The first instance becomes the singleton; the static methods below all go through Instance.
	/// </summary>
	void Start() {
		if( Instance == null ) {
			Instance = this;
		}

		AppID = SteamUtils.GetAppID();
		NumAchievements = System.Enum.GetValues(typeof(EAchievement)).Length;
		NumStats = System.Enum.GetValues(typeof(EStat)).Length;
		AchievementDataArray = new AchievementData[NumAchievements];
		for( int i = 0; i < NumAchievements; ++i ) {
			AchievementDataArray[i] = AchievementData.Create((EAchievement)i);
		}

		// One rule per stat, in EStat order: threshold, progress interval, achievement
		StatDataArray = new StatData[] {
			StatData.Create(EStat.STAT_KILLED_ASTEROIDS, 500, 50, EAchievement.ACH_KILL_X_ASTEROIDS),
			StatData.Create(EStat.STAT_KILLED_EVADERS, 200, 20, EAchievement.ACH_KILL_X_EVADERS),
			StatData.Create(EStat.STAT_KILLED_SPLITTERS, 200, 20, EAchievement.ACH_KILL_X_SPLITTERS),
			StatData.Create(EStat.STAT_GOALS_ACHIEVED, 90, 10, EAchievement.ACH_ALL_GOALS),
			StatData.Create(EStat.STAT_REPELLED_PROJECTILES, 100, 10, EAchievement.ACH_REPEL_X_PROJECTILES)
		};

		// Callbacks are registered before Init and the stats request so the UserStatsReceived
		// reply is not missed.
		CBUserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		CBUserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
		CBAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

		// If Init fails no request is made, bInitialised stays false and all achievement calls
		// become no-ops.
		if( SteamAPI.Init() ) {
			RequestStats();
		}
	}

	void Update() {
		// Steam callbacks are only delivered from here, so without this call bInitialised never
		// becomes true.
		SteamAPI.RunCallbacks();
	}

	/// <summary>
	/// The enum name is sent as the achievement API name; StoreStats is called at once so the
	/// unlock is persisted, and its result is returned.
	/// </summary>
	public static bool SetAchievement(AchievementsManager.EAchievement ID) {
		if( Instance != null && Instance.bInitialised ) {
			SteamUserStats.SetAchievement(ID.ToString());
			return SteamUserStats.StoreStats();
		}
		return false;
	}

	/// <summary>
	/// Passing true clears achievements as well as stats; stats are then requested again so
	/// OnUserStatsReceived refreshes the local copy.
	/// </summary>
	public static bool ResetAllStats () {
		if( Instance != null && Instance.bInitialised ) {
			return SteamUserStats.ResetAllStats(true) && Instance.RequestStats();
		}
		return false;
	}

	/// <summary>
	/// Only ever raises a stat: with a stored value of 40, newValue 45 increments by 5, while
	/// newValue 30 does nothing.
	/// </summary>
	public static void SetStat(EStat ID, int newValue) {
		if( Instance != null && Instance.bInitialised ) {
			int curValue = 0;
			SteamUserStats.GetStat(ID.ToString(), out curValue);
			int diff = newValue - curValue;
			if( diff > 0 ) {
				IncrementStat(ID, diff);
			}
		}
	}

	/// <summary>
	/// Reads the stored value, adds increment and writes it back, then checks the linked
	/// achievement from the StatData rule for this stat.
	/// </summary>
	public static void IncrementStat(EStat ID, int increment) {
		if( Instance != null && Instance.bInitialised ) {
			// First get and update stat
			int curValue = 0;
			SteamUserStats.GetStat(ID.ToString(), out curValue);
			curValue += increment;
			SteamUserStats.SetStat (ID.ToString(), curValue);

			bool bAchieved = false;
			StatData sd = Instance.StatDataArray [(int)ID];

			// Then get and update achievement if the stat has hit its threshold
			SteamUserStats.GetAchievement (sd.associatedAchievementID.ToString(), out bAchieved);
			// Past the threshold the achievement is set but not stored here; it reaches Steam on a
			// later StoreStats call, such as the one at the end of OnLevelFinished.
			if (curValue >= sd.achievementThreshold) {
				if( !bAchieved ) {
					SteamUserStats.SetAchievement(sd.associatedAchievementID.ToString());
				}
			} else {
				// Shows progress when the increment spans a whole interval or the value wrapped
				// past a multiple of it: with interval 50, going from 49 to 50 gives 0 < 49, so
				// the notice fires and stats are stored.
				if( increment >= sd.progressUpdateInterval || (curValue % sd.progressUpdateInterval) < ((curValue - increment) % sd.progressUpdateInterval) ) {
					SteamUserStats.IndicateAchievementProgress(sd.associatedAchievementID.ToString(), (uint)curValue, (uint)sd.achievementThreshold);
					Instance.StoreStats ();
				}
			}
		}
	}

	private bool RequestStats() {
		return SteamUserStats.RequestCurrentStats();
	}

	/// <summary>
	/// Guarded like the static methods, so nothing is stored before stats have been received.
	/// </summary>
	private bool StoreStats() {
		if( Instance != null && Instance.bInitialised ) {
			return SteamUserStats.StoreStats();
		}
		return false;
	}

	/// <summary>
	/// Replies for other game IDs are ignored; on success every achievement's unlocked flag is
	/// copied into AchievementDataArray before the manager is marked ready.
	/// </summary>
	private void OnUserStatsReceived(UserStatsReceived_t response) {
		if( response.m_nGameID != (ulong)AppID.m_AppId ) {
			return;
		}
		if( response.m_eResult == EResult.k_EResultOK ) {
			for( int i = 0; i < NumAchievements; ++i ) {
				SteamUserStats.GetAchievement(AchievementDataArray[i].name, out AchievementDataArray[i].isAchieved);
			}
			bInitialised = true;
		} else {
			Debug.Log("RequestStats failed: " + response.m_eResult);
		}
	}

	private void OnUserStatsStored(UserStatsStored_t response) {
		if( response.m_eResult != EResult.k_EResultOK ) {
			Debug.Log("StoreStats failed: " + response.m_eResult);
		}
	}

	private void OnAchievementStored(UserAchievementStored_t response) {
		Debug.Log("Achievement stored: " + response.m_rgchAchievementName);
	}

	public static void OnLevelFinished (bool win) {

		// On a win, check for achievements
		if (win) {
			// On a win, the level whose m_id matches one of three fixed values unlocks the
			// matching system achievement, then score, weapon usage and damage are checked.
			LevelConfig currentLevelConfig = game.CurrentLevel;

			// Either of the first 3 main quests complete?
			if( currentLevelConfig.m_id == "1_10" ) {
				AchievementsManager.SetAchievement(AchievementsManager.EAchievement.ACH_COMPLETE_SYSTEM_1);
			} else if( currentLevelConfig.m_id == "2_10" ) {
				AchievementsManager.SetAchievement(AchievementsManager.EAchievement.ACH_COMPLETE_SYSTEM_2);
			} else if( currentLevelConfig.m_id == "3_10" ) {
				AchievementsManager.SetAchievement(AchievementsManager.EAchievement.ACH_COMPLETE_SYSTEM_3);
			}

			// Scored high?
			if (game.Instance.level_score >= Instance.HighScoreThreshold) {
				AchievementsManager.SetAchievement (AchievementsManager.EAchievement.ACH_BIG_POINTS);
			}

			// Used specific weapons only or no shields?
			gun gunScript = game.Instance.gun;
			if (gunScript != null) {
				// Beam-only requires the beam to have been used with no blaster, lightning or
				// shield repel; lightning-only is the same with lightning in place of the beam.
				if (gunScript.used_beam_weapon && !gunScript.used_blaster_weapon && !gunScript.used_lightning_weapon && !gunScript.used_shield_repel) {
					AchievementsManager.SetAchievement (AchievementsManager.EAchievement.ACH_BEAM_ONLY);
				} else if (!gunScript.used_beam_weapon && !gunScript.used_blaster_weapon && gunScript.used_lightning_weapon && !gunScript.used_shield_repel) {
					AchievementsManager.SetAchievement (AchievementsManager.EAchievement.ACH_LIGHTNING_ONLY);
				}
				if (!gunScript.shield_was_hit) {
					AchievementsManager.SetAchievement (AchievementsManager.EAchievement.ACH_TAKE_NO_DAMAGE);
				}
			}

			// Completed all the goals in all systems?
			int numGoalsAchieved = ProfileManager.active_profile.CalculateTotalStars(game.Instance.m_solarsystems);
			// The total star count across all systems is passed as an absolute value; SetStat
			// turns it into an increment and ignores any drop.
			AchievementsManager.SetStat (AchievementsManager.EStat.STAT_GOALS_ACHIEVED, numGoalsAchieved);
		}
		// Ensure we store stats after win or loss
		if (Instance != null) {
			// Runs on both win and loss so stats set earlier without storing are persisted.
			Instance.StoreStats ();
		}
	}

	/// <summary>
	/// Each single award of at least ComboPointsThreshold points unlocks the combo-points
	/// achievement.
	/// </summary>
	public static void OnPointsAwarded(long points) {
		// Combo points awarded; check for achievement
		if (points >= Instance.ComboPointsThreshold) {
			AchievementsManager.SetAchievement (AchievementsManager.EAchievement.ACH_COMBO_POINTS_X);
		}
	}

	public static void OnEnemyKilled (EnemyConfig enemy) {
		// Update asteroid, evader or splitter stats
		switch (enemy.type) {
		case "Asteroid":
			AchievementsManager.IncrementStat (AchievementsManager.EStat.STAT_KILLED_ASTEROIDS, 1);
			break;
		case "Evader":
			AchievementsManager.IncrementStat (AchievementsManager.EStat.STAT_KILLED_EVADERS, 1);
			break;
		// Enemies of type "RussianDoll" count toward the splitters stat; any other type leaves
		// every stat unchanged.
		case "RussianDoll":
			AchievementsManager.IncrementStat (AchievementsManager.EStat.STAT_KILLED_SPLITTERS, 1);
			break;
		}
	}

	public static void OnComboMultiplier (float comboMultiplier) {
		// Check for Combo multiplier achievement
		if (comboMultiplier >= Instance.ComboMultiplierThreshold) {
			AchievementsManager.SetAchievement (AchievementsManager.EAchievement.ACH_COMBO_MULTIPLIER_X);
		}
	}

	/// <summary>
	/// Within one repel, projectiles add to the repelled-projectiles stat, and everything else in
	/// the list counts as repelled enemies for the simultaneous-repel achievement.
	/// </summary>
	public static void OnRepelObjects (List<enemy> enemy_list) {
		if (Instance == null || !Instance.bInitialised)
			return;

		// Update repelled projectiles stat
		int numProjectilesRepelled = 0;
		for (int i = 0; i < enemy_list.Count; ++i) {
			enemy enemyData = enemy_list [i];
			if (enemyData.settings.is_enemy_projectile) {
				numProjectilesRepelled++;
			}
		}
		if (numProjectilesRepelled > 0) {
			AchievementsManager.IncrementStat (AchievementsManager.EStat.STAT_REPELLED_PROJECTILES, numProjectilesRepelled);
		}

		// Check for simultaneous repelled enemies achievement
		int numRepelledEnemies = enemy_list.Count - numProjectilesRepelled;
		// The threshold applies to a single call, so the enemies must all be repelled together.
		if (numRepelledEnemies >= Instance.SimultaneousEnemiesRepelledThreshold) {
			AchievementsManager.SetAchievement (AchievementsManager.EAchievement.ACH_REPEL_X_ENEMIES);
		}
	}
}
