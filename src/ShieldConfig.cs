using UnityEngine;

/// <summary>
/// Shield and repel tuning for one shield.
/// </summary>
public class ShieldConfig : ScriptableObject
{
    public float energy = 0;//shield energy to be a shield gainst incoming fire
    public RechargeConfig energy_recharge = new RechargeConfig();

    /// <summary>
    /// After a hit the shield recovers this fraction of its energy.
    /// </summary>
    public float restore_after_hit_ratio = 0.5f;
    public float restore_after_hit_range = 1.0f;


    public float reaction_radius = 0; //stimulus radius for enemy engine room shield system to respond
    public float reaction_damage = 0; //initial shield energy applied to engine room shield
    public bool reaction_owned = false;

    public float repel_range = 2.0f;
    public float repel_dampening = 0.25f;
    public float repel_reflection = 2.0f;
    public float repel_acceleration = 10;
    public float repel_impulse = 50.0f;
    public RechargeConfig repel_recharge = new RechargeConfig();
    public float repel_extra_shield_boost = 10.0f;
    public float repel_min_shield_boost;
    public float repel_incapacitate_time = 1.0f;

    /// <summary>
    /// Runtime copy so changes in play leave the asset alone.
    /// </summary>
    public ShieldConfig CreateTempCopy()
    {
        return Instantiate(this);
    }
}
