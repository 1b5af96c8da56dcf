/*
 * Opens the template named m_menu_name as a substate of the State found from this button's
 * transform upward.
 */
using UnityEngine;

public class UI2OpenSubMenuButton : MonoBehaviour
{
	public string m_menu_name;

	public void OnClick()
	{
		State menu_state = Utils.FindParentWithComponent<State>(transform);
		State sub_state = menu_state.SpawnSubState(UI2Manager.GetMenu(m_menu_name), 0, false);
	}

}
