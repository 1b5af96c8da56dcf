using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Reveals the text captured at gather time character by character as the transition goes from 0 to
/// 1.
/// </summary>
public class UITextAppearAnimationComponent : UIBaseAnimationComponent {
 [Serializable]
 public class Element {
  public string m_text;
  public Text m_text_box;
 }
 public UITextAppearAnimationComponent() {}
 // parent sets input, and this class modifies values appropriately
 public override object GetElement(GameObject obj) {
  Text t = obj.GetComponent<Text>();
  if (t != null) {
   Element e = new Element();
   // The full text is stored once here; later ApplyTo calls overwrite the box with prefixes of it.
   e.m_text = t.text;
   e.m_text_box = t;
   return e;
  }
  return null;
 }
 // parent calls this, and the effect is the logic to show the text n% over time
 public override void ApplyTo(object obj, float t) {
  Element ele = (Element)obj;
  int l = ele.m_text.Length;
  // Rounded share of the characters; for example t = 0.5 on a 7-character text shows 4. t must
  // stay in 0..1 or Substring throws.
  int shown_l = (int)Mathf.Round(t * l);
  if (ele.m_text_box != null) {
   ele.m_text_box.text = ele.m_text.Substring(0, shown_l);
  }
 }
}
