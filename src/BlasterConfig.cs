/*
 * Tuning values for the blaster weapon, including sub-cluster timing and two area-damage settings,
 * reported as WeaponType.Blaster.
 */
using UnityEngine;

public class BlasterConfig : WeaponConfig
{
    public override WeaponType type { get { return WeaponType.Blaster; } }
    public float fire_rate;
    public float speed;
    public int subcluster_count;
    public float subcluster_start;
    public float subcluster_interval;
    public AOEDamageConfig damage = new AOEDamageConfig();
    public AOEDamageConfig subcluster_damage = new AOEDamageConfig();

    /// <summary>
    /// Edits to the clone made here do not reach this asset.
    /// </summary>
    public BlasterConfig CreateTempCopy()
    {
        return Object.Instantiate(this);
    }
}
