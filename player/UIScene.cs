// UI2Scene: UI2Manager with the menu templates the scripts name, each with its menu script and the
// child objects and events that script uses, wired as the scene wires them, and the in-level HUD.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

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
		BuildLevelMenus(root, manager);
		BuildOptionsMenu(root, manager);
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
}
