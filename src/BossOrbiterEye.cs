/*
 * Drives one eye of a BossOrbiter: Damage lowers its health and sets a hit pulse and a deactivate
 * timer. Each frame, Update eases those values into shader properties, sprite fades, pupil
 * direction and collider state. Health and timing values come from the parent owner, and health is
 * read again on every enable. Because Damage only sets targets, the visible response to a hit
 * plays out over the following frames.
 */
using UnityEngine;
using System.Linq;
using System.IO;

public class BossOrbiterEye : MonoBehaviour
{
    /// <summary>
    /// Replaced in OnEnable by the nearest BossOrbiter up the hierarchy, so a value set in the
    /// inspector is overwritten.
    /// </summary>
    public BossOrbiter m_owner;

    public float m_health;
    public bool m_open;
    public bool m_pupil_roll = false;
    public SpriteRenderer m_open_sprite;
    public SpriteRenderer m_closed_sprite;
    public SpriteRenderer m_pupil_sprite;
    public SpriteRenderer m_sprite;
    
    public float m_hit_pulse;
    public float m_deactivate_grey;
    public float m_dead_black;
    public float m_deactivate_timer;
    
    public float m_white_normal = 0.2f;
    public float m_white_pulsed = 0.8f;

    public GameObject m_death_smoke;

    private Collider2D m_collider;
    /// <summary>
    /// At 0 the pupil tracks the gun and at 1 it spins; the value moves at 1 per second, so a full
    /// switch takes one second.
    /// </summary>
    float m_pupil_roll_interp = 0f;

    private void OnEnable()
    {
        m_owner = GetComponentInParent<BossOrbiter>();
        m_health = m_owner.m_eye_health;
        
        m_collider = GetComponentInChildren<Collider2D>();

        m_pupil_roll = false;
        m_pupil_roll_interp = 0f;
    }

    private void Update()
    {
        if (Application.isPlaying)
        {
            SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < sprites.Length; i++)
            {
                // With the defaults, a fresh hit (pulse 1) gives white strength 0.8, which eases
                // back to 0.2.
                sprites[i].material.SetFloat("_WhiteStrength", Mathf.Lerp(m_white_normal, m_white_pulsed, m_hit_pulse));
                sprites[i].material.SetFloat("_Grey", m_deactivate_grey);
                sprites[i].material.SetColor("_Color", Color.Lerp(Color.white, Color.black, m_dead_black));
            }
            
            Vector2 look_target = Vector2.zero;
            if (gun.instance != null)
            {
                look_target = gun.instance.transform.position;
            }

            // Normal pupil LOOK_AT player stuff!
            Vector2 look = (Utils.V3(look_target) - transform.position).normalized;
            // Unit vector that circles once about every 2.1 seconds (period 2π/3).
            Vector2 roll = new Vector2(Mathf.Sin(Time.time * 3f), Mathf.Cos(Time.time * 3f)).normalized;
            m_pupil_roll_interp = Mathf.MoveTowards(m_pupil_roll_interp, m_pupil_roll ? 1f : 0f, Time.deltaTime);
            // Renormalised because a blend of two unit vectors is shorter than 1; opposite vectors
            // at weight 0.5 give zero, which stays zero.
            Vector2 final = Vector2.Lerp(look, roll, m_pupil_roll_interp).normalized;
            m_pupil_sprite.transform.localPosition = (Vector3)final * 2f;
            
            // Show open or closed sprite.
            float open_enabled = m_open ? 1f : 0f;
            // Greying visually closes the eye: an open eye with grey 0.6 targets alpha 0.4 on the
            // open and pupil sprites and 0.6 on the closed one, with fades running at 5 per
            // second.
            open_enabled *= 1f - m_deactivate_grey;

            m_open_sprite.color = Utils.MoveAlphaTowards(m_open_sprite.color, open_enabled, Time.deltaTime * 5f);
            m_pupil_sprite.color = Utils.MoveAlphaTowards(m_pupil_sprite.color, open_enabled, Time.deltaTime * 5f);
            m_closed_sprite.color = Utils.MoveAlphaTowards(m_closed_sprite.color, 1f - open_enabled, Time.deltaTime * 5f);
            
            bool enable_collider = true;
            float speed = Time.deltaTime * 5f;
            
            // A closed eye behaves like a deactivated one, greying and losing its collider; grey
            // eases at 5 per second, so a full change takes 0.2 seconds.
            if (m_deactivate_timer > 0 || !m_open)
            {
                m_deactivate_timer = Mathf.Max(m_deactivate_timer - Time.deltaTime, 0f);
                m_deactivate_grey = Mathf.MoveTowards(m_deactivate_grey, 1f, speed);
                enable_collider = false;
            }
            else
            {
                m_deactivate_grey = Mathf.MoveTowards(m_deactivate_grey, 0f, speed);
            }
            
            if (m_health > 0f)
            {
                m_dead_black = Mathf.MoveTowards(m_dead_black, 0f, speed);
            }
            else
            {
                enable_collider = false;
                m_dead_black = Mathf.MoveTowards(m_dead_black, 1f, speed);
            }
            
            // Decays at 2 per second, so a hit flash lasts half a second.
            m_hit_pulse = Mathf.MoveTowards(m_hit_pulse, 0f, Time.deltaTime * 2f);
    
            m_collider.enabled = enable_collider;
            if (m_death_smoke != null)
            {
                m_death_smoke.SetActive(m_health == 0f || m_pupil_roll);
            }
        }
    }
 
    /// <summary>
    /// Non-beam damage is cut to a tenth, so a 50-point blaster hit removes 5. Health clamps at
    /// exactly 0, which IsKilled compares against. Every call, even on a dead eye, restarts the
    /// pulse and timer, spawns VFX and can score, then returns false.
    /// </summary>
    public bool Damage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        if (weapon_type != WeaponType.Beam)
        {
            amount *= 0.1f;
        }
        
        m_health = Mathf.Max(m_health - amount, 0f);
        
        Pulse();
        DeactivateFor(m_owner.m_eye_deactivate_time);
            
        if (m_health == 0f)
        {
            Explosion.Create(m_owner.m_vfx_eye_die, transform.position, transform.up, 0f);
        }
        else
        {
            Explosion.Create(m_owner.m_vfx_eye_hit, transform.position, transform.up, 0f);
        }

        // Award points to the player.
        if (weapon_type == WeaponType.Blaster && m_owner.m_target_score > 0f)
        {
            game.Instance.OnAwardPoints(WeaponType.Blaster, transform.position, m_owner.m_target_score, m_owner.m_target_multiplier);
        }
        
        return false;
    }

    public void Pulse()
    {
        m_hit_pulse = 1f;
    }
    
    public void DeactivateFor(float t)
    {
        m_deactivate_timer = t;
    }
    
    public bool IsKilled()
    {
        return m_health == 0f;
    }
}
