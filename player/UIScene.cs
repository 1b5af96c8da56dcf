// UI2Scene: UI2Manager with the menu templates the scripts name, each with its menu script and the
// child objects and events that script uses, wired as the scene wires them, the in-level HUD and
// the dialogue box.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public static partial class Scenes
{
	static void BuildUIScene()
	{
		GameObject root = Obj("UI2");
		root.AddComponent<RectTransform>();
		Add<Canvas>(root);
		UI2Manager manager = Add<UI2Manager>(root);
		manager.m_prototype_menu_text = UI("PrototypeText", root);
		manager.m_back_button = UI("BackButton", root);
		manager.m_menu_templates = new List<GameObject>();

		manager.m_menu_templates.Add(MainMenu(root));
		manager.m_menu_templates.Add(MapMenu(root));
		UI2MenuComponent credits;
		manager.m_menu_templates.Add(Menu("Credits", root, out credits));
		credits.OnBackButtonClicked.AddPersistentListener(credits, "Leave");
		manager.m_menu_templates.Add(TipsMenu(root));
		BuildLevelMenus(root, manager);
		BuildOptionsMenu(root, manager);
		BuildUpgradesMenu(root, manager);
		BuildDialogues(root);
	}

	// A menu template: inactive until its state starts it, disabled when it leaves.
	static GameObject Menu<T>(string name, GameObject root, out T menu) where T : UI2MenuComponent
	{
		GameObject go = UI(name, root);
		go.SetActive(false);
		menu = Add<T>(go);
		menu.m_exit_action = State.ExitAction.Disable;
		return go;
	}

	static GameObject MainMenu(GameObject root)
	{
		UI2MenuComponent menu;
		GameObject go = Menu("MainMenu", root, out menu);
		GameObject play = UI("PlayButton", go);
		Button button = Add<Button>(play);
		UI2PlayButton play_button = Add<UI2PlayButton>(play);
		UI2OpenSubMenuButton open = Add<UI2OpenSubMenuButton>(play);
		open.m_menu_name = "MapMenu";
		button.onClick.AddPersistentListener(play_button, "createProfileIfNecessary");
		play_button.OnProfileReady.AddPersistentListener(open, "OnClick");
		return go;
	}

	// The level map: the populator lays out one node per level of the shown solar system.
	static GameObject MapMenu(GameObject root)
	{
		UI2MenuComponent menu;
		GameObject go = Menu("MapMenu", root, out menu);
		menu.OnBackButtonClicked.AddPersistentListener(menu, "Leave");
		UI2MapMenu map = Add<UI2MapMenu>(go);
		map.m_solarsystem_title_box = Box("SolarSystemTitle", go);
		map.m_level_title_box = Box("LevelTitle", go);
		map.m_solarsystem_down_button = UIButton("SolarSystemDownButton", go, map, "OnSolarSystemDownButtonClick");
		map.m_solarsystem_up_button = UIButton("SolarSystemUpButton", go, map, "OnSolarSystemUpButtonClick");
		map.m_level_panel = UI("LevelPanel", go);
		map.m_level_score_box = Box("LevelScore", map.m_level_panel);
		UIButton("Play", map.m_level_panel, map, "OnPlayClicked");
		map.m_goal_panels = new UI2GoalPanel[3];
		for (int i = 0; i < 3; ++i)
			map.m_goal_panels[i] = GoalPanel(UI("GoalPanel" + i, map.m_level_panel));
		GameObject stars = UI("StarCountPanel", go);
		Add<UI2StarCountPanel>(stars);
		Box("StarCount", stars);
		foreach (string debug in new[] { "OnUnlockAllClick", "OnUnlockSelectedClick", "OnCompletedObjectiveClick", "OnResetAchievementsClick" })
			UIButton("Debug" + debug, go, map, debug);

		UI2TechTreePanelPopulator tree = Add<UI2TechTreePanelPopulator>(UI("LevelTree", go));
		tree.m_lines = Add<UILines>(UI("Lines", go));
		tree.m_register_node_event = new UI2TechTreePanelPopulator.RegisterNodeEvent();
		tree.m_register_node_event.AddPersistentListener(map, "ConfigureNodeCallback");
		tree.m_transform_event = new UI2TechTreePanelPopulator.TransformPositionEvent();
		tree.m_transform_event.AddPersistentListener(map, "TransformPositionCallback");

		GameObject prefab = Prefab("UIMapMenuLevelNode");
		prefab.AddComponent<RectTransform>();
		UIMapMenuLevelNode node = Add<UIMapMenuLevelNode>(prefab);
		node.m_fill_image = Add<Image>(UI("Fill", prefab));
		node.m_normal_border_image = Add<Image>(UI("Border", prefab));
		node.m_boss_border_image = Add<Image>(UI("BossBorder", prefab));
		node.m_required_star_panel = UI("RequiredStars", prefab);
		Add<UI2HexagonToggle>(node.m_required_star_panel).m_foreground = Add<Image>(node.m_required_star_panel);
		node.m_required_star_box = Box("RequiredStarCount", node.m_required_star_panel);
		node.m_level_number_panel = UI("LevelNumber", prefab);
		node.m_level_number_box = Box("LevelNumberText", node.m_level_number_panel);
		node.m_click_area = UIButton("ClickArea", prefab, node, "OnClick");
		tree.m_prefab = prefab;

		// The player's `click` finds a control by its name: each level's click area is named after
		// its level ("Level_1_2").
		Naming(() =>
		{
			foreach (UIMapMenuLevelNode n in tree.GetComponentsInChildren<UIMapMenuLevelNode>())
				if (n.m_level_node != null) n.m_click_area.name = "Level_" + ((LevelConfig)n.m_level_node.m_data).m_id;
		});
		return go;
	}

	// A goal panel: the goal's number, its text, pass or fail, and a hexagon per goal, ticked when
	// the goal is met.
	static UI2GoalPanel GoalPanel(GameObject go)
	{
		UI2GoalPanel goal = Add<UI2GoalPanel>(go);
		goal.m_goals = new string[0];
		goal.m_ticked_goals = new bool[0];
		goal.m_goal_number_box = Box("GoalNumber", go);
		goal.m_goal_box = Box("Goal", go);
		goal.m_pass_fail_box = Box("PassFail", go);
		GameObject hexagon = UIPrefab<UI2HexagonToggle>("Hexagon");
		UI2HexagonToggle toggle = hexagon.GetComponent<UI2HexagonToggle>();
		toggle.m_foreground = Add<Image>(hexagon);
		toggle.m_on_colour = Color.green;
		toggle.m_off_colour = new Color(0.5f, 0.5f, 0.5f, 1f);
		goal.m_hexagon_grid = Add<UI2GridPopulator>(UI("Hexagons", go));
		goal.m_hexagon_grid.m_prefab = hexagon;
		return goal;
	}

	// The tips: a panel per level, named after its number ("1.2"), which the pause menu's button
	// shows, and one named after the main menu, which its button shows.
	static GameObject TipsMenu(GameObject root)
	{
		UI2MenuComponent menu;
		GameObject go = Menu("TipsMenu", root, out menu);
		UI2TipsMenu tips = Add<UI2TipsMenu>(go);
		menu.OnBackButtonClicked.AddPersistentListener(tips, "OnExitClicked");
		UIButton("CloseTipsButton", go, tips, "OnExitClicked");
		var panels = new List<GameObject> { TipsPanel("MainMenu", go, "Play opens the map: pick a level and clear it of its enemies. Each goal met gives a star; stars open the later levels.") };
		foreach (SolarSystemConfig.Entry system in game.Instance.m_solarsystems.m_solar_systems)
			foreach (TechTreeNode node in system.m_tree.m_nodes)
			{
				var enemies = new List<string>();
				foreach (LevelConfig.Wave wave in ((LevelConfig)node.m_data).m_waves)
					if (!enemies.Contains(wave.m_enemy.type)) enemies.Add(wave.m_enemy.type);
				panels.Add(TipsPanel(((LevelConfig)node.m_data).m_title, go, "Enemies: " + string.Join(", ", enemies)));
			}
		tips.m_panels = panels.ToArray();
		OpenButton("TipsButton", root.transform.Find("MainMenu").gameObject, "TipsMenu");
		return go;
	}

	static GameObject TipsPanel(string name, GameObject parent, string text)
	{
		GameObject go = UI(name, parent);
		Add<Text>(UI("Text", go)).text = text;
		return go;
	}

	/// <summary>A button that opens the named menu over the one it is on.</summary>
	static void OpenButton(string name, GameObject menu, string opens)
	{
		GameObject go = UI(name, menu);
		UI2OpenSubMenuButton open = Add<UI2OpenSubMenuButton>(go);
		open.m_menu_name = opens;
		Add<Button>(go).onClick.AddPersistentListener(open, "OnClick");
	}

	// The dialogue box DialogueManager shows, and the reset-game dialogue that asks before erasing
	// the profiles.
	static void BuildDialogues(GameObject root)
	{
		GameObject go = UI("DialogueManager", root);
		DialogueManager manager = Add<DialogueManager>(go);
		manager.dialogPanel = UI("DialoguePanel", go);
		manager.dialogPanel.SetActive(false);
		manager.mainTextBox = Box("DialogueText", manager.dialogPanel);
		manager.leftButton = UIButton("DialogueLeftButton", manager.dialogPanel, manager, "OnLeftButtonClicked").AddComponent<UI2Box>();
		manager.rightButton = UIButton("DialogueRightButton", manager.dialogPanel, manager, "OnRightButtonClicked").AddComponent<UI2Box>();
		manager.leftButton.m_settings = manager.rightButton.m_settings = Style;
		// The buttons are given terms, which their text boxes show translated.
		manager.leftButton.m_text_box = Add<TextMeshProUGUI>(UI("Text", manager.leftButton.gameObject));
		manager.rightButton.m_text_box = Add<TextMeshProUGUI>(UI("Text", manager.rightButton.gameObject));

		DialogueResetGame reset = Add<DialogueResetGame>(UI("ResetGameDialogue", go));
		reset.localisedMainBodyText = "UI_DIALOGUE_RESET_GAME";
		reset.localisedLeftButtonText = "UI_NO";
		reset.localisedRightButtonText = "UI_YES";
		UIButton("ResetGameButton", root.transform.Find("OptionsMenu").gameObject, reset, "RequestResetGame");
	}

	static UISettings s_ui_settings;
	static UISettings Style
	{
		get
		{
			if (s_ui_settings == null)
			{
				s_ui_settings = Config<UISettings>();
				// Texts take the first colour; UI2Box draws no background of the first.
				s_ui_settings.m_colour_palette = new[] { Color.white, Color.white, Color.green, Color.red };
			}
			return s_ui_settings;
		}
	}

	/// <summary>A styled box; its text is left as the scripts set it.</summary>
	static UI2Box Box(string name, GameObject parent)
	{
		UI2Box box = Add<UI2Box>(UI(name, parent));
		box.m_settings = Style;
		return box;
	}

	/// <summary>A button whose click calls method on target, as the scene wires it.</summary>
	static GameObject UIButton(string name, GameObject parent, MonoBehaviour target, string method)
	{
		GameObject go = UI(name, parent);
		Add<Button>(go).onClick.AddPersistentListener(target, method);
		return go;
	}
}
