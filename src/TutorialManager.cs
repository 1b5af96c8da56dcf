/*
 * Static entry point that game code calls on events. It forwards each event to the one active
 * tutorial and starts tutorials whose GameObject name matches the name given. A start is ignored
 * when tutorials are disabled, the profile has already played that tutorial, or another tutorial
 * is active. Completion clears the active tutorial, hides it, and optionally records it as played
 * and saves. The low-ammo tutorial is armed by OnLowAmmo and started by the next weak weapon fire.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour {
    private static TutorialManager _m_instance;
        
    public TutorialBase m_active_tutorial;
    public TutorialBase[] m_tutorials;
    /// <summary>
    /// Static and not set here, so StartTutorial does nothing until other code sets it true.
    /// </summary>
    public static bool m_tutorialsEnabled;
    bool bShowLowAmmoTutorialAtNextWeaponFire;

    public static TutorialManager Instance {
        get {
            // Lazy lookup lets static calls work before Start; most callers use the result
            // unchecked, so a manager must exist in the scene.
            if(_m_instance == null) {
                _m_instance = FindObjectOfType<TutorialManager>();
            }
            return _m_instance;
        }
    }

    private void Start() {
        _m_instance = FindObjectOfType<TutorialManager>();
    }

    public static void OnWeaponFire(WeaponType weapon, bool weak, float time) {
        var instance = Instance;
        // The flag is cleared on every fire, so only the fire right after arming can start the
        // tutorial.
        if(instance.bShowLowAmmoTutorialAtNextWeaponFire && weak) {
            StartTutorial("LowAmmo");
        }

        instance.bShowLowAmmoTutorialAtNextWeaponFire = false;

        if(instance.m_active_tutorial != null) {
            instance.m_active_tutorial.OnWeaponFire(weapon, weak, time);
        }
    }

    public static void OnLowAmmo() {
        var instance = Instance;

        if(!ProfileManager.active_profile.GetPlayedTutorial("LowAmmo")) {
            // The time spent low grows with the level: 0.2 s in 1_1, 1.2 s in 1_2 and 2.5 s in
            // 1_3; other levels disarm the flag unless the tutorial was already played.
            if((game.CurrentLevel.m_id == "1_1" && gun.instance.m_time_with_low_ammo >= 0.2f) ||
                (game.CurrentLevel.m_id == "1_2" && gun.instance.m_time_with_low_ammo >= 1.2f) ||
                (game.CurrentLevel.m_id == "1_3" && gun.instance.m_time_with_low_ammo >= 2.5f)) {
                instance.bShowLowAmmoTutorialAtNextWeaponFire = true;
            }else {
                instance.bShowLowAmmoTutorialAtNextWeaponFire = false;
            }
        }

        if(instance.m_active_tutorial != null) {
            instance.m_active_tutorial.OnLowAmmo();
        }
    }

    public static void OnHumanKilled() {
        var instance = Instance;
        if(game.CurrentLevel.m_id == "2_1") {
            StartTutorial("CivilianDeath");
        }
    }

    public static void OnShieldDown() {
        var instance = Instance;
        // If another tutorial is already active, this start is refused and the event goes to that
        // tutorial instead, such as the shield repel's bad-luck path.
        StartTutorial("ShieldDown");

        if(instance.m_active_tutorial != null) {
            instance.m_active_tutorial.OnShieldDown();
        }
    }

    public static void OnBeamDischarge(float charge) {
        var instance = Instance;
        if(instance.m_active_tutorial != null) {
            instance.m_active_tutorial.OnBeamDischarge(charge);
        }
    }

    public static void OnEnemyRepelled(GameObject enemy) {
        var instance = Instance;
        if(instance.m_active_tutorial != null) {
            instance.m_active_tutorial.OnEnemyRepelled(enemy);
        }
    }

    public static void OnShowLevelStartTip() {
        if(game.CurrentLevel.m_id == "1_1") {
            StartTutorial("FireCannon");
        }else if(game.CurrentLevel.m_id == "1_4") {
            StartTutorial("Lightning");
        }else if(game.CurrentLevel.m_id == "1_8") {
            StartTutorial("Beam");
        }else if(game.CurrentLevel.m_id == "2_1") {
            StartTutorial("Civilian");
        }
    }

    public static void OnLevelCompleted() {
        if(game.CurrentLevel.m_id == "1_4") //Did the lightning tutorial in level 1_4
        {
            // From then on the low-ammo tutorial can no longer start, whether or not it was shown.
            ProfileManager.active_profile.SetPlayedTutorial("LowAmmo", true);
            ProfileManager.Save();
        }

        var instance = Instance;
        if(instance.m_active_tutorial != null) {
            instance.m_active_tutorial.OnLevelCompleted();
        }
    }

    public static void OnTutorialComplete(TutorialBase tutorial) {
        TutorialManager manager = Instance;

        // When nothing is active, the call is ignored and the given tutorial stays visible.
        if(manager.m_active_tutorial != null) {
            manager.m_active_tutorial = null;
            tutorial.gameObject.SetActive(false);
            if(tutorial.ShouldSetTutorialPlayedOnComplete()) {
                // Keyed by GameObject name, the same key StartTutorial checks.
                ProfileManager.active_profile.SetPlayedTutorial(tutorial.name, true);
                ProfileManager.Save();
            }
        }
    }

    public static void StartTutorial(string name) {
        if(!m_tutorialsEnabled)
            return;

        if(ProfileManager.active_profile.GetPlayedTutorial(name))
            return;

        TutorialManager manager = Instance;
        if(manager != null && manager.m_active_tutorial == null) {
            // With no break, duplicate names would each be activated, and the last one would
            // become the active tutorial.
            foreach(var tutorial in manager.m_tutorials) {
                if(tutorial.name == name) {
                    manager.m_active_tutorial = tutorial;
                    manager.m_active_tutorial.gameObject.SetActive(true);
                }
            }
        }
    }

    public static void OnLevelExit() {
        var manager = Instance;
        if(manager != null && manager.m_active_tutorial != null) {
            // Hidden without being marked played, so it can start again later.
            manager.m_active_tutorial.gameObject.SetActive(false);
            manager.m_active_tutorial = null;
        }
    }
}
