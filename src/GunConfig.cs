/*
 * Groups the gun's health, recharge and visual offsets with a normal and a weak variant of each of
 * the four weapon configs, and hands out the matching weapon config by type.
 */
using UnityEngine;


public class GunConfig : ScriptableObject
{
    [System.Serializable]
    public class Visuals
    {
        public float barrel_offset;
        public float bullet_spawn_offset;
    }

    public float health;
    public BlasterConfig blaster;
    public LightningConfig lightning;
    public MissileLauncherConfig missiles;
    public BeamConfig beam;
    public BlasterConfig weak_blaster;
    public LightningConfig weak_lightning;
    public MissileLauncherConfig weak_missiles;
    public BeamConfig weak_beam;
    public RechargeConfig health_recharge = new RechargeConfig();
    public Visuals visuals = new Visuals();

    /// <summary>
    /// Each of the eight weapon references is swapped for its own clone, so tuning the copy leaves
    /// the shared weapon assets unchanged. All eight must be assigned.
    /// </summary>
    public GunConfig CreateTempCopy()
    {
        GunConfig copy = Object.Instantiate(this);
        copy.blaster = copy.blaster.CreateTempCopy();
        copy.lightning = copy.lightning.CreateTempCopy();
        copy.missiles = copy.missiles.CreateTempCopy();
        copy.beam = copy.beam.CreateTempCopy();
        copy.weak_blaster = copy.weak_blaster.CreateTempCopy();
        copy.weak_lightning = copy.weak_lightning.CreateTempCopy();
        copy.weak_missiles = copy.weak_missiles.CreateTempCopy();
        copy.weak_beam = copy.weak_beam.CreateTempCopy();
        return copy;
    }

    /// <summary>
    /// Maps each of the four weapon types to its normal or weak field. Any other value,
    /// WeaponType.Invalid included, returns null, so callers must check.
    /// </summary>
    public WeaponConfig GetWeaponConfig(WeaponType weapon, bool weak = false)
    {
        switch (weapon)
        {
            case WeaponType.Blaster:
                return weak ? weak_blaster : blaster;
            case WeaponType.Lightning:
                return weak ? weak_lightning : lightning;
            case WeaponType.Missile:
                return weak ? weak_missiles : missiles;
            case WeaponType.Beam:
                return weak ? weak_beam : beam;
            default:
                return null;
        }
    }
}
