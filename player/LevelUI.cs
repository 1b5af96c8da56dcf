// The UI2Scene's in-level screens: the level start, complete and fail menus, the pause menu and
// the HUD.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
	/// <summary>
	/// Builds the four menu templates (level start, complete, fail and pause), each added to
	/// manager.m_menu_templates after its buttons are wired, and then the HUD, which is not added
	/// to the templates and stays a plain child of root.
	/// </summary>
	static void BuildLevelMenus(GameObject root, UI2Manager manager)
	{
		// One settings object serves every box made below: each LevelBox call stores this same
		// instance, so the palette and font sizes set here apply to all of them.
		UISettings settings = Config<UISettings>();
		// Texts take the first colour; UI2Box draws no background of the first.
		settings.m_colour_palette = new[] { Color.white, Color.white, Color.black, Color.green, Color.red, new Color(0.5f, 0.5f, 0.5f, 1f) };
		// The font sizes step by 10 from small to big: 20, 30 and 40.
		settings.m_small_font_size = 20f;
		settings.m_medium_font_size = 30f;
		settings.m_big_font_size = 40f;

		// Each Menu call overwrites this out value, so after a call it holds that menu's
		// component; only the pause menu reads it, to hook up its back button.
		UI2MenuComponent menu;
		GameObject start = Menu("LevelStartMenu", root, out menu);
		UI2LevelStartMenu start_menu = Add<UI2LevelStartMenu>(start);
		GameObject objectives = UI("ObjectivePanel", start);
		// The start menu has a single objective panel, and its goals grid is built inside that
		// panel.
		start_menu.m_objective_panels = new[] { objectives };
		start_menu.m_goals_grid = GoalsGrid(objectives);
		// The level info box starts with empty, unlocalized text, and UI2LevelInfo sits on the
		// same object as the box.
		Add<UI2LevelInfo>(LevelBox("LevelInfo", start, settings, "", false).gameObject);
		// The listener is persistent and bound by method name, so the string must match a method
		// on the target menu component.
		LevelButton("StartButton", start, start_menu, "OnStartClicked");
		manager.m_menu_templates.Add(start);

		GameObject complete = Menu("LevelCompleteMenu", root, out menu);
		UI2LevelCompleteMenu complete_menu = Add<UI2LevelCompleteMenu>(complete);
		complete_menu.m_score_only_panel = UI("ScoreOnlyPanel", complete);
		complete_menu.m_score_and_goals_panel = UI("ScoreAndGoalsPanel", complete);
		// Each panel gets its own Score box starting at "0", so whichever panel the menu shows has
		// a score.
		foreach (GameObject panel in new[] { complete_menu.m_score_only_panel, complete_menu.m_score_and_goals_panel })
			Add<UI2ScoreBox>(LevelBox("Score", panel, settings, "0", false).gameObject);
		complete_menu.m_goals_grid = GoalsGrid(complete_menu.m_score_and_goals_panel);
		complete_menu.m_more_stars_required_box = LevelBox("MoreStarsRequiredBox", complete, settings, "", false);
		// The continue box gets the localized "UI_CONTINUE" text, and its object is then passed to
		// LevelButton, so the Button lands on the box itself rather than on a second
		// "ContinueButton" object.
		complete_menu.m_continue_box = LevelBox("ContinueButton", complete, settings, "UI_CONTINUE", true);
		LevelButton("ContinueButton", complete, complete_menu, "OnContinueClick", complete_menu.m_continue_box.gameObject);
		LevelButton("RetryButton", complete, complete_menu, "OnRetryClick");
		manager.m_menu_templates.Add(complete);

		GameObject fail = Menu("LevelFailMenu", root, out menu);
		UI2LevelFailMenu fail_menu = Add<UI2LevelFailMenu>(fail);
		LevelButton("RetryButton", fail, fail_menu, "OnRetryClick");
		LevelButton("ExitButton", fail, fail_menu, "OnExitClick");
		manager.m_menu_templates.Add(fail);

		GameObject pause = Menu("PauseMenu", root, out menu);
		UI2PauseMenu pause_menu = Add<UI2PauseMenu>(pause);
		// The pause menu's back button calls the same resume handler as the Resume button.
		menu.OnBackButtonClicked.AddPersistentListener(pause_menu, "OnResumeClick");
		LevelButton("ResumeButton", pause, pause_menu, "OnResumeClick");
		LevelButton("RestartButton", pause, pause_menu, "OnRestartClick");
		LevelButton("ExitButton", pause, pause_menu, "OnExitClick");
		OpenButton("TipsButton", pause, "TipsMenu");
		manager.m_menu_templates.Add(pause);

		// The HUD is no menu: it stays up and follows the game (GameSettings.bLargeHud picks one of
		// its two layouts).
		GameObject hud = UI("HUD", root);
		// UI2HudState and UI2HudManager share the HUD object, and the manager holds both layouts
		// that Hud builds.
		Add<UI2HudState>(hud);
		UI2HudManager hud_manager = Add<UI2HudManager>(hud);
		hud_manager.m_standard_hud = Hud("StandardHud", hud);
		hud_manager.m_large_hud = Hud("LargeHud", hud);
		UI2LowAmmoIndicator low_ammo = Add<UI2LowAmmoIndicator>(UI("LowAmmoIndicator", hud));
		low_ammo.m_base_image = Add<SpriteRenderer>(Obj("Base", low_ammo.gameObject));
		low_ammo.m_highlight_image = Add<SpriteRenderer>(Obj("Highlight", low_ammo.gameObject));
		// The base is red and the highlight runs between white and red, with fade and pulse holds
		// of 0.5 and all four fade speeds at 4.
		low_ammo.m_base_colour = low_ammo.m_highlight_colour_1 = Color.red;
		low_ammo.m_highlight_colour_0 = Color.white;
		low_ammo.m_fade_hold = low_ammo.m_pulse_hold = 0.5f;
		low_ammo.m_fade_in_speed = low_ammo.m_fade_out_speed = low_ammo.m_pulse_fade_in_speed = low_ammo.m_pulse_fade_out_speed = 4f;
		BossHealthBox(hud);
	}

	/// <summary>
	/// Makes a UI2Box whose text box is a TextMeshProUGUI on a child named "Text", and stores the
	/// text with the localize flag; the callers here set the flag only for tag text such as
	/// "UI_CONTINUE".
	/// </summary>
	static UI2Box LevelBox(string name, GameObject parent, UISettings settings, string text, bool localize)
	{
		GameObject go = UI(name, parent);
		UI2Box box = Add<UI2Box>(go);
		box.m_settings = settings;
		box.m_text_box = Add<TextMeshProUGUI>(UI("Text", go));
		box.m_text = text;
		box.m_localize = localize;
		return box;
	}

	/// <summary>
	/// Puts the Button on go when one is given, or else on a new UI object with the given name
	/// under parent, and adds a persistent onClick listener that calls method on target.
	/// </summary>
	static Button LevelButton(string name, GameObject parent, MonoBehaviour target, string method, GameObject go = null)
	{
		Button button = Add<Button>(go ?? UI(name, parent));
		button.onClick.AddPersistentListener(target, method);
		return button;
	}

	// A grid made from a prefab; it holds its entries from the start, for the scripts above it that
	// read them before the grid's own Start.
	static UI2GridPopulator LevelGrid(string name, GameObject parent, GameObject prefab, int count)
	{
		// The entries are instantiated here, so m_objects holds count entries from the start; a
		// count of 0 gives an empty array, and the grid begins empty.
		UI2GridPopulator grid = Add<UI2GridPopulator>(UI(name, parent));
		grid.m_prefab = prefab;
		grid.m_num_entries = count;
		grid.m_objects = new GameObject[count];
		for (int i = 0; i < count; ++i)
			grid.m_objects[i] = (GameObject)UnityEngine.Object.Instantiate(prefab, grid.transform, false);
		return grid;
	}

	/// <summary>
	/// Gives the prefab a RectTransform before adding T, and returns the prefab's GameObject;
	/// callers fetch T with GetComponent.
	/// </summary>
	static GameObject UIPrefab<T>(string name) where T : Component
	{
		GameObject p = Prefab(name);
		p.AddComponent<RectTransform>();
		p.AddComponent<T>();
		return p;
	}

	static UI2GridPopulator GoalsGrid(GameObject parent)
	{
		// The goal panel prefab gets its RectTransform before GoalPanel fills it in, and each
		// goals grid holds three panels, matching the three objectives that Level gives every
		// level.
		GameObject prefab = Prefab("GoalPanel");
		prefab.AddComponent<RectTransform>();
		GoalPanel(prefab);
		return LevelGrid("GoalsGrid", parent, prefab, 3);
	}

	static UI2HudController Hud(string name, GameObject parent)
	{
		GameObject go = UI(name, parent);
		UI2HudController hud = Add<UI2HudController>(go);
		hud.m_read_from_game = true;
		RectTransform left = UI("SideBarLeft", go).GetComponent<RectTransform>(), right = UI("SideBarRight", go).GetComponent<RectTransform>();
		// Both side bars are 200 by 1080.
		left.sizeDelta = right.sizeDelta = new Vector2(200f, 1080f);
		hud.m_side_bar_left = left;
		hud.m_side_bar_right = right;
		hud.m_curve_left = UI("CurveLeft", go).GetComponent<RectTransform>();
		hud.m_curve_right = UI("CurveRight", go).GetComponent<RectTransform>();
		// A human box: its base white while the human is incoming, red once killed; its green overlay
		// shows once saved.
		UI2HumanBox human = UIPrefab<UI2HumanBox>("HumanBox").GetComponent<UI2HumanBox>();
		human.m_base = Add<Image>(UI("Base", human.gameObject));
		human.m_overlay = Add<Image>(UI("Overlay", human.gameObject));
		// The overlay starts clear, so a new human box shows only its base colour until the human
		// is saved.
		human.m_overlay.color = Color.clear;
		human.m_incoming_base_colour = Color.white;
		human.m_killed_base_colour = Color.red;
		human.m_collected_overlay_colour = Color.green;
		human.m_fade_time = 4f;
		// The human and objective grids hang off the left side bar and start with no entries.
		hud.m_human_grid = LevelGrid("HumanGrid", left.gameObject, human.gameObject, 0);
		hud.m_objective_grid = LevelGrid("ObjectiveGrid", left.gameObject, UIPrefab<UI2ObjectiveBox>("ObjectiveBox"), 0);
		// One weapon box prefab serves both the weapons grid and the abilities grid on the right
		// bar, and its Button calls OnClick on the box's own UI2WeaponBoxController.
		GameObject weapon_box = UIPrefab<UI2WeaponBoxController>("WeaponBox");
		weapon_box.GetComponent<UI2WeaponBoxController>().m_weapon_fill_image = Add<Image>(UI("Fill", weapon_box));
		Add<Button>(weapon_box).onClick.AddPersistentListener(weapon_box.GetComponent<UI2WeaponBoxController>(), "OnClick");
		hud.m_weapons_grid = LevelGrid("WeaponsGrid", right.gameObject, weapon_box, 0);
		hud.m_abilities_grid = LevelGrid("AbilitiesGrid", right.gameObject, weapon_box, 0);
		hud.m_level_name_text_box = Add<TextMeshProUGUI>(UI("LevelName", go));
		hud.m_score_text_box = Add<TextMeshProUGUI>(UI("Score", go));
		// The icon, state and fade arrays start empty rather than null.
		hud.m_fade_images = new Image[0];
		hud.m_selected_weapon_arrow = UI("SelectedWeaponArrow", right.gameObject).GetComponent<RectTransform>();
		hud.m_weapon_icons = new UI2HudController.WeaponIcon[0];
		hud.m_ability_icons = new UI2HudController.AbilityIcon[0];
		hud.m_weapons = new UI2HudController.WeaponState[0];
		hud.m_abilities = new UI2HudController.AbilityState[0];
		hud.m_human_states = new Spawner.EHumanState[0];
		hud.m_objective_states = new ObjectiveTracker.State[0];
		// The HUD's pause button calls the controller's OnBackButtonClick.
		LevelButton("PauseButton", go, hud, "OnBackButtonClick");
		return hud;
	}
}
