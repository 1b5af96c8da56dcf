/*
 * Resets saved progress. With no active profile, it creates a default profile straight away.
 * Otherwise it shows a confirmation dialogue, whose right button erases every profile and creates
 * a fresh default before raising OnGameReset.
 */
using UnityEngine;
using UnityEngine.Events;

public class DialogueResetGame : DialogueBase
{
	public UnityEvent OnGameReset = new UnityEvent();

	void Start()
	{
		OnRightButtonClick.AddListener( () => {  ResetGame(); });
	}

	public void RequestResetGame()
	{
		if ( ProfileManager.active_profile == null )
		{
			Profile profile = ProfileManager.Create();
			profile.user_name = "default";
			ProfileManager.Save();
			OnGameReset.Invoke();	//no profile to start with, reset the game
		}
		else
		{
			ShowDialogue();
		}
	}
	void ResetGame()
	{
		//also delete high scores
		ProfileManager.EraseAll();
		
		Profile profile = ProfileManager.Create();
		profile.user_name = "default";
		ProfileManager.Save();

		OnGameReset.Invoke();
	}
}
