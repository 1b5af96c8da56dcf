// Stand-in for the Unity engine's Time and Input. Time runs on the frame loop's clock (Engine.cs), so
// runs repeat exactly; Input holds the touches and keys that the start program or a test sets for
// the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		static float s_time, s_unscaled_time, s_fixed_time, s_delta, s_unscaled_delta;
		static bool s_in_fixed;
		static int s_frame_count;

		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		public static float time { get { return s_in_fixed ? s_fixed_time : s_time; } }
		public static float deltaTime { get { return s_in_fixed ? fixedDeltaTime : s_delta; } }
		public static float unscaledDeltaTime { get { return s_unscaled_delta; } }
		public static int frameCount { get { return s_frame_count; } }
		/// <summary>
		/// This adds up the frames' unscaled steps, so it changes only at BeginFrame and stays
		/// fixed within a frame, unlike Unity, where it reads the real clock and grows during a
		/// frame.
		/// </summary>
		public static float realtimeSinceStartup { get { return s_unscaled_time; } }

		internal static void ResetClock()
		{
			s_time = s_unscaled_time = s_fixed_time = s_delta = s_unscaled_delta = 0f;
			s_frame_count = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			s_in_fixed = false;
		}

		internal static void BeginFrame(float unscaled)
		{
			s_unscaled_delta = unscaled;
			s_unscaled_time += unscaled;
			s_delta = Math.Min(unscaled, 0.3333333f) * timeScale;
			s_time += s_delta;
		}

		internal static void BeginFixedStep() { s_in_fixed = true; s_fixed_time += fixedDeltaTime; }
		internal static void EndFixedStep() { s_in_fixed = false; }
		internal static void EndFrame() { s_frame_count++; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static Touch[] s_touches = new Touch[0];
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_next_held = new HashSet<KeyCode>();
		static readonly List<Touch> s_next_touches = new List<Touch>();

		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
		public static int touchCount { get { return s_touches.Length; } }

		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }

		/// <summary>Stand-in harness: the keys held during the next frame.</summary>
		public static void SetKey(KeyCode key, bool held)
		{
			if (held) s_next_held.Add(key); else s_next_held.Remove(key);
		}

		/// <summary>Stand-in harness: the touches of the next frame (their phases as given).</summary>
		public static void SetTouches(params Touch[] next)
		{
			s_next_touches.Clear();
			s_next_touches.AddRange(next);
		}

		internal static void BeginFrame()
		{
			s_down.Clear();
			foreach (KeyCode k in s_next_held) if (!s_held.Contains(k)) s_down.Add(k);
			s_held.Clear();
			s_held.UnionWith(s_next_held);
			s_touches = s_next_touches.ToArray();
		}

		internal static void ResetState()
		{
			s_held.Clear(); s_down.Clear(); s_next_held.Clear(); s_next_touches.Clear();
			s_touches = new Touch[0];
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogFormat(string format, params object[] args) { Console.WriteLine(string.Format(format, args)); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		/// <summary>
		/// Both DrawLine overloads do nothing here, unlike Unity, which draws the line in the Scene
		/// view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	// ---- attributes the scripts carry; they change nothing here but SerializeField and RequireComponent ----

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	/// <summary>
	/// The menu name is dropped here, while Unity's attribute keeps it in its componentMenu
	/// property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
