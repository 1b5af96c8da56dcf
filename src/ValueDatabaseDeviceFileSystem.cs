/*
 * Loads source files as text from under source_path, keeping one SourceFile object per resolved
 * name. Repeated loads of the same name refresh that object's data instead of creating a new one.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Net.NetworkInformation;
using UnityEngine;

public class ValueDatabaseDeviceFileSystem : ValueDatabase.SourceDevice {
	public String source_path = String.Empty;
	Dictionary<String, SourceFile> sources = new Dictionary<String, SourceFile>();

	public class SourceFile : ValueDatabase.SourceFile {
		public String data;
		public override String GetText() { return this.data; }
	}

	public override ValueDatabase.SourceFile LoadFile(String _name, ValueDatabase.SourceFile relative_to = null) {
		String name = GetFullName(_name, relative_to);
		ValueDatabase.AddLog(false, "Loading " + name + " from " + source_path + "/" + name);
		// The read happens before the cache is touched, so a failing read throws to the caller and
		// leaves sources unchanged.
		String data = File.ReadAllText(source_path + "/" + name);
		SourceFile file;
		if (!this.sources.TryGetValue(name, out file)) {
			file = new SourceFile();
			file.name = name;
			// The timestamp is only set when an entry is created; a reload keeps the existing
			// timestamp and replaces only the data.
			file.timestamp = 0;
			this.sources.Add(file.name, file);
		}
		file.data = data;
		return file;
	}
}
