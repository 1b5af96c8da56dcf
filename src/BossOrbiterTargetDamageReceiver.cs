/*
 * Forwards damage from the DamageReceiver base to the BossOrbiterTarget on the same GameObject,
 * looked up once in OnStart after base setup, and returns its result, which is always false.
 */
using UnityEngine;

public class BossOrbiterTargetDamageReceiver : DamageReceiver
{
    public BossOrbiterTarget m_hit_point_component;
    
    protected override void OnStart()
    {
        base.OnStart();
        
        m_hit_point_component = GetComponent<BossOrbiterTarget>();
    }

    protected override bool OnDamage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        return m_hit_point_component.Damage(attacker, collider, blast_source_position, blast_vector, amount, weapon_type, shield_damage_scale);
    }
}
