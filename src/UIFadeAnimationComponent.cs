/*
 * Fades graphics by scaling the alpha of each one's original colour by the animation value t.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFadeAnimationComponent : UIBaseAnimationComponent {

	[System.Serializable]
	public class Element {
		
		public Color initial_color;
		public Graphic graphic;
	};
	
	public override object GetElement(GameObject obj) {
		
		Graphic g = obj.GetComponent<Graphic>();
		if (g != null) {
			Element e = new Element();
			// The whole colour is captured, and ApplyTo restores its RGB on every call.
			e.initial_color = g.color;
			e.graphic = g;
			return e;
		}
		
		return null;
	}
	
	public override void ApplyTo(object obj, float t) {
		
		Element e = (Element)obj;
		
		Color c = e.initial_color;
		// t = 0.5 with an original alpha of 0.8 gives 0.4; t = 1 restores the original.
		c.a *= t;
		
		if (e.graphic != null) {
			e.graphic.color = c;
		}
	}
}
