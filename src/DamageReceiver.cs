/*
 * Routes damage to an enemy found on this object or one of its parents. Both public Damage
 * overloads end in the virtual OnDamage. By default, OnDamage deducts health from the enemy and
 * reports a kill to the game when the deduction returns true. Subclasses can override OnDamage,
 * OnStart and the shield accessors.
 */
using UnityEngine;

public class DamageReceiver : MonoBehaviour
{
    private enemy m_enemy_component;
    /// <summary>
    /// The enemy is looked up on first use, so the property works even when it is read before Start
    /// has run.
    /// </summary>
    public enemy enemy_component
    {
        get
        {
            if (m_enemy_component == null)
            {
                m_enemy_component = GetComponentInParent<enemy>();
            }
            return m_enemy_component;            
        }
    }

    public virtual GameObject shield { get { return enemy_component.shield; } }
    public virtual float shield_level { get { return enemy_component.shield_level; } }

    void Start()
    {
        m_enemy_component = GetComponentInParent<enemy>();
    }

    void OnEnable()
    {
        // OnStart runs on every enable, not only on the first one.
        OnStart();
    }

    public bool Damage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponConfig weapon_config)
    {
        WeaponType weapon_type = WeaponType.Invalid;
        float shield_damage_scale = 1.0f;

        // With no weapon config, the weapon type is Invalid and the shield damage scale stays at
        // 1.
        if (weapon_config != null)
        {
            weapon_type = weapon_config.type;
            shield_damage_scale = weapon_config.shield_damage_scale;
        }

        return Damage(attacker, collider, blast_source_position, blast_vector, amount, weapon_type, shield_damage_scale);
    }

    public bool Damage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        return OnDamage(attacker, collider, blast_source_position, blast_vector, amount, weapon_type, shield_damage_scale);
    }


    protected virtual void OnStart() { }
    protected virtual bool OnDamage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        if (enemy_component.DeductHealth(blast_source_position, blast_vector, amount, weapon_type, shield_damage_scale))
        {
            game.Instance.OnKillEnemy(weapon_type, attacker, gameObject);
            
            // A return of true means this hit killed the enemy.
            return true;
        }

        return false;
    }
}
