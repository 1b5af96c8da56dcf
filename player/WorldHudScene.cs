// MainScene's world HUD, on a canvas on the gun: WorldHUD with the shield's arc of blocks and the
// health blocks, which it shows while the gun lives; the ammo gauge; a panel per weapon, which a
// touch on it selects; and the level's humans. And the camera that renders into a texture, which
// F1's screenshot reads.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	// Made before the turret, so that a panel marks its touch held before the gun reads it.
	static void WorldHud(GameObject gun)
	{
		GameObject canvas = UI("WorldCanvas", gun);
		Add<Canvas>(canvas);
		WorldHUD hud = Add<WorldHUD>(UI("WorldHUD", canvas));
		hud.m_shield_bar = UI("ShieldBar", hud.gameObject);
		ShieldBar shield = Add<ShieldBar>(hud.m_shield_bar);
		shield.m_block_angle_size = 0.2f;
		shield.m_block_interval_size = 0.04f;
		shield.m_full_colour = Color.cyan;
		ArcSegmentBox arc = Add<ArcSegmentBox>(UI("Block", hud.m_shield_bar));
		arc.m_inner_radius = 20f;
		arc.m_outer_radius = 25f;
		hud.m_health_bar = UI("HealthBar", hud.gameObject);
		HealthBar health = Add<HealthBar>(hud.m_health_bar);
		health.m_block_width = 20f;
		health.m_block_interval = 5f;
		health.m_full_colour = Color.red;
		Add<Image>(UI("Block", hud.m_health_bar));
		// Empty blocks are dim; a block lost flashes at half alpha for half a second.
		shield.m_empty_colour = health.m_empty_colour = new Color(0.2f, 0.2f, 0.2f, 1f);
		shield.m_normal_alpha = health.m_normal_alpha = 1f;
		shield.m_pulse_alpha = health.m_pulse_alpha = 0.5f;
		shield.m_pulse_length = health.m_pulse_length = 0.5f;

		AmmoDisplay ammo = Add<AmmoDisplay>(UI("AmmoDisplay", canvas));
		foreach (string name in new[] { "Icon1", "Icon2", "Fill" })
			Add<Image>(UI(name, ammo.gameObject));
		var weapons = new[] { WeaponType.Blaster, WeaponType.Lightning, WeaponType.Beam };
		ammo.weapon_materials = new AmmoDisplay.WeaponMaterial[weapons.Length];
		for (int i = 0; i < weapons.Length; ++i)
		{
			ammo.weapon_materials[i] = new AmmoDisplay.WeaponMaterial { weapon = weapons[i], material = BlankMaterial(), sprite = BlankSprite };
			// In a row under the gun, 1.5 units apart (touch_radius is in screen pixels).
			WeaponPanel panel = Add<WeaponPanel>(UI(weapons[i] + "Panel", canvas));
			panel.weapon_type = weapons[i];
			panel.touch_radius = 25f;
			panel.transform.localPosition = new Vector3(1.5f * (i - 1), -2f, 0f);
			Add<SDFFader>(panel.gameObject);
			Add<Image>(UI("Fill", panel.gameObject));
		}

		HumanDisplay humans = Add<HumanDisplay>(UI("HumanDisplay", canvas));
		humans.m_incoming_man_sprite = ManSprite("incoming");
		humans.m_collected_man_sprite = ManSprite("saved");
		humans.m_killed_man_sprite = ManSprite("killed");
		GameObject list = UI("Humans", UI("Container", humans.gameObject));
		Add<GridLayoutGroup>(list);
		Add<Image>(UI("Human", list));
	}

	// A blank placeholder told apart by its name.
	static Sprite ManSprite(string name)
	{
		Sprite sprite = Sprite.Create(BlankTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		sprite.name = name;
		return sprite;
	}

	static void ScreenshotCamera(GameObject parent)
	{
		Camera shot = Add<Camera>(Obj("ScreenshotCamera", parent));
		shot.orthographic = true;
		shot.orthographicSize = 10f;
		shot.targetTexture = new RenderTexture(2560, 1440, 24);
		Add<HiResScreenshot>(shot.gameObject);
	}
}
