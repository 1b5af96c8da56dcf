// The start: a console program that does the engine's part. It sets up the stand-in, builds the
// game's scene (Scenes.cs), runs the frame loop and reads commands from standard input, one a line:
//   frames N            run N frames
//   touch X Y [N]       a finger at screen pixel X,Y held for N frames, then lifted
//   key NAME            a KeyCode pressed for one frame
//   click OBJECT METHOD [NUMBER]  call METHOD on the active object named OBJECT, as a button's or
//                       slider's listener does
//   status              the state tree, level, score, enemies (with their screen pixels) and gun
//   quit                (the end of input quits too)
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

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

	// Runs one command; false to quit.
	public static bool Run(string[] w)
	{
		switch (w[0])
		{
			case "frames":
				Engine.Frames(w.Length > 1 ? int.Parse(w[1]) : 1);
				break;
			case "touch":
				Touch(float.Parse(w[1]), float.Parse(w[2]), w.Length > 3 ? int.Parse(w[3]) : 1);
				break;
			case "key":
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), true);
				Engine.Frame();
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), false);
				break;
			case "click":
				Console.WriteLine(Click(w[1], w.Length > 2 ? w[2] : "OnClick", w.Length > 3 ? (object)float.Parse(w[3]) : null) ? "clicked " + w[1] : "no active object " + w[1] + " with " + (w.Length > 2 ? w[2] : "OnClick"));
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

	public static void Touch(float x, float y, int frames)
	{
		var t = new UnityEngine.Touch { fingerId = 0, position = new Vector2(x, y), tapCount = 1 };
		for (int i = 0; i < frames; ++i)
		{
			t.phase = i == 0 ? TouchPhase.Began : TouchPhase.Stationary;
			Input.SetTouches(t);
			Engine.Frame();
		}
		t.phase = TouchPhase.Ended;
		Input.SetTouches(t);
		Engine.Frame();
		Input.SetTouches();
	}

	public static bool Click(string obj, string method, object arg = null)
	{
		Engine.RunStarts();
		foreach (GameObject go in Engine.SceneObjects())
		{
			if (go.name != obj || !go.activeInHierarchy) continue;
			foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
				if (Engine.CallMessage(c, method, arg)) return true;
		}
		return false;
	}

	public static string Status()
	{
		var sb = new StringBuilder();
		sb.AppendLine("states:");
		if (StateMachine.TopState != null) StateTree(StateMachine.TopState, 1, sb);
		game g = game.Instance;
		if (g != null)
		{
			sb.AppendLine("level: " + (g.m_current_level != null ? g.m_current_level.m_id : "none") + (g.isPlaying ? " (playing)" : ""));
			sb.AppendLine("score: " + g.level_score + " game score: " + g.game_score + " multiplier: " + g.multiplier);
			enemy[] enemies = UnityEngine.Object.FindObjectsOfType<enemy>();
			sb.Append("enemies alive: " + enemies.Length);
			foreach (enemy e in enemies)
			{
				Vector3 p = Camera.main.WorldToScreenPoint(e.transform.position);
				sb.Append(" " + e.settings.type + "@" + Mathf.RoundToInt(p.x) + "," + Mathf.RoundToInt(p.y));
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
		return sb.ToString();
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
