// Stand-in for the Unity engine's AudioMixer and AudioMixerGroup: a mixer keeps its exposed
// parameters in a dictionary and hands out groups by path, made on first request.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

		/// <summary>Stand-in harness: the engine loads mixers as assets; here the start program makes them.</summary>
		public AudioMixer() { }
		public AudioMixer(string name) { this.name = name; }

		public bool SetFloat(string name, float value)
		{
			m_floats[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return m_floats.TryGetValue(name, out value);
		}

		/// <summary>The groups whose path ends with the given one ("Master/Game" or "Game"); made if none.
		/// An empty path gives every group.</summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			if (m_groups.Count == 0) m_groups.Add(new AudioMixerGroup("Master", "Master"));
			if (string.IsNullOrEmpty(subPath)) return m_groups.ToArray();
			string path = subPath.Trim('/');
			var found = m_groups.FindAll(g => g.m_path == path || g.m_path.EndsWith("/" + path, StringComparison.Ordinal));
			if (found.Count == 0)
			{
				string full = path.StartsWith("Master/", StringComparison.Ordinal) || path == "Master" ? path : "Master/" + path;
				var group = new AudioMixerGroup(path.Substring(path.LastIndexOf('/') + 1), full);
				m_groups.Add(group);
				found.Add(group);
			}
			return found.ToArray();
		}
	}

	public class AudioMixerGroup : Object
	{
		internal string m_path;

		AudioMixerGroup() { }

		internal AudioMixerGroup(string name, string path)
		{
			this.name = name;
			m_path = path;
		}
	}
}
