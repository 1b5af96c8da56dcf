/*
 * Forwards damage to the BossBigGunWingTarget on the same GameObject, found in OnStart, and
 * returns its result.
 */
using UnityEngine;

public class BossBigGunWingTargetDamageReceiver : DamageReceiver
{
    public BossBigGunWingTarget m_hit_point_component;

    /// <summary>
    /// Exposes the target's shield object and current shield level to the DamageReceiver base, read
    /// live from the target on every access.
    /// </summary>
    public override GameObject shield { get { return m_hit_point_component.m_shield; } }
    public override float shield_level { get { return m_hit_point_component.m_shield_level; } }

    protected override void OnStart()
    {
        base.OnStart();

        m_hit_point_component = GetComponent<BossBigGunWingTarget>();
    }

    protected override bool OnDamage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        return m_hit_point_component.Damage(attacker, collider, blast_source_position, blast_vector, amount, weapon_type, shield_damage_scale);
    }

}
