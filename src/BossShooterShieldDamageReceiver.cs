/*
 * Routes hits on the boss's shield: an attacker named BossBullet damages the shield through the
 * parent BossShooter, and any other hit only plays the deflect effect.
 */
using UnityEngine;

public class BossShooterShieldDamageReceiver : DamageReceiver 
{
    // The script which owns this
    private BossShooter m_owner;
    
    protected override void OnStart()
    {
        base.OnStart();
        // Found up the parent chain, so OnDamage relies on OnStart having run first.
        m_owner = GetComponentInParent<BossShooter>();
    }

    protected override bool OnDamage(GameObject attacker, GameObject collider, Vector2 blast_source_position, Vector2 blast_vector, float amount, WeaponType weapon_type, float shield_damage_scale)
    {
        // Boss bullets are damaging, everything else is just deflected.
        if (attacker != null  && attacker.name == "BossBullet")
        {
            m_owner.DamageShield(attacker, blast_source_position, blast_vector);
            enemy_component.PlayShieldHitEffect(true);
        }
        else
        {
            enemy_component.PlayShieldHitEffect(false);
        }
        
        // Returns false for every hit, whether damaging or deflected.
        return false;
    }
}
