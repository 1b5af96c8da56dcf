/*
 * A weapon-select button. Each frame it sets fader targets by whether its weapon is enabled and
 * selected. A single touch that begins within touch_radius screen pixels selects the weapon, and
 * the fill shows ammo. With no gun instance, the panel fades out completely.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponPanel : MonoBehaviour 
{	
	public WeaponType weapon_type;
		
	Image fill;
	SDFFader fader;

	public float touch_radius = 100.0f;

	/// <summary>
	/// Shared by all panels: the frame number of the latest frame in which a single touch was over
	/// any panel, even a disabled one.
	/// </summary>
	static public int lastHeld = 0;
	
	// Use this for initialization
	void Start () 
	{
		fader = GetComponent<SDFFader>();
		fill = transform.Find("Fill").GetComponent<Image>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (gun.instance != null)
		{
			if (game.CurrentLevel.IsWeaponEnabled(weapon_type))
			{
				if (gun.instance.current_weapon == weapon_type)
				{
					fader.target_grey = 0.0f;
					fader.target_alpha = 1.0f;
					fader.target_fade = 1.0f;
				}
				else
				{
					fader.target_grey = 0.2f;
					fader.target_alpha = 0.5f;
					fader.target_fade = 0.7f;
				}
			}
			else
			{
				fader.target_grey = 1.0f;
				fader.target_alpha = 0.25f;
				fader.target_fade = 0.0f;
			}
			
			TouchPad touch_pad = TouchPad.instance;
			if (touch_pad.num_touches == 1)
			{
                RectTransform rt = GetComponent<RectTransform>();

                Vector3 pos = Camera.main.WorldToScreenPoint(rt.position);
				Vector2 pos2D = new Vector2(pos.x, pos.y);
				
				// Compares squared distances. A radius of 100 means within 10000 squared pixels.
				if ((touch_pad.touches[0].position- pos2D).sqrMagnitude < touch_radius*touch_radius)
				{
					if (touch_pad.touches[0].phase == TouchPhase.Began && game.CurrentLevel.IsWeaponEnabled(weapon_type))
					{
						gun.instance.current_weapon = weapon_type;
					}
					lastHeld = Time.frameCount;
				}
			}
			float cur_ammo,max_ammo;
			gun.instance.GetAmmo(weapon_type, out cur_ammo, out max_ammo);
			float ratio = cur_ammo / max_ammo;
			// Maps ammo to a fill between 0.75 and 1. Half ammo gives 0.875.
			fill.fillAmount = 0.75f + ratio * 0.25f;
		}
		else
		{
			fader.target_grey = 1.0f;
			fader.target_alpha = 0.0f;
			fader.target_fade = 0.0f;
		}		
	}
	
	public void PrintHello()
	{
		Debug.Log("Hello");
	}
}
