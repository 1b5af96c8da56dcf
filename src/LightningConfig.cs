/*
 * Lightning weapon settings; CreateTempCopy returns a new instance so runtime changes leave the
 * asset untouched.
 */
using UnityEngine;

public class LightningConfig : WeaponConfig
{
	public override WeaponType type { get { return WeaponType.Lightning; } }

	public float bolt_radius = 0;
	public float damage_per_second = 0;
	public Color colour;
	public bool attack_along_path = false;

	public LightningConfig CreateTempCopy()
	{
		return Instantiate(this);
	}
}
