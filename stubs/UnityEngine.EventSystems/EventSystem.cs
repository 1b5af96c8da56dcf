// Stand-in for the Unity engine's event system (UnityEngine.EventSystems): UIBehaviour, the base of the
// UI components, and EventSystem, which keeps the selected object. No pointer or key input is routed
// to the UI; whether the pointer is over the UI is a setting of the stand-in.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		/// <summary>Stand-in harness: what IsPointerOverGameObject answers, set by the start program or a test.</summary>
		public static bool pointerOverUI;

		[NonSerialized] GameObject m_CurrentSelected;

		// The first enabled event system, as in the engine.
		public static EventSystem current
		{
			get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
			set
			{
				if (s_Systems.Remove(value)) s_Systems.Insert(0, value);
			}
		}

		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

		// The first active input module on this object.
		public BaseInputModule currentInputModule
		{
			get
			{
				foreach (BaseInputModule m in GetComponents<BaseInputModule>())
					if (m.IsActive()) return m;
				return null;
			}
		}

		public void SetSelectedGameObject(GameObject selected) { m_CurrentSelected = selected; }

		public bool IsPointerOverGameObject() { return pointerOverUI; }
		public bool IsPointerOverGameObject(int pointerId) { return pointerOverUI; }

		protected override void OnEnable()
		{
			base.OnEnable();
			s_Systems.Add(this);
		}

		protected override void OnDisable()
		{
			s_Systems.Remove(this);
			base.OnDisable();
		}
	}

	public abstract class BaseInputModule : UIBehaviour { }
	public class StandaloneInputModule : BaseInputModule { }
	public class TouchInputModule : BaseInputModule { }
}
