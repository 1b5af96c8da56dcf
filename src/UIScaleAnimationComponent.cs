/*
 * Scales each gathered transform's original local scale by the animation value t, on the axes that
 * are enabled, and handles each object but not its children.
 */
using UnityEngine;

public class UIScaleAnimationComponent : UIBaseAnimationComponent {
	
	[System.Serializable]
	public class Element {
		
		public Vector3 initial_scale;
		public Transform transform;
	};

	public bool m_scale_x = true;
	public bool m_scale_y = true;
	public bool m_scale_z = true;
	
	public override bool IsRecursive() { return false; } // layouts can have children

	public override object GetElement(GameObject obj) {
		
		// Every object yields an element, so each gathered transform is scaled.
		Element e = new Element();
		e.initial_scale = obj.transform.localScale;
		e.transform = obj.transform;

		return e;
	}
	
	public override void ApplyTo(object obj, float t) {
		
		Element e = (Element)obj;
		
		// The original scale (2, 2, 1) with t = 0.5 and only x and y enabled gives (1, 1, 1).
		Vector3 c = e.initial_scale;

		if (m_scale_x)
		{
			c.x *= t;
		}

		if (m_scale_y)
		{
			c.y *= t;
		}

		if (m_scale_z)
		{
			c.z *= t;
		}
		
		if (e.transform != null) {
			e.transform.localScale = c;
		}
	}
}
