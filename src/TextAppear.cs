using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TextAppear : MonoBehaviour {
	
	string text;
	Text uitext;	
	bool running;
	SFX.Handle loop_sound;
	
	public AudioClip character_sound;

	// Use this for initialization
	void Awake () {
		uitext = GetComponent<Text>();
		
		// The text set in the editor is captured first so Reset can clear it from the display.
		text = uitext.text;
		
		Reset();
	}
	
	public void Open()
	{
		running = true;
		StartCoroutine("RunUI");
	}
	
	public void Reset()
	{
		StopCoroutine("RunUI");
		SFX.Stop(loop_sound);
		uitext.text = string.Empty;
		running = false;
	}
	
	// Disabling stops the coroutine before its end, so its looping sound is stopped here.
	void OnDisable()
	{
		SFX.Stop(loop_sound);
	}
	
	public void SetText(string txt)
	{
		text = txt;
	}
	
	public bool IsFinished()
	{
		return !running;
	}
	
	public IEnumerator RunUI(){		
		int num_chars = text.Length;
		int idx = 0;
		
		loop_sound = SFX.Play(ESound.UI_TEXT_APPEAR_LOOP, transform.position.x * SoundEffectConfig.s_pan_width_multipler, SFX.EPlayFlags.LOOP);

		
		// The loop uses <= so the last pass shows the whole string; each character takes 0.05 s,
		// so 20 characters take about 1.05 s.
		while (idx <= num_chars)
		{
			uitext.text = text.Substring(0, idx);

			SFX.PlayMenuClip( character_sound );
			
			yield return new WaitForSeconds(0.05f);
			
			idx++;
		}
		
		// Stopping the coroutine early leaves the looping sound to Reset and OnDisable.
		SFX.Stop(loop_sound);
		running = false;
	}
}
