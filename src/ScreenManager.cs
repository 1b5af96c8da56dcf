/*
 * Keeps at most one UI panel open and moves the UI selection along with it. OpenPanel activates a
 * panel, brings it to the front, closes the previous one, and selects its first usable control.
 * CloseCurrent marks the panel closed, restores the earlier selection, and starts a global
 * coroutine that deactivates the panel once its close animation ends. Every helper handles panels
 * driven either by a UIScreenAnimator or by an Animator with an Open bool and a Closed state. Init
 * must run first so the parameter hash is set.
 */
using UnityEngine;
using UnityEngine.Events;

using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

public static class ScreenManager
{
	public static GameObject initiallyOpen;	// Set this to the panel you want to be initially opened
	
	static GameObject                     m_Open; // The currently open panel (or null if no panel is open)
	/// <summary>
	/// Hash of the Open Animator parameter; it stays unset until Init runs.
	/// </summary>
	static int                            m_OpenParameterId;	
	const string                          k_OpenTransitionName = "Open";	
	const string                          k_ClosedStateName = "Closed";
	
	static GameObject m_PreviouslySelected;	
	
	public static void Init()
	{		
		m_OpenParameterId = Animator.StringToHash (k_OpenTransitionName);
		
		if(initiallyOpen == null)
		{
			return;
		}
		
		OpenPanel(initiallyOpen);
	}
	
	static void SetOpen(GameObject anim, bool val)
	{
		UIScreenAnimator screen_animator = anim.GetComponent<UIScreenAnimator>();
		if(screen_animator != null)
		{
			screen_animator.m_is_open = val;
		}
		else
		{
			anim.GetComponent<Animator> ().SetBool (m_OpenParameterId, val);
		}
	}
	
	static bool GetOpen(GameObject anim)
	{
		UIScreenAnimator screen_animator = anim.GetComponent<UIScreenAnimator>();
		if(screen_animator != null)
		{
			return screen_animator.m_is_open ;
		}
		else
		{
			return anim.GetComponent<Animator> ().GetBool (m_OpenParameterId);
		}
	}
	
	static bool IsClosed(GameObject anim)
	{
		UIScreenAnimator screen_animator = anim.GetComponent<UIScreenAnimator>();
		if(screen_animator != null)
		{
			// Closed means not open and the transition at exactly zero.
			return ( !screen_animator.m_is_open && screen_animator.m_transition == 0f );
		}
		else
		{
		    Animator animator = anim.GetComponent<Animator> ();
			
		    if (!animator.IsInTransition (0)) 
		    {
		        // An Animator panel counts as closed only when layer 0 is not blending and sits in
		        // the Closed state.
		        return animator.GetCurrentAnimatorStateInfo (0).IsName( k_ClosedStateName );
		    }
		    
		    return false;
		}
	}
	
	public static void OpenPanel(GameObject anim)
	{
		if (m_Open == anim)
			return;
			
			
		anim.SetActive (true);
		// The selection is read before CloseCurrent, which restores an older selection that would
		// otherwise be saved instead.
		GameObject go = EventSystem.current.currentSelectedGameObject;
		anim.transform.SetAsLastSibling ();
		CloseCurrent ();

		m_PreviouslySelected = go; 

		m_Open = anim;
		SetOpen (m_Open, true);

		GameObject selected = FindFirstEnabledSelectable(anim);

		SetSelected(selected);
	}
	
	static GameObject FindFirstEnabledSelectable (GameObject gameObject)
	{
		GameObject go = null;
		// Inactive children are searched too, but only the first active and interactable one is
		// taken; if none qualifies, the result is null.
		var selectables = gameObject.GetComponentsInChildren<Selectable> (true);
		foreach (var selectable in selectables) 
		{
			if (selectable.IsActive () && selectable.IsInteractable ()) 
			{
				go = selectable.gameObject;
				break;
			}
		}
		return go;
	}
	
	public static void CloseCurrent()
	{
		if (m_Open == null)
			return;
				
		SetOpen (m_Open, false);
		
		SetSelected (m_PreviouslySelected);
		
		game.StartGlobalCoroutine(DisablePanelDeleyed (m_Open));
		
		m_Open = null;
	}
	
	static IEnumerator DisablePanelDeleyed(GameObject anim)
	{
		bool closedStateReached = false;
		bool wantToClose = true;
		// The loop also stops if the panel is reopened while closing, and in that case the panel
		// stays active.
		while (!closedStateReached && wantToClose)
		{
			closedStateReached = IsClosed(anim);
			wantToClose = !GetOpen(anim);
			
			yield return new WaitForEndOfFrame();
		}

		if (wantToClose)
			anim.SetActive (false);
	}

	
	static void SetSelected(GameObject go)
	{
		EventSystem.current.SetSelectedGameObject (go);
		StandaloneInputModule sim = EventSystem.current.currentInputModule as StandaloneInputModule;
		// The selection is kept only under a StandaloneInputModule; with any other module, it is
		// cleared right after being set.
		if (sim != null ) {
			return;
		}
		EventSystem.current.SetSelectedGameObject (null);
	}
}
