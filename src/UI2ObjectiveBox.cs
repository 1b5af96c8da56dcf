/*
 * Each frame, fades a base image and an overlay toward colours chosen by the objective state. The
 * base moves toward the normal or the failed colour, or clear for any other state. The overlay
 * moves toward the success colour on success, and otherwise toward that colour at zero alpha.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UI2ObjectiveBox : MonoBehaviour
{
	public float m_fade_time;
	public Image m_base;
	public Image m_overlay;
	public Color m_normal_base_colour;
	public Color m_failed_base_colour;
	public Color m_succeeded_overlay_colour;

	public ObjectiveTracker.State m_objective_state;

	void GetTargetColours(out Color target_base_colour, out Color target_overlay_colour)
	{
		switch (m_objective_state)
		{
			case ObjectiveTracker.State.Normal: 
				target_base_colour = m_normal_base_colour; 
				break;
			case ObjectiveTracker.State.Fail: 
				target_base_colour = m_failed_base_colour; 
				break;
			default: 
				target_base_colour = Color.clear; 
				break;
		}

		if (m_objective_state == ObjectiveTracker.State.Success)
		{
			target_overlay_colour = m_succeeded_overlay_colour;
		}
		else
		{
			target_overlay_colour = Utils.SetAlpha(m_succeeded_overlay_colour, 0f);
		}
	}

	public void Update()
	{
		Color target_base_colour;
		Color target_overlay_colour;
		GetTargetColours(out target_base_colour, out target_overlay_colour);

		// In play mode the step is m_fade_time times the frame time, for example 4 × 0.016 =
		// 0.064; in edit mode, where ExecuteInEditMode runs Update, the step passed is 1.
		float t = (Application.isPlaying ? m_fade_time * Time.deltaTime : 1.0f);

		if (m_base != null)
		{
			m_base.color = Utils.MoveColourTowards(m_base.color, target_base_colour, t);
		}
		if (m_overlay != null)
		{
			m_overlay.color = Utils.MoveColourTowards(m_overlay.color, target_overlay_colour, t);
		}
	}
}
