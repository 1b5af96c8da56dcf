// The start: a console program that does the engine's part. It sets up the stand-in, builds the
// game's scene (Scenes.cs), runs the frame loop and reads commands from standard input, one a line:
//   frames N            run N frames
//   touch X Y [X Y ...] [N]  a finger at each screen pixel X,Y, all held for N frames, then lifted
//   key NAME            a KeyCode pressed for one frame
//   click NAME [NUMBER] work the active UI control named NAME as a hand does: a button is clicked,
//                       a toggle flipped, a slider or dropdown set to NUMBER
//   click OBJECT METHOD [NUMBER]  call METHOD on the active object named OBJECT that is no control
//   screen              what the screen shows: texts, fills, controls' values, warnings, humans
//                       and OnGUI labels
//   status              the state tree, level, score, enemies (with their screen pixels, health
//                       and shield), gun and sounds (with their pan)
//   quit                (the end of input quits too)
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class Program
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
		for (int i = 0; i + 1 < args.Length; ++i)
			if (args[i] == "--data") data = args[i + 1];

		Scenes.Boot(data);
		string line;
		while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			if (!Run(words)) break;
		}
		Scenes.Shutdown();
		return 0;
	}

	// Runs one command; false to quit. A command whose words are missing or not numbers, or a
	// key that is no KeyCode, is answered with a line and does nothing.
	public static bool Run(string[] w)
	{
		try { return RunCommand(w); }
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is OverflowException || e is ArgumentException)
		{
			Console.WriteLine("ill-formed command: " + string.Join(" ", w) + " (" + (e is IndexOutOfRangeException ? "a word is missing" : e.Message) + ")");
			return true;
		}
	}

	static bool RunCommand(string[] w)
	{
		switch (w[0])
		{
			case "frames":
				Engine.Frames(w.Length > 1 ? int.Parse(w[1]) : 1);
				break;
			case "touch":
				var fingers = new Vector2[(w.Length - 1) / 2];
				for (int i = 0; i < fingers.Length; ++i) fingers[i] = new Vector2(float.Parse(w[1 + 2 * i]), float.Parse(w[2 + 2 * i]));
				Touch(w.Length % 2 == 0 ? int.Parse(w[w.Length - 1]) : 1, fingers);
				break;
			case "key":
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), true);
				Engine.Frame();
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), false);
				break;
			case "click":
				float number = 0f;
				if (w.Length < 3 || float.TryParse(w[2], out number))
					Console.WriteLine(Press(w[1], number));
				else
					Console.WriteLine(Click(w[1], w[2], w.Length > 3 ? (object)float.Parse(w[3]) : null) ? "clicked " + w[1] : "no active object " + w[1] + " with " + w[2] + " that is no control");
				break;
			case "screen":
				Console.Write(Screen());
				break;
			case "status":
				Console.Write(Status());
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine("unknown command: " + w[0]);
				break;
		}
		return true;
	}

	public static void Touch(float x, float y, int frames) { Touch(frames, new Vector2(x, y)); }

	/// <summary>A finger at each point, all held for the frames, then lifted.</summary>
	public static void Touch(int frames, params Vector2[] fingers)
	{
		var touches = new UnityEngine.Touch[fingers.Length];
		for (int i = 0; i <= frames; ++i)
		{
			for (int f = 0; f < fingers.Length; ++f)
				touches[f] = new UnityEngine.Touch { fingerId = f, position = fingers[f], tapCount = 1, phase = i == 0 ? TouchPhase.Began : i == frames ? TouchPhase.Ended : TouchPhase.Stationary };
			Input.SetTouches(touches);
			Engine.Frame();
		}
		Input.SetTouches();
	}

	public static bool Click(string obj, string method, object arg = null)
	{
		Engine.RunStarts();
		Scenes.Rename();
		foreach (GameObject go in Engine.SceneObjects())
		{
			if (go.name != obj || !go.activeInHierarchy || go.GetComponent<Selectable>() != null) continue;
			foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
				if (Engine.CallMessage(c, method, arg)) return true;
		}
		return false;
	}

	/// <summary>Works the UI control named name, the first active one of that name, as a hand does:
	/// a button runs its onClick, a toggle flips, a slider or dropdown is set to the number and runs
	/// its onValueChanged. An inactive, hidden or not interactable control refuses.</summary>
	public static string Press(string name, float number = 0f)
	{
		Engine.RunStarts();
		Scenes.Rename();
		Selectable control = null;
		foreach (GameObject go in Engine.SceneObjects())
			if (go.name == name && go.GetComponent<Selectable>() != null && (control == null || (go.activeInHierarchy && !Hidden(go) && (!control.isActiveAndEnabled || Hidden(control.gameObject)))))
				control = go.GetComponent<Selectable>();
		if (control == null) return "no control " + name;
		if (!control.isActiveAndEnabled) return "refused: " + name + " is inactive";
		if (Hidden(control.gameObject)) return "refused: " + name + " is hidden";
		if (!control.IsInteractable()) return "refused: " + name + " is not interactable";
		if (control is Button) Engine.CallMessage(((Button)control).onClick, "Invoke", null);
		else if (control is Toggle) Engine.CallMessage(control, "set_isOn", !((Toggle)control).isOn);
		else if (control is Slider) Engine.CallMessage(control, "set_value", number);
		else if (control is Dropdown) Engine.CallMessage(control, "set_value", (int)number);
		return "clicked " + name;
	}

	/// <summary>What the screen shows: each active text with its object's name, the partly filled
	/// images, the toggles, sliders and dropdowns with their values, the upgrade tabs' icons, the
	/// world HUD's shield and health blocks lit, the boss bar, the low-ammo warning while it is lit,
	/// the humans' states on the HUD and the gun, and the labels drawn by OnGUI. What a menu hides
	/// by its zero scale is left out.</summary>
	public static string Screen()
	{
		var sb = new StringBuilder();
		foreach (GameObject go in Engine.SceneObjects())
		{
			if (!go.activeInHierarchy || Hidden(go)) continue;
			foreach (Component c in go.GetComponents<Component>())
			{
				string shown = Shown(c);
				if (!string.IsNullOrEmpty(shown)) sb.AppendLine(go.name + ": " + shown);
			}
		}
		foreach (string label in GUI.labels) sb.AppendLine("label: " + label);
		return sb.ToString();
	}

	// What a menu hides by its zero scale: the screen leaves it out and a hand can't reach it.
	static bool Hidden(GameObject go) { return go.transform.lossyScale.x == 0f || go.transform.lossyScale.y == 0f; }

	// A text box that a UI2Box fills is shown under the box's name; a graphic faded out shows nothing.
	static string Shown(Component c)
	{
		if (c is Graphic && ((Graphic)c).color.a == 0f) return null;
		if (c is UI2Box && ((UI2Box)c).m_text_box != null && ((UI2Box)c).m_text_box.color.a == 0f) return null;
		if (c is UI2Box) return ((UI2Box)c).m_text_box != null ? ((UI2Box)c).m_text_box.text : ((UI2Box)c).m_text;
		if (c is TMP_Text && (c.GetComponentInParent<UI2Box>() == null || c.GetComponentInParent<UI2Box>().m_text_box != c)) return ((TMP_Text)c).text;
		if (c is Text) return ((Text)c).text;
		if (c is Image && ((Image)c).fillAmount < 1f) return "fill " + ((Image)c).fillAmount.ToString("0.##");
		if (c is Toggle) return "toggle " + (((Toggle)c).isOn ? "on" : "off");
		if (c is Slider) return "slider " + ((Slider)c).value.ToString("0.##");
		if (c is Dropdown) return "dropdown " + ((Dropdown)c).value + " of " + string.Join(" | ", ((Dropdown)c).options.ConvertAll(o => o.text));
		if (c is UI2UpgradeButton && ((UI2UpgradeButton)c).m_image.sprite != null) return "tab icon " + ((UI2UpgradeButton)c).m_image.sprite.name;
		// The world HUD's bars: how many of their blocks show the full colour.
		Graphic[] blocks = c is ShieldBar ? c.GetComponentsInChildren<ArcSegmentBox>() : c is HealthBar ? (Graphic[])c.GetComponentsInChildren<Image>() : null;
		Color full = c is ShieldBar ? ((ShieldBar)c).m_full_colour : c is HealthBar ? ((HealthBar)c).m_full_colour : Color.clear;
		if (blocks != null) return (c is ShieldBar ? "shield " : "health ") + Array.FindAll(blocks, b => b.color.r == full.r && b.color.g == full.g && b.color.b == full.b).Length + " of " + blocks.Length + " blocks lit";
		UI2BossHealthBox boss = c as UI2BossHealthBox;
		if (boss != null && boss.m_on_screen) return "boss health " + (boss.m_fast_fill_transform.sizeDelta.y / ((RectTransform)boss.transform).sizeDelta.y).ToString("0.##");
		if (c is UI2LowAmmoIndicator && ((UI2LowAmmoIndicator)c).m_base_image.color.a > 0f) return "low ammo warning";
		// A HUD box shows a saved human by its overlay, an incoming or killed one by its base's colour;
		// the gun's display by each icon's sprite.
		UI2HumanBox human = c as UI2HumanBox;
		if (human != null) return "human " + (human.m_overlay.color.a > human.m_collected_overlay_colour.a / 2f ? "saved" : Far(human.m_base.color, human.m_killed_base_colour) < Far(human.m_base.color, human.m_incoming_base_colour) ? "killed" : "incoming");
		if (c is Image && ((Image)c).sprite != null && c.GetComponentInParent<HumanDisplay>() != null) return "human " + ((Image)c).sprite.name;
		return null;
	}

	static float Far(Color a, Color b) { return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) + Mathf.Abs(a.a - b.a); }

	public static string Status()
	{
		var sb = new StringBuilder();
		sb.AppendLine("states:");
		if (StateMachine.TopState != null) StateTree(StateMachine.TopState, 1, sb);
		game g = game.Instance;
		if (g != null)
		{
			sb.AppendLine("level: " + (g.m_current_level != null ? g.m_current_level.m_id : "none") + (g.isPlaying ? " (playing)" : ""));
			sb.AppendLine("score: " + g.level_score + " game score: " + g.game_score + " combo multiplier: " + ComboMultiplier());
			enemy[] enemies = UnityEngine.Object.FindObjectsOfType<enemy>();
			sb.Append("enemies alive: " + enemies.Length);
			foreach (enemy e in enemies)
			{
				Vector3 p = Camera.main.WorldToScreenPoint(e.transform.position);
				sb.Append(" " + e.settings.type + "@" + Mathf.RoundToInt(p.x) + "," + Mathf.RoundToInt(p.y) + "[health " + e.health.ToString("0.##") + (e.settings.max_shield > 0f ? ", shield " + e.shield_level.ToString("0.##") : "") + "]");
			}
			sb.AppendLine();
		}
		gun gn = gun.instance;
		if (gn != null && gn.isActiveAndEnabled)
		{
			sb.AppendLine("gun: health " + gn.health + " shield " + gn.shield.ToString("0.##") + " weapon " + gn.current_weapon);
			foreach (WeaponType t in new[] { WeaponType.Blaster, WeaponType.Lightning, WeaponType.Beam })
			{
				float ammo, max;
				gn.GetAmmo(t, out ammo, out max);
				sb.AppendLine("  " + t + " ammo " + ammo.ToString("0.##") + " / " + max);
			}
		}
		if (ProfileManager.active_profile != null)
			sb.AppendLine("profile: " + ProfileManager.active_profile.user_name);
		sb.AppendLine("quality: " + QualitySettings.names[QualitySettings.GetQualityLevel()] + " large HUD: " + GameSettings.bLargeHud + " frame rate: " + Application.targetFrameRate);
		foreach (AudioSource a in UnityEngine.Object.FindObjectsOfType<AudioSource>())
			if (a.isPlaying)
				sb.AppendLine("sound: " + a.clip.name + " on " + (a.outputAudioMixerGroup != null ? a.outputAudioMixerGroup.name : "no group") + " pan " + a.panStereo.ToString("0.###"));
		return sb.ToString();
	}

	// The multiplier that the largest running combo has reached, by the combo levels' counts.
	static float ComboMultiplier()
	{
		ComboManager combo = UnityEngine.Object.FindObjectOfType<ComboManager>();
		float best = 1f;
		if (combo == null || combo.m_deaths == null) return best;
		var islands = new List<ComboManager.Island>(combo.m_finishing_islands);
		foreach (ComboManager.EnemyDeath death in combo.m_deaths) islands.Add(death.m_current_island);
		foreach (ComboManager.Island island in islands)
		{
			float count = 0f;
			foreach (ComboManager.EnemyDeath death in island.m_enemies ?? new List<ComboManager.EnemyDeath>()) count += death.m_multiplier;
			foreach (ComboLevel level in game.GameConfig.combo.levels)
				if (count >= level.enemy_count) best = Mathf.Max(best, level.multiplier);
		}
		return best;
	}

	static void StateTree(State s, int depth, StringBuilder sb)
	{
		sb.Append(' ', depth * 2).AppendLine(s.name + (s.IsInEnter() ? " [enter]" : s.IsInMain() ? " [main]" : s.IsInLeave() ? " [leave]" : ""));
		for (int i = 0; i < 4; ++i)
		{
			State sub = s.GetSubState(i);
			if (sub != null) StateTree(sub, depth + 1, sb);
		}
	}
}
