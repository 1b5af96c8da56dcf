// The bosses: each a rig of parts (BossBigGun, BossOrbiter, BossShooter) with only the children and
// fields its Rebuild and stages read, blank art; the boss levels that end the solar systems (the
// orbiter's the first, the big gun's the second, the shooter's the third); and the HUD's boss
// health bar.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Dictionary<string, EnemyConfig> s_bosses = new Dictionary<string, EnemyConfig>();

	/// <summary>A boss's config by type (BossBigGun, BossOrbiter, BossShooter), as built for the last boot.</summary>
	public static EnemyConfig Boss(string type) { return s_bosses[type]; }

	/// <summary>A boss level: the boss alone, once.</summary>
	public static LevelConfig BossLevel(string id, EnemyConfig boss)
	{
		LevelConfig l = Level(id, new LevelConfig.Wave { m_name = boss.type, m_enemy = boss, m_frequency = 1f, m_arc = new Vector2(0f, 0f) });
		l.m_is_boss = true;
		return l;
	}

	static EnemyConfig BossConfig(string type, float max_shield)
	{
		EnemyConfig c = Config<EnemyConfig>();
		c.name = c.type = type;
		c.name_loc_tag = "ENEMY_" + type.ToUpper();
		c.health = 1f;
		c.speed_base = c.speed_base_hard = 0f;
		c.score = 0;
		c.max_shield = max_shield;
		c.shield_recharge_pause = 1000f;
		s_bosses[type] = c;
		return c;
	}

	// The boss itself: a body moved by its stages, with no collider of its own; its parts take the hits.
	static GameObject BossRoot(game g, string type)
	{
		GameObject p = Prefab(type);
		p.layer = LayerMask.NameToLayer("Enemy");
		Add<Rigidbody2D>(p).bodyType = RigidbodyType2D.Kinematic;
		Add<enemy>(p);
		g.enemy_prefabs.Add(new game.EnemyTypePrefab { type_name = type, prefab = p });
		return p;
	}

	// A weak point: a collider on the Enemy layer, the part's script and its receiver.
	static GameObject Part<TPart, TReceiver>(string name, GameObject parent, float x, float y, float radius) where TPart : Component where TReceiver : Component
	{
		GameObject go = parent != null ? Obj(name, parent) : Prefab(name);
		go.transform.localPosition = new Vector3(x, y, 0f);
		go.layer = LayerMask.NameToLayer("Enemy");
		Add<CircleCollider2D>(go).radius = radius;
		Add<TPart>(go);
		Add<TReceiver>(go);
		return go;
	}

	static SpriteRenderer BossSprite(string name, GameObject parent)
	{
		SpriteRenderer r = Add<SpriteRenderer>(Obj(name, parent));
		r.sprite = BlankSprite;
		r.material = BlankMaterial();
		return r;
	}

	static GameObject Pivot(string name, GameObject parent, float x, float y)
	{
		GameObject go = Obj(name, parent);
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	// A path that stays on screen above the gun.
	const float PathY = 6.5f, Mid0X = 4f, Mid0Y = 1.5f, EdgeX = 9f, Mid1X = 4f, Mid1Y = -1.5f;

	// ---- BossOrbiter: ring targets (blaster), then the eye that opens (beam); bombs meanwhile ----

	static EnemyConfig BuildOrbiter(game g, Enemies e)
	{
		EnemyConfig c = BossConfig("BossOrbiter", 0f);
		GameObject p = BossRoot(g, c.type);
		BossOrbiter b = Add<BossOrbiter>(p);
		b.m_outer_ring = Obj("OuterRing", p);
		b.m_spokes = Obj("Spokes", p);
		b.m_inner_ring = Obj("InnerRing", p);
		b.m_spawn_pivots = new[] { Pivot("SpawnPivot", p, 0f, -1f) };
		b.m_target_template = Part<BossOrbiterTarget, BossOrbiterTargetDamageReceiver>("BossOrbiterTarget", null, 2.5f, 0f, 0.5f);
		GameObject eye = Part<BossOrbiterEye, BossOrbiterEyeDamageReceiver>("Eye", p, 0f, 0f, 1f);
		b.m_eye = eye.GetComponent<BossOrbiterEye>();
		b.m_eye.m_open_sprite = BossSprite("Open", eye);
		b.m_eye.m_closed_sprite = BossSprite("Closed", eye);
		b.m_eye.m_pupil_sprite = BossSprite("Pupil", eye);
		b.m_num_targets = 4;
		b.m_target_health = 1f;
		b.m_eye_health = 1f;
		b.m_target_deactivate_time = 1f;
		b.m_ring_rotate_acceleration = 1f;
		b.m_appear_time = 2f;
		b.m_phases = new[] { new BossOrbiter.Phase { m_outer_rotate_speed = 30f, m_spoke_rotate_speed = -20f, m_inner_rotate_speed = 40f,
			m_bomb_interval = 4f, m_spawn_interval = 3f, m_spawn_count = 2, m_spawn_frequency = 1f, m_move_speed_scale = 1f } };
		b.m_phase1_enemy = e.bomber.child;
		b.m_phase2_enemy = e.asteroid;
		b.m_path_y = PathY; b.m_path_mid0_x = Mid0X; b.m_path_mid0_y = Mid0Y; b.m_path_edge_x = EdgeX; b.m_path_mid1_x = Mid1X; b.m_path_mid1_y = Mid1Y;
		b.m_loop_length = 20f;
		return c;
	}

	// ---- BossBigGun: shielded wing targets (blaster), then small targets (lightning) while orbs
	// fly into the body and are fired back ----

	static GameObject BigGunWing(GameObject parent, float x)
	{
		GameObject wing = parent != null ? Obj("Wing", parent) : Prefab("BossBigGunWing");
		wing.transform.localPosition = new Vector3(x, 0f, 0f);
		Add<BossBigGunWing>(wing);
		Obj("TopSpike", wing);
		Obj("BotSpike", wing);
		GameObject target = Part<BossBigGunWingTarget, BossBigGunWingTargetDamageReceiver>("WingTarget", wing, 0f, 0f, 0.6f);
		GameObject shield = Obj("Shield", target);
		shield.layer = LayerMask.NameToLayer("EnemyShield");
		Add<CircleCollider2D>(shield).radius = 0.9f;
		target.GetComponent<BossBigGunWingTarget>().m_shield = shield;
		return wing;
	}

	static EnemyConfig BuildBigGun(game g, Enemies e)
	{
		EnemyConfig c = BossConfig("BossBigGun", 0f);
		GameObject p = BossRoot(g, c.type);
		BossBigGun b = Add<BossBigGun>(p);
		b.m_body_container = Obj("Body", p);
		b.m_wing_template = BigGunWing(null, 0f);
		BigGunWing(b.m_body_container, -3f);
		BigGunWing(b.m_body_container, 3f);
		b.m_target_container = Obj("Targets", p);
		b.m_small_target_template = Part<BossBigGunSmallTarget, BossBigGunSmallTargetDamageReceiver>("BossBigGunSmallTarget", null, 0f, 0f, 0.4f);
		Part<BossBigGunSmallTarget, BossBigGunSmallTargetDamageReceiver>("SmallTarget", b.m_target_container, -1f, -1f, 0.4f);
		Part<BossBigGunSmallTarget, BossBigGunSmallTargetDamageReceiver>("SmallTarget", b.m_target_container, 1f, -1f, 0.4f);
		b.m_barrel = Obj("Barrel", p);
		b.m_barrel_spawn_pivot = Pivot("BarrelSpawnPivot", b.m_barrel, 0f, 1f).transform;
		b.m_ammo_fill = Obj("AmmoFill", p);
		b.m_body_spawn_pivot = Pivot("BodySpawnPivot", p, 0f, 0f).transform;
		b.m_vfx_pre_phase1_fire = Prefab("PrePhase1Fire");
		b.m_vfx_pre_phase2_fire = Prefab("PrePhase2Fire");
		b.m_vfx_wait_for_ammo = Prefab("WaitForAmmo");
		b.m_vfx_target_death_smoke = Prefab("WingTargetSmoke");
		b.m_vfx_small_target_death_smoke = Prefab("SmallTargetSmoke");
		b.m_wing_target_max_shield = 1f;
		b.m_wing_target_shield_recharge_pause = 2f;
		b.m_wing_target_shield_recharge_rate = 1f;
		b.m_wing_target_deactivate_time = 1f;
		b.m_wing_target_health = 1f;
		b.m_wing_reactivates = 2;
		b.m_small_target_deactivate_time = 0f;   // lightning wears them down without a pause
		b.m_small_target_health = 6f;
		b.m_appear_time = 2f;
		b.m_phases = new[] { new BossBigGun.Phase { m_spawn_interval = 3f, m_bullet_spawn_count = 1, m_enemy_spawn_count = 1, m_orb_spawn_interval = 1f, m_orb_count = 2, m_orb_fire_interval = 0.5f } };
		b.m_orb_spawn_distance = 4f;
		b.m_phase1_enemy = e.asteroid;
		b.m_phase1_bullet = e.snake.child;
		b.m_phase2_enemy = e.snake.child;
		b.m_orb_enemy = BigGunOrb(g);
		b.m_path_y = PathY; b.m_path_mid0_x = Mid0X; b.m_path_mid0_y = Mid0Y; b.m_path_edge_x = EdgeX; b.m_path_mid1_x = Mid1X; b.m_path_mid1_y = Mid1Y;
		b.m_loop_length = 20f;
		return c;
	}

	static EnemyConfig BigGunOrb(game g)
	{
		EnemyConfig c = Config<EnemyConfig>();
		c.name = c.type = "BossBigGunOrb";
		c.name_loc_tag = "ENEMY_BOSSBIGGUNORB";
		c.health = 1f;
		c.speed_base = c.speed_base_hard = 4f;
		c.score = 5;
		c.max_shield = 0f;
		GameObject p = Prefab(c.type);
		p.layer = LayerMask.NameToLayer("Enemy");
		Add<Rigidbody2D>(p);
		Add<CircleCollider2D>(p).radius = 0.3f;
		Add<enemy>(p);
		Add<BossBigGunOrb>(p);
		Add<BossBigGunOrbDamageReceiver>(p);
		g.enemy_prefabs.Add(new game.EnemyTypePrefab { type_name = c.type, prefab = p });
		return c;
	}

	// ---- BossShooter: hit points (blaster), waves or bullets, then a shield only its own strong
	// bullets pushed back can break, with the guns folded ----

	static EnemyConfig BuildShooter(game g, Enemies e)
	{
		EnemyConfig c = BossConfig("BossShooter", 6f);
		GameObject p = BossRoot(g, c.type);
		BossShooter b = Add<BossShooter>(p);
		enemy en = p.GetComponent<enemy>();
		en.shield = Obj("Shield", p);
		en.shield.layer = LayerMask.NameToLayer("EnemyShield");
		Add<CircleCollider2D>(en.shield).radius = 1.8f;
		Add<BossShooterShieldDamageReceiver>(en.shield);
		Part<BossShooterHitPoint, BossShooterDamageReceiver>("HitPointTop", p, 0f, 1f, 0.5f);
		Part<BossShooterHitPoint, BossShooterDamageReceiver>("HitPointBottom", p, 0f, -1f, 0.5f);

		GameObject side = Obj("SideTemplate", p);
		BossShooterSide s = Add<BossShooterSide>(side);
		s.m_body = p;
		s.m_arm = Pivot("Arm", side, 1.5f, 0f);
		s.m_arm_attach_pivot = Pivot("ArmAttach", s.m_arm, -0.5f, 0f);
		s.m_gun = Pivot("Gun", side, 2.5f, 0f);
		Obj("Sprite", s.m_gun);
		s.m_gun_attach_pivot = Pivot("GunAttach", s.m_gun, 0f, 0.5f);
		s.m_bullet_spawn_pivot = Pivot("BulletSpawn", s.m_gun, 0f, -1f);
		s.m_antenna = Pivot("Antenna", side, 1f, 1f);
		s.m_antenna_attach_pivot = Pivot("AntennaAttach", s.m_antenna, 0f, 0f);
		s.m_gun_folded_rotation = 90f;
		b.m_side_template = side;
		b.m_enemy_spawn_pivot = Pivot("EnemySpawnPivot", p, 0f, -1.5f);

		b.m_hit_point_health = 1f;
		b.m_hit_point_deactivate_time = 1f;
		b.m_num_rounds = 2;
		b.m_shield_hits = 3;
		b.m_phase2_post_fire_pause = 5f;   // still while its bullets fly to the gun and back
		b.m_appear_time = 2f;
		b.m_phase1_spawn_count = 2;
		b.m_phase1_spawn_interval = 1f;
		b.m_phase1_fire_count = 2;
		b.m_phase2_fire_count = 2;
		b.m_spawn_enemy = e.asteroid;
		b.m_weak_bullet = e.snake.child;
		EnemyConfig strong = EnemyType(g, "BossBullet", 1f, 1f, 5, 0.4f, typeof(Bomb));
		strong.movement_pause = strong.movement_pause_hard = 1f;
		strong.homing_speed = 3f;
		strong.is_enemy_projectile = true;
		b.m_strong_bullet = strong;
		b.m_strong_bullet_shootable = true;
		b.m_path_y = PathY; b.m_path_mid0_x = Mid0X; b.m_path_mid0_y = Mid0Y; b.m_path_edge_x = EdgeX; b.m_path_mid1_x = Mid1X; b.m_path_mid1_y = Mid1Y;
		b.m_phase1_loop_length = 20f;
		return c;
	}

	// ---- the HUD's boss bar: a fast fill and the slow shadow behind it, shown while a boss lives ----

	static void BossHealthBox(GameObject hud)
	{
		GameObject go = UI("BossHealthBox", hud);
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(20f, 400f);
		UI2BossHealthBox box = Add<UI2BossHealthBox>(go);
		GameObject bar = UI("Bar", go);
		box.m_fast_fill_transform = UI("FastFill", bar).GetComponent<RectTransform>();
		Add<Image>(box.m_fast_fill_transform.gameObject);
		box.m_slow_fill_transform = UI("SlowFill", bar).GetComponent<RectTransform>();
		Add<Image>(box.m_slow_fill_transform.gameObject);
		box.m_slow_bar_colour = Color.white;
		box.m_normal_health_colour = Color.green;
		box.m_low_health_colour = Color.red;
	}
}
