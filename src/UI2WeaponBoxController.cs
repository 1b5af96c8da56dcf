/*
 * Copies inspector-set weapon state onto UI images every frame, in edit mode as well: the icon
 * sprite, the ammo fill amount, and a background that fades to a warning alpha when ammo runs low.
 * OnClick only sets m_clicked for other code to read.
 */
using UnityEngine;
using UnityEngine.UI;


[ExecuteInEditMode]
public class UI2WeaponBoxController : MonoBehaviour 
{
	// Inspector
	public Image    m_weapon_icon_image;
	public Button   m_weapon_button;
	public Image    m_weapon_fill_image;
	public Image    m_background_image;

	public Sprite   m_weapon_sprite;

	// Fields
	public bool     m_clicked;

	public float    m_ammo_level            = 1;
	public float    m_ammo_low_theshold     = 0.1f;
	public float    m_ammo_low_alpha        = 0.5f;
	public float    m_ammo_fade_speed       = 2;
	
	// Methods
	void Start () 
	{
	}
	
	void Update () 
	{
		// Update members
		if (m_weapon_icon_image != null)
		{
			m_weapon_icon_image.sprite  = m_weapon_sprite;
		}

		if (m_weapon_fill_image != null)
		{
			m_weapon_fill_image.fillAmount = m_ammo_level;
		}

		if (m_background_image != null)
		{
			Color c = m_background_image.color;

			// Below the threshold the target alpha is m_ammo_low_alpha, otherwise 0. In play mode
			// alpha moves m_ammo_fade_speed per second, so 2 means a full fade in half a second.
			// In edit mode a step of 1 snaps straight to the target.
			float target_a = (m_ammo_level < m_ammo_low_theshold) ? m_ammo_low_alpha : 0;
			c.a = Mathf.MoveTowards(c.a, target_a, Application.isPlaying ? (Time.deltaTime * m_ammo_fade_speed) : 1.0f);

			m_background_image.color = c;
		}
	}

	public void
	OnClick()
	{
		m_clicked = true;
	}
}
