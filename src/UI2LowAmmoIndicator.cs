using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class UI2LowAmmoIndicator : MonoBehaviour
{
	public bool m_visible;
	public bool m_read_from_game = true;		// Whether to show the ammo indicator based on the current weapons from the weapon battery

	// Flash unit stuff
	public SpriteRenderer m_base_image;
	public SpriteRenderer m_highlight_image;
	public Color m_base_colour;
	public Color m_highlight_colour_0;
	public Color m_highlight_colour_1;

	// Appearance (dependent upon the currently selected weapon)
	public float m_fade_hold;
	public float m_fade_in_speed;
	public float m_fade_out_speed;

	// Pulse indicator
	public float m_pulse_hold;
	public float m_pulse_fade_in_speed;
	public float m_pulse_fade_out_speed;

	// Internal
	private float m_elapsed_time;
	private float m_fade_level;
	private float m_highlight_level;

	///////////////////////////////////////////////////////////////////////////////
	//
	// Startup
	//
	///////////////////////////////////////////////////////////////////////////////
	void Start()
	{
	}


	///////////////////////////////////////////////////////////////////////////////
	//
	// Update
	//
	///////////////////////////////////////////////////////////////////////////////
	void Update()
	{
		// Check if we need to update from game
		if (Application.isPlaying && m_read_from_game) {
			// Reset visible flag
			m_visible = false;

			if (game.Instance.isPlaying && gun.instance != null) {
				float ammo, max_ammo;
				gun.instance.GetAmmo(gun.instance.current_weapon, out ammo, out max_ammo);
				// One shot or less left counts as low; each such frame restarts the hold, so the
				// warning lasts m_fade_hold after ammo recovers.
				if (ammo <= 1.0f) {
					m_elapsed_time = m_fade_hold;
					
					// Fire tutorial here if need be
					TutorialManager.OnLowAmmo();
				}
			}
		}

		// See if we need to make it visible
		Easings.Functions function = Easings.Functions.CubicEaseIn;
		if (m_elapsed_time > 0f) {
			m_elapsed_time -= Time.deltaTime;

			// Animate the effect levels
			m_fade_level = Mathf.MoveTowards(m_fade_level, 1f, m_fade_in_speed * Time.deltaTime);
			function = Easings.Functions.CubicEaseIn;
		}
		else {
			// Clamped to zero so the hold is not carried negative into the next warning.
			m_elapsed_time = 0f;

			// Animate the effect levels
			m_fade_level = Mathf.MoveTowards(m_fade_level, 0f, m_fade_out_speed * Time.deltaTime);
			function = Easings.Functions.CubicEaseOut;
		}

		// Set the base alphas
		if (m_base_image != null) {
			Color colour = m_base_colour;
			// The easing is chosen by direction, ease in while rising and ease out while falling.
			colour.a = colour.a * Easings.Interpolate(m_fade_level, function);
			m_base_image.color = colour;
		}

		// Set the highlights
		if (m_highlight_image != null) {
			Color colour = m_highlight_colour_0;
			if (game.Instance.isPlaying && gun.instance != null) {
				// Work out whether it's pulsing or not
				gun.WeaponState state;
				gun.instance.GetWeaponState(gun.instance.current_weapon, out state);
				// Pulses for m_pulse_hold seconds after the current weapon was last used.
				if (Time.time - state.last_used_time < m_pulse_hold) {
					m_highlight_level = Mathf.MoveTowards(m_highlight_level, 1f, m_pulse_fade_in_speed * Time.deltaTime);
					colour = Color.Lerp(m_highlight_colour_0, m_highlight_colour_1, Easings.Interpolate(m_highlight_level, Easings.Functions.CubicEaseIn));
				}
				else {
					m_highlight_level = Mathf.MoveTowards(m_highlight_level, 0f, m_pulse_fade_out_speed * Time.deltaTime);
					colour = Color.Lerp(m_highlight_colour_0, m_highlight_colour_1, Easings.Interpolate(m_highlight_level, Easings.Functions.CubicEaseOut));
				}
			}
			// The highlight shows only while both the warning fade and the pulse are up; outside
			// play m_highlight_level keeps its last value.
			colour.a = colour.a * m_fade_level * m_highlight_level;
			m_highlight_image.color = colour;
		}
	}
}
