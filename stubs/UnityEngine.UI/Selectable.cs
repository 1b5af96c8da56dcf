// Stand-in for the Unity engine's UI module (UnityEngine.UI.Selectable, Button, ColorBlock,
// Navigation): keeps interactability, colours and navigation; the colour tint for the normal or
// disabled state is set at once on the target graphic. No pointer input reaches them; a button is
// clicked by invoking its onClick.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = new Color(1f, 1f, 1f, 1f),
					highlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
					pressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
					disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f),
					colorMultiplier = 1f,
					fadeDuration = 0.1f
				};
			}
		}
	}

	[Serializable]
	public struct Navigation
	{
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		public Mode mode;

		public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
	}

	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		[SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; OnSetProperty(); } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; OnSetProperty(); } }

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				EventSystem es = EventSystem.current;
				if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
				OnSetProperty();
			}
		}

		// Interactable, and no enabled CanvasGroup above it (up to one ignoring its parents) forbids it.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (g.enabled && !g.interactable) return false;
					if (g.ignoreParentGroups) stop = true;
				}
				if (stop) break;
			}
			return true;
		}

		protected override void Awake()
		{
			if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			OnSetProperty();
		}

		void OnSetProperty()
		{
			if (m_Transition != Transition.ColorTint || m_TargetGraphic == null) return;
			Color tint = IsInteractable() ? m_Colors.normalColor : m_Colors.disabledColor;
			// Always instant here; Unity tweens to the tint over colors.fadeDuration unless the
			// transition is instant.
			m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, 0f, true, true);
		}
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
	}
}
