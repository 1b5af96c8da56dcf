/*
 * Ensures a profile is active, creating and saving one named "default" when none exists, then
 * invokes OnProfileReady.
 */
using UnityEngine;
using UnityEngine.Events;

public class UI2PlayButton : MonoBehaviour
{
	public UnityEvent OnProfileReady = new UnityEvent();

	public void createProfileIfNecessary()
	{
        if (ProfileManager.active_profile == null)
		{
			Profile profile = ProfileManager.Create();
			profile.user_name = "default"; ;
			ProfileManager.Save();
		}
                
		OnProfileReady.Invoke();
	}
}
