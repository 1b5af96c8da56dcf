/*
 * Tests for scoring, combos, goals, shields and pooled effects, each run by stepping the engine a
 * frame at a time. Tap turns a world point into screen pixels and touches there. Rock spawns an
 * asteroid, and Kill deals one heavy hit through the enemy's DamageReceiver. Begin and End write
 * new goals into the current level, then run the objective tracker's BeginLevel and EndLevel
 * around a stretch of play. Every test ends by checking that the engine caught no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScoreTests
{
	/// <summary>
	/// Projects the world point at z = 0 through the main camera, so the touch lands where the
	/// player would tap to hit that spot.
	/// </summary>
	static void Tap(Vector2 world)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(world.x, world.y, 0f));
		Program.Touch(p.x, p.y, 1);
	}

	static enemy Rock(float x, float y)
	{
		return LevelTests.Spawn("Asteroid", x, y);
	}

	/// <summary>
	/// 100 damage is the blow these tests use to destroy a spawned enemy outright. The weapon
	/// defaults to the blaster, so goals and combos filtered by weapon see a blaster kill unless
	/// another weapon is passed.
	/// </summary>
	static void Kill(enemy e, WeaponType weapon = WeaponType.Blaster)
	{
		e.GetComponent<DamageReceiver>().Damage(null, e.gameObject, e.position, Vector2.zero, 100f, weapon, 1f);
	}

	[Fact]
	public void ThreeKillsCloseTogetherLandAsOneCombo()
	{
		LevelTests.PlayIdle();
		Rock(4f, 4f);
		Rock(4.6f, 4f);
		Rock(4f, 4.6f);
		// One frame so the three rocks are live before the tap.
		Engine.Frame();
		// One tap among three rocks that sit 0.6 apart; ten frames later all of them are gone.
		Tap(new Vector2(4.2f, 4.2f));
		Engine.Frames(10);
		Assert.Equal(0, Object.FindObjectsOfType<enemy>().Length);
		// Kills first leave combo dots, and the score stays at 0 until the combo settles.
		Assert.Equal(3, Object.FindObjectsOfType<ComboDot>().Length);
		Assert.Equal(0, game.Instance.level_score);
		LevelTests.Seconds(0.6f);
		// Three enemies reach the first combo level: 30 points times 2.
		Assert.Equal(60, game.Instance.level_score);
		ComboScoreText text = Object.FindObjectsOfType<ComboScoreText>().Single();
		// The score text shows the base (3 kills × 10) and the combo level, and the total text
		// shows the product.
		Assert.Equal("30x2", text.m_score_text.text);
		Assert.Equal("60", text.m_total_text.text);
		Assert.Empty(Object.FindObjectsOfType<ComboDot>());
		Engine.Frames(2);
		// The HUD's score box takes the new total a couple of frames after the combo pays out.
		Assert.Equal("60", Object.FindObjectOfType<UI2HudController>().m_score_text_box.text);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void AnEncryptedValueNeverWrittenReadsZero()
	{
		Assert.Equal(0L, new Utils.EncryptedInt64().Read());
	}

	[Fact]
	public void WinningALevelWithItsKillGoalMetSavesTheStar()
	{
		// Play returns the data folder, which is booted again below so the star has to be read
		// back from the saved profile.
		string data = LevelTests.Play("1_1");
		var shot = new Dictionary<enemy, int>();
		// Gives up after 1500 passes. Frozen enemies are skipped, and an enemy is shot again only
		// 30 frames after its last shot, so shots already in flight are not wasted on it.
		for (int f = 0; f < 1500 && LevelTests.Menu() != "LevelCompleteMenu"; ++f)
		{
			enemy target = Object.FindObjectsOfType<enemy>().FirstOrDefault(e => !e.is_frozen && (!shot.ContainsKey(e) || Time.frameCount - shot[e] > 30));
			// With nothing to shoot a frame passes, so time still moves while the loop waits for
			// new enemies.
			if (target == null) { Engine.Frame(); continue; }
			shot[target] = Time.frameCount;
			Tap(target.position);
		}
		Assert.Equal("LevelCompleteMenu", LevelTests.Menu());
		Assert.Equal(3, game.ObjectiveTracker.stars_awarded);

		// Booting again on the same data shows the objective and stars were written to disk and
		// are not only held in memory.
		World.Boot(10, data);
		Profile.PerLevel saved = ProfileManager.active_profile.GetOrAddLevel("1_1");
		Assert.True(saved.IsObjectiveComplete(2));   // every enemy killed
		Assert.Equal(3, ProfileManager.active_profile.CalculateTotalStars(game.Instance.m_solarsystems));
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void LeavingALevelThroughThePauseMenuMeetsNoGoal()
	{
		LevelTests.Play("1_1");
		Engine.Frames(20);
		// The key command opens the pause menu, whose exit button leaves the level.
		Program.Run(new[] { "key", "Escape" });
		Engine.Frames(20);
		Assert.Equal("clicked ExitButton", Program.Press("ExitButton"));
		Assert.Equal(new[] { false, false, false }, new[] { 0, 1, 2 }.Select(i => ProfileManager.active_profile.GetOrAddLevel("1_1").IsObjectiveComplete(i)));
		Assert.Equal(0, game.ObjectiveTracker.stars_awarded);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void ShieldsAbsorbAndRechargeAndTheWrongWeaponDoesLess()
	{
		LevelTests.PlayIdle();
		// The config is copied so the changes below leave the shared asteroid config as it was.
		EnemyConfig c = Object.Instantiate(LevelTests.Enemy("Asteroid"));
		c.health = 2f;
		c.max_shield = 1f;
		c.shield_recharge_pause = 0.5f;
		c.shield_recharge_rate = 2f;
		c.vulnerable_weapon = WeaponType.Lightning;
		GameObject go = game.SpawnEnemyImmediate(c, new Vector2(4f, 4f), 0f);
		enemy e = go.GetComponent<enemy>();
		// The spawned enemy is given a shield object with a collider before it is switched on.
		e.shield = new GameObject("EnemyShield");
		e.shield.AddComponent<CircleCollider2D>();
		go.SetActive(true);
		Engine.Frame();
		DamageReceiver receiver = go.GetComponent<DamageReceiver>();
		// Lightning: the shield takes 1 of 1.5, the hull the rest.
		Assert.False(receiver.Damage(null, go, e.position, Vector2.zero, 1.5f, WeaponType.Lightning, 1f));
		Assert.Equal(0f, e.shield_level);
		Assert.Equal(1.5f, e.health, 3);
		// Another weapon does half.
		receiver.Damage(null, go, e.position, Vector2.zero, 1f, WeaponType.Blaster, 1f);
		Assert.Equal(1f, e.health, 3);
		// The recharge pause is 0.5 s, so at 0.4 s the shield is still empty. At 1.0 s the pause
		// is over and 0.5 s at rate 2 has refilled it to 1.
		LevelTests.Seconds(0.4f);
		Assert.Equal(0f, e.shield_level);
		LevelTests.Seconds(0.6f);
		Assert.Equal(1f, e.shield_level);
		// A kill goes to the combo.
		Assert.True(receiver.Damage(null, go, e.position, Vector2.zero, 10f, WeaponType.Lightning, 1f));
		Assert.Single(Object.FindObjectsOfType<ComboDot>());
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void KillsWithinTheRadiusMergeAndAGunHitResetsTheMultiplier()
	{
		LevelTests.PlayIdle();
		// a, b and c are 2.5 apart and chain; d is 7 from c, so it stands alone.
		enemy a = Rock(-6f, 6f), b = Rock(-3.5f, 6f), c = Rock(-1f, 6f), d = Rock(6f, 6f);
		Engine.Frame();
		Kill(a);
		Kill(b);
		Kill(c, WeaponType.Lightning);   // a, b, c chain: 30 x 2
		Kill(d);                          // alone: 10
		LevelTests.Seconds(1f);
		// 30 × 2 for the chain plus 10 for d gives 70.
		Assert.Equal(70, game.Instance.level_score);

		// With invincibility off, a rock dropped onto the gun hits it, and that hit must knock the
		// multiplier from 3 back to 1.
		game.Instance.invincible = false;
		game.Instance.multiplier = 3;
		LevelTests.Spawn("Asteroid", 0f, 4f, 0f, -6f);
		LevelTests.Seconds(0.3f);
		Assert.Equal(1, game.Instance.multiplier);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void AnEnemyBurstsIntoAnEffectFromThePoolThatGoesBackWhenItsParticlesStopAndAHitShakesTheCamera()
	{
		LevelTests.PlayIdle();
		Vector3 rest = Camera.main.transform.position;
		// Two rocks killed at once burst where they die, each burst's sound panned by its x.
		Kill(Rock(6f, 4f));
		Kill(Rock(-6f, 4f));
		Effect[] bursts = Object.FindObjectsOfType<Effect>();
		// Ordered by x because FindObjectsOfType gives no fixed order.
		Assert.Equal(new[] { new Vector3(6f, 4f, 0f), new Vector3(-6f, 4f, 0f) }, bursts.Select(b => b.transform.position).OrderByDescending(p => p.x));
		// A deferred query: it runs again when Single is called below, and then sees whichever
		// sources are playing at that moment.
		IEnumerable<AudioSource> sounds = Object.FindObjectOfType<SFX>().GetComponents<AudioSource>().Where(s => s.isPlaying && s.clip == bursts[0].m_audio_clips[0]);
		// Pan is the burst's x times the pan width multiplier, so the bursts at x 6 and x -6 pan
		// opposite ways.
		Assert.Equal(new[] { 6f * SoundEffectConfig.s_pan_width_multipler, -6f * SoundEffectConfig.s_pan_width_multipler }, sounds.Select(s => s.panStereo).OrderByDescending(p => p));
		Engine.Frames(5);
		// Kills alone leave the camera at rest.
		Assert.Equal(rest, Camera.main.transform.position);
		LevelTests.Seconds(1.5f);
		// Once their particles stop, both bursts switch off, which hands them back to the pool.
		Assert.All(bursts, b => Assert.False(b.gameObject.activeSelf));
		Kill(Rock(2f, 3f));
		// The next burst is one of the two pooled ones, reused rather than newly made.
		Assert.Contains(Object.FindObjectOfType<Effect>(), bursts);
		// The idle source taken again sounds panned by this burst's x, not by its first.
		Assert.Equal(2f * SoundEffectConfig.s_pan_width_multipler, sounds.Single().panStereo);

		// A rock crashing into the shield shakes the camera until the shake has run out.
		LevelTests.Spawn("Asteroid", 0f, 4f, 0f, -6f);
		LevelTests.Seconds(0.3f);
		// Mid-shake the camera is off its rest position; a second later it is back exactly.
		Assert.NotEqual(rest, Camera.main.transform.position);
		LevelTests.Seconds(1f);
		Assert.Equal(rest, Camera.main.transform.position);
		Assert.Equal(0, Engine.exceptionCount);
	}

	/// <summary>
	/// Left at their defaults, the weapon is Invalid and the enemy filter null; the goals below
	/// built this way count any weapon or enemy.
	/// </summary>
	static LevelConfig.Objective Goal(LevelConfig.ObjectiveType type, int count, WeaponType weapon = WeaponType.Invalid, string enemy = null)
	{
		return new LevelConfig.Objective { m_type = type, m_count = count, m_weapon_filter = weapon, m_enemy_filter = enemy != null ? LevelTests.Enemy(enemy) : null };
	}

	// The level's goals as BeginLevel reads them, under another level id.
	static ObjectiveTracker.ObjectiveCounter[] Begin(string id, params LevelConfig.Objective[] goals)
	{
		game.CurrentLevel.m_id = id;
		game.CurrentLevel.m_objectives = goals;
		game.ObjectiveTracker.BeginLevel();
		// Returns the tracker's own counter array, so the states read later are live.
		return game.ObjectiveTracker.counters;
	}

	static ObjectiveTracker.State[] End()
	{
		game.ObjectiveTracker.EndLevel(true);
		// Reads each goal's final state after EndLevel has settled the ones still open.
		return game.ObjectiveTracker.counters.Select(c => c.m_state).ToArray();
	}

	[Fact]
	public void GoalsCountWhatTheyAskForAndGiveTheirStarsOnce()
	{
		LevelTests.PlayIdle();
		// Anonymous objects keep the long enum names short in the assertions.
		var T = new { Kills = LevelConfig.ObjectiveType.TotalKills, Hits = LevelConfig.ObjectiveType.MaxHits, Only = LevelConfig.ObjectiveType.RestrictWeapon,
			Score = LevelConfig.ObjectiveType.Score, Combo = LevelConfig.ObjectiveType.Combo, Rescues = LevelConfig.ObjectiveType.MinRescues, Together = LevelConfig.ObjectiveType.SimultaneousKills };
		var S = new { Ok = ObjectiveTracker.State.Success, Fail = ObjectiveTracker.State.Fail, Open = ObjectiveTracker.State.Normal };

		// Kills with both filters; one weapon only; hits.
		var goals = Begin("a", Goal(T.Kills, 2, WeaponType.Lightning, "Asteroid"), Goal(T.Only, 0, WeaponType.Lightning), Goal(T.Hits, 2));
		Kill(Rock(-6f, 6f));
		Kill(LevelTests.Spawn("Zipper", 6f, 6f), WeaponType.Lightning);
		Kill(Rock(6f, -6f), WeaponType.Lightning);
		// Of the three kills so far only the lightning asteroid matches both filters: the blaster
		// rock misses the weapon filter and the zipper misses the enemy filter.
		Assert.Equal(1, goals[0].m_counter);
		Kill(Rock(-6f, -6f), WeaponType.Lightning);
		game.Instance.invincible = false;
		LevelTests.Spawn("Asteroid", 0f, 4f, 0f, -6f);
		LevelTests.Seconds(0.3f);
		// The hit count goal stays open after one hit and is settled only at the end.
		Assert.Equal(new[] { S.Ok, S.Open, S.Open }, goals.Select(g => g.m_state));
		Tap(new Vector2(0f, 8f));                  // the blaster
		// A blaster shot fails the lightning-only goal at once.
		Assert.Equal(S.Fail, goals[1].m_state);
		Assert.Equal(new[] { S.Ok, S.Fail, S.Ok }, End());
		// The kill goal and the hit goal succeed, so 2 stars.
		Assert.Equal(2, game.ObjectiveTracker.stars_awarded);
		// Met again, goals give no second star; one met for the first time does.
		Begin("a", Goal(T.Kills, 1), Goal(T.Only, 0, WeaponType.Lightning), Goal(T.Hits, 2));
		Kill(Rock(6f, 6f), WeaponType.Lightning);
		Assert.Equal(new[] { S.Ok, S.Ok, S.Ok }, End());
		Assert.Equal(1, game.ObjectiveTracker.stars_awarded);
		// Lets pending combos pay out so the score read next is settled.
		LevelTests.Seconds(1f);

		// Points; a combo with a weapon; rescues.
		long score = game.Instance.level_score;
		goals = Begin("b", Goal(T.Score, (int)score + 60), Goal(T.Combo, 2, WeaponType.Beam), Goal(T.Rescues, 1));
		Kill(Rock(-6f, 6f));
		Kill(Rock(-5f, 6f));
		LevelTests.Seconds(1f);
		// Each pair of kills scores 20 × 2 = 40, so after the first pair the score is only +40 of
		// the +60 needed. The combo goal is open too, because no kill was by beam.
		Assert.Equal(new[] { S.Open, S.Open, S.Open }, goals.Select(g => g.m_state));
		Kill(Rock(-6f, 6f));
		Kill(Rock(-5f, 6f), WeaponType.Beam);
		LevelTests.Seconds(1f);
		// The second pair, ended with a beam kill, adds another 40, for +80 in all.
		Assert.Equal(score + 80, game.Instance.level_score);
		// No human was rescued, so the rescue goal fails.
		Assert.Equal(new[] { S.Ok, S.Ok, S.Fail }, End());
		Assert.Equal(2, game.ObjectiveTracker.stars_awarded);

		// Simultaneous kills of an enemy with a weapon: asteroids by the blaster beside zippers by
		// lightning are not two asteroids by lightning.
		goals = Begin("c", Goal(T.Together, 2, WeaponType.Lightning, "Asteroid"), Goal(T.Hits, 5), Goal(T.Hits, 5));
		Kill(Rock(-6f, 6f));
		Kill(Rock(-5f, 6f));
		Kill(LevelTests.Spawn("Zipper", -6f, 5f), WeaponType.Lightning);
		Kill(LevelTests.Spawn("Zipper", -5f, 5f), WeaponType.Lightning);
		LevelTests.Seconds(1f);
		// Two asteroids died by the blaster and two zippers by lightning, so no asteroid pair by
		// lightning yet.
		Assert.Equal(S.Open, goals[0].m_state);
		Kill(Rock(6f, 6f), WeaponType.Lightning);
		Kill(Rock(5f, 6f), WeaponType.Lightning);
		LevelTests.Seconds(1f);
		Assert.Equal(S.Ok, goals[0].m_state);
		Assert.Equal(2, goals[0].m_counter);
		Assert.Equal(0, Engine.exceptionCount);
	}
}
