/*
 * Derives from DamageReceiver without adding or overriding any members.
 */
using UnityEngine;

public class BossBigGunOrbDamageReceiver : DamageReceiver {

}
