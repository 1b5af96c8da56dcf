using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BossTests
{
	static enemy Find(string type) { return UnityEngine.Object.FindObjectsOfType<enemy>().FirstOrDefault(e => e.settings.type == type); }

	// Starts the level as the map menu's Play does, with the gun taking no damage, and waits for its boss.
	static enemy Play(string type, string level = null)
	{
		World.Boot(20);
		LevelTests.Start(level != null ? game.Instance.GetLevel(level) : Scenes.BossLevel("boss", Scenes.Boss(type)));
		game.Instance.invincible = true;
		Assert.True(LevelTests.Until(() => Find(type) != null, 2f));
		return Find(type);
	}

	static bool OnScreen(Vector3 p) { Vector3 v = Camera.main.WorldToViewportPoint(p); return v.x > 0f && v.x < 1f && v.y > 0f && v.y < 1f; }

	// Every tenth frame, one shot at each weak point on screen whose collider is on, with the weapon its part takes.
	static void Fight(enemy boss, Func<DamageReceiver, WeaponType> weapon, Action each_frame, float seconds)
	{
		for (int f = 0; f < seconds * 60f && boss.isActiveAndEnabled; ++f)
		{
			if (f % 10 == 0)
				foreach (DamageReceiver r in boss.GetComponentsInChildren<DamageReceiver>())
					if (r.GetComponentsInChildren<Collider2D>().Any(c => c.enabled) && OnScreen(r.transform.position))
						r.Damage(null, r.gameObject, r.transform.position, Vector2.zero, 1f, weapon(r), 1f);
			each_frame();
			Engine.Frame();
			Assert.True(Engine.exceptionCount == 0, "" + Engine.lastException);
		}
	}

	static void BarShows(enemy boss)
	{
		LevelTests.Seconds(0.5f);
		Assert.True(UI2BossHealthBox.instance.m_on_screen);
		Assert.Same(boss.gameObject, UI2BossHealthBox.instance.m_active_boss);
	}

	static void LevelWon()
	{
		Assert.Equal(0f, UI2BossHealthBox.instance.m_boss_current_health);
		Assert.True(LevelTests.Until(() => LevelTests.Menu() == "LevelCompleteMenu", 30f));
		Assert.True(game.Instance.level_score > 0);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void TheOrbiterOfTheFirstSystemsBossLevelFallsToBlasterOnItsRingsAndBeamOnItsEye()
	{
		enemy boss = Play("BossOrbiter", "1_10");
		Assert.True(game.CurrentLevel.m_is_boss);
		BossOrbiter orbiter = boss.GetComponent<BossOrbiter>();
		BarShows(boss);
		var stages = new List<BossOrbiter.EStage>();
		Fight(boss, r => r is BossOrbiterEyeDamageReceiver ? WeaponType.Beam : WeaponType.Blaster,
			() => { if (!stages.Contains(orbiter.m_stage)) stages.Add(orbiter.m_stage); }, 60f);
		Assert.Equal(new[] { BossOrbiter.EStage.Appear, BossOrbiter.EStage.PhasePart1, BossOrbiter.EStage.PhasePart2, BossOrbiter.EStage.WaitToDie, BossOrbiter.EStage.Killed }, stages);
		Assert.False(boss.isActiveAndEnabled);
		LevelWon();
		Assert.True(AchievementTests.Achieved(AchievementsManager.EAchievement.ACH_COMPLETE_SYSTEM_1));
	}

	[Fact]
	public void RetriedAfterItsWinTheOrbiterComesBackFromThePoolAndFightsAgainFromItsFirstStage()
	{
		enemy boss = Play("BossOrbiter", "1_10");
		BossOrbiter orbiter = boss.GetComponent<BossOrbiter>();
		Func<DamageReceiver, WeaponType> weapon = r => r is BossOrbiterEyeDamageReceiver ? WeaponType.Beam : WeaponType.Blaster;
		Fight(boss, weapon, () => { }, 60f);
		LevelWon();
		Assert.True(Program.Click("LevelCompleteMenu", "OnRetryClick"));
		Engine.Frames(5);
		Assert.True(Program.Click("LevelStartMenu", "OnStartClicked"));
		Assert.True(LevelTests.Until(() => boss.isActiveAndEnabled, 2f));
		var stages = new List<BossOrbiter.EStage>();
		Fight(boss, weapon, () => { if (!stages.Contains(orbiter.m_stage)) stages.Add(orbiter.m_stage); }, 60f);
		Assert.Equal(new[] { BossOrbiter.EStage.Appear, BossOrbiter.EStage.PhasePart1, BossOrbiter.EStage.PhasePart2, BossOrbiter.EStage.WaitToDie, BossOrbiter.EStage.Killed }, stages);
		LevelWon();
	}

	[Fact]
	public void TheBigGunFallsToBlasterOnItsWingsAndLightningOnItsSmallTargets()
	{
		enemy boss = Play("BossBigGun", "2_10");
		BossBigGun big = boss.GetComponent<BossBigGun>();
		BarShows(boss);
		var stages = new List<BossBigGun.EStage>();
		bool orbs = false, collected = false;
		Fight(boss, r => r is BossBigGunSmallTargetDamageReceiver && collected ? WeaponType.Lightning : WeaponType.Blaster,
			() =>
			{
				if (!stages.Contains(big.m_stage)) stages.Add(big.m_stage);
				// Orbs fly in, and those that reach the body fill its ammo.
				orbs |= Find("BossBigGunOrb") != null;
				collected |= big.m_ammo_fill.transform.localScale.y > 0f;
			}, 90f);
		Assert.Equal(new[] { BossBigGun.EStage.Appear, BossBigGun.EStage.PhasePart1, BossBigGun.EStage.PhasePart2, BossBigGun.EStage.WaitToDie, BossBigGun.EStage.Killed }, stages);
		Assert.True(orbs && collected);
		LevelWon();
	}

	[Fact]
	public void TheShooterFallsToBlasterOnItsHitPointsAndItsOwnBulletsOnItsShield()
	{
		enemy boss = Play("BossShooter", "3_10");
		BossShooter shooter = boss.GetComponent<BossShooter>();
		DamageReceiver shield = boss.shield.GetComponent<DamageReceiver>();
		BarShows(boss);
		var stages = new List<BossShooter.EStage>();
		Fight(boss, r => WeaponType.Blaster, () =>
		{
			if (!stages.Contains(shooter.m_stage)) stages.Add(shooter.m_stage);
			// A strong bullet pushed back by the gun's shield flies into the boss's shield.
			enemy bullet = Find("BossBullet");
			if (bullet != null && boss.shield.GetComponent<Collider2D>().enabled)
			{
				shield.Damage(bullet.gameObject, boss.shield, bullet.position, Vector2.zero, 1f, WeaponType.Invalid, 1f);
				bullet.Die();
			}
		}, 120f);
		foreach (BossShooter.EStage s in new[] { BossShooter.EStage.Phase1_Moving, BossShooter.EStage.Phase2_Shield_Up,
			BossShooter.EStage.Phase2_Fold_Guns, BossShooter.EStage.Phase2_Fire, BossShooter.EStage.Phase2_ShieldDown, BossShooter.EStage.Phase3_WaitToDie, BossShooter.EStage.Killed })
			Assert.Contains(s, stages);
		Assert.Equal(1, shooter.m_current_round);
		LevelWon();
	}

	// The idle level, with the three bosses in it.
	static void PlayIdle(out BossOrbiter orbiter, out BossBigGun big, out BossShooter shooter)
	{
		LevelTests.PlayIdle();
		orbiter = Spawn<BossOrbiter>(-6f);
		big = Spawn<BossBigGun>(0f);
		shooter = Spawn<BossShooter>(6f);
		Engine.Frames(2);
	}

	static T Spawn<T>(float x) where T : Component
	{
		GameObject go = game.SpawnEnemyImmediate(Scenes.Boss(typeof(T).Name), new Vector2(x, 6f), 0f);
		go.SetActive(true);
		return go.GetComponent<T>();
	}

	static void Hit(Component part, float amount, WeaponType weapon, float shield_scale = 1f, GameObject attacker = null)
	{
		part.GetComponent<DamageReceiver>().Damage(attacker, part.gameObject, part.transform.position, Vector2.zero, amount, weapon, shield_scale);
	}

	[Fact]
	public void EachWeakPointTakesFullDamageOnlyFromItsWeaponAndScoresOnlyBlasterHits()
	{
		BossOrbiter orbiter; BossBigGun big; BossShooter shooter;
		PlayIdle(out orbiter, out big, out shooter);
		int dots = UnityEngine.Object.FindObjectsOfType<ComboDot>().Length;
		BossOrbiterTarget ring = orbiter.m_targets[0];
		Hit(ring, 0.5f, WeaponType.Blaster);
		Hit(ring, 1f, WeaponType.Beam);
		Assert.Equal(0.4f, ring.m_health, 3);
		BossOrbiterEye eye = orbiter.m_eye;
		Hit(eye, 0.5f, WeaponType.Beam);
		Hit(eye, 1f, WeaponType.Blaster);
		Assert.Equal(0.4f, eye.m_health, 3);
		BossBigGunSmallTarget small = big.m_small_targets[0];
		Hit(small, 1f, WeaponType.Lightning);
		Hit(small, 10f, WeaponType.Blaster);
		Assert.Equal(4f, small.m_health, 3);
		BossBigGunWingTarget wing = big.m_wing_targets[0];
		wing.m_shield_level = 0f;
		Hit(wing, 0.5f, WeaponType.Blaster);
		Hit(wing, 1f, WeaponType.Lightning);
		Assert.Equal(0.4f, wing.m_health, 3);
		BossShooterHitPoint point = shooter.GetComponentInChildren<BossShooterHitPoint>();
		Hit(point, 0.5f, WeaponType.Blaster);
		Hit(point, 1f, WeaponType.Beam);
		Assert.Equal(0.4f, point.m_health, 3);
		// Five blaster hits, five points on their way to the score.
		Assert.Equal(dots + 5, UnityEngine.Object.FindObjectsOfType<ComboDot>().Length);
		// The small targets smoke with their own smoke, the wings with theirs.
		Assert.All(big.m_small_targets, t => Assert.Equal("SmallTargetSmoke", t.m_death_smoke.name));
		Assert.All(big.m_wing_targets, t => Assert.Equal("WingTargetSmoke", t.m_death_smoke.name));
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void AShootersSideTakesItsParentForBodyAndKeepsItsGunsRestPointWhenEnabledAgain()
	{
		BossOrbiter orbiter; BossBigGun big; BossShooter shooter;
		PlayIdle(out orbiter, out big, out shooter);
		// A side enabled again with its gun folded keeps the unfolded attach point it folds from.
		BossShooterSide side = shooter.m_sides[0];
		Vector3 rest = side.m_bodyspace_initial_gun_attach_pos;
		side.m_gun_fold_interpolator = 1f;
		Engine.Frames(2);
		side.gameObject.SetActive(false);
		side.gameObject.SetActive(true);
		Assert.Equal(rest, side.m_bodyspace_initial_gun_attach_pos);
		// A side with no body set takes its parent.
		GameObject copy = (GameObject)UnityEngine.Object.Instantiate(shooter.m_side_template, shooter.transform, false);
		copy.GetComponent<BossShooterSide>().m_body = null;
		copy.SetActive(true);
		Assert.Same(shooter.gameObject, copy.GetComponent<BossShooterSide>().m_body);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void ShieldsSoakHitsRechargeByTheSecondAndTheShootersBreaksOnlyToItsOwnBullets()
	{
		BossOrbiter orbiter; BossBigGun big; BossShooter shooter;
		PlayIdle(out orbiter, out big, out shooter);
		// A wing's shield takes hits at the weapon's shield scale; none at scale 0, and while it is
		// up nothing reaches the target; what is left of the hit that breaks it does.
		BossBigGunWingTarget wing = big.m_wing_targets[0];
		big.m_wing_target_shield_recharge_rate = 0.5f;
		wing.m_shield_level = 1f;
		Hit(wing, 1f, WeaponType.Blaster, 0f);
		Hit(wing, 1.5f, WeaponType.Blaster, 0.5f);
		Assert.Equal(0.25f, wing.m_shield_level, 3);
		Assert.Equal(1f, wing.m_health);
		Hit(wing, 1f, WeaponType.Blaster);
		Assert.Equal(0f, wing.m_shield_level);
		Assert.Equal(0.25f, wing.m_health, 3);
		// It comes back after its pause (2 s) at its rate per second, whatever the frame rate.
		LevelTests.Seconds(1.9f);
		Assert.Equal(0f, wing.m_shield_level);
		LevelTests.Seconds(1.1f);
		Assert.InRange(wing.m_shield_level, 0.48f, 0.52f);

		// The shooter's shield takes no harm from the gun's shots, only from its own strong
		// bullets: three of them break it and the round goes on.
		enemy body = shooter.GetComponent<enemy>();
		shooter.ChangeStage(BossShooter.EStage.Phase2_Shield_Up);
		Assert.Equal(6f, body.shield_level);
		Hit(body.shield.transform, 10f, WeaponType.Blaster, 1f, new GameObject("Blaster"));
		Hit(body.shield.transform, 10f, WeaponType.Invalid);
		Assert.Equal(6f, body.shield_level);
		GameObject own = new GameObject("BossBullet");
		Hit(body.shield.transform, 1f, WeaponType.Invalid, 1f, own);
		Hit(body.shield.transform, 1f, WeaponType.Invalid, 1f, own);
		Assert.Equal(2f, body.shield_level);
		Hit(body.shield.transform, 1f, WeaponType.Invalid, 1f, own);
		Assert.Equal(0f, body.shield_level);
		Assert.Equal(BossShooter.EStage.Phase2_ShieldDown, shooter.m_stage);

		// The bar goes once the boss it shows is back in the pool.
		Assert.True(UI2BossHealthBox.instance.m_on_screen);
		foreach (MonoBehaviour boss in new MonoBehaviour[] { orbiter, big, shooter })
			Pools.Free(boss.gameObject);
		Engine.Frames(2);
		Assert.False(UI2BossHealthBox.instance.m_on_screen);
		Assert.Equal(0, Engine.exceptionCount);
	}
}
