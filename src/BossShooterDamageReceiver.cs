/*
 * Forwards each hit on this object unchanged to the BossShooterHitPoint on the same object and
 * returns that component's Damage result as its own.
 */
using UnityEngine;

public class BossShooterDamageReceiver : DamageReceiver
{
	public BossShooterHitPoint m_hit_point_component;
	
	protected override void OnStart()
	{
		base.OnStart();
		
		// Fetched once, after the base setup, and reused for every hit.
		m_hit_point_component = GetComponent<BossShooterHitPoint>();
	}
	
	protected override bool OnDamage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
	{
		return m_hit_point_component.Damage(attacker, collider, blast_source_position, blast_vector, amount, weapon_type, shield_damage_scale);
	}
}
