/*
 * Applies a new screen resolution immediately and shows a confirmation dialogue with a countdown.
 * If the countdown runs out, Update presses the left button, which rejects the change. The
 * previous width, height and full-screen flag are saved before applying, so RevertResolution can
 * restore them.
 */
using UnityEngine;
using I2.Loc;

public class DialogueResolutionChange : DialogueBase
{
	private float secondsElapsed = 0;
	private bool timerIsActive = false;
	private float totalSecondsToWait = 10f;    // Adjust the time to wait as needed

	private void Update()
	{
		if ((timerIsActive)&&(DialogueManager.Instance))
		{
			string translation = string.Empty;
			if (LocalizationManager.TryGetTermTranslation("UI_DIALOGUE_RESOLUTION_CONFIRM", out translation))
			{
				// The cast truncates, so with a 10 second wait and 0.5 seconds elapsed the text
				// shows 9.
				DialogueManager.Instance.mainTextBox.m_text = string.Format(translation, (int)(totalSecondsToWait - secondsElapsed));//adds (10), (9), (8), etc. to the string ^
			}
			
			// Elapsed time stops growing at the limit, so the left button keeps being pressed each
			// frame for as long as the timer stays active.
			if (secondsElapsed >= totalSecondsToWait)
			{
				DialogueManager.Instance.OnLeftButtonClicked();//reject resolution
			}
			else
			{
				secondsElapsed += Time.deltaTime;
			}
		}
	}

	private int previousScreenWidth = 1024;
	private int previousScreenHeight = 768;
	private bool previousFullScreenMode = true;
	public override void OnDialogueShown()
	{
		base.OnDialogueShown();
		secondsElapsed = 0f;
		timerIsActive = true;
	}
	public override void OnDialogueHidden()
	{
		base.OnDialogueHidden();
		timerIsActive = false;
	}

	public void RequestChangeResolution(int width, int height, bool fullScreenMode)
	{
		// Asking for the mode already in use changes nothing and shows no dialogue, leaving the
		// stored previous values untouched.
		if ((width==Screen.width)&&(height==Screen.height)&&(fullScreenMode==Screen.fullScreen))
		{
			return;
		}
		previousScreenWidth = Screen.width;
		previousScreenHeight = Screen.height;
		previousFullScreenMode = Screen.fullScreen;

		Screen.SetResolution(width, height, fullScreenMode);

		ShowDialogue();//has to confirm the change; if denied, it reverts
	}
	public void RevertResolution()
	{
		Screen.SetResolution (previousScreenWidth , previousScreenHeight, previousFullScreenMode);
	}
}
