/*
 * Base for tutorials: it gives empty virtual hooks for gameplay events, so subclasses override
 * only the ones they watch.
 */
using UnityEngine;

public class TutorialBase: MonoBehaviour
{
    virtual public void OnWeaponFire(WeaponType weapon, bool weak, float time) {}
    virtual public void OnLowAmmo() {}
    virtual public void OnBeamDischarge(float charge) {}
    virtual public void OnShieldDown() {}
    virtual public void OnEnemyRepelled(GameObject enemy) {}
    virtual public void OnLevelCompleted() {}
    virtual public bool ShouldSetTutorialPlayedOnComplete() { return true; }
}
