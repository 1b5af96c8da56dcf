/*
 * Freezes time while the low-ammo panel is shown. OK restores time, resets the gun's low-ammo
 * timer and completes the tutorial.
 */
using UnityEngine;

public class TutorialLowAmmo : TutorialBase {
    public enum EStage {
        WaitForOk,
        WaitForAmmo,
    }

    public GameObject m_low_ammo_panel;
    public EStage m_stage;

	public void OnEnable() {
        Time.timeScale = 0.0f;
    }

    public void OnOKClicked() {
        Time.timeScale = 1.0f;

        if(game.Instance.isPlaying && gun.instance != null) {
            gun.instance.m_time_with_low_ammo = 0f;
        }

        TutorialManager.OnTutorialComplete(this);
    }

    public void OnDisable() {
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Not marked played on completion; the manager marks "LowAmmo" played when level 1_4
    /// completes.
    /// </summary>
    public override bool ShouldSetTutorialPlayedOnComplete() {
        return false;
    }
}
