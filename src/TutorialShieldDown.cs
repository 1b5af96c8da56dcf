/*
 * Freezes time and shows an OK button. OK restores time and waits for the gun's shield to rise
 * above zero, which completes the tutorial; it also completes if the game stops or the gun is
 * missing. Disabling restores normal time.
 */
using UnityEngine;

public class TutorialShieldDown : TutorialBase {
    public enum EStage {
        WaitForOk,
        WaitForShield
    }

    public UI2Box m_ok_button;
    public EStage m_stage;
	
	public void OnEnable() {
        m_ok_button.gameObject.SetActive(true);
        m_stage = EStage.WaitForOk;
        Time.timeScale = 0.0f;
    }

    public void OnOKClicked() {
        if(m_stage == EStage.WaitForOk) {
            m_ok_button.gameObject.SetActive(false);
            Time.timeScale = 1.0f;
            m_stage = EStage.WaitForShield;
        }
    }

    public void OnDisable() {
        Time.timeScale = 1.0f;
    }

    public void Update() {
        if(m_stage == EStage.WaitForShield) {
            if(game.Instance.isPlaying && gun.instance != null) {
                if(gun.instance.shield > 0.0f) {
                    TutorialManager.OnTutorialComplete(this);
                }
            } else {
                TutorialManager.OnTutorialComplete(this);
            }
        }
    }
}
