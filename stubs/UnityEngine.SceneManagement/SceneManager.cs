// Stand-in for the Unity engine's SceneManager. Scenes are not files here: a scene is a name, and
// loading it runs the builder that the start program registered for that name (RegisterScene).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal string m_name;
		public string name { get { return m_name; } }
		public bool isLoaded { get { return m_name != null && SceneManager.s_loaded.Contains(m_name); } }
	}

	public static class SceneManager
	{
		internal static readonly List<string> s_loaded = new List<string>();
		static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
		static readonly List<KeyValuePair<string, AsyncOperation>> s_pending = new List<KeyValuePair<string, AsyncOperation>>();
		static string s_active;

		/// <summary>Stand-in harness: what loading the named scene builds.</summary>
		public static void RegisterScene(string name, Action builder) { s_builders[name] = builder; }

		/// <summary>Stand-in harness: marks a scene built by the caller as loaded and active.</summary>
		public static void MarkLoaded(string name)
		{
			if (!s_loaded.Contains(name)) s_loaded.Add(name);
			if (s_active == null) s_active = name;
		}

		public static Scene GetActiveScene() { return new Scene { m_name = s_active ?? "" }; }

		public static Scene GetSceneByName(string name)
		{
			return new Scene { m_name = s_loaded.Contains(name) || s_builders.ContainsKey(name) ? name : null };
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			s_active = scene.name;
			return true;
		}

		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			s_pending.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		static void Load(string name)
		{
			Action builder;
			if (!s_builders.TryGetValue(name, out builder))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			builder();
			MarkLoaded(name);
		}

		internal static void RunPendingLoads()
		{
			var pending = s_pending.ToArray();
			s_pending.Clear();
			foreach (var p in pending) { Load(p.Key); p.Value.Complete(); }
		}

		internal static void ResetScenes()
		{
			s_loaded.Clear();
			s_builders.Clear();
			s_pending.Clear();
			s_active = null;
		}
	}
}
