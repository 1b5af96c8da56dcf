/*
 * Forwards each damage call received through DamageReceiver to the BossBigGunSmallTarget on the
 * same GameObject, which it finds in OnStart, and returns that target's result.
 */
using UnityEngine;

public class BossBigGunSmallTargetDamageReceiver : DamageReceiver
{
    public BossBigGunSmallTarget m_hit_point_component;

    protected override void OnStart()
    {
        base.OnStart();

        m_hit_point_component = GetComponent<BossBigGunSmallTarget>();
    }

    protected override bool OnDamage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        return m_hit_point_component.Damage(attacker, collider, blast_source_position, blast_vector, amount, weapon_type, shield_damage_scale);
    }
}
