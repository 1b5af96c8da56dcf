/*
 * Runs one wing target on a BossBigGun, like the small target but behind a rechargeable shield.
 * Damage spends the shield first and passes on only the unabsorbed part. Health is hurt only once
 * the shield is at zero. Update eases the flash, grey and black fields and calls UpdateShield,
 * keeping the collider off while the target is deactivated, dead or shielded. UpdateShield
 * recharges the shield after a quiet spell since the last shield hit, and plays the brief particle
 * bursts that PlayShieldHitEffect requests.
 */
using UnityEngine;

public class BossBigGunWingTarget : MonoBehaviour {

    public BossBigGun 	m_owner;
    public float 		m_health;
    public SpriteRenderer m_sprite;
    public float 		m_hit_pulse;
    public float 		m_deactivate_grey;
    public float 		m_dead_black;
    public float 		m_deactivate_timer;
    public GameObject   m_death_smoke;    // inserted smoke object. live as long as the target lives.
    public GameObject   m_shield;

    public GameObject   m_shield_down_effect;
    public GameObject   m_shield_up_effect;
    public ParticleSystem m_shield_hit_nodamage_particlesystem_childobject;
    public ParticleSystem m_shield_hit_damage_particlesystem_childobject;

    /// <summary>
    /// Current shield points, from 0 up to the owner's m_wing_target_max_shield. Any value above
    /// zero blocks health damage.
    /// </summary>
    public float        m_shield_level;
    float               m_last_shield_hit_time;
    /// <summary>
    /// Seconds left for each shield-hit particle system to keep playing. PlayShieldHitEffect sets
    /// these to 1/30 and UpdateShield counts them down.
    /// </summary>
    float               m_play_shield_hit_damage;
    float               m_play_shield_hit_nodamage;

    Collider2D 			m_collider;

	public float m_white_normal = 0.2f;
	public float m_white_pulsed = 0.8f;

    public void Rebuild()
    {
    }

	void OnEnable() {
		m_owner = GetComponentInParent<BossBigGun>();
		m_health = m_owner.m_wing_target_health;
		m_collider = GetComponentInChildren<Collider2D>();
	}

    void Update()
    {

        if (Application.isPlaying)
        {
			foreach (SpriteRenderer sprite_renderer in GetComponentsInChildren<SpriteRenderer>())
			{
				sprite_renderer.material.SetFloat("_WhiteStrength", Mathf.Lerp(m_white_normal, m_white_pulsed, m_hit_pulse));
				sprite_renderer.material.SetFloat("_Grey", m_deactivate_grey);
				sprite_renderer.material.SetColor("_Color", Color.Lerp(Color.white, Color.black, m_dead_black));
			}

            bool enable_collider = true;

            float dgpt = Time.deltaTime * 10.0f;

            if (m_deactivate_timer > 0.0f)
            {
                m_deactivate_timer = Mathf.Max(m_deactivate_timer - Time.deltaTime, 0.0f);
                m_deactivate_grey = Mathf.MoveTowards(m_deactivate_grey, 1.0f, dgpt);
                enable_collider = false;

                if (m_deactivate_timer <= 0.0f)
                {
                    Explosion.Create(m_owner.m_vfx_target_reactivate, transform.position, transform.up);
                }
            }
            else
            {
                m_deactivate_grey = Mathf.MoveTowards(m_deactivate_grey, 0.0f, dgpt);
            }

            if (m_health > 0.0f)
            {
                m_dead_black = Mathf.MoveTowards(m_dead_black, 0.0f, dgpt);
            }
            else
            {
                enable_collider = false;
                m_dead_black = Mathf.MoveTowards(m_dead_black, 1.0f, dgpt);
            }

            m_hit_pulse = Mathf.MoveTowards(m_hit_pulse, 0.0f, Time.deltaTime * 2.0f);


            // UpdateShield runs before the collider is set, so a shield raised or dropped this
            // frame affects the collider at once.
            UpdateShield();
            if (m_shield_level > 0.0f)
            {
                enable_collider = false;
            }

            m_collider.enabled = enable_collider;

            if (m_death_smoke != null)
            {
                m_death_smoke.SetActive(m_health == 0.0f);
            }
        }
    }

    public bool Damage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        // While shielded, every hit records its time, which delays recharge. It also shows the
        // damage or no-damage burst, depending on whether the weapon can hurt shields.
        if (m_shield_level > 0.0f)
        {
            m_last_shield_hit_time = Time.time;
            PlayShieldHitEffect(shield_damage_scale > 0);

            // Example: shield 10, amount 30 and scale 0.5 give min(15, 10) = 10 off the shield,
            // which falls to 0. Then 10 / 0.5 = 20 is taken from amount, leaving 10 for health.
            // With scale 0 nothing is absorbed, but the shield stays up, so health is not touched.
            float shield_damage_amount = Mathf.Min(amount * shield_damage_scale, m_shield_level);
            m_shield_level -= shield_damage_amount;
            if (shield_damage_scale > 0)
            {
                amount -= shield_damage_amount / shield_damage_scale;
            }

            if (m_shield_level <= 0.0f)
            {
                PlayShieldDownEffect();
            }
        }

        if (weapon_type != WeaponType.Blaster)
        {
            // scale damage against the big gun by 10%
            amount *= 0.1f;
        }

        // Health drops only once the shield is gone and something is left after absorption and
        // scaling. The 10 left in the example above becomes 1 for a non-Blaster weapon.
        if (m_shield_level <= 0.0f &&
            amount > 0.0f)
        {
            m_health = Mathf.Max(m_health - amount, 0.0f);

            Pulse();
            DeactivateFor(m_owner.m_wing_target_deactivate_time);

            if (m_health == 0.0f)
            {
                Explosion.Create(m_owner.m_vfx_target_die, transform.position, transform.up);
            }
            else
            {
                Explosion.Create(m_owner.m_vfx_target_hit, transform.position, transform.up);
            }

            if ((weapon_type == WeaponType.Blaster) &&
                (m_owner.m_wing_target_score > 0.0f))
            {
                game.Instance.OnAwardPoints(WeaponType.Blaster, transform.position, m_owner.m_wing_target_score, m_owner.m_wing_target_multiplier);
            }
        }

        return false;
    }


    public void Pulse()
    {
        m_hit_pulse = 1.0f;
    }

    public void DeactivateFor(float t)
    {
        m_deactivate_timer = t;
    }

    public bool IsKilled()
    {
        return m_health == 0.0f;
    }

    void UpdateShield()
    {
        if (m_shield != null)
        {
            // Remove shield when dead
            if (!IsKilled() && m_owner.m_stage != BossBigGun.EStage.WaitToDie)
            {

                // Recharge waits until the owner's recharge pause has passed since the last shield
                // hit. m_last_shield_hit_time starts at zero, so an empty shield first charges
                // once Time.time exceeds that pause.
                if (m_shield_level < m_owner.m_wing_target_max_shield &&
                    Time.time - m_last_shield_hit_time > m_owner.m_wing_target_shield_recharge_pause)
                {
                    // The up effect plays only when charging starts from exactly zero, which is
                    // where Damage and the killed case leave the level.
                    if (m_shield_level == 0.0f)
                    {
                        PlayShieldUpEffect();
                    }

                    if (m_owner.m_wing_target_shield_recharge_rate > 0.0f)
                    {
                        // Regen shield over time
                        m_shield_level = Mathf.Min(m_shield_level + Time.deltaTime * m_owner.m_wing_target_shield_recharge_rate, m_owner.m_wing_target_max_shield);
                    }
                    else
                    {
                        // Set it back up when damage stops
                        m_shield_level = m_owner.m_wing_target_max_shield;
                    }
                }
            }
            else
            {
                // A killed target, or any target while the boss is in WaitToDie, keeps no shield.
                m_shield_level = 0.0f;
            }

            // Enable the shield collider while the shield is up
            m_shield.GetComponent<Collider2D>().enabled = m_shield_level > 0.0f;
        }

        if (m_shield_hit_damage_particlesystem_childobject != null)
        {
            // Play is called every frame while the countdown is positive, roughly two frames at 60
            // fps after a hit, then Stop is called.
            if (m_play_shield_hit_damage > 0.0f)
            {
                m_shield_hit_damage_particlesystem_childobject.Play();
            }
            else
            {
                m_shield_hit_damage_particlesystem_childobject.Stop();
            }
            m_play_shield_hit_damage = Mathf.Clamp01(m_play_shield_hit_damage - Time.deltaTime);
        }

        if (m_shield_hit_nodamage_particlesystem_childobject != null)
        {
            if (m_play_shield_hit_nodamage > 0.0f)
            {
                m_shield_hit_nodamage_particlesystem_childobject.Play();
            }
            else
            {
                m_shield_hit_nodamage_particlesystem_childobject.Stop();
            }
            m_play_shield_hit_nodamage = Mathf.Clamp01(m_play_shield_hit_nodamage - Time.deltaTime);
        }

    }

    public void PlayShieldDownEffect()
    {
        Explosion.Create(m_shield_down_effect, transform.position, Vector2.zero, 1.0f);
    }

    public void PlayShieldUpEffect()
    {
        Explosion.Create(m_shield_up_effect, transform.position, Vector2.zero, 1.0f);
    }

    /// <summary>
    /// Only flags which burst to show; UpdateShield starts and stops the particle systems.
    /// </summary>
    public void PlayShieldHitEffect(bool damaged)
    {
        if (damaged)
        {
            m_play_shield_hit_damage = 1.0f / 30.0f;
        }
        else
        {
            m_play_shield_hit_nodamage = 1.0f / 30.0f;
        }
    }
}
