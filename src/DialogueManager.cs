/*
 * Shows one dialogue at a time in a single panel. ShowDialogBox copies a DialogueBase's texts into
 * the panel's boxes and records it as active. Each button handler invokes the active dialogue's
 * matching event, then hides the panel. The dialogue's shown and hidden hooks are called around
 * this.
 */
using UnityEngine;
using UnityEngine.Events;

public class DialogueManager : MonoBehaviour
{
	private static DialogueManager _m_instance;
	public GameObject dialogPanel;
	public UI2Box mainTextBox;
	public UI2Box leftButton;
	public UI2Box rightButton;

	private DialogueBase m_activeDialogue;

	public static DialogueManager Instance
	{
		get
		{
			// Looked up lazily, so the static calls work before Start has run.
			if( _m_instance == null )
			{
				_m_instance = FindObjectOfType<DialogueManager>();
			}
			return _m_instance;
		}
	}

	private void Start()
	{
		_m_instance = FindObjectOfType<DialogueManager>();
	}

	public static void ShowDialogBox( DialogueBase dialogue )
	{
		DialogueManager manager = DialogueManager.Instance;
		if( manager && manager.dialogPanel )
		{
			manager.m_activeDialogue = dialogue;
			manager.leftButton.m_text = dialogue.localisedLeftButtonText;
			manager.rightButton.m_text = dialogue.localisedRightButtonText;
			
			string translation;
			// The body text is treated as a localisation term and falls back to the raw string
			// when no translation exists; button texts are used as given.
			if( !I2.Loc.LocalizationManager.TryGetTermTranslation(dialogue.localisedMainBodyText, out translation) )
				translation = dialogue.localisedMainBodyText;
			manager.mainTextBox.m_text = translation;
			
			manager.dialogPanel.SetActive( true );

			manager.m_activeDialogue.OnDialogueShown();
		}
	}

	public static void HideDialogueBox()
	{
		DialogueManager manager = DialogueManager.Instance;
		if( manager && manager.dialogPanel )
		{
			// The hidden hook runs while the panel is still active and before the reference is
			// cleared.
			manager.m_activeDialogue.OnDialogueHidden();

			manager.dialogPanel.SetActive( false );
			manager.m_activeDialogue = null;
		}
	}

	public DialogueBase GetActiveDialogue()
	{
		return m_activeDialogue;
	}

	public void OnLeftButtonClicked()
	{
		if( m_activeDialogue && m_activeDialogue.OnLeftButtonClick != null )
		{
			// Listeners run while the dialogue is still shown; the panel is hidden only after they
			// return.
			m_activeDialogue.OnLeftButtonClick.Invoke();
		}

		DialogueManager.HideDialogueBox();
	}

	public void OnRightButtonClicked()
	{
		if( m_activeDialogue && m_activeDialogue.OnRightButtonClick != null )
		{
			m_activeDialogue.OnRightButtonClick.Invoke();
		}

		DialogueManager.HideDialogueBox();
	}
}
