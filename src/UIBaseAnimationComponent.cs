/*
 * Gathers per-object animation data from this object and the target objects into m_elements,
 * through GetElement and IsRecursive, which derived classes override. ApplyToElements then hands
 * each stored element and a progress value t to ApplyTo. GatherElements must run before
 * ApplyToElements, which reads m_elements.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBaseAnimationComponent : MonoBehaviour {


	public GameObject[] m_targets;
	/// <summary>
	/// Holds whatever GetElement returns; the derived class's ApplyTo casts each entry back to its
	/// own type.
	/// </summary>
	public List<object> m_elements;

	public bool m_include_this = true;

	public void GatherElements() {
		m_elements = new List<object> ();

		
		if (m_include_this) {
			GatherElements(this.transform);
		}


		if (m_targets != null) {
			for (int i = 0; i < m_targets.Length; ++i) {
				if (m_targets [i] != null) {
					GatherElements (m_targets [i].transform);
				}
			}
		}
	}

	void GatherElements(Transform t)
	{
		// dont look into sub screens
		if (t.GetComponent<UIScreenAnimator>() != null)
		{
			// Stops at any transform that has a UIScreenAnimator, including this object's own
			// transform, so that transform and its whole subtree are skipped.
			return;
		}

		object obj = GetElement (t.gameObject);
		if (obj != null) {
			m_elements.Add(obj);
		}

		if (IsRecursive()) {
			
			for (int i = 0; i < t.childCount; ++i) {
				GatherElements(t.GetChild(i));
			}
		}
	}

	public void ApplyToElements(float t)
	{
		for (int i=0; i < m_elements.Count; ++i) {
			// Null entries are skipped; GetElement already filters out nulls when it is called
			// through GatherElements.
			if (m_elements[i] != null) {
				ApplyTo (m_elements[i], t);
			}
		}
	}

	public virtual bool IsRecursive() { return true; }

	public virtual object GetElement(GameObject obj) { return null; }
	public virtual void ApplyTo(object obj, float t) {}
}
