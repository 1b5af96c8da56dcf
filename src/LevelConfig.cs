/*
 * Level asset: timed enemy waves, an objective array of three by default, a background, and
 * switches for which weapons are available. Waves are placed by start time and length, so
 * CalcLength gives the level's duration as the latest wave end. Objectives turn their type, count
 * and filters into a localised goal line through I2 localisation terms. The weapon helpers and
 * CountHumans only read these fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelConfig : ScriptableObject
{
    public bool m_is_boss;
    /// <summary>
    /// Length is the latest wave end, not a sum: waves (start 0, length 10) and (start 5, length
    /// 20) give max(10, 25) = 25. With no waves it is 0.
    /// </summary>
    public float CalcLength()
    {
        float length = 0;
        for (int i = 0; i < m_waves.Count; i++)
        {
            length = Mathf.Max(m_waves[i].m_start + m_waves[i].m_length, length);
        }
        return length;
    }

    public enum SpawnPattern
    {
        Random,
        LowToHigh,
        HighToLow,
        Circle,
        Circle2,
        Spiral,
        Spiral2,
        CentreToExtents,
        Top,
    }

    public enum ObjectiveType
    {
        Score,
        MaxHits,
        SimultaneousKills,
        TotalKills,
        Combo,
        MinRescues,
        RestrictWeapon,
        Invalid
    }

    [System.Serializable]
    public class Wave
    {
        /// <summary>
        /// MemberwiseClone is shallow: value fields such as Vector2 and Color are copied, but the
        /// EnemyConfig references stay shared with the source wave.
        /// </summary>
        public static Wave MakeCopy(Wave other)
        {
            return (Wave)other.MemberwiseClone();
        }

        public string m_name = string.Empty;
        public EnemyConfig m_enemy;
        public EnemyConfig m_drops_powerup;
        public Color m_color = Color.green;
        public long m_rand_seed = 0;
        public float m_start = 0;
        public float m_length = 0;
        public float m_frequency = 1;//enemies/s
        public Vector2 m_arc = new Vector2(-70, 70);
        public bool m_scale_base_override;
        public float m_scale_base = 1;
        public float m_scale_range = 0;
        public bool m_scale_range_override = false;
        public bool m_speed_base_override;
        public float m_speed_base = 1f;
        public float m_speed_range = 0;
        public bool m_speed_range_override = false;
        public bool m_spawn_angle_variance_override = false;
        public Vector2 m_spawn_angle_variance = new Vector2(0, 0);
        public bool m_spin_override = false;
        public Vector2 m_spin = new Vector2(0, 0);
        public bool m_spawn_distance_override = false;
        public float m_spawn_distance = 0;
        public bool m_spawn_distance_range_override = false;
        public float m_spawn_distance_range = 0;
        public SpawnPattern m_pattern = SpawnPattern.Random;
        public float m_hold_pattern = 0;
    };
   
    public bool m_is_demo = false;
    public string m_id = string.Empty;
    public string m_title = string.Empty;
    public List<Wave> m_waves = new List<Wave>();

    public Objective[] m_objectives = new Objective[3];

    [System.Serializable]
    public class Objective
    {
        /// <summary>
        /// Picks a localised template by type and filters and fills it with string.Format: {0} is
        /// m_count, followed by the enemy's localised name and/or the weapon filter, which formats
        /// as its enum name. A weapon filter of Invalid selects the variant without a weapon.
        /// Example: TotalKills, count 20, an enemy filter and no weapon uses GOAL_KILL_TYPE_TOTAL
        /// with 20 and the enemy name.
        /// </summary>
        public string BuildDescription()
        {
            switch(m_type)
            {
                case ObjectiveType.Score:
                    return string.Format(GetLocalisedGoal("GOAL_SCORE_X"), m_count);

                case ObjectiveType.MaxHits:
                    return m_enemy_filter == null ? string.Format(GetLocalisedGoal("GOAL_MAX_HITS"), m_count) : string.Format(GetLocalisedGoal("GOAL_MAX_HITS_TYPE"), m_count, GetLocalisedGoal(m_enemy_filter.name_loc_tag));

                case ObjectiveType.SimultaneousKills:
                    {
                        if (m_weapon_filter == WeaponType.Invalid)
                            return m_enemy_filter == null ? string.Format(GetLocalisedGoal("GOAL_KILL_AT_ONCE"), m_count) : string.Format(GetLocalisedGoal("GOAL_KILL_TYPE_AT_ONCE"), m_count, GetLocalisedGoal(m_enemy_filter.name_loc_tag));
                        else
                            return m_enemy_filter == null ? string.Format(GetLocalisedGoal("GOAL_KILL_AT_ONCE_WEAPON"), m_count, m_weapon_filter) : string.Format(GetLocalisedGoal("GOAL_KILL_TYPE_AT_ONCE_WEAPON"), m_count, GetLocalisedGoal(m_enemy_filter.name_loc_tag), m_weapon_filter);
                    }

                case ObjectiveType.TotalKills:
                    {
                        if (m_weapon_filter == WeaponType.Invalid)
                            return m_enemy_filter == null ? string.Format(GetLocalisedGoal("GOAL_KILL_TOTAL"), m_count) : string.Format(GetLocalisedGoal("GOAL_KILL_TYPE_TOTAL"), m_count, GetLocalisedGoal(m_enemy_filter.name_loc_tag));
                        else
                            return m_enemy_filter == null ? string.Format(GetLocalisedGoal("GOAL_KILL_TOTAL_WEAPONS"), m_count, m_weapon_filter) : string.Format(GetLocalisedGoal("GOAL_KILL_TYPE_TOTAL_WEAPONS"), m_count, GetLocalisedGoal(m_enemy_filter.name_loc_tag), m_weapon_filter);
                    }

                case ObjectiveType.Combo:
                    {
                        if (m_weapon_filter == WeaponType.Invalid)
                            return string.Format(GetLocalisedGoal("GOAL_COMBO"), m_count);
                        else
                            return string.Format(GetLocalisedGoal("GOAL_COMBO_WEAPONS"), m_count, m_weapon_filter);
                    }

                case ObjectiveType.MinRescues:
                    return string.Format(GetLocalisedGoal("GOAL_HUMANS"), m_count);

                case ObjectiveType.RestrictWeapon:
                    // Here {0} is the weapon filter; m_count is not used.
                    return string.Format(GetLocalisedGoal("GOAL_WEAPON"), m_weapon_filter);

            }
            // Reached for Invalid or any type without a case above.
            return "Eh?";
        }

		/// <summary>
		/// Returns whatever the term lookup writes to the out value.
		/// </summary>
		string GetLocalisedGoal(string localisationTag)
		{
            string localisedString = string.Empty;
            I2.Loc.LocalizationManager.TryGetTermTranslation(localisationTag, out localisedString);
			return localisedString;
		}

        public ObjectiveType m_type = ObjectiveType.Invalid;
        public EnemyConfig m_enemy_filter;
        public WeaponType m_weapon_filter = WeaponType.Invalid;
        public int m_reward = 1;//stars
        public int m_count = 0;
        public string m_name = string.Empty;
    };

    public BGRendererConfig m_background_config;

    public bool m_enable_blaster = true;
    public bool m_enable_lightning = true;
    public bool m_enable_beam = true;
    public bool m_enable_shield_repel = true;
    public int m_required_stars;

    /// <summary>
    /// Counts blaster, lightning and beam only; shield repel is not included, so the result is 0 to
    /// 3.
    /// </summary>
    public int GetNumEnabledWeapons()
    {
        int enabled_guns = 0;
        enabled_guns += m_enable_blaster ? 1 : 0;
        enabled_guns += m_enable_lightning ? 1 : 0;
        enabled_guns += m_enable_beam ? 1 : 0;
        return enabled_guns;
    }

    /// <summary>
    /// Any weapon type besides these three reports false.
    /// </summary>
    public bool IsWeaponEnabled(WeaponType weapon)
    {
        switch (weapon)
        {
            case WeaponType.Blaster: return m_enable_blaster;
            case WeaponType.Lightning: return m_enable_lightning;
            case WeaponType.Beam: return m_enable_beam;
        }
        return false;
    }

    /// <summary>
    /// Counts waves, not enemies: a wave adds one if its enemy type is PUHuman, or if it drops a
    /// non-null powerup of that type, since &amp;&amp; binds tighter than ||. A wave matching both
    /// still adds only one.
    /// </summary>
    public int CountHumans()
    {
        int humans = 0;
        for (int i = 0; i < m_waves.Count; i++)
        {
            if(m_waves[i].m_enemy.type == "PUHuman" || m_waves[i].m_drops_powerup != null && m_waves[i].m_drops_powerup.type == "PUHuman")
                ++humans;
        }
        return humans;
    }
};
