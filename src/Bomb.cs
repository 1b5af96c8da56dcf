/*
 * Drives a projectile enemy through three phases. It moves at its starting velocity until a pause
 * from its settings elapses, then speeds up to homing speed along the same direction. If pushed,
 * it moves to the Bullet layer and flies back the way it came. OnEnable resets the phase, layer
 * and start time, so an object that is enabled again restarts the sequence. Any collision with
 * something that has a DamageReceiver on it or a parent deals the configured hit damage and kills
 * the bomb.
 */
using UnityEngine;

public class Bomb : MonoBehaviour
{
    private float m_start_time;

    private enemy m_enemy_component;

    private enum EState
    {
        MOVING_SLOW,
        MOVING_FAST,
        REFLECTED
    }

    private EState m_state;


    public GameObject m_accelerate_effect;

    void OnEnable()
    {
        m_enemy_component = GetComponent<enemy>();
        gameObject.layer = LayerMask.NameToLayer("Enemy");
        m_start_time = Time.time;
        m_state = EState.MOVING_SLOW;
        m_enemy_component.OrientToStartingVelocity(360.0f);
        
        if (m_enemy_component.spawn_effect != null)
        {
            Explosion.Create(m_enemy_component.spawn_effect, m_enemy_component.transform.position, transform.rotation, Vector2.zero, 0.0f);
        }
    }

    void FixedUpdate()
    {
        // Until settings are assigned, no movement or orientation is applied.
        if (m_enemy_component.settings == null)
        {
            return;
        }

        // This is checked every step, and nothing here switches the state back, so once pushed the
        // bomb stays reflected.
        if (m_enemy_component.IsPushed())
        {
            gameObject.layer = LayerMask.NameToLayer("Bullet");
            m_state = EState.REFLECTED;
        }

        if (m_state == EState.REFLECTED)
        {
            // Reflected velocity is homing_speed along the reverse of the starting direction; for
            // example, a starting velocity of (0, -3) with homing_speed 10 gives (0, 10).
            m_enemy_component.velocity = -m_enemy_component.settings.homing_speed * m_enemy_component.starting_velocity.normalized;
        }
        else if(m_state == EState.MOVING_SLOW)
        {
            m_enemy_component.SetToStartingVelocity();
            if (Time.time - m_start_time > m_enemy_component.settings.GetMovementPause())
            {
                if (m_accelerate_effect != null)
                {
                    GameObject accelerate_effect = Explosion.Create(m_accelerate_effect, m_enemy_component.body.position, Vector2.zero, 0.0f);
                    // Parenting the effect to the bomb makes it follow the bomb as it accelerates.
                    accelerate_effect.transform.parent = transform;
                    accelerate_effect.transform.localRotation = Quaternion.identity;
                }
                m_state = EState.MOVING_FAST;
            }
        }
        else
        {
            m_enemy_component.SetVelocity(m_enemy_component.settings.homing_speed * m_enemy_component.starting_velocity.normalized);
        }

        m_enemy_component.OrientInMovingDirection(0.1f, 180.0f, true);
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        DamageReceiver damage_receiver = coll.collider.GetComponentInParent<DamageReceiver>();
        if (damage_receiver != null)
        {
            damage_receiver.Damage(gameObject, coll.gameObject, transform.position, m_enemy_component.body.velocity, m_enemy_component.settings.explosion_damage.hit_damage, m_enemy_component.settings.weapon_type, m_enemy_component.settings.enemy_shield_damage_scale);
            m_enemy_component.Die(true);
        }
    }
}
