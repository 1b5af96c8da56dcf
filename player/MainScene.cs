// MainScene: the game object with its components and configs, the managers beside it, and the
// prefabs its fields point at. Config values are in the plainest form that plays.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;
using TMPro;

public static partial class Scenes
{
	/// <summary>
	/// Builds the main scene: a single "Game" object that is both the orthographic camera and the
	/// holder of the game component, plus a "Managers" object and an event system. The order
	/// matters, because s_explosion is set before GunPrefab and BuildSolarSystems, whose bullet and
	/// enemy prefabs copy it.
	/// </summary>
	static void BuildMain()
	{
		GameObject go = Obj("Game");
		// The MainCamera tag lets Camera.main return this object's camera.
		go.tag = "MainCamera";
		Camera cam = Add<Camera>(go);
		cam.orthographic = true;
		// An orthographic size of 10 shows 10 units above and below the centre, and at z -10 the
		// camera sits in front of sprites placed at z 0.
		cam.orthographicSize = 10f;
		go.transform.position = new Vector3(0f, 0f, -10f);
		Add<TouchPad>(go);
		// The FPS display is added but starts disabled.
		Add<FPSDisplay>(go).enabled = false;
		Add<ObjectiveTracker>(go);
		Add<MotionBlur>(go);
		Add<Bloom>(go);
		Add<Antialiasing>(go);
		game g = Add<game>(go);
		g.enemy_prefabs = new List<game.EnemyTypePrefab>();
		g.weapons = new List<game.WeaponInfo>();
		g.rating_text = new List<TextAsset>();
		g.cursor = BlankTexture;
		g.ui_objects = new game.UIObjects();
		// DebugUI and LiveUpdateUI each run after their ui_objects field is set and while their
		// object is still active, and only then is the object switched off.
		g.ui_objects.debugui = Obj("DebugUI", go);
		DebugUI(g);
		g.ui_objects.debugui.SetActive(false);
		g.ui_objects.liveupdate = Obj("LiveUpdate", go);
		LiveUpdateUI(g);
		g.ui_objects.liveupdate.SetActive(false);
		g.effects = new game.Effects();
		g.m_game_config = BuildGameConfig();

		// The play area: enemies appear 9 units out, inside the camera's 10-unit half height.
		g.enemy_spawn_dist = 9f;
		// The spawn rectangle is 16 by 9 units.
		g.enemy_spawn_rect_width = 16f;
		g.enemy_spawn_rect_height = 9f;
		g.start_game_sound = BlankClip;
		g.game_over_sound = BlankClip;
		// This has to come before GunPrefab and BuildSolarSystems, because BulletPrefab and
		// EnemyType copy s_explosion into their prefabs and would copy null if it were set later.
		s_explosion = EffectPrefab("Explosion");
		g.gun_prefab = GunPrefab();
		// The hits on the gun and on its shield shake the camera.
		foreach (string e in new[] { "shield_hit", "shield_hit_impact_direction", "shield_hit_surface_direction", "cursor_click", "enemy_powerup_glow", "gun_hit", "gun_death" })
			typeof(game.Effects).GetField(e).SetValue(g.effects, EffectPrefab(e, e == "gun_death" ? 1f : e == "gun_hit" || e == "shield_hit_impact_direction" ? 0.4f : 0f));
		g.ui_objects.combomanager = ComboManagerObject(go);
		// Builds every enemy type, each registering its prefab in g.enemy_prefabs, and then every
		// level, so g.enemy_prefabs must already be a list by this point.
		g.m_solarsystems = BuildSolarSystems(g);

		// Enemies pass through one another and their shields (the shooter boss's bullets start inside
		// its own); the player's shots pass through the player's gun.
		int enemy = LayerMask.NameToLayer("Enemy"), bullet = LayerMask.NameToLayer("Bullet");
		// LayerMask.NameToLayer returns -1 for a name that is not a defined layer, so each of
		// these layer names has to exist in the project.
		Physics2D.IgnoreLayerCollision(enemy, enemy);
		Physics2D.IgnoreLayerCollision(enemy, LayerMask.NameToLayer("EnemyShield"));
		Physics2D.IgnoreLayerCollision(enemy, LayerMask.NameToLayer("EnemyBullet"));
		Physics2D.IgnoreLayerCollision(bullet, bullet);
		Physics2D.IgnoreLayerCollision(bullet, LayerMask.NameToLayer("Gun"));
		Physics2D.IgnoreLayerCollision(bullet, LayerMask.NameToLayer("Shield"));

		GameObject managers = Obj("Managers");
		Add<ProfileManager>(managers);
		GameSettings settings = Add<GameSettings>(managers);
		settings.audioMix = new AudioMixer("AudioMixer");
		GameSettingsAutoSelector auto = Add<GameSettingsAutoSelector>(managers);
		auto.PackagedSettings = Resources.Load<TextAsset>("PackagedSettings");
		auto.PackageVersion = 1;   // PackagedSettings.json's version
		Add<AchievementsManager>(managers);
		SFX sfx = Add<SFX>(managers);
		// FindMatchingGroups returns an array and [0] takes its first entry, so the mixer needs at
		// least one group matching "Menu" and at least one matching "Game".
		sfx.menuGroup = settings.audioMix.FindMatchingGroups("Menu")[0];
		sfx.gameGroup = settings.audioMix.FindMatchingGroups("Game")[0];
		BuildEffects(go, sfx);
		BuildTutorials(Add<TutorialManager>(managers));
		SpriteBatchSDF batches = Add<SpriteBatchSDF>(managers);
		BuildSpriteBatches(batches, g);

		GameObject events = Obj("EventSystem");
		Add<EventSystem>(events);
		// The event system object carries both a standalone input module and a touch input module.
		Add<StandaloneInputModule>(events);
		Add<TouchInputModule>(events);
		ScreenshotCamera(go);
	}

	// ---- configs ----

	static GameConfig BuildGameConfig()
	{
		// Gathers the combo, gun, shield and turret configs into one GameConfig; a hit from a
		// weapon other than an enemy's vulnerable one is scaled by 0.5.
		GameConfig c = Config<GameConfig>();
		c.spawn_time = 0.5f;
		c.incorrect_weapon_damage_multiplier = 0.5f;
		c.visuals = Config<VisualsConfig>();
		c.combo = Config<ComboConfig>();
		c.combo.radius = 3f;
		c.combo.merge_time = 0.3f;
		c.combo.merge_start_velocity = 2f;
		c.combo.merge_end_velocity = 2f;
		c.combo.display_time = 1f;
		// A combo level for 2 enemies has multiplier 2, and one for 4 enemies has multiplier 3.
		c.combo.levels = new List<ComboLevel> { new ComboLevel { enemy_count = 2, multiplier = 2 }, new ComboLevel { enemy_count = 4, multiplier = 3 } };

		GunConfig gun = c.gun = Config<GunConfig>();
		gun.health = 2f;
		gun.visuals.barrel_offset = 1f;
		gun.visuals.bullet_spawn_offset = 0.5f;
		// Blaster(ammo, damage): the gun's blaster has 10 ammo and does 1 damage, while the weak
		// blaster has 0 ammo and does 0.5.
		gun.blaster = Blaster(10f, 1f);
		gun.weak_blaster = Blaster(0f, 0.5f);
		// The lightning has 5 ammo recharging at 1 and does 4 damage per second; the weak bolt has
		// 0 ammo, a recharge of 0 and 1 damage per second.
		gun.lightning = Weapon<LightningConfig>(5f, 1f);
		gun.lightning.bolt_radius = 1f;
		gun.lightning.damage_per_second = 4f;
		gun.lightning.colour = Color.cyan;
		gun.weak_lightning = Weapon<LightningConfig>(0f, 0f);
		gun.weak_lightning.bolt_radius = 1f;
		gun.weak_lightning.damage_per_second = 1f;
		// Beam(ammo, damage): 6 ammo and 3 damage per unit of charge, against the weak beam's 0
		// ammo and 1 damage.
		gun.beam = Beam(6f, 3f);
		gun.weak_beam = Beam(0f, 1f);
		// Both missile launchers get 0 ammo and a recharge rate of 0.
		gun.missiles = Weapon<MissileLauncherConfig>(0f, 0f);
		gun.weak_missiles = Weapon<MissileLauncherConfig>(0f, 0f);

		ShieldConfig shield = c.shield = Config<ShieldConfig>();
		shield.energy = 20f;
		// Recharge(pause, rate): the shield's 20 energy recharges at 5 after a pause of 2, and its
		// repel recharges at 0.2 after a pause of 1.
		shield.energy_recharge = Recharge(2f, 5f);
		shield.repel_recharge = Recharge(1f, 0.2f);
		c.turret = Config<TurretConfig>();
		// The turret's blaster is taken from gun.blaster, so it must be assigned after the gun's
		// blaster is built.
		c.turret.blaster = gun.blaster;
		return c;
	}

	static RechargeConfig Recharge(float pause, float rate)
	{
		// The single pause is used for both difficulties, so pause_on_hard always equals pause.
		return new RechargeConfig { pause = pause, pause_on_hard = pause, rate = rate };
	}

	static T Weapon<T>(float ammo, float recharge) where T : WeaponConfig
	{
		// Every weapon is owned and has the same max ammo on both difficulties, with ammo
		// recharging at the given rate after a 0.5 pause; all weapons share an evader detection
		// radius of 12 and a combo timer of 0.2.
		T w = Config<T>();
		w.owned = true;
		w.max_ammo = w.max_ammo_hard = ammo;
		w.ammo_recharge = Recharge(0.5f, recharge);
		w.evader_detection_radius = 12f;
		w.combo_timer = 0.2f;
		return w;
	}

	// A shot that flies to the touched point and bursts there: full damage within 2 units.
	static BlasterConfig Blaster(float ammo, float damage)
	{
		// Blaster ammo recharges at 2 whatever the damage, the direct hit itself does nothing
		// (hit_damage 0), and subclusters get an empty damage config.
		BlasterConfig b = Weapon<BlasterConfig>(ammo, 2f);
		b.fire_rate = 10f;
		b.speed = 40f;
		b.damage = new AOEDamageConfig { inner_radius = 1f, inner_damage = damage, outer_radius = 2f, outer_damage = damage, hit_damage = 0f };
		b.subcluster_damage = new AOEDamageConfig();
		return b;
	}

	static BeamConfig Beam(float ammo, float damage)
	{
		// Beams recharge ammo at 1 and charge at 1 per second; a shot uses 2 ammo, deals the
		// damage argument per unit of charge, and has max_charge_damage set to 1.
		BeamConfig b = Weapon<BeamConfig>(ammo, 1f);
		b.charge_per_second = 1f;
		b.discharge_time = 0.5f;
		b.damage_per_unit_of_charge = damage;
		b.max_charge_damage = 1f;
		b.ammo_use = 2f;
		b.width = 0.5f;
		b.brightness = 1f;
		return b;
	}

	// ---- prefabs ----

	/// <summary>A child with a sprite drawn by the SDF shader, which SDFSetter and SDFFader fade.</summary>
	static SpriteRenderer SdfSprite(string name, GameObject parent)
	{
		SpriteRenderer r = Add<SpriteRenderer>(Obj(name, parent));
		r.sprite = BlankSprite;
		// Each sprite gets its own new material on the "Custom/sdfrgb" shader, so the _Color,
		// _MaxDist and _WhiteStrength values set here apply to this sprite alone.
		r.material = new Material(Shader.Find("Custom/sdfrgb"));
		r.material.SetColor("_Color", Color.white);
		r.material.SetFloat("_MaxDist", 1f);
		r.material.SetFloat("_WhiteStrength", 1f);
		return r;
	}

	/// <summary>
	/// The shared explosion prefab, used as both detonate effects of every bullet and as the death
	/// effect of every EnemyType prefab; it stays null until BuildMain sets it.
	/// </summary>
	static GameObject s_explosion;

	/// <summary>A one-shot effect: half a second of particles and of a blank sound of its name, panned
	/// by its x; a shake of the camera for the given seconds.</summary>
	static GameObject EffectPrefab(string name, float shake = 0f)
	{
		GameObject p = Prefab(name);
		ParticleSystem particles = Add<ParticleSystem>(p);
		ParticleSystem.MainModule main = particles.main;
		main.loop = false;
		// The particles play once: duration and start lifetime are both 0.5. The clip has
		// SoundSamples samples on one channel at 44100 Hz and is not streamed.
		main.duration = particles.startLifetime = 0.5f;
		Effect effect = Add<Effect>(p);
		effect.m_audio_clips = new[] { AudioClip.Create(name, SoundSamples, 1, 44100, false) };
		// Only a positive shake gets a CameraShakeConfig; with the default of 0, m_camera_shake is
		// left unset.
		if (shake > 0f)
		{
			effect.m_camera_shake = Config<CameraShakeConfig>();
			effect.m_camera_shake.m_length = shake;
		}
		return p;
	}

	static GameObject Body(GameObject go, string layer, float radius, RigidbodyType2D type = RigidbodyType2D.Dynamic)
	{
		// Sets the layer by name, adds a Rigidbody2D of the given type (Dynamic by default) and a
		// CircleCollider2D of the given radius, and returns go so that calls can be nested.
		go.layer = LayerMask.NameToLayer(layer);
		Add<Rigidbody2D>(go).bodyType = type;
		Add<CircleCollider2D>(go).radius = radius;
		return go;
	}

	// The base: its collider is the hull ("Gun"); BigTurret holds the gun and its aim; the shield
	// is a wider collider beside it.
	static GameObject GunPrefab()
	{
		// The gun root is a kinematic body of radius 1, so forces and collisions do not push it.
		GameObject root = Body(Prefab("Gun"), "Gun", 1f, RigidbodyType2D.Kinematic);
		root.tag = "Gun";
		Add<PowerupCollector>(root);
		WorldHud(root);
		GameObject turret = Obj("BigTurret", root);
		SdfSprite("Barrel", turret);
		TurretAim aim = Add<TurretAim>(turret);
		aim.localDistance = 0.5f;
		gun gn = Add<gun>(turret);
		Add<SDFFader>(turret);
		// The bullet prefabs read s_explosion, so GunPrefab must run after it has been set.
		gn.blaster_prefab = BulletPrefab("Blaster");
		gn.blaster_weak_prefab = BulletPrefab("BlasterWeak");
		gn.blaster_missile_prefab = BulletPrefab("BlasterMissile");
		gn.lightning_missile_prefab = BulletPrefab("LightningMissile");
		gn.beam_missile_prefab = BulletPrefab("BeamMissile");
		gn.spark_prefab = Prefab("Spark");
		Add<LightningBolt>(gn.spark_prefab);
		gn.lightning_spawn_effect_prefab = Prefab("LightningSpawnEffect");
		gn.beam_prefab = Prefab("Beam");
		Add<Beam>(gn.beam_prefab).m_material = BlankMaterial();
		// The chained assignment gives all three sound fields the same single-clip array.
		gn.gun_hit_sound = gn.shield_down_sound = gn.shield_up_sound = new[] { BlankClip };

		GameObject shield_go = Obj("Shield", root);
		shield_go.tag = "Shield";
		shield_go.layer = LayerMask.NameToLayer("Shield");
		// The shield collider has no Rigidbody2D of its own, so it attaches to the root's
		// kinematic body, with a radius of 2.5 against the hull's 1.
		Add<CircleCollider2D>(shield_go).radius = 2.5f;
		Shield shield = Add<Shield>(shield_go);
		Add<ShieldSprite>(SdfSprite("ShieldSprite", shield_go).gameObject);
		shield.m_lighting = Add<MeshRenderer>(Obj("Lighting", shield_go));
		shield.m_lighting.material = BlankMaterial();
		shield.boosted_particles = Add<ParticleSystem>(Obj("BoostedParticles", shield_go));
		shield.repel_particles = Add<ParticleSystem>(Obj("RepelParticles", shield_go));
		return root;
	}

	static GameObject BulletPrefab(string name)
	{
		// Bullets are dynamic bodies of radius 0.25 on the Bullet layer, and both of their
		// detonate effects are s_explosion.
		GameObject p = Body(Prefab(name), "Bullet", 0.25f);
		bullet b = Add<bullet>(p);
		b.detonateEffect = b.weakDetonateEffect = s_explosion;
		SdfSprite("bodysprite", p);
		return p;
	}

	static GameObject ComboManagerObject(GameObject parent)
	{
		GameObject go = Obj("ComboManager", parent);
		// The combo manager object is created inactive, and its m_exit_action is Disable.
		go.SetActive(false);
		ComboManager combo = Add<ComboManager>(go);
		combo.m_exit_action = State.ExitAction.Disable;
		combo.m_combo_dot_prefab = Prefab("ComboDot");
		Add<ComboDot>(combo.m_combo_dot_prefab);
		// The small and big score texts share one layout: a ComboScoreText with Score and Total
		// TextMeshPro children.
		combo.m_score_text_small_prefab = ScoreTextPrefab("ComboScoreSmall");
		combo.m_score_text_big_prefab = ScoreTextPrefab("ComboScoreBig");
		return go;
	}

	static GameObject ScoreTextPrefab(string name)
	{
		GameObject p = Prefab(name);
		ComboScoreText text = Add<ComboScoreText>(p);
		text.m_score_text = Add<TextMeshPro>(Obj("Score", p));
		text.m_total_text = Add<TextMeshPro>(Obj("Total", p));
		return p;
	}

	// ---- enemies ----

	/// <summary>An enemy type: its config and its prefab (a body on the Enemy layer that fades in
	/// through SDFSetter), listed in game.enemy_prefabs under the type name.</summary>
	static EnemyConfig EnemyType(game g, string type, float health, float speed, int score, float radius, params Type[] behaviours)
	{
		// Gives both difficulties the same speed, builds the loc tag from the upper-cased type
		// ("Asteroid" gives "ENEMY_ASTEROID"), sets no shield and makes a dynamic body; each extra
		// behaviour Type is added through AddComponent, so it must be a Component type.
		EnemyConfig c = Config<EnemyConfig>();
		c.name = c.type = type;
		c.name_loc_tag = "ENEMY_" + type.ToUpper();
		c.health = health;
		c.speed_base = c.speed_base_hard = speed;
		c.score = score;
		c.max_shield = 0f;
		GameObject p = Body(Prefab(type), "Enemy", radius);
		SdfSprite("bodysprite", p);
		Add<SDFSetter>(p);
		Add<enemy>(p).death_effect = s_explosion;
		Add<DamageReceiver>(p);
		foreach (Type t in behaviours) p.AddComponent(t);
		// EnemyPrefab later looks the prefab up by this type name, so each type name is registered
		// only once here.
		g.enemy_prefabs.Add(new game.EnemyTypePrefab { type_name = type, prefab = p });
		return c;
	}

	/// <summary>
	/// Returns the first registered prefab whose type_name equals the config's type, so it has to
	/// be called after the EnemyType or SnakeType call for that config.
	/// </summary>
	static GameObject EnemyPrefab(game g, EnemyConfig c) { return g.enemy_prefabs.Find(e => e.type_name == c.type).prefab; }

	// The snake: a body that steers, whose head segment is copied for the rest; only the tail end
	// takes hits.
	static EnemyConfig SnakeType(game g, EnemyConfig shot)
	{
		// Unlike EnemyType, this builds the snake by hand: the root has a Rigidbody2D and enemy on
		// the Enemy layer but no collider, and only the head segment is a full body with a
		// collider.
		EnemyConfig c = Config<EnemyConfig>();
		c.name = c.type = "Snake";
		c.name_loc_tag = "ENEMY_SNAKE";
		c.health = 5f;
		c.speed_base = c.speed_base_hard = 3f;
		c.score = 50;
		c.max_shield = 0f;
		// Five segments; the snake launches 2 of its child shots with a spread of 10.
		c.num_segments = 5;
		c.wiggle_speed = 3f;
		c.wiggle_size = 0.5f;
		c.turn_speed = 180f;
		c.launch_count = 2;
		c.launch_spread = 10f;
		c.child = shot;
		GameObject p = Prefab("Snake");
		p.layer = LayerMask.NameToLayer("Enemy");
		Add<Rigidbody2D>(p);
		Add<enemy>(p);
		Snake snake = Add<Snake>(p);
		GameObject head = Body(Obj("Head", p), "Enemy", 0.5f);
		SnakeSegment seg = snake.m_head_segment = Add<SnakeSegment>(head);
		seg.m_body = head.GetComponent<Rigidbody2D>();
		seg.m_collider = head.GetComponent<CircleCollider2D>();
		seg.m_distance_joint = Add<DistanceJoint2D>(head);
		seg.m_front_pivot = Obj("FrontPivot", head).transform;
		// The front and back pivots sit 0.5 above and below the head's centre, at the edge of its
		// 0.5 radius collider.
		seg.m_front_pivot.localPosition = new Vector3(0f, 0.5f, 0f);
		seg.m_back_pivot = Obj("BackPivot", head).transform;
		seg.m_back_pivot.localPosition = new Vector3(0f, -0.5f, 0f);
		seg.m_body_sprite = SdfSprite("bodysprite", head);
		seg.m_sdf_setter = Add<SDFSetter>(head);
		seg.m_invincible_colour = new Color(0.5f, 0.5f, 0.5f, 1f);
		Add<SnakeSegmentDamageReceiver>(head);
		// It is registered under "Snake", the same type its config carries, so EnemyPrefab can
		// find it.
		g.enemy_prefabs.Add(new game.EnemyTypePrefab { type_name = "Snake", prefab = p });
		return c;
	}

	class Enemies
	{
		/// <summary>
		/// Holds the enemy types that the levels spawn; child types such as the bomb, swarmer,
		/// small doll, snake shot and big gun bullet stay local to BuildEnemies.
		/// </summary>
		public EnemyConfig asteroid, exploder, zipper, evader, orbiter, bomber, carrier, doll, snake, biggun, shield_boost, infinite_ammo, super_weapons, diamond, human;
	}

	// A shield that soaks hits before the health, on a collider round the body, and the weapon
	// that does the enemy full damage (the others do less).
	static void Shielded(game g, EnemyConfig c, float shield, WeaponType weapon)
	{
		// Needs the prefab to be registered already. The shield collider is 0.3 wider than the
		// body (for the bomber's 0.6, that gives 0.9) and sits on the EnemyShield layer, which
		// BuildMain makes the Enemy layer ignore.
		c.max_shield = shield;
		c.vulnerable_weapon = weapon;
		GameObject p = EnemyPrefab(g, c), s = Obj("Shield", p);
		s.layer = LayerMask.NameToLayer("EnemyShield");
		Add<CircleCollider2D>(s).radius = p.GetComponent<CircleCollider2D>().radius + 0.3f;
		p.GetComponent<enemy>().shield = s;
	}

	// A power-up: a pick-up on the PowerUp layer that homes on the gun and passes through (a
	// trigger); the gun's PowerupCollector collects it.
	static EnemyConfig PowerUpType(game g, string type)
	{
		// Every power-up is a body of radius 0.5 with health 1, speed 1 and score 0, carrying the
		// russiandollsmall and PowerUp behaviours.
		EnemyConfig c = EnemyType(g, type, 1f, 1f, 0, 0.5f, typeof(russiandollsmall), typeof(PowerUp));
		c.homing_speed = 2f;
		c.homing_interpolator = 2f;   // turned to the gun in half a second, before a fast bearer's speed takes it off screen
		// EnemyType put the prefab on the Enemy layer; these two lines move it to PowerUp and make
		// its collider a trigger.
		EnemyPrefab(g, c).layer = LayerMask.NameToLayer("PowerUp");
		EnemyPrefab(g, c).GetComponent<CircleCollider2D>().isTrigger = true;
		return c;
	}

	static Enemies BuildEnemies(game g)
	{
		var e = new Enemies();
		// Each child config is built before the parent whose child field holds it.
		e.asteroid = EnemyType(g, "Asteroid", 1f, 1.5f, 10, 0.5f, typeof(asteroid));

		e.exploder = EnemyType(g, "Exploder", 1f, 1f, 20, 0.5f, typeof(Exploder));
		e.exploder.homing_speed = 2f;
		e.exploder.homing_interpolator = 0.5f;
		e.exploder.explosion_damage = new AOEDamageConfig { inner_radius = 2f, inner_damage = 2f, outer_radius = 4f, outer_damage = 1f };

		e.zipper = EnemyType(g, "Zipper", 2f, 6f, 20, 0.5f, typeof(Zipper));
		e.zipper.movement_pause = e.zipper.movement_pause_hard = 1.5f;
		e.zipper.movement_x_range = new Vector2(-10f, 10f);
		e.zipper.movement_y_change = new Vector2(-2f, -4f);

		e.evader = EnemyType(g, "Evader", 1f, 1.5f, 20, 0.5f, typeof(Evader));
		e.evader.evade_speed = 4f;

		// Launched sideways, and fast enough for the orbit to run most of the way round the gun as
		// it closes in.
		e.orbiter = EnemyType(g, "Orbiter", 1f, 10f, 20, 0.5f, typeof(Orbiter));
		e.orbiter.spawn_angle_variance = new Vector2(90f, 90f);

		EnemyConfig bomb = EnemyType(g, "Bomb", 1f, 1f, 5, 0.4f, typeof(Bomb));
		bomb.movement_pause = bomb.movement_pause_hard = 1f;
		bomb.homing_speed = 4f;
		bomb.is_enemy_projectile = true;
		e.bomber = EnemyType(g, "Bomber", 2f, 1f, 30, 0.6f, typeof(Bomber));
		e.bomber.path_x_range = new Vector2(8f, 10f);
		e.bomber.path_min_y_range = new Vector2(3f, 4f);
		e.bomber.path_max_y_range = new Vector2(6f, 8f);
		e.bomber.path_speed = new Vector2(0.3f, 0.4f);
		e.bomber.child = bomb;
		// The bomber's vulnerable weapon is lightning, and the big gun's below is the beam.
		Shielded(g, e.bomber, 1f, WeaponType.Lightning);

		EnemyConfig swarmer = EnemyType(g, "Swarmer", 1f, 2f, 5, 0.3f, typeof(Swarmer));
		swarmer.swarm_speed = 3f;
		e.carrier = EnemyType(g, "Carrier", 4f, 2f, 50, 1f, typeof(Carrier));
		e.carrier.launch_distance = 7f;
		e.carrier.launch_rate = 1f;
		e.carrier.launch_count = 4;
		e.carrier.launch_spin = 90f;
		e.carrier.launch_speed_scale = 3f;
		e.carrier.spin = new Vector2(10f, 10f);
		e.carrier.child = swarmer;

		EnemyConfig small = EnemyType(g, "RussianDollSmall", 1f, 1.5f, 10, 0.3f, typeof(russiandollsmall));
		small.homing_speed = 2.5f;
		small.homing_interpolator = 0.5f;
		e.doll = EnemyType(g, "RussianDoll", 2f, 1f, 20, 0.6f, typeof(russiandollbig));
		e.doll.split_on_death = true;
		e.doll.split_time = 3f;
		e.doll.homing_speed = 1.5f;
		e.doll.homing_interpolator = 0.5f;
		e.doll.child = small;
		// Besides the child in its config, the big doll's russiandollbig gets the small doll
		// prefab directly.
		EnemyPrefab(g, e.doll).GetComponent<russiandollbig>().small_prefab = EnemyPrefab(g, small);

		EnemyConfig shot = EnemyType(g, "SnakeShot", 1f, 5f, 5, 0.25f, typeof(asteroid));
		// SnakeShot moves to EnemyBullet, a layer that BuildMain makes the Enemy layer ignore.
		EnemyPrefab(g, shot).layer = LayerMask.NameToLayer("EnemyBullet");
		shot.is_enemy_projectile = true;
		e.snake = SnakeType(g, shot);

		// BigGunBullet gets no behaviour beyond the components EnemyType always adds.
		EnemyConfig shell = EnemyType(g, "BigGunBullet", 1f, 6f, 5, 0.3f);
		shell.is_enemy_projectile = true;
		e.biggun = EnemyType(g, "BigGun", 3f, 3f, 40, 0.8f, typeof(BigGun));
		e.biggun.launch_distance = 8f;
		e.biggun.launch_phase_interval = e.biggun.launch_phase_interval_hard = 3f;
		e.biggun.child = shell;
		// The big gun prefab gets an empty "Barrel" child.
		Obj("Barrel", EnemyPrefab(g, e.biggun));
		Shielded(g, e.biggun, 1f, WeaponType.Beam);

		e.shield_boost = PowerUpType(g, "PUShieldBoost");
		e.infinite_ammo = PowerUpType(g, "PUInfiniteAmmo");
		e.super_weapons = PowerUpType(g, "PUSuperWeapons");
		e.diamond = PowerUpType(g, "PUDiamond");
		e.human = PowerUpType(g, "PUHuman");
		return e;
	}

	// ---- levels ----

	static LevelConfig.Wave Wave(EnemyConfig enemy, LevelConfig.SpawnPattern pattern, float start, float length, float frequency, long seed, float range = 0f, EnemyConfig drops = null)
	{
		// m_name comes from the enemy's type; the default range of 0 leaves the spawn distance
		// override off, so only waves given a range use their own.
		return new LevelConfig.Wave
		{
			m_name = enemy.type, m_enemy = enemy, m_pattern = pattern, m_start = start, m_length = length, m_frequency = frequency,
			m_rand_seed = seed, m_spawn_distance_range_override = range != 0f, m_spawn_distance_range = range, m_drops_powerup = drops
		};
	}

	static LevelConfig.Objective Goal(LevelConfig.ObjectiveType type, int count)
	{
		// The objective is named after its enum value.
		return new LevelConfig.Objective { m_type = type, m_count = count, m_name = type.ToString() };
	}

	/// <summary>A level with its waves; its goals are a score of half the points on offer, fewer
	/// than three hits and every enemy of the waves killed; or, for the last, every human rescued, or
	/// every enemy of a wave killed by the weapon it is vulnerable to.</summary>
	static LevelConfig Level(string id, params LevelConfig.Wave[] waves)
	{
		LevelConfig l = Config<LevelConfig>();
		l.name = id;
		l.m_id = id;
		// Underscores in the id become dots in the title, so "1_4" becomes "1.4".
		l.m_title = id.Replace('_', '.');
		l.m_waves = new List<LevelConfig.Wave>(waves);
		int count = 0, score = 0;
		LevelConfig.Objective last = null;
		foreach (LevelConfig.Wave w in waves)
		{
			// A wave of length 0 counts m_frequency enemies; otherwise the count is frequency
			// times length, rounded up. In level 1_5, the orbiters (2 for 4) give 8 worth 160 and
			// the bombers (1 for 2) give 2 worth 60, so the score goal is 220 / 2 = 110.
			int n = w.m_length == 0f ? (int)w.m_frequency : (int)Mathf.Ceil(w.m_frequency * w.m_length);
			count += n;
			score += n * w.m_enemy.score;
			// Each wave whose enemy has a vulnerable weapon replaces last, so the final such wave
			// decides the goal; in 1_5 that is 2 bomber kills by lightning.
			if (w.m_enemy.vulnerable_weapon != WeaponType.Invalid)
			{
				last = Goal(LevelConfig.ObjectiveType.TotalKills, n);
				last.m_weapon_filter = w.m_enemy.vulnerable_weapon;
			}
		}
		// CountHumans runs after m_waves has been set, and a level with humans swaps any kill goal
		// for rescuing all of them.
		if (l.CountHumans() > 0) last = Goal(LevelConfig.ObjectiveType.MinRescues, l.CountHumans());
		// When no wave has a shielded enemy or humans, the third goal is to kill the whole count.
		l.m_objectives = new[] { Goal(LevelConfig.ObjectiveType.Score, score / 2), Goal(LevelConfig.ObjectiveType.MaxHits, 3), last ?? Goal(LevelConfig.ObjectiveType.TotalKills, count) };
		return l;
	}

	// A level of two waves of three, the second three seconds in, laid out by patterns picked by
	// its number; the first enemy drops the power-up, if one is given.
	static LevelConfig Mix(string id, EnemyConfig a, EnemyConfig b, EnemyConfig drops = null)
	{
		// n is the id with its underscore removed, so "1_6" gives 16: the first wave takes pattern
		// 16 % 8 = 0 (Random) and the second (16 + 3) % 8 = 3 (Circle), with seeds 16 and 17. Each
		// wave counts 3 enemies and has a spawn distance range of 3.
		int n = int.Parse(id.Replace("_", ""));
		var patterns = new[] { LevelConfig.SpawnPattern.Random, LevelConfig.SpawnPattern.LowToHigh, LevelConfig.SpawnPattern.HighToLow, LevelConfig.SpawnPattern.Circle,
			LevelConfig.SpawnPattern.Circle2, LevelConfig.SpawnPattern.Spiral, LevelConfig.SpawnPattern.Spiral2, LevelConfig.SpawnPattern.Top };
		return Level(id, Wave(a, patterns[n % 8], 0f, 3f, 1f, n, 3f, drops), Wave(b, patterns[(n + 3) % 8], 3f, 3f, 1f, n + 1, 3f));
	}

	static SolarSystemConfig.Entry SolarSystem(string name, params LevelConfig[] levels)
	{
		TechTree tree = Config<TechTree>();
		TechTreeNode prev = null;
		for (int i = 0; i < levels.Length; ++i)
		{
			// Nodes are linked in list order, each to the one before it, and their editor rects
			// step 120 across while alternating between 0 and 80 down.
			TechTreeNode node = tree.CreateNode();
			node.m_name = levels[i].m_title;
			node.m_data = levels[i];
			node.m_editor_rect = new Rect(i * 120f, (i % 2) * 80f, 100f, 60f);
			if (prev != null) tree.LinkNodes(prev, node);
			prev = node;
		}
		return new SolarSystemConfig.Entry { m_name = name, m_tree = tree };
	}

	// Three systems of ten levels, each level a line after the last and each system ending in its
	// boss level (BossScene.cs). The weapons come in with their tutorials: lightning at 1_4, the
	// beam at 1_8, the shield's repel at 2_3, where the big gun's first shot starts its tutorial;
	// from 1_6 on, a level needs a star for each level before it.
	static SolarSystemConfig BuildSolarSystems(game g)
	{
		Enemies e = BuildEnemies(g);
		// An anonymous object gives the spawn patterns short names for the level table.
		var P = new { Random = LevelConfig.SpawnPattern.Random, Low = LevelConfig.SpawnPattern.LowToHigh, High = LevelConfig.SpawnPattern.HighToLow,
			Circle = LevelConfig.SpawnPattern.Circle, Circle2 = LevelConfig.SpawnPattern.Circle2, Spiral = LevelConfig.SpawnPattern.Spiral,
			Spiral2 = LevelConfig.SpawnPattern.Spiral2, Top = LevelConfig.SpawnPattern.Top };
		SolarSystemConfig s = Config<SolarSystemConfig>();
		s.m_solar_systems = new List<SolarSystemConfig.Entry>
		{
			SolarSystem("SOLAR_SYSTEM_1",
				Level("1_1", Wave(e.asteroid, P.Top, 0f, 2f, 2f, 11, 24f)),
				Level("1_2", Wave(e.asteroid, P.Random, 0f, 6f, 2f, 12), Wave(e.exploder, P.Low, 3f, 3f, 1f, 13)),
				Level("1_3", Wave(e.zipper, P.Low, 0f, 2f, 1.5f, 14), Wave(e.evader, P.High, 2f, 3f, 1f, 15, drops: e.shield_boost)),
				Level("1_4", Wave(e.doll, P.Circle, 0f, 0f, 4f, 16, 3f), Wave(e.asteroid, P.Circle2, 4f, 0f, 6f, 17, 3f)),
				Level("1_5", Wave(e.orbiter, P.Spiral, 0f, 4f, 2f, 18, 4f), Wave(e.bomber, P.Top, 4f, 2f, 1f, 19, 10f)),
				Mix("1_6", e.zipper, e.asteroid, e.infinite_ammo),
				Mix("1_7", e.evader, e.doll),
				Mix("1_8", e.exploder, e.carrier),
				Mix("1_9", e.asteroid, e.bomber, e.super_weapons),
				BossLevel("1_10", BuildOrbiter(g, e))),
			SolarSystem("SOLAR_SYSTEM_2",
				Level("2_1", Wave(e.carrier, P.Top, 0f, 0f, 1f, 21), Wave(e.asteroid, P.Random, 3f, 5f, 1f, 22), Wave(e.human, P.Top, 2f, 0f, 1f, 20)),
				Level("2_2", Wave(e.snake, P.Top, 0f, 4f, 0.5f, 23), Wave(e.evader, P.Random, 4f, 3f, 1f, 24)),
				Level("2_3", Wave(e.biggun, P.High, 0f, 2f, 1f, 25), Wave(e.exploder, P.Spiral2, 3f, 3f, 2f, 26, 4f)),
				Level("2_4", Wave(e.doll, P.Top, 0f, 2f, 1f, 27, 10f), Wave(e.zipper, P.Circle, 2f, 0f, 3f, 28, 3f), Wave(e.orbiter, P.Random, 4f, 3f, 1f, 29)),
				Mix("2_5", e.carrier, e.asteroid, e.diamond),
				Mix("2_6", e.orbiter, e.bomber),
				Mix("2_7", e.evader, e.doll, e.human),
				Mix("2_8", e.snake, e.zipper),
				Mix("2_9", e.biggun, e.asteroid),
				BossLevel("2_10", BuildBigGun(g, e))),
			SolarSystem("SOLAR_SYSTEM_3",
				Mix("3_1", e.exploder, e.orbiter),
				Mix("3_2", e.zipper, e.bomber, e.infinite_ammo),
				Mix("3_3", e.carrier, e.doll),
				Mix("3_4", e.evader, e.snake, e.human),
				Mix("3_5", e.biggun, e.exploder, e.super_weapons),
				Mix("3_6", e.doll, e.orbiter),
				Mix("3_7", e.bomber, e.carrier, e.diamond),
				Mix("3_8", e.snake, e.biggun, e.shield_boost),
				Mix("3_9", e.asteroid, e.evader, e.human),
				BossLevel("3_10", BuildShooter(g, e))),
		};
		// i counts nodes across all three systems in the order m_nodes lists them, without
		// restarting for each system, so 2_1 at index 10 needs 10 stars.
		int i = 0;
		foreach (SolarSystemConfig.Entry system in s.m_solar_systems)
			foreach (TechTreeNode node in system.m_tree.m_nodes)
			{
				LevelConfig l = (LevelConfig)node.m_data;
				l.m_enable_lightning = i >= 3;
				l.m_enable_beam = i >= 7;
				l.m_enable_shield_repel = i >= 12;
				l.m_required_stars = i >= 5 ? i : 0;
				++i;
			}
		return s;
	}

	static void BuildBackgroundScene()
	{
		// Builds a separate background test scene: a BGTest with its own camera, low- and
		// high-quality containers holding one Quad each, and the distortion and colour noise
		// cameras and quads; its configs come from s_backgrounds.
		GameObject go = Obj("BackgroundTests");
		BGTest bg = Add<BGTest>(go);
		bg.m_camera = Add<Camera>(Obj("BGCamera", go));
		Add<ColorCorrectionCurves>(bg.m_camera.gameObject);
		bg.m_configs = s_backgrounds;
		bg.m_low_quality_quad_container = Obj("LowQuality", go);
		bg.m_high_quality_quad_container = Obj("HighQuality", go);
		foreach (GameObject container in new[] { bg.m_low_quality_quad_container, bg.m_high_quality_quad_container })
			Add<MeshRenderer>(Obj("Quad", container)).material = BlankMaterial();
		bg.m_distortNoiseCamera = Add<Camera>(Obj("DistortNoiseCamera", go));
		bg.m_colourNoiseCamera = Add<Camera>(Obj("ColourNoiseCamera", go));
		bg.m_distortNoiseQuad = Obj("DistortNoiseQuad", go);
		Add<MeshRenderer>(bg.m_distortNoiseQuad).material = BlankMaterial();
		bg.m_colourNoiseQuad = Obj("ColourNoiseQuad", go);
		Add<MeshRenderer>(bg.m_colourNoiseQuad).material = BlankMaterial();
	}
}
