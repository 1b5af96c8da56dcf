/*
 * Debug menu entry for a button variable: it shows the path's last segment and, when clicked,
 * calls the variable's callback with the variable.
 */
using UnityEngine;
using UnityEngine.UI;

public class debugbutton : debugnode
{
	public GameObject namebox;

	public override void SetVariable(debugmanager.DebugVariable v)
	{
		base.SetVariable (v);
		namebox.GetComponent<Text>().text = GetTitle();
	}

	public void OnClick()
	{
		if (variable.onclick != null)
		{
			variable.onclick(variable);
		}
	}

}
