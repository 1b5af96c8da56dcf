/*
 * Groups kills and point awards into combos, shown as dots that merge into a single scored result.
 * Each kill or award becomes an EnemyDeath in its own Island; every OnMain frame, deaths closer
 * than the combo radius have their islands merged, and once an island's newest death is older than
 * its weapon's combo timer, the island moves to m_finishing_islands. Finishing islands pull their
 * dots along Hermite paths to the centre of mass, then free them, pick a multiplier from the
 * summed enemy multipliers, show score text and add the score. OnEnterBegin must run before any
 * kill is recorded, since it creates the lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class ComboManager : State
{
    public GameObject m_score_text_big_prefab = null;
    public GameObject m_score_text_small_prefab = null;
    public GameObject m_combo_dot_prefab = null;
    public bool m_show_dummy_goal_achieved = false;

    /// <summary>
    /// Deaths still waiting to combine; an entry is removed once its island starts finishing.
    /// </summary>
    public List<EnemyDeath> m_deaths = null;
    /// <summary>
    /// An island stays here until its finish animation completes and its m_enemies is set to null.
    /// </summary>
    public List<Island> m_finishing_islands = new List<Island>();

    /// <summary>
    /// A kill or point award; m_current_island is reassigned whenever its island is merged into
    /// another.
    /// </summary>
    public class EnemyDeath
    {
        public GameObject m_combo_dot;
        public float m_score = 0;
        public float m_multiplier = 0;
        public float m_time = 0;
        public Island m_current_island = null;
        public bool m_finishing = false;
        public Vector3 m_initial_position = Vector3.zero;
        public Vector3 m_finish_start_velocity = Vector3.zero;
        public Vector3 m_finish_end_velocity = Vector3.zero;
        public WeaponType m_weapon = WeaponType.Invalid;
        public EnemyConfig m_enemy;
    }

    /// <summary>
    /// A group of deaths; a null m_enemies marks an island that was merged away or has finished.
    /// </summary>
    public class Island
    {
        public float m_finish_start_time = 0;
        public Vector3 m_com = Vector3.zero;
        public float m_score = 0;
        public List<EnemyDeath> m_enemies = new List<EnemyDeath>();
        /// <summary>
        /// Frame in which OnMain last added this island to its list, so an island shared by several
        /// deaths is collected once.
        /// </summary>
        public int m_touched_frame = -1;
    }

    /// <summary>
    /// The enemy component is looked up through the DamageReceiver first, falling back to one on
    /// the object itself.
    /// </summary>
    public void OnKillEnemy(WeaponType weapon, GameObject _bullet, GameObject _enemy)
    {
        if (weapon == WeaponType.Invalid)
        {
            return;
        }

        // find the enemy component
        enemy enemy_component = _enemy.GetComponent<DamageReceiver>().enemy_component;
        if (enemy_component == null)
        {
            enemy_component = _enemy.GetComponent<enemy>();
        }

        // record the enemy's death
        EnemyDeath death = new EnemyDeath();
        death.m_score = enemy_component.settings.score;
        death.m_current_island = new Island();
        death.m_current_island.m_enemies.Add(death);
        death.m_finishing = false;
        death.m_initial_position = _enemy.transform.position;
        death.m_time = Time.time;
        death.m_weapon = weapon;
        death.m_enemy = enemy_component.settings;
        death.m_multiplier = death.m_enemy.multiplier;

        // if this is a boss level, we don't want to draw a combo dot since the enemy will respawn indefinitely
        if (!game.CurrentLevel.m_is_boss)
        {
            // On boss levels the death gets no dot and no combo tracking, but is still reported to
            // the objective tracker and achievements.
            death.m_combo_dot = Pools.Alloc(m_combo_dot_prefab, Pools.AllocFlags.ACTIVATE);
            death.m_combo_dot.transform.position = death.m_initial_position;
            m_deaths.Add(death);
        }

        // record with objective tracker
        game.ObjectiveTracker.RecordKill(death);

        // Update asteroid, evader or splitter stats for achievements
        AchievementsManager.OnEnemyKilled (death.m_enemy);
    }

    /// <summary>
    /// Points with no enemy behind them join combos like kills; the 2D position gets z = 0, and
    /// m_enemy stays null.
    /// </summary>
    public void OnAwardPoints(WeaponType weapon, Vector2 position, float score, float multiplier)
    {
        if (weapon == WeaponType.Invalid)
        {
            return;
        }

        // record the enemy's death
        EnemyDeath death = new EnemyDeath();
        death.m_combo_dot = Pools.Alloc(m_combo_dot_prefab, Pools.AllocFlags.ACTIVATE);
        death.m_score = score;
        death.m_combo_dot.transform.position = position;
        death.m_current_island = new Island();
        death.m_current_island.m_enemies.Add(death);
        death.m_finishing = false;
        death.m_initial_position = death.m_combo_dot.transform.position;
        death.m_time = Time.time;
        death.m_weapon = weapon;
        death.m_enemy = null;
        death.m_multiplier = multiplier;
        m_deaths.Add(death);
    }

    /// <summary>
    /// Moves every death to the target island and nulls the source's list, which marks it as
    /// merged.
    /// </summary>
    public void MergeIsland(Island from, Island to)
    {
        for (int i = 0; i < from.m_enemies.Count; ++i)
        {
            from.m_enemies[i].m_current_island = to;
            to.m_enemies.Add(from.m_enemies[i]);
        }

        from.m_enemies = null;
    }

    public override void OnEnterBegin()
    {
        m_deaths = new List<EnemyDeath>();
        m_finishing_islands = new List<Island>();
    }

    /// <summary>
    /// Merging is transitive: if A is near B and B is near C, C joins A's island even when A and C
    /// are far apart.
    /// </summary>
    public override Result OnMain()
    {
        // clear islands
        List<Island> islands = new List<Island>();

        // merge islands together
        for (int i = 0; i < m_deaths.Count; ++i)
        {
            // Islands merged away later in this loop stay in the list with null enemies and are
            // skipped below.
            if (m_deaths[i].m_current_island.m_touched_frame != Time.frameCount)
            {
                islands.Add(m_deaths[i].m_current_island);
                m_deaths[i].m_current_island.m_touched_frame = Time.frameCount;
            }

            for (int j = (i + 1); j < m_deaths.Count; ++j)
            {
                if (m_deaths[i].m_current_island != m_deaths[j].m_current_island)
                {
                    float distance = (m_deaths[i].m_initial_position - m_deaths[j].m_initial_position).magnitude;
                    if (distance < game.GameConfig.combo.radius)
                    {
                        MergeIsland(m_deaths[j].m_current_island, m_deaths[i].m_current_island);
                    }
                }
            }
        }

        // find center of mass for each island
        for (int i = 0; i < islands.Count; ++i)
        {
            Island island = islands[i];
            if (island.m_enemies == null)
            {
                continue;
            }

            // find island com
            Vector3 com = Vector3.zero;
            float time = 0;
            float score = 0;
            WeaponType weapon = WeaponType.Invalid;

            for (int j = 0; j < island.m_enemies.Count; ++j)
            {
                com += island.m_enemies[j].m_initial_position;
                // The combo timer counts from the newest death, so every new kill in range extends
                // the island's wait.
                time = Mathf.Max(time, island.m_enemies[j].m_time);
                score += island.m_enemies[j].m_score;
                // The timer uses the weapon of the island's last listed death.
                weapon = island.m_enemies[j].m_weapon;
            }
            com /= island.m_enemies.Count;
            island.m_com = com;
            island.m_score = score;

            // draw debug lines
            for (int j = 0; j < island.m_enemies.Count; ++j)
            {
                Debug.DrawLine(com, island.m_enemies[j].m_initial_position);
            }

            // if it is time move the island to the finishing state
            if (Time.time > (time + game.GameConfig.gun.GetWeaponConfig(weapon, false).combo_timer))
            {
                // Finishing marks the deaths, so the next step removes them from m_deaths.
                FinishIsland(island);
            }
        }

        // move is-finishing to finishingIslands
        int p = 0;
        // Compacts m_deaths in place, keeping order, then trims the tail.
        for (int i = 0; i < m_deaths.Count; ++i)
        {
            if (!m_deaths[i].m_finishing)
            {
                m_deaths[p++] = m_deaths[i];
            }
        }
        if (p != m_deaths.Count)
        {
            m_deaths.RemoveRange(p, m_deaths.Count - p);
        }

        // update finishing islands
        for (int i = 0; i < m_finishing_islands.Count; ++i)
        {
            UpdateFinishingIsland(m_finishing_islands[i]);
        }

        // remove finished islands
        p = 0;
        for (int i = 0; i < m_finishing_islands.Count; ++i)
        {
            // Finished islands have null enemies, so they are dropped the same way.
            if (m_finishing_islands[i].m_enemies != null)
            {
                m_finishing_islands[p++] = m_finishing_islands[i];
            }
        }
        if (p != m_finishing_islands.Count)
        {
            m_finishing_islands.RemoveRange(p, m_finishing_islands.Count - p);
        }

        return Result.Continue;
    }

    /// <summary>
    /// Frees every dot still in play, whether waiting or finishing, and starts with empty lists.
    /// </summary>
    public override void OnLeaveBegin()
    {
        for (int i = 0; i < m_deaths.Count; ++i)
        {
            Pools.Free(m_deaths[i].m_combo_dot);
        }

        for (int i = 0; i < m_finishing_islands.Count; ++i)
        {
            for (int j = 0; j < m_finishing_islands[i].m_enemies.Count; ++j)
            {
                Pools.Free(m_finishing_islands[i].m_enemies[j].m_combo_dot);
            }
        }

        m_deaths = new List<EnemyDeath>();
        m_finishing_islands = new List<Island>();

    }

    // move the islands to the combining phase
    private void FinishIsland(Island island)
    {
        // Each dot gets random start and end tangents scaled by the configured merge velocities,
        // giving every path its own curve.
        m_finishing_islands.Add(island);
        island.m_finish_start_time = Time.time;

        for (int i = 0; i < island.m_enemies.Count; ++i)
        {
            EnemyDeath death = island.m_enemies[i];
            death.m_finishing = true;
            death.m_combo_dot.GetComponent<ComboDot>().OnFinishAnimationStart();
            death.m_finish_start_velocity = Random.insideUnitCircle * game.GameConfig.combo.merge_start_velocity;
            death.m_finish_end_velocity = Random.insideUnitCircle * game.GameConfig.combo.merge_end_velocity;
        }
    }

    // if enough combo dots have been gathered together, send a combo points event and free the dots
    private void UpdateFinishingIsland(Island island)
    {
        // decide how far along the island
        float lerp = (island.m_enemies.Count == 1)
            ? 1
            : Mathf.Clamp01((Time.time - island.m_finish_start_time) / game.GameConfig.combo.merge_time);

        // if done
        if (lerp == 1)
        {
            // remove combo dots
            float multiplier = 0;
            // An island with one dot finishes at once; otherwise progress runs from 0 to 1 over
            // merge_time, and at 1 the multipliers are summed and the dots freed.
            for (int i = 0; i < island.m_enemies.Count; ++i)
            {
                EnemyDeath death = island.m_enemies[i];
                multiplier += death.m_multiplier;
                Pools.Free(death.m_combo_dot);
            }

            // decide on multiplier level
            float multi = 1;
            // Takes the last level whose enemy_count the sum reaches: with levels 3 at 2x and 5 at
            // 3x, a sum of 4 gives 2x.
            for (int i = 0; i < game.GameConfig.combo.levels.Count; ++i)
            {
                if (multiplier >= game.GameConfig.combo.levels[i].enemy_count)
                {
                    multi = game.GameConfig.combo.levels[i].multiplier;
                }
            }

            // Only real combos, above 1x, count toward objectives and the combo-multiplier
            // achievement.
            if (multi > 1)
            {
                game.ObjectiveTracker.RecordCombo(multi, island.m_enemies);

                // Check for Combo Multiplier achievement
                AchievementsManager.OnComboMultiplier (multi);
            }

            // clear island
            island.m_enemies = null;

            // spawn the combo text
            GameObject obj;
            // Plain scores use the small text prefab; combos show "score x multi" and the product,
            // so 300 at 2x shows "300x2" and "600".
            if (multi == 1)
            {
                obj = Pools.Alloc(m_score_text_small_prefab, island.m_com, Quaternion.identity, Pools.AllocFlags.ACTIVATE);
                ComboScoreText combo_text;
                combo_text = obj.GetComponent<ComboScoreText>();
                if (combo_text != null)
                {
                    combo_text.m_score_text.text = island.m_score.ToString();
                    combo_text.m_total_text.text = string.Empty;
                }
                else
                {
                    obj.GetComponentInChildren<TextMeshPro>().text = island.m_score.ToString();
                }
            }
            else
            {
                obj = Pools.Alloc(m_score_text_big_prefab, island.m_com, Quaternion.identity, Pools.AllocFlags.ACTIVATE);
                ComboScoreText combo_text;
                combo_text = obj.GetComponent<ComboScoreText>();
                if (combo_text != null)
                {
                    if (!m_show_dummy_goal_achieved)
                    {
                        combo_text.m_score_text.text = string.Format("{0}x{1}", island.m_score, multi);
                        combo_text.m_total_text.text = string.Format("{0}", island.m_score * multi);
                    }
                    else
                    {
                        combo_text.transform.localScale = Vector3.one * 2;
                        combo_text.m_score_text.text = "GOAL ACHIEVED!";
                        combo_text.m_total_text.text = "Get a 10x Combo";
                        // The dummy goal text is shown once; the flag is cleared after use.
                        m_show_dummy_goal_achieved = false;
                    }
                }
                else
                {
                    obj.GetComponentInChildren<TextMeshPro>().text = string.Format("{0}x{1}", island.m_score, multi);
                }

            }

            // damage the combo text out
            game.StartGlobalCoroutine(DieAfter(obj, game.GameConfig.combo.display_time));

            // award the score
            game.Instance.AddScore((long)(island.m_score * multi));
        }
        else
        {
            // move along lerp path
            for (int i = 0; i < island.m_enemies.Count; ++i)
            {
                // Each dot adds up to 0.1 random lead, clamped to 1, so dots arrive slightly out
                // of step.
                EnemyDeath death = island.m_enemies[i];
                float local_lerp = Mathf.Clamp01(lerp + Random.Range(0, 0.1f));
                death.m_combo_dot.transform.position = Hermite.Eval(death.m_initial_position, death.m_finish_start_velocity, island.m_com, death.m_finish_end_velocity, local_lerp);
            }
        }
    }

    /// <summary>
    /// Returns the score text to the pool after the configured display time.
    /// </summary>
    private IEnumerator DieAfter(GameObject obj, float t)
    {
        yield return new WaitForSeconds(t);

        Pools.Free(obj);
    }
}
