/*
 * Scales the alpha of every Text and Image on this object, on the target objects, and on all of
 * their descendants by one factor, reapplied each frame. Awake records each graphic's starting
 * colour so that the factor always works from the original alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIAlpha : MonoBehaviour {

	[System.Serializable]
	public struct Element
	{
		/// <summary>
		/// The colour captured in Awake; only its alpha is used afterward.
		/// </summary>
		public Color initial_color;
		public Graphic graphic;
	};

	public List<Element> elements;

	public GameObject[] targets;
	
	public bool include_this = true;
	public float alpha = 1.0f;

	void Awake () {

		elements = new List<Element> ();

		if (include_this)
		{
			// An object that is reachable both from this transform and from a target is added
			// twice.
			GatherUIElements (this.transform);
		}

		if (targets != null) {
			for (int i = 0; i < targets.Length; ++i)
			{
				if (targets[i] != null)
				{
					GatherUIElements (targets[i].transform);
				}
			}
		}
		ApplyAlpha ();
	}

	void GatherUIElements(Transform t)
	{
		Text text = t.GetComponent<Text> ();
		if (text != null) {

			Element e = new Element();
			e.initial_color = text.color;
			e.graphic = text;
			elements.Add (e);
		}


		Image image = t.GetComponent<Image> ();
		if (image != null) {
			
			Element e = new Element();
			e.initial_color = image.color;
			e.graphic = image;
			elements.Add (e);
		}
		
		// Recurses through every descendant, with no depth limit.
		for (int i = 0; i < t.childCount; ++i) {
			GatherUIElements(t.GetChild(i));
		}
	}

	void Update () {
		ApplyAlpha();
	}

	void ApplyAlpha()
	{
		for (int i=0; i < elements.Count;++i)
		{
			Color c = elements[i].graphic.color;
			// Only the alpha is derived: an initial alpha of 0.8 with alpha = 0.5 gives 0.4, while
			// the RGB stays whatever the graphic currently has.
			c.a = elements[i].initial_color.a * alpha;
			elements[i].graphic.color = c;
		}
	}
}
