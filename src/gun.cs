/*
 * Runs the player's turret each frame. It keeps the current weapon on one the level allows, reads
 * TouchPad touches to fire blaster projectiles, lightning bolts or a charging beam, and refills
 * per-weapon ammo, shield energy and the repel charge. Health, shield and ammo live here and are
 * reached through the static instance, and OnHit drains shield or health. OnEnable must run first:
 * it allocates the pooled bolts and spawn effect, finds the Shield and builds weapon_states, and
 * OnDisable returns those pooled objects. Each Update*Fire method sets turret_aim.angle from a
 * touch, and the fire methods then derive the barrel spawn point from that angle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;

public class gun : MonoBehaviour {
    /// <summary>
    /// Per-weapon ammo plus the time of the last UseAmmo call; Update only recharges ammo once the
    /// config's pause has passed since last_used_time.
    /// </summary>
    public class WeaponState {
        public WeaponType type;
        public float ammo;
        public float last_used_time;
    };

    public GameObject blaster_prefab;
    public GameObject blaster_weak_prefab;
    public GameObject blaster_missile_prefab;
    public GameObject lightning_missile_prefab;
    public GameObject beam_missile_prefab;
    public GameObject spark_prefab;
    public GameObject black_hole_prefab;
    public GameObject emp_prefab;
    public GameObject beam_prefab;

    public AudioClip[] gun_hit_sound;
    public AudioClip[] shield_down_sound;
    public AudioClip[] shield_up_sound;

    public GameObject lightning_spawn_effect_prefab;

    /// <summary>
    /// Set in OnEnable, so it refers to the most recently enabled gun.
    /// </summary>
    public static gun instance = null;

    public float health = 0;
    public float shield = 0;
    /// <summary>
    /// Ranges from 0 to 1. TryShieldRepel fires only at exactly 1, and UpdateShield refills it
    /// clamped to 1.
    /// </summary>
    public float m_shield_repel_charge = 0;
    public WeaponType current_weapon = WeaponType.Blaster;
    /// <summary>
    /// Seconds the current weapon has continuously held less than one unit of ammo; it resets as
    /// soon as ammo reaches 1.
    /// </summary>
    public float m_time_with_low_ammo = 0;

    /// <summary>
    /// The weapon seen last frame. It starts as Invalid, so the first Update always plays the
    /// select sound without running either cleanup branch.
    /// </summary>
    public WeaponType previous_weapon = WeaponType.Invalid;

    public bool used_blaster_weapon = false;
    public bool used_lightning_weapon = false;
    public bool used_beam_weapon = false;
    public bool used_shield_repel = false;
    public bool shield_was_hit = false;

    private float last_fire_time = 0;
    private float last_hit_time = 0;
    private float m_last_shield_repel_time = 0;

    /// <summary>
    /// Number of bolts fired this frame, which is also the index of the next free slot in
    /// active_lightning_bolts.
    /// </summary>
    private int next_lightning_bolt = 0;
    /// <summary>
    /// Three pooled bolts cap simultaneous lightning touches at three.
    /// </summary>
    private LightningBolt[] active_lightning_bolts = new LightningBolt[3];
    private EventSystem ev_system = null;

    public WeaponState[] weapon_states = null;


    private SDFFader fader;
    /// <summary>
    /// While true, lightning does not fire until a new touch begins with ammo above zero.
    /// </summary>
    private bool lightning_stalled = false;

    private TurretAim turret_aim;

    /// <summary>
    /// Countdown timers in seconds; a positive value means the power-up is active.
    /// </summary>
    private float shield_boost_time_remaining = 0.0f;
    private float ammo_infinite_time_remaining = 0.0f;
    private float minigun_boost_time_remaining = 0.0f;

    private GameObject lightning_spawn_effect = null;

    /// <summary>
    /// The beam being charged by the held touch; null when no beam is charging.
    /// </summary>
    private Beam beam = null;
    private BeamConfig current_beam_config = null;

    private Shield m_shield_component = null;
    /// <summary>
    /// Missile salvo state: the weapon colour to launch, missiles left and the time of the next
    /// launch.
    /// </summary>
    private WeaponType m_missile_salvo_weapon_type;
    private int m_missile_salvo_count = 0;
    private float m_missile_salvo_next_launch_time = 0;
    /// <summary>
    /// Seconds of continuous lightning or beam firing, passed to TutorialManager.
    /// </summary>
    private float m_time_firing_lightning = 0;
    private float m_time_firing_beam = 0;

    /// <summary>
    /// These properties read GameConfig on every access, so config changes take effect at once.
    /// </summary>
    public float barrel_offset { get { return game.GameConfig.gun.visuals.barrel_offset; } }
    public float bullet_spawn_offset { get { return game.GameConfig.gun.visuals.bullet_spawn_offset; } }

    public float max_health { get { return game.GameConfig.gun.health; } }
    public float max_shield { get { return game.GameConfig.shield.energy; } }

    public float shield_recharge_pause { get { return game.GameConfig.shield.energy_recharge.pause; } }
    public float shield_recharge_rate { get { return game.GameConfig.shield.energy_recharge.rate; } }
    public float shield_repel_recharge_pause { get { return game.GameConfig.shield.repel_recharge.pause; } }
    public float shield_repel_recharge_rate { get { return game.GameConfig.shield.repel_recharge.rate; } }

    public bool is_shield_boosted { get { return shield_boost_time_remaining > 0.0f; } }
    public bool is_ammo_infinite { get { return ammo_infinite_time_remaining > 0.0f; } }
    public bool is_minigun_bossted { get { return minigun_boost_time_remaining > 0.0f; } }

    void OnEnable() {
        last_fire_time = 0 ;
        shield_boost_time_remaining = 0;
        ammo_infinite_time_remaining = 0;
        minigun_boost_time_remaining = 0;

        m_time_firing_lightning = 0;
        // Repel starts fully charged, so it can be used right away.
        m_shield_repel_charge = 1;
        m_last_shield_repel_time = 0.0f;

        m_time_with_low_ammo = 0;

        instance = this;
        health = max_health;
        shield = max_shield;

        fader = GetComponent<SDFFader>();

        lightning_stalled = false;

        turret_aim = GetComponent<TurretAim>();

        lightning_spawn_effect = Pools.Alloc(lightning_spawn_effect_prefab, Pools.AllocFlags.ACTIVATE);
        lightning_spawn_effect.SetActive(false);
        

        for(int i = 0; i < active_lightning_bolts.Length; ++i) {
            active_lightning_bolts[i] = Pools.Alloc(spark_prefab, Pools.AllocFlags.ACTIVATE).GetComponent<LightningBolt>();
            active_lightning_bolts[i].gameObject.SetActive(false);
            active_lightning_bolts[i].transform.position = Vector3.zero;
            active_lightning_bolts[i].transform.rotation = Quaternion.identity;
            active_lightning_bolts[i].start = Vector2.zero;
            active_lightning_bolts[i].end = Vector2.zero;
        }

        m_shield_component = transform.parent.GetComponentInChildren<Shield>();

        SFX.PlayGameClip(shield_up_sound, 0.0f);

        // Places the last hit two pauses in the past so the shield regenerates from the first
        // frame. With pause 3 the first frame sees 6 seconds elapsed, and the previous-frame check
        // (6 - dt <= 3) fails, so SHIELD_UP does not play at start.
        last_hit_time = Time.time - shield_recharge_pause * 2.0f;        

        ev_system = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
        // Slot i holds the state for (WeaponType)i, so every lookup indexes by the enum's integer
        // value. Ammo starts full using the non-weak config.
        weapon_states = new WeaponState[4];
        {
            for(int i = 0; i < weapon_states.Length; i++) {
                weapon_states[i] = new WeaponState();
                weapon_states[i].type = (WeaponType)i;
                weapon_states[i].ammo = game.GameConfig.gun.GetWeaponConfig(weapon_states[i].type, false).GetMaxAmmo();
                weapon_states[i].last_used_time = 0;
            }
        }
    }

    /// <summary>
    /// Returns the pooled objects taken in OnEnable, plus the beam if one is still charging. Beams
    /// already handed to DestroyObjectAfter are not freed here.
    /// </summary>
    void OnDisable() {
        if (lightning_spawn_effect != null) {
            Pools.Free(lightning_spawn_effect.gameObject);
        }
        for(int i = 0; i < active_lightning_bolts.Length; ++i) {
            if (active_lightning_bolts[i] != null) {
                Pools.Free(active_lightning_bolts[i].gameObject);
            }
        }
        if (beam != null) {
            Pools.Free(beam.gameObject);
        }
    }

    /// <summary>
    /// Cycles Beam &lt;- Blaster &lt;- Lightning &lt;- Beam; any other type gives Invalid.
    /// </summary>
    static WeaponType PrevWeapon(WeaponType w) {
        switch(w)
        {
            case WeaponType.Blaster: return WeaponType.Beam;
            case WeaponType.Lightning: return WeaponType.Blaster;
            case WeaponType.Beam: return WeaponType.Lightning;
            default: return WeaponType.Invalid;
        }
    }

    /// <summary>
    /// Cycles Blaster -&gt; Lightning -&gt; Beam -&gt; Blaster; any other type gives Invalid.
    /// </summary>
    static WeaponType NextWeapon(WeaponType w) {
        switch(w)
        {
            case WeaponType.Blaster: return WeaponType.Lightning;
            case WeaponType.Lightning: return WeaponType.Beam;
            case WeaponType.Beam: return WeaponType.Blaster;
            default: return WeaponType.Invalid;
        }
    }

    void Update() {
        // With time frozen, everything is skipped, including ammo, shield and power-up timers.
        if (Time.timeScale == 0.0f)
            return;

        // Once dead, the shield object is hidden and no further input or recharge runs.
        if (health <= 0.0f) {
            m_shield_component.gameObject.SetActive(false);
            return;
        }

        TouchPad touch_pad = TouchPad.instance;

        // Falls back to the lowest-numbered enabled weapon. If none is enabled, current_weapon
        // keeps its value.
        if (!game.CurrentLevel.IsWeaponEnabled(current_weapon)) {
            for(int i = 0; i < 4; i++) {
                if (game.CurrentLevel.IsWeaponEnabled((WeaponType)i)) {
                    current_weapon = (WeaponType)i;
                    break;
                }
            }
        }


        // Number keys switch only to enabled weapons, and at most one switch happens per frame,
        // with 1 taking priority.
        if (Input.GetKeyDown(KeyCode.Alpha1) && game.CurrentLevel.IsWeaponEnabled(WeaponType.Blaster)) {
            current_weapon = WeaponType.Blaster;
        } else if(Input.GetKeyDown(KeyCode.Alpha2) && game.CurrentLevel.IsWeaponEnabled(WeaponType.Lightning)) {
            current_weapon = WeaponType.Lightning;
        } else if(Input.GetKeyDown(KeyCode.Alpha3) && game.CurrentLevel.IsWeaponEnabled(WeaponType.Beam)) {
            current_weapon = WeaponType.Beam;
        }

        // On a switch, lightning visuals are hidden, and a charging beam is discharged and freed
        // after 10 seconds. Setting beam to null makes UpdateBeamFire wait for a new press.
        if (previous_weapon != current_weapon) {
            if (previous_weapon == WeaponType.Lightning) {
                lightning_spawn_effect.SetActive(false);

                for(int i = 0; i < active_lightning_bolts.Length; ++i) {
                    active_lightning_bolts[i].gameObject.SetActive(false);
                }
            }
            else if(previous_weapon == WeaponType.Beam && beam != null) {
                beam.Discharge();
                game.DestroyObjectAfter(beam.gameObject, 10);
                beam = null;
            }

            SFX.Play(ESound.UI_HUD_WEAPON_SELECT);
        }

        previous_weapon = current_weapon;


        // No firing while the pointer is over UI or while the weapon panel was held this frame.
        if (!ev_system.IsPointerOverGameObject() && WeaponPanel.lastHeld != Time.frameCount) {
            if (current_weapon == WeaponType.Lightning) {
                UpdateLightningFire();
            } else if(current_weapon == WeaponType.Beam) {
                UpdateBeamFire();
            }
            else {
                UpdateProjectileFire();
            }
        }

        // The spawn effect shows only when at least one bolt actually fired this frame.
        if (current_weapon == WeaponType.Lightning && next_lightning_bolt > 0) {
            lightning_spawn_effect.SetActive(true);
        } else {
            lightning_spawn_effect.SetActive(false);
        }

        if(fader) {
            // Greys and fades the gun while the current weapon has less than one unit of ammo.
            if (weapon_states[(int)current_weapon].ammo < 1.0f) {
                fader.target_grey = 1;
                fader.target_fade = 0.5f;
            } else {
                fader.target_grey = 0;
                fader.target_fade = 1;
            }
        }

        if (Input.GetKeyDown(KeyCode.Space)) {
            TryShieldRepel();
        }

        // Launches one missile per salvo_interval until the count reaches zero. With
        // salvo_switches_colour, each missile takes the weapon selected at its own launch time.
        if (m_missile_salvo_count > 0 && Time.time >= m_missile_salvo_next_launch_time) {
            MissileLauncherConfig config = (MissileLauncherConfig)game.GameConfig.gun.GetWeaponConfig(WeaponType.Missile, false);

            if (config.salvo_switches_colour) {
                m_missile_salvo_weapon_type = current_weapon;
            }

            m_missile_salvo_count -= 1;
            m_missile_salvo_next_launch_time = Time.time + config.salvo_interval;

            AbilitySpawnMissile();
        }

        UpdateShield();

        // Infinite ammo keeps every weapon full. Otherwise ammo refills after the pause at rate
        // per second, so rate 2 at dt 0.016 adds 0.032 per frame, capped at max.
        for (int i = 0; i < weapon_states.Length; i++) {
            WeaponState state = weapon_states[i];
            WeaponConfig config = game.GameConfig.gun.GetWeaponConfig(state.type, false);

            if (ammo_infinite_time_remaining > 0.0f) {
                state.ammo = config.GetMaxAmmo();
            }
            else if (Time.time - state.last_used_time > config.ammo_recharge.GetPause()) {
                state.ammo = Mathf.Min(state.ammo + config.ammo_recharge.rate * Time.deltaTime, config.GetMaxAmmo());
            }
        }

        float ammo, max_ammo;
        GetAmmo(current_weapon, out ammo, out max_ammo);

        if (ammo < 1.0) {
            m_time_with_low_ammo += Time.deltaTime;
        } else {
            m_time_with_low_ammo = 0.0f;
        }

        // These timers tick after being used this frame; the shield boost timer ticks in
        // UpdateShield.
        if (ammo_infinite_time_remaining > 0.0f)
        {
            ammo_infinite_time_remaining -= Time.deltaTime;
        }

        if (minigun_boost_time_remaining > 0.0f)
        {
            minigun_boost_time_remaining -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Needs the level to allow repel and a full charge. Shield is raised to at least
    /// repel_min_shield_boost, then the extra boost is added and the result capped: shield 5, min
    /// 20, extra 10 and max 100 give 30.
    /// </summary>
    public void TryShieldRepel() {
        if (game.CurrentLevel.m_enable_shield_repel && m_shield_repel_charge == 1) {
            m_shield_component.RepelEnemies();
            m_shield_repel_charge = 0;
            m_last_shield_repel_time = Time.time;
            shield = Mathf.Min(Mathf.Max(shield, game.GameConfig.shield.repel_min_shield_boost) + game.GameConfig.shield.repel_extra_shield_boost, max_shield);
            used_shield_repel = true;
        }
    }

    /// <summary>
    /// Each frame, up to three touches each try to fire a bolt. The turret is aimed at each touch
    /// in turn, so it ends up pointing at the last one.
    /// </summary>
    void UpdateLightningFire() {
        TouchPad touch_pad = TouchPad.instance;

        // A stall clears only when a touch begins while the current weapon has ammo left.
        if (lightning_stalled && (weapon_states[(int)current_weapon].ammo > 0.0f)) {
            for(int i = 0; i < touch_pad.num_touches; ++i) {
                if (touch_pad.touches[i].phase == TouchPhase.Began) {
                    lightning_stalled = false;
                }
            }
        }

        int num_touches = Mathf.Min(touch_pad.num_touches, active_lightning_bolts.Length);

        // The count is rebuilt every frame, and slots at or past it are hidden at the end.
        next_lightning_bolt = 0;

        if (!lightning_stalled) {
            for(int i = 0; i < num_touches; ++i) {
                Vector3 touch = touch_pad.touches[i].world_position;
                Vector3 dir = touch - transform.position;
                float tur_angle = Mathf.Atan2(dir.x, dir.y);
                turret_aim.angle = tur_angle * Mathf.Rad2Deg;

                if (!AttemptFireLightning(touch)) {
                    lightning_stalled = true;
                } else {
                    next_lightning_bolt++;
                }
            }
        }
        
        if (!lightning_stalled && num_touches > 0) {
            m_time_firing_lightning += Time.deltaTime;
        } else {
            m_time_firing_lightning = 0;
        }

        for(int i = next_lightning_bolt; i < active_lightning_bolts.Length; ++i) {
            active_lightning_bolts[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fires one shot per touch that began this frame. Several new touches in one frame fire
    /// several shots.
    /// </summary>
    void UpdateProjectileFire() {
        TouchPad touch_pad = TouchPad.instance;

        for(int i = 0; i < touch_pad.num_touches; ++i) {
            if (touch_pad.touches[i].phase == TouchPhase.Began) { 
                Vector3 touch = touch_pad.touches[i].world_position;
                Vector3 dir = touch - transform.position;
                float tur_angle = Mathf.Atan2(dir.x, dir.y);
                turret_aim.angle = tur_angle * Mathf.Rad2Deg;

                AttemptFireProjectile(touch);
            }
        }
    }

    /// <summary>
    /// Only the first touch drives the beam. Its end is pushed 100 units along the aim line, or 2
    /// units past the first EnemyShield hit.
    /// </summary>
    void UpdateBeamFire() {
        TouchPad touch_pad = TouchPad.instance;

        bool success = false;
        bool press = false;

        Vector2 start = Vector2.zero, end = Vector2.zero;

        if (touch_pad.num_touches > 0) {
            Vector3 touch = touch_pad.touches[0].world_position;
            Vector3 dir = touch - transform.position;
            float tur_angle = Mathf.Atan2(dir.x, dir.y);
            turret_aim.angle = tur_angle * Mathf.Rad2Deg;

            Quaternion rotation = Quaternion.AngleAxis(-turret_aim.angle, Vector3.forward);
            Vector3 barrel_direction = rotation * Vector3.up;

            Vector3 spawn_pos = turret_aim.transform.TransformPoint(turret_aim.localOrigin + (bullet_spawn_offset + turret_aim.localDistance) * barrel_direction);

            start = spawn_pos;
            end = new Vector2(touch.x, touch.y);
            {
                Vector2 s = start;
                Vector2 e = end;
                Vector2 dir2 = (e - s).normalized;
                end = s + dir2 * 100;
                RaycastHit2D hit = Physics2D.Raycast(s, dir2, 100, LayerMask.GetMask("EnemyShield"));
                
                if (hit.collider != null) {
                    enemy e_comp = Utils.FindParentWithComponent<enemy>(hit.collider.gameObject);
                    end = hit.point + dir2 * 2.0f;
                }
            }

            // A new beam starts only on a Began touch; holding a touch without a beam creates
            // nothing.
            press = touch_pad.touches[0].phase == TouchPhase.Began;
            success = true;
        }

        if (beam == null) {
            m_time_firing_beam = 0.0f;
            // Starting costs beam.ammo_use. If ammo is short, the weak config and level 0 are used
            // instead.
            if (success && press) {
                bool failed = !UseAmmo(current_weapon, game.GameConfig.gun.beam.ammo_use);
                current_beam_config = (BeamConfig)game.GameConfig.gun.GetWeaponConfig(current_weapon, failed);
                beam = Pools.Alloc(beam_prefab, Pools.AllocFlags.ACTIVATE).GetComponent<Beam>();
                beam.m_start = start;
                beam.m_end = end;
                beam.m_maximum_thickness = current_beam_config.width;
                beam.m_maximum_brightness = current_beam_config.brightness;
                beam.m_level = failed ? 0 : game.Instance.debug_weapon_level;
                beam.BeginCharging(current_beam_config.charge_per_second);
                used_beam_weapon = true;
                TutorialManager.OnWeaponFire(WeaponType.Beam, failed, 0);
            }
        }
        else {
            // A zero-cost UseAmmo still stamps last_used_time, which keeps ammo recharge paused
            // while the beam is held.
            m_time_firing_beam += Time.deltaTime;
            TutorialManager.OnWeaponFire(WeaponType.Beam, beam.m_level == 0, m_time_firing_beam);
            UseAmmo(current_weapon, 0);
            if (success) {
                beam.m_start = start;
                beam.m_end = end;
            }
            // The hit box spans the beam's length and twice its thickness, rotated to the beam's
            // angle and centred between its ends.
            Vector2 beam_dir = (beam.m_end - beam.m_start);
            Vector2 center = (beam.m_start + beam.m_end) * 0.5f;
            Vector2 size = new Vector2(beam_dir.magnitude, beam.GetThickness() * 2);

            float beam_angle = Mathf.Atan2(beam_dir.y, beam_dir.x);

            Collider2D[] hits = Physics2D.OverlapBoxAll(center, size, beam_angle * Mathf.Rad2Deg, LayerMask.GetMask("Enemy", "EnemyShield", "PowerUp"));
            DamageReceiver[] targets = hits.Select(a => Utils.FindParentWithComponent<DamageReceiver>(a.gameObject)).Distinct().ToArray();

            // Damage is dealt only on discharge, which happens when the touch is released or the
            // charge reaches 1. It hits the targets found in this frame's box.
            if (!success || beam.m_charge == 1.0f) {
                TutorialManager.OnBeamDischarge(beam.m_charge);
                beam.Discharge();
                game.DestroyObjectAfter(beam.gameObject, 10);
                // A split adds two short-lived beams 50 units each way, perpendicular to the main
                // beam from the touch point. They are 0.75 of its width, charge ten times faster
                // and discharge themselves, and they are not tracked in beam.
                if (success && current_beam_config.split) {
                    Vector2 n = (beam.m_end - beam.m_start).normalized;
                    Vector2 nP = new Vector2(-n.y, n.x);

                    Beam ba = Pools.Alloc(beam_prefab, Pools.AllocFlags.ACTIVATE).GetComponent<Beam>();
                    ba.m_start = touch_pad.touches[0].world_position;
                    ba.m_end = ba.m_start + nP * 50;
                    ba.m_maximum_thickness = current_beam_config.width * 0.75f;
                    ba.m_maximum_brightness = current_beam_config.brightness;
                    ba.m_level = 1;
                    ba.BeginCharging(current_beam_config.charge_per_second * 10);
                    ba.m_auto_discharge = true;

                    Beam bb = Pools.Alloc(beam_prefab, Pools.AllocFlags.ACTIVATE).GetComponent<Beam>();
                    bb.m_start = touch_pad.touches[0].world_position;
                    bb.m_end = bb.m_start - nP * 50;
                    bb.m_maximum_thickness = current_beam_config.width * 0.75f;
                    bb.m_maximum_brightness = current_beam_config.brightness;
                    bb.m_level = 1;
                    bb.BeginCharging(current_beam_config.charge_per_second * 10);
                    bb.m_auto_discharge = true;
                }

                // Damage scales with charge: 40 per unit at charge 0.5 gives 20, and a full charge
                // with max_charge_damage 30 gives 40 + 30 = 70.
                float damage = current_beam_config.damage_per_unit_of_charge * beam.m_charge;
                if (beam.m_charge == 1.0f)
                {
                    damage += current_beam_config.max_charge_damage;
                }

                for(int i = 0; i < targets.Length; ++i) {
                    DamageReceiver enemy = targets[i];
                    if (enemy != null && enemy.Damage(null, enemy.gameObject, center, Vector2.zero, damage, current_beam_config)) {
                        // Level 1 or higher uses variant level - 1, so level 3 maps to
                        // WEAPON_BEAM_0 + 2; level 0 uses variant 1.
                        int beam_sound_variant = beam.m_level >= 1 ? (beam.m_level - 1) : 1;

                        SFX.Play((ESound)((int)ESound.WEAPON_BEAM_0 + beam_sound_variant), transform.position.x * SoundEffectConfig.s_pan_width_multipler);
                        if (Random.Range(0.0f, 1.0f) <= 0.2f) {
                            SFX.Play((ESound)((int)ESound.WEAPON_BEAM_DAMAGE_0 + beam_sound_variant), transform.position.x * SoundEffectConfig.s_pan_width_multipler);
                        }
                    }
                }
                
                // Clearing the reference lets the next Began touch start a new beam.
                beam = null;
            }
        }
    }

    /// <summary>
    /// All or nothing: if ammo is below amount, nothing is deducted and false is returned.
    /// last_used_time is stamped either way, so failed attempts also delay recharge.
    /// </summary>
    bool UseAmmo(WeaponType weapon, float amount) {
        game.ObjectiveTracker.RecordWeaponUse(weapon); // This is a *bit* odd, but will keep track correctly
        WeaponState state = weapon_states[(int)weapon];
        state.last_used_time = Time.time;
        if (state.ammo >= amount) {
            state.ammo -= amount;
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Costs deltaTime per bolt per frame, which is one unit per second for each held touch.
    /// Without enough ammo the bolt fires weak, at strength 0 and with the weak config.
    /// </summary>
    bool AttemptFireLightning(Vector3 target_pos) {
        float time_delta = Time.deltaTime;
        int strength = 0;

        bool weak = !UseAmmo(current_weapon, time_delta);
        
        if (!weak) {
            strength = game.Instance.debug_weapon_level;
        }

        WeaponConfig config = game.GameConfig.gun.GetWeaponConfig(current_weapon, weak);

        // The caller clamps touches to three, so this index stays within the array.
        LightningBolt active_lightning_bolt = active_lightning_bolts[next_lightning_bolt];

        LightningConfig lightning_config = (LightningConfig)config;
        
        Quaternion rotation = Quaternion.AngleAxis(-turret_aim.angle, Vector3.forward);
        Vector3 barrel_direction = rotation * Vector3.up;

        Vector3 spawn_pos = turret_aim.transform.TransformPoint(turret_aim.localOrigin + (bullet_spawn_offset + turret_aim.localDistance) * barrel_direction);

        Vector2 origin = new Vector2(spawn_pos.x, spawn_pos.y);
        Vector2 target = new Vector2(target_pos.x, target_pos.y);

        Vector2 dir = (target - origin).normalized;
        float dist = (target - origin).magnitude;
        // The bolt is shortened to the first EnemyShield it meets.
        RaycastHit2D hit = Physics2D.Raycast(origin, dir, dist, LayerMask.GetMask("EnemyShield"));

        if (hit.collider != null) {
            target = hit.point;
            dir = (target - origin).normalized;
        }

        lightning_spawn_effect.transform.position = origin;
        lightning_spawn_effect.transform.rotation = rotation;

        active_lightning_bolt.level = strength;
        active_lightning_bolt.gameObject.SetActive(true);
        active_lightning_bolt.start = origin;
        active_lightning_bolt.end = target;
        // The colour eases 10% per frame toward the config colour instead of jumping.
        active_lightning_bolt.col = Color.Lerp(active_lightning_bolt.col, lightning_config.colour, 0.1f);
        float attack_radius = lightning_config.bolt_radius;
        Vector2 center;
        float radius;
        // Along the path, the circle encloses the whole bolt plus two radii of margin: origin
        // (0,0), target (0,10) and radius 1 give centre (0,5) and radius 7. Otherwise only the
        // area around the bolt's end is searched.
        if (lightning_config.attack_along_path) {
            center = (origin + target) * 0.5f;
            radius = (origin - target).magnitude * 0.5f + 2.0f * attack_radius;
        }
        else {
            center = target;
            radius = attack_radius;
        }

        Collider2D[] hits = Physics2D.OverlapCircleAll(center, radius, LayerMask.GetMask("Enemy", "EnemyShield", "PowerUp"));
        DamageReceiver[] targets = hits.Select(a => Utils.FindParentWithComponent<DamageReceiver>(a.gameObject)).Distinct().ToArray();

        active_lightning_bolt.offshoots = null;

        // c scans every candidate, and targeti counts the accepted ones, capped at 6 per bolt.
        for (int targeti = 0, c = 0; c < targets.Length && targeti < 6; c++) {
            Vector2 tpos = targets[c].transform.position;

            // Power-ups must lie within attack_radius of the bolt's end, not just anywhere along
            // it.
            if (targets[c].gameObject.layer == LayerMask.NameToLayer("PowerUp")) {
                float d = (tpos - target).magnitude;
                if (d > attack_radius) {
                    continue;
                }
            }


            // Projects the target onto the bolt, clamped to [0, dist], to find its nearest point.
            // With origin (0,0), dir (0,1), dist 10 and target (3,4), the anchor is (0,4) and the
            // distance is 3.
            float dot = Mathf.Clamp(Vector2.Dot(tpos - origin, dir), 0, dist);
            Vector2 anchor_pos = origin + dot * dir;
            Vector2 to_target = tpos - anchor_pos;
            Vector2 to_target_norm = to_target.normalized;
            Vector2 relative_tangent = new Vector2(-to_target_norm.y, to_target_norm.x);
            float to_target_length = to_target.magnitude;

            int num_offshoots = 0;
            float offshoot_distance = 0;

            Vector2 original_target_pos = tpos;

            // For a shielded target the distance is measured to the shield's edge: collider radius
            // times absolute x scale is subtracted, and three offshoots are added around it.
            if (targets[c].shield != null && targets[c].shield_level > 0) {
                CircleCollider2D shield_collider = targets[c].shield.GetComponent<CircleCollider2D>();
                if (shield_collider != null) {
                    float collider_radius = shield_collider.radius;
                    to_target_length -= collider_radius * Mathf.Abs(targets[c].shield.transform.lossyScale.x);
                    tpos = anchor_pos + (to_target.normalized * to_target_length);

                    num_offshoots = 3;
                    offshoot_distance = collider_radius;
                }
            }

            // Only targets whose measured distance is under attack_radius are struck.
            if (to_target_length < attack_radius) {
                targeti++;

                active_lightning_bolt.AddOffshoot(tpos);

                for(int j = 0; j < num_offshoots; ++j) {
                    // A random sideways offset is projected back onto a circle of radius
                    // offshoot_distance around the target's centre.
                    Vector2 tg_pos = tpos + relative_tangent * Random.Range(-offshoot_distance, offshoot_distance) * 1.5f;
                    tg_pos = original_target_pos + (tg_pos - original_target_pos).normalized * offshoot_distance; // limit to circle of original target

                    active_lightning_bolt.AddOffshoot(tg_pos);
                }

                // Damage per frame is damage_per_second times deltaTime, so it totals the
                // per-second value over one second of holding.
                if (targets[c].Damage(null, targets[c].gameObject, anchor_pos, Vector2.zero, lightning_config.damage_per_second * Time.deltaTime, config)) {
                    // Same variant mapping as the beam: strength 0 uses variant 1, and higher
                    // strengths use strength - 1.
                    int lightning_sound_variant = strength >= 1 ? (strength - 1) : 1;

                    SFX.Play((ESound)((int)ESound.WEAPON_LIGHTNING_0 + lightning_sound_variant), transform.position.x * SoundEffectConfig.s_pan_width_multipler);
                    if (Random.Range(0.0f, 1.0f) <= 0.2f) {
                        SFX.Play((ESound)((int)ESound.WEAPON_LIGHTNING_DAMAGE_0 + lightning_sound_variant), transform.position.x * SoundEffectConfig.s_pan_width_multipler);
                    }
                }
            }
        }


        TutorialManager.OnWeaponFire(current_weapon, weak, m_time_firing_lightning);

        used_lightning_weapon = true;
        return true;
    }

    /// <summary>
    /// Ignored once health is zero. The hit is recorded and last_hit_time reset before the
    /// invincibility check, so even an invincible gun pauses shield recharge.
    /// </summary>
    public void OnHit(Collider2D collider_hit, GameObject enemy, float damage = 10.0f)
    {
        if (health == 0.0f) {
            return;
        }

        shield_was_hit = true;

        if (enemy != null) {
            game.ObjectiveTracker.RecordHit(enemy.GetComponent<enemy>());
        }

        last_hit_time = Time.time;

        if (game.Instance.invincible)
            return;

        if (collider_hit != null)
        {
            // Shield hits subtract the full damage, floored at 0. A hit anywhere else costs
            // exactly one health, whatever the damage.
            if (collider_hit.gameObject.tag == "Shield")
            {
                m_shield_component.Pulse();
                shield = Mathf.Max(shield - damage, 0.0f);

                if (shield == 0)
                {
                    SFX.Play(ESound.SHIELD_DOWN);
                    TutorialManager.OnShieldDown();
                }
            }
            else
            {
                SFX.PlayGameClip(gun_hit_sound, 0.0f);

                health = Mathf.Max(health - 1.0f, 0.0f);

                // If the gun survives, nearby enemies are cleared and shield is reset to
                // restore_after_hit_ratio of max, replacing its current value.
                if (health > 0.0f)
                {
                    Explosion.Create(game.Instance.effects.gun_hit, transform.position);

                    SFX.PlayGameClip(shield_up_sound, 0.0f);

                    m_shield_component.KillAllEnemiesInRange();

                    shield = max_shield * game.GameConfig.shield.restore_after_hit_ratio;
                }
                else
                {
                    Explosion.Create(game.Instance.effects.gun_death, transform.position);
                }
            }
        }
    }

    /// <summary>
    /// Costs one ammo per shot and fires weak when empty. Only Blaster is handled; any other
    /// current weapon throws.
    /// </summary>
    public bool AttemptFireProjectile(Vector3 target_pos) {
        bool weak = !UseAmmo(current_weapon, 1);

        int strength = weak ? 0 : game.Instance.debug_weapon_level;
        WeaponConfig config = game.GameConfig.gun.GetWeaponConfig(current_weapon, weak);

        GameObject prefab = null;
        float speed = 0;

        switch (current_weapon) {
            case WeaponType.Blaster: {
                // The sound variant is offset directly by strength, which is 0 for weak shots.
                SFX.Play((ESound)((int)ESound.WEAPON_BLASTER_0 + strength), transform.position.x * SoundEffectConfig.s_pan_width_multipler);

                BlasterConfig blaster_config = (BlasterConfig)config;

                prefab = weak ? blaster_weak_prefab : blaster_prefab;
                speed = blaster_config.speed;
                break;
            }
            default: {
                throw new System.ApplicationException("Unexpected weapon type for gun");
            }
        }
        
        if (game.Instance.effects.cursor_click != null) {
            Explosion.Create(game.Instance.effects.cursor_click, target_pos, Vector2.zero, 1.0f);
        }

        last_fire_time = Time.time;

        Quaternion rotation = Quaternion.AngleAxis(-turret_aim.angle, Vector3.forward);
        Vector3 barrel_direction = rotation * Vector3.up;

        Vector3 spawn_pos = turret_aim.transform.TransformPoint(turret_aim.localOrigin + (bullet_spawn_offset + turret_aim.localDistance) * barrel_direction);

        GameObject blaster = Pools.Alloc(prefab);
        blaster.transform.position = spawn_pos;
        blaster.transform.rotation = rotation;

        bullet bullet_component = blaster.GetComponent<bullet>();

        Vector3 diff = target_pos - blaster.transform.position;
        diff.z = 0;
        // Lifetime is distance over speed, so the bullet expires at about the touched point:
        // distance 8 at speed 20 gives 0.4 seconds.
        bullet_component.m_life_time = diff.magnitude / speed;
        bullet_component.m_weapon_config = config;
        bullet_component.m_sub_bullet = false;
        bullet_component.m_strength = strength;

        blaster.SetActive(true);
        // Velocity follows the barrel direction, which was aimed at the touch before this call.
        blaster.GetComponent<Rigidbody2D>().velocity = new Vector2(barrel_direction.x, barrel_direction.y) * speed;

        if (bullet_component.spawnEffect != null) {
            Pools.Alloc(bullet_component.spawnEffect, spawn_pos, rotation, Pools.AllocFlags.ACTIVATE);
        }

        TutorialManager.OnWeaponFire(current_weapon, weak, 0);

        used_blaster_weapon = true;
        return true;
    }

    /// <summary>
    /// Each of these sets the timer to length, replacing any remaining time instead of adding to
    /// it.
    /// </summary>
    public void BoostShield(float length = 10) {
        shield_boost_time_remaining = length;
    }

    public void InfiniteAmmo(float length = 10) {
        ammo_infinite_time_remaining = length;
    }

    public void MinigunBoost(float length = 10) {
        minigun_boost_time_remaining = length;
    }

    void UpdateShield() {
        // A boost pins shield at max. Otherwise shield regenerates once the pause since the last
        // hit has passed.
        if (shield_boost_time_remaining > 0)
        {
            shield = max_shield;
            shield_boost_time_remaining -= Time.deltaTime;
        }
        else if (Time.time - last_hit_time > shield_recharge_pause)
        {
            // Plays SHIELD_UP only on the frame the pause is crossed. With pause 2, a hit at 10
            // and dt 0.02, the frame at 12.01 sees 2.01 > 2 and 1.99 <= 2.
            if(Time.time - Time.deltaTime - last_hit_time <= shield_recharge_pause)
            {
                SFX.Play(ESound.SHIELD_UP);
            }
            shield = Mathf.Min(shield + shield_recharge_rate * Time.deltaTime, max_shield);
        }

        // Repel recharges after its own pause from the last repel, capped at 1.
        if (Time.time - m_last_shield_repel_time > shield_repel_recharge_pause) {
            m_shield_repel_charge = Mathf.Min(m_shield_repel_charge + shield_repel_recharge_rate * Time.deltaTime, 1);
        }
    }

    /// <summary>
    /// max comes from the non-weak config, the same value recharge caps at.
    /// </summary>
    public void GetAmmo(WeaponType weapon, out float current, out float max) {
        WeaponState state = weapon_states[(int)weapon];
        WeaponConfig config = game.GameConfig.gun.GetWeaponConfig(state.type, false);

        current = state.ammo;
        max = config.GetMaxAmmo();
    }
    /// <summary>
    /// Returns the shared WeaponState object, so changes to it affect the gun.
    /// </summary>
    public void GetWeaponState(WeaponType weapon, out WeaponState state) {
        state = weapon_states[(int)weapon];
    }

    /// <summary>
    /// Launches one missile whose prefab matches m_missile_salvo_weapon_type. It uses a fixed
    /// lifetime, strength 1 and the sub-bullet flag, and is fired along the barrel at
    /// missile_start_speed.
    /// </summary>
    void AbilitySpawnMissile() {
        WeaponConfig config = game.GameConfig.gun.GetWeaponConfig(WeaponType.Missile, false);
        MissileLauncherConfig missile_config = (MissileLauncherConfig)config;

        GameObject prefab = null;
        switch(m_missile_salvo_weapon_type) {
            case WeaponType.Beam: prefab = beam_missile_prefab; break;
            case WeaponType.Blaster: prefab = blaster_missile_prefab; break;
            case WeaponType.Lightning: prefab = lightning_missile_prefab; break;
        }

        float speed = missile_config.missile_start_speed;

        last_fire_time = Time.time;

        Quaternion rotation = Quaternion.AngleAxis(-turret_aim.angle, Vector3.forward);
        Vector3 barrel_direction = rotation * Vector3.up;

        Vector3 spawn_pos = turret_aim.transform.TransformPoint(turret_aim.localOrigin + (bullet_spawn_offset + turret_aim.localDistance) * barrel_direction);

        GameObject missile = Pools.Alloc(prefab);
        missile.transform.position = spawn_pos;
        missile.transform.rotation = rotation;

        bullet bullet_component = missile.GetComponent<bullet>();
        bullet_component.m_life_time = missile_config.missile_lifetime;
        bullet_component.m_weapon_config = config;
        bullet_component.m_sub_bullet = true;
        bullet_component.m_strength = 1;
        bullet_component.m_weapon_type = m_missile_salvo_weapon_type;
        missile.SetActive(true);
        missile.GetComponent<Rigidbody2D>().velocity = new Vector2(barrel_direction.x, barrel_direction.y) * speed;

        if (bullet_component.spawnEffect != null) {
            Pools.Alloc(bullet_component.spawnEffect, spawn_pos, rotation, Pools.AllocFlags.ACTIVATE);
        }
    }
}
