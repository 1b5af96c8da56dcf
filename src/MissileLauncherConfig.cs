/*
 * Missile launcher settings: the launcher's own speed and area damage, plus salvo timing and count
 * and the missiles' speed, homing, lifetime and area damage. CreateTempCopy returns a cloned
 * instance that can be changed without touching the asset.
 */
using UnityEngine;

public class MissileLauncherConfig : WeaponConfig
{
    public override WeaponType type { get { return WeaponType.Missile; } }

    public float launcher_speed = 1;

    public AOEDamageConfig launcher_damage = new AOEDamageConfig();

    public int num_missiles = 0;
    public float salvo_interval = .25f;
    public int salvo_count = 30;
    public float missile_start_speed = 1.0f;
    public float missile_homing_speed = 1.0f;
    public float missile_lifetime = 1.0f;
    public AOEDamageConfig missile_damage = new AOEDamageConfig();
    public bool salvo_switches_colour;

    public MissileLauncherConfig CreateTempCopy()
    {
        return Instantiate(this);
    }
}
