/*
 * Runs the end-of-level menu. Every frame it rebuilds three goal panels from the level's
 * objectives and the tracker's end-of-level states, and sets the continue button text from the
 * next level's star shortfall. Boss levels show only the score panel and call RateBox instead.
 * OnContinueClick repeats the star check to start the next level, return to the map, or go to the
 * credits when no next level exists. Opening and closing the menu set and clear isInLevelEnd.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;

public class UI2LevelCompleteMenu : MonoBehaviour
{
	public GameObject m_score_only_panel;
	public GameObject m_score_and_goals_panel;
	public UI2GridPopulator m_goals_grid;

	public UI2Box m_more_stars_required_box;
	public UI2Box m_continue_box;

	/// <summary>
	/// Cached in Start; the continue and retry handlers spawn menus under its parent state, so they
	/// rely on Start having run.
	/// </summary>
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

	private void Refresh()
	{
		// Pull out the relevant goal panels
		UI2GoalPanel[] goal_panels = m_goals_grid.m_objects.Select((a) => a.GetComponent<UI2GoalPanel>()).ToArray();

		// Get the number of goals
		LevelConfig level = game.CurrentLevel;
		// Indices 0 to 2 are read below alongside goal_panels and level.m_objectives, so for
		// normal levels each must have at least three entries.
		ObjectiveTracker.State[] goal_states = game.ObjectiveTracker.GetEndOfLevelObjectiveStates();
		bool is_boss_level = level.m_is_boss;
		if (is_boss_level) {
			// For boss level, only show the score panel
			m_score_only_panel.gameObject.SetActive(true);
			m_score_and_goals_panel.gameObject.SetActive(false);
			// Try display rating box
			PaperPlaneTools.RateBox.Instance.Show();
		}
		else {
			// For normal levels, show the standard panel
			m_score_only_panel.gameObject.SetActive(false);
			m_score_and_goals_panel.gameObject.SetActive(true);

			// Populate goals
			goal_panels[0].m_goal_number = 1;
			goal_panels[0].m_goals = new string[] { level.m_objectives[0].BuildDescription() };
			// Ticked only when the tracker reports Success, and the panel counts as passed exactly
			// when its single goal is ticked.
			goal_panels[0].m_ticked_goals = new[] { goal_states[0] == ObjectiveTracker.State.Success };
			goal_panels[0].m_passed = goal_panels[0].m_ticked_goals[0];
			// A panel whose objective type is Invalid is hidden, but its fields are still filled
			// in and refreshed.
			goal_panels[0].gameObject.SetActive(level.m_objectives[0].m_type != LevelConfig.ObjectiveType.Invalid);
			goal_panels[0].Refresh();

			goal_panels[1].m_goal_number = 2;
			goal_panels[1].m_goals = new string[] { level.m_objectives[1].BuildDescription() };
			goal_panels[1].m_ticked_goals = new[] { goal_states[1] == ObjectiveTracker.State.Success };
			goal_panels[1].m_passed = goal_panels[1].m_ticked_goals[0];
			goal_panels[1].gameObject.SetActive(level.m_objectives[1].m_type != LevelConfig.ObjectiveType.Invalid);
			goal_panels[1].Refresh();

			goal_panels[2].m_goal_number = 3;
			goal_panels[2].m_goals = new string[] { level.m_objectives[2].BuildDescription() };
			goal_panels[2].m_ticked_goals = new[] { goal_states[2] == ObjectiveTracker.State.Success };
			goal_panels[2].m_passed = goal_panels[2].m_ticked_goals[0];
			goal_panels[2].gameObject.SetActive(level.m_objectives[2].m_type != LevelConfig.ObjectiveType.Invalid);
			goal_panels[2].Refresh();
		}

		// Populate the continue button
		LevelConfig next_level = game.Instance.GetNextLevel(game.CurrentLevel);
		if (next_level != null) {
			// Check we have enough stars to unlock this level
			int num_required_stars = next_level.m_required_stars - ProfileManager.active_profile.CalculateTotalStars(game.Instance.m_solarsystems);
			// Example: the next level needs 12 stars and the profile totals 10, giving 2 and the
			// plural term. A total of 11 gives 1 and the singular term. A total of 12 or more
			// gives zero or less, hides the box and shows Continue.
			if (num_required_stars > 0) {
				string box_text = LocalizationManager.GetTermTranslation((num_required_stars > 1) ? "UI_MORE_REQUIRED_PLURAL" : "UI_MORE_REQUIRED_SINGULAR");
				box_text = string.Format(box_text, num_required_stars);
				m_more_stars_required_box.gameObject.SetActive(true);
				m_more_stars_required_box.m_text = box_text;
				// While stars are short the button reads Exit, which matches OnContinueClick
				// leaving to the map in that case.
				m_continue_box.m_text = LocalizationManager.GetTermTranslation("UI_EXIT");
			}
			else {
				m_more_stars_required_box.gameObject.SetActive(false);
				m_continue_box.m_text = LocalizationManager.GetTermTranslation("UI_CONTINUE");
			}
		}
		else {
			m_more_stars_required_box.gameObject.SetActive(false);
			m_continue_box.m_text = LocalizationManager.GetTermTranslation("UI_CONTINUE");
		}
	}


	///////////////////////////////////////////////////////////////////////////////
	//
	// Callbacks
	//
	///////////////////////////////////////////////////////////////////////////////
	public void OnContinueClick()
	{
		// Mark level as completed
		TutorialManager.OnLevelCompleted();

		LevelConfig next_level = game.Instance.GetNextLevel(game.CurrentLevel);
		if (next_level != null) {
			// Check we have enough stars to unlock this level
			int num_required_stars = next_level.m_required_stars - ProfileManager.active_profile.CalculateTotalStars(game.Instance.m_solarsystems);
			
			// Uses the same shortfall as Refresh. With enough stars, it makes the next level
			// current and opens its start menu under this menu's parent state.
			if (num_required_stars <= 0) {
				game.CurrentLevel = next_level;
				m_menu.GetParent().SpawnSubState(UI2Manager.GetMenu("LevelStartMenu"), 0, true);
			}
			else {
				// Kick out to the main menu view
				State main_menu = StateMachine.TopState.SpawnSubState(UI2Manager.GetMenu("MainMenu"), 0, true);
				// Without enough stars, a new main menu is spawned on the top state with the map
				// menu under it.
				main_menu.SpawnSubState(UI2Manager.GetMenu("MapMenu"), 0, false);
			}
		}
		else {
			// Kick out to the end of seession splash screens
			State main_menu = StateMachine.TopState.SpawnSubState(UI2Manager.GetMenu("MainMenu"), 0, true);
			// With no next level, the main menu, map menu and credits are stacked in that order.
			State map_menu = main_menu.SpawnSubState(UI2Manager.GetMenu("MapMenu"), 0, false);
			map_menu.SpawnSubState(UI2Manager.GetMenu("Credits"), 0, false);
		}
	}

	public void OnRetryClick()
	{
		m_menu.GetParent().SpawnSubState(UI2Manager.GetMenu("LevelStartMenu"), 0, true);
	}

	public void OnMenuOpen()
	{
		game.Instance.isInLevelEnd = true;
	}

	public void OnMenuClose()
	{
		game.Instance.isInLevelEnd = false;
	}
}
