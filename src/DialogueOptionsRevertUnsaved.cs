using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Confirmation dialogue for options; both public entry points finish immediately by raising
/// OnDialogueFinished, so listeners continue whether changes were saved or restored.
/// </summary>
public class DialogueOptionsRevertUnsaved : DialogueBase
{
	public UI2OptionsManager optionsManager = null;
	public Dropdown resolutionDropdown = null;
	public Dropdown fullScreenDropdown = null;
	public Dropdown languageDropdown = null;

	public UnityEvent OnDialogueFinished = new UnityEvent();

	public void showDialogueIfUnsavedChanges()
	{
		OnDialogueFinished.Invoke();//no, you don't want to revert, you saved
	}
	public void restoreGameSettings()
	{
		GameSettingsData gs;
		// Reloads the stored settings and reapplies them, discarding anything changed since the
		// last save.
		GameSettings.LoadGameSettings(out gs);
		GameSettings.RestoreGameSettings(gs);
		OnDialogueFinished.Invoke();//no, you don't want to revert, you restored
	}
}
