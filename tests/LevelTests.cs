using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class LevelTests
{
	// Boots with a profile and starts the level as the map menu's Play does.
	internal static string Play(string id, LevelConfig level = null)
	{
		string data = World.Boot(20);
		Start(level ?? game.Instance.GetLevel(id));
		return data;
	}

	internal static void Start(LevelConfig level, bool tutorials = false)
	{
		Program.Press("PlayButton");
		if (!tutorials) GameSettings.SetTutorialsEnabled(false);  // their pauses are TutorialTests'
		game.Instance.m_requested_level = level;
		StateMachine.TopState.SpawnSubState<GameSessionState>("GameSessionState");
		Engine.Frames(2);
	}

	internal static string Menu() { GameObject m = UI2Manager.GetCurrentMenu(); return m != null ? m.name : null; }

	internal static EnemyConfig Enemy(string type)
	{
		foreach (SolarSystemConfig.Entry system in game.Instance.m_solarsystems.m_solar_systems)
			foreach (TechTreeNode node in system.m_tree.m_nodes)
				foreach (LevelConfig.Wave wave in ((LevelConfig)node.m_data).m_waves)
					for (EnemyConfig e = wave.m_enemy; e != null; e = e.child)
						if (e.type == type) return e;
		return null;
	}

	// A level of the given id that spawns nothing for ten minutes.
	internal static LevelConfig Idle(string id)
	{
		LevelConfig level = ScriptableObject.CreateInstance<LevelConfig>();
		level.m_id = id;
		level.m_title = "0.0";
		level.m_waves.Add(new LevelConfig.Wave { m_enemy = ScriptableObject.CreateInstance<EnemyConfig>(), m_frequency = 0f, m_length = 600f });
		level.m_objectives = new[] { new LevelConfig.Objective(), new LevelConfig.Objective(), new LevelConfig.Objective() };
		return level;
	}

	// The idle level, with the gun taking no damage.
	internal static void PlayIdle()
	{
		Play(null, Idle("idle"));
		game.Instance.invincible = true;
	}

	internal static enemy Spawn(string type, float x, float y, float vx = 0f, float vy = 0f)
	{
		GameObject go = game.SpawnEnemyImmediate(Enemy(type), new Vector2(x, y), 0f);
		go.GetComponent<enemy>().starting_velocity = new Vector2(vx, vy);
		go.SetActive(true);
		return go.GetComponent<enemy>();
	}

	static int Count(string type) { return Object.FindObjectsOfType<enemy>().Count(e => e.settings.type == type); }

	internal static void Seconds(float s) { Engine.Frames(Mathf.RoundToInt(s * 60f)); }

	internal static bool Until(System.Func<bool> done, float s)
	{
		for (int i = 0; i < s * 60f && !done(); ++i) Engine.Frame();
		return done();
	}

	static Vector2 ToGun(enemy e) { return -e.position.normalized; }

	static string Telemetry(int before)
	{
		for (int i = 0; i < 500 && ConfigServer.finishedLevels.Count == before; ++i) Thread.Sleep(20);
		lock (ConfigServer.finishedLevels) return ConfigServer.finishedLevels.Last();
	}

	[Fact]
	public void TouchesOnTheEnemiesWinTheFirstLevelAndTheProfileKeepsIt()
	{
		int sent = ConfigServer.finishedLevels.Count;
		string data = Play("1_1");
		Engine.Frames(5);
		enemy first = Object.FindObjectOfType<enemy>();
		Assert.True(first.is_frozen && first.sdf_setter.current_fade < 1f);  // fading in, not yet to be hit
		Assert.False(first.GetComponent<Collider2D>().enabled);
		var shot = new Dictionary<enemy, int>();
		int shots = 0;
		for (int f = 0; f < 1500 && Menu() != "LevelCompleteMenu"; ++f)
		{
			// A tap at each enemy once it has faded in: the gun fires a shot that bursts there.
			enemy target = Object.FindObjectsOfType<enemy>().FirstOrDefault(e => !e.is_frozen && (!shot.ContainsKey(e) || Time.frameCount - shot[e] > 30));
			if (target == null) { Engine.Frame(); continue; }
			shot[target] = Time.frameCount;
			++shots;
			Vector3 p = Camera.main.WorldToScreenPoint(target.position3d);
			Program.Touch(p.x, p.y, 1);
		}
		Assert.Equal("LevelCompleteMenu", Menu());
		Assert.Equal(4, shots);
		Assert.Equal(40, game.Instance.level_score);
		Assert.Equal("40", Object.FindObjectOfType<UI2HudController>().m_score_text_box.text);
		Assert.Equal(2, gun.instance.health);
		Assert.Contains("\"won\":true", Telemetry(sent));
		Assert.Equal(0, Engine.exceptionCount);

		World.Boot(10, data);
		Profile.PerLevel saved = ProfileManager.active_profile.GetOrAddLevel("1_1");
		Assert.Equal(1, saved.plays);
		Assert.Equal(1, saved.completions);
		Assert.Equal(40, saved.hi_score);
	}

	[Fact]
	public void EnemiesThatReachTheGunEndTheLevelInTheFailMenu()
	{
		int sent = ConfigServer.finishedLevels.Count;
		string data = Play("1_2");
		BGTest bg = Object.FindObjectOfType<BGTest>();
		int f = 0;
		for (; f < 3000 && gun.instance.health > 0; ++f) Engine.Frame();
		Engine.Frame();
		Assert.True(bg.m_singularity_playing);
		AudioClip gameover = Object.FindObjectOfType<SFX>().m_sound_effect_list.m_slots.First(s => s.id == ESound.GAMEPLAY_GAMEOVER_ONESHOT).effect.clips[0].sound;
		Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip == gameover);
		Engine.Frames(320);
		Assert.Equal("LevelFailMenu", Menu());
		Assert.Contains("\"won\":false", Telemetry(sent));
		Assert.Equal(0, Engine.exceptionCount);
		World.Boot(10, data);
		Assert.Equal(1, ProfileManager.active_profile.GetOrAddLevel("1_2").deaths);
	}

	static Vector2[] Layout(LevelConfig.SpawnPattern pattern, float range = 0f, long seed = 1)
	{
		var wave = new LevelConfig.Wave { m_enemy = Enemy("Asteroid"), m_pattern = pattern, m_frequency = 4f, m_arc = new Vector2(0f, 90f), m_rand_seed = seed,
			m_spawn_distance_range_override = true, m_spawn_distance_range = range };
		return game.Spawner.CalcAllEnemySpawnSettingsForWave(wave).Select(w => w.position).ToArray();
	}

	static void Near(float[] expected, Vector2[] actual)
	{
		Assert.Equal(expected.Length / 2, actual.Length);
		for (int i = 0; i < actual.Length; ++i)
			Assert.True((actual[i] - new Vector2(expected[2 * i], expected[2 * i + 1])).magnitude < 0.01f, i + ": " + actual[i]);
	}

	[Fact]
	public void WavesAreLaidOutByTheirPatterns()
	{
		World.Boot();
		// Four enemies over the arc 0..90 degrees, 9 units out (clamped to 9 high); a circle or
		// spiral of radius 3 round the arc's middle, (6.36, 6.36); a line along the top.
		float c = 9f * Mathf.Sin(Mathf.PI / 4f), d = 3f * Mathf.Sin(Mathf.PI / 4f);
		Near(new[] { 0f, 9f, 4.5f, 7.794f, 7.794f, 4.5f, 9f, 0f }, Layout(LevelConfig.SpawnPattern.LowToHigh));
		Near(new[] { 9f, 0f, 7.794f, 4.5f, 4.5f, 7.794f, 0f, 9f }, Layout(LevelConfig.SpawnPattern.HighToLow));
		Near(new[] { c, 9f, c + 3f, c, c, c - 3f, c - 3f, c }, Layout(LevelConfig.SpawnPattern.Circle, 3f));
		Near(new[] { c, 9f, c - 3f, c, c, c - 3f, c + 3f, c }, Layout(LevelConfig.SpawnPattern.Circle2, 3f));
		Near(new[] { c, c, c + 0.7071f, c + 0.7071f, c + 2f, c, c + d, c - d }, Layout(LevelConfig.SpawnPattern.Spiral, 3f));
		Near(new[] { 0f, 9f, 2f, 9f, -4f, 9f, 6f, 9f }, Layout(LevelConfig.SpawnPattern.Top, 12f));

		// Random: within the arc at the spawn distance, the same for a seed, another for another.
		Vector2[] random = Layout(LevelConfig.SpawnPattern.Random);
		Assert.All(random, p => { Assert.InRange(p.magnitude, 8.99f, 9.01f); Assert.InRange(p.x, 0f, 9f); Assert.InRange(p.y, 0f, 9f); });
		Assert.Equal(random, Layout(LevelConfig.SpawnPattern.Random));
		Assert.NotEqual(random, Layout(LevelConfig.SpawnPattern.Random, 0f, 2));

		// Each heads for the gun at the enemy's speed.
		var wave = new LevelConfig.Wave { m_enemy = Enemy("Asteroid"), m_pattern = LevelConfig.SpawnPattern.LowToHigh, m_frequency = 4f, m_arc = new Vector2(0f, 90f) };
		Assert.All(game.Spawner.CalcAllEnemySpawnSettingsForWave(wave), w => Assert.True((w.velocity + w.position.normalized * 1.5f).magnitude < 0.01f));

		// With no level, there are no waves to spawn and no humans to come.
		game.Instance.m_current_level = null;
		game.Spawner.OnBeginLevel();
		Assert.Empty(game.Spawner.m_humans);
		Assert.True(game.Spawner.UpdateSpawning(1f));
	}

	[Fact]
	public void EachEnemyMovesByItsBehaviour()
	{
		PlayIdle();
		enemy rock = Spawn("Asteroid", -12f, 6f, 1f, 0f), exploder = Spawn("Exploder", 12f, 6f), zipper = Spawn("Zipper", 0f, 8f);
		enemy evader = Spawn("Evader", -6f, -6f), orbiter = Spawn("Orbiter", 6f, -6f, 1.4142f, 1.4142f), swarmer = Spawn("Swarmer", 0f, -8f, 2f, 0f);
		Seconds(0.5f);
		Assert.Equal(new Vector2(2f, 0f), swarmer.velocity);                             // a swarmer keeps its launch for a second,
		Seconds(0.5f);
		Assert.True((rock.position - new Vector2(-11f, 6f)).magnitude < 0.05f);          // an asteroid drifts as launched,
		Assert.True(Vector2.Dot(exploder.velocity.normalized, ToGun(exploder)) > 0.99f);  // an exploder homes on the gun,
		Assert.Equal(new Vector2(0f, 8f), zipper.position);                              // a zipper waits,
		Assert.True(Vector2.Dot(evader.velocity.normalized, ToGun(evader)) > 0.99f);      // an evader with no shot near comes on,
		Assert.InRange(orbiter.velocity.magnitude, 9.99f, 10.01f);                       // an orbiter keeps its speed
		Assert.InRange(orbiter.position.magnitude, 1f, 8.4f);                            // and spirals in,
		Seconds(2.5f);
		Assert.True(Vector2.Dot(swarmer.velocity, ToGun(swarmer)) > 0f);                 // then the swarmer turns to the gun
		Assert.InRange(zipper.position.x, -10f, 10f);                                    // and the zipper has dashed down.
		Assert.InRange(zipper.position.y, 4f, 6f);
		foreach (enemy e in Object.FindObjectsOfType<enemy>()) Pools.Free(e.gameObject);

		enemy bomber = Spawn("Bomber", -9f, 7f), carrier = Spawn("Carrier", 0f, 9f), doll = Spawn("RussianDoll", 8f, 8f);
		enemy snake = Spawn("Snake", -8f, -5f, 3f, 0f), biggun = Spawn("BigGun", 0f, -9f);
		Engine.Frames(2);
		Assert.Equal(5, snake.GetComponentsInChildren<SnakeSegment>().Length);          // a snake grows its segments;
		Assert.True(Until(() => Count("Bomb") == 1, 3f));
		enemy bomb = Object.FindObjectsOfType<enemy>().First(e => e.settings.type == "Bomb");
		Assert.Equal(new Vector2(0f, -1f), bomb.velocity);                              // a bomber drops a bomb that falls
		Seconds(1.2f);
		Assert.InRange(bomb.velocity.magnitude, 3.99f, 4.01f);                          // then speeds up;
		Assert.InRange(snake.position.x, -3f, 3f);                                       // the snake goes on across, wiggling;
		Assert.InRange(snake.position.y, -6f, -4f);
		Assert.True(Until(() => Count("RussianDollSmall") == 4, 3f));                    // a big doll splits in four;
		Assert.False(doll.isActiveAndEnabled);
		Assert.True(Until(() => Count("Swarmer") == 4, 6f));                             // a carrier launches swarmers
		Assert.InRange(carrier.position.magnitude, 6.5f, 7.5f);                          // from its launch distance;
		Assert.True(Until(() => Count("BigGunBullet") > 0, 6f));                          // a big gun fires
		Assert.InRange(biggun.position.magnitude, 7f, 9f);                               // from where it stands off.
		Assert.Contains(Object.FindObjectsOfType<enemy>(), e => e.settings.type == "BigGunBullet" && e.gameObject.layer == LayerMask.NameToLayer("EnemyBullet"));
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void ACarrierPushedWhileItsSwarmersAreOutLaunchesAgainOnceAllAreGone()
	{
		PlayIdle();
		Enemy("Swarmer").swarm_speed = 0f;  // they drift to a stop, short of the gun
		enemy carrier = Spawn("Carrier", 0f, 9f);
		Assert.True(Until(() => Count("Swarmer") == 4, 6f));
		// Pushed while they are out, it starts its cycle again and launches four more.
		carrier.Pushed();
		Assert.True(Until(() => Count("Swarmer") == 8, 10f));
		foreach (enemy e in Object.FindObjectsOfType<enemy>().Where(e => e.settings.type == "Swarmer").ToArray()) Pools.Free(e.gameObject);
		// With all eight gone it retreats, comes back and launches again.
		Assert.True(Until(() => Count("Swarmer") > 0, 20f));
		Assert.Equal(0, Engine.exceptionCount);
	}

	class BlastReceiver : DamageReceiver
	{
		public GameObject hit;
		public Vector2 push;
		protected override bool OnDamage(GameObject attacker, GameObject collider, Vector2 source, Vector2 blast, float amount, WeaponType weapon, float shield_scale)
		{
			hit = collider;
			push = blast;
			return false;
		}
	}

	static BlastReceiver Receiver(string name, float x, float y, int colliders)
	{
		var go = new GameObject(name);
		go.transform.position = new Vector3(x, y, 0f);
		for (int i = 0; i < colliders; ++i)
		{
			var part = new GameObject(name + i);
			part.layer = LayerMask.NameToLayer("Enemy");
			part.transform.SetParent(go.transform, false);
			part.AddComponent<CircleCollider2D>().radius = 0.3f;
		}
		return go.AddComponent<BlastReceiver>();
	}

	[Fact]
	public void ABlastDeathHurtsByDistanceAndHitsTheGunOnlyWhenItReachesIt()
	{
		PlayIdle();
		BlastReceiver a = Receiver("A", 10f, 2f, 2);
		enemy exploder = Spawn("Exploder", 10f, 0f);
		BlastReceiver b = Receiver("B", 12f, 1f, 1);
		enemy doll = Spawn("RussianDoll", 10f, -3.5f);
		game.Instance.invincible = false;
		game.Instance.multiplier = 3;
		Engine.Frame();
		exploder.Die();
		// Each receiver is hurt for its own distance (3.5 out of 2..4: 2 to 1 damage gives 1.25),
		// pushed away from the blast, and told of its own collider.
		Assert.Equal(0.75f, doll.health, 3);
		Assert.Same(b.gameObject, b.hit);
		Assert.True((b.push - new Vector2(2f, 1f).normalized * 15f).magnitude < 0.01f);
		// The gun was out of the blast: no hit, the multiplier stays.
		Assert.Equal(3, game.Instance.multiplier);
		Assert.False(gun.instance.shield_was_hit);

		// One that bursts on the shield hits it.
		exploder = Spawn("Exploder", 0f, 3.2f);
		Engine.Frame();
		exploder.Die();
		Assert.Equal(1, game.Instance.multiplier);
		Assert.True(gun.instance.shield < 20f);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void PooledEnemiesComeBackAfresh()
	{
		PlayIdle();
		// A snake's freed tail hands the tail end to the segment before it, which can be hit.
		enemy snake = Spawn("Snake", -10f, 3f, 0.5f, 0f);
		Seconds(0.2f);
		SnakeSegment tail = snake.GetComponentsInChildren<SnakeSegment>().Single(s => s.m_child_segment == null);
		SnakeSegment before = tail.m_parent_segment;
		tail.GetComponent<DamageReceiver>().Damage(null, tail.gameObject, tail.transform.position, Vector2.zero, 1f, WeaponType.Blaster, 1f);
		Assert.False(tail.gameObject.activeSelf);
		Seconds(0.2f);
		Assert.Null(before.m_child_segment);
		Assert.True(before.m_collider.enabled);
		before.GetComponent<DamageReceiver>().Damage(null, before.gameObject, before.transform.position, Vector2.zero, 1f, WeaponType.Blaster, 1f);
		Assert.Equal(3f, snake.health);
		Pools.Free(snake.gameObject);
		Assert.Same(snake, Spawn("Snake", -10f, 3f, 0.5f, 0f));
		Engine.Frames(2);
		Assert.Equal(5, snake.GetComponentsInChildren<SnakeSegment>().Distinct().Count());

		// A big doll taken again from the pool waits its split time anew.
		enemy doll = Spawn("RussianDoll", -8f, 8f);
		Seconds(1f);
		Pools.Free(doll.gameObject);
		Assert.Same(doll, Spawn("RussianDoll", -8f, 8f));
		Seconds(2.5f);
		Assert.True(doll.isActiveAndEnabled);
		Assert.Equal(0, Count("RussianDollSmall"));

		// A reflected bomb turns bullet, but comes back from the pool an enemy, which evaders
		// near it take for one.
		enemy bomb = Spawn("Bomb", 10f, 5f, 0f, -1f);
		Engine.Frame();
		bomb.Pushed();
		Engine.Frame();
		Assert.Equal(LayerMask.NameToLayer("Bullet"), bomb.gameObject.layer);
		Pools.Free(bomb.gameObject);
		Assert.Same(bomb, Spawn("Bomb", 10f, 5f, 0f, -1f));
		Assert.Equal(LayerMask.NameToLayer("Enemy"), bomb.gameObject.layer);
		Spawn("Evader", 11f, 5f);
		Engine.Frames(10);
		Assert.Equal(0, Engine.exceptionCount);
	}
}
