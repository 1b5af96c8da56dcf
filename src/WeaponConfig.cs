/*
 * Base weapon asset: subclasses override type, while this class holds ammo, recharge and combo
 * settings. GetMaxAmmo returns max_ammo on Normal and max_ammo_hard for any other difficulty.
 */
using UnityEngine;

public class WeaponConfig : ScriptableObject
{
    public virtual WeaponType type { get { return WeaponType.Invalid; } }
    public bool owned;
    public float max_ammo;
    public float max_ammo_hard;
    public RechargeConfig ammo_recharge = new RechargeConfig();
    public float evader_detection_radius = 1000;
    public float combo_timer = 0.01f;
    public float shield_damage_scale = 1.0f;

    public float GetMaxAmmo()
    {
        return GameSettings.GetGameDifficulty() == GameSettings.Difficulty.Normal ? max_ammo : max_ammo_hard;
    }
};
