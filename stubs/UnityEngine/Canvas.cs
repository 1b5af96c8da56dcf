// Stand-in for the Unity engine's UI, text and immediate-mode GUI types in the UnityEngine namespace:
// Canvas, CanvasGroup, CanvasRenderer, UIVertex, Font, the text generator, GUIStyle, GUI and GUILayout.
// They keep their state and draw nothing; a root canvas takes the screen's size; the text generator
// measures text with plain stand-in metrics; the GUI keeps the labels of the frame's OnGUI.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		// A canvas with none above it covers the screen.
		void Awake() { Update(); }

		void Update()
		{
			if (transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null)
				GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public bool interactable { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	// What a graphic hands on for drawing: its tint and material.
	public sealed class CanvasRenderer : Component
	{
		[NonSerialized] Color m_Color = Color.white;
		[NonSerialized] Material m_Material;
		[NonSerialized] Texture m_Texture;

		public void SetColor(Color color) { m_Color = color; }
		public Color GetColor() { return m_Color; }
		public void SetMaterial(Material material, Texture texture) { m_Material = material; m_Texture = texture; }
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color color;
		public Vector2 uv0;
		public Vector2 uv1;

		public static UIVertex simpleVert = new UIVertex
		{
			position = Vector3.zero,
			normal = new Vector3(0f, 0f, -1f),
			tangent = new Vector4(1f, 0f, 0f, -1f),
			color = Color.white,
			uv0 = Vector2.zero,
			uv1 = Vector2.zero
		};
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public sealed class Font : Object
	{
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public FontStyle fontStyle;
		public TextAnchor textAnchor;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize;
		public int resizeTextMaxSize;
		public VerticalWrapMode verticalOverflow;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
		public Vector2 pivot;
	}

	// Stand-in metrics: a character is half the font size wide, times the scale factor; rich text tags
	// take no room.
	public sealed class TextGenerator
	{
		static string[] Lines(string str, TextGenerationSettings settings)
		{
			str = str ?? "";
			if (settings.richText) str = Regex.Replace(str, "<[^>]*>", "");
			return str.Split('\n');
		}

		static float CharWidth(TextGenerationSettings settings) { return settings.fontSize * 0.5f * Scale(settings); }
		static float Scale(TextGenerationSettings settings) { return settings.scaleFactor > 0f ? settings.scaleFactor : 1f; }

		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			int longest = 0;
			foreach (string line in Lines(str, settings)) longest = Math.Max(longest, line.Length);
			return longest * CharWidth(settings);
		}
	}

	// ---- immediate-mode GUI: styles keep their settings, labels are kept until the next OnGUI ----

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public static class GUI
	{
		/// <summary>The texts of the labels drawn by the last frame's OnGUI.</summary>
		public static readonly System.Collections.Generic.List<string> labels = new System.Collections.Generic.List<string>();

		public static void Label(Rect position, string text, GUIStyle style) { labels.Add(text); }
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginVertical() { }
		public static void EndVertical() { }
		public static void Label(string text, GUIStyle style) { GUI.labels.Add(text); }
	}
}
