/*
 * A dialogue whose ShowExitGameDialogue only invokes the OnAutoExit listeners.
 */
using UnityEngine.Events;

public class DialogueExitGame : DialogueBase
{
	public UnityEvent OnAutoExit = new UnityEvent();

	public void ShowExitGameDialogue()
	{
		OnAutoExit.Invoke();
	}
}
