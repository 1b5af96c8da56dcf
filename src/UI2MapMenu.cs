/*
 * Drives a level-select map that shows one solar system's tech tree at a time through a child
 * UI2TechTreePanelPopulator. ConfigureNodeCallback turns a populated node's inputs, the profile's
 * completions and the player's total stars into a lock, selection and star state. On start and on
 * menu open it finds the first level not yet completed, loads that system's tree and repopulates,
 * then fills the title, score and goal panels from the active profile. Buttons step between
 * systems and start the selected level, and the unlock handlers write completions into the
 * profile, save, and repopulate so lock states are recomputed.
 */
using UnityEngine;
using System;

public class UI2MapMenu : MonoBehaviour
{
	//UI
	public UI2Box m_solarsystem_title_box;
	public UI2Box m_level_title_box;

    //Solarsystem
    public SolarSystemConfig m_solarsystems;
    /// <summary>
    /// Index into m_solarsystems.m_solar_systems; AutomaticSetSolarsystemAndSelectedLevel
    /// overwrites it, and the step buttons keep it within the list.
    /// </summary>
    public int m_solarsystem_idx = 0;
    public GameObject m_solarsystem_down_button;
    public GameObject m_solarsystem_up_button;

    //Currently selected level info
	public UI2Box m_level_score_box;
	public GameObject m_level_panel;
	private UI2TechTreePanelPopulator m_tree_populator;
    /// <summary>
    /// Null means RefreshSelectedLevel falls back to the first populated node on the next refresh.
    /// </summary>
    private LevelConfig m_selected_level = null;

	public UI2GoalPanel[] m_goal_panels;

	//callbacks

	public void ConfigureNodeCallback(UI2TechTreePanelPopulator.ObjectNode object_node)
	{
		// The node starts unlocked and is relocked if any input that is a level has no
		// completions; inputs that are not levels never block it. Example: inputs A with 1
		// completion and B with 0 give a locked node.
		object_node.m_unlocked = true;

		foreach (TechTreeNode t in object_node.m_node.m_inputs)
		{
			LevelConfig level_config = t.m_data as LevelConfig;
			if (level_config != null)
			{
				Profile.PerLevel level = ProfileManager.active_profile.GetOrAddLevel(level_config.m_id);
				if (level.completions == 0)
					object_node.m_unlocked = false;
			}
		}

        // Totals stars over game.Instance.m_solarsystems, which Start also copies into
        // m_solarsystems when a game instance exists.
        int star_count = ProfileManager.active_profile.CalculateTotalStars( game.Instance.m_solarsystems );

        UIMapMenuLevelNode node = object_node.m_object.GetComponent<UIMapMenuLevelNode>();
        if (node != null)
		{
			// Only a starting value; both branches below replace it with Locked or Unlocked.
			node.m_state = UIMapMenuLevelNode.EState.Invalid;

			LevelConfig level_config = object_node.m_node.m_data as LevelConfig;
			if (level_config != null)
			{
				Profile.PerLevel profile_level = ProfileManager.active_profile.GetOrAddLevel(level_config.m_id);
				node.m_level_node = object_node.m_node;
				node.m_is_boss = level_config.m_is_boss;
                node.m_required_star_count = level_config.m_required_stars;
                node.m_current_star_count = star_count;

                // The star gate applies on top of the input rule: with 7 stars and 10 required the
                // node is locked even when every input is completed.
                if( star_count < level_config.m_required_stars )
                {
                    object_node.m_unlocked = false;
                }
                
                node.gameObject.name = "Node_" + level_config.name;
    
                int num_complete = 0;
				// Checks exactly three objective slots, so the count runs from 0 to 3.
				for (int i = 0; i < 3; ++i)
				{
					if (profile_level.IsObjectiveComplete(i))
						++num_complete;
				}

				node.m_num_objectives_complete = num_complete;

				if (!object_node.m_unlocked)
				{
					node.m_state = UIMapMenuLevelNode.EState.Locked;
					node.m_is_selected = false;
				}
				else
				{
					// A level that is open but never completed becomes the selection; if several
					// qualify, the last one configured sets m_selected_level, and
					// RefreshSelectedLevel later rewrites every node's flag.
					if (profile_level.completions > 0)
					{
						node.m_state = UIMapMenuLevelNode.EState.Unlocked;
						node.m_is_selected = false;
					}
					else
					{
						node.m_state = UIMapMenuLevelNode.EState.Unlocked;
						node.m_is_selected = true;
						m_selected_level = level_config;
					}
				}
			}
			else
			{
				node.m_state = UIMapMenuLevelNode.EState.Locked;
				node.m_is_selected = false;
			}
		}

	}

	public void TransformPositionCallback(UI2TechTreePanelPopulator.TransformPositionEventArg arg)
	{
        arg.m_position.x = Utils.RoundToNearest(arg.m_position.x, 50);
        arg.m_position.y = Utils.RoundToNearest(arg.m_position.y, 50);
	}

	private void Start()
	{
        // With a game instance the map uses the game's systems, the same set the star total is
        // counted over.
        if ( game.Instance != null )
        {
            m_solarsystems = game.Instance.m_solarsystems;
        }

		m_tree_populator = GetComponentInChildren<UI2TechTreePanelPopulator>();
		// Without a child populator nothing is loaded, and RefreshSelectedLevel then clears the
		// selection so RefreshVisuals stops early.
		if (m_tree_populator != null)
		{
            AutomaticSetSolarsystemAndSelectedLevel();

			// Must come after AutomaticSetSolarsystemAndSelectedLevel, which sets
			// m_solarsystem_idx.
			m_tree_populator.m_tech_tree = m_solarsystems.m_solar_systems[m_solarsystem_idx].m_tree;
			m_tree_populator.Repopulate();
		}
        
        RefreshVisuals();
	}

    /// <summary>
    /// Matches the message name UI2MenuComponent sends by SendMessage when its state is entered,
    /// and repeats Start's reload so the map reflects completions made since.
    /// </summary>
    public void OnMenuOpen()
    {
		if (m_tree_populator != null)
		{
            AutomaticSetSolarsystemAndSelectedLevel();

			m_tree_populator.m_tech_tree = m_solarsystems.m_solar_systems[m_solarsystem_idx].m_tree;
			m_tree_populator.Repopulate();
		}
        RefreshVisuals();
    }

	private void Update()
	{
	}

	private void RefreshVisuals()
	{
        RefreshSelectedLevel();

        if (m_selected_level == null)
            return;

        m_solarsystem_title_box.m_text = m_solarsystems.m_solar_systems[m_solarsystem_idx].m_name;

        m_level_title_box.m_text = m_selected_level.m_title;

        Profile.PerLevel level = ProfileManager.active_profile.GetOrAddLevel(m_selected_level.m_id);
        m_level_score_box.m_text = level.hi_score.ToString("N0");

        LevelConfig level_config = m_selected_level;

		// Panel i reads objective i, so a normal level needs at least as many objectives as there
		// are panels; boss levels hide every panel.
		for (int i = 0; i < m_goal_panels.Length; ++i)
		{
            if (m_goal_panels[i] == null) continue;

			m_goal_panels[i].gameObject.SetActive(!level_config.m_is_boss);
			if (level_config.m_is_boss) continue;
			m_goal_panels[i].m_goal_number = i + 1;
			m_goal_panels[i].m_goals = new String[] { level_config.m_objectives[i].BuildDescription() };
            m_goal_panels[i].m_ticked_goals = new bool[] { level.IsObjectiveComplete(i) };
			m_goal_panels[i].m_passed = m_goal_panels[i].m_ticked_goals[0];
            m_goal_panels[i].Refresh();
		}
	}

	private void SelectLevel(UIMapMenuLevelNode node)
	{
		// The cast throws InvalidCastException if the node's data is not a LevelConfig; a locked
		// node can still be selected, but its level panel stays hidden.
		m_selected_level = (LevelConfig)node.m_level_node.m_data;
		m_level_panel.SetActive(node.m_state == UIMapMenuLevelNode.EState.Unlocked);
	}

    private void RefreshSelectedLevel()
    {
        if (m_tree_populator == null)
        {
            m_selected_level = null;
            return;
        }

        //If we have no selected level, find the first one
        if (m_selected_level == null && m_tree_populator.m_objects.Length > 0)
        {
            // The same cast applies here, so the first populated node must hold a LevelConfig.
            m_selected_level = (LevelConfig)m_tree_populator.m_objects[0].m_node.m_data;
        }

        //Apply selected state to the level nodes
        for (int i = 0; i < m_tree_populator.m_objects.Length; ++i)
        {
            // Reference comparison; the matching node is flagged selected and every other node is
            // cleared.
            if (m_tree_populator.m_objects[i].m_node.m_data == m_selected_level)
            {
                m_tree_populator.m_objects[i].m_object.GetComponent<UIMapMenuLevelNode>().m_is_selected = true;
                // As SelectLevel does; the first level not completed may be locked by its stars.
                m_level_panel.SetActive(m_tree_populator.m_objects[i].m_object.GetComponent<UIMapMenuLevelNode>().m_state == UIMapMenuLevelNode.EState.Unlocked);
            }
            else
            {
                m_tree_populator.m_objects[i].m_object.GetComponent<UIMapMenuLevelNode>().m_is_selected = false;
            }
        }


        // An arrow shows only if the neighbouring index exists and IsSolarSystemAvailableToPlay
        // allows it.
        m_solarsystem_down_button.SetActive( IsSolarSystemAvailableToPlay(m_solarsystem_idx - 1) );
        m_solarsystem_up_button.SetActive( IsSolarSystemAvailableToPlay(m_solarsystem_idx + 1) );
    }

    //Find first unbeaten level in first solarsystem
    private void AutomaticSetSolarsystemAndSelectedLevel()
    {
        // Starts at -1 so the first increment gives 0. Example: with S0 fully completed and S1
        // holding L1 (completed) and L2 (not), the search stops at index 1 with L2 selected; if
        // every level is completed, it ends on the last system's last level.
        m_solarsystem_idx = -1;

        foreach (SolarSystemConfig.Entry solarsystem in m_solarsystems.m_solar_systems)
        {
            m_solarsystem_idx++;
            foreach (TechTreeNode node in solarsystem.m_tree.m_nodes)
            {
                LevelConfig level_config = node.m_data as LevelConfig;
                if (level_config != null)
                {
                    m_selected_level = level_config;
                    Profile.PerLevel level = ProfileManager.active_profile.GetOrAddLevel(level_config.m_id);
                    if (level.completions == 0)
                    {//first not complete
                        return;
                    }
                }
            }
        }
    }
    private bool IsSolarSystemAvailableToPlay(int solarsystem_idx)
    {
        // System 0 is always playable; system n needs the first boss level in system n-1 to have a
        // completion, and a previous system with no boss keeps n unavailable.
        if (solarsystem_idx < 0 || solarsystem_idx >= m_solarsystems.m_solar_systems.Count )
            return false;
        if (solarsystem_idx == 0)
            return true;

        SolarSystemConfig.Entry solarsystem =  m_solarsystems.m_solar_systems[solarsystem_idx-1];

        //find boss level
        foreach (TechTreeNode node in solarsystem.m_tree.m_nodes)
        {
            LevelConfig level_config = node.m_data as LevelConfig;
            if (level_config != null)
            {
                if (level_config.m_is_boss )
                {
                    Profile.PerLevel level = ProfileManager.active_profile.GetOrAddLevel(level_config.m_id);
                    return level.completions >= 1;//beat boss
                }
            }
        }

        return false;
    }

    public void OnPlayClicked()
	{
		// The level is handed over through m_requested_level before the session state is spawned.
		game.Instance.m_requested_level = m_selected_level;
        StateMachine.TopState.SpawnSubState<GameSessionState>("GameSessionState");
	}

	public void OnLevelNodeClicked(UIMapMenuLevelNode node)
	{
        if (node.m_level_node.m_data != null)
        {
            SFX.Play(ESound.UI_MENU_SMALL_POSITIVE);
            SelectLevel(node);
        }
        else
        {
            SFX.Play(ESound.UI_MENU_SMALL_NEGATIVE);
        }
        RefreshVisuals();
	}
    
    public void OnSolarSystemDownButtonClick()
    {
        if (m_solarsystem_idx > 0)
        {
            m_solarsystem_idx--;
        }

        // Clearing the selection makes RefreshSelectedLevel pick the first node of the new tree;
        // at index 0 the same tree is simply reloaded.
        m_selected_level = null;

        m_tree_populator.m_tech_tree = m_solarsystems.m_solar_systems[m_solarsystem_idx].m_tree;
        m_tree_populator.Repopulate();
        SFX.Play(ESound.UI_MENU_SMALL_POSITIVE);
        RefreshVisuals();
    }
    public void OnSolarSystemUpButtonClick()
    {
        if (m_solarsystem_idx < m_solarsystems.m_solar_systems.Count  - 1)
        {
            m_solarsystem_idx++;
        }
        
        m_selected_level = null;

        m_tree_populator.m_tech_tree = m_solarsystems.m_solar_systems[m_solarsystem_idx].m_tree;
        m_tree_populator.Repopulate();
        SFX.Play(ESound.UI_MENU_SMALL_POSITIVE);
        RefreshVisuals();
    }

	/// <summary>
	/// Every level gets at least one completion, keeping existing counts; non-boss levels with
	/// objectives also get all three objectives marked.
	/// </summary>
	public void OnUnlockAllClick()
	{
        foreach (SolarSystemConfig.Entry solarsystem in m_solarsystems.m_solar_systems)
        {
            foreach (TechTreeNode node in solarsystem.m_tree.m_nodes)
            {
                LevelConfig level_config = node.m_data as LevelConfig;
                if (level_config != null)
                {
                    Profile.PerLevel level = ProfileManager.active_profile.GetOrAddLevel(level_config.m_id);
                    if (level.completions == 0)
                        level.completions = 1;
                    if (level_config.m_objectives != null && !level_config.m_is_boss)
                    {
                        for (int i = 0; i < 3; ++i)
                            level.SetObjectiveComplete(i, true);
                    }
                }
            }
        }

        ProfileManager.Save();
        m_tree_populator.Repopulate();
        RefreshVisuals();
	}

	public void OnUnlockSelectedClick()
	{
		// UnityEngine.Object's bool conversion is false for null or destroyed objects.
		if (m_selected_level)
		{
			Profile.PerLevel level = ProfileManager.active_profile.GetOrAddLevel(m_selected_level.m_id);
			if (level.completions == 0)
				level.completions = 1;
		}

		ProfileManager.Save();
		m_tree_populator.Repopulate();
		RefreshVisuals();
	}

	public void OnCompletedObjectiveClick()
	{
		if(m_selected_level)
		{
			Profile.PerLevel level = ProfileManager.active_profile.GetOrAddLevel(m_selected_level.m_id);
			if (level.completions == 0)
				level.completions = 1;

            if (m_selected_level.m_objectives != null)
            {
                // Only the lowest incomplete objective is completed per click; for example, with
                // objective 0 done, a click completes objective 1.
                for (int i = 0; i < 3; ++i)
                {
                    if (!level.IsObjectiveComplete(i))
                    {
                        level.SetObjectiveComplete(i, true);
                        break;
                    }
                }
            }
		}

		ProfileManager.Save();
		m_tree_populator.Repopulate();
		RefreshVisuals();
	}

    public void OnResetAchievementsClick()
    {
        AchievementsManager.ResetAllStats();
    }
}
