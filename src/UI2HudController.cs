using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Runs in the editor too, so every game read is guarded by Application.isPlaying and the layout
/// can be previewed without a running game.
/// </summary>
[ExecuteInEditMode]
public class UI2HudController : MonoBehaviour
{
	/// <summary>
	/// Never set true, so the side bars always move at m_sidebar_move_speed
	/// rather than snapping on the first refresh.
	/// </summary>
	bool m_first_refresh;

	[Serializable]
	public class WeaponIcon {
		public WeaponType m_weapon;
		public Sprite m_icon;
	}

	[Serializable]
	public class AbilityIcon {
		public AbilityType m_weapon;
		public Sprite m_icon;
	}

	[Serializable]
	public struct WeaponState {	
		public WeaponType m_weapon;
		public float m_ammo_level;
	}

	[Serializable]
	public struct AbilityState {
		public AbilityType m_weapon;
		public float m_ammo_level;
	}

	// Animated containers
	public RectTransform m_side_bar_left;
	public RectTransform m_side_bar_right;
	public RectTransform m_curve_left;
	public RectTransform m_curve_right;

	// Objective grids
	public UI2GridPopulator m_human_grid;
	public UI2GridPopulator m_objective_grid;

	// Weapon grids
	public UI2GridPopulator m_weapons_grid;
	public UI2GridPopulator m_abilities_grid;

	// Top level text
	public TMPro.TextMeshProUGUI m_level_name_text_box;
	public TMPro.TextMeshProUGUI m_score_text_box;
	public Image[] m_fade_images;

	// Selected weapon stuff
	public RectTransform m_selected_weapon_arrow;
	public float m_arrow_move_speed = 5f;

	// Which side of the screen is the game area
	public bool m_read_from_game = true;			// Read a lot of the input data from the game gun if possible
	public bool m_force_hud_encroach_playspace;		// Force the game area to move to accommodate the hud remembering that it is animated on and off screen
	public bool m_on_screen;						// Should the HUD be animated onto the screen or off
	public float m_sidebar_move_speed = 5f;
	public float m_score_box_fade_speed = 1f;
	public float m_curve_padding = 140f;

	// Top level data
	public string m_level_name;						// Which level is it
	public long m_score;							// What is the score
	public WeaponIcon[] m_weapon_icons;
	public AbilityIcon[] m_ability_icons;

	// Lower level data
	public UI2HudController.WeaponState[] m_weapons;
	public WeaponType m_selected_weapon;
	public UI2HudController.AbilityState[] m_abilities;
	public Spawner.EHumanState[] m_human_states;
	public ObjectiveTracker.State[] m_objective_states;

	// Kept to test if the config has changed
	LevelConfig m_prev_level_config;

	///////////////////////////////////////////////////////////////////////////////
	//
	// Startup
	//
	///////////////////////////////////////////////////////////////////////////////
	void Start()
	{
		Repopulate();
	}


	///////////////////////////////////////////////////////////////////////////////
	//
	// Refreshing the HUD state from the game
	//
	///////////////////////////////////////////////////////////////////////////////
	void Update()
	{
		// Test to see if we need to move the hud on or off
		if (m_read_from_game && Application.isPlaying) {
			// The HUD shows only while a level is running, a gun exists and the game is not
			// paused.
			bool should_be_on_screen = game.Instance.isPlaying && gun.instance != null && !game.Instance.isPaused;
			if (should_be_on_screen != m_on_screen) {
				// Repopulate runs before m_on_screen changes, so grids are rebuilt for the new
				// level before the slide-in starts.
				Repopulate();
				m_on_screen = should_be_on_screen;
			}
		}

		// Update the values
		Refresh();
	}


	///////////////////////////////////////////////////////////////////////////////
	//
	// FindIcon
	//
	// Searches the icon mappings for the relevant icon for the type passed in
	//
	///////////////////////////////////////////////////////////////////////////////
	Sprite FindIcon(WeaponType t)
	{
		// Returns the first match; a type with no mapping gets a null sprite.
		for (int i = 0; i < m_weapon_icons.Length; ++i) {
			if (m_weapon_icons[i].m_weapon == t) {
				return m_weapon_icons[i].m_icon;
			}
		}
		return null;
	}
	Sprite FindIcon(AbilityType t)
	{
		for (int i = 0; i < m_ability_icons.Length; ++i) {
			if (m_ability_icons[i].m_weapon == t) {
				return m_ability_icons[i].m_icon;
			}
		}
		return null;
	}


	///////////////////////////////////////////////////////////////////////////////
	//
	// Interpolative position
	//
	// Moves a position value towards the target position value, jumping to it in
	// editor mode
	//
	///////////////////////////////////////////////////////////////////////////////
	float InterpPosition(float curr_pos, float targ_pos, float t)
	{
		// In the editor there is no frame timing to animate against, so values snap straight to
		// the target.
		if (!Application.isPlaying) {
			return targ_pos;
		} else {
			// t is the largest step this call may take, so callers scale it by the frame time to
			// get a per-second speed.
			return Mathf.MoveTowards(curr_pos, targ_pos, t);
		}
	}

	///////////////////////////////////////////////////////////////////////////////
	//
	// Populate
	//
	// Repopulates the HUD based on the current state of the game
	//
	///////////////////////////////////////////////////////////////////////////////
	public void Repopulate()
	{
		// Populate the data from the game
		if (m_read_from_game && Application.isPlaying && game.CurrentLevel != null) {
			LevelConfig level = game.CurrentLevel;

			// Fill out the data for the weapons
			int num_weapons = level.GetNumEnabledWeapons();
			// Arrays are reallocated only when the count changes, so the same weapon set keeps its
			// stored ammo levels.
			if (m_weapons.Length != num_weapons) {
				m_weapons = new WeaponState[num_weapons];
			}
			int curr_weapon = 0;
			// Weapon types 0 to 3 are scanned in order, so the grid order follows the enum order
			// of enabled weapons.
			for (int i = 0; i < 4; ++i) {
				WeaponType type = (WeaponType) i;
				if (level.IsWeaponEnabled(type)) {
					m_weapons[curr_weapon].m_weapon = type;
					++curr_weapon;
				}
			}

			// Fill out the data for the abilities
			if (level.m_enable_shield_repel) {
				if (m_abilities.Length != 1) {
					m_abilities = new AbilityState[1];
				}
				m_abilities[0].m_weapon = AbilityType.ShieldBlast;
			} else {
				// No abilities
				if (m_abilities.Length != 0) {
					m_abilities = new AbilityState[] {};
				}
			}

			// Fill out the human count
			Spawner spawner = game.Spawner;
			// Refresh copies spawner.m_humans by index, so this array must be at least that long.
			if (m_human_states.Length != spawner.m_humans.Length) {
				m_human_states = new Spawner.EHumanState[spawner.m_humans.Length];
			}

			// Fill out the objective count
			ObjectiveTracker tracker = game.ObjectiveTracker;
			if (m_objective_states.Length != tracker.counters.Length) {
				m_objective_states = new ObjectiveTracker.State[tracker.counters.Length];
			}

			// Parse out the level title
			Match m = Regex.Match(level.m_title, @"(\d*\.\d*)" );
			if( m.Success )	{
				m_level_name = m.Groups[0].Value;
			}
			else {
				m_level_name = string.Empty;
			}
		}

		// Now populate the grids
		if (m_human_grid != null && m_human_states != null && m_human_grid.m_objects.Length != m_human_states.Length) {
			m_human_grid.Repopulate(m_human_states.Length);
		}
		if (m_objective_grid != null && m_objective_states != null && m_objective_grid.m_objects.Length != m_objective_states.Length) {
			m_objective_grid.Repopulate(m_objective_states.Length);
		}
		if (m_weapons_grid != null && m_weapons != null) {
			// The grid must be resized before the loop, which indexes m_objects by weapon index.
			if (m_weapons_grid.m_objects.Length != m_weapons.Length) {
				m_weapons_grid.Repopulate(m_weapons.Length);
			}
			for (int i = 0; i < m_weapons.Length; ++i) {
				UI2WeaponBoxController weaponbox = m_weapons_grid.m_objects[i].GetComponent<UI2WeaponBoxController>();
				weaponbox.m_weapon_sprite = FindIcon(m_weapons[i].m_weapon);
			}
		}
		if (m_abilities_grid != null && m_abilities != null) {
			if (m_abilities_grid.m_objects.Length != m_abilities.Length) {
				m_abilities_grid.Repopulate(m_abilities.Length);
			}
			for (int i = 0; i < m_abilities.Length; ++i) {
				UI2WeaponBoxController weaponbox = m_abilities_grid.m_objects[i].GetComponent<UI2WeaponBoxController>();
				weaponbox.m_weapon_sprite = FindIcon(m_abilities[i].m_weapon);
				// A threshold of 1 means the ability box treats anything below a full charge as
				// low.
				weaponbox.m_ammo_low_theshold = 1f;
			}
		}

		// Refresh the grids to reset the internal states
		Refresh();
	}


	///////////////////////////////////////////////////////////////////////////////
	//
	// Refresh
	//
	// Updates the states in the UI grid with the data from the game
	//
	///////////////////////////////////////////////////////////////////////////////
	void Refresh()
	{
		// Fill out the states from the game state
		if (m_read_from_game && Application.isPlaying && game.CurrentLevel != null && gun.instance != null) {
			LevelConfig level = game.CurrentLevel;

			// Fill out the weapon datas
			int curr_weapon = 0;
			for (int i = 0; i < 4; ++i) {
				WeaponType type = (WeaponType) i;
				if (level.IsWeaponEnabled(type)) {
					float ammo, max_ammo;
					gun.instance.GetAmmo(type, out ammo, out max_ammo);
					// Stored as a 0 to 1 fraction; with a max_ammo of 0 this is NaN or infinity.
					m_weapons[curr_weapon].m_ammo_level = ammo / max_ammo;
					m_weapons[curr_weapon].m_weapon = type;
					++curr_weapon;
				}
			}

			// Fill out the abilities datas
			if (level.m_enable_shield_repel) {
				// Assumes Repopulate already sized m_abilities to one entry for this level.
				m_abilities[0].m_ammo_level = gun.instance.m_shield_repel_charge;
				m_abilities[0].m_weapon = AbilityType.ShieldBlast;
			}

			// Fill out the human datas
			Spawner spawner = game.Spawner;
			for (int i = 0; i < spawner.m_humans.Length; ++i) {
				m_human_states[i] = spawner.m_humans[i];
			}

			// Fill out the objective datas
			ObjectiveTracker tracker = game.ObjectiveTracker;
			for (int i = 0; i < tracker.counters.Length; ++i) {
				m_objective_states[i] = tracker.counters[i].m_state;
			}

			// Fill out the score
			m_score = game.Instance.level_score;

			// Fill out the other data
			m_selected_weapon = gun.instance.current_weapon;
		}

		// Fill out the level name
		if (m_level_name_text_box != null && m_level_name != null) {
			m_level_name_text_box.text = m_level_name;
		}

		// Fill out the level score
		if (m_score_text_box != null) {
			// "N0" adds group separators with no decimals, for example 12345 shows as "12,345".
			m_score_text_box.text = m_score.ToString("N0");
		}

		// Fill out the human boxes
		if (m_human_grid != null && m_human_states != null) {
			for (int i = 0; i < m_human_states.Length; ++i) {
				UI2HumanBox human_box = m_human_grid.m_objects[i].GetComponent<UI2HumanBox>();
				human_box.m_human_state = m_human_states[i];
			}
		}

		// Fill out the objective boxes
		if (m_objective_grid != null && m_objective_states != null) {
			for (int i = 0; i < m_objective_states.Length; ++i) {
				UI2ObjectiveBox obj_box = m_objective_grid.m_objects[i].GetComponent<UI2ObjectiveBox>();
				obj_box.m_objective_state = m_objective_states[i];
			}
		}

		// Fill out the weapon boxes
		if (m_weapons_grid != null && m_weapons != null) {
			// Disambiguate
			UI2WeaponBoxController selected_box = null;

			// Iteratively fetch weapon boxes
			for (int i = 0; i < m_weapons.Length; ++i) {
				UI2WeaponBoxController weaponbox = m_weapons_grid.m_objects[i].GetComponent<UI2WeaponBoxController>();
				weaponbox.m_ammo_level = m_weapons[i].m_ammo_level;

				if (m_weapons[i].m_weapon == m_selected_weapon) {
					selected_box = weaponbox;
				}

				// Read from clicked events
				if (weaponbox.m_clicked) {
					// The flag is cleared before acting so one click switches weapon only once.
					weaponbox.m_clicked = false;
					if (gun.instance != null) {
						gun.instance.current_weapon = m_weapons[i].m_weapon;
					}
				}
			}

			// Interpolate the selected weapon arrow position
			if (m_selected_weapon_arrow != null && selected_box != null) {
				Vector3 arrow_position = m_selected_weapon_arrow.position;
				Vector3 target_box_position = selected_box.transform.position;
				// Only y follows the selected box; the arrow keeps its own x.
				arrow_position.y = InterpPosition(arrow_position.y, target_box_position.y, Time.unscaledDeltaTime * m_arrow_move_speed);
				m_selected_weapon_arrow.position = arrow_position;
			}
		}

		// Fill out the ability boxes
		if (m_abilities_grid != null && m_abilities != null) {
			for (int i = 0; i < m_abilities.Length; ++i) {
				UI2WeaponBoxController abilitybox = m_abilities_grid.m_objects[i].GetComponent<UI2WeaponBoxController>();
				abilitybox.m_ammo_level = m_abilities[i].m_ammo_level;

				// Read from clicked events
				if (abilitybox.m_clicked) {
					if (gun.instance != null) {
						gun.instance.TryShieldRepel();
					}
					abilitybox.m_clicked = false;
				}
			}
		}

		// Animate the positions depending on whether we're running in editor mode or not
		RectTransform root = transform.root.GetComponent<RectTransform>();
		// Width left over beside a 4:3 play area, for example 1920 by 1080 gives 1920 - 1440 =
		// 480, so each side gets 240 and half of that is 120.
		float screen_w_gap = (root.rect.width - root.rect.height*1.3333f);
		float side_w = screen_w_gap / 2f;
		float half_side_w = side_w / 2f;
		float move_speed = (m_first_refresh ? 999999 : m_sidebar_move_speed);
		m_first_refresh = false;

		// Move the side bars
		if (m_side_bar_left != null && Application.isPlaying) {
			// Calculate the positions of the bars
			float sidebar_left_on_screen_x = -half_side_w - m_side_bar_left.sizeDelta.x * 0.5f;
			float curve_x = m_curve_padding;
			// If a side bar is wider than its gap, or encroachment is forced, the bar sits at 0
			// and the curve is pushed inward by the bar width.
			if (m_force_hud_encroach_playspace || side_w < m_side_bar_left.sizeDelta.x) {
				sidebar_left_on_screen_x = 0;
				curve_x = m_curve_padding + m_side_bar_left.sizeDelta.x;
			}
			// Off screen the bar is parked a full gap plus one and a half bar widths out, so it is
			// clear of view.
			float target_x = m_on_screen ? sidebar_left_on_screen_x : -side_w - m_side_bar_left.sizeDelta.x * 1.5f;

			// Set the positions
			Vector2 targ_pos = m_side_bar_left.anchoredPosition;
			targ_pos.x = InterpPosition(targ_pos.x, target_x, move_speed);
			m_side_bar_left.anchoredPosition = targ_pos;
			m_curve_left.anchoredPosition = new Vector2(curve_x, m_curve_left.anchoredPosition.y);
		}
		else if (m_side_bar_left != null) {
			// Set the positions
			m_curve_left.anchoredPosition = new Vector2(m_curve_padding + m_side_bar_left.sizeDelta.x, m_curve_left.anchoredPosition.y);
		}

		// Move the side bars
		if (m_side_bar_right != null && Application.isPlaying) {
			// Calculate the positions of the bars
			float sidebar_right_on_screen_x = half_side_w + m_side_bar_right.sizeDelta.x * 0.5f;
			float curve_x = -m_curve_padding;
			if (m_force_hud_encroach_playspace || side_w < m_side_bar_right.sizeDelta.x) {
				sidebar_right_on_screen_x = 0;
				curve_x = -m_curve_padding - m_side_bar_right.sizeDelta.x;
			}
			float target_x = m_on_screen ? sidebar_right_on_screen_x : side_w + m_side_bar_right.sizeDelta.x * 1.5f;

			// Set the positions
			Vector2 targ_pos = m_side_bar_right.anchoredPosition;
			targ_pos.x = InterpPosition(targ_pos.x, target_x, move_speed);
			m_side_bar_right.anchoredPosition = targ_pos;
			m_curve_right.anchoredPosition = new Vector2(curve_x, m_curve_right.anchoredPosition.y);
		}
		else if (m_side_bar_right != null) {
			// Set the positions
			m_curve_right.anchoredPosition = new Vector2(-m_curve_padding - m_side_bar_right.sizeDelta.x, m_curve_right.anchoredPosition.y);
		}

		// Fade the main HUD elements
		float target_alpha = m_on_screen ? 1 : 0;
		if (m_score_text_box != null) {
			Color next_text_alpha = m_score_text_box.color;
			// The step is not scaled by frame time, so m_score_box_fade_speed is an alpha change
			// per frame.
			next_text_alpha.a = InterpPosition(next_text_alpha.a, target_alpha, m_score_box_fade_speed);
			m_score_text_box.color = next_text_alpha;
		}
		for (int i = 0; i < m_fade_images.Length; ++i) {
			Image image = m_fade_images[i];
			Color next_image_alpha = image.color;
			next_image_alpha.a = InterpPosition(next_image_alpha.a, target_alpha, m_score_box_fade_speed);
			image.color = next_image_alpha;
		}
	}


	///////////////////////////////////////////////////////////////////////////////
	//
	// Event handlers
	//
	///////////////////////////////////////////////////////////////////////////////

	public void OnSideBarClick()
	{
		Debug.Log("Sidebar clicked");
	}

	public void OnBackButtonClick()
	{
		if (GameState.m_current_game_state != null) {
			GameState.m_current_game_state.SpawnSubState(UI2Manager.GetMenu("PauseMenu"), 0, true);
		}
	}
}
