/*
 * Binds a Toggle to a debug variable; it starts from the property's value, and each change is
 * written back through debugmanager.OnValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class debugtoggle : debugnode
{
   public GameObject namebox;
   public GameObject toggle;

	public void OnValueChanged(bool new_val)
   {
		debugmanager.OnValueChanged(variable);
   }

   public override void SetVariable(debugmanager.DebugVariable v)
   {
      base.SetVariable (v);
      namebox.GetComponent<Text>().text = GetTitle();
		
		// Unboxed as bool, so the property must be bool; debugmanager creates this node only for
		// such properties.
		toggle.GetComponent<Toggle>().isOn = (bool)v.prop.GetValue(v.target, null);
   }

   public override object GetValue ()
   {
      return toggle.GetComponent<Toggle>().isOn;
   }

}
