using UnityEngine;

/// <summary>
/// Also runs in edit mode so the eye tracks in the scene view; the shader, timer and collider work
/// below is gated on play mode.
/// </summary>
[ExecuteInEditMode]
public class BossShooterHitPoint : MonoBehaviour
{
    public BossShooter      m_owner;
    public GameObject       m_eye;                  // The sprite that moves toward your position
    public float            m_hit_pulse;            // 1.0f if we've just been hit
    public float            m_white_normal = 0.2f;
    public float            m_white_pulsed = 0.8f;
    public float            m_deactivate_grey;      // 1.0f if we've been deactivated
    public float            m_dead_black;           // 1.0f if we're dead
    public float            m_health;               // Our current health
    public float            m_deactivate_timer;     // For a period, we are inactive
    public bool             m_is_dead;              // True if we've been destroyed
    public GameObject       m_death_smoke;          // Smoke that comes out of our body when we die
    
    private Collider2D      m_collider;             // Our collider
    private float           m_dead_time;            // How long we've been dead

    private void OnEnable()
    {
        m_owner  = GetComponentInParent <BossShooter>();
        // Health resets to the owner's value every time the component is enabled, not just once.
        m_health = m_owner.m_hit_point_health;
        m_is_dead = false;
        m_collider = GetComponentInChildren<Collider2D>();
    }
    
    private void Update()
    {
        // Only move the eye if we have one.
        if (m_eye != null)
        {
            // Move the eye towards gun.
            Vector3 gunpos = (gun.instance != null) ? gun.instance.transform.position : Vector3.zero;
            // With no gun instance the eye looks toward the world origin.
            Vector3 eyedir = (gunpos - transform.position).normalized;

            // If we're dead, wobble the eye around.
            if (!m_is_dead)
            {
                m_dead_time = 0.0f;
            }
            else
            {
                m_dead_time += Time.deltaTime;
                Vector3 wobble = new Vector3(Mathf.Sin(Time.time * 10.0f), Mathf.Cos(Time.time * 10.0f));

                // Blends from tracking to wobble over the first second of death, since the clamp
                // reaches 1 after one second.
                eyedir = Vector3.Lerp(eyedir, wobble, Mathf.Clamp01(m_dead_time)).normalized;
            }

            // The eye sits a fixed 0.25 units from the hit point centre along the look direction.
            m_eye.transform.position = transform.position + eyedir * 0.25f;
        }

        if (Application.isPlaying)
        {
            // Update shaders
            SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < sprites.Length; ++i)
            {
                // Accessing .material creates a per-renderer material instance, so each eye's tint
                // is independent.
                sprites[i].material.SetFloat("_WhiteStrength", Mathf.Lerp(m_white_normal, m_white_pulsed, m_hit_pulse));
                sprites[i].material.SetFloat("_Grey", m_deactivate_grey);
                sprites[i].material.SetColor("_Color", Color.Lerp(Color.white, Color.black, m_dead_black));
            }

            // Become active if we're not dead and we're not currently inactive.
            bool hitpoint_enabled = true;
            // At 10 per second, grey and black fades take 0.1 s to go fully between 0 and 1.
            float goal_grey_speed = Time.deltaTime * 10.0f;
            if (m_deactivate_timer > 0.0f)
            {
                // Clamped at zero so the reactivate effect below fires once, on the frame the
                // timer crosses zero.
                m_deactivate_timer = Mathf.Max(m_deactivate_timer - Time.deltaTime, 0.0f);
                m_deactivate_grey = Mathf.MoveTowards(m_deactivate_grey, 1.0f, goal_grey_speed);
                hitpoint_enabled  = false;

                // Spawn a reactivate vfx once we reach active.
                if (m_deactivate_timer <= 0.0f)
                {
                    // This also fires when a dead eye's timer runs out, since death does not stop
                    // the timer.
                    Explosion.Create(m_owner.m_vfx_eye_reactivate, transform.position, transform.up);
                }
            }
            else
            {
                m_deactivate_grey = Mathf.MoveTowards(m_deactivate_grey, 0.0f, goal_grey_speed);
            }
            
            // If we are dead, fade to black.
            if (m_health > 0.0f)
            {
                m_dead_black = Mathf.MoveTowards(m_dead_black, 0.0f, goal_grey_speed); 
            }
            else
            {
                // Dead overrides the deactivate timer, so the collider stays off once health
                // reaches zero.
                hitpoint_enabled = false;
                m_dead_black = Mathf.MoveTowards(m_dead_black, 1.0f, goal_grey_speed); 
            }

            // The hit pulse decays at 2 per second, so a full pulse fades in 0.5 s.
            m_hit_pulse = Mathf.MoveTowards(m_hit_pulse, 0.0f, Time.deltaTime * 2.0f);

            // Update properties
            m_collider.enabled = hitpoint_enabled;

            if (m_death_smoke != null)
                m_death_smoke.SetActive(m_health == 0.0f);
        }
    }

    /// <summary>
    /// Every hit, even at zero health, restarts the pulse and deactivation and plays an effect.
    /// </summary>
    public bool Damage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        // Takes less damage from special weapons.
        if (weapon_type != WeaponType.Blaster)
            amount *= 0.1f;

        m_health = Mathf.Max(m_health - amount, 0.0f);
        
        Pulse();
        DeactivateFor(m_owner.m_hit_point_deactivate_time);
        
        if (m_health == 0.0f)
        {
            Explosion.Create(m_owner.m_vfx_eye_die, transform.position, transform.up);
        }
        else
        {
            Explosion.Create(m_owner.m_vfx_eye_hit, transform.position, transform.up);
        }
        
        // Grant points
        if (weapon_type == WeaponType.Blaster && m_owner.m_hit_point_score > 0.0f)
        {
            // Points are awarded per Blaster hit, including hits that land after health is already
            // zero.
            game.Instance.OnAwardPoints(WeaponType.Blaster, transform.position, m_owner.m_hit_point_score, m_owner.m_hit_point_multiplier);
        }
        
        // Always returns false whatever the outcome.
        return false;
    }



    public void Pulse()
    {
        m_hit_pulse= 1.0f;
    }
    public void DeactivateFor(float t)
    {
        m_deactivate_timer = t;
    }
}
