/*
 * Opens its target panel when clicked. Its title is the panel name after the last underscore, so
 * Panel_a_b shows b.
 */
using UnityEngine;
using UnityEngine.UI;

public class debugpanelbutton : MonoBehaviour
{

   public GameObject target_panel;
   public Text       title;
   // Use this for initialization
   void Start ()
   {
      title.text = target_panel.name.Substring (target_panel.name.LastIndexOf("_") + 1);
   }

   public void OnClick()
   {
      debugmanager.SetActivePanel (target_panel);
   }
}
