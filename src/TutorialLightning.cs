/*
 * Freezes time and asks the player to select the lightning weapon. Once it is selected, the fire
 * text and OK button appear. OK restores time and waits for a lightning fire with a time value
 * above 0.5, which completes the tutorial. If the game isn't playing or there is no gun during
 * selection, it completes at once. Disabling always restores normal time.
 */
using UnityEngine;
using TMPro;

public class TutorialLightning : TutorialBase {
    public enum EStage {
        WaitForSelect,
        WaitForOk,
        WaitForFire
    }

    public TextMeshProUGUI m_select_lightning_text;
    public TextMeshProUGUI m_fire_lightning_text;
    public UI2Box m_ok_button;
    public EStage m_stage;
	
	public void OnEnable() {
        m_select_lightning_text.gameObject.SetActive(true);
        m_fire_lightning_text.gameObject.SetActive(false);
        m_ok_button.gameObject.SetActive(false);
        m_stage = EStage.WaitForSelect;
        Time.timeScale = 0.0f;
    }

    public override void OnWeaponFire(WeaponType weapon, bool weak, float time) {
        // Only a lightning fire reported with a time value above 0.5 counts, and only after OK.
        if(m_stage == EStage.WaitForFire && weapon == WeaponType.Lightning && time > 0.5f) {
            TutorialManager.OnTutorialComplete(this);
        }
    }

    public void OnOKClicked() {
        if(m_stage == EStage.WaitForOk) {
            m_ok_button.gameObject.SetActive(false);
            Time.timeScale = 1.0f;
            m_stage = EStage.WaitForFire;
        }
    }

    public void OnDisable() {
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Update still runs at timeScale 0, so selection is detected while time is frozen.
    /// </summary>
    public void Update() {
        switch(m_stage) {
            case EStage.WaitForSelect:
                if(game.Instance.isPlaying && gun.instance != null) {
                    if(gun.instance.current_weapon == WeaponType.Lightning) {
                        m_select_lightning_text.gameObject.SetActive(false);
                        m_fire_lightning_text.gameObject.SetActive(true);
                        m_ok_button.gameObject.SetActive(true);
                        m_stage = EStage.WaitForOk;
                    }
                }else {
                    TutorialManager.OnTutorialComplete(this);
                }
                break;
        }
    }
}
