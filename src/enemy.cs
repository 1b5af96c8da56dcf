/*
 * Runs one pooled enemy from activation to removal. OnEnable resets every per-life value from the
 * config and the starting velocities. FixedUpdate counts down the spawn delay, drives the sprite
 * fades, frees the object after time off screen, recharges the shield and submits the enemy to its
 * sprite batch. Other scripts steer it through the homing and velocity-blending methods, which
 * weaken while the enemy is pushed. Damage enters through DeductHealth, which drains the shield
 * before health and ends in Die; Collect is the other exit, and the m_dying flag lets only one of
 * them run per activation.
 */
using System.Linq;
using UnityEngine;

public class enemy : MonoBehaviour {
	public GameObject shield;
	public GameObject spawn_effect;
	public GameObject death_effect;
	public GameObject collect_effect;
	public GameObject shield_down_effect;
	public GameObject shield_up_effect;
	public ParticleSystem shield_hit_nodamage_particlesystem_childobject;
	public ParticleSystem shield_hit_damage_particlesystem_childobject;

	private EnemyConfig m_settings;
	private int m_homing_locks = 0;
	/// <summary>
	/// Seconds of stun left. FixedUpdate counts it down, and is_frozen stays true while it is
	/// positive.
	/// </summary>
	private float m_stunned = 0;
	/// <summary>
	/// Seconds of push left. It scales down steering through GetWeaknessDueToPushing and cancels
	/// homing.
	/// </summary>
	private float m_pushed = 0;
	/// <summary>
	/// Velocity given to the body once the spawn delay ends, or at once in OnEnable when there is
	/// no delay.
	/// </summary>
	private Vector2 m_starting_lin_vel = Vector2.zero;
	private float m_starting_ang_vel = 0;
	/// <summary>
	/// Seconds left before the enemy becomes active. While it is positive the collider is off and
	/// the body is held still.
	/// </summary>
	private float m_spawn_time = 0;
	/// <summary>
	/// Copy of the spawn delay taken in OnEnable, so the fade can find the first 0.1 s of the
	/// delay.
	/// </summary>
	private float m_initial_spawn_time = 0;
	private SDFSetter m_sdfsetter;
	private bool m_destroy_when_off_screen = true;

	private Rigidbody2D m_body;
	private Collider2D m_collider;
	private SpriteRenderer m_bodyspriterenderer;

	/// <summary>
	/// Set the first time the enemy is inside the viewport. Exit culling and doll splitting both
	/// wait for it.
	/// </summary>
	private bool m_been_visible = false;

	private float m_health = 0;
	private float m_time_off_screen = 0;
	private float m_last_hit_time = 0;

	/// <summary>
	/// Time.time of the last hit while shielded; recharge waits shield_recharge_pause after it.
	/// </summary>
	private float m_last_shield_hit_time = 0;

	/// <summary>
	/// Velocity at the end of the previous physics step, used to aim the shield impact effect on
	/// collision.
	/// </summary>
	private Vector2 m_last_velocity = Vector2.zero;
	private float m_shield_level = 0;

	/// <summary>
	/// Counts down from the hit pulse length to zero and overrides the spawn fade while positive.
	/// </summary>
	private float m_pulse_time = 0;

	// Homing
	private bool m_homing = false;
	/// <summary>
	/// Time.time when homing last started or was cancelled; a new homing phase needs 0.5 s to have
	/// passed since then.
	/// </summary>
	private float m_homing_start_time = 0;
	/// <summary>
	/// Velocity captured when homing starts; the blend runs from it to the full homing velocity.
	/// </summary>
	private Vector2 m_homing_initial_velocity = Vector2.zero;

	private bool m_dying = false;
	private bool m_invincible = false;

	/// <summary>
	/// Goes up in OnEnable and down in OnDisable, so it counts enabled enemies of every kind.
	/// </summary>
	public static int num_enemies = 0;

	public EnemyConfig settings {
		get { return m_settings; }
		set { m_settings = value; }
	}

	public bool destroy_when_off_screen {
		get { return m_destroy_when_off_screen; }
		set { m_destroy_when_off_screen = value; }
	}

	/// <summary>
	/// Frozen while stunned or still spawning; the doll scripts bleed off velocity in this state.
	/// </summary>
	public bool is_frozen {
		get { return m_stunned > 0.0f || m_spawn_time > 0.0f; }
	}

	public bool is_spawning {
		get { return m_spawn_time > 0.0f; }
	}

	public bool been_visible {
		get { return m_been_visible; }
	}

	public Rigidbody2D body {
		get { return m_body; }
	}

	public Vector2 position {
		get { return m_body.position; }
		set { m_body.position = value; }
	}

	public Vector3 position3d {
		get {
			return new Vector3(m_body.position.x, m_body.position.y, transform.position.z);
		}
		set {
			// Assigning a Vector3 to the 2D body drops z, so the setter only moves x and y.
			m_body.position = value;
		}
	}

	public Vector2 velocity {
		get { return m_body.velocity; }
		set { m_body.velocity = value; }
	}

	public float angular_velocity {
		get { return m_body.angularVelocity; }
		set { m_body.angularVelocity = value; }
	}

	public Vector2 starting_velocity {
		get { return m_starting_lin_vel; }
		set { m_starting_lin_vel = value; }
	}

	public float starting_angular_velocity {
		get { return m_starting_ang_vel; }
		set { m_starting_ang_vel = value; }
	}

	public float spawn_time {
		get { return m_spawn_time; }
		set { m_spawn_time = value; }
	}

	public float initial_spawn_time {
		get { return m_initial_spawn_time; }
		set { m_initial_spawn_time = value; }
	}

	public int homing_locks {
		get { return m_homing_locks; }
		set { m_homing_locks = value; }
	}

	public float health {
		get { return m_health; }
	}

	public float shield_level {
		get { return m_shield_level; }
		set { m_shield_level = value; }
	}

	public bool invincible {
		get { return m_invincible; }
		set { m_invincible = value; }
	}

	/// <summary>
	/// Config spawned where the enemy dies; it also causes a glow effect to be attached on enable.
	/// </summary>
	private EnemyConfig m_drops_powerup;
	public EnemyConfig drops_powerup {
		get { return m_drops_powerup; }
		set { m_drops_powerup = value; }
	}

	public float pulse_time {
		get { return m_pulse_time; }
	}

	public SpriteRenderer body_sprite_renderer {
		get { return m_bodyspriterenderer; }
	}

	/// <summary>
	/// Seconds left to keep each shield-hit particle system playing; every hit resets it to 1/30.
	/// </summary>
	private float m_play_shield_hit_damage = 0.0f;
	private float m_play_shield_hit_nodamage = 0.0f;

	private int m_frame_added_to_batch_renderer = 0;

	public int frame_added_to_batch_renderer {
		get { return m_frame_added_to_batch_renderer; }
		set { m_frame_added_to_batch_renderer = value; }
	}

	public SDFSetter sdf_setter {
		get { return m_sdfsetter; }
	}

	private SpriteBatchInfo m_sprite_batch;

	private void Awake() {
		// The renderer is searched for on this object, then on a child named "bodysprite", then on
		// "outlinesprite".
		m_bodyspriterenderer = GetComponent<SpriteRenderer>();
		if (m_bodyspriterenderer == null) {
			// do a search among our children and hope we find one
			Transform child = transform.Find("bodysprite");
			if (child != null) {
				m_bodyspriterenderer = child.GetComponent<SpriteRenderer>();
			}

			if (m_bodyspriterenderer == null) {
				Transform outline_child = transform.Find("outlinesprite");
				if (outline_child != null) {
					m_bodyspriterenderer = outline_child.GetComponent<SpriteRenderer>();
				}
			}
		}

		// Body and collider may sit on children. Awake runs once per pooled object, so only
		// lookups go here.
		m_body = GetComponentInChildren<Rigidbody2D>();
		m_collider = GetComponentInChildren<Collider2D>();
		m_sdfsetter = GetComponent<SDFSetter>();
		if (m_sdfsetter != null) {
			m_sdfsetter.Init();
		}
	}

	/// <summary>
	/// Runs on every reuse from the pool, so all per-life state is reset here. Settings, spawn time
	/// and starting velocities must already be assigned before SetActive(true), as Die and Split
	/// do.
	/// </summary>
	private void OnEnable() {
		m_invincible = false;
		++num_enemies;

		m_sprite_batch = SpriteBatchSDF.GetAssociatedSpriteBatch(m_settings);
		if (m_bodyspriterenderer != null && m_settings != null) {
			// A colour with alpha below zero is skipped, leaving that channel of the material
			// unchanged.
			if (m_settings.colour_1.a >= 0.0f) {
				m_bodyspriterenderer.material.SetColor("_RedMap", m_settings.colour_1);
			}
			if (m_settings.colour_2.a >= 0.0f) {
				m_bodyspriterenderer.material.SetColor("_GreenMap", m_settings.colour_2);
			}
			if (m_settings.colour_3.a >= 0.0f) {
				m_bodyspriterenderer.material.SetColor("_BlueMap", m_settings.colour_3);
			}

			Transform trail = transform.Find("trail");
			if (trail != null) {
				// The trail copies the body's resulting colours, including channels the config
				// left untouched.
				trail.GetComponent<ParticleSystemRenderer>().material.SetColor("_RedMap", m_bodyspriterenderer.material.GetColor("_RedMap"));
				trail.GetComponent<ParticleSystemRenderer>().material.SetColor("_GreenMap", m_bodyspriterenderer.material.GetColor("_GreenMap"));
				trail.GetComponent<ParticleSystemRenderer>().material.SetColor("_BlueMap", m_bodyspriterenderer.material.GetColor("_BlueMap"));
			}
		}

		m_homing_locks = 0;
		m_last_hit_time = 0;
		m_last_shield_hit_time = 0;
		m_time_off_screen = 0;
		m_pulse_time = 0.0f;

		m_homing = false;
		m_homing_start_time = 0;
		m_homing_initial_velocity = Vector2.zero;
		m_been_visible = false;

		m_stunned = 0;
		m_pushed = 0;

		m_last_velocity = Vector2.zero;

		m_play_shield_hit_damage = 0.0f;
		m_play_shield_hit_nodamage = 0.0f;

		m_frame_added_to_batch_renderer = 0;

		if (m_settings != null) {
			// With no config, health and shield keep whatever values they had in the previous
			// life.
			m_health = m_settings.health;
			m_shield_level = m_settings.max_shield;
		}
		m_dying = false;

		m_body.velocity = m_starting_lin_vel;
		m_body.angularVelocity = m_starting_ang_vel;
		m_initial_spawn_time = m_spawn_time;
		// During a spawn delay the enemy is untouchable and motionless, with fades at zero;
		// FixedUpdate restores the collider and velocities when the delay runs out.
		if (m_spawn_time > 0.0f) {
			if (m_collider != null) {
				m_collider.enabled = false;
			}
			m_body.velocity = Vector2.zero;
			m_body.angularVelocity = 0;

			if (m_sdfsetter != null) {
				m_sdfsetter.SetFades(0.0f);
			}
		} else {
			if (m_collider != null) {
				m_collider.enabled = true;
			}
			m_body.velocity = m_starting_lin_vel;
			m_body.angularVelocity = m_starting_ang_vel;
		}

		// Add glow fx
		if (m_drops_powerup != null) {
			// The glow is parented to the enemy so it follows it.
			GameObject effect = Pools.Alloc(game.Instance.effects.enemy_powerup_glow);
			effect.transform.parent = transform;
			effect.transform.localPosition = Vector3.zero;
			effect.SetActive(true);
		}
	}

	private void OnDisable() {
		--num_enemies;
	}
	
	private void FixedUpdate() {
		if (m_spawn_time > 0.0f) {
			m_spawn_time -= Time.fixedDeltaTime;
			// The countdown crosses zero only once per life, so this activation block runs exactly
			// once.
			if (m_spawn_time <= 0.0f) {
				if (m_collider != null) {
					m_collider.enabled = true;
				}
				m_body.velocity = m_starting_lin_vel;
				m_body.angularVelocity = m_starting_ang_vel;

				if (spawn_effect != null) {
					Explosion.Create(spawn_effect, m_body.position, transform.rotation);
				}
			}
		}

		// A pulse has priority over the spawn fade below.
		m_pulse_time = Mathf.MoveTowards(m_pulse_time, 0, Time.fixedDeltaTime);
		if (m_sdfsetter != null) {
			if (m_pulse_time > 0.0f) {
				// p falls from 1 at the hit to 0. With a pulse length of 0.2 and 0.1 left, v is
				// halfway between 1 and the pulse amount.
				float p = m_pulse_time / game.GameConfig.visuals.m_enemy_hit_pulse_length;
				float v = Mathf.Lerp(1.0f, game.GameConfig.visuals.m_enemy_hit_pulse_amount, p);
				m_sdfsetter.SetFades(v);
			} else if (m_spawn_time <= 0.0f) {
				// Spawned and not pulsing, so full strength.
				m_sdfsetter.SetFades(1.0f);
			} else if (m_spawn_time < 0.1f) {
				// In the last 0.1 s of the delay the fade rises from 0.5 to 1; with 0.05 s left it
				// is 0.05*10*0.5+0.5 = 0.75.
				float fade = ((0.1f - m_spawn_time) * 10) * 0.5f + 0.5f;
				m_sdfsetter.SetFades(fade);
			} else if (m_spawn_time > m_initial_spawn_time - 0.1f) {
				// In the first 0.1 s the fade drops from 1 to 0.5. With a 2 s delay and 1.95 s
				// left: (1.95-1.9)*10*0.5+0.5 = 0.75.
				float fade = ((m_spawn_time - (m_initial_spawn_time - 0.1f)) * 10) * 0.5f + 0.5f;
				m_sdfsetter.SetFades(fade);
			} else {
				m_sdfsetter.SetFades(0.5f);
			}
		}

		// Viewport x and y run from 0 to 1 across the visible screen.
		Vector3 pos = Camera.main.WorldToViewportPoint(position3d);
		if (pos.x >= 0 && pos.y >= 0 && pos.x <= 1 && pos.y <= 1) {
			m_time_off_screen = 0.0f;
			m_been_visible = true;
		} else {
			Debug.DrawLine(position, position3d + (Vector3.up * 2));

			// keep track of the amount of time we've been off-screen, so we can
			// delete ourselves, we have a safety net that kills any enemy
			// after 15 seconds away...
			m_time_off_screen += Time.fixedDeltaTime;
			// This limit applies even if the enemy was never visible or off-screen destruction is
			// turned off.
			if (m_time_off_screen > 15.0f) {
				Debug.Log("Killing off screen enemy due to time limit");
				Pools.Free(gameObject);
				// The object is back in the pool, so the rest of the step is skipped.
				return;
			}

			// Allows a one-second grace period after leaving the screen, and only for an enemy
			// that was once seen.
			if (m_been_visible && m_destroy_when_off_screen && m_time_off_screen > 1.0f) {
				Debug.Log("Killing off screen enemy due to screen exit");
				Pools.Free(gameObject);
				return;
			}
		}

		if (shield != null && m_settings != null) {
			// Recharge starts only once shield_recharge_pause has passed since the last shield
			// hit.
			if (m_shield_level < m_settings.max_shield) {
				if (Time.time - m_last_shield_hit_time > m_settings.shield_recharge_pause) {
					// Play tween
					if (m_shield_level == 0.0f) {
						// The shield-up effect plays on the first recharge step from exactly zero.
						PlayShieldUpEffect();
					}

					// A rate of zero or less refills the shield in a single step.
					if (m_settings.shield_recharge_rate > 0.0f) {
						m_shield_level = Mathf.Min(m_shield_level + (Time.fixedDeltaTime * m_settings.shield_recharge_rate), m_settings.max_shield);
					} else {
						m_shield_level = m_settings.max_shield;
					}
				}
			}

			// The shield collider exists only while the shield has any charge.
			shield.GetComponent<Collider2D>().enabled = m_shield_level > 0;
		}
		
		if (shield_hit_damage_particlesystem_childobject != null) {
			if (m_play_shield_hit_damage > 0.0f) {
				shield_hit_damage_particlesystem_childobject.Play();
			} else {
				shield_hit_damage_particlesystem_childobject.Stop();
			}
			// 1/30 s lasts two steps at a 0.02 s step: 0.033, then 0.013 (still playing), then 0,
			// which stops it.
			m_play_shield_hit_damage = Mathf.Clamp01(m_play_shield_hit_damage - Time.fixedDeltaTime);
		}
		if (shield_hit_nodamage_particlesystem_childobject != null) {
			if (m_play_shield_hit_nodamage > 0.0f) {
				shield_hit_nodamage_particlesystem_childobject.Play();
			} else {
				shield_hit_nodamage_particlesystem_childobject.Stop();
			}
			m_play_shield_hit_nodamage = Mathf.Clamp01(m_play_shield_hit_nodamage - Time.fixedDeltaTime);
		}

		m_stunned = Mathf.Max(0, m_stunned - Time.fixedDeltaTime);
		m_pushed = Mathf.Max(0, m_pushed - Time.fixedDeltaTime);
		// Saved after the step, for OnCollisionEnter2D, where the body may already carry the
		// post-impact velocity.
		m_last_velocity = m_body.velocity;

		// Add to sprite batch
		if (m_sprite_batch != null) {
			// Submitted every physics step while active.
			SpriteBatchSDF.AddToBatch(this, m_sprite_batch);
		}
    }

	public void DoHomingBehaviour() {
		if (gun.instance != null) {
			// Calculate direction
			Vector3 targetDir = gun.instance.transform.position - position3d;
			Vector2 targetDir2d = new Vector2(targetDir.x, targetDir.y);

			DoHomingBehaviour(targetDir2d);
		}
	}

	public void DoHomingBehaviour(Vector2 target_direction) {
		if (gun.instance != null && settings.homing_speed > 0.0f) {
			// Cancelling clears the start time, so the check below usually passes straight away.
			// While pushed, each call re-captures the current velocity and restarts the blend from
			// zero.
			if (IsPushed()) {
				m_homing = false;
				m_homing_start_time = 0.0f;
			}
			if (!m_homing) {
				if (Time.time - m_homing_start_time > 0.5f) {
					m_homing_initial_velocity = GetComponent<Rigidbody2D>().velocity;
					m_homing = true;
					m_homing_start_time = Time.time;
				}
			} else {
				// With homing_interpolator 2, full homing speed is reached 0.5 s after homing
				// starts.
				float t = Mathf.Min((Time.time - m_homing_start_time) * settings.homing_interpolator, 1.0f);
				body.velocity = Vector2.Lerp(m_homing_initial_velocity, target_direction.normalized * settings.homing_speed, t);
			}
		}
	}

	public void InterpolateTowardsVelocity(Vector2 target_velocity, float t) {
		if (body != null) {
			// Full push weakness makes t zero, so a pushed enemy keeps its velocity until the push
			// softens.
			t *= (1.0f - GetWeaknessDueToPushing());
			body.velocity = Vector2.Lerp(body.velocity, target_velocity, t);
		}
	}

	public void InterpolateTowardsFrozenVelocity() {
		// Removes 10% of the remaining velocity per call, so the speed decays geometrically.
		InterpolateTowardsVelocity(Vector2.zero, 0.1f);
	}

	public void InterpolateTowardsStartingVelocity(float t) {
		InterpolateTowardsVelocity(starting_velocity, t);
	}

	public void SetToStartingVelocity() {
		// Still scaled by push weakness, so the velocity is only set exactly when the enemy is not
		// pushed.
		InterpolateTowardsVelocity(starting_velocity, 1.0f);
	}

	public void SetVelocity(Vector2 vel) {
		InterpolateTowardsVelocity(vel, 1.0f);
	}

	public void PlayShieldHitEffect(bool damaged) {
		if (damaged) {
			m_play_shield_hit_damage = (1.0f/30);
		} else {
			m_play_shield_hit_nodamage = (1.0f/30);
		}
	}

	public void PlayShieldDownEffect() {
		Explosion.Create(shield_down_effect, m_body.position, m_body.velocity);
	}

	public void PlayShieldUpEffect() {
		Explosion.Create(shield_up_effect, m_body.position, m_body.velocity);
	}

	/// <summary>
	/// Returns true only when this hit brings health to zero, whether the enemy then dies or
	/// splits. The shield takes damage first, and health only takes what is left once the shield is
	/// empty.
	/// </summary>
	public bool DeductHealth(Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale) {
		if (m_invincible) {
			return false;
		}

		if (m_settings == null) {
			return false;
		}

		// The penalty applies only when both weapon types are valid and they differ.
		if (m_settings.vulnerable_weapon != WeaponType.Invalid && weapon_type != WeaponType.Invalid && m_settings.vulnerable_weapon != weapon_type) {
			amount *= game.GameConfig.incorrect_weapon_damage_multiplier;
		}

		m_last_hit_time = Time.time;
		
		if (m_shield_level > 0.0f) {
			m_last_shield_hit_time = Time.time;
			PlayShieldHitEffect(shield_damage_scale > 0);

			// For amount 10, scale 0.5 and shield 3: the shield loses min(5,3)=3, and 3/0.5=6 is
			// removed from amount, leaving 4 for health. Scale 0 leaves the shield untouched and
			// still positive, so nothing reaches health.
			float shield_amount = Mathf.Min(amount * shield_damage_scale, m_shield_level);
			m_shield_level -= shield_amount;
			if (shield_damage_scale > 0) {
				amount -= shield_amount / shield_damage_scale;
			}

			if (m_shield_level <= 0.0f) {
				PlayShieldDownEffect();
			}
		}

		// Health is hit only if the shield is empty after absorbing.
		if (m_shield_level <= 0.0f && amount > 0.0f) {
			m_pulse_time = game.GameConfig.visuals.m_enemy_hit_pulse_length;
			m_health -= amount;
			if (m_health <= 0) {
				russiandollbig russian = GetComponent<russiandollbig>();
				if (russian != null && settings.split_on_death) {
					russian.Split();
				} else {
					Die(blast_vector);
				}
				return true;
			}
		}

		return false;
	}

	public void Die(bool play_death_effect = true) {
		Die(Vector2.zero, play_death_effect);
	}
	/// <summary>
	/// The guard makes repeat calls do nothing. The object is freed last, so position and velocity
	/// are still read from the living body.
	/// </summary>
	public void Die(Vector2 blast_vector, bool play_death_effect = true) {
		if (m_dying) {
			return;
		}

		m_dying = true;

		if (play_death_effect && (death_effect != null) && (body != null)) {
			Explosion.Create(death_effect, position, velocity + blast_vector);
		}

		Explode();

		// Drop powerup here
		if (drops_powerup != null) {
			GameObject powerup = game.SpawnEnemyImmediate(drops_powerup, position, 0);
			// Starting velocity is set before SetActive(true) because OnEnable applies it.
			powerup.GetComponent<enemy>().starting_velocity = velocity;
			powerup.GetComponent<enemy>().starting_angular_velocity = 0;
			powerup.SetActive(true);
		}

		// Custom die behaviours
		if (settings.type == "PUHuman") {
			// The Human type also reports its death.
			game.Spawner.OnHumanKilled();
			TutorialManager.OnHumanKilled();
		}

		Pools.Free(gameObject);
	}

	public void Explode() {
		// Explode and hit gun/shield if hits
		AOEDamageConfig aoe = settings.explosion_damage;
		if (aoe != null && (aoe.inner_damage != 0 || aoe.outer_damage != 0.0f)) {
			Vector2 pos = GetComponent<Rigidbody2D>().position;
			float radius = aoe.outer_radius;
			// Takes everything on the enemy and enemy-shield layers within the outer radius.
			Collider2D[] cols = Physics2D.OverlapCircleAll(pos, radius, LayerMask.GetMask("Enemy", "EnemyShield"));

			// Gather unique set of damage receivers and explode
			DamageReceiver[] dmgrecs = cols.Select(a => Utils.FindParentWithComponent<DamageReceiver>(a.gameObject)).Distinct().ToArray();
			// Several colliders can share one receiver, so receivers are made distinct and each is
			// damaged once.
			for (int i = 0; i < dmgrecs.Length; ++i) {
				DamageReceiver dr = dmgrecs[i];
				Vector2 diff = Utils.V2(dr.transform.position) - pos;
				float dist = diff.magnitude;
				float dmg = 0.0f;
				// Full inner damage inside the inner radius, then linear falloff. With inner 1,
				// outer 3, damages 10 and 0, at distance 2 the damage is 5. Lerp clamps, so beyond
				// the outer radius the damage is outer_damage.
				if (dist < aoe.inner_radius) {
					dmg = aoe.inner_damage;
				} else {
					dmg = Mathf.Lerp(aoe.inner_damage, aoe.outer_damage, (dist - aoe.inner_radius) / (aoe.outer_radius - aoe.inner_radius));
				}
				if (dmg > 0.0f) {
					// diff*15/dist is the outward direction scaled to length 15.
					dr.Damage(null, dr.gameObject, pos, diff * 15 / dist, dmg, settings.weapon_type, settings.enemy_shield_damage_scale);
				}
			}

			// Enemy hit shield/gun
			Collider2D gun_col = null;
			Collider2D gun_shield_col = null;
			Collider2D[] gun_cols = Physics2D.OverlapCircleAll(pos, radius, LayerMask.GetMask("Gun", "Shield"));
			float gun_dmg = 0.0f;

			for (int i = 0; i < gun_cols.Length; ++i) {
				if (gun_cols[i].gameObject.tag == "Gun") {
					gun_col = gun_cols[i];
				} else if (gun_cols[i].gameObject.tag == "Shield") {
					gun_shield_col = gun_cols[i];
				}
				Vector2 hitpoint = gun_cols[i].bounds.center;
				float col_radius = gun_cols[i].bounds.extents.x;

				Vector2 diff = hitpoint - pos;
				// Distance is measured to the collider's edge, treating its bounds as a circle of
				// x-extent radius.
				float dist = diff.magnitude - col_radius;
				float dmg = 0.0f;
				if (dist < aoe.inner_radius) {
					dmg = aoe.inner_damage;
				} else {
					dmg = Mathf.Lerp(aoe.inner_damage, aoe.outer_damage, (dist - aoe.inner_radius) / (aoe.outer_radius - aoe.inner_radius));
				}
				// The gun takes the largest damage among its colliders in a single call, and the
				// shield collider is preferred as the one hit.
				gun_dmg = Mathf.Max(dmg, gun_dmg);
			}
			if (gun_shield_col != null || gun_col != null) {
				game.Instance.OnEnemyHitGun(gun_shield_col != null ? gun_shield_col : gun_col, gameObject, gun_dmg);
			}
		}
	}

	public void Collect() {
		if (m_dying) {
			return;
		}

		m_dying = true;

		// Falls back to the death effect when no collect effect is assigned.
		if (body != null) {
			if (collect_effect != null) {
				Explosion.Create(collect_effect, position, velocity);
			} else if (death_effect != null) {
				Explosion.Create(death_effect, position, velocity);
			}
		}

		// The type string picks the effect. Diamond has no effect of its own but is still
		// recorded.
		if (settings.type == "PUInfiniteAmmo") {
			gun.instance.InfiniteAmmo(settings.duration);
		} else if (settings.type == "PUShieldBoost") {
			gun.instance.BoostShield(settings.duration);
		} else if (settings.type == "PUSuperWeapons") {
			gun.instance.MinigunBoost(settings.duration);
		} else if (settings.type == "PUDiamond") {
			// Nothing
		} else if (settings.type == "PUHuman") {
			game.Spawner.OnHumanSaved();
		}

		game.ObjectiveTracker.RecordCollection(this);

		Pools.Free(gameObject);
	}

	public void Stun(float stun_time = 1.0f) {
		// Replaces any remaining stun rather than adding to it.
		m_stunned = stun_time;
	}

	public void Pushed(float push_time = 1.0f) {
		m_pushed = push_time;
		TutorialManager.OnEnemyRepelled(gameObject);
	}

	public float GetWeaknessDueToPushing() {
		float soft_time = game.GameConfig.pushed_softness_time;
		// Weakness is 1 while more than the soft time remains, then falls linearly to 0. With soft
		// time 0.5 and 0.25 left, steering runs at half strength.
		if (m_pushed > soft_time) {
			return 1.0f;
		} else {
			return (m_pushed / soft_time);
		}
	}

	public bool IsPushed() {
		return m_pushed > 0;
	}

	public void OrientTowardsGun(float max_degrees) {
		Vector3 gun_direction = (gun.instance.transform.position - position3d).normalized;
		// LookRotation with Vector3.forward points the local up axis at the gun; RotateTowards
		// caps each turn at max_degrees.
		transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(Vector3.forward, gun_direction), max_degrees);
	}

	public void OrientToStartingVelocity(float max_degrees) {
		if (starting_velocity.sqrMagnitude > 0) {
			Vector3 vel = starting_velocity.normalized;
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(Vector3.forward, vel), max_degrees);
		}
	}

	public void OrientInMovingDirection(float min_speed, float max_degrees, bool allow_reverse) {
		// dot is the part of the velocity heading toward the gun, so min_speed is a speed toward
		// it, not the total speed.
		float dot = Vector3.Dot(body.velocity, ((gun.instance.transform.position - position3d).normalized));
		if (allow_reverse) {
			dot = Mathf.Abs(dot);
		}
		if (dot > min_speed) {
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(Vector3.forward, body.velocity.normalized), max_degrees);
		}
	}

	public void OnCollisionEnter2D(Collision2D coll) {
		// Hitting the gun or its shield deals config damage and kills the enemy; a shield hit also
		// spawns two directional effects.
		if (coll.gameObject.tag == "Gun" || coll.gameObject.tag == "Shield") {
			// Enemy crashed into gun!
			float amount = settings.GetDamage();
			game.Instance.OnEnemyHitGun(coll.collider, gameObject, amount);
			Die(true);

			// Kicking back, play an effect on the shield
			if (coll.gameObject.tag == "Shield") {
				// Uses the pre-impact velocity saved in FixedUpdate.
				Vector3 dir = m_last_velocity.normalized;
				Quaternion rot = Quaternion.FromToRotation(Vector3.right, dir);
				Pools.Alloc(game.Instance.effects.shield_hit_impact_direction, position, rot, Pools.AllocFlags.ACTIVATE);

				// Shield surface normal effect
				Vector3 nrm = (position3d - coll.collider.bounds.center).normalized;
				// The normal points from the shield bounds centre out to the enemy.
				Debug.DrawLine(position3d, position3d + (nrm * 20), Color.white);
				Quaternion surface_rot = Quaternion.FromToRotation(-Vector3.up, nrm);
				Pools.Alloc(game.Instance.effects.shield_hit_surface_direction, position, surface_rot, Pools.AllocFlags.ACTIVATE);
			}
		}
	}
}
