/*
 * Pops up a pooled message box State with a title and one, two or three buttons, and reports the
 * pressed button through a callback. Each Show overload allocates the prefab from
 * game.Instance.ui_objects, fills the texts, stores the callback, and shows only the buttons it
 * uses by toggling each label's parent object. A click passes the button index to the callback and
 * then leaves. Leaving finishes once the screen animator's transition reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MessageBoxUI :State {
	
	public delegate void MessageBoxComplete(int result);
	
	public Text m_title;
	/// <summary>
	/// Button labels in index order 0 to 2; this index is the value given to the callback. Every
	/// Show overload touches all three entries.
	/// </summary>
	public Text[] m_buttons;
	
	MessageBoxComplete m_callback;
	
	public static GameObject Show(string title_text, string button0_text, MessageBoxComplete callback) 
	{
		GameObject msgbox = Pools.Alloc(game.Instance.ui_objects.messageboxui, Pools.AllocFlags.ACTIVATE);
		
		MessageBoxUI msg = msgbox.GetComponent<MessageBoxUI>();
		
		msg.m_title.text = title_text;
		msg.m_buttons[0].text = button0_text;
		msg.m_callback = callback;
		
		// The button's parent object is toggled, so unused buttons vanish entirely rather than
		// just losing their text.
		msg.m_buttons[0].transform.parent.gameObject.SetActive(true);
		msg.m_buttons[1].transform.parent.gameObject.SetActive(false);
		msg.m_buttons[2].transform.parent.gameObject.SetActive(false);
		
		return msgbox;
	}
	
	public static GameObject Show(string title_text, string button0_text, string button1_text, MessageBoxComplete callback)
	{
		
		GameObject msgbox = Pools.Alloc(game.Instance.ui_objects.messageboxui, Pools.AllocFlags.ACTIVATE);
		
		MessageBoxUI msg = msgbox.GetComponent<MessageBoxUI>();
		
		msg.m_title.text = title_text;
		msg.m_buttons[0].text = button0_text;
		msg.m_buttons[1].text = button1_text;
		msg.m_callback = callback;
		
		msg.m_buttons[0].transform.parent.gameObject.SetActive(true);
		msg.m_buttons[1].transform.parent.gameObject.SetActive(true);
		msg.m_buttons[2].transform.parent.gameObject.SetActive(false);	
		
		return msgbox;
	}
	
	public static GameObject Show(string title_text, string button0_text, string button1_text, string button2_text, MessageBoxComplete callback)
	{
		GameObject msgbox = Pools.Alloc(game.Instance.ui_objects.messageboxui, Pools.AllocFlags.ACTIVATE);
		
		MessageBoxUI msg = msgbox.GetComponent<MessageBoxUI>();
		
		msg.m_title.text = title_text;
		msg.m_buttons[0].text = button0_text;
		msg.m_buttons[1].text = button1_text;
		msg.m_buttons[2].text = button2_text;
		msg.m_callback = callback;
		
		msg.m_buttons[0].transform.parent.gameObject.SetActive(true);
		msg.m_buttons[1].transform.parent.gameObject.SetActive(true);
		msg.m_buttons[2].transform.parent.gameObject.SetActive(true);
		
		return msgbox;
	}
	
	public static GameObject ShowQuit(MessageBoxComplete callback)
	{
		string[] QuestionStrings = new string[]
		{
			"Quit? Really?"
			,	"Quitting Already?"
			,	"You're not a quitter are you?"
			,	"Giving up so soon?"
			,	"Can't take it any more?"
			,	"Too much awesome?"
		};
		
		// The int overload of Random.Range excludes the upper bound, so any of the six questions
		// can be picked; Yes is index 0 and No is index 1.
		return Show(QuestionStrings[Random.Range(0,QuestionStrings.Length)], "Yes", "No", callback);
	}
	
	public void OnClicked(int i)
	{
		// The callback is invoked without a check before Leave, so every Show caller passes one.
		m_callback(i);
		Leave();
	}
	
	public override void OnEnterBegin()
	{
		UIScreenAnimator.OpenScreen(this);
	}
	
	public override void OnLeaveBegin()
	{
		UIScreenAnimator.CloseScreen(this);
	}
	
	public override Result OnLeave()
	{
		// The state keeps leaving until the close animation's transition is exactly zero.
		return GetComponent<UIScreenAnimator>().m_transition == 0.0f ? Result.Finished : Result.Continue;
	}
}
