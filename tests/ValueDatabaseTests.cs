/*
 * Tests for ValueDatabase: its text format, includes and constants, reloads on change, saving to
 * and loading from the device, parse errors, and the live-update link between client and service
 * over loopback. UseFolder writes a fresh folder of files and makes it the source, Get finds a
 * member by name, and Until polls a condition every 50 ms up to a time limit. The networked tests
 * use the Unity device, pointed at a folder on disk, as the service's files, and they restore the
 * default source and stop live update when they end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ValueDatabaseTests
{
	// A new folder holding the given files (name, text), read through the file-system device.
	static string UseFolder(params string[] files)
	{
		string dir = World.NewDataFolder();
		// Files come as name and text pairs, so the array must hold an even number of items.
		for (int i = 0; i < files.Length; i += 2)
		{
			// Names may hold subfolders such as "levels/", so those are created first.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, files[i])));
			File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
		}
		ValueDatabase.SetSource(new ValueDatabaseDeviceFileSystem { source_path = dir });
		return dir;
	}

	static ValueDatabase.Value Get(ValueDatabase.Value obj, string name)
	{
		// Lookup ignores case ("SPEED" finds speed), and Single throws if the name is missing or
		// appears twice.
		return obj.AsObject().Single(v => v.IsCalled(name));
	}

	static void Until(Func<bool> done, int seconds = 20)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!done())
		{
			Assert.True(DateTime.Now < end, "timed out");
			Thread.Sleep(50);
		}
	}

	[Fact]
	public void LoadsNumberStringVectorObjectMemberAndConstantByName()
	{
		// '#' starts a comment, "Constants:" to "End" defines named constants that "$name" refers
		// to without regard to case, and a name followed by ":" and a new line opens a nested
		// object closed by "End".
		UseFolder("tuning", "# tuning\nConstants:\n\tMAX: 10\nEnd\nspeed: 2.5\ntitle: \"Ship\"\nspawn: (1,-2)\nGun:\n\trate: $max\nEnd\n");
		ValueDatabase.Value root = ValueDatabase.Load("tuning").root;
		Assert.Equal(2.5, Get(root, "SPEED").AsDouble());
		Assert.Equal("Ship", Get(root, "title").AsString());
		Assert.Equal(new Vector2(1, -2), Get(root, "spawn").AsV2());
		Assert.Equal(10, Get(Get(root, "gun"), "rate").AsInt());
	}

	[Fact]
	public void AFileEndingWithoutALineBreakLoads()
	{
		// The final "End" has no line break after it.
		UseFolder("unended", "speed: 2\nGun:\n\trate: 4\nEnd");
		ValueDatabase.Value root = ValueDatabase.Load("unended").root;
		Assert.Equal(2, Get(root, "speed").AsInt());
		Assert.Equal(4, Get(Get(root, "gun"), "rate").AsInt());
	}

	[Fact]
	public void WatchedFileReloadsWhenItsSourceReportsAChange()
	{
		string dir = World.NewDataFolder();
		Directory.CreateDirectory(dir);
		// The Unity device reads "hot" from hot.txt in this folder.
		Resources.folder = dir;
		File.WriteAllText(Path.Combine(dir, "hot.txt"), "speed: 1\n");
		ValueDatabase.SetSource(ValueDatabaseDeviceUnity.Instance);
		int changes = 0;
		ValueDatabase.ValueFile file = ValueDatabase.Load("hot", f => changes++);

		File.WriteAllText(Path.Combine(dir, "hot.txt"), "speed: 2\n");
		// Changing the file alone causes no reload; only a change reported by the source makes
		// Update reload it and call the callback.
		ValueDatabase.Update();
		Assert.Equal(0, changes);
		ValueDatabaseDeviceUnity.Instance.NotifyOfChanges(new List<string> { "hot" });
		ValueDatabase.Update();
		Assert.Equal(1, changes);
		Assert.Equal(2, Get(file.root, "speed").AsInt());
	}

	[Fact]
	public void AWatchedFileWhoseFirstLoadFailsLeavesUpdateRunning()
	{
		UseFolder("broken", "speed 1\n");
		// "speed 1" has no colon, so the load throws; Update afterwards must cope with a watched
		// file that never loaded.
		Assert.Throws<ApplicationException>(() => ValueDatabase.Load("broken", f => { }));
		ValueDatabase.Update();
	}

	[Fact]
	public void IncludeIsReadInPlaceRelativeToTheIncludingFile()
	{
		// ">Shared.txt" finds levels/shared: the name is looked up beside the including file,
		// regardless of case and without the extension. Its members are spliced in where the
		// include line stands (a, c, b), and its constant Limit serves "$LIMIT".
		UseFolder("levels/main", "a: 1\n>Shared.txt\nb: $LIMIT\n", "levels/shared", "Constants:\n\tLimit: 5\nEnd\nc: 2\n");
		ValueDatabase.ValueFile file = ValueDatabase.Load("levels/main");
		Assert.Equal(new[] { "a", "c", "b" }, file.root.AsObject().Select(v => v.name));
		Assert.Equal(5, Get(file.root, "b").AsInt());
		Assert.Equal(2, file.sources.Count);
	}

	[Fact]
	public void SaveToDeviceDumpsWatchedFilesThatLoadFromDeviceReadsBackAndClearDeviceDeletes()
	{
		// Numbers are written and read with a dot under a culture whose decimal separator is a comma.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		try
		{
			string dir = UseFolder("saved", "speed: 1.5\nname: \"ship\"\nsize: (1.5,2,3)\nGun:\n\trate: 4\nEnd\n");
			// Device dumps go to a fresh persistent data folder.
			Application.persistentDataPath = World.NewDataFolder();
			int changes = 0;
			ValueDatabase.ValueFile file = ValueDatabase.Load("saved", f => changes++);
			ValueDatabase.SaveToDevice();
			File.WriteAllText(Path.Combine(dir, "saved"), "speed: 0\n");
			ValueDatabase.Reload(file);
			// After the source file is overwritten and reloaded, only speed remains.
			Assert.Single(file.root.AsObject());

			ValueDatabase.LoadFromDevice();
			// One callback is counted across the reload and the device load, and the dumped values
			// all come back.
			Assert.Equal(1, changes);
			Assert.Equal(1.5, Get(file.root, "speed").AsDouble());
			Assert.Equal("ship", Get(file.root, "name").AsString());
			Assert.Equal(new Vector3(1.5f, 2, 3), Get(file.root, "size").AsV3());
			Assert.Equal(4, Get(Get(file.root, "gun"), "rate").AsInt());

			ValueDatabase.ClearDevice();
			// Clearing the device deletes every dump file.
			Assert.Empty(Directory.GetFiles(Application.persistentDataPath));
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void BadInputIsAParseErrorWithItsLine()
	{
		UseFolder("bad", "a: 1\nb = 2\n", "missing", "a: 1\n>nowhere.txt\n");
		foreach (string name in new[] { "bad", "missing" })
		{
			Task<Exception> load = Task.Run(() => Record.Exception(() => ValueDatabase.Load(name)));
			Assert.True(load.Wait(5000), name + " did not finish");
			Assert.StartsWith("Parse error in file " + name + ", line 2:", load.Result.Message);
		}
	}

	[Fact]
	public void ClientOnLoopbackFindsTheServiceFetchesAFileAndReloadsItWhenNotified()
	{
		string dir = World.NewDataFolder();
		Directory.CreateDirectory(dir);
		Resources.folder = dir;
		File.WriteAllText(Path.Combine(dir, "remote.txt"), "speed: 1\n");
		// Broadcasting to loopback lets the scan find the listener running in this process.
		ValueDatabaseDeviceRemote.vdb_broadcast_address = IPAddress.Loopback;
		ValueDatabaseDeviceRemote remote = ValueDatabaseDeviceRemote.Instance;
		remote.StartListener();
		remote.BeginScanning();
		try
		{
			string service = null;
			Until(() => (service = remote.GetDetectedServices().FirstOrDefault()) != null);
			// A service is named as "address;machine name".
			Assert.Equal("127.0.0.1;" + Environment.MachineName, service);
			remote.Connect(service);
			ValueDatabase.SetSource(remote);

			// With the service in this process the client does not wait: a file comes on a later try.
			int changes = 0;
			ValueDatabase.ValueFile file = null;
			// A load throws until the requested file has arrived, so the listener is pumped and
			// the load retried.
			Until(() => { remote.UpdateListener(); try { file = ValueDatabase.Load("remote", f => changes++); } catch (ApplicationException) { } return file != null; });
			Assert.Equal(1, Get(file.root, "speed").AsInt());

			File.WriteAllText(Path.Combine(dir, "remote.txt"), "speed: 2\n");
			remote.NotifyListenerOfChanges(new List<string> { "remote" });
			// The change notice reaches the client through the listener, and Update then reloads
			// the file and calls its callback.
			Until(() => { remote.UpdateListener(); ValueDatabase.Update(); return changes > 0; });
			Assert.Equal(2, Get(file.root, "speed").AsInt());

			// A request whose reply is lost with its connection is sent again on the next one.
			File.WriteAllText(Path.Combine(dir, "dropped.txt"), "speed: 3\n");
			// Not yet here, so the load throws; the log shows the request went out before the
			// connection is dropped.
			Assert.Throws<ApplicationException>(() => ValueDatabase.Load("dropped"));
			string log = ""; ulong stamp = 0;
			Until(() => { ValueDatabase.GetLog(ref stamp, ref log); return log.Contains("Request sent for dropped"); });
			remote.Disconnect();
			remote.Connect(service);
			file = null;
			Until(() => { remote.UpdateListener(); try { file = ValueDatabase.Load("dropped"); } catch (ApplicationException) { } return file != null; });
			Assert.Equal(3, Get(file.root, "speed").AsInt());

			// A message id past the last type ends the connection: header { version 1, id 4, size 0 }.
			using (var raw = new System.Net.Sockets.TcpClient("127.0.0.1", 11723))
			{
				raw.Client.ReceiveTimeout = 3000;
				// Each field is a 32-bit integer sent big-endian, since HostToNetworkOrder swaps
				// it from host order.
				raw.Client.Send(new[] { 1, 4, 0 }.SelectMany(n => BitConverter.GetBytes(IPAddress.HostToNetworkOrder(n))).ToArray());
				// Receive returning 0 means the service closed the connection; the 3 s timeout
				// makes Receive throw instead of hanging if it does not.
				Assert.Equal(0, raw.Client.Receive(new byte[12]));
			}
		}
		finally
		{
			ValueDatabase.SetSource(ValueDatabaseDeviceUnity.Instance);
			Scenes.StopLiveUpdate();
		}
	}

	[Fact]
	public void CornerTapShowsTheLiveUpdatePanelListingTheServiceOnThisMachineToConnectTo()
	{
		World.Boot();
		try
		{
			// A tap at the screen's top corner opens the live update panel, which then starts
			// listing services.
			Program.Touch(1270, 10, 1);
			Transform list = game.Instance.ui_objects.liveupdate.transform.Find("FullScreenPanel/ServiceList/Content");
			Until(() => { Engine.Frame(); return list.childCount > 0; });
			Text title = list.GetChild(0).Find("TitleText").GetComponent<Text>();
			// The list names the service by machine, then address; once connected, "(connected)"
			// is added to the end.
			Assert.Equal(Environment.MachineName + " at 127.0.0.1", title.text);

			list.GetChild(0).Find("ConnectButton").GetComponent<Button>().onClick.Invoke();
			Engine.Frame();
			Assert.True(ValueDatabaseDeviceRemote.Instance.IsConnected());
			Assert.EndsWith("(connected)", title.text);
			Assert.Equal(0, Engine.exceptionCount);
		}
		finally
		{
			Scenes.StopLiveUpdate();
		}
	}
}
