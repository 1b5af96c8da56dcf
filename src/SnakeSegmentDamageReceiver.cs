/*
 * Routes damage for a snake segment: OnStart caches the SnakeSegment on the same object, and
 * OnDamage passes each hit to its Damage method and returns that result.
 */
using UnityEngine;

public class SnakeSegmentDamageReceiver : DamageReceiver {
    public SnakeSegment m_segment_component;

    protected override void OnStart()
    {
        base.OnStart();

        m_segment_component = GetComponent<SnakeSegment>();
    }

    protected override bool OnDamage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        return m_segment_component.Damage(attacker, collider, blast_source_position, blast_vector, amount, weapon_type, shield_damage_scale);
    }
}
