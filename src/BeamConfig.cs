/*
 * Tuning values for the beam weapon, reported as WeaponType.Beam through the overridden type
 * property.
 */
using UnityEngine;

public class BeamConfig : WeaponConfig
{
    public override WeaponType type { get { return WeaponType.Beam; } }
    public float charge_per_second;
    public float discharge_time;
    public float damage_per_unit_of_charge;
    public float max_charge_damage;
    public float ammo_use;
    public float width;
    public float brightness;
    public bool split;

    /// <summary>
    /// Returns a runtime clone made with Object.Instantiate, so changes to it leave this asset
    /// untouched.
    /// </summary>
    public BeamConfig CreateTempCopy()
    {
        return Object.Instantiate(this);
    }
}
