/*
 * A menu state that pushes itself onto UI2Manager's stack when entered and pops itself when left,
 * sending OnMenuOpen and OnMenuClose to the other components on its GameObject. While it has a
 * substate, it scales itself to zero so that only the child menu shows.
 */
using UnityEngine;
using UnityEngine.Events;

public class UI2MenuComponent : State
{
	public bool m_dont_show_on_ios = false;
	public bool m_show_back_button = true;
	public bool m_show_prototype_message = true;

	public UnityEvent OnBackButtonClicked = new UnityEvent();

	private void Start()
	{
		m_show_back_button = false;
	}

	public override void OnEnterBegin()
	{
		UI2Manager.OnMenuOpen(this);
		SendMessage("OnMenuOpen", SendMessageOptions.DontRequireReceiver);
	}
	
	public override Result OnMain()
	{
        if( HasSubState() )
        {
            transform.localScale = Vector3.zero;
        }
        else
        {
            transform.localScale = Vector3.one;
        }
        
		return Result.Continue;
	}

	public override void OnLeaveEnd()
	{
		SendMessage("OnMenuClose", SendMessageOptions.DontRequireReceiver);
		UI2Manager.OnMenuClose(this);
	}
}
