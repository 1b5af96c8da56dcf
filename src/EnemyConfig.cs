/*
 * Holds the tuning for one kind of enemy as a Unity asset: health, damage, score, movement,
 * launching, shield, colours and path settings. Four values come in pairs, one for Normal
 * difficulty and one for every other difficulty. The Get methods pick between each pair by asking
 * GameSettings on every call, so a change of difficulty takes effect on the next read, with
 * nothing cached here.
 */
using UnityEngine;

public class EnemyConfig : ScriptableObject
{
    public enum SpawnVelocity
    {
        TowardsCentre,
        TowardsPlayer
    }

    public EnemyConfig inherits_from;
    /// <summary>
    /// This public field hides the inherited UnityEngine.Object name property, so code holding an
    /// EnemyConfig reference reads this string while code holding a UnityEngine.Object reference
    /// reads the asset name.
    /// </summary>
    public string name = string.Empty;
    public string type = string.Empty;
    public string name_loc_tag = string.Empty;
    public string sprite_batch_name = string.Empty;
    public WeaponType vulnerable_weapon = WeaponType.Invalid;
    public float health = 1;
    public float damage = 10;
    public float damage_on_hard = 10;
    public int score = 10;
    public float multiplier = 1;
    public float scale_base = 1;
    public float scale_range = 0;
    public float speed_base = 1;
    public float speed_base_hard = 1;
    public float speed_range = 0;
    public Vector2 spawn_angle_variance = new Vector2(0, 0);
    public Vector2 spin = new Vector2(0, 0);
    public float launch_spin = 0;
    public int launch_count = 0;
    public float turn_speed = 2500;
    public float wiggle_speed = 20;
    public float wiggle_size = 1;
    public float evade_speed = 1;
    public float swarm_speed = 1;
    public float launch_distance = 20;
    public float launch_rate = 1;
    public float launch_speed_scale = 2;
    public float launch_phase_interval = 5;
    public float launch_phase_interval_hard = 5;
    public float launch_phase_offset = 0;
    public float launch_spread = 5;
    public bool split_on_death = false;
    public float split_time = -1;
    public float split_distance = -1;
    public float max_shield = 10;
    public float shield_recharge_pause = 2;
    public float shield_recharge_rate = 20;
    /// <summary>
    /// Color.clear is zero in all four channels, so these default to fully transparent.
    /// </summary>
    public Color colour_1 = Color.clear;
    public Color colour_2 = Color.clear;
    public Color colour_3 = Color.clear;
    /// <summary>
    /// The default path is flat at 0 from time 0 to time 1.
    /// </summary>
    public AnimationCurve path = AnimationCurve.Linear(0, 0, 1, 0);
    public Vector2 path_x_range = new Vector2(30, 32);
    public Vector2 path_min_y_range = new Vector2(20, 25);
    public Vector2 path_max_y_range = new Vector2(30, 40);
    public Vector2 path_speed = new Vector2(0.4f, 0.6f);
    public float movement_pause = 2;
    public float movement_pause_hard = 2;
    public Vector2 movement_x_range = new Vector2(-25, 25);
    public Vector2 movement_y_change = new Vector2(-3, -7);
    public WeaponType weapon_type = WeaponType.Invalid;
    public float homing_interpolator = 0;
    public float homing_speed = 0;
    public EnemyConfig child = null;
    public float enemy_shield_damage_scale = 1;
    public AOEDamageConfig explosion_damage = new AOEDamageConfig();
    public SpawnVelocity spawn_velocity = SpawnVelocity.TowardsPlayer;
    public bool is_enemy_projectile = false;
    public float duration = 10;
    public int num_segments = 5;

    /// <summary>
    /// Normal returns damage; every other difficulty value returns damage_on_hard. The three
    /// getters below follow the same rule for their own pair of fields.
    /// </summary>
    public float GetDamage()
    {
        if (GameSettings.GetGameDifficulty() == GameSettings.Difficulty.Normal)
        {
            return damage;
        }
        return damage_on_hard;
    }

    public float GetBaseSpeed()
    {
        if (GameSettings.GetGameDifficulty() == GameSettings.Difficulty.Normal)
        {
            return speed_base;
        }
        return speed_base_hard;
    }

    public float GetLaunchPhaseInterval()
    {
        if (GameSettings.GetGameDifficulty() == GameSettings.Difficulty.Normal)
        {
            return launch_phase_interval;
        }
        return launch_phase_interval_hard;
    }

    public float GetMovementPause()
    {
        if (GameSettings.GetGameDifficulty() == GameSettings.Difficulty.Normal)
        {
            return movement_pause;
        }
        return movement_pause_hard;
    }
}
