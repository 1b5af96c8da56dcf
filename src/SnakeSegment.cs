/*
 * Drives one link of a chained snake enemy, where each segment points to a parent and a child,
 * trails its parent within a distance limit, and tints its sprite material according to its role.
 * A segment can be hit only after it has had no child for more than 0.1 seconds while the enemy is
 * unfrozen. Only then is its collider enabled. Damage to a body segment is capped at its share of
 * health, so it deactivates and unlinks at exactly zero, which exposes its parent as the next tail
 * end. Init sets up the cached components and starting scale that Update relies on.
 */
using UnityEngine;

public class SnakeSegment : MonoBehaviour {
    // Components
    public enemy                    m_enemy_component;
    public Snake                    m_snake_component;
    public Rigidbody2D              m_body;
    public DistanceJoint2D          m_distance_joint;
    public Transform                m_front_pivot;
    public Transform                m_back_pivot;
    public SDFSetter                m_sdf_setter;
    public SpriteRenderer           m_body_sprite;
    public CircleCollider2D         m_collider;
    public SnakeSegment             m_parent_segment;
    public SnakeSegment             m_child_segment;

    public Color                    m_invincible_colour;

    // State
    private float                   m_sprite_initial_scale;
    private float                   m_health;
    /// <summary>
    /// Seconds gathered while this segment has no child and the enemy is not frozen; Init resets it
    /// to zero and nothing here lowers it afterward.
    /// </summary>
    public float                    m_time_as_tail_end;

    private bool                    is_tail_end
    {
        // The 0.1 s threshold keeps a segment that was just exposed by its child's death
        // invulnerable and without a collider for a moment.
        get { return m_time_as_tail_end > 0.1f; }
    }
    public void Init()
    {
        m_enemy_component       = GetComponentInParent<enemy>();
        m_snake_component       = GetComponentInParent<Snake>();
        m_sprite_initial_scale  = m_body_sprite.transform.localScale.x;
        // The sprite starts collapsed, and Update grows it back toward the stored x scale at 10
        // units per second, so an initial scale of 1 takes 0.1 s.
        m_body_sprite.transform.localScale  = Vector3.zero;
        // Each segment holds an equal share, so a health of 60 over 6 segments gives 10 each.
        m_health                = m_enemy_component.settings.health / m_enemy_component.settings.num_segments;
        m_time_as_tail_end      = 0;

        m_sdf_setter.Init();
    }

    void Update()
    {
        if (!m_enemy_component.is_frozen && m_child_segment == null)
            m_time_as_tail_end += Time.deltaTime;

        var settings = m_enemy_component.settings;
        m_body_sprite.transform.localScale  = Vector3.MoveTowards(m_body_sprite.transform.localScale, Vector3.one * m_sprite_initial_scale, Time.deltaTime * 10);

        if ( is_tail_end )
        {
            // A negative alpha in a settings colour leaves that material channel untouched, and
            // the same test guards every channel below.
            if (settings.colour_1.a >= 0)
                m_body_sprite.material.SetColor("_RedMap", settings.colour_1);

            // Only the head, which has no parent, shows colours 2 and 3, while body segments clear
            // those channels.
            if ( m_parent_segment == null )
            {
                if (settings.colour_2.a >= 0)
                    m_body_sprite.material.SetColor("_GreenMap", settings.colour_2);
                if (settings.colour_3.a >= 0)
                    m_body_sprite.material.SetColor("_BlueMap", settings.colour_3);
            }
            else
            {
                if (settings.colour_2.a >= 0)
                    m_body_sprite.material.SetColor("_GreenMap", Color.clear);
                if (settings.colour_3.a >= 0)
                    m_body_sprite.material.SetColor("_BlueMap", Color.clear);
            }

            if ( m_sdf_setter != null )
            {
                if ( m_enemy_component.pulse_time > 0 )
                {
                    // Progress shrinks as pulse_time runs down, so the fade moves from the
                    // configured pulse amount back to 1 as the pulse ends.
                    float progress  = m_enemy_component.pulse_time / game.GameConfig.visuals.m_enemy_hit_pulse_length;
                    float value     = Mathf.Lerp(1, game.GameConfig.visuals.m_enemy_hit_pulse_amount, progress);
                    m_sdf_setter.SetFades(value);
                }
                else if ( m_enemy_component.spawn_time <= 0 )
                {
                    // Regular state
                    m_sdf_setter.SetFades(1);
                }
                else if ( m_enemy_component.spawn_time < 0.1f )
                {
                    // Grow
                    float value = (0.1f - m_enemy_component.spawn_time) * 10;
                    // Maps spawn_time from 0.1 down to 0 onto a fade of 0.5 up to 1, so 0.05 gives
                    // 0.75.
                    m_sdf_setter.SetFades(value * 0.5f + 0.5f);
                }
                else if ( m_enemy_component.spawn_time > (m_enemy_component.initial_spawn_time - 0.1f))
                {
                    // Shrink
                    float value = (m_enemy_component.spawn_time - (m_enemy_component.initial_spawn_time - 0.1f)) * 10;
                    // Maps spawn_time from initial_spawn_time down to initial_spawn_time minus 0.1
                    // onto a fade of 1 down to 0.5, so an initial time of 2 and a spawn_time of
                    // 1.95 give 0.75. If initial_spawn_time is under 0.2 the ranges overlap, and
                    // the grow branch is tested first and wins.
                    m_sdf_setter.SetFades(value * 0.5f + 0.5f);
                }
                else
                {
                    // Invisible
                    m_sdf_setter.SetFades(0.5f);
                }
            }
        }
        else
        {
            // Segments that are not yet the damageable tail end are drawn in the invincible
            // colour, and body segments still keep green and blue cleared.
            if (settings.colour_1.a >= 0)
                m_body_sprite.material.SetColor("_RedMap", m_invincible_colour);

            if ( m_parent_segment == null )
            {
                if (settings.colour_2.a >= 0)
                    m_body_sprite.material.SetColor("_GreenMap", m_invincible_colour);
                if (settings.colour_3.a >= 0)
                    m_body_sprite.material.SetColor("_BlueMap", m_invincible_colour);
            }
            else
            {
                if (settings.colour_2.a >= 0)
                    m_body_sprite.material.SetColor("_GreenMap", Color.clear);
                if (settings.colour_3.a >= 0)
                    m_body_sprite.material.SetColor("_BlueMap", Color.clear);
            }
        }

        if ( m_parent_segment != null )
        {
            Vector3 parent_position = m_parent_segment.transform.position;
            Vector3 my_position     = transform.position;
            Vector3 distance        = parent_position - my_position;

            // The limit is the sum of both collider radii, each scaled by its x lossy scale, so
            // neighbouring circles just touch. With radii of 0.5 at scale 1 the limit is 1, and a
            // segment 1.5 away snaps to 1 along the line to its parent. This step only pulls
            // segments together and never pushes them apart.
            float distance_limit    = m_collider.radius * transform.lossyScale.x + m_parent_segment.m_collider.radius * m_parent_segment.transform.lossyScale.x;
            if ( distance.magnitude > distance_limit )
            {
                transform.position  = parent_position - distance.normalized * distance_limit;
            }
        }

        // Segments that are not the tail end have no collider, so collisions and their forwarding
        // reach only the tail end.
        m_collider.enabled      = is_tail_end;
    }

    public void OnCollisionEnter2D(Collision2D coll)
    {
        // Collisions are handed to the shared enemy component, which handles them for the whole
        // snake.
        m_enemy_component.OnCollisionEnter2D(coll);
    }

    public bool Damage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        // Deal damage to head
        if ( is_tail_end )
        {
            // The wrong-weapon multiplier applies only when both the vulnerable weapon and the
            // incoming weapon are set.
            if ( m_enemy_component.settings.vulnerable_weapon != WeaponType.Invalid && weapon_type != WeaponType.Invalid && m_enemy_component.settings.vulnerable_weapon != weapon_type)
            {
                amount    *= game.GameConfig.incorrect_weapon_damage_multiplier;
            }

            // Clamping lets a body segment reach exactly zero for the check below, while the
            // unclamped head is never deactivated here.
            if ( m_parent_segment != null )
                amount      = Mathf.Min(amount, m_health);

            m_health        -= amount;

            // The same possibly clamped amount comes off the shared enemy, and a true result is
            // reported as a kill with the actual weapon type.
            if ( m_enemy_component.DeductHealth(blast_source_position, blast_vector, amount, WeaponType.Invalid, shield_damage_scale) )
            {
                game.Instance.OnKillEnemy( weapon_type, attacker, gameObject );
            }

            if ( m_health == 0 && m_parent_segment != null )
            {
                if ( m_enemy_component.death_effect != null )
                    Explosion.Create(m_enemy_component.death_effect, m_body.position, m_body.velocity + blast_vector, 1.0f);

                // Unlinking leaves the parent childless, so it starts gathering tail-end time and
                // becomes damageable 0.1 s later.
                m_parent_segment.m_child_segment = null;
                gameObject.SetActive(false);
            }
        }

        // Return false so we don't deal double damage
        return false;
    }
}
