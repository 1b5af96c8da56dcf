// The live-update panel under game.ui_objects.liveupdate: ValueDatabaseBehaviour with its toggle
// button, the full-screen panel (open when the corner tap shows it) with the service list, the log
// and the save, load and clear buttons, the notice panel, and the service entry it copies for each
// service found. The scan goes to loopback, and the panel's first showing starts the value database
// service on this machine, so that the list has one to show.
using System.Net;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void LiveUpdateUI(game g)
	{
		GameObject ui = g.ui_objects.liveupdate;
		ValueDatabaseBehaviour vdb = Add<ValueDatabaseBehaviour>(ui);
		vdb.toggle_button = LiveUpdateButton("LiveUpdateToggleButton", ui, vdb, "OnToggleClicked");
		vdb.full_screen_panel = UI("FullScreenPanel", ui);
		vdb.service_list_content = UI("Content", UI("ServiceList", vdb.full_screen_panel));
		vdb.log_list = UI("LogList", vdb.full_screen_panel);
		vdb.log_text = UI("LogText", vdb.log_list);
		Add<Text>(vdb.log_text);
		LiveUpdateButton("SaveButton", vdb.full_screen_panel, vdb, "OnSaveToDeviceClicked");
		LiveUpdateButton("LoadButton", vdb.full_screen_panel, vdb, "OnLoadFromDeviceClicked");
		LiveUpdateButton("ClearButton", vdb.full_screen_panel, vdb, "OnClearDeviceClicked");
		vdb.min_log_panel = UI("MinLogPanel", ui);
		Add<Text>(UI("Text", vdb.min_log_panel));
		Add<Text>(UI("Text_DropShadow", vdb.min_log_panel));

		// The entry's button passes itself to OnConnectClicked, as the scene's call with an object
		// argument does.
		vdb.service_list_entry_template = Prefab("ServiceEntry");
		Add<Text>(UI("TitleText", vdb.service_list_entry_template));
		GameObject connect = UI("ConnectButton", vdb.service_list_entry_template);
		Button connect_button = Add<Button>(connect);
		connect_button.onClick.AddPersistentListener(vdb, "OnConnectClicked", connect_button);
		Add<Text>(UI("Text", connect));

		ValueDatabaseDeviceRemote.vdb_broadcast_address = IPAddress.Loopback;
		Engine.beforeFrame += () =>
		{
			if (ui.activeInHierarchy && !ValueDatabaseDeviceRemote.Instance.IsListening())
				ValueDatabaseDeviceRemote.Instance.StartListener();
			if (ValueDatabaseDeviceRemote.Instance.IsListening())
				ValueDatabaseDeviceRemote.Instance.UpdateListener();
		};
	}

	static GameObject LiveUpdateButton(string name, GameObject parent, ValueDatabaseBehaviour vdb, string method)
	{
		GameObject go = UI(name, parent);
		Add<Button>(go).onClick.AddPersistentListener(vdb, method);
		Add<Text>(UI("Text", go));
		return go;
	}

	/// <summary>Ends the value database's scan, connection and service, whose threads would keep
	/// the program from ending.</summary>
	public static void StopLiveUpdate()
	{
		ValueDatabaseDeviceRemote.Instance.Disconnect();
		ValueDatabaseDeviceRemote.Instance.EndScanning();
		ValueDatabaseDeviceRemote.Instance.StopListener();
	}
}
