using UnityEngine;

public class UI2StarCountPanel : MonoBehaviour {

    void OnEnable()
    {
        UI2Box box = GetComponentInChildren<UI2Box>();
        
        // Display the player total star count for this SolarSystem Config
        int starCount = ProfileManager.active_profile.CalculateTotalStars(game.Instance.m_solarsystems);

        box.m_text = starCount.ToString();
    }
}
