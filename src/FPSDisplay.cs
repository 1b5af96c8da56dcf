/*
 * Shows a smoothed frame time and frame rate at the top left of the screen, in red when frames
 * take over 35 ms.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
	float deltaTime = 0.0f;
	
	void Update()
	{
		if( Time.timeScale == 1.0f )
		{
			// Exponential moving average that moves 10% toward each new frame time; skipped unless
			// timeScale is exactly 1.
			deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
		}
	}
	
	void OnGUI()
	{
		int w = Screen.width, h = Screen.height;
		
		GUIStyle style = new GUIStyle();
		
		var rect = new Rect(w*0.1f, 0, w, h * 2 / 100);
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = h * 2 / 100;
		
 		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;

		style.normal.textColor = msec > 35.0f ? Color.red : Color.yellow;

		string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
		GUI.Label(rect, text, style);
	}
}
