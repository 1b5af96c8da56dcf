// Stand-in for the Unity engine's UI module (UnityEngine.UI.ScrollRect): the normalized scroll
// positions are worked out from where the content lies in the view and move the content when set.
// Nothing scrolls by itself.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[NonSerialized] Vector2 m_Velocity;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }

		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(0, value); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(1, value); } }

		RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

		// The view's and the content's extents along an axis, in the view's space.
		bool Extents(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
		{
			viewMin = viewSize = contentMin = contentSize = 0f;
			RectTransform view = viewRect;
			if (m_Content == null || view == null) return false;
			Rect vr = view.rect;
			viewMin = axis == 0 ? vr.xMin : vr.yMin;
			viewSize = axis == 0 ? vr.width : vr.height;
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			float min = float.MaxValue, max = float.MinValue;
			foreach (Vector3 c in corners)
			{
				float p = view.InverseTransformPoint(c)[axis];
				min = Math.Min(min, p);
				max = Math.Max(max, p);
			}
			contentMin = min;
			contentSize = max - min;
			return true;
		}

		float GetNormalized(int axis)
		{
			float viewMin, viewSize, contentMin, contentSize;
			if (!Extents(axis, out viewMin, out viewSize, out contentMin, out contentSize)) return 0f;
			if (contentSize <= viewSize) return viewMin > contentMin ? 1f : 0f;
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		void SetNormalized(int axis, float value)
		{
			float viewMin, viewSize, contentMin, contentSize;
			if (!Extents(axis, out viewMin, out viewSize, out contentMin, out contentSize)) return;
			float delta = viewMin - value * (contentSize - viewSize) - contentMin;
			if (Math.Abs(delta) <= 0.01f) return;
			Vector2 pos = m_Content.anchoredPosition;
			pos[axis] += delta;
			m_Content.anchoredPosition = pos;
			m_Velocity[axis] = 0f;
		}
	}
}
