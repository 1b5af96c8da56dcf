/*
 * Holds a dialogue's body and button texts and its button events. It hands itself to
 * DialogueManager to be shown and offers overridable hooks for show and hide.
 */
using UnityEngine;
using UnityEngine.Events;

public class DialogueBase : MonoBehaviour
{
	public string localisedMainBodyText;
	public string localisedLeftButtonText;
	public string localisedRightButtonText;
	
	public UnityEvent OnLeftButtonClick = new UnityEvent();
	public UnityEvent OnRightButtonClick = new UnityEvent();
	
	public void ShowDialogue()
	{
		DialogueManager.ShowDialogBox( this );
	}
	
	public virtual void OnDialogueShown()
	{
		
	}

	public virtual void OnDialogueHidden()
	{
	}
}
