/*
 * Places one pooled UI object per tech-tree node under this transform and records which object
 * stands for which node. It then builds the connecting line list for a UILines component.
 * Repopulate frees the existing children, allocates a prefab instance per node and positions it
 * with CalcNodePosition. It raises the register event for each node so listeners can set fields
 * such as m_unlocked before RebuildLines reads them. RepositionObjects does nothing until
 * Repopulate has filled m_objects.
 */
using UnityEngine;
using UnityEngine.Events;

using System.Linq;
using System.Collections.Generic;

public class UI2TechTreePanelPopulator : MonoBehaviour 
{
	// Types
	public class TransformPositionEventArg
	{
		public Vector2 m_position;
	}

	// Event delegate type
	[System.Serializable]
	public class RegisterNodeEvent : UnityEvent<ObjectNode> {}

	// Event handler type
	[System.Serializable]
	public class TransformPositionEvent : UnityEvent<TransformPositionEventArg> {}

	// Inspector
	public UILines     m_lines;
	public TechTree    m_tech_tree;
	public GameObject  m_prefab;
	public Vector2     m_origin            = Vector2.zero;                  // Panel origin
	public Vector2     m_scale             = Vector2.one;                   // Panel scale
	public bool        m_centre_pivots     = true;                          // Whether to use centre-pivots or rectangle-sided pivots for line drawing
	public Color       m_locked_line_colour    = Color.white;
	public Color       m_unlocked_line_colour  = Color.white;
	public RegisterNodeEvent    m_register_node_event;                      // Event Handler with delegate type RegisterNodeEvent
	public TransformPositionEvent   m_transform_event;                      // Event Handler with delegate type TransformPositionEvent

	// Fields
	[System.Serializable]
	public class ObjectNode
	{
		public GameObject   m_object;
		public TechTreeNode m_node;
		public bool         m_unlocked;
	}

	[System.NonSerialized]
	public ObjectNode[] m_objects;

	// Methods
	public void
	Start()
	{
		Repopulate();
	}

	// Delegate invocation functions
	void
	CallRegisterNode(ObjectNode object_node)
	{
		if (m_register_node_event != null)
		{
			m_register_node_event.Invoke(object_node);
		}
	}

	/// <summary>
	/// Listeners edit the shared argument in place, and whatever position it holds after they run
	/// is returned. With no event, or no listeners attached, the position passes through unchanged.
	/// </summary>
	Vector2
	CallTransformPosition(Vector2 pos)
	{
		if (m_transform_event != null)
		{
			TransformPositionEventArg arg = new TransformPositionEventArg();
			arg.m_position = pos;
			m_transform_event.Invoke(arg);
			return arg.m_position;
		}
		else
		{
			return pos;
		}
	}

	/// <summary>
	/// The transform hook runs first, then per-axis scale, then origin subtraction. A centre of
	/// (100, 40) left unchanged by the hook, with scale (2, 1) and origin (50, 0), gives (150, 40).
	/// </summary>
	public Vector2
	CalcNodePosition( TechTreeNode node )
	{
		Vector2 pos = CallTransformPosition( node.m_editor_rect.center );
		pos.x *= m_scale.x;
		pos.y *= m_scale.y;
		pos -= m_origin;
		return pos;
	}

	public void
	Repopulate()
	{
		// Destroy all children
		Transform[] children = new Transform[transform.childCount];
		for(int i = 0; i < children.Length; ++i)
		{
			children[i] = transform.GetChild(i);
		}

		for(int i = 0; i < children.Length; ++i)
		{
			// In edit mode the objects are destroyed immediately rather than returned to the pool.
			if (Application.isPlaying)
			{
				Pools.Free(children[i].gameObject);
			}
			else
			{
				Object.DestroyImmediate(children[i].gameObject);
			}
		}

		// Create new children
		m_objects = new ObjectNode[m_tech_tree.m_nodes.Count];
		for(int i = 0; i < m_objects.Length; ++i)
		{
			GameObject go = Pools.Alloc(m_prefab, Pools.AllocFlags.ACTIVATE);
			go.transform.SetParent(transform, false);
			go.transform.localPosition = CalcNodePosition(m_tech_tree.m_nodes[i]);

			ObjectNode object_node = new ObjectNode();
			object_node.m_node = m_tech_tree.m_nodes[i];
			object_node.m_object = go;
			m_objects[i] = object_node;

			// Each node is registered right after it is stored, and RebuildLines runs only once
			// every node is registered, so line colours see the flags that listeners set.
			CallRegisterNode( object_node );
		}

		RebuildLines();
	}

	public void
	RepositionObjects()
	{
		if (m_objects != null)
		{
			// Reposition children
			foreach(ObjectNode obj_node in m_objects)
			{
				obj_node.m_object.transform.localPosition = CalcNodePosition(obj_node.m_node);
			}

			RebuildLines();
		}
	}

	ObjectNode
	FindObjectNode(TechTreeNode n)
	{
		if (m_objects != null)
		{
			// Each lookup scans the whole array by reference, so RebuildLines scans once per
			// output link.
			return m_objects.FirstOrDefault(a => a.m_node == n);
		}

		return null;
	}

	public void
	RebuildLines()
	{
		List<UILines.Line> l = new List<UILines.Line>();
		if (m_objects != null)
		{
			foreach(ObjectNode obj_node in m_objects)
			{
				foreach(TechTreeNode n in obj_node.m_node.m_outputs)
				{
					ObjectNode output_node = FindObjectNode(n);
		
					UILines.Line line = new UILines.Line();
					// Centre pivots join rectangle centres. Otherwise the line runs from the
					// source's right-middle (1, 0.5) to the output's left-middle (0, 0.5) in
					// normalised rect coordinates.
					if (m_centre_pivots)
					{
						line.m_start_pivot = Vector2.one * 0.5f;
						line.m_end_pivot = Vector2.one * 0.5f;
					}
					else
					{
						line.m_start_pivot = new Vector2(1.0f, 0.5f);
						line.m_end_pivot = new Vector2(0.0f, 0.5f);
					}
					line.m_start_rect = obj_node.m_object.GetComponent<RectTransform>();
					line.m_end_rect = output_node.m_object.GetComponent<RectTransform>();
					
					// Line colour follows the output node's unlocked flag, not the source node's.
					line.m_color = output_node.m_unlocked ? m_unlocked_line_colour : m_locked_line_colour;
		
					l.Add(line);
				}
			}

			m_lines.lines = l.ToArray();
		}
		else
		{
			m_lines.lines = new UILines.Line[0];
		}
	}
}
