// Stand-in for the Unity engine's UI module layout components (UnityEngine.UI.LayoutGroup and its
// kinds, ContentSizeFitter, LayoutElement): they keep their settings and report
// their preferred size from their active children; children are not moved and nothing is resized.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		protected RectTransform rectTransform { get { return transform as RectTransform; } }

		public virtual float preferredWidth { get { return GetPreferred(0); } }
		public virtual float preferredHeight { get { return GetPreferred(1); } }

		protected abstract float GetPreferred(int axis);

		// The active children that take part in the layout.
		protected List<Transform> LayoutChildren()
		{
			var list = new List<Transform>();
			foreach (Transform child in transform)
			{
				if (!child.gameObject.activeInHierarchy) continue;
				LayoutElement e = child.GetComponent<LayoutElement>();
				if (e != null && e.enabled && e.ignoreLayout) continue;
				list.Add(child);
			}
			return list;
		}

		// A child's size along an axis: its LayoutElement's preferred size if set, else its rect's.
		protected static float ChildSize(Transform child, int axis)
		{
			LayoutElement e = child.GetComponent<LayoutElement>();
			float pref = e != null && e.enabled ? (axis == 0 ? e.preferredWidth : e.preferredHeight) : -1f;
			if (pref >= 0f) return pref;
			RectTransform rt = child as RectTransform;
			return rt != null ? rt.rect.size[axis] : 0f;
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;

		// Along the layout axis the children's sizes and the spacing add up; across it the largest counts.
		protected float GetPreferred(int axis, bool isVertical)
		{
			List<Transform> children = LayoutChildren();
			float total = 0f;
			bool along = (axis == 1) == isVertical;
			foreach (Transform c in children)
				total = along ? total + ChildSize(c, axis) : Math.Max(total, ChildSize(c, axis));
			if (along && children.Count > 1) total += m_Spacing * (children.Count - 1);
			return total;
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override float GetPreferred(int axis) { return GetPreferred(axis, true); }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

		[SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		[SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] protected int m_ConstraintCount = 2;

		// Columns: as the constraint says, else about the square root of the count. Rows: as the
		// constraint says, else as many as the cells that fit across the current width need.
		protected override float GetPreferred(int axis)
		{
			int count = LayoutChildren().Count;
			int cells;
			if (axis == 0)
			{
				if (m_Constraint == Constraint.FixedColumnCount) cells = m_ConstraintCount;
				else if (m_Constraint == Constraint.FixedRowCount) cells = Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
				else cells = Mathf.CeilToInt(Mathf.Sqrt(count));
			}
			else
			{
				if (m_Constraint == Constraint.FixedColumnCount) cells = Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
				else if (m_Constraint == Constraint.FixedRowCount) cells = m_ConstraintCount;
				else
				{
					RectTransform rt = rectTransform;
					float width = rt != null ? rt.rect.width : 0f;
					int across = Math.Max(1, Mathf.FloorToInt((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
					cells = Mathf.CeilToInt(count / (float)across);
				}
			}
			return (m_CellSize[axis] + m_Spacing[axis]) * cells - m_Spacing[axis];
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_PreferredWidth = -1f;
		[SerializeField] float m_PreferredHeight = -1f;

		public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
	}
}
