/*
 * Counts down 3, 2, 1 on a Text, playing a sound and a scale pop on each new number, in a
 * coroutine started by Open. IsFinished turns true once the count ends or after Reset.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class NumberPulse : MonoBehaviour {
	
	float start_time;
	Text uitext;
	bool running;
	float pulse_time;
	
	public AudioClip pulse_sound;
	
	// Use this for initialization
	void Awake () {
		uitext = GetComponent<Text>();
		Reset();
	}
	
	public void Open()
	{
		running = true;
		StartCoroutine("RunUI");
	}
	
	public void Reset()
	{
		uitext.text = string.Empty;
		running = false;
	}
	
	public bool IsFinished()
	{
		return !running;
	}
	
	public IEnumerator RunUI(){
		
		start_time = Time.time;
		
		int max = 3;
		int num = max;
		float pulse_length = 0.3f;
		float speed_up = 1.5f;
		pulse_time = start_time;
		
		SFX.PlayMenuClip(pulse_sound);
		
		while (num > 0)
		{
			// The count falls 1.5 times faster than real time. After 0.8 s, t is 3 − 1.2 = 1.8,
			// shown as 2, so the countdown takes 2 s.
			float t = ((float)(max) - (Time.time - start_time) * speed_up );
			
			int new_num = (int)Mathf.Ceil(t);
			
			if(new_num != num)
			{
				SFX.PlayMenuClip(pulse_sound);
				pulse_time = Time.time;
			}
			
			if(Time.time - pulse_time < pulse_length)
			{
				float j = (Time.time - pulse_time)/pulse_length;
				// The scale grows from 1 to 1.5 halfway through the 0.3 s pulse, then returns to
				// 1.
				float scale = Mathf.Sin(Mathf.PI*j) * 0.5f + 1.0f;
				transform.localScale = new Vector3(scale, scale, 1.0f);
			}
			
			num = new_num;
			
			uitext.text = num.ToString();
				
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForEndOfFrame();
		
		running = false;
	}
}
