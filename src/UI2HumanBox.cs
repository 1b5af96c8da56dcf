/*
 * Colours one human indicator from m_human_state. Each frame it picks target colours for the base
 * and overlay images and moves both toward them, using a step of 1 outside play mode instead of
 * m_fade_time scaled by the frame time.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UI2HumanBox : MonoBehaviour
{
	public float m_fade_time;
	public Image m_base;
	public Image m_overlay;

	public Color m_incoming_base_colour;
	public Color m_killed_base_colour;
	public Color m_collected_overlay_colour;

	public Spawner.EHumanState m_human_state;

	/// <summary>
	/// The base target is the incoming or killed colour, and clear for any other state. The overlay
	/// targets the collected colour only for Saved; otherwise it uses that colour after
	/// SetAlpha(0).
	/// </summary>
	void GetTargetColours(out Color target_base_colour, out Color target_overlay_colour)
	{
		// Work out the target base
		if (m_human_state == Spawner.EHumanState.Incoming) {
			target_base_colour = m_incoming_base_colour;
		} else if (m_human_state == Spawner.EHumanState.Killed) {
			target_base_colour = m_killed_base_colour;
		} else {
			target_base_colour = Color.clear;
		}

		// Work out the target overlay
		if (m_human_state == Spawner.EHumanState.Saved) {
			target_overlay_colour = m_collected_overlay_colour;
		} else {
			target_overlay_colour = m_collected_overlay_colour.SetAlpha(0);
		}
	}

	public void Update()
	{
		Color target_base_colour, target_overlay_colour;
		GetTargetColours(out target_base_colour, out target_overlay_colour);

		// Work out the fade time
		float fade_time = Application.isPlaying ? m_fade_time * Time.deltaTime : 1;

		// Fade the overlay colours
		if (m_base != null) {
			m_base.color = m_base.color.MoveColourTowards(target_base_colour, fade_time);
		}
		if (m_overlay != null) {
			m_overlay.color = m_overlay.color.MoveColourTowards(target_overlay_colour, fade_time);
		}
	}
}
