/*
 * Runs one destructible target of a BossOrbiter in the same way as its eye: Damage cuts health and
 * sets a pulse and a deactivate timer, and Update turns them into shader values and collider state
 * each frame. Unlike the eye, it deactivates only on the timer, eases twice as fast, spawns a
 * reactivation effect and favours blaster hits.
 */
using UnityEngine;
using System.Linq;
using System.IO;

public class BossOrbiterTarget : MonoBehaviour
{
    public BossOrbiter m_owner;

    public float m_health;
    public SpriteRenderer m_sprite;
    
    public float m_hit_pulse;
    public float m_deactivate_grey;
    public float m_dead_black;
    public float m_deactivate_timer;
    
    public float m_white_normal = 0.2f;
    public float m_white_pulsed = 0.8f;

    public GameObject m_death_smoke;

    Collider2D m_collider;

    private void OnEnable()
    {
        m_owner = GetComponentInParent<BossOrbiter>();
        // Health is reset from the owner on every enable.
        m_health = m_owner.m_target_health;
        
        m_collider = GetComponentInChildren<Collider2D>();
    }

    private void Update()
    {
        if (Application.isPlaying)
        {
            SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].material.SetFloat("_WhiteStrength", Mathf.Lerp(m_white_normal, m_white_pulsed, m_hit_pulse));
                sprites[i].material.SetFloat("_Grey", m_deactivate_grey);
                sprites[i].material.SetColor("_Color", Color.Lerp(Color.white, Color.black, m_dead_black));
            }
            
            bool enable_collider = true;
            // Grey and black ease at 10 per second, so a full change takes 0.1 seconds.
            float speed = Time.deltaTime * 10f;
            
            if (m_deactivate_timer > 0)
            {
                m_deactivate_timer = Mathf.Max(m_deactivate_timer - Time.deltaTime, 0f);
                m_deactivate_grey = Mathf.MoveTowards(m_deactivate_grey, 1f, speed);
                enable_collider = false;
                // Fires once, on the frame the timer reaches zero; a Damage call in the meantime
                // restarts the timer and postpones the effect.
                if (m_deactivate_timer <= 0f)
                {
                    Explosion.Create(m_owner.m_vfx_target_reactivate, transform.position, transform.up, 0f);
                }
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
                // Zero health keeps the collider off even after the timer has run out.
                enable_collider = false;
                m_dead_black = Mathf.MoveTowards(m_dead_black, 1f, speed);
            }
            
            // The hit flash fades over half a second.
            m_hit_pulse = Mathf.MoveTowards(m_hit_pulse, 0f, Time.deltaTime * 2f);
    
            m_collider.enabled = enable_collider;
            if (m_death_smoke != null)
            {
                // Smoke shows only while health is exactly 0.
                m_death_smoke.SetActive(m_health == 0f);
            }
        }
    }
 
    /// <summary>
    /// Non-blaster damage is cut to a tenth, so a 30-point beam hit removes 3 while a 30-point
    /// blaster hit removes 30. Health clamps at 0, and the method always returns false.
    /// </summary>
    public bool Damage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        if (weapon_type != WeaponType.Blaster)
        {
            amount *= 0.1f;
        }
        
        m_health = Mathf.Max(m_health - amount, 0f);
        
        Pulse();
        // Overwrites any remaining time instead of adding to it.
        DeactivateFor(m_owner.m_target_deactivate_time);
            
        if (m_health == 0f)
        {
            Explosion.Create(m_owner.m_vfx_target_die, transform.position, transform.up, 0f);
        }
        else
        {
            Explosion.Create(m_owner.m_vfx_target_hit, transform.position, transform.up, 0f);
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
