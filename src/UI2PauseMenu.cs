/*
 * Freezes the game while its menu state is open by setting isPaused and a time scale of 0, and
 * restores both when the state is left. Exit and restart destroy the level's objects, end it
 * through the objective tracker, notify TutorialManager and save the profile. Exit then spawns the
 * main menu with the map under it, and restart starts a new session.
 */
using UnityEngine;

public class UI2PauseMenu : MonoBehaviour
{
	private UI2MenuComponent m_menu;

	private void Start()
	{
		m_menu = GetComponent<UI2MenuComponent>();
    }
		
	public void OnResumeClick()
	{
		m_menu.Leave();
	}
	
	public void OnExitClick()
	{
        game.Instance.DestroyEverything();
        game.ObjectiveTracker.EndLevel(false);
        TutorialManager.OnLevelExit();
        ProfileManager.Save();
        
        State main_menu = StateMachine.TopState.SpawnSubState(UI2Manager.GetMenu("MainMenu"));
        State solar_system_menu = main_menu.SpawnSubState(UI2Manager.GetMenu("MapMenu"));
        
    }

	public void OnRestartClick()
	{
		game.Instance.DestroyEverything();
        game.ObjectiveTracker.EndLevel(false);
        TutorialManager.OnLevelExit();
		ProfileManager.Save();

		// Requests the current level again so the new session replays it.
		game.Instance.m_requested_level = game.Instance.m_current_level;
        StateMachine.TopState.SpawnSubState<GameSessionState>("GameSessionState");
	}

	public void OnMenuOpen()
	{
        game.Instance.isPaused = true;
        Time.timeScale = 0f;
    }
	public void OnMenuClose()
	{
        Time.timeScale = 1f;
        game.Instance.isPaused = false;
    }
}
