/*
 * Binds a Slider to a debug variable; it starts from the property's value, and each change is
 * written back through debugmanager.OnValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class debugslider : debugnode
{
   public GameObject namebox;
   public GameObject slider;

	public void OnValueChanged(bool new_val)
   {
      debugmanager.OnValueChanged (variable);
   }

   public override void SetVariable(debugmanager.DebugVariable v)
   {
      base.SetVariable (v);
      namebox.GetComponent<Text>().text = GetTitle();
		
      // The boxed property value is unboxed as float, so the property must be of type float.
      slider.GetComponent<Slider>().value = (float)v.prop.GetValue(v.target, null);
   }

   public override object GetValue ()
   {
      return slider.GetComponent<Slider>().value;
   }

}
