/*
 * Runs the pre-level menu. Every frame it fills three goal panels from the current level's
 * objectives and the profile's saved per-level record, and hides the extra objective panels on
 * boss levels. Start caches the menu component that OnStartClicked uses to spawn the GameState
 * under the parent state. Opening and closing the menu toggle isInLevelStart.
 */
using System.Linq;
using UnityEngine;

public class UI2LevelStartMenu : MonoBehaviour
{
	public GameObject[] m_objective_panels = new GameObject[0];
	public UI2GridPopulator m_goals_grid;

	private UI2MenuComponent m_menu;


	///////////////////////////////////////////////////////////////////////////////
	//
	// Startup
	//
	///////////////////////////////////////////////////////////////////////////////
	private void Start()
	{
		m_menu = GetComponent<UI2MenuComponent>();
		Refresh();
	}


	///////////////////////////////////////////////////////////////////////////////
	//
	// Update
	//
	///////////////////////////////////////////////////////////////////////////////
	private void Update()
	{
		Refresh();
	}

	///////////////////////////////////////////////////////////////////////////////
	//
	// Refresh the goals from the current states
	//
	///////////////////////////////////////////////////////////////////////////////
	private void Refresh()
	{
		// Pull out the relevant goal panels
		UI2GoalPanel[] goal_panels = m_goals_grid.m_objects.Select((a) => a.GetComponent<UI2GoalPanel>()).ToArray();

		// Get the number of goals
		LevelConfig level = game.CurrentLevel;
		// Ticks come from the profile's per-level record for level.m_id, not from the live
		// objective tracker that the level complete menu reads.
		Profile.PerLevel profile_level = ProfileManager.active_profile.GetOrAddLevel(level.m_id);
		bool is_boss_level = level.m_is_boss;
		// On boss levels goal_panels are left untouched; only m_objective_panels are hidden.
		if (is_boss_level) {
			// For boss level, hide everything
			for (int i = 0; i < m_objective_panels.Length; ++i) {
				m_objective_panels[i].gameObject.SetActive(false);
			}
		}
		else {
			// For normal levels, show the standard panel
			for (int i = 0; i < m_objective_panels.Length; ++i) {
				m_objective_panels[i].gameObject.SetActive(true);
			}

			// Panels here are never hidden for Invalid objectives, and all three indices must
			// exist in both goal_panels and level.m_objectives.
			goal_panels[0].m_goal_number = 1;
			goal_panels[0].m_goals = new string[] { level.m_objectives[0].BuildDescription() };
			// Objective indices 0, 1 and 2 map to the goal numbers 1, 2 and 3 shown on the panels.
			goal_panels[0].m_ticked_goals = new[] { profile_level.IsObjectiveComplete(0) };
			goal_panels[0].m_passed = goal_panels[0].m_ticked_goals[0];
			goal_panels[0].Refresh();

			goal_panels[1].m_goal_number = 2;
			goal_panels[1].m_goals = new string[] { level.m_objectives[1].BuildDescription() };
			goal_panels[1].m_ticked_goals = new[] { profile_level.IsObjectiveComplete(1) };
			goal_panels[1].m_passed = goal_panels[1].m_ticked_goals[0];
			goal_panels[1].Refresh();

			goal_panels[2].m_goal_number = 3;
			goal_panels[2].m_goals = new string[] { level.m_objectives[2].BuildDescription() };
			goal_panels[2].m_ticked_goals = new[] { profile_level.IsObjectiveComplete(2) };
			goal_panels[2].m_passed = goal_panels[2].m_ticked_goals[0];
			goal_panels[2].Refresh();
		}
	}


	///////////////////////////////////////////////////////////////////////////////
	//
	// Menu Callbacks
	//
	///////////////////////////////////////////////////////////////////////////////

	public void OnStartClicked()
	{
		// Starts the level by spawning a GameState named "GameState" on this menu's parent state.
		m_menu.GetParent().SpawnSubState<GameState>("GameState", 0, true);
	}

	public void OnMenuOpen()
	{
		game.Instance.isInLevelStart = true;
	}

	public void OnMenuClose()
	{
		game.Instance.isInLevelStart = false;
	}
}
