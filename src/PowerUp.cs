using UnityEngine;

/// <summary>
/// Carried by the power-up enemies. The PowerupCollector calls OnCollect when the pick-up touches
/// it, and the enemy does the pick-up.
/// </summary>
public class PowerUp : MonoBehaviour
{
	public void OnCollect()
	{
		enemy e = GetComponent<enemy>();
		if (e != null)
		{
			e.Collect();
		}
	}
}
