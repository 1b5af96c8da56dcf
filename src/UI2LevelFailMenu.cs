/*
 * Level-failed menu: retry reopens the level start menu under the parent state, exit spawns the
 * main menu on the top state, and opening or closing sets or clears isGameOver.
 */
using UnityEngine;

public class UI2LevelFailMenu : MonoBehaviour
{
	private UI2MenuComponent m_menu;

	// Use this for initialization
	void Start()
	{
		m_menu = GetComponent<UI2MenuComponent>();
	}
    
	public void OnRetryClick()
	{
		m_menu.GetParent().SpawnSubState(UI2Manager.GetMenu("LevelStartMenu"), 0, true);
	}
	public void OnExitClick()
	{
		StateMachine.TopState.SpawnSubState(UI2Manager.GetMenu("MainMenu"), 0, true);
	}

	public void OnMenuOpen()
	{
		game.Instance.isGameOver = true;
	}

	public void OnMenuClose()
	{
		game.Instance.isGameOver = false;
	}
}
