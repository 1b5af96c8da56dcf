using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WeaponTests
{
	static Touch Finger(int id, Vector2 world, TouchPhase phase)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(world.x, world.y, 0f));
		return new Touch { fingerId = id, position = new Vector2(p.x, p.y), phase = phase, tapCount = 1 };
	}

	// Fingers on the given world points, held for the frames, then lifted.
	static void Hold(int frames, params Vector2[] at)
	{
		for (int f = 0; f < frames; ++f)
		{
			Input.SetTouches(at.Select((w, i) => Finger(i, w, f == 0 ? TouchPhase.Began : TouchPhase.Stationary)).ToArray());
			Engine.Frame();
		}
		Input.SetTouches(at.Select((w, i) => Finger(i, w, TouchPhase.Ended)).ToArray());
		Engine.Frame();
		Input.SetTouches();
	}

	static void Key(KeyCode k)
	{
		Input.SetKey(k, true);
		Engine.Frame();
		Input.SetKey(k, false);
	}

	static float Ammo(WeaponType w)
	{
		float a, m;
		gun.instance.GetAmmo(w, out a, out m);
		return a;
	}

	static enemy Rock(float x, float y, float vx = 0f, float vy = 0f)
	{
		enemy e = LevelTests.Spawn("Asteroid", x, y, vx, vy);
		Engine.Frame();
		return e;
	}

	[Fact]
	public void ATapFiresABlasterShotThatBurstsOnTheEnemy()
	{
		LevelTests.PlayIdle();
		enemy rock = Rock(4f, 4f);
		Hold(1, new Vector2(4f, 4f));
		Engine.Frames(20);
		Assert.False(rock.isActiveAndEnabled);
		Assert.Equal(9f, Ammo(WeaponType.Blaster), 2);

		// A shot off the screen is freed there, even as its life ends, and does not burst.
		enemy far = Rock(19f, 4f);
		Shot(gun.instance.blaster_prefab, game.GameConfig.gun.blaster, new Vector2(19f, 4.5f), false, 0f);
		Engine.Frames(3);
		Assert.True(far.isActiveAndEnabled);
		Assert.Equal(0, Engine.exceptionCount);
	}

	// A gun's shot of the config at the point, set up before it is activated as the gun does.
	static bullet Shot(GameObject prefab, WeaponConfig config, Vector2 at, bool sub, float life)
	{
		GameObject go = Pools.Alloc(prefab);
		go.transform.position = at;
		bullet b = go.GetComponent<bullet>();
		b.m_weapon_config = config;
		b.m_sub_bullet = sub;
		b.m_life_time = life;
		b.m_strength = 1;
		go.SetActive(true);
		return b;
	}

	[Fact]
	public void ALauncherBurstsIntoMissilesThatHomeOnEnemiesEachLockingOne()
	{
		LevelTests.PlayIdle();
		MissileLauncherConfig config = game.GameConfig.gun.missiles;
		GameObject prefab = gun.instance.blaster_missile_prefab;
		// A launcher that passes through (no hit damage) bursts into missiles that hit.
		config.launcher_damage.hit_damage = 0f;
		config.num_missiles = 2;
		Shot(prefab, config, new Vector2(-4f, 2f), false, 0.5f);
		Assert.True(LevelTests.Until(() => Object.FindObjectsOfType<bullet>().Any(b => b.m_sub_bullet), 1f));
		bullet[] missiles = Object.FindObjectsOfType<bullet>().Where(b => b.m_sub_bullet).ToArray();
		Assert.Equal(2, missiles.Length);
		Assert.All(missiles, m => Assert.False(m.GetComponent<Collider2D>().isTrigger));
		foreach (bullet m in missiles) Pools.Free(m.gameObject);

		// With only receivers that are no enemy about, a missile finds nothing to home on.
		var post = new GameObject("Post");
		post.layer = LayerMask.NameToLayer("Enemy");
		post.transform.position = new Vector3(-4f, -2f, 0f);
		post.AddComponent<CircleCollider2D>().radius = 0.3f;
		post.AddComponent<DamageReceiver>();
		bullet missile = Shot(prefab, config, new Vector2(0f, 2f), true, 5f);
		LevelTests.Seconds(0.5f);
		Assert.Equal(0, Engine.exceptionCount);

		// Then it locks the enemy that comes, and gives the lock back when freed; taken again
		// from the pool, it has no lock to give back.
		enemy rock = Rock(4f, 4f);
		Assert.True(LevelTests.Until(() => rock.homing_locks == 1, 0.5f));
		Pools.Free(missile.gameObject);
		Assert.Equal(0, rock.homing_locks);
		Assert.Same(missile, Shot(prefab, config, new Vector2(0f, 2f), true, 5f));
		Pools.Free(missile.gameObject);
		Assert.Equal(0, rock.homing_locks);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void AHeldTouchWithLightningHurtsTheEnemyNearTheBolt()
	{
		LevelTests.PlayIdle();
		// The HUD's second weapon box selects lightning, as key 2 does.
		Object.FindObjectOfType<UI2HudController>().m_weapons_grid.m_objects[1].GetComponent<Button>().onClick.Invoke();
		Engine.Frame();
		Assert.Equal(WeaponType.Lightning, gun.instance.current_weapon);
		Key(KeyCode.Alpha1);
		Assert.Equal(WeaponType.Blaster, gun.instance.current_weapon);
		Key(KeyCode.Alpha2);
		Assert.Equal(WeaponType.Lightning, gun.instance.current_weapon);
		enemy carrier = LevelTests.Spawn("Carrier", 4f, 4f);
		Engine.Frame();
		Hold(30, new Vector2(4.5f, 4f));
		// 4 damage a second for half a second, one ammo a second.
		Assert.Equal(2f, carrier.health, 1);
		Assert.Equal(4.5f, Ammo(WeaponType.Lightning), 1);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void AHeldTouchChargesTheBeamWhichDischargesByItsCharge()
	{
		LevelTests.PlayIdle();
		Key(KeyCode.Alpha3);
		Assert.Equal(WeaponType.Beam, gun.instance.current_weapon);
		enemy a = LevelTests.Spawn("Carrier", 0f, 6f), b = LevelTests.Spawn("Carrier", 6f, 0f);
		Engine.Frame();
		// Half a charge, paid for on the touch: 3 per unit of charge gives 1.5.
		Hold(30, new Vector2(0f, 6f));
		Assert.Equal(2.5f, a.health, 1);
		Assert.Equal(4f, Ammo(WeaponType.Beam), 2);
		// The released beam fades from the width it reached.
		Beam beam = Object.FindObjectOfType<Beam>();
		Engine.Frames(2);
		Vector3[] quad = ((Mesh)typeof(Beam).GetField("m_mesh", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(beam)).vertices;
		Assert.InRange((quad[1] - quad[0]).magnitude, 1.9f * beam.GetThickness() * beam.m_visual_thickness_boost, 2f * beam.GetThickness() * beam.m_visual_thickness_boost);
		// A full charge discharges by itself and adds the full-charge damage: 3 + 1 kills.
		Hold(70, new Vector2(6f, 0f));
		Assert.False(b.isActiveAndEnabled);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void BelowAShotsCostTheWeakShotFiresAndAmmoRechargesAfterItsPause()
	{
		LevelTests.PlayIdle();
		enemy rock = Rock(4f, 4f);
		// A touch over the UI does not reach the gun.
		UnityEngine.EventSystems.EventSystem.pointerOverUI = true;
		Hold(1, new Vector2(4f, 4f));
		UnityEngine.EventSystems.EventSystem.pointerOverUI = false;
		Assert.Equal(10f, Ammo(WeaponType.Blaster));

		gun.instance.weapon_states[(int)WeaponType.Blaster].ammo = 0.5f;
		Engine.Frame();
		Assert.Equal(1f, gun.instance.GetComponent<SDFFader>().target_grey);   // the turret greys
		Hold(1, new Vector2(4f, 4f));
		Assert.Contains(Object.FindObjectsOfType<bullet>(), b => b.m_weapon_config == game.GameConfig.gun.weak_blaster);
		Engine.Frames(20);
		Assert.Equal(0.5f, rock.health, 3);                                      // the weak burst's damage
		float left = Ammo(WeaponType.Blaster);
		Assert.InRange(left, 0.5f, 0.6f);
		LevelTests.Seconds(0.1f);
		Assert.Equal(left, Ammo(WeaponType.Blaster));                           // half a second's pause,
		LevelTests.Seconds(0.5f);
		Assert.InRange(Ammo(WeaponType.Blaster), left + 0.6f, left + 1.1f);     // then two a second
		Assert.Equal(0f, gun.instance.GetComponent<SDFFader>().target_grey);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void ThreeFingersFireThreeLightningBolts()
	{
		LevelTests.PlayIdle();
		Key(KeyCode.Alpha2);
		enemy[] carriers = { LevelTests.Spawn("Carrier", -5f, 5f), LevelTests.Spawn("Carrier", 0f, 7f), LevelTests.Spawn("Carrier", 5f, 5f) };
		Engine.Frame();
		Hold(15, carriers.Select(c => c.position).ToArray());
		Assert.All(carriers, c => Assert.Equal(3f, c.health, 1));
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void ShieldHitsDrainItUntilItRechargesAndAHullHitCostsHealthAndClearsAround()
	{
		LevelTests.PlayIdle();
		game.Instance.invincible = false;
		LevelTests.Spawn("BigGunBullet", 0f, 4f, 0f, -6f);                      // a big gun's shell is one hit
		LevelTests.Seconds(0.3f);
		Assert.Equal(10f, gun.instance.shield);
		LevelTests.Seconds(1.5f);
		Assert.Equal(10f, gun.instance.shield);                                 // the pause,
		LevelTests.Seconds(1f);
		Assert.InRange(gun.instance.shield, 12f, 14f);                          // then five a second

		// Two hits at once empty the shield; the next enemy reaches the hull.
		LevelTests.Seconds(3f);
		Rock(0f, 4f, 0f, -6f);
		Rock(0f, -4f, 0f, 6f);
		enemy near = Rock(3.2f, 0f);
		LevelTests.Seconds(0.3f);
		Assert.Equal(0f, gun.instance.shield);
		LevelTests.Spawn("BigGunBullet", 0f, 4f, 0f, -6f);
		LevelTests.Seconds(0.5f);
		Assert.Equal(1f, gun.instance.health);
		Assert.False(near.isActiveAndEnabled);
		Assert.Equal(10f, gun.instance.shield, 1);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void SpaceOrTheAbilityBoxRepelsEnemiesAndEnemyShotsNearTheShield()
	{
		LevelTests.PlayIdle();
		enemy rock = Rock(0f, 4.6f, 0f, -1f), shot = LevelTests.Spawn("SnakeShot", -4.6f, 0f, 1f, 0f), far = Rock(8f, 0f, -1f, 0f);
		Engine.Frame();
		Key(KeyCode.Space);
		Assert.True(rock.velocity.y > 5f && rock.IsPushed());
		Assert.True(shot.velocity.x < -5f && shot.IsPushed());
		Assert.False(far.IsPushed());
		Assert.Equal(0f, gun.instance.m_shield_repel_charge);

		// Until the charge is full again, neither Space nor the HUD's ability box repels; then the
		// box does.
		LevelTests.Seconds(3f);
		Button ability = Object.FindObjectOfType<UI2HudController>().m_abilities_grid.m_objects[0].GetComponent<Button>();
		rock = Rock(0f, -4.6f, 0f, 1f);
		Key(KeyCode.Space);
		ability.onClick.Invoke();
		Engine.Frame();
		Assert.False(rock.IsPushed());
		LevelTests.Seconds(3.5f);
		rock = Rock(0f, -4.6f, 0f, 1f);
		ability.onClick.Invoke();
		Engine.Frame();
		Assert.True(rock.velocity.y < -5f && rock.IsPushed());
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void AShieldedEnemySoaksHitsAndTheWrongWeaponDoesHalfDamage()
	{
		LevelTests.PlayIdle();
		// A big gun where it stands off: a shield of 1, then a health of 3, and the beam its
		// weapon. Two blaster bursts at half damage take the shield down, the third reaches the health.
		enemy biggun = LevelTests.Spawn("BigGun", 0f, 8f);
		Engine.Frame();
		float[] shield = { 0.5f, 0f, 0f }, health = { 3f, 3f, 2.5f };
		for (int i = 0; i < 3; ++i)
		{
			Hold(1, biggun.position);
			Engine.Frames(15);
			Assert.Equal(shield[i], biggun.shield_level, 3);
			Assert.Equal(health[i], biggun.health, 3);
		}
		Assert.False(biggun.shield.GetComponent<Collider2D>().enabled);
		// Half a charge of the beam does its full 1.5.
		Key(KeyCode.Alpha3);
		Hold(30, biggun.position);
		Assert.Equal(1f, biggun.health, 1);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void TheDeathWaveKillsEveryEnemyInItsRing()
	{
		LevelTests.PlayIdle();
		enemy a = Rock(3f, 0f), b = Rock(-8f, 6f);
		game.Instance.DeathWave();
		LevelTests.Seconds(1f);
		Assert.False(a.isActiveAndEnabled);
		Assert.False(b.isActiveAndEnabled);
		Assert.Equal(0, Engine.exceptionCount);
	}

	static EnemyConfig PowerUp(string type)
	{
		EnemyConfig c = Object.Instantiate(game.Instance.GetLevel("1_3").m_waves[1].m_drops_powerup);
		c.type = type;
		return c;
	}

	[Fact]
	public void EachPowerUpDroppedAndCollectedDoesItsPart()
	{
		// The idle level with a human to save.
		World.Boot(20);
		LevelConfig level = ScriptableObject.CreateInstance<LevelConfig>();
		level.m_id = "idle";
		level.m_title = "0.0";
		level.m_waves.Add(new LevelConfig.Wave { m_enemy = ScriptableObject.CreateInstance<EnemyConfig>(), m_frequency = 0f, m_length = 600f, m_drops_powerup = PowerUp("PUHuman") });
		level.m_objectives = new[] { new LevelConfig.Objective(), new LevelConfig.Objective(), new LevelConfig.Objective() };
		LevelTests.Play(null, level);
		// Each dropped by an enemy that dies, then homing on the gun.
		string[] types = { "PUShieldBoost", "PUInfiniteAmmo", "PUSuperWeapons", "PUDiamond", "PUHuman" };
		for (int i = 0; i < types.Length; ++i)
		{
			enemy bearer = LevelTests.Spawn("Evader", 6f * Mathf.Cos(i), 6f * Mathf.Sin(i));
			bearer.drops_powerup = PowerUp(types[i]);
			bearer.Die();
		}
		enemy[] dropped = Object.FindObjectsOfType<enemy>();
		Assert.Equal(types, dropped.Select(e => e.settings.type).OrderBy(t => System.Array.IndexOf(types, t)));
		LevelTests.Seconds(4f);
		Assert.All(dropped, e => Assert.False(e.isActiveAndEnabled));
		Assert.True(gun.instance.is_shield_boosted);
		Assert.True(gun.instance.is_ammo_infinite);
		Assert.True(gun.instance.is_minigun_bossted);
		Assert.Equal(Spawner.EHumanState.Saved, game.Spawner.m_humans[0]);
		// Boosted, the shield holds full; with infinite ammo, shots take none.
		Rock(0f, 4f, 0f, -6f);
		Hold(1, new Vector2(4f, 4f));
		LevelTests.Seconds(0.3f);
		Assert.Equal(20f, gun.instance.shield);
		Assert.Equal(10f, Ammo(WeaponType.Blaster));
		Assert.Equal(0, Engine.exceptionCount);
	}
}
