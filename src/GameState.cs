/*
 * Runs one level from start to result. On entry it clears the world, counts a play in the level's
 * profile record, allocates the turret base, resets the level score and objectives, starts the
 * spawner and selects the level's background config. Each tick it averages frame time at normal
 * speed, shows a start tip after one second, and watches for the end. After a delay it records a
 * death or completion, opens the fail or complete menu on the parent, sends telemetry and saves
 * the profile. m_finished_time serves as the end flag: zero while playing, and the end time
 * afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class GameState : State
{
    /// <summary>
    /// JsonUtility serializes this into the body of the end-of-level PUT, and the field names
    /// become the JSON keys.
    /// </summary>
    [Serializable]
    class EndLevelTelementry
    {
        public string id;
        public float average_timestep;
        public float level_time;
        public bool won;
        public string level_id;
        public long score;
        public long hi_score;
        public long plays;
        public long deaths;
        public long completions;
        /// <summary>
        /// Holds objective indices 0 to 2, each filled from IsObjectiveComplete.
        /// </summary>
        public bool[] goals;
    }

    private float        m_game_start_time;
    private GameObject   m_base_object;
    private GameObject   m_gun_object;
    private gun          m_gun;
    private Spawner      m_spawner;
    /// <summary>
    /// Set to Time.time on the first tick the end condition holds, and left non-zero afterwards, so
    /// the end check runs only once per level.
    /// </summary>
    private float        m_finished_time;

    private Profile.PerLevel m_level_profile_data;
    private bool        m_shown_tip;

    /// <summary>
    /// This sum and m_num_frames only grow on frames where timeScale is exactly 1, so paused or
    /// slowed frames are left out of the average.
    /// </summary>
    private float        m_sum_delta_time;
    private int          m_num_frames;

    /// <summary>
    /// Set on entry and cleared in OnLeaveEnd, so it is null whenever no level state is active.
    /// </summary>
    public static GameState m_current_game_state;

    public override void OnEnterBegin()
    {
        m_current_game_state = this;
        game.Instance.isPlaying = true;
        m_finished_time = 0;
        game.Instance.request_finish_level = false;
        m_shown_tip = false;

        // The world is cleared before anything for this level is created below.
        game.Instance.DestroyEverything();

        m_level_profile_data = ProfileManager.active_profile.GetOrAddLevel(game.Instance.m_current_level.m_id);
        // The play is counted on entry, so a level that is left before its end still counts as
        // played.
        m_level_profile_data.plays += 1;

        m_game_start_time = Time.time;

        m_num_frames = 0;
        m_sum_delta_time = 0.0f;

        // spawn base:
        m_base_object = Pools.Alloc(game.Instance.gun_prefab, Pools.AllocFlags.ACTIVATE);
        m_base_object.transform.position = Vector3.zero;
        // The turret is found as the child named "BigTurret" of the allocated base, and its gun
        // component becomes the shared game gun.
        m_gun_object = m_base_object.transform.FindChild("BigTurret").gameObject;
        m_gun = m_gun_object.GetComponent<gun>();
        game.Instance.gun = m_gun;
        
        game.Instance.ResetLevelScore();
        game.ObjectiveTracker.BeginLevel();

        m_spawner = game.Instance.m_spawner;
        m_spawner.OnBeginLevel(-1);

        if (game.CurrentLevel.m_background_config != null)
        {
            BGTest bg_test = FindObjectOfType<BGTest>();

            // IndexOf gives -1 when the level's config is not in the list, and the current
            // background is then left unchanged.
            var level_index = bg_test.m_configs.IndexOf(game.CurrentLevel.m_background_config);
            if (level_index >= 0)
            {
                bg_test.m_current_config = level_index;
            }            
        }

        // Placed in slot 2 with inhibits_update false, so the combo manager ticks alongside this
        // state without stopping its OnMain.
        SpawnSubState(game.Instance.ui_objects.combomanager, 2, false);

    }

    void SendEndLevelTelemetry(bool won)
    {
        try
        {
            var telem = new EndLevelTelementry();
            telem.id = SystemInfo.deviceUniqueIdentifier;
            // For example, a sum of 0.5 seconds over 30 counted frames gives about 0.0167.
            telem.average_timestep = m_sum_delta_time / m_num_frames;
            // This measures from entry to the end trigger and excludes the wait that follows.
            telem.level_time = m_finished_time - m_game_start_time;
            telem.won = won;
            telem.level_id = m_level_profile_data.level_id;
            telem.score = game.Instance.level_score;
            telem.hi_score = m_level_profile_data.hi_score;
            // Plays, deaths and completions already include this run, because OnMain increments
            // them before calling here.
            telem.plays = m_level_profile_data.plays;
            telem.deaths = m_level_profile_data.deaths;
            telem.completions = m_level_profile_data.completions;
            telem.goals = new bool[3];
            for (var i = 0; i < 3; ++i)
            {
                telem.goals[i] = m_level_profile_data.IsObjectiveComplete(i);
            }
            var json = JsonUtility.ToJson(telem);
            // The request is sent without waiting for it or reading the response.
            var request = UnityWebRequest.Put(string.Format("{0}/finishedlevel", GameSettingsAutoSelector.SERVER_URL), json);
            request.SetRequestHeader("Content-Type", "application/json");
            request.Send();
        }
        catch(Exception e)
        {
            Debug.LogFormat("Exception sending telemetry: {0}", e.Message);
        }
    }


    public override State.Result OnMain()
    {
        if (Time.timeScale == 1.0f)
        {
            ++m_num_frames;
            m_sum_delta_time += Time.deltaTime;
        }

        // The tip shows once, on the first tick more than one second after the level started.
        if (!m_shown_tip && Time.time - m_game_start_time > 1)
        {
            m_shown_tip = true;
            TutorialManager.OnShowLevelStartTip();
        }

        if (m_finished_time == 0)
        {
            // && binds tighter than ||, so this means (all spawning done and no enemies left) or
            // the gun is dead, or the debug menu's "Game/Finish Level" asked for the end.
            if (game.Instance.m_spawner.UpdateSpawning(Time.time - m_game_start_time) && enemy.num_enemies == 0 || m_gun.health <= 0 || game.Instance.request_finish_level)
            {
                // Recording the end time moves later ticks into the wait branch below.
                m_finished_time = Time.time;
                if (m_gun.health <= 0)
                {
                    // On death the singularity effect and game-over sound start, and the base is
                    // destroyed one second later.
                    FindObjectOfType<BGTest>().m_singularity_playing = true;
                    // play singularity audio
                    SFX.Play(ESound.GAMEPLAY_GAMEOVER_ONESHOT, 0.0f, SFX.EPlayFlags.NONE, -1.0f);
                    Destroy(m_base_object, 1.0f);
                }
            }
        }
        else
        {            
            float wait_time;
            if (m_gun.health > 0)
            {
                // The wait is 3 seconds for a won boss level, 1 second for other wins, and 5
                // seconds for a loss. For example, if the gun dies at time 40, the result is
                // handled on the first tick after 45.
                wait_time = game.CurrentLevel.m_is_boss ? 3.0f : 1.0f;
            }
            else
            {
                wait_time = 5.0f;
            }

            if (Time.time - m_finished_time > wait_time)
            {
                // The win is judged from health when the wait ends, so a finish forced by
                // request_finish_level with health above zero counts as a win.
                var won = m_gun.health > 0;
                game.ObjectiveTracker.EndLevel(won);
                game.Instance.DestroyEverything();

                if (!won)
                {
                    m_level_profile_data.deaths++;
                    // The parent runs this state in slot 0, so the menu is queued there as the
                    // next state. On the parent's next update, this state is told to Leave and
                    // skips OnMain, so this block is not repeated.
                    GetParent().SpawnSubState(UI2Manager.GetMenu("LevelFailMenu"));
                }
                else
                {
                    m_level_profile_data.completions++;
                    GetParent().SpawnSubState(UI2Manager.GetMenu("LevelCompleteMenu"));
                }
                AchievementsManager.OnLevelFinished(won);

                SendEndLevelTelemetry(won);
                ProfileManager.Save();
            }            
        }

        // update hi scores
        if (game.Instance.level_score > m_level_profile_data.hi_score)
        {
            m_level_profile_data.hi_score = game.Instance.level_score;
        }

        if (game.Instance.game_score > ProfileManager.active_profile.hi_score)
        {
            ProfileManager.active_profile.hi_score = game.Instance.game_score;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The pause menu goes in this state's slot 0 and inhibits updates, so OnMain stops
            // while the menu is present.
            SpawnSubState(UI2Manager.GetMenu("PauseMenu"));
        }

        // This state never finishes by itself; it ends when the parent's queued menu makes it
        // leave.
        return Result.Continue;
    }

    public override void OnLeaveEnd()
    {
        m_current_game_state = null;
        game.Instance.isPlaying = false;
    }
}
