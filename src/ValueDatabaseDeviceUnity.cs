/*
 * Supplies ValueDatabase with text files loaded from Unity Resources through a lazily created
 * singleton. LoadFile resolves the name with GetFullName, loads the TextAsset and caches one
 * SourceFile per full name, refreshing its asset on every load. NotifyOfChanges advances a shared
 * counter and stamps the cached files it names with the new value.
 */
using System.Collections.Generic;

public class ValueDatabaseDeviceUnity : ValueDatabase.SourceDevice
{
	public class SourceFile : ValueDatabase.SourceFile
	{
		public UnityEngine.TextAsset asset;

		public override string GetText()
		{
			return asset.text;
		}
	}
	
	static ValueDatabaseDeviceUnity _instance;

	Dictionary<string, SourceFile> sources = 	new Dictionary<string, SourceFile>();
	ulong next_timestamp = 1;
		
	/// <summary>
	/// Private, so Instance is the only way to get an object.
	/// </summary>
	ValueDatabaseDeviceUnity()
	{
	}

	public static ValueDatabaseDeviceUnity	Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ValueDatabaseDeviceUnity();
			}
			return _instance;
		}
	}

	public override ValueDatabase.SourceFile LoadFile(string _name, ValueDatabase.SourceFile relative_to = null)
	{
		string full_name = GetFullName(_name, relative_to);
		
		UnityEngine.TextAsset asset = (UnityEngine.TextAsset)UnityEngine.Resources.Load(full_name);
		// A missing resource returns null and is not cached.
		if (asset == null)
			return null;

		SourceFile sourcefile;
		if (!sources.TryGetValue(full_name, out sourcefile))
		{
			sourcefile = new SourceFile();
			sourcefile.name = full_name;
			// A new file takes the current counter value, 1 until the first change notice.
			sourcefile.timestamp = next_timestamp;

			sources.Add(sourcefile.name, sourcefile);
		}
		sourcefile.asset = asset;
		
		return sourcefile;
	}
	
	public void NotifyOfChanges(List<string> changed_files)
	{
		// Advances even if no named file is cached. For example 1 becomes 2, and only matched
		// files get 2.
		next_timestamp++;
		for (int i = 0; i != changed_files.Count; i++)
		{
			SourceFile sourcefile;
			if (sources.TryGetValue(changed_files[i], out sourcefile))
			{
				ValueDatabase.AddLog(false, "Received update to " + changed_files[i]);		
				sourcefile.timestamp = next_timestamp;
			}
		}
	}
}
