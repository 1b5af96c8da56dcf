/*
 * Runs one small target on a BossBigGun. Damage lowers health, starts a white flash and a
 * deactivation timer, and plays effects. Update eases those fields back each frame, feeds them to
 * every child sprite's material, and turns the collider off while the target is deactivated or
 * dead. Health is refilled from the owner on each enable.
 */
using UnityEngine;

public class BossBigGunSmallTarget : MonoBehaviour {

    public BossBigGun 	m_owner;
    public float 		m_health;
    public SpriteRenderer m_sprite;
    public float 		m_hit_pulse;
    public float 		m_deactivate_grey;
    public float 		m_dead_black;
    public float 		m_deactivate_timer;
    public GameObject   m_death_smoke;    // inserted smoke object. live as long as the target lives.

    Collider2D 			m_collider;

	public float m_white_normal = 0.2f;
	public float m_white_pulsed = 0.8f;

	void OnEnable() {
		m_owner = GetComponentInParent<BossBigGun>();
		m_health = m_owner.m_small_target_health;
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

            // Grey and black move 10 units per second, so a full fade from 0 to 1 takes about 0.1
            // s.
            float dgpt = Time.deltaTime * 10.0f;

            if (m_deactivate_timer > 0.0f)
            {
                // The collider stays off while this timer runs, so a deactivate time of 0.5 keeps
                // the target unhittable for about half a second. The reactivate effect plays on
                // the frame the timer reaches zero.
                m_deactivate_timer = Mathf.Max(m_deactivate_timer - Time.deltaTime, 0.0f);
                m_deactivate_grey = Mathf.MoveTowards(m_deactivate_grey, 1.0f, dgpt);
                enable_collider = false;

                if (m_deactivate_timer <= 0.0f)
                {
                    Explosion.Create(m_owner.m_vfx_small_target_reactivate, transform.position, transform.up);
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

            // The hit flash decays at 2 per second, so white strength falls from m_white_pulsed
            // back to m_white_normal over half a second.
            m_hit_pulse = Mathf.MoveTowards(m_hit_pulse, 0.0f, Time.deltaTime * 2.0f);

            m_collider.enabled = enable_collider;

            if (m_death_smoke != null)
            {
                m_death_smoke.SetActive(m_health == 0.0f);
            }
        }
    }

    public bool Damage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        if (weapon_type != WeaponType.Lightning)
        {
            // scale damage against the big gun by 10%
            amount *= 0.1f;
        }

        // Non-Lightning amounts arrive here at a tenth, so a Blaster hit of 50 costs 5. Health is
        // clamped at 0, so IsKilled and the smoke check can test for exact zero.
        m_health = Mathf.Max(m_health - amount, 0.0f);

        Pulse();
        DeactivateFor(m_owner.m_small_target_deactivate_time);

        if (m_health == 0.0f)
        {
            Explosion.Create(m_owner.m_vfx_small_target_die, transform.position, transform.up);
        }
        else
        {
            Explosion.Create(m_owner.m_vfx_small_target_hit, transform.position, transform.up);
        }

        // Points go only to Blaster hits, and only when the owner sets a positive score.
        if ((weapon_type == WeaponType.Blaster) &&
            (m_owner.m_small_target_score > 0.0f))
        {
            game.Instance.OnAwardPoints(WeaponType.Blaster, transform.position, m_owner.m_small_target_score, m_owner.m_small_target_multiplier);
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
}
