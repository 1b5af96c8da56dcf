/*
 * Drives a projected weapon HUD as a State: OnMain fades the display in or out, eases the ammo
 * level and colour toward the gun's current state, and cross-fades between two weapon-icon panels
 * when the weapon changes. Update pushes the resulting colour, fade and ammo values into the
 * renderers' materials each frame. OnLeave fades out and reports Finished once the fade reaches
 * zero.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIProjectionState : State {

	public SpriteRenderer[] m_weapon_panels;
	public SpriteRenderer	m_prev_weapon_panel;
	public SpriteRenderer	m_weapon_panel;

	public SpriteRenderer		m_low_ammo_panel;

	public MeshRenderer			m_ammo_bar;
	public MeshRenderer			m_point;

	public float				m_fade_speed = 4.0f;
	public float				m_max_fade = 1.0f;
	public float				m_fade = 1.0f;
	public float				m_ammo = 1.0f;

	public Color				m_base_colour;
	/// <summary>
	/// Read from the panel in Start, so the authored colour of the panel is the full low-ammo
	/// colour.
	/// </summary>
	private Color				m_low_ammo_colour;
	public Color				m_danger_colour;
	public Color				m_colour;


	public float				m_weapon_fade;

	public WeaponType 			m_weapon = WeaponType.Invalid;

	public float				m_pulse;

	// Use this for initialization
	public void Start () {
	
		m_weapon_panel = null;
		m_prev_weapon_panel = null;
		// Start can follow the first OnMain, so the current weapon is taken up again.
		m_weapon = WeaponType.Invalid;

		m_colour = m_base_colour;
		Color c = m_colour;
		c.a *= m_fade;

		m_point.material.SetColor("_Color", c);
		m_ammo_bar.material.SetColor ("_Color", c);
		m_ammo_bar.material.SetFloat ("_Ammo", m_ammo);

		m_low_ammo_colour = m_low_ammo_panel.color;
		Color c1 = m_low_ammo_colour;
		c1.a = 0.0f;
		m_low_ammo_panel.color = c1;

		m_weapon_fade = 0.0f;
		c.a = 0.0f;
		// At least two weapon panels are needed; both start hidden.
		m_weapon_panels [0].color = c;
		m_weapon_panels [1].color = c;
	}
	
	// Update is called once per frame
	public void Update () {
	
		// Applies the colour, fade and ammo that OnMain computes, and fades the new weapon panel in.
		Color c = m_colour;
		c.a *= m_fade;
		m_point.material.SetColor("_Color", c);
		m_ammo_bar.material.SetColor("_Color", c);
		m_ammo_bar.material.SetFloat("_Ammo", m_ammo);

		if (m_weapon_panel != null) {
			c.a *= m_weapon_fade;
			m_weapon_panel.color = c;
		}
	}

	public override Result OnMain()
	{
		if (gun.instance != null) {

			// Example: m_fade_speed = 4 at 60 fps adds about 0.067 per call, reaching 1 in 0.25 s.
			m_fade = Mathf.Min(m_max_fade, m_fade + Time.deltaTime * m_fade_speed);
			m_weapon_fade = Mathf.Min (1.0f, m_weapon_fade + Time.deltaTime * m_fade_speed);

			float ammo;
			float max_ammo;
			gun.instance.GetAmmo(gun.instance.current_weapon, out ammo, out max_ammo);
			// Moves halfway to the true fraction on each call, so the bar eases toward it.
			m_ammo = Mathf.Lerp(m_ammo, ammo / max_ammo, 0.5f);

			// Thresholds differ: at exactly 1 round, the colour eases back to base, but the
			// low-ammo panel still fades in, since ammo > 1 is false.
			if (ammo < 1.0f){
				m_colour = Color.Lerp (m_colour, m_danger_colour, 0.1f);
				m_pulse = Mathf.MoveTowards(m_pulse, 1.0f, Time.deltaTime * 5.0f);
			}
			else {
				m_colour = Color.Lerp (m_colour, m_base_colour, 0.1f);
				m_pulse = Mathf.MoveTowards(m_pulse, 0.0f, Time.deltaTime * 5.0f);
			}

			if (ammo > 1.0f){
				Color c = m_low_ammo_colour;
				c.a = 0.0f;
				m_low_ammo_panel.color = Color.Lerp(m_low_ammo_panel.color, c, Time.deltaTime * 5.0f);
			}
			else {
				m_low_ammo_panel.color = Color.Lerp(m_low_ammo_panel.color, m_low_ammo_colour, Time.deltaTime * 5.0f);
			}

			if (m_prev_weapon_panel != null)
			{
				// An exact check works because MoveTowards lands on 0.
				if (m_prev_weapon_panel.color.a == 0.0f)
				{
					m_prev_weapon_panel = null;
				}
				else
				{
					Color c = m_prev_weapon_panel.color;
					// Multiplying by m_fade makes the old panel fade faster while the whole HUD is
					// below full fade.
					c.a = Mathf.MoveTowards(c.a, 0.0f, Time.deltaTime * m_fade_speed) * m_fade;
					m_prev_weapon_panel.color = c;
				}
			}

			// A new weapon is taken up only after the previous panel has fully vanished, so a
			// quick second switch waits.
			if (gun.instance.current_weapon != m_weapon && m_prev_weapon_panel == null)
			{
				m_prev_weapon_panel = m_weapon_panel;

				// Alternates between the two panels; on the first change, the current panel is
				// null, so panel 1 is chosen.
				m_weapon_panel = m_prev_weapon_panel == m_weapon_panels[1] ? m_weapon_panels[0] : m_weapon_panels[1];
				m_weapon_fade = 0.0f;

				Color c = m_colour;
				c.a = 0.0f;
				m_weapon_panel.color = c;

				m_weapon = gun.instance.current_weapon;
				for (int i=0; i < game.Instance.weapons.Count;++i) {
					if (game.Instance.weapons[i].weapon == m_weapon)
					{
						// If no entry matches, the panel keeps its previous sprite.
						m_weapon_panel.sprite = game.Instance.weapons[i].icon_highlight;
					}
				}
			}
		}
		else
		{
			m_fade = Mathf.Max(0.0f, m_fade - Time.deltaTime * m_fade_speed);
		}

		return Result.Continue;
	}

	public override Result OnLeave()
	{
		m_fade = Mathf.Max(0.0f, m_fade - Time.deltaTime * m_fade_speed);

		// OnLeave keeps returning Continue each call until the fade reaches 0.
		return m_fade > 0.0f ? Result.Continue : Result.Finished;
	}

}
