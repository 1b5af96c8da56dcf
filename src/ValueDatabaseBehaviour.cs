/*
 * A Unity UI driver for the value database. On start it begins scanning for remote services. While
 * the full-screen panel is open, each frame it matches pooled list entries to the detected
 * services and refreshes the log text. Every frame it uses the remote device as the database
 * source when connected, and the Unity device otherwise. It updates the database only while the
 * panel is hidden, and shows important log lines in a small panel that hides ten seconds after the
 * last one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

using System.Net.NetworkInformation;
using UnityEngine.UI;

public class ValueDatabaseBehaviour : MonoBehaviour {
	public GameObject toggle_button;
	public GameObject full_screen_panel;
	public GameObject service_list_content;
	public GameObject service_list_entry_template;
	public GameObject log_list;
	public GameObject log_text;
	public GameObject min_log_panel;
	/// <summary>
	/// Maps each detected service string to its pooled list entry; an entry is freed and removed
	/// once its service no longer appears in the scan.
	/// </summary>
	Dictionary<String, GameObject> connection_list_entries = new Dictionary<string, GameObject>();
	/// <summary>
	/// These timestamps are carried between frames and passed by reference to the ValueDatabase log
	/// getters.
	/// </summary>
	ulong important_log_timestamp;
	ulong log_timestamp;
	float last_important_log_time;

	// Use this for initialization
	void Start () {
		ValueDatabaseDeviceRemote.Instance.BeginScanning();
	}
	
	// Update is called once per frame
	void Update () {
		if (full_screen_panel.activeSelf) {
			String[] connections = ValueDatabaseDeviceRemote.Instance.GetDetectedServices();
			bool is_connected = ValueDatabaseDeviceRemote.Instance.IsConnected();
			String current_connection = ValueDatabaseDeviceRemote.Instance.GetCurrentConnection();
			// Copy the entries first, because removing from the dictionary while enumerating it
			// would throw.
			List<KeyValuePair<String, GameObject> > dead_entries = new List<KeyValuePair<string, GameObject> >(this.connection_list_entries.Count);
			foreach (KeyValuePair<String, GameObject> entry in this.connection_list_entries) {
				dead_entries.Add(entry);
			}
			foreach (KeyValuePair<String, GameObject> dead_entry in dead_entries) {
				bool exists = false;
				foreach (String connection in connections) {
					if (connection == dead_entry.Key) {
						exists = true;
						break;
					}
				}
				if (!exists) {
					Pools.Free(dead_entry.Value);
					connection_list_entries.Remove(dead_entry.Key);
				}
			}
			String log = String.Empty;
			if (ValueDatabase.GetLog(ref this.log_timestamp, ref log, 0)) {
				this.log_text.GetComponent<Text>().text = log;
			}
			foreach (String connection in connections) {
				GameObject entry;
				if (!connection_list_entries.TryGetValue(connection, out entry)) {
					entry = Pools.Alloc(service_list_entry_template, Pools.AllocFlags.ACTIVATE);
					entry.transform.SetParent(service_list_content.transform, true);
					entry.transform.localScale = Vector3.one;
					entry.SetActive(true);
					connection_list_entries.Add(connection, entry);
				}
				String name;
				// A string with a semicolon is shown as the part after it, then "at", then the
				// part before it; for example "a;b" becomes "b at a". A string without one is
				// shown as is.
				int first_semicolon = connection.IndexOf(";");
				if (first_semicolon == -1) {
					name = connection;
				} else {
					name = connection.Substring(first_semicolon + 1) + " at " + connection.Substring(0, first_semicolon);
				}
				if (connection == current_connection) {
					entry.transform.FindChild("TitleText").GetComponent<Text>().text = name + " (connected)";
					entry.transform.FindChild("ConnectButton/Text").GetComponent<Text>().text = "Disconnect";
					entry.transform.FindChild("ConnectButton").gameObject.SetActive(true);
				} else {
					// While connected to a different service, the other entries hide their button,
					// so only the current connection offers an action.
					if (is_connected) {
						entry.transform.FindChild("TitleText").GetComponent<Text>().text = name;
						entry.transform.FindChild("ConnectButton").gameObject.SetActive(false);
					} else {
						entry.transform.FindChild("TitleText").GetComponent<Text>().text = name;
						entry.transform.FindChild("ConnectButton/Text").GetComponent<Text>().text = "Connect";
						entry.transform.FindChild("ConnectButton").gameObject.SetActive(true);
					}
				}
			}
		}

		if (ValueDatabaseDeviceRemote.Instance.IsConnected()) {
			ValueDatabase.SetSource(ValueDatabaseDeviceRemote.Instance);
		} else {
			ValueDatabase.SetSource(ValueDatabaseDeviceUnity.Instance);
		}
		// The database only updates while the panel is closed.
		if (!full_screen_panel.activeSelf) {
			ValueDatabase.Update();
		}
		String important_log = String.Empty;
		if (ValueDatabase.GetImportantLog(ref this.important_log_timestamp, ref important_log, 6)) {
			min_log_panel.SetActive(true);
			this.last_important_log_time = Time.time;
			this.min_log_panel.transform.FindChild("Text").GetComponent<Text>().text = important_log;
			this.min_log_panel.transform.FindChild("Text_DropShadow").GetComponent<Text>().text = important_log;
		}
		// The small panel hides ten seconds after the last important message, and each new message
		// restarts that clock.
		if (Time.time - last_important_log_time > 10) {
			min_log_panel.SetActive(false);
		}
	}

	public void OnToggleClicked() {
		this.full_screen_panel.SetActive(!this.full_screen_panel.activeSelf);
	}

	public void OnSaveToDeviceClicked() {
		ValueDatabase.SaveToDevice();
	}

	public void OnLoadFromDeviceClicked() {
		ValueDatabase.LoadFromDevice();
	}

	public void OnClearDeviceClicked() {
		ValueDatabase.ClearDevice();
	}

	public void OnConnectClicked(Button sender) {
		if (ValueDatabaseDeviceRemote.Instance.IsConnected()) {
			ValueDatabaseDeviceRemote.Instance.Disconnect();
		} else {
			GameObject entry = sender.transform.parent.gameObject;
			// The button's parent must be the list entry object itself, or no key matches and
			// nothing connects.
			foreach (KeyValuePair<String, GameObject> service_entry in this.connection_list_entries) {
				if (service_entry.Value == entry) {
					ValueDatabaseDeviceRemote.Instance.Connect(service_entry.Key);
				}
			}
		}
	}
}
