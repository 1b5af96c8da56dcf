// The scenes, built in code: the engine would load them from its scene files. Only the objects and
// fields that the game's scripts look up are made, with blank placeholders for art and sound.
// Each root is built inactive and activated when its scene is done, so that the scripts' Awake and
// Start see a finished scene, as on a scene load.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public static partial class Scenes
{
	static readonly List<GameObject> s_roots = new List<GameObject>();
	// What names the controls that the player's `click` finds, run before each frame and each click.
	static Action s_naming;

	/// <summary>Sets up the stand-in, builds MainScene and runs its first frame.</summary>
	public static void Boot(string data_path)
	{
		Setup(data_path);
		BuildMainScene();
		Engine.Frame();
	}

	public static void Setup(string data_path)
	{
		Engine.Reset();
		s_naming = null;
		Directory.CreateDirectory(data_path);
		Application.persistentDataPath = data_path;
		Resources.folder = FindResources();
		LayerMask.SetLayerNames("Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Enemy", "EnemyBullet", "EnemyShield", "Bullet", "Gun", "Shield", "PowerUp", "Background", "BGProjection");
		QualitySettings.names = new[] { "MobileLow", "MobileMedium", "MobileHigh", "UI_LOW", "UI_MEDIUM", "UI_HIGH" };
		QualitySettings.SetQualityLevel(2);
		SceneManager.RegisterScene("BackgroundTests", () => Finish(BuildBackgroundScene));
		SceneManager.RegisterScene("UI2Scene", () => Finish(BuildUIScene));
		Steamworks.SteamUserStats.ResetStandIn();
		ConfigServer.Start();
		GameSettingsAutoSelector.SERVER_URL = ConfigServer.url;
	}

	public static void Shutdown()
	{
		ConfigServer.Stop();
		StopLiveUpdate();
	}

	static void Naming(Action naming)
	{
		s_naming += naming;
		Engine.beforeFrame += naming;
	}

	/// <summary>Names the controls by what they hold now, as before a frame.</summary>
	public static void Rename() { if (s_naming != null) s_naming(); }

	static string FindResources()
	{
		for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
		{
			if (Directory.Exists(Path.Combine(dir, "src", "Resources"))) return Path.Combine(dir, "src", "Resources");
			if (Directory.Exists(Path.Combine(dir, "Resources"))) return Path.Combine(dir, "Resources");
		}
		return Path.Combine(Directory.GetCurrentDirectory(), "src", "Resources");
	}

	static void BuildMainScene()
	{
		Finish(BuildMain);
		SceneManager.MarkLoaded("MainScene");
	}

	// Builds a scene, then activates its roots.
	static void Finish(Action build)
	{
		s_roots.Clear();
		build();
		foreach (GameObject root in s_roots.ToArray())
			root.SetActive(true);
	}

	// ---- building blocks ----

	/// <summary>A scene object; a root is held inactive until its scene is finished.</summary>
	public static GameObject Obj(string name, GameObject parent = null)
	{
		var go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent.transform, false);
		else
		{
			go.SetActive(false);
			s_roots.Add(go);
		}
		return go;
	}

	/// <summary>A UI object, with a RectTransform.</summary>
	public static GameObject UI(string name, GameObject parent)
	{
		GameObject go = Obj(name, parent);
		go.AddComponent<RectTransform>();
		return go;
	}

	public static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

	public static T Config<T>() where T : ScriptableObject
	{
		T c = ScriptableObject.CreateInstance<T>();
		c.name = typeof(T).Name;
		return c;
	}

	public static GameObject Prefab(string name) { return Engine.CreatePrefab(name); }

	static Texture2D s_texture;
	public static Texture2D BlankTexture { get { return s_texture ?? (s_texture = new Texture2D(4, 4)); } }

	static Sprite s_sprite;
	public static Sprite BlankSprite { get { return s_sprite ?? (s_sprite = Sprite.Create(BlankTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f))); } }

	public static Material BlankMaterial() { return new Material(Shader.Find("Blank")); }

	static AudioClip s_clip;
	public static AudioClip BlankClip { get { return s_clip ?? (s_clip = AudioClip.Create("blank", 4410, 1, 44100, false)); } }
}
