/*
 * Drives a ring boss through stages: it drops onto a closed Hermite path, then loops along it
 * while its rings spin and it spawns enemies. In each phase, killing every ring target moves from
 * PhasePart1 to PhasePart2, where the eye opens and enemies spawn in waves. Killing the eye starts
 * the next Phase or, after the last one, WaitToDie and then Killed. ChangeStage does entry work
 * such as health refills, UpdateAI runs each frame, and Update reports total and remaining health
 * to the boss health box.
 */
using UnityEngine;

public class BossOrbiter : MonoBehaviour {

    /// <summary>
    /// Per-phase tuning: the ring speeds PhasePart1 eases toward, the PhasePart1 spawn gap
    /// (m_bomb_interval), the pause between PhasePart2 waves (m_spawn_interval), the wave size, and
    /// spawns per second within a wave.
    /// </summary>
    [System.Serializable]
    public class Phase
    {
        public float    m_outer_rotate_speed;
        public float    m_spoke_rotate_speed;
        public float    m_inner_rotate_speed;

        public float    m_bomb_interval;

        public float    m_spawn_interval;
        public int      m_spawn_count;
        /// <summary>
        /// Spawns per second within a PhasePart2 wave; a value of 5 gives 1 / 5 = 0.2 s between
        /// spawns.
        /// </summary>
        public float    m_spawn_frequency = 5.0f;

        public float    m_move_speed_scale = 1.0f;
    }

    public GameObject[] m_spawn_pivots;

    public GameObject m_target_template;
    public GameObject m_outer_ring;
    public GameObject m_spokes;
    public BossOrbiterEye m_eye;
    public GameObject m_inner_ring;
    public GameObject m_target_container;
    public BossOrbiterTarget[] m_targets;
    /// <summary>
    /// How many targets Rebuild places, evenly spaced around the outer ring. It also scales the
    /// health totals.
    /// </summary>
    public int          m_num_targets;

    public Phase[]      m_phases;

    public float        m_target_deactivate_time = 5.0f;
    public float        m_target_score = 10;
    public float        m_target_multiplier = 1;
    public float        m_eye_deactivate_time = 0.25f;

    /// <summary>
    /// With m_figure_of_8 set, the loop crosses (0, m_path_y) between two lobes mirrored in x.
    /// Otherwise it is one loop through six mirrored points. The mid y values are offsets from
    /// m_path_y.
    /// </summary>
    public bool         m_figure_of_8 = true;
    public float        m_path_y = 10.0f;
    public float        m_path_mid0_x = 5.0f;
    public float        m_path_mid0_y = 5.0f;
    public float        m_path_edge_x = 15.0f;
    public float        m_path_mid1_x = 5.0f;
    public float        m_path_mid1_y = -5.0f;
    public float        m_smoothness = 5.0f;
    public float        m_loop_length = 10.0f;
    public float        m_appear_height = 20.0f;
    public float        m_appear_time = 5.0f;

    /// <summary>
    /// Order matters: CalcCurrentHealth treats every stage from WaitToDie onward as zero health, so
    /// WaitToDie and Killed must stay last.
    /// </summary>
    public enum EStage
    {
        Invalid,

        Appear,
        PhasePart1,
        PhasePart2,
        WaitToDie,

        Killed,
    }

    public EStage       m_stage;
    public float        m_time_in_stage;
    /// <summary>
    /// Time along the path. It advances only in the phase stages and is not reset between phases,
    /// so the boss carries on from where it was. OnEnable sets it back to zero.
    /// </summary>
    public float        m_time_moving;

    public int          m_current_phase;

    enemy               m_enemy_component;
    Rigidbody2D         m_body;

    public float        m_target_health;
    public float        m_eye_health;

    public EnemyConfig m_phase1_enemy;
    public EnemyConfig m_phase2_enemy;

    /// <summary>
    /// The per-frame lerp factor is deltaTime times this value, so ring speeds approach their goal
    /// exponentially; with 2 at 60 fps, each frame closes about 3% of the gap.
    /// </summary>
    public float        m_ring_rotate_acceleration;
    public float        m_current_outer_rotate_speed;
    public float        m_current_spoke_rotate_speed;
    public float        m_current_inner_rotate_speed;

    public GameObject   m_vfx_target_hit;
    public GameObject   m_vfx_target_reactivate;
    public GameObject   m_vfx_target_die;
    public GameObject   m_vfx_target_death_smoke;

    public GameObject   m_vfx_spawn_enemy;

    public GameObject   m_vfx_eye_hit;
    public GameObject   m_vfx_eye_reactivate;
    public GameObject   m_vfx_eye_die;
    public GameObject   m_vfx_eye_death_smoke;

    /// <summary>
    /// Spawn state written by InitSpawnCounters and read by UpdateSpawnCounters. Times are measured
    /// in m_time_in_stage, so they restart whenever the stage changes.
    /// </summary>
    int                 m_spawns_remaining;
    float               m_next_spawn_time;
    float               m_spawn_interval;
    EnemyConfig         m_spawn_enemy;

    // Use this for initialization
    void Start()
    {
        m_enemy_component = GetComponent<enemy>();
        m_body = GetComponent<Rigidbody2D>();

        // Targets must exist before PhasePart1 reads m_targets. Rebuild runs once here and not
        // again on re-enable.
        Rebuild();

        m_enemy_component.destroy_when_off_screen = false;

        ChangeStage(EStage.Appear);

        m_current_outer_rotate_speed = 0.0f;
        m_current_spoke_rotate_speed = 0.0f;
        m_current_inner_rotate_speed = 0.0f;
    }

    // Taken again from the pool, the boss starts over from its first stage as in Start. Its parts
    // are built already and reset their health in their own OnEnable, so it does not Rebuild.
    void OnEnable()
    {
        // Unity calls OnEnable before Start on first activation, while m_body is still null. So
        // this block runs only on later enables and leaves first-time setup to Start.
        if (m_body != null)
        {
            // Forcing Invalid stops ChangeStage from ignoring a repeat of Appear, and makes it
            // reset m_current_phase on the way out of Invalid.
            m_stage = EStage.Invalid;
            m_time_moving = 0.0f;
            m_body.rotation = 0.0f;
            ChangeStage(EStage.Appear);

            m_current_outer_rotate_speed = 0.0f;
            m_current_spoke_rotate_speed = 0.0f;
            m_current_inner_rotate_speed = 0.0f;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Application.isPlaying)
        {
            if (UI2BossHealthBox.instance != null)
            {
                UI2BossHealthBox.instance.m_active_boss = gameObject;
                UI2BossHealthBox.instance.m_boss_max_health = CalcMaxHealth();
                UI2BossHealthBox.instance.m_boss_current_health = CalcCurrentHealth();
            }
        }

        UpdateAI();
    }

    public void Rebuild()
    {
        m_target_template.SetActive(false);

        if (m_target_container != null)
        {
            Utils.DestroyObject(m_target_container);
        }

        m_target_container = new GameObject("TargetContainer");
        m_target_container.transform.parent = m_outer_ring.transform;
        Utils.ResetLocalTransform(m_target_container.transform);

        // Angle step in radians: 4 targets give π/2, placing them at 0°, 90°, 180° and 270°.
        float rotation = Mathf.PI * 2.0f / m_num_targets;

        m_targets = new BossOrbiterTarget[m_num_targets];

        // Every target sits on a circle whose radius is the template's distance from the ring
        // centre; the template's own angle is not kept.
        float dist = m_target_template.transform.localPosition.magnitude;

        for (int i = 0; i != m_targets.Length; ++i)
        {
            float angle = rotation * i;

            Vector3 local_position = new Vector3(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist, 0.0f);
            GameObject new_target = Pools.Alloc(m_target_template, m_target_container.transform, Pools.AllocFlags.ACTIVATE);
            new_target.transform.localPosition = local_position;
            new_target.transform.localScale = Vector3.one;
            new_target.transform.localRotation = Quaternion.identity;
            new_target.SetActive(true);

            m_targets[i] = new_target.GetComponent<BossOrbiterTarget>();

            // Each target gets its own death smoke, parented to it at zero local offset and stored
            // in its m_death_smoke.
            GameObject new_death_smoke = Explosion.Create(m_vfx_target_death_smoke, m_targets[i].transform.position, Vector2.zero);
            if (new_death_smoke != null)
            {
                new_death_smoke.transform.parent = m_targets[i].transform;
                Utils.ResetLocalTransform(new_death_smoke.transform);
                new_death_smoke.transform.localPosition = Vector3.zero;
                new_death_smoke.transform.localRotation = Quaternion.identity;
                new_death_smoke.transform.localScale = Vector3.one;

                m_targets[i].m_death_smoke = new_death_smoke;
            }
        }

        GameObject new_eye_death_smoke = Explosion.Create(m_vfx_eye_death_smoke, m_eye.transform.position, Vector2.zero);
        if (new_eye_death_smoke != null)
        {
            new_eye_death_smoke.transform.parent = m_eye.transform;
            Utils.ResetLocalTransform(new_eye_death_smoke.transform);
            new_eye_death_smoke.transform.localPosition = Vector3.zero;
            new_eye_death_smoke.transform.localRotation = Quaternion.identity;
            new_eye_death_smoke.transform.localScale = Vector3.one;

            m_eye.m_death_smoke = new_eye_death_smoke;
        }
    }

    Vector3 NegX(Vector3 v)
    {
        v.x = -v.x;
        return v;
    }

    /// <summary>
    /// Maps t in 0..1 onto the closed loop. Each control point owns an equal share of t, whatever
    /// the distance to the next point.
    /// </summary>
    Vector3 EvaluatePath(float t)
    {
        Vector3 start = new Vector3(0, m_path_y);
        Vector3 mid0 = new Vector3(m_path_mid0_x, m_path_mid0_y + m_path_y);
        Vector3 edge = new Vector3(m_path_edge_x, m_path_y);
        Vector3 mid1 = new Vector3(m_path_mid1_x, m_path_mid1_y + m_path_y);

        Vector3[] control_points;
        if (m_figure_of_8)
        {
            // The figure of eight goes through start twice, once per lobe, with the second lobe
            // mirrored in x.
            control_points = new Vector3[] {
                            start,
                            mid0,
                            edge,
                            mid1,
                            start,
                            NegX(mid0),
                            NegX(edge),
                            NegX(mid1),
                        };
        }
        else
        {
            // One loop that runs through mid0, edge and mid1 on the right, then returns through
            // their mirrors in reverse order, never touching start.
            control_points = new Vector3[] {
                            mid0,
                            edge,
                            mid1,
                            NegX(mid1),
                            NegX(edge),
                            NegX(mid0),
                        };

        }

        // Example with the figure of eight's 8 points: t = 0.3 gives tp = 2.4, segment 2 and
        // fraction 0.4, so the curve parameter is 0.4 of the way from edge to mid1.
        float tp = t * control_points.Length;
        float floor_tp = Mathf.Floor(tp);
        float frac_tp = tp - floor_tp;

        int segment = (int)floor_tp;

        float smoothness0 = m_smoothness;
        float smoothness1 = m_smoothness;

        // Indices wrap, and adding Length keeps p0 non-negative for segment 0. t = 1 gives segment
        // 8, which wraps to exactly the same inputs as t = 0.
        Vector3 p0 = control_points[(segment - 1 + control_points.Length) % control_points.Length];
        Vector3 p1 = control_points[segment % control_points.Length];
        Vector3 p2 = control_points[(segment + 1) % control_points.Length];
        Vector3 p3 = control_points[(segment + 2) % control_points.Length];

        // Each tangent sums the unit directions into and out of its point, scaled by m_smoothness.
        // A straight run gets a tangent of length 2 × m_smoothness, and a sharp turn a shorter
        // one.
        Vector3 pt1 = (p1 - p0).normalized * smoothness0 + (p2 - p1).normalized * smoothness1;
        Vector3 pt2 = (p2 - p1).normalized * smoothness0 + (p3 - p2).normalized * smoothness1;

        return Hermite.Eval(p1, pt1, p2, pt2, frac_tp);
    }

    void DrawHermiteLoop()
    {
        GizmoUtils.PushColour(Color.white);

        Vector3 lp = EvaluatePath(1.0f);

        for (int i = 0; i != 100; ++i)
        {
            float t = i / 99.0f;
            Vector3 p = EvaluatePath(t);
            GizmoUtils.DrawLine2D(lp, p);
            lp = p;
        }

        GizmoUtils.PopColour();
    }

    public void OnDrawGizmos()
    {
        DrawHermiteLoop();
    }

    /// <summary>
    /// Height above the path start during Appear: with m_appear_height 20, t = 0.25 gives 15 and t
    /// = 1 gives 0.
    /// </summary>
    Vector3 CalcAppearOffset(float t = 0.0f)
    {
        return Vector3.up * (1.0f - t) * m_appear_height;
    }

    void MoveToLoopPosition()
    {
        // Wraps time into one lap: with m_loop_length 10, an m_time_moving of 23 gives 3, so the
        // path t is 0.3.
        float time_in_loop = Mathf.Repeat(m_time_moving, m_loop_length);
        m_body.MovePosition(EvaluatePath(time_in_loop / m_loop_length));
    }

    public void ChangeStage(EStage new_stage)
    {
        // A repeat of the current stage is ignored, so entry work such as the health refills below
        // runs only on a real change.
        if (m_stage == new_stage)
        {
            return;
        }

        switch (m_stage)
        {
            case EStage.Invalid:
                {
                    m_current_phase = 0;
                }
                break;
        }

        m_stage = new_stage;
        // The stage timer is zeroed before entry work, so the spawn delays set below count from
        // this moment.
        m_time_in_stage = 0.0f;

        switch (m_stage)
        {
            case EStage.Appear:
                {
                    m_body.MovePosition(EvaluatePath(0.0f) + CalcAppearOffset(0.0f));
                }
                break;

            case EStage.PhasePart1:
                {
                    Phase phase = m_phases[m_current_phase];

                    foreach (BossOrbiterTarget target in m_targets)
                    {
                        target.m_health = m_target_health;
                    }

                    m_eye.m_health = m_eye_health;

                    // A 1 s delay, then a count of 100000 and one m_phase1_enemy every
                    // m_bomb_interval seconds.
                    InitSpawnCounters(1.0f, 100000, phase.m_bomb_interval, m_phase1_enemy);
                }
                break;

            case EStage.PhasePart2:
                {
                    Phase phase = m_phases[m_current_phase];

                    InitSpawnCounters(1.0f, phase.m_spawn_count, 1.0f / phase.m_spawn_frequency, m_phase2_enemy);
                }
                break;

            case EStage.WaitToDie:
                {
                    // WaitToDie ends once the eye's health is back at zero, so the eye is given 1
                    // health here.
                    m_eye.m_health = 1.0f;
                }
                break;
        }
    }

    public void UpdateAI()
    {
        switch (m_stage)
        {
            case EStage.Appear:
                {
                    if (m_time_in_stage < m_appear_time)
                    {
                        // Descends linearly onto EvaluatePath(0), which is where
                        // MoveToLoopPosition starts while m_time_moving is 0. So the handover into
                        // the first phase does not jump.
                        m_body.MovePosition(EvaluatePath(0.0f) + CalcAppearOffset(m_time_in_stage / m_appear_time));
                    }
                    else
                    {
                        ChangeStage(EStage.PhasePart1);
                    }
                }
                break;

            case EStage.PhasePart1:
                {
                    Phase phase = m_phases[m_current_phase];

                    MoveToLoopPosition();

                    UpdateSpawnCounters();

                    m_time_moving += Time.deltaTime * phase.m_move_speed_scale;

                    m_eye.m_open = false;

                    int dead_count = 0;
                    for (int i = 0; i != m_targets.Length; ++i)
                    {
                        if (m_targets[i].IsKilled())
                        {
                            ++dead_count;
                        }
                    }

                    if (dead_count != m_targets.Length)
                    {
                        m_current_inner_rotate_speed = Mathf.Lerp(m_current_inner_rotate_speed, phase.m_inner_rotate_speed, Time.deltaTime * m_ring_rotate_acceleration);
                        m_current_spoke_rotate_speed = Mathf.Lerp(m_current_spoke_rotate_speed, phase.m_spoke_rotate_speed, Time.deltaTime * m_ring_rotate_acceleration);
                        m_current_outer_rotate_speed = Mathf.Lerp(m_current_outer_rotate_speed, phase.m_outer_rotate_speed, Time.deltaTime * m_ring_rotate_acceleration);
                    }
                    else
                    {
                        ChangeStage(EStage.PhasePart2);
                    }
                }
                break;

            case EStage.PhasePart2:
                {
                    Phase phase = m_phases[m_current_phase];

                    MoveToLoopPosition();

                    // When a wave has spawned all its enemies, the next one is queued after
                    // m_spawn_interval.
                    if (UpdateSpawnCounters())
                    {
                        InitSpawnCounters(phase.m_spawn_interval, phase.m_spawn_count, 1.0f / phase.m_spawn_frequency, m_phase2_enemy);
                    }

                    m_time_moving += Time.deltaTime * phase.m_move_speed_scale;

                    m_eye.m_open = true;

                    // slow rings
                    if (!m_eye.IsKilled())
                    {
                        m_current_inner_rotate_speed = Mathf.Lerp(m_current_inner_rotate_speed, 0, Time.deltaTime * m_ring_rotate_acceleration);
                        m_current_spoke_rotate_speed = Mathf.Lerp(m_current_spoke_rotate_speed, 0, Time.deltaTime * m_ring_rotate_acceleration);
                        m_current_outer_rotate_speed = Mathf.Lerp(m_current_outer_rotate_speed, 0, Time.deltaTime * m_ring_rotate_acceleration);
                    }
                    else if (m_current_phase < m_phases.Length - 1) // else if not dead...
                    {
                        // The phase index rises before ChangeStage, because PhasePart1's entry
                        // reads m_phases[m_current_phase].
                        ++m_current_phase;

                        ChangeStage(EStage.PhasePart1);
                    }
                    else
                    {
                        ChangeStage(EStage.WaitToDie);
                    }
                }
                break;

            case EStage.WaitToDie:
                {
                    MoveToLoopPosition();

                    // Rocks the body ±15 degrees with a 4 s period, since the sine runs at 0.25
                    // cycles per second.
                    m_body.rotation = Mathf.Sin(m_time_in_stage * Mathf.PI * 2.0f * 0.25f) * 15.0f;

                    m_current_inner_rotate_speed = Mathf.Lerp(m_current_inner_rotate_speed, 0, Time.deltaTime * m_ring_rotate_acceleration);
                    m_current_spoke_rotate_speed = Mathf.Lerp(m_current_spoke_rotate_speed, 0, Time.deltaTime * m_ring_rotate_acceleration);
                    m_current_outer_rotate_speed = Mathf.Lerp(m_current_outer_rotate_speed, 0, Time.deltaTime * m_ring_rotate_acceleration);

                    m_eye.m_open = true;
                    m_eye.m_pupil_roll = true;

                    if (m_eye.m_health == 0.0f)
                    {
                        ChangeStage(EStage.Killed);
                    }
                }
                break;

            case EStage.Killed:
                {
                    m_eye.m_open = false;

                    // Waits 1 s after entering Killed, with the eye closed, before calling Die.
                    if (IsStagePaused(1.0f)) { break; }

                    m_enemy_component.Die(true);
                }
                break;
        }

        Vector3 le;

        le = m_inner_ring.transform.localEulerAngles;
        le.z += m_current_inner_rotate_speed * Time.deltaTime;
        m_inner_ring.transform.localEulerAngles = le;

        le = m_spokes.transform.localEulerAngles;
        le.z += m_current_spoke_rotate_speed * Time.deltaTime;
        m_spokes.transform.localEulerAngles = le;

        le = m_outer_ring.transform.localEulerAngles;
        le.z += m_current_outer_rotate_speed * Time.deltaTime;
        m_outer_ring.transform.localEulerAngles = le;

        m_time_in_stage += Time.deltaTime;
    }

    bool IsStagePaused(float initial_pause_time)
    {
        return m_time_in_stage < initial_pause_time;
    }

    bool ChangeStageAfter(EStage target_stage, float time)
    {
        if (m_time_in_stage >= time) { ChangeStage(target_stage); return true; }
        return false;
    }

    /// <summary>
    /// Example: 8 targets of 10 health and an eye of 50 give 130 per phase; 3 phases give a maximum
    /// of 390.
    /// </summary>
    float CalcHealthPerRound()
    {
        return m_target_health * m_num_targets + m_eye_health;
    }

    float CalcMaxHealth()
    {
        return CalcHealthPerRound() * m_phases.Length;
    }

    float CalcCurrentHealth()
    {
        if (m_stage >= EStage.WaitToDie)
        {
            return 0.0f;
        }

        // Full phases still to come after this one: in phase index 1 of 3 that is 1, so the
        // example above reports 130 plus the live target and eye health.
        int final_phases = m_phases.Length - m_current_phase - 1;

        float health = CalcHealthPerRound() * final_phases;

        for (int i = 0; i != m_targets.Length; ++i)
        {
            health += m_targets[i].m_health;
        }

        health += m_eye.m_health;

        return health;
    }

    void InitSpawnCounters(float delay, int num_spawns, float spawn_interval, EnemyConfig spawn_enemy)
    {
        m_spawn_enemy = spawn_enemy;
        m_spawns_remaining = num_spawns;
        m_spawn_interval = spawn_interval;
        m_next_spawn_time = m_time_in_stage + delay;
    }

    /// <summary>
    /// Spawns at most one enemy per frame, from a random pivot. Returns true whenever nothing is
    /// left to spawn, including when the count was set to zero.
    /// </summary>
    bool UpdateSpawnCounters()
    {
        if (m_spawns_remaining > 0)
        {
            if (m_time_in_stage > m_next_spawn_time)
            {
                GameObject pivot = m_spawn_pivots[Random.Range(0, m_spawn_pivots.Length)];

                Explosion.Create(m_vfx_spawn_enemy, pivot.transform.position, pivot.transform.up);

                GameObject enemy = game.SpawnEnemyImmediate(m_spawn_enemy, pivot.transform.position, 0.0f);
                enemy.SetActive(true);

                m_next_spawn_time = m_time_in_stage + m_spawn_interval;
                --m_spawns_remaining;
            }
        }

        return m_spawns_remaining <= 0;
    }
}
