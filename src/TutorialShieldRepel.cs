/*
 * Freezes time on enable; OK drops to quarter speed so the player can try a repel. Repelling an
 * enemy or losing the shield freezes time again and shows well-done or bad-luck text with OK. The
 * second OK restores time and hides the tutorial without completing it. It stays active in the
 * manager until the level completes, which finishes it.
 */
using UnityEngine;
using TMPro;

public class TutorialShieldRepel : TutorialBase {
    public enum EStage {
        WaitForOk,
        WaitForFire,
        TriedRepel
    }

    public TextMeshProUGUI m_hit_repel_text;
    public TextMeshProUGUI m_well_done_text;
    public TextMeshProUGUI m_bad_luck_text;
    public UI2Box m_ok_button;

    /// <summary>
    /// Set once the result is dismissed, so later repel or shield events don't reopen the hidden
    /// tutorial.
    /// </summary>
    bool m_waiting_for_level_complete;
    public EStage m_stage;
	
	public void OnEnable() {
        m_hit_repel_text.gameObject.SetActive(true);
        m_well_done_text.gameObject.SetActive(false);
        m_bad_luck_text.gameObject.SetActive(false);
        m_ok_button.gameObject.SetActive(true);
        m_stage = EStage.WaitForOk;
        m_waiting_for_level_complete = false;
        Time.timeScale = 0.0f;
    }

    public void OnOKClicked() {
        if(m_stage == EStage.WaitForOk) {
            m_ok_button.gameObject.SetActive(false);
            Time.timeScale = 0.25f;
            m_stage = EStage.WaitForFire;
        }else if(m_stage == EStage.TriedRepel) {
            Time.timeScale = 1.0f;
            m_waiting_for_level_complete = true;
            // Still the manager's active tutorial while hidden, so no other tutorial can start
            // before the level ends.
            gameObject.SetActive(false);
        }
    }

    public void OnDisable() {
        Time.timeScale = 1.0f;
    }

    public override void OnEnemyRepelled(GameObject enemy) {
        if(!m_waiting_for_level_complete) {
            Time.timeScale = 0.0f;
            m_hit_repel_text.gameObject.SetActive(false);
            m_ok_button.gameObject.SetActive(true);
            m_well_done_text.gameObject.SetActive(true);
            m_stage = EStage.TriedRepel;
        }
    }

    public override void OnShieldDown() {
        if(!m_waiting_for_level_complete) {
            Time.timeScale = 0.0f;
            m_hit_repel_text.gameObject.SetActive(false);
            m_ok_button.gameObject.SetActive(true);
            m_bad_luck_text.gameObject.SetActive(true);
            m_stage = EStage.TriedRepel;
        }
    }

    public override void OnLevelCompleted() {
        TutorialManager.OnTutorialComplete(this);
        // Cleared after completion so a later enable starts fresh.
        m_waiting_for_level_complete = false;
    }
}
