// The debug menu under game.ui_objects.debugui: debugmanager with its toggle, freeze, back and
// close buttons, the list's title and the contents panel it copies for each path, in a scroll view, and
// the device report that a button swaps with the list; the node prefabs it copies for each entry;
// and the death wave its "Game/DeathWave" button sends.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void DebugUI(game g)
	{
		// The menu's registry is static: a new world is a new run of the engine, which starts it empty.
		foreach (FieldInfo f in typeof(debugmanager).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
			f.SetValue(null, f.FieldType == typeof(GameObject) ? null : Activator.CreateInstance(f.FieldType));
		GameObject ui = g.ui_objects.debugui;
		debugmanager dm = Add<debugmanager>(ui);
		dm.togglebutton = DebugButton("ToggleButton", ui, dm, "OnToggle");
		dm.freezebutton = DebugButton("FreezeButton", ui, dm, "OnFreeze");
		dm.mainlist = UI("MainList", ui);
		dm.backbutton = DebugButton("BackButton", dm.mainlist, dm, "OnBack");
		DebugButton("CloseButton", dm.mainlist, dm, "OnToggle");
		dm.listtitle = UI("ListTitle", dm.mainlist);
		Add<Text>(dm.listtitle);
		GameObject view = UI("ScrollView", dm.mainlist);
		Add<ScrollRect>(view);
		dm.listcontents = UI("ListContents", view);
		// The device report: its button swaps the list for the report's text and back.
		debugAboutDevice about = Add<debugAboutDevice>(UI("AboutDeviceButton", dm.mainlist));
		Add<Button>(about.gameObject).onClick.AddPersistentListener(about, "OnShowAboutClicked");
		about.OptionsToHide = view;
		about.AboutTextToShow = UI("AboutDevice", dm.mainlist);
		about.AboutTextToShow.SetActive(false);
		about.AboutText = Add<Text>(UI("AboutText", about.AboutTextToShow));

		dm.togglenodeprefab = Prefab("DebugToggle");
		debugtoggle toggle = Add<debugtoggle>(dm.togglenodeprefab);
		toggle.namebox = DebugText(dm.togglenodeprefab);
		toggle.toggle = UI("Toggle", dm.togglenodeprefab);
		Add<Toggle>(toggle.toggle).onValueChanged.AddPersistentListener(toggle, "OnValueChanged");

		dm.buttonprefab = Prefab("DebugButton");
		debugbutton button = Add<debugbutton>(dm.buttonprefab);
		button.namebox = DebugText(dm.buttonprefab);
		Add<Button>(dm.buttonprefab).onClick.AddPersistentListener(button, "OnClick");

		dm.panelbuttonprefab = Prefab("DebugPanelButton");
		debugpanelbutton panel = Add<debugpanelbutton>(dm.panelbuttonprefab);
		panel.title = DebugText(dm.panelbuttonprefab).GetComponent<Text>();
		Add<Button>(dm.panelbuttonprefab).onClick.AddPersistentListener(panel, "OnClick");

		g.death_wave_prefab = Prefab("DeathWave");
		Add<DeathWave>(g.death_wave_prefab).audio = BlankClip;
		Add<MeshRenderer>(Obj("Wave", g.death_wave_prefab)).material = BlankMaterial();

		// The player's `click` finds an object by its name: each entry, and a toggle entry's toggle,
		// is named after its path (a space as '_'), each panel's button "Open_" and the panel's path.
		Naming(() =>
		{
			foreach (debugnode n in ui.GetComponentsInChildren<debugnode>(true)) n.gameObject.name = n.variable.path.Replace(' ', '_');
			foreach (debugtoggle t in ui.GetComponentsInChildren<debugtoggle>(true)) t.toggle.name = t.gameObject.name;
			foreach (debugpanelbutton b in ui.GetComponentsInChildren<debugpanelbutton>(true)) b.gameObject.name = b.target_panel.name.Replace("Panel_", "Open_");
		});
	}

	static GameObject DebugButton(string name, GameObject parent, debugmanager dm, string method)
	{
		GameObject go = UI(name, parent);
		Add<Button>(go).onClick.AddPersistentListener(dm, method);
		return go;
	}

	static GameObject DebugText(GameObject parent)
	{
		GameObject go = UI("Name", parent);
		Add<Text>(go);
		return go;
	}
}
