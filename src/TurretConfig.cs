/*
 * Turret tuning asset. CreateTempCopy clones the asset and then its blaster, so the copy owns a
 * separate blaster config; blaster must not be null.
 */
using UnityEngine;

public class TurretConfig : ScriptableObject
{
	public RechargeConfig health_recharge = new RechargeConfig();
	public float health = 0;
	public float range = 0;
	public float accuracy = 0;
    public BlasterConfig blaster;

	//no need to transfer anything else.

	public TurretConfig CreateTempCopy()
	{
		TurretConfig c = Instantiate(this);
		c.blaster = c.blaster.CreateTempCopy();
		return c;
	}
}
